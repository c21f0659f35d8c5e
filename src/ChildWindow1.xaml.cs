/*
 * Code-behind for a dialog whose OK and Cancel buttons set DialogResult to true or false, which
 * closes the ChildWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class ChildWindow1 : ChildWindow
    {
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
