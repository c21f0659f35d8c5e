/*
 * A navigation page whose content comes entirely from its XAML; arriving at it runs no extra code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace UnderGradFlash
{
    public partial class Print4 : Page
    {
        public Print4()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}
