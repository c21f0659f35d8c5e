using System;

namespace UnderGradFlash
{
    /// <summary>
    /// The card set chosen in the storage browser (null for none), and whether its first card is
    /// to be selected.
    /// </summary>
    public class SelectedCardSetChangedEventArgs : EventArgs
    {
        public CardSet CardSet { get; set; }

        public bool SelectFirstCard { get; set; }
    }
}
