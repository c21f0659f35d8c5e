/*
 * User control with no behavior of its own beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace UnderGradFlash
{
  public partial class SpacedCardStats : UserControl
  {
    public SpacedCardStats()
    {
      InitializeComponent();
    }
  }
}
