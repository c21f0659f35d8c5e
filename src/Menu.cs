using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// A popup list of choices; choosing one, or clicking outside it, closes it.
    /// </summary>
    public class Menu : Dialog
    {
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The index of the chosen entry; null when the menu closed without a choice.
        /// </summary>
        public int? SelectedIndex { get; private set; }

        public event EventHandler Closed;

        protected override FrameworkElement GetContent()
        {
            var list = new ListBox { ItemsSource = ItemsSource };
            list.SelectionChanged += List_SelectionChanged;
            return list;
        }

        void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = ((ListBox)sender).SelectedIndex;
            if (index >= 0)
                CloseWith(index);
        }

        protected override void OnClickOutside()
        {
            CloseWith(null);
        }

        void CloseWith(int? index)
        {
            SelectedIndex = index;
            Close();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
    }
}
