/*
 * Tests importing a text file into a new set, where a line starting with a dash and a space
 * becomes a card's front and the lines after it its back. Each test writes a temporary file and
 * drives the UI to import it. The results are checked in the stored data and in the editor after a
 * new start. Because a finished import closes the main window, CardsAfterNewStart restarts before
 * reading the cards.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class ImportTests : ProgramTest
    {
        void ImportIntoNewSet(params string[] lines)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            // The group is created before the set that goes in it, and the set is selected next;
            // the "file" command comes before BtnImport so the open dialog has a file to return.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet", "click AssetBrowserNewSetName", "file " + path, "click BtnImport");
            File.Delete(path);
        }

        /// <summary>
        /// The front and back text of each card of the set, as the editor shows them after a new start.
        /// </summary>
        string[][] CardsAfterNewStart()
        {
            Start();
            Run("click AssetBrowserNewSetName");
            // The card count is the number of "ListBoxItem" entries on the printed screen, one per
            // thumbnail of the opened set.
            var count = Regex.Matches(Screen(), "ListBoxItem").Count;
            return Enumerable.Range(0, count).Select(i =>
            {
                Run("select ListBoxCardThumbnails " + i);
                // Each card gives the quoted text of every RichTextBox on screen, front then back.
                return Regex.Matches(Screen(), "RichTextBox \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
            }).ToArray();
        }

        string StoredData()
        {
            using (var reader = new StreamReader(Storage.MainStorage.OpenFileForReading(Global.DataFileName)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ImportedQuestionsComeBackAsCards()
        {
            // The first line has no dash and makes no card; "Paris" and "a city" both follow one
            // question and join as a two-line back.
            ImportIntoNewSet("Questions for week 1", "- What is 2+2?", "four", "- Capital of France?", "Paris", "a city", "- Colour of the sky?", "blue");
            Assert.Contains("[MessageBox] AssetBrowserImportCompletedTitle: AssetBrowserImportCompleted", Output.ToString());
            Assert.True(Application.Current.MainWindow.IsClosed);
            // The question's element is in the card's namespace, as the answer's is.
            var card = XDocument.Parse(StoredData()).Descendants().First(e => e.Name.LocalName == "C");
            Assert.All(card.Elements(), e => Assert.Equal(card.Name.Namespace, e.Name.Namespace));

            Assert.Equal(new[]
            {
                new[] { "What is 2+2?", "four" },
                new[] { "Capital of France?", "Paris\na city" },
                new[] { "Colour of the sky?", "blue" }
            }, CardsAfterNewStart());
        }

        [Fact]
        public void QuestionNeedsMarkerAndSpaceAndMayEndTheFile()
        {
            // Extra spaces after the marker are dropped; "-not a question" lacks the space and
            // becomes the first back; the last question has no answer and gets an empty back.
            ImportIntoNewSet("-   Spaced question", "-not a question", "- Last question");

            Assert.Equal(new[]
            {
                new[] { "Spaced question", "-not a question" },
                new[] { "Last question", "" }
            }, CardsAfterNewStart());
        }

        [Fact]
        public void ImportWithoutSetOrFileChangesNothing()
        {
            // With no file given, the open dialog reports cancelled; the stored data read here is
            // what the later refused import must leave unchanged.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet", "click BtnImport");
            var stored = StoredData();
            Assert.Contains("[OpenFileDialog] cancelled", Output.ToString());

            var path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "- Question", "answer" });
            // A group, not a set, is selected, so the import is refused even with a file given.
            Run("click AssetBrowserNewGroupName", "file " + path, "click BtnImport");
            File.Delete(path);

            Assert.Contains("[MessageBox] AssetBrowserMessageMustSelectCardSetTitle: AssetBrowserMessageMustSelectCardSet", Output.ToString());
            Assert.DoesNotContain("AssetBrowserImportCompleted", Output.ToString());
            Assert.False(Application.Current.MainWindow.IsClosed);
            Assert.Equal(stored, StoredData());
        }
    }
}
