/*
 * Code-behind for a ribbon group control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    public partial class RibbonGroupCards : UserControl
    {
        public RibbonGroupCards()
        {
            InitializeComponent();
        }
    }
}
