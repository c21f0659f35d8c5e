#if WINDOWS_PHONE
using Microsoft.Phone.Controls;
#else
using System.Windows.Controls;
#endif
using System.ComponentModel;

namespace UnderGradFlash
{
    public partial class ThumbnailList : UserControl
    {
        public ThumbnailList()
        {
            InitializeComponent();
            Settings.Instance.PropertyChanged += Data_PropertyChanged;
        }

        public Card SelectedCard
        {
            get { return ListBoxCardThumbnails.SelectedItem as Card; }
            set { if (value != (Card)ListBoxCardThumbnails.SelectedItem) ListBoxCardThumbnails.SelectedItem = value; }
        }


        public System.Collections.IList SelectedCards
        {
            get { return ListBoxCardThumbnails.SelectedItems; }
            set
            {
                ListBoxCardThumbnails.SelectedItem = value.Count > 0 ? value[0] : null;
                for (int i = 1; i < value.Count; i++)
                    ListBoxCardThumbnails.SelectedItems.Add(value[i]);
            }
        }

        public void ListBoxCardThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Instance.MainContent.UpdateCardSelection();
            UpdateSpacedCardStats();
        }

        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSpacedCardStats();
        }

        public void UpdateSpacedCardStats()
        {
            Card card = ListBoxCardThumbnails.SelectedItem as Card;

            if (Settings.Instance.PlayMode || card == null)
                SpacedCardStats.Visibility = System.Windows.Visibility.Collapsed;
            else {
                SpacedCardStats.Visibility = System.Windows.Visibility.Visible;
                SpacedCardStats.StatStatus.Text = card.SpacedStatus;
                SpacedCardStats.StatInterval.Text = card.IV.ToString() + " Day interval";
                if (card.LastViewed != null) SpacedCardStats.StatLast.Text = card.LastViewed.Value.ToShortDateString();
                else SpacedCardStats.StatLast.Text = "Not Viewed";
                if (card.NextView != null) SpacedCardStats.StatNext.Text = card.NextView.Value.ToShortDateString();
                else SpacedCardStats.StatNext.Text = "Not Scheduled";
            }
        }

        #region Thumbnail size adjustment

        const double THUMBNAIL_HEIGHT = 127;

        private void SliderThumbnailSize_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            ListBoxCardThumbnails.ItemHeight = THUMBNAIL_HEIGHT * (1 - e.NewValue);
        }



        #endregion
    }


}
