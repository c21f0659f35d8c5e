/*
 * A rich text box that, when clicked, passes focus to a different RichTextBox lying under the
 * pointer, if one exists, and makes itself read-only.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UnderGradFlash
{
    public class RTB : RichTextBox
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var point = e.GetPosition(this);
            // FindElementsInHostCoordinates expects root-visual coordinates, so the click point is
            // first converted out of this box's own space.
            GeneralTransform gt = this.TransformToVisual(Application.Current.RootVisual);
            point = gt.Transform(point);
            var elements =
                VisualTreeHelper.FindElementsInHostCoordinates(point, Application.Current.RootVisual);
            // The hit list includes this box itself, so it is excluded.
            UIElement RTB = elements.Where(a => a is RichTextBox && a != this).FirstOrDefault();
            if (RTB != null)
            {
                this.IsReadOnly = true;
                (RTB as RichTextBox).Focus();
            }
        }
    }
}
