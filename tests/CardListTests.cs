/*
 * Drives the flash-card program with scripted host commands and checks its card thumbnail list:
 * adding cards, moving one up, dragging, deleting after a confirmation, moving cards to another
 * set, the trial limit and the spaced-mode stats panel. Most checks are repeated after BtnSave and
 * Start, so they also cover what the saved sets bring back. Two views are compared throughout.
 * Numbers reads the screen text, which shows positions and the selection. Labels reads the cards'
 * stored elements, which show which card is where.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class CardListTests : ProgramTest
    {
        /// <summary>
        /// A group holding the sets "Other" and the loaded, empty "AssetBrowserNewSetName".
        /// </summary>
        void LoadNewSet()
        {
            // The first new set is renamed "Other" in the edit box, so the second one keeps the
            // default name; that is the set clicked and loaded.
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet",
                "click BtnRename", "type EditBox Other", "key EditBox Enter",
                "click BtnNew", "click AssetBrowserMenuNewSet", "click AssetBrowserNewSetName");
        }

        /// <summary>
        /// The numbers the thumbnails show, in list order; the selected ones marked with a star.
        /// </summary>
        string Numbers()
        {
            // Each ListBoxItem is paired with the first TextBlock of its StackPanel. Group 1 holds
            // " selected" for a selected item and group 2 holds its number. Three cards with the
            // last one selected give "1,2,3*".
            return string.Join(",", Regex.Matches(Screen(), @"ListBoxItem( selected)?\s+\[\d+\] StackPanel\s+\[\d+\] TextBlock ""(\d+)""")
                .Select(m => m.Groups[2].Value + (m.Groups[1].Length > 0 ? "*" : "")));
        }

        /// <summary>
        /// The cards look alike, so the test marks them in their stored element to tell them apart.
        /// </summary>
        string Labels()
        {
            var cards = Find<CardThumbnailListBox>("ListBoxCardThumbnails").ItemsSource.Cast<Card>();
            // Labels come in ItemsSource order, so they follow the stored order while the shown
            // numbers stay 1, 2, 3 by position. The label sits in the card's stored element, and
            // the checks after Start rely on it being saved with the set.
            return string.Join(",", cards.Select(c => (string)c.StorageElement.Attribute("label")));
        }

        void Label(params string[] labels)
        {
            var cards = Find<CardThumbnailListBox>("ListBoxCardThumbnails").ItemsSource.Cast<Card>().ToList();
            // Only the first labels.Length cards are labelled; passing more labels than there are
            // cards throws.
            for (var i = 0; i < labels.Length; i++)
                cards[i].StorageElement.SetAttributeValue("label", labels[i]);
        }

        [Fact]
        public void CardsAreAddedReorderedDeletedAndMovedAndKeepTheirOrder()
        {
            LoadNewSet();
            Run("click CardViewPlaceholder", "click BtnAddCard", "click BtnAddCard");
            // The placeholder click makes the first card and each add appends one more, leaving
            // the newest selected.
            Assert.Equal("1,2,3*", Numbers());
            Label("A", "B", "C");

            Run("click BtnMoveCardUp");
            Assert.Equal("A,C,B", Labels());
            // Moving card 3 up turns A,B,C into A,C,B, and the selection follows the moved card to
            // position 2.
            Assert.Equal("1,2*,3", Numbers());

            // B, now at position 3, is dropped before A at position 1, giving B,A,C, with the
            // dropped card selected at position 1.
            Run("drag 3 onto 1 before");
            Assert.Equal("B,A,C", Labels());
            Assert.Equal("1*,2,3", Numbers());

            Run("click BtnAddCard", "click BtnAddCard");
            // The earlier labels are set again in their current order and the two new cards get D
            // and E.
            Label("B", "A", "C", "D", "E");
            // Indices are zero-based, so 1,2 selects A and C. The queued Cancel answers the
            // confirmation, and nothing is deleted. The queued OK then lets the Delete key remove
            // both cards, leaving B,D,E with D selected.
            Run("select ListBoxCardThumbnails 1,2", "answer Cancel", "click BtnDeleteCard");
            Assert.Contains("[MessageBox] Delete cards: Delete the 2 selected card(s)?", Output.ToString());
            Assert.Equal("B,A,C,D,E", Labels());
            Run("answer OK", "key ListBoxCardThumbnails Delete");
            Assert.Equal("B,D,E", Labels());
            Assert.Equal("1,2*,3", Numbers());

            // Only a set chosen in the window takes the cards.
            Run("select ListBoxCardThumbnails 2", "click BtnMoveCard", "click AssetBrowserNewGroupName", "click Move card");
            Assert.Equal("B,D,E", Labels());
            Run("click BtnMoveCard", "click Other", "click Move card");
            Assert.Equal("B,D", Labels());
            Assert.Equal("1,2*", Numbers());
            Run("click Other");
            Assert.Equal("E", Labels());

            Run("click BtnSave");
            Start();
            Run("click AssetBrowserNewSetName");
            Assert.Equal("B,D", Labels());
            Run("click Other");
            Assert.Equal("E", Labels());
        }

        [Fact]
        public void DropAfterACardOrOnTheEmptyPartMovesItAndOntoItselfLeavesIt()
        {
            LoadNewSet();
            Run("click CardViewPlaceholder", "click BtnAddCard", "click BtnAddCard");
            Label("A", "B", "C");

            Run("drag 2 onto 2 after");
            Assert.Equal("A,B,C", Labels());
            Run("drag 1 onto 2 after");
            Assert.Equal("B,A,C", Labels());
            Run("drag 3 onto ListBoxCardThumbnails");
            Assert.EndsWith("[drag refused]", Output.ToString().Trim());
            Run("drag 1 onto ListBoxCardThumbnails");
            Assert.Equal("A,C,B", Labels());
            Assert.Equal("1,2,3*", Numbers());
            // Emptied, the selection comes back to the card that was selected.
            Find<ThumbnailList>("ThumbnailList").SelectedCards = new Card[0];
            Assert.Equal("1,2,3*", Numbers());
        }

        [Fact]
        public void FortyCardsInAllSetsShowTheTrialWindowInsteadOfAnother()
        {
            LoadNewSet();
            Run("click CardViewPlaceholder");
            // The placeholder gives this set its first card and 19 adds make 20. "Other" gets 1 +
            // 18 = 19, so the total is 39, one below forty.
            for (var i = 1; i < 20; i++)
                Run("click BtnAddCard");
            Run("click Other", "click CardViewPlaceholder");
            for (var i = 1; i < 19; i++)
                Run("click BtnAddCard");
            Assert.DoesNotContain("TrialMode", Output.ToString());
            Run("click BtnSave");

            Start();
            Run("click Other", "click BtnAddCard");
            // After the restart one add brings "Other" to 20 cards and the total to 40. The next
            // add opens TrialMode instead of a card, so the list still ends at 20.
            Assert.EndsWith(",19,20*", Numbers());
            Run("click BtnAddCard");
            Assert.Contains("[window opened] TrialMode", Output.ToString());
            Assert.EndsWith(",19,20*", Numbers());
        }

        /// <summary>
        /// The stats panel's texts: status, interval, last and next view.
        /// </summary>
        string Stats()
        {
            // Collects the quoted text of each element whose name starts with "Stat", in screen
            // order, joined with bars.
            return string.Join("|", Regex.Matches(Screen(), @"Stat\w+ ""([^""]*)""").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void SpacedModeShowsTheSelectedCardsStateAboveTheList()
        {
            LoadNewSet();
            Run("click CardViewPlaceholder");
            // Before spaced mode is chosen the panel shows no stat texts.
            Assert.Equal("", Stats());
            Run("click BtnShowSettings", "click optPlaySpaced", "click OKButton");
            Assert.Equal("New|2 Day interval|Not Viewed|Not Scheduled", Stats());

            Run("click BtnPlay", "wait 1", "click BtnFail", "click BtnEndPlay", "wait 1");
            var today = DateTime.Now.ToShortDateString();
            // Failing the new card gives Missed and a 1 day interval, with both its last and its
            // next view today. The expected dates use the same local short date format as the
            // shown text.
            Assert.Equal("Missed|1 Day interval|" + today + "|" + today, Stats());

            Run("click BtnPlay", "wait 1", "click BtnGood", "click BtnEndPlay", "wait 1", "click BtnSave");
            Start();
            Run("click AssetBrowserNewSetName");
            // Answering Good in the second play gives Correct, and the next view moves to
            // tomorrow; the check runs after a restart, so these values come from the saved set.
            Assert.Equal("Correct|1 Day interval|" + today + "|" + DateTime.Now.AddDays(1).ToShortDateString(), Stats());
        }
    }
}
