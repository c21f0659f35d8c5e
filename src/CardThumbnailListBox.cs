using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// The list of the loaded set's cards, as thumbnails of a settable height.
    /// </summary>
    public class CardThumbnailListBox : ListBox
    {
        public CardThumbnailListBox()
        {
            DefaultStyleKey = typeof(CardThumbnailListBox);
            ItemHeight = 127;
        }

        public double ItemHeight { get; set; }
    }
}
