using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class RibbonGroupFont : UserControl
    {
    }
}
