/*
 * A dialog that asks for a card number. It focuses and selects the field on load, so typing
 * replaces the old value. It closes with true on OK or Enter, and with false on Cancel or Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace UnderGradFlash
{
    public partial class GotoCardDialog : ChildWindow
    {
        public GotoCardDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any other key leaves DialogResult unset, so the dialog stays open.
        /// </summary>
        private void ChildWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this.DialogResult = true;
            else if (e.Key == Key.Escape)
                this.DialogResult = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CardNumber.Focus();
            CardNumber.SelectAll();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
