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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ChildWindow_KeyDown(object sender, KeyEventArgs c)
        {
            // Escape does the same as Cancel: the window closes without saving or shutting down.
            if (c.Key == Key.Escape)
                this.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Yes saves first and then ends the application; this window is not closed itself.
            App.Instance.SaveAndShutdown();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // No ends the application without saving.
            App.Instance.Shutdown();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
