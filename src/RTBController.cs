using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// Shows a card's text box with its border while it is being edited.
    /// </summary>
    public class RTBController
    {
        readonly RichTextBox box;

        public RTBController(RichTextBox box)
        {
            this.box = box;
            box.GotFocus += Box_GotFocus;
            box.LostFocus += Box_LostFocus;
        }

        void Box_GotFocus(object sender, RoutedEventArgs e)
        {
            box.BorderThickness = new Thickness(1);
        }

        void Box_LostFocus(object sender, RoutedEventArgs e)
        {
            box.BorderThickness = new Thickness(0);
        }
    }
}
