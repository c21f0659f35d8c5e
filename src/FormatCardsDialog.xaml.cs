/*
 * Copies the editor's font choices and shares its size list, then sets the chosen font, size or
 * both on all text of every card. Each face's canvas is built, each of its rich text boxes is
 * selected whole, and the choice is applied to that selection. Each card is marked changed so that
 * its set joins the modified items, and App.Save then writes every set while a progress window
 * counts the cards.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace UnderGradFlash
{
    /// <summary>
    /// Applies one text format, a font and a size as the editor offers them, to the text of every
    /// card, then saves.
    /// </summary>
    public partial class FormatCardsDialog : ChildWindow
    {
        public FormatCardsDialog()
        {
            InitializeComponent();
            var main = App.Instance.MainContent;
            foreach (ComboBoxItem item in main.CBoxFonts.Items)
                CBoxFonts.Items.Add(new ComboBoxItem { Content = item.Content, Tag = item.Tag });
            CBoxSizes.ItemsSource = main.cmbFontSizes.ItemsSource;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var font = CBoxFonts.SelectedItem as ComboBoxItem;
            // An empty choice gives null, and that property is then left as it is.
            var size = CBoxSizes.SelectedItem as double?;
            DialogResult = true;
            var cards = App.Instance.MainContent.StorageBrowser.GetAllCardSets().SelectMany(s => s.Cards).ToList();
            var progress = new FormatCardsProgress();
            progress.ProgressBar.Maximum = cards.Count;
            progress.Show();
            foreach (var card in cards)
            {
                // Reading Canvas builds and caches the face's canvas, which is what lets the
                // card's save write the new format back.
                foreach (var face in new[] { card.FrontFace, card.BackFace })
                    foreach (var box in face.Canvas.Children.OfType<RichTextBox>())
                    {
                        box.SelectAll();
                        if (font != null)
                            box.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, new FontFamily((string)font.Tag));
                        if (size.HasValue)
                            box.Selection.ApplyPropertyValue(Inline.FontSizeProperty, size.Value);
                    }
                card.IsDirty = true;
                progress.ProgressBar.Value++;
            }
            // False keeps the program running after the save.
            App.Instance.Save(false);
            progress.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
