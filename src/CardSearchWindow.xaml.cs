/*
 * Searches the text of every card face in the storage browser's card groups with a regular
 * expression, listing matching faces in a grid and handing a selected one to the storage browser.
 * The list of sets is built on the UI thread and then walked on a BackgroundWorker, which gathers
 * cards into batches in a shared SearchState. For each batch it reports progress and spins until
 * ProgressChanged has matched that batch on the UI thread and cleared the running flag. Matches
 * collect in ResultsList and are bound to the grid only when the worker completes; a cancelled run
 * discards them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using Telerik.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
	public partial class CardSearchWindow : ChildWindow
	{
		/// <summary>
		/// Holds copies of matching faces; filled only from ProgressChanged and bound to the grid
		/// in RunWorkerCompleted.
		/// </summary>
		List<SearchResult> ResultsList;

		BackgroundWorker SearchWorker;

		public CardSearchWindow()
		{
			InitializeComponent();
			ResultsList = new List<SearchResult>();
			SearchWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			SearchWorker.DoWork += SearchWorker_DoWork;
			SearchWorker.ProgressChanged += SearchWorker_ProgressChanged;
			SearchWorker.RunWorkerCompleted += SearchWorker_RunWorkerCompleted;

			KeyUp += (sender, e) =>
				{
					switch (e.Key)
					{
						case Key.Escape:
							SearchWorker.CancelAsync();
							DialogResult = false;
							break;
					}
				};
		}

		/// <summary>
		/// Fills in the pattern and opens the dialog without searching; the user starts the search
		/// with the button or Enter.
		/// </summary>
		public void Search(string pattern)
		{
			Show();
			SearchText.Text = pattern;
			SearchProgress.Visibility = Visibility.Collapsed;
			SearchCancelled.Visibility = Visibility.Collapsed;
		}

		void	Search()
		{
			// Pressing Search while a run is active acts as a cancel: a new search needs another
			// press after the worker finishes.
			if (SearchWorker.IsBusy) // Cancel any currently running search operation
			   {
			   SearchWorker.CancelAsync();
			   return;
			   }
			SearchText.SelectAll();
			Results.ItemsSource = null;
			ResultsList.Clear();
			Results.SelectedItem = null;
			ResultCount.Text = ResultsList.Count.ToString();

			string pattern = SearchText.Text;
			if (string.IsNullOrEmpty(pattern))
			   return;

			try
			   {

			   // The non-capturing group makes the word boundaries cover every alternative, so
			   // "cat|dog" becomes \b(?:cat|dog)\b rather than binding \b only to "cat" and "dog"
			   // at the ends.
			   if (WholeWord.IsChecked == true)
			      pattern = @"\b(?:" + pattern + @")\b";

			   // An invalid pattern throws here and lands in the catch below, so the worker never
			   // starts.
			   Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
			   if (CaseSensitive.IsChecked == true)
			      regex = new Regex(pattern);

			   SearchState state = new SearchState{
			      Regex = regex,
			      Sets = new List<CardSet>(),
			      positions = 0,
			   };

			   // The sets are gathered on the UI thread; the worker iterates only this list.
			   foreach (CardGroup CardGroup in App.Instance.MainContent.StorageBrowser.CardGroups)
			      {
			      foreach (CardSet CardSet in CardGroup.CardSets)
			         {
			         state.Sets.Add(CardSet);

					   state.positions += CardSet.Cards.Count;
			         }
			      }
			   SearchProgressBar.Minimum = 0;	// The progress bar's values are not times - they're
			   SearchProgressBar.Maximum = state.positions;	// the numbers of cards processed so far.
			   SearchProgressBar.Value = 0;
			   SearchProgress.Visibility = Visibility.Visible;
			   SearchCancelled.Visibility = Visibility.Collapsed;
				// Batch size is about one batch per pixel of bar width: 1000 cards on a 200-wide
				// bar gives 1000 / 200 + 1 = 6 cards per batch.
				state.Granularity = state.positions / (int)SearchProgressBar.Width + 1;

			   SearchWorker.RunWorkerAsync(state);
			   }
			catch (Exception e)
			   {
			   MessageBox.Show(e.Message);
			   }
		}

		void	SearchWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// ProgressPercentage carries the running card count, matching the Maximum set to the
			// total card count.
			SearchProgressBar.Value = e.ProgressPercentage;
			SearchState state = e.UserState as SearchState;

			foreach (Card Card in state.cards)
				{
				// Matching stops early on cancel, but running is still cleared below so the worker
				// leaves its wait loop.
				if (SearchWorker.CancellationPending)
				   break;

				SearchResult result = new SearchResult();
				result.CardGroup = state.CardSet.CardGroup;
				result.CardSet = state.CardSet;
				Search(Card, state.Regex, result);
				}

			ResultCount.Text = ResultsList.Count.ToString();
			// Releases the worker spinning in DoWork; if this were not reached the worker would
			// loop forever.
			state.running = false;
		}

		void	SearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
				{
				SearchProgress.Visibility = Visibility.Collapsed;
				SearchCancelled.Visibility = Visibility.Visible;
				ResultsList.Clear();
				ResultCount.Text = ResultsList.Count.ToString();
				return;
				}

			// DoWork stores a caught exception in Result instead of rethrowing, so it is checked
			// here and any results found before the error are still shown.
			Exception error = e.Result as Exception;
			if (error != null)
			   MessageBox.Show(error.Message);

			SearchProgress.Visibility = Visibility.Collapsed;
			Results.ItemsSource = ResultsList;

			ResultCount.Text = ResultsList.Count.ToString();

			if (ResultsList.Count > 0)
			   {
			   Results.SelectedItem = ResultsList.First();
			   Results.UpdateLayout();
			   Results.ScrollIntoView(Results.SelectedItem, Results.Columns.First());
			   }
		}

		void	SearchWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null;

			try
				{
				BackgroundWorker w = sender as BackgroundWorker;
				SearchState state = e.Argument as SearchState;
				// Counts cards across all sets, so the reported value keeps rising from set to
				// set.
				var positions = 0;

				foreach (CardSet CardSet in state.Sets)
					{
					if (w.CancellationPending)
						{
						e.Cancel = true;
						break;
						}

					state.CardSet = CardSet;
					state.cards = new List<Card>();

					foreach (Card Card in CardSet.Cards)
						{
						if (w.CancellationPending)
						   {
						   e.Cancel = true;
						   break;
						   }

						++positions;

						state.cards.Add(Card);

						// With a batch size of 6, progress is reported after the 6th, 12th, 18th
						// card and so on.
						if (state.cards.Count < state.Granularity)
							continue;

						state.running = true;
						w.ReportProgress(positions, state);

						while (state.running)	// The thread here doesn't do anything, it just keeps looping, waiting for the message pump to finish
						   System.Threading.Thread.Sleep(1);

						state.cards = new List<Card>();
						}

					// Flushes the leftover cards of the set, which can be an empty batch or one
					// cut short by cancellation.
					state.running = true;
					w.ReportProgress(positions, state);
					while (state.running)
					   System.Threading.Thread.Sleep(1);
					}
				}

			catch (Exception x)
				{
				e.Result = x;
			   }
		}

		/// <summary>
		/// Sets the group on the shared result, then searches each of its sets.
		/// </summary>
		void	Search(CardGroup CardGroup, Regex regex, SearchResult result)
		{
			result.CardGroup = CardGroup;
			foreach (CardSet CardSet in result.CardGroup.CardSets)
				Search(CardSet, regex, result);
		}

		void	Search(CardSet CardSet, Regex regex, SearchResult result)
		{
			result.CardSet = CardSet;
			foreach (Card Card in result.CardSet.Cards)
				{
				Search(Card, regex, result);
				}
		}

		void	Search(Card Card, Regex regex, SearchResult result)
		{
			// The scope check boxes are read here, which works because this runs from
			// ProgressChanged on the UI thread.
			result.Card = Card;
			if (ScopeBothSides.IsChecked == true || ScopeFrontOnly.IsChecked == true)
			   Search(result.Card.FrontFace, regex, result);

			if (ScopeBothSides.IsChecked == true || ScopeBackOnly.IsChecked == true)
			   Search(result.Card.BackFace, regex, result);
		}

		void	Search(CardFace CardFace, Regex regex, SearchResult result)
		{
			result.CardFace = CardFace;
			StringBuilder sb = new StringBuilder();
			// Pieces are joined with no separator, so a match can span two pieces of canvas text.
			foreach (string s in result.CardFace.GetCanvasText())
				{
				sb.Append(s);
				}

			result.Text = sb.ToString();
			if (result.Text == "")
			   return;

			MatchCollection mc = regex.Matches(result.Text);
			// A face yields one result however many matches it has.
			if (mc.Count <= 0)
			   return;

			// The result passed in is reused for every face, so a copy is stored to keep later
			// faces from overwriting the listed entry.
			SearchResult snapshot = new SearchResult();
			snapshot.CardGroup = result.CardGroup;
			snapshot.CardSet = result.CardSet;
			snapshot.Card = result.Card;
			snapshot.CardFace = result.CardFace;
			snapshot.Text = result.Text;
			ResultsList.Add(snapshot);
		}

		void	OKButton_Click(object sender, RoutedEventArgs e)
		{
			OK();
		}

		void	OK()
		{
			SearchResult result;
			// The loop body runs at most once: it acts as an if on a SearchResult being selected.
			while ((result = Results.SelectedItem as SearchResult) != null)
			   {
			   App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
				break;
			   }
			SearchWorker.CancelAsync();
			DialogResult = true;
		}

		void	CancelButton_Click(object sender, RoutedEventArgs e)
		{
			SearchWorker.CancelAsync();
			DialogResult = false;
		}

		void	Results_Populated(object sender, PopulatingEventArgs e)
		{
			e.Cancel = true;
		}

		private void SearchButton_Click(object sender, RoutedEventArgs e)
		{
			Search();
		}

		void	Results_RowClicked(object sender, DataGridRowClickedArgs e)
		{
			SearchResult result;
			while ((result = Results.SelectedItem as SearchResult) != null)
				{
				App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
				break;
				}
		}

		void	Results_RowDoubleClick(object sender, DataGridRowClickedArgs e)
		{
			OK();
		}

		void	SearchText_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key)
				{
				case Key.Enter:
					Search();
					break;
				}
		}

		void	Results_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key)
				{
				case Key.Enter:
					OK();
					break;
				}
		}

		/// <summary>
		/// Shared by the worker and UI threads; cards and CardSet hold the current batch, and
		/// running is the handshake flag the worker sets and ProgressChanged clears.
		/// </summary>
		class SearchState
		{
			public Regex Regex { get; set; }

			public List<CardSet> Sets { get; set; }

			public int positions { get; set; }

			public CardSet CardSet { get; set; }

			public List<Card> cards { get; set; }

			public bool running { get; set; }

			public int Granularity { get; set; }
		}
    }
}
