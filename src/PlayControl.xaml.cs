/*
 * Runs a flash-card study session over the cards of one or more card sets, in one of two modes
 * chosen by Settings.Instance.PlayMode. The status mode filters cards by a status string (New,
 * Missed or Correct); the spaced mode schedules cards by their LastViewed and NextView dates and
 * their interval, iteration and EF values. SetCardSets fills CardQuery, Initialize builds
 * cardIndexes (a queue of positions into CardQuery), updateCounters refreshes the tallies, and
 * BrowseNext shows the card at one queue slot; ratings, filter changes and resets rerun parts of
 * that sequence. Buttons, keys and the Answer dialog all reach the same rating handlers. Autoplay
 * uses advanceTimer to flip each card and then advance or prompt, while progressTimer fills a
 * progress bar in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;

namespace UnderGradFlash
{
    public partial class PlayControl : UserControl
    {
        /// <summary>
        /// Every card from the loaded sets, in set order. Queue entries and rating handlers reach a
        /// card by its position here, so the list must not be reordered while a queue built from it
        /// is in use.
        /// </summary>
        private List<Card> CardQuery = new List<Card>();
        // shuffled list of card "indexes" to view
        List<int> cardIndexes;
        // index variable to access list of card "indexes" to view
        int cardIndex = -1;

        /// <summary>
        /// Created anew on each autoplay start, with an interval of AdvanceDelay whole seconds.
        /// Each tick either flips the shown card or moves on from it.
        /// </summary>
        DispatcherTimer advanceTimer;
        /// <summary>
        /// Created once in the constructor and reused across autoplay runs; only its Interval is
        /// changed on each start.
        /// </summary>
        DispatcherTimer progressTimer;

        /// <summary>
        /// These three tallies are filled only by updateNormalCounters. BtnCorrect_Click and
        /// BtnIncorrect_Click read newCount right after a recount.
        /// </summary>
        int newCount;
        int missedCount;
        int correctCount;

        /// <summary>
        /// A single dialog instance is kept and shown again on each Go To request, so the handler
        /// for its Closed event is attached per showing and detached when it fires.
        /// </summary>
        GotoCardDialog gotoCardDialog;

        /// <summary>
        /// Registers CardFaceCanvas as a dependency property with a null default, so it can be set
        /// through XAML or bindings; changes are routed to OnCardFaceCanvasChanged.
        /// </summary>
        public static readonly DependencyProperty CardFaceCanvasProperty =
            DependencyProperty.Register("CardFaceCanvas", typeof(Canvas), typeof(PlayControl),
                new PropertyMetadata(null, new PropertyChangedCallback(OnCardFaceCanvasChanged)));

        public PlayControl()
        {
            InitializeComponent();
            // progressTimer gets its Tick handler once here; StartProgressClock only sets its
            // interval and starts it.
            progressTimer = new DispatcherTimer();
            progressTimer.Tick += progressTimer_Tick;
            gotoCardDialog = new GotoCardDialog();
            KeyDown += PlayControl_KeyDown;
            cbPlaySelection.SelectionChanged += CbPlaySelection_SelectionChanged;
            // Any change to any setting restarts autoplay if it is running (see
            // Settings_PropertyChanged), so a new delay takes effect at once.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            // The delay box is two-way bound to the shared settings object, so editing it writes
            // AdvanceDelay back to the settings and raises the PropertyChanged event handled
            // above.
            TxtAdvanceDelay.SetBinding(TextBox.TextProperty, new Binding("AdvanceDelay") { Source = Settings.Instance, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// Stops both timers and drops the references to them. Because advanceTimer is then null,
        /// the rest of the class treats playback as stopped.
        /// </summary>
        public void StopTimers()
        {
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer = null;
            }
            if (progressTimer != null)
            {
                progressTimer.Stop();
                progressTimer = null;
            }
        }

        void PlayControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Maps keys onto the same handlers the buttons use, passing null sender and args. Each
            // of those handlers ignores the press when no card is shown, and the rating keys for
            // the mode that is not active do nothing. Up/C and Down/M/W rate in status mode; F, O,
            // G and E rate in spaced mode.
            switch (e.Key)
            {
                // The Ctrl key flips the current card.
                case Key.Ctrl:
                    FlipButton_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Left:
                    btnPrev_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                    btnNext_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.C:
                    BtnCorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.M:
                case Key.W:
                    BtnIncorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F:
                    BtnFail_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.O:
                    BtnOK_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.G:
                    BtnGood_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.E:
                    BtnExcellent_Click(null, null);
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the progress bar, starts a fresh advance timer, and starts the shared progress
        /// timer from a zeroed bar.
        /// </summary>
        private void StartProgressClock()
        {
            ProgressBarClock.Visibility = Visibility.Visible;
            ImgPlay.Source = new BitmapImage(new Uri("", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "");
            advanceTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, Settings.Instance.AdvanceDelay) };
            advanceTimer.Tick += new EventHandler(advanceTimer_Tick);
            advanceTimer.Start();
            ProgressBarClock.Value = 0;
            // the progress bar steps a hundred times a delay
            progressTimer.Interval = TimeSpan.FromSeconds(Settings.Instance.AdvanceDelay / 100.0);
            progressTimer.Start();
        }

        /// <summary>
        /// Hides the progress bar and stops autoplay if it is running, then rebuilds the queue and
        /// redisplays. It runs whether or not autoplay was active.
        /// </summary>
        private void EndProgressClock()
        {
            ImgPlay.Source = new BitmapImage(new Uri("", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "");
            ProgressBarClock.Visibility = Visibility.Collapsed;

            // advanceTimer is non-null only while autoplay runs, and the rest of the class uses that
            // as its "playing" flag.
            if (advanceTimer != null)
            {
                // stop the progress bar
                advanceTimer.Stop();
                advanceTimer = null;
                progressTimer.Stop();
            }

            // Stopping autoplay rebuilds the queue from the current statuses, so cards rated
            // during playback drop out of their old filters, and shows the card now at this place.
            Initialize();
            updateCounters();
            // BrowseNext wraps an index that is now past the end of the smaller rebuilt queue back
            // to 0, and turns -1 into the last slot.
            BrowseNext(cardIndex);
        }

        /// <summary>
        /// Replaces the whole card list: it clears first, so repeated calls do not accumulate
        /// cards. It then rebuilds the queue and shows the first slot.
        /// </summary>
        public void SetCardSets(List<CardSet> cardSets)
        {
            CardQuery.Clear();
            foreach (CardSet cardset in cardSets)
            {
                foreach (Card card in cardset.Cards)
                {
                    CardQuery.Add(card);
                }
            }
            // The DataContext is the same list instance that the queue indexes into.
            DataContext = CardQuery;
            Initialize();
            updateCounters();
            BrowseNext(0);
        }

        /// <summary>
        /// PlayMode true selects the status-based queue; false selects the spaced-repetition queue.
        /// Neither path shuffles here.
        /// </summary>
        private void Initialize()
        {
            if (Settings.Instance.PlayMode)
            {
                InitializeNormal(false);
            }
            else
            {
                InitializeSpaced(false);
            }
        }

        /// <summary>
        /// Rebuilds the current mode's queue with shuffling and restarts at its first slot. In
        /// spaced mode the due-review group is shuffled on every rebuild anyway.
        /// </summary>
        private void btnShuffle_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                InitializeNormal(true);
            }
            else
            {
                InitializeSpaced(true);
            }
            BrowseNext(0);
        }

        /// <summary>
        /// Builds the queue from cards whose Status equals the text of the selected combo item, in
        /// CardQuery order unless shuffled. If the selected text matches none of the three cases,
        /// the queue stays empty and BrowseNext shows the blank state.
        /// </summary>
        private void InitializeNormal(bool bshuffle)
        {
            cardIndexes = new List<int>();

            switch (((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString())
            {
                case "New":
                    // IndexOf maps each matching card back to its position in CardQuery; that
                    // position is the value the queue stores.
                    int[] nRecords = (from r in CardQuery where r.Status == "New" select CardQuery.IndexOf(r)).ToArray();
                    if (bshuffle)
                        nRecords = shuffleValues(nRecords);
                    cardIndexes.AddRange(nRecords);
                    break;
                case "Missed":
                    int[] mRecords = (from r in CardQuery where r.Status == "Missed" select CardQuery.IndexOf(r)).ToArray();
                    if (bshuffle)
                        mRecords = shuffleValues(mRecords);
                    cardIndexes.AddRange(mRecords);
                    break;
                case "Correct":
                    int[] cRecords = (from r in CardQuery where r.Status == "Correct" select CardQuery.IndexOf(r)).ToArray();
                    if (bshuffle)
                        cRecords = shuffleValues(cRecords);
                    cardIndexes.AddRange(cRecords);
                    break;
            }
        }

        /// <summary>
        /// Builds a queue of only the cards failed today, for the review-missed-only option.
        /// </summary>
        private void InitializeMissedToday(bool bshuffle)
        {
            cardIndexes = new List<int>();
            DateTime today = DateTime.Now.Date;

            // A card counts as missed when its last view and its next due view both fall on today.
            // Only RecordResponse's failure branch sets them that way.
            int[] mRecords = (from c in CardQuery
                              where c.LastViewed != null && c.NextView != null && c.LastViewed.Value.Date == today && c.NextView.Value.Date == today
                              select CardQuery.IndexOf(c)).ToArray();
            if (bshuffle)
                mRecords = shuffleValues(mRecords);
            cardIndexes.AddRange(mRecords);
        }

        /// <summary>
        /// In spaced mode the queue order is never-seen cards, then cards missed today, then due
        /// reviews. With the review-missed-only option set, only today's misses are queued; if
        /// there are none, the option is unchecked and the full queue is built instead.
        /// </summary>
        private void InitializeSpaced(bool bshuffle)
        {
            if (ReviewMissedOnly)
            {
                InitializeMissedToday(bshuffle);
                // A non-empty missed-only queue is kept as it is; the full build below is skipped.
                if (cardIndexes.Count > 0)
                    return;

                ReviewMissedCheckBox.IsChecked = false;
            }

            cardIndexes = new List<int>();

            // A card with neither date set has never been rated since it was added or reset.
            int[] nRecords = (from c in CardQuery
                              where c.LastViewed == null && c.NextView == null
                              select CardQuery.IndexOf(c)).ToArray();
            if (bshuffle)
                nRecords = shuffleValues(nRecords);
            cardIndexes.AddRange(nRecords);

            DateTime today = DateTime.Now.Date;

            // A card failed on an earlier day is a due review, not a missed card, so it is queued
            // once.
            int[] mRecords = (from c in CardQuery
                              where c.LastViewed != null && c.NextView != null && c.LastViewed.Value.Date == today && c.NextView.Value.Date == today
                              select CardQuery.IndexOf(c)).ToArray();
            if (bshuffle)
                mRecords = shuffleValues(mRecords);
            cardIndexes.AddRange(mRecords);

            // Due reviews were last seen before today and are due today or earlier, so a card
            // overdue by several days is included. This group is always shuffled, whatever
            // bshuffle says.
            int[] dRecords = (from c in CardQuery
                              where c.LastViewed != null && c.LastViewed.Value.Date < today && c.NextView != null && c.NextView.Value.Date <= today
                              select CardQuery.IndexOf(c)).ToArray();
            cardIndexes.AddRange(shuffleValues(dRecords));
        }

        /// <summary>
        /// Removes a queue slot by position. Later slots move down by one, so the current cardIndex
        /// then points at the next card.
        /// </summary>
        private void RemoveCardIndex(int index)
        {
            cardIndexes.RemoveAt(index);
        }

        private void updateCounters()
        {
            if (Settings.Instance.PlayMode)
                updateNormalCounters();
            else
                updateSpacedCounters();
        }

        /// <summary>
        /// Sorts every card into at most one spaced category by its two dates. For example, a card
        /// rated Good today with IV 2 has LastViewed today and NextView two days ahead, so it
        /// counts as correct. A card failed today has both dates on today, so it counts as missed.
        /// </summary>
        private void updateSpacedCounters()
        {
            int nCount = (from c in CardQuery where c.LastViewed == null && c.NextView == null select c).Count();

            DateTime today = DateTime.Now.Date;

            int mCount = (from c in CardQuery
                          where c.LastViewed != null && c.NextView != null && c.LastViewed.Value.Date == today && c.NextView.Value.Date == today
                          select c).Count();
            int rCount = (from c in CardQuery
                          where c.LastViewed != null && c.LastViewed.Value.Date < today && c.NextView != null && c.NextView.Value.Date <= today
                          select c).Count();
            int cCount = (from c in CardQuery
                          where c.LastViewed != null && c.LastViewed.Value.Date <= today && c.NextView != null && c.NextView.Value.Date > today
                          select c).Count();

            txtNew.Text = nCount.ToString();
            txtMissed.Text = mCount.ToString();
            txtReview.Text = rCount.ToString();
            txtCorrect.Text = cCount.ToString();
            // The review-missed-only box can be ticked only when some card was missed today.
            ReviewMissedCheckBox.IsEnabled = mCount > 0;
        }

        /// <summary>
        /// Counts by status string over all cards, not just the queue. The review count label is
        /// not touched in this mode.
        /// </summary>
        private void updateNormalCounters()
        {
            newCount = (from r in CardQuery where r.Status == "New" select r).Count();
            missedCount = (from r in CardQuery where r.Status == "Missed" select r).Count();
            correctCount = (from r in CardQuery where r.Status == "Correct" select r).Count();

            txtNew.Text = newCount.ToString();
            txtMissed.Text = missedCount.ToString();
            txtCorrect.Text = correctCount.ToString();
        }

        /// <summary>
        /// Shuffles in place by making 2 × count swaps between random positions, and returns the
        /// same array. Random.Next's upper bound is exclusive, so both picks stay in 0..count-1. An
        /// empty array skips the loop.
        /// </summary>
        private int[] shuffleValues(int[] values)
        {
            Random random = new Random();
            int count = values.Length;

            for (int i = 0; i < count * 2; i++)
            {
                int first = random.Next(0, count);
                int second = random.Next(0, count);
                int temp = values[first];
                values[first] = values[second];
                values[second] = temp;
            }

            return values;
        }

        public Canvas CardFaceCanvas
        {
            get { return GetValue(CardFaceCanvasProperty) as Canvas; }
            set { SetValue(CardFaceCanvasProperty, value); }
        }

        private static void OnCardFaceCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        // adjust Browse card index
        private void BrowseNext(int newIndex)
        {
            // Each newly shown card starts on its first face. Which physical face that is depends
            // on ShowFrontFace.
            ShowingFirstFace = true;

            // An empty queue clears the labels and sets cardIndex to -1. Every navigation and
            // rating handler checks for -1 before indexing, so this is the state they guard
            // against.
            if (cardIndexes.Count == 0)
            {
                TxtCardIndex.Text = "";
                TxtCardCount.Text = "";
                txtFrontBack.Text = "";
                txtCardStatus.Text = "";
                cardIndex = -1;

                TextBlock message = new TextBlock();
                message.Text = "";
                message.HorizontalAlignment = HorizontalAlignment.Center;
                message.VerticalAlignment = VerticalAlignment.Center;
                message.FontSize = 24;
                CardFaceCanvasContainer.Content = message;
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                return;
            }

            // Wraps around both ends: with 5 slots, -1 becomes 4 and 5 becomes 0. The rating
            // handlers rely on this when they step past either end.
            if (newIndex < 0)
                newIndex = cardIndexes.Count - 1;
            if (newIndex >= cardIndexes.Count)
                newIndex = 0;

            cardIndex = newIndex;
            ShowCardFace();

            // The displayed position is 1-based; GotoCard subtracts 1 to turn it back into a slot.
            TxtCardIndex.Text = (cardIndex + 1).ToString();
            TxtCardCount.Text = cardIndexes.Count.ToString();

            if (Settings.Instance.PlayMode)
                txtCardStatus.Text = CardQuery[cardIndexes[cardIndex]].Status;
            else
                txtCardStatus.Text = CardQuery[cardIndexes[cardIndex]].SpacedStatus;

            // During autoplay, restarting the advance timer gives each newly shown card the full
            // delay, and the bar is reset to match.
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer.Start();
                ProgressBarClock.Value = 0;
            }
        }

        /// <summary>
        /// Reads the card through both levels of indexing: the queue slot gives a CardQuery
        /// position, and that position gives the card. The face chosen comes from ShowFrontFace.
        /// </summary>
        private void ShowCardFace()
        {
            if (ShowFrontFace)
            {
                Canvas front = CardQuery[cardIndexes[cardIndex]].FrontFace.GetCanvas();
                SetCardFace(front);
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                txtFrontBack.Text = "";
            }
            else
            {
                Canvas back = CardQuery[cardIndexes[cardIndex]].BackFace.GetCanvas();
                SetCardFace(back);
                CardFaceContainer.Background = Settings.Instance.CardBackBackground;
                txtFrontBack.Text = "";
            }
        }

        /// <summary>
        /// The face canvas is placed directly into the container. Only RichTextBox elements that
        /// are direct children of the canvas are made read-only; nested ones are not visited.
        /// </summary>
        private void SetCardFace(Canvas canvas)
        {
            CardFaceCanvasContainer.Content = canvas;

            foreach (UIElement child in canvas.Children)
            {
                RichTextBox richTextBox = child as RichTextBox;
                if (richTextBox != null)
                    richTextBox.IsReadOnly = true;
            }
        }

        /// <summary>
        /// A restart through EndProgressClock also rebuilds the queue. The new timers then read the
        /// current AdvanceDelay.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (advanceTimer != null)
            {
                EndProgressClock();
                StartProgressClock();
            }
        }

        /// <summary>
        /// A card's turn takes two ticks. The first tick flips it to its second face. The second
        /// tick either opens the Answer prompt or moves on; past the last slot it stops autoplay
        /// and returns to the first card.
        /// </summary>
        private void advanceTimer_Tick(object sender, EventArgs e)
        {
            if (cardIndex == -1)
                return;

            if (ShowingFirstFace)
            {
                ProgressBarClock.Value = 0;
                FlipButton_Click(null, null);
                return;
            }

            // While the prompt is open, both timers are paused so that nothing advances under it.
            // Answer_Closed restarts them and applies the chosen rating.
            if (Settings.Instance.AutoPrompt)
            {
                Answer answer = new Answer(Settings.Instance.PlayMode);
                answer.Closed += new EventHandler(Answer_Closed);
                answer.Show();
                ProgressBarClock.Value = 0;
                advanceTimer.Stop();
                progressTimer.Stop();
                return;
            }

            if (cardIndex < cardIndexes.Count - 1)
            {
                BrowseNext(cardIndex + 1);
            }
            else
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
        }

        /// <summary>
        /// Resumes the timers, then applies the rating from the dialog through the same handlers as
        /// the buttons: -1 incorrect, 0 correct, 1 fail, 2 OK, 3 good, 4 excellent. Any other value
        /// applies no rating, but the timers still resume. A rating handler may then end autoplay,
        /// which stops the timers again.
        /// </summary>
        private void Answer_Closed(object sender, EventArgs e)
        {
            advanceTimer.Start();
            progressTimer.Start();

            Answer answer = sender as Answer;
            switch (answer.GetAnswer)
            {
                case -1:
                    BtnIncorrect_Click(null, null);
                    break;
                case 0:
                    BtnCorrect_Click(null, null);
                    break;
                case 1:
                    BtnFail_Click(null, null);
                    break;
                case 2:
                    BtnOK_Click(null, null);
                    break;
                case 3:
                    BtnGood_Click(null, null);
                    break;
                case 4:
                    BtnExcellent_Click(null, null);
                    break;
            }
        }

        private void progressTimer_Tick(object sender, EventArgs e)
        {
            // Adds one step per tick. StartProgressClock and BrowseNext reset the value to 0.
            ProgressBarClock.Value = ProgressBarClock.Value + 1;
        }

        /// <summary>
        /// Only starts the first half of the flip animation. The face itself is swapped in
        /// StoryboardFlipToMiddle_Completed.
        /// </summary>
        private void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (cardIndex == -1) return;

            StoryboardFlipToMiddle.Begin();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (cardIndex == -1) return;

            BrowseNext(cardIndex + 1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (cardIndex == -1) return;

            BrowseNext(cardIndex - 1);
        }

        /// <summary>
        /// Refuses to start with nothing to show, and unchecks the toggle again. Otherwise the
        /// toggle's checked state decides whether autoplay starts or stops.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (cardIndex == -1 || cardIndexes.Count == 0)
            {
                btnPlay.IsChecked = false;
                return;
            }

            // start the progress bar task, if checked
            if (btnPlay.IsChecked == true)
            {
                StartProgressClock();
            }
            else
            {
                // else, end the progress bar task
                EndProgressClock();
            }
        }

        private void BtnResetToNew_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                ResetStatusToNew();
            else
                ResetToNew();
        }

        /// <summary>
        /// Clears both dates so every card falls into the spaced new group. It also restores the
        /// starting scheduling values (IV 2, Iteration 1, EF 2.5) that RecordResponse's first
        /// successful rating builds on.
        /// </summary>
        private void ResetToNew()
        {
            foreach (var card in CardQuery)
            {
                card.LastViewed = null;
                card.NextView = null;
                card.IV = 2;
                card.Iteration = 1;
                card.EF = 2.5;
            }
            Initialize();
            updateCounters();
            BrowseNext(0);
        }

        /// <summary>
        /// Marks every card New, so in status mode only the New filter matches anything afterwards.
        /// </summary>
        private void ResetStatusToNew()
        {
            foreach (var card in CardQuery)
            {
                card.Status = "New";
            }
            Initialize();
            updateCounters();
            BrowseNext(0);
        }

        /// <summary>
        /// Runs at the midpoint of the flip. It sets the projection to 180 degrees, toggles which
        /// face counts as showing, draws that face, and then plays the second half.
        /// </summary>
        private void StoryboardFlipToMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 180;
            ShowingFirstFace = !ShowingFirstFace;
            ShowCardFace();
            StoryboardFlipFromMiddle.Begin();
        }

        /// <summary>
        /// Enter moves focus to the play button. A TextBox's two-way binding writes its value to
        /// the source when focus leaves it, so this commits the typed delay.
        /// </summary>
        private void TxtAdvanceDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnPlay.Focus();
        }

        /// <summary>
        /// Returns both projections to 0 degrees so the next flip starts from an unrotated card.
        /// </summary>
        private void StoryboardFlipFromMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 0;
            PlaneProjectionBorder.RotationY = 0;
        }

        /// <summary>
        /// Marks the card Correct in status mode. In the New and Missed views the card no longer
        /// matches the filter, so its slot is removed and cardIndex is stepped back one. The
        /// following BrowseNext(cardIndex + 1) then lands on the card that moved into that slot;
        /// from slot 0 it goes to -1 and then to 0.
        /// </summary>
        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            CardQuery[cardIndexes[cardIndex]].Status = "Correct";

            string playModeString = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            switch (playModeString)
            {
                case "New":
                case "Missed":
                    cardIndexes.Remove(cardIndexes[cardIndex]);
                    cardIndex--;
                    break;
            }

            updateCounters();

            // When the New view has just run out, the handler looks for a combo item with the
            // matching content. If one is found, changing the selection raises SelectionChanged,
            // and that handler rebuilds the queue. Any running autoplay is stopped before the
            // first slot is shown.
            if (playModeString == "New" && newCount == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                cardIndex = 0;

                if (advanceTimer != null)
                {
                    EndProgressClock();
                    btnPlay.IsChecked = false;
                }
                BrowseNext(0);
                return;
            }

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex + 1);
                return;
            }

            // In autoplay, rating the last slot ends playback instead of wrapping around.
            if (cardIndex >= cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex + 1);
            }
        }

        /// <summary>
        /// The mirror of BtnCorrect_Click: it marks the card Missed and removes it from the New and
        /// Correct views, where it no longer belongs, stepping cardIndex back so the next
        /// BrowseNext shows the card that moved up.
        /// </summary>
        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            CardQuery[cardIndexes[cardIndex]].Status = "Missed";

            string curPlayMode = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            switch (curPlayMode)
            {
                case "New":
                case "Correct":
                    cardIndexes.Remove(cardIndexes[cardIndex]);
                    cardIndex--;
                    break;
            }

            updateCounters();

            if (curPlayMode == "New" && newCount == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                cardIndex = 0;

                if (advanceTimer != null)
                {
                    EndProgressClock();
                    btnPlay.IsChecked = false;
                }
                BrowseNext(0);
                return;
            }

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex + 1);
                return;
            }

            // else, we have additional items in the playback cycle
            if (cardIndex >= cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex + 1);
            }
        }

        /// <summary>
        /// Changing the status filter rebuilds the queue from the start. Focus then moves to the
        /// flip button, so the arrow and letter keys reach this control's KeyDown handler.
        /// </summary>
        private void CbPlaySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Initialize();
            updateCounters();
            BrowseNext(0);
            FlipButton.Focus();
        }

        /// <summary>
        /// A fail rating (rate 0) schedules the card for today. The card keeps its queue slot, so
        /// it comes round again on this pass, and after any rebuild it is also in the missed-today
        /// group.
        /// </summary>
        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            RecordResponse(CardQuery[cardIndexes[cardIndex]], 0);
            updateSpacedCounters();

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex + 1);
                return;
            }

            if (cardIndex >= cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex + 1);
            }
        }

        /// <summary>
        /// OK is rate 2, which still takes RecordResponse's failure branch. It differs from Fail
        /// only in the EF penalty: 2.5 becomes 2.18 instead of 1.7.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            RecordResponse(CardQuery[cardIndexes[cardIndex]], 2);
            updateSpacedCounters();

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex + 1);
                return;
            }

            if (cardIndex >= cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex + 1);
            }
        }

        /// <summary>
        /// Good (rate 4) schedules the card into the future and removes its slot.
        /// BrowseNext(cardIndex) then shows the card that moved into that slot.
        /// </summary>
        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            RecordResponse(CardQuery[cardIndexes[cardIndex]], 4);
            RemoveCardIndex(cardIndex);

            // reset the review mode checkbox when no missed cards are left
            if (ReviewMissedOnly && cardIndexes.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                Initialize();
                updateCounters();
                cardIndex = 0;

                if (advanceTimer != null)
                {
                    EndProgressClock();
                    btnPlay.IsChecked = false;
                }
                BrowseNext(0);
                return;
            }

            updateSpacedCounters();

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex);
                return;
            }

            // The slot has already been removed, so cardIndex equal to Count means the rated card
            // was the last one. For example, with 3 slots and cardIndex 2, Count becomes 2 and 2 >
            // 1, so playback ends.
            if (cardIndex > cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex);
            }
        }

        /// <summary>
        /// Same flow as Good but with rate 5. Rate 5 only makes a difference from the third
        /// successful iteration on, where it lengthens the interval.
        /// </summary>
        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (cardIndex == -1)
                return;

            RecordResponse(CardQuery[cardIndexes[cardIndex]], 5);
            RemoveCardIndex(cardIndex);

            // reset the review mode checkbox when no missed cards are left
            if (ReviewMissedOnly && cardIndexes.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                Initialize();
                updateCounters();
                cardIndex = 0;

                if (advanceTimer != null)
                {
                    EndProgressClock();
                    btnPlay.IsChecked = false;
                }
                BrowseNext(0);
                return;
            }

            updateSpacedCounters();

            if (advanceTimer == null)
            {
                BrowseNext(cardIndex);
                return;
            }

            if (cardIndex > cardIndexes.Count - 1)
            {
                EndProgressClock();
                btnPlay.IsChecked = false;
                BrowseNext(0);
            }
            else
            {
                BrowseNext(cardIndex);
            }
        }

        /// <summary>
        /// Updates a card's spaced schedule. Rates 0 to 3 reset the card: Iteration 1, IV 1, and
        /// both dates set to today, which is the missed-today pattern. Rates 4 and 5 grow the
        /// interval by iteration. For example, a fresh card (IV 2, Iteration 1, EF 2.5) rated Good
        /// is due in 2 days; rated Good again at Iteration 2 it gets IV 4; at Iteration 3 it gets
        /// CalculateInterval(2.5, 4) = 10 days. Other rates change nothing.
        /// </summary>
        private void RecordResponse(Card card, int rate)
        {
            switch (rate)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    card.EF = CalculateEF(card.EF, rate);
                    card.Iteration = 1;
                    card.IV = 1;
                    card.NextView = DateTime.Now.Date;
                    card.LastViewed = DateTime.Now.Date;
                    break;
                case 4:
                case 5:
                    // EF is updated with q = 4 for both successful rates. With q = 4 the change is
                    // 0.1 - 1 × 0.1 = 0, so a success leaves EF where it was.
                    card.EF = CalculateEF(card.EF, 4);
                    switch (card.Iteration)
                    {
                        case 1:
                            // A card just failed has IV 1 and keeps it on its first success, so it
                            // is due tomorrow; otherwise the first success gives 2 days.
                            if (card.IV != 1)
                                card.IV = 2;
                            break;
                        case 2:
                            if (card.IV == 1)
                                card.IV = 2;
                            else
                                card.IV = 4;
                            break;
                        default:
                            card.IV = CalculateInterval(card.EF, rate);
                            break;
                    }

                    card.Iteration += 1;
                    card.NextView = DateTime.Now.Date.AddDays(card.IV);
                    card.LastViewed = DateTime.Now.Date;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The EF change shrinks as q rises. q = 5 gives +0.1 (2.5 becomes 2.6); q = 2 gives 0.1 -
        /// 3 × 0.14 = -0.32; q = 0 gives 0.1 - 5 × 0.18 = -0.8. The result never goes below 1.3;
        /// for example, 1.4 with q = 0 would be 0.6 and is raised to 1.3.
        /// </summary>
        private double CalculateEF(double ef, int q)
        {
            double EFnew = ef + (0.1 - (5 - q) * (0.08 + (5 - q) * 0.02));

            return EFnew < 1.3 ? 1.3 : EFnew;
        }

        /// <summary>
        /// Multiplies rate by EF and rounds up any fractional part: 4 × 2.5 = 10 stays 10, 5 × 2.5
        /// = 12.5 becomes 13, and 4 × 1.3 = 5.2 becomes 6.
        /// </summary>
        private int CalculateInterval(double ef, int q)
        {
            double interval = q * ef;
            return interval % 1 == 0 ? (int)interval : (int)interval + 1;
        }

        /// <summary>
        /// If CheckBox is checked: Restrict reviews to those missed today.
        /// </summary>
        private bool ReviewMissedOnly
        {
            // An indeterminate or unset check state counts as unchecked.
            get { return ReviewMissedCheckBox.IsChecked.GetValueOrDefault(); }
        }

        /// <summary>
        /// Toggling the option rebuilds the spaced queue with or without the missed-only
        /// restriction, then returns focus to the flip button for the keyboard.
        /// </summary>
        private void ReviewMissedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            Initialize();
            updateCounters();
            BrowseNext(0);
            FlipButton.Focus();
        }

        private bool FrontsFirst
        {
            get { return !BacksFirstCheckBox.IsChecked.GetValueOrDefault(); }
        }

        private bool ShowingFirstFace { get; set; }

        /// <summary>
        /// Combines the face being shown with the fronts-first choice. For example, with backs
        /// first checked and the first face showing, this returns false, so the back is drawn.
        /// </summary>
        private bool ShowFrontFace
        {
            get
            {
                if (ShowingFirstFace)
                    return FrontsFirst;

                return !FrontsFirst;
            }
        }

        /// <summary>
        /// After the checkbox flips FrontsFirst, this toggle and the toggle in the flip's midpoint
        /// handler cancel out, so the card stays on its first face, which is now the other physical
        /// face. For example, a front shown first becomes the back shown first.
        /// </summary>
        private void BacksFirstCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // toggle which face is shown
            ShowingFirstFace = !ShowingFirstFace;

            // switch the viewing face
            FlipButton_Click(null, null);
        }

        private void GotoCardButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is attached on every showing, which is why DialogGotoCard detaches it
            // first.
            gotoCardDialog.Closed += new EventHandler(DialogGotoCard);
            gotoCardDialog.Show();
        }

        private void DialogGotoCard(object sender, EventArgs e)
        {
            // unsubscribe
            gotoCardDialog.Closed -= new EventHandler(DialogGotoCard);

            // if not OK'ed...
            if (true != gotoCardDialog.DialogResult)
                return;

            // get the integer from the dialog
            int newIndex;
            // Text that is not a whole number is ignored.
            if (!int.TryParse(gotoCardDialog.CardNumber.Text, out newIndex))
                return;

            // The entered number is the 1-based position shown in the card index label: entering 3
            // selects slot 2, and entering 0 gives -1, which the range check rejects.
            var queueIndex = newIndex - 1;

            // test for legal value
            if (queueIndex < 0 || queueIndex >= cardIndexes.Count)
                return;

            // jump to the card
            BrowseNext(queueIndex);
        }
    }
}
