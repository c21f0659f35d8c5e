/*
 * Tests play on a set of four imported cards: normal and spaced modes, browsing, autoplay and
 * playing the selection. Shown reads the card number, the queue length and the visible face.
 * Counters reads the new, missed and correct totals. Both read the play control, so they only mean
 * something after a play button. FourCards restarts after the import, so each test begins with the
 * set open in the editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class PlayTests : ProgramTest
    {
        /// <summary>
        /// A set of four imported cards (Q1 / A1 ... Q4 / A4), loaded in the editor after a new start.
        /// </summary>
        void FourCards()
        {
            // The process id keeps this file apart from other test processes; each call rewrites
            // it.
            var file = Path.Combine(Path.GetTempPath(), "ugf-play-" + Environment.ProcessId + ".txt");
            File.WriteAllText(file, "- Q1\nA1\n- Q2\nA2\n- Q3\nA3\n- Q4\nA4\n");
            Run("click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet",
                "click AssetBrowserNewSetName", "file " + file, "click BtnImport");
            Start();
            Run("click AssetBrowserNewSetName");
        }

        string Text(string name)
        {
            return Find<TextBlock>(name).Text;
        }

        /// <summary>
        /// The card shown in play: its number, the queue's length and the text of the face shown.
        /// </summary>
        string Shown()
        {
            // Takes the first RichTextBox in a Canvas under the face container; only word
            // characters match, so a face like "Q1" is read.
            var face = Regex.Match(Screen(), "CardFaceCanvasContainer\\s+\\S+ Canvas\\s+\\S+ RichTextBox \"(\\w*)\"");
            return Text("TxtCardIndex") + "/" + Text("TxtCardCount") + " " + face.Groups[1].Value;
        }

        string Counters()
        {
            return Text("txtNew") + " new, " + Text("txtMissed") + " missed, " + Text("txtCorrect") + " correct";
        }

        void Spaced(bool prompt)
        {
            // chkPrompt makes spaced autoplay open an Answer window instead of moving on.
            Run("click BtnShowSettings", "click optPlaySpaced");
            if (prompt)
                Run("click chkPrompt");
            Run("click OKButton");
        }

        [Fact]
        public void NormalPlayMovesCardsBetweenNewMissedAndCorrectAndKeepsThem()
        {
            FourCards();
            Run("click BtnPlay");
            Assert.Equal("1/4 Q1", Shown());
            // Correct, correct, incorrect on Q1 to Q3 gives 2 correct, 1 missed, and Q4 still new.
            Run("click BtnCorrect", "click BtnCorrect", "click BtnIncorrect");
            Assert.Equal("1 new, 1 missed, 2 correct", Counters());
            Run("select cbPlaySelection Missed");
            // Choosing Missed narrows the queue to the one missed card, Q3.
            Assert.Equal("1/1 Q3", Shown());
            Run("click BtnEndPlay");
            Assert.DoesNotContain("PlayControl", Screen());

            Start();
            Run("click AssetBrowserNewSetName", "click BtnPlay");
            // The totals survive a restart, and the queue then holds only the one new card, Q4.
            Assert.Equal("1 new, 1 missed, 2 correct", Counters());
            Assert.Equal("1/1 Q4", Shown());
        }

        [Fact]
        public void SpacedPlaySchedulesGoodCardsAheadAndKeepsFailedOnesToday()
        {
            FourCards();
            Spaced(false);
            Run("click BtnPlay", "click BtnGood");
            // Good takes Q1 out of today's queue, leaving three cards.
            Assert.Equal("1/3 Q2", Shown());
            // Fail keeps Q2 in today's queue and moves on to Q3.
            Run("click BtnFail");
            Assert.Equal("2/3 Q3", Shown());
            Assert.Equal("2 new, 1 missed, 1 correct", Counters());
            Run("click BtnEndPlay");

            Start();
            Run("click AssetBrowserNewSetName");
            // Good gave Q1 a two-day interval, so its next view is two days from today.
            Assert.Equal("2 Day interval", Text("StatInterval"));
            Assert.Equal(DateTime.Now.Date.AddDays(2).ToShortDateString(), Text("StatNext"));
            Run("click BtnPlay");
            // Q1 is not due, so the queue is Q3, Q4 and the failed Q2; going back from the first
            // card wraps to the last.
            Assert.Equal("1/3 Q3", Shown());
            Run("click btnPrev");
            Assert.Equal("3/3 Q2", Shown());
            // Reviewing missed narrows the queue to Q2; Excellent then counts it correct and
            // leaves Q3 and Q4.
            Run("click ReviewMissedCheckBox");
            Assert.Equal("1/1 Q2", Shown());
            Run("click BtnExcellent");
            Assert.Equal("1/2 Q3", Shown());
            Assert.Equal("2 new, 0 missed, 2 correct", Counters());
            Run("click BtnResetToNew");
            Assert.Equal("4 new, 0 missed, 0 correct", Counters());

            // A card failed on an earlier day is due for review, and queued once.
            Run("click BtnFail", "click BtnEndPlay");
            var failed = Find<CardThumbnailListBox>("ListBoxCardThumbnails").ItemsSource.Cast<Card>().Single(c => c.LastViewed != null);
            // Backdating both dates of the failed card to yesterday makes it due, so it is queued
            // first and counted once, as a review, not as new.
            failed.LastViewed = failed.NextView = DateTime.Now.Date.AddDays(-1);
            Run("click BtnPlay");
            Assert.Equal("1/4 Q2", Shown());
            Assert.Equal("3 new, 0 missed, 0 correct", Counters());
            Assert.Equal("1", Text("txtReview"));
        }

        [Fact]
        public void CardsAreBrowsedByButtonsKeysAndNumber()
        {
            FourCards();
            // Ctrl flips to the back; Left wraps from the first card to the last.
            Run("click BtnPlay", "key FlipButton Ctrl");
            Assert.Equal("1/4 A1", Shown());
            Run("key FlipButton Left");
            Assert.Equal("4/4 Q4", Shown());
            Run("click btnNext");
            Assert.Equal("1/4 Q1", Shown());
            Run("click GotoCardButton", "type CardNumber 3", "click OKButton");
            Assert.Equal("3/4 Q3", Shown());
            // Nine is past the four cards, so the shown card stays at 3.
            Run("click GotoCardButton", "type CardNumber 9", "key CardNumber Enter");
            Assert.Equal("3/4 Q3", Shown());
            Run("click BacksFirstCheckBox");
            Assert.Equal("3/4 A3", Shown());
            // C counts Q3 correct and removes it, so 3/3 shows the back of Q4; W then counts Q4
            // missed.
            Run("key FlipButton C");
            Assert.Equal("3/3 A4", Shown());
            Run("key FlipButton W");
            Assert.Equal("2 new, 1 missed, 1 correct", Counters());
            Run("click BtnResetToNew");
            Assert.Equal("4 new, 0 missed, 0 correct", Counters());
        }

        [Fact]
        public void AutoplayFlipsThenMovesOnOrAsksForTheAnswer()
        {
            FourCards();
            // With a one-unit delay, btnPlay starts autoplay: one wait flips the card, the next
            // moves on.
            Run("click BtnPlay", "select TxtAdvanceDelay 3", "type TxtAdvanceDelay 1", "key TxtAdvanceDelay Enter", "click btnPlay", "wait 1");
            Assert.Equal("1/4 A1", Shown());
            Run("wait 1");
            Assert.Equal("2/4 Q2", Shown());
            Run("click btnPlay", "click BtnEndPlay");

            Spaced(true);
            // With the prompt on, autoplay asks for the answer in a window; Good there counts Q1
            // correct.
            Run("click BtnPlay", "click btnPlay", "wait 1", "wait 1");
            Assert.Contains("[window opened] Answer", Output.ToString());
            Run("click GoodButton");
            Assert.Equal("3 new, 0 missed, 1 correct", Counters());
            Assert.Equal("1/3 Q2", Shown());
            // Stopping rebuilds the queue, new cards before missed ones, and shows the card now at
            // the same place.
            Run("click BtnFail");
            Assert.Equal("2/3 Q3", Shown());
            Run("click btnPlay");
            Assert.Equal("2/3 Q4", Shown());
        }

        [Fact]
        public void PlaySelectedTakesTheSelectedSetOrEverySetOfASelectedGroup()
        {
            FourCards();
            Run("click BtnNew", "click AssetBrowserMenuNewSet", "click BtnPlaySelected");
            // The new empty set has no cards, so both numbers are blank.
            Assert.Equal("/", Shown().Trim());
            Run("click BtnEndPlay", "click AssetBrowserNewGroupName", "click BtnPlaySelected");
            Assert.Equal("1/4 Q1", Shown());
            Run("click BtnEndPlay", "click BtnNew", "click AssetBrowserMenuNewGroup", "click BtnNew", "click AssetBrowserMenuNewSet");
            // Several sets now share the default name; the third match's host id picks one, and
            // playing all counts five cards.
            var sets = Regex.Matches(Screen(), "\\[(\\d+)\\] TextBlock \"AssetBrowserNewSetName\"");
            Run("click #" + sets[2].Groups[1].Value, "click CardViewPlaceholder", "click BtnPlayAll");
            Assert.Equal("1/5 Q1", Shown());
        }
    }
}
