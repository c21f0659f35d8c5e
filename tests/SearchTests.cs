/*
 * Tests the search window over two sets of imported cards: its matching options, choosing a result
 * and closing. TwoSetsOfCards makes both sets in one group. Import restarts after each import,
 * because a finished import closes the main window. Results checks the shown count against the
 * grid rows. Row takes a row's host id from a new screen, and SearchOpen asks the host whether a
 * search window is open.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using PluginHost;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class SearchTests : ProgramTest
    {
        /// <summary>
        /// Cards "Paris" in one set, "Rome" and "Parish" in another; made in the test method, whose
        /// last new start gives the background search the UI queue to report through.
        /// </summary>
        void TwoSetsOfCards()
        {
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet");
            Import("- Paris", "capital of France");
            // Selecting the group before New puts the second set in the same group.
            Run("click AssetBrowserNewGroupName", "click BtnNew", "click AssetBrowserMenuNewSet");
            Import("- Rome", "capital of Italy", "- Parish", "church district");
        }

        void Import(params string[] lines)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            Run("file " + path, "click BtnImport");
            File.Delete(path);
            Start();
        }

        /// <summary>
        /// The result count, checked against the rows the grid shows.
        /// </summary>
        int Results()
        {
            var count = int.Parse(Find<TextBlock>("ResultCount").Text);
            // The count text and the number of printed rows must agree.
            Assert.Equal(count, Regex.Matches(Screen(), "DataGridRow").Count);
            return count;
        }

        /// <summary>
        /// The result row at the index, as the host's "#id" of a new show.
        /// </summary>
        string Row(int index)
        {
            return "#" + Regex.Matches(Screen(), @"\[(\d+)\] DataGridRow")[index].Groups[1].Value;
        }

        bool SearchOpen
        {
            get { return Driver.OpenRoots.Any(w => w is CardSearchWindow); }
        }

        /// <summary>
        /// The front and back text the editor shows.
        /// </summary>
        string[] Faces()
        {
            return Regex.Matches(Screen(), "RichTextBox \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void SearchFindsCardsAndOkOpensTheChosenOne()
        {
            TwoSetsOfCards();
            Run("type AutocompleteSearchBox paris", "key AutocompleteSearchBox Enter", "click Search");
            // By default case is ignored: "paris" finds Paris and Parish.
            Assert.Equal(2, Results());
            // Case sensitive, "paris" matches neither card.
            Run("click CaseSensitive", "click Search");
            Assert.Equal(0, Results());
            Run("click CaseSensitive", "type SearchText Paris", "click WholeWord", "click Search");
            // Whole word drops Parish.
            Assert.Equal(1, Results());
            Run("type SearchText Pari|Rome", "click Search");
            // The text is a regular expression; with whole word on, "Pari" is not a whole word, so
            // only Rome matches.
            Assert.Equal(new[] { "Rome" }, Regex.Matches(Screen(), @"DataGridRow[^""]*""(\w+)").Select(m => m.Groups[1].Value));
            // "church" is only on a back, so front-only finds nothing and back-only finds Parish.
            Run("click WholeWord", "type SearchText church", "click ScopeFrontOnly", "click Search");
            Assert.Equal("church", Find<AutoCompleteBox>("AutocompleteSearchBox").Text);
            Assert.Equal(0, Results());
            Run("click ScopeBackOnly", "click Search");
            Assert.Equal(1, Results());

            // OK opens the chosen card, Parish, the second card of its set.
            Run("click OK");
            Assert.False(SearchOpen);
            Assert.Contains("ListBoxCardThumbnails selected 1", Screen());
            Assert.Equal(new[] { "Parish", "church district" }, Faces());
        }

        [Fact]
        public void ResultIsShownOnClickAndClosesOnDoubleClickOrEnter()
        {
            TwoSetsOfCards();
            Run("type AutocompleteSearchBox capital", "click SearchButton", "click Search");
            // One click shows the row's card in the editor while the window stays open.
            Run("click " + Row(1));
            Assert.True(SearchOpen);
            Assert.Equal(new[] { "Rome", "capital of Italy" }, Faces());

            var row = Row(0);
            // Two clicks on the same row close the window.
            Run("click " + row, "click " + row);
            Assert.False(SearchOpen);
            Assert.Equal(new[] { "Paris", "capital of France" }, Faces());

            Run("click SearchButton", "select Results 1", "key Results Enter");
            Assert.False(SearchOpen);
            Assert.Equal(new[] { "Rome", "capital of Italy" }, Faces());
        }

        [Fact]
        public void EscapeCancelOrInvalidPatternLeaveNoResults()
        {
            TwoSetsOfCards();
            Run("type AutocompleteSearchBox paris", "click SearchButton", "click Search", "key SearchText Escape");
            Assert.False(SearchOpen);
            Run("click SearchButton", "click Cancel");
            Assert.False(SearchOpen);

            // "(" is not a valid regular expression; it is reported and gives no results.
            Run("click SearchButton", "type SearchText (", "click Search");
            Assert.Contains("[MessageBox] Invalid pattern '('", Output.ToString());
            Assert.Equal(0, Results());
        }
    }
}
