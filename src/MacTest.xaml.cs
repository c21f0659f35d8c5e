/*
 * A child window that closes with a true result on OK and with false on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace UnderGradFlash
{
    public partial class MacTest : ChildWindow
    {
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
