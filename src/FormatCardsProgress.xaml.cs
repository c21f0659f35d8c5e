/*
 * Code-behind for a child window with no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
    public partial class FormatCardsProgress : ChildWindow
    {
        public FormatCardsProgress()
        {
            InitializeComponent();
        }
    }
}
