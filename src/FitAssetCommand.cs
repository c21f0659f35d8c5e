using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace UnderGradFlash
{
    /// <summary>
    /// Fits the element to the image.
    /// </summary>
    public class FitAssetCommand : AssetCommand
    {
        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected override void OnExecute(object parameter)
        {
            // The parent must be a FrameworkElement; any other parent leaves container null and
            // the next line throws.
            FrameworkElement container = Element.Parent as FrameworkElement;
            // If the container has no explicit size, Width and Height are NaN and the sticker
            // takes NaN too.
            Element.Width = container.Width;
            Element.Height = container.Height;
            // Canvas offsets only affect layout when the parent is a Canvas.
            Canvas.SetLeft(Element, 0.0);
            Canvas.SetTop(Element, 0.0);

            // Refresh the selection adornment and thumbnail after the size and position change.
            Designer.UpdateSelectedElement();
            Designer.BuildThumbnail();
        }
    }
}
