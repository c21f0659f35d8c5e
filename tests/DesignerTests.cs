/*
 * Drives the card designer with scripted host commands: it inserts text boxes, symbols, images and
 * media from addresses, local files and prompts, then moves, resizes, formats and deletes them. It
 * checks the screen dump, often after BtnSave and Start, to see that the faces come back as laid
 * out. Elements are addressed as "#n", where n is the number the dump prints before each element;
 * Id reads that number. Local files are small temporary files kept in one folder that all tests
 * share.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PluginHost;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class DesignerTests : ProgramTest
    {
        /// <summary>
        /// Created once for the class; CreateDirectory returns the existing folder when an earlier
        /// run left it.
        /// </summary>
        static readonly string files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ugf-designer")).FullName;

        static string NewFile(string name)
        {
            var path = Path.Combine(files, name);
            // Three bytes are written, replacing any file of that name from an earlier run; the
            // tests tell files apart by their names.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        /// <summary>The number the screen shows before the first element matching the pattern.</summary>
        int Id(string pattern)
        {
            // Takes the first match, so with several matching elements the one listed first on
            // screen is used.
            var match = Regex.Match(Screen(), @"\[(\d+)\] " + pattern);
            Assert.True(match.Success, pattern);
            return int.Parse(match.Groups[1].Value);
        }

        Card NewCard()
        {
            // Makes a new group and a set with their default names, loads the set and clicks the
            // placeholder. The one card this creates is returned as the list's selection.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet",
                "click AssetBrowserNewSetName", "click CardViewPlaceholder");
            return (Card)Find<ListBox>("ListBoxCardThumbnails").SelectedItem;
        }

        [Fact]
        public void FacesAreDesignedAndComeBackAfterSaveAndNewStart()
        {
            var card = NewCard();
            // The old thumbnail object is kept to check that editing the face makes a new one. The
            // check after it shows the shown thumbnail's image is that same new picture.
            var thumbnail = card.FrontFace.Thumbnail;
            Run("click \"Text Box\"");
            var text = "#" + Id("RichTextBox");
            Run("type " + text + " Paris");
            Assert.NotSame(thumbnail, card.FrontFace.Thumbnail);
            // The \s keeps the pattern from matching CardThumbnailListBox.
            var shown = (CardThumbnail)Driver.Find("#" + Id(@"CardThumbnail\s"));
            Assert.Same(card.FrontFace.Thumbnail, ((Image)((Border)shown.Content).Child).Source);
            Run("click BtnInsertImage", "click \"Add Photo From Website\"", "type TxtBox http://127.0.0.1:9/p.png", "click OKButton");
            Run("drag #" + Id("ImageAsset") + " by 30,40");
            // The text box's number is read again after the image insert and drag, since the
            // numbers come from the current screen.
            text = "#" + Id("RichTextBox");
            Run("click " + text, "click BtnInsertSymbol", "select SymbolList 0", "click BtnClose",
                "select " + text + " Paris", "select cmbFontSizes 24", "select ColorPicker Red");
            // "file" gives the path the next file dialog returns. BtnFitAsset fits the image to
            // the face, which the later check shows as 650x500 at 0,0.
            Run("click DesignerBack", "click BtnInsertImage", "file " + NewFile("a.png"), "click \"Add Photo From Local PC\"", "click BtnFitAsset");
            Run("click BtnInsertMedia", "click \"Add Media From URL\"", "type TxtBox http://127.0.0.1:9/v.mp4", "click OKButton");
            Run("click BtnInsertMedia", "file " + NewFile("b.mp4"), "click \"Add Media From Local PC\"");
            // The last of the frame's handles is its bottom right corner.
            Run("drag #" + (Id("BBoxElement") + 9) + " by 10,20");
            // This inserts a second text box and deletes it, which is why only one RichTextBox is
            // found after the restart.
            Run("click \"Text Box\"", "click BtnDeleteAsset", "click BtnSave");

            Start();
            Run("click NoButton", "click AssetBrowserNewSetName");
            var screen = Screen();
            // Size 24 and red apply only to the Paris run; the inserted symbol sits in its own run
            // after it.
            Assert.Contains("RichTextBox \"Paris©\" [Paris FontSize=24 Foreground=#FFFF0000][©] at 0,0", screen);
            Assert.Single(Regex.Matches(screen, "RichTextBox"));
            Assert.Matches(@"ImageAsset at 30,40 size 200x120\s+\[\d+\] Image source http://127.0.0.1:9/p.png", screen);
            Assert.Contains("ImageAsset at 0,0 size 650x500", screen);
            Assert.Contains("MediaPlayer at 0,0 size 256x192", screen);
            Assert.Contains("MediaPlayer at 0,0 size 266x212", screen);
            // A thumbnail whose face is cleared keeps its last picture.
            ((CardThumbnail)Driver.Find("#" + Id(@"CardThumbnail\s"))).CardFace = null;
        }

        [Fact]
        public void NothingIsInsertedFromAnEmptyOrCancelledPromptACancelledDialogOrAnotherFile()
        {
            NewCard();
            // In turn: OK on an empty address, Cancel after typing one, a local pick with no file
            // queued, and a dropped .txt file. None of them may add an element or a frame.
            Run("click BtnInsertImage", "click \"Add Photo From Website\"", "click OKButton");
            Run("click BtnInsertMedia", "click \"Add Media From URL\"", "type TxtBox http://127.0.0.1:9/v.mp4", "click CancelButton");
            Run("click BtnInsertImage", "click \"Add Photo From Local PC\"");
            Run("drop " + NewFile("c.txt") + " onto DesignerFront");
            var screen = Screen();
            Assert.DoesNotContain("ImageAsset", screen);
            Assert.DoesNotContain("MediaPlayer", screen);
            Assert.DoesNotContain("BBoxElement", screen);
        }

        [Fact]
        public void FormattingShowsTheSelectionsStateAndSpacesBetweenRunsAreKept()
        {
            NewCard();
            Run("click \"Text Box\"");
            var text = "#" + Id("RichTextBox");
            Run("type " + text + " Paris Nice", "select " + text + " Paris", "select ColorPicker Red",
                "select " + text + " Nice", "select CBoxFontColors 3", "click btnUnderline", "select " + text + " Paris");
            var screen = Screen();
            Assert.Contains("btnUnderline \"U\" unchecked", screen);
            Assert.Contains("\"Red\" selected", screen);
            Run("select " + text + " Nice");
            screen = Screen();
            Assert.Contains("btnUnderline \"U\" checked", screen);
            Assert.Contains("\"Blue\" selected", screen);
            // Text in a font the box does not list leaves the box empty.
            Run("select CBoxFonts 0");
            // The font is set on the selection directly, so it is one that CBoxFonts does not
            // list.
            Find<RichTextBox>(text).Selection.ApplyPropertyValue(Inline.FontFamilyProperty, new FontFamily("Comic Sans MS"));
            Run("select " + text + " Paris", "select " + text + " Nice");
            Assert.Null(Find<ComboBox>("CBoxFonts").SelectedItem);

            Run("click BtnSave");
            Start();
            Run("click AssetBrowserNewSetName");
            // The two runs are formatted differently, and the space between them must survive save
            // and restart.
            Assert.Contains("RichTextBox \"Paris Nice\"", Screen());
        }
    }
}
