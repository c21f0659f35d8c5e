using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// A pane of a grid that a PaneSplitter shows, hides or maximizes.
    /// </summary>
    public class PaneView : ContentControl
    {
    }
}
