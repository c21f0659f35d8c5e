/*
 * These tests drive the storage browser with scripted Run commands that click, type, press keys
 * and answer prompts, then read the tree back from the screen text. Calling Start after Save makes
 * later checks see only what was stored.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class StorageBrowserTests : ProgramTest
    {
        /// <summary>
        /// The names the storage tree shows, in order.
        /// </summary>
        string[] Tree()
        {
            // The tree is read from the lines after the TreeViewStorage line up to the
            // GridSplitter line; without TreeViewStorage, SkipWhile consumes everything and the
            // tree is empty.
            var lines = Screen().Split('\n').SkipWhile(l => !l.Contains("TreeViewStorage")).Skip(1).TakeWhile(l => !l.Contains("GridSplitter"));
            // A line such as TextBlock "Chemistry" yields Chemistry; a name being edited shows as
            // TextBox EditBox instead, so the pattern matches both forms.
            return lines.Select(l => Regex.Match(l, "(TextBlock|TextBox EditBox) \"(.*)\"")).Where(m => m.Success).Select(m => m.Groups[2].Value).ToArray();
        }

        void NewGroupWithSet()
        {
            // The set is added under the new group, so it is listed right after the group.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet");
        }

        [Fact]
        public void GroupsAndSetsAreMadeRenamedDeletedSavedAndLoaded()
        {
            Run("click BtnShowHideStoragePane");
            Assert.DoesNotContain("StorageBrowser", Screen());
            Run("click BtnShowHideStoragePane");
            Assert.Contains("StorageBrowser", Screen());

            Run("click BtnNew");
            Assert.Contains("AssetBrowserMenuNewGroup", Screen());
            // With an empty tree, the New menu offers only a group.
            Assert.DoesNotContain("AssetBrowserMenuNewSet", Screen());
            // A click outside the menu (here on Save) closes it with no choice.
            Run("click BtnSave");
            Assert.Empty(Tree());

            NewGroupWithSet();
            Run("click BtnNew", "click AssetBrowserMenuNewSet", "click BtnRename", "type EditBox Chemistry", "key EditBox Enter");
            // Cancel is queued before Delete, so the prompt is refused and the tree keeps four
            // names: the group, both sets and the second group.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "answer Cancel", "click BtnDelete");
            Assert.Equal(4, Tree().Length);
            // Answering OK lets the delete go through, so three names are saved.
            Run("answer OK", "click BtnDelete", "click BtnSave");

            Start();
            Assert.Equal(new[] { "AssetBrowserNewGroupName", "AssetBrowserNewSetName", "Chemistry" }, Tree());
            Run("click Chemistry");
            var screen = Screen();
            Assert.Contains("TxtBlockTitlebarLabel \"Chemistry\"", screen);
            Assert.Contains("ListBoxCardThumbnails", screen);
            Assert.Contains("CardViewPlaceholder", screen);
            Run("click AssetBrowserNewGroupName");
            // Selecting a group clears the set's title bar and brings back the placeholder.
            Assert.DoesNotContain("TxtBlockTitlebarLabel", Screen());
            Assert.Contains("CardSetPlaceholder", Screen());

            // A set added to a group whose sets were not read yet is listed once.
            var group = Storage.CreateCardGroup("Physics");
            Assert.Same(group.AddCardSet(), group.CardSets.Single());
        }

        [Fact]
        public void RenamingEndsOnEnterEscapeOrAnotherSelectionAndIgnoresDelete()
        {
            NewGroupWithSet();
            Run("click BtnRename", "type EditBox Biology", "key EditBox Escape");
            Assert.Equal(new[] { "AssetBrowserNewGroupName", "AssetBrowserNewSetName" }, Tree());
            // Delete inside the editor must not raise the delete prompt.
            Run("click BtnRename", "type EditBox Physics", "key EditBox Delete");
            Assert.DoesNotContain("[MessageBox]", Output.ToString());
            // Selecting the newly added set ends the rename, and the name is kept, as the reloaded
            // tree shows.
            Run("click BtnNew", "click AssetBrowserMenuNewSet", "click BtnSave");
            Start();
            Assert.Equal(new[] { "AssetBrowserNewGroupName", "Physics", "AssetBrowserNewSetName" }, Tree());
        }

        [Fact]
        public void ExportedGroupsComeBackByImportUnloadAndLoad()
        {
            NewGroupWithSet();
            Run("click BtnSave", "click myExportDataButton", "click AssetBrowserNewGroupName", "click BtnDelete", "click BtnSave");
            Start();
            Assert.Empty(Tree());
            Run("click myImportDataButton");
            Assert.Equal(new[] { "AssetBrowserNewGroupName", "AssetBrowserNewSetName" }, Tree());
            Run("click myUnloadDataButton", "click btnPrint", "click BtnDelete");
            // Unloading empties the tree, and the following clicks leave it empty.
            Assert.Empty(Tree());
            Run("click BtnNew", "click AssetBrowserMenuNewGroup");
            Assert.Equal(new[] { "AssetBrowserNewGroupName" }, Tree());
            Run("click myLoadDataButton");
            // Loading leaves only the exported group and its set; the group just made is not
            // listed beside them.
            Assert.Equal(new[] { "AssetBrowserNewGroupName", "AssetBrowserNewSetName" }, Tree());
        }
    }
}
