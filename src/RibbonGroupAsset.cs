#pragma warning disable 1591

namespace UnderGradFlash
{
  public partial class RibbonGroupAsset : System.Windows.Controls.UserControl
  {
    public RibbonGroupAsset()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Points both ribbon commands at the current designer and element; a null element hides the
    /// strip.
    /// </summary>
    public void OnDesignerSelectedElement(CardFaceDesigner designer, System.Windows.FrameworkElement element)
    {
      ((DeleteAssetCommand)Resources["RibbonGroup1ButtonCommand"]).Designer = designer;
      ((FitAssetCommand)Resources["RibbonGroup2ButtonCommand"]).Designer = designer;
      ((DeleteAssetCommand)Resources["RibbonGroup1ButtonCommand"]).Element = element;
      ((FitAssetCommand)Resources["RibbonGroup2ButtonCommand"]).Element = element;
      // Collapsed while nothing is selected, so the commands are unreachable with a null element.
      LayoutRoot.Visibility = element != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }
  }
}
