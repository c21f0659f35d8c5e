/*
 * A confirmation window for quitting: OK shuts the whole application down through App.Instance,
 * while Cancel or the Escape key only closes this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnderGradFlash
{
    public partial class ExitConfirmation : ChildWindow
    {
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) this.Close();
        }

        public ExitConfirmation()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }
    }
}
