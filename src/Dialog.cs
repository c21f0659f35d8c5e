using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace UnderGradFlash
{
    /// <summary>
    /// Makes it easy to add popup controls to an application.
    /// </summary>
    public abstract class Dialog
    {
        private Point location;             // Popup location
        private bool dialogVisible = false; // True if the dialog should be shown
        private Popup popup = null;         // Popup host
        private Grid grid = null;           // Outer container for the content
        private Canvas canvas = null;       // Popup background
        private FrameworkElement content;   // The popup content

        /// <summary>
        /// Show the contents of the popup at a specified screen location.
        /// </summary>
        /// <param name="location">Location of the popup relative to the application.</param>
        public void Show(Point location)
        {
            // A dialog can be shown only once until Close is called; a second Show throws.
            if (dialogVisible)
                throw new InvalidOperationException();
            dialogVisible = true;
            this.location = location;
            // The popup tree is built on the first Show only; later shows reuse it, so the
            // location passed then does not move the content.
            CreatePopup();
            Application.Current.Host.Content.Resized += Host_Resized;
            popup.IsOpen = true; 
        }

        /// <summary>
        /// Hides the popup.
        /// </summary>
        public void Close()
        {
            // Safe to call before Show or repeatedly; it only hides the popup.
            dialogVisible = false;
            Application.Current.Host.Content.Resized -= Host_Resized;
            if (popup != null)
                popup.IsOpen = false;
        }

        /// <summary>
        /// Gets the content for the popup.
        /// </summary>
        protected abstract FrameworkElement GetContent();

        /// <summary>
        /// Constructor.
        /// </summary>
        protected Dialog()
        {
        }

        /// <summary>
        /// Override to receive notification of a click outside of the dialog.
        /// </summary>
        protected virtual void OnClickOutside()
        {
        }

        /// <summary>
        /// Handles a click outside the popup dialog.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnClickOutside();
        }

        /// <summary>
        /// Handles a right click outside the dialog, marking the event as handled.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Canvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mark the right click as handled so it does not go on to other handlers.
            e.Handled = true;
            OnClickOutside();
        }

        /// <summary>
        /// Creates the content for the popup.
        /// </summary>
        private void CreatePopup()
        {
            // Build the elements once; GetContent is therefore called a single time per dialog.
            if (popup == null)
            {
                popup = new Popup();
                grid = new Grid();
                canvas = new Canvas();
                content = GetContent();
                canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
                canvas.MouseRightButtonDown += Canvas_MouseRightButtonDown;
            }
            else
            {
                return;
            }
            // A transparent background, not a null one, lets the full-window canvas receive clicks
            // outside the content.
            canvas.Background = new SolidColorBrush(Colors.Transparent);
            // Canvas first so the content is drawn above it and takes clicks on itself; only
            // clicks elsewhere reach the canvas.
            grid.Children.Add(canvas);
            grid.Children.Add(content);
            popup.Child = grid;
            content.HorizontalAlignment = HorizontalAlignment.Left;
            content.VerticalAlignment = VerticalAlignment.Top;
            // Position the content by margin from the top-left corner, e.g. a location of (120,
            // 80) gives a margin of 120 left and 80 top.
            content.Margin = new Thickness(location.X, location.Y, 0.0, 0.0);
            AdjustSize();
        }

        /// <summary>
        /// Handles a window resize event to adjust the layout to match.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        private void Host_Resized(object sender, EventArgs e)
        {
            AdjustSize();
        }

        /// <summary>
        /// Adjusts popup sizes to accommodate changes to the window size.
        /// </summary>
        private void AdjustSize()
        {
            // Size the overlay to the whole plugin area so it covers every point outside the
            // content.
            grid.Width = Application.Current.Host.Content.ActualWidth;
            grid.Height = Application.Current.Host.Content.ActualHeight;
            // The canvas is already created whenever this runs from CreatePopup.
            if (canvas != null)
            {
                canvas.Width = grid.Width;
                canvas.Height = grid.Height;
            }
        }
    }
}
