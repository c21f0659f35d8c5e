/*
 * A ribbon group whose delete and fit commands, held as resources, are pointed at the designer and
 * element just selected; with no element selected, the whole group collapses. Warning 1591 about
 * missing XML comments is silenced here.
 */
#pragma warning disable 1591

namespace UnderGradFlash
{
  public partial class RibbonGroupAsset : System.Windows.Controls.UserControl
  {
    public RibbonGroupAsset()
    {
      InitializeComponent();
    }

    public void OnDesignerSelectedElement(CardFaceDesigner designer, System.Windows.FrameworkElement element)
    {
      ((DeleteAssetCommand)Resources["DeleteAssetCommand"]).Designer = designer;
      ((FitAssetCommand)Resources["FitAssetCommand"]).Designer = designer;
      ((DeleteAssetCommand)Resources["DeleteAssetCommand"]).Element = element;
      ((FitAssetCommand)Resources["FitAssetCommand"]).Element = element;
      // A null element means nothing is selected, so the group's controls are hidden.
      LayoutRoot.Visibility = element != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }
  }
}
