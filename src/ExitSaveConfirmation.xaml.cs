/*
 * Exit dialog that asks whether to save: Yes saves and shuts down through App.Instance, No shuts
 * down without saving, and Cancel or Escape only closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class ExitSaveConfirmation : ChildWindow
    {
        public ExitSaveConfirmation()
        {
            InitializeComponent();
        }

        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // This window does no saving itself; both steps are left to App.
            App.Instance.SaveAndShutdown();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
