/*
 * Navigation page whose OnNavigatedTo override is empty, so arriving runs no setup code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class Print6 : Page
    {
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
        }

    }
}
