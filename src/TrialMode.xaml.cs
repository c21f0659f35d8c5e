using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// Tells the user that the trial holds no more cards.
    /// </summary>
    public partial class TrialMode : ChildWindow
    {
        public TrialMode()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
