/*
 * Lets the user select, move and resize elements placed on a Canvas inside a Viewbox. Selection is
 * stored in a dependency property. Its change callback moves SizeChanged tracking to the new
 * element and redraws a bounding box on the board, scaled through the Viewbox's ScaleTransform.
 * Drags on the box or on the element itself convert screen deltas back to unscaled canvas
 * coordinates. After each move or resize, SelectedObjectDragged is raised. SetCanvas must be
 * called before any selection, since every update reads board and vb.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace UnderGradFlash
{
    public class DesignerController : DependencyObject
    {
        /// <summary>
        /// Canvas that holds the edited elements and also receives the bounding box as a child.
        /// </summary>
        private Canvas board;

        /// <summary>
        /// Its first visual child is read as a Border whose RenderTransform is the ScaleTransform
        /// used for all coordinate conversions.
        /// </summary>
        private Viewbox vb;

        /// <summary>
        /// Created the first time something is selected and removed again when the selection
        /// becomes null.
        /// </summary>
        private BBoxElement boundingBox;

        /// <summary>
        /// Last mouse position relative to the root while the button is down; null means no mouse
        /// drag is in progress.
        /// </summary>
        private Point? lastCenterPositionOnTarget;

        /// <summary>
        /// The change callback runs for every new value, including null, so the bounding box and
        /// the event stay in step with the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedElementProperty =
            DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(DesignerController), new PropertyMetadata(null, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            {
                DesignerController controller = d as DesignerController;
                if(e.OldValue!=null)
                {
                    FrameworkElement el = e.OldValue as FrameworkElement;
                    el.Visibility = Visibility.Collapsed;
                    el.Visibility = Visibility.Visible;
                }
                if (e.OldValue != null)
                {
                    FrameworkElement oldSelect = e.OldValue as FrameworkElement;
                    // Stops the previously selected element from resizing the box after it loses
                    // selection.
                    oldSelect.SizeChanged -= controller.selectedSizeChanged;
                }
                if (controller.SelectedElement != null)
                {
                    // Any layout size change of the selected element re-runs UpdateSelectedElement
                    // so the box follows it.
                    controller.SelectedElement.SizeChanged += controller.selectedSizeChanged;
                }
                controller.UpdateSelectedElement();
                if (controller.SelectedElementChanged!=null)
                {
                    controller.SelectedElementChanged(e.NewValue as FrameworkElement);
                }
            }));
         

        public FrameworkElement SelectedElement
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }
        public delegate void OnSelectedElementChanged(FrameworkElement elem);
        public delegate void OnSelectedObjectDragged();
        public event OnSelectedElementChanged SelectedElementChanged;
        public event OnSelectedObjectDragged SelectedObjectDragged;

        public void SetCanvas(Canvas board, Viewbox vb)
        {
            this.board = board;
            this.vb = vb;
            vb.SizeChanged += viewboxSizeChanged;
        }
        private void viewboxSizeChanged(object o, SizeChangedEventArgs args)
        {
            UpdateSelectedElement();
        }
        public void Add(FrameworkElement elem)
        {
            // Image assets get a hand cursor and the drag handlers, then return early so they are
            // not wired twice.
            if (elem is ImageAsset)
            {
                elem.Cursor = Cursors.Hand;
                elem.MouseLeftButtonDown += el_MouseLeftButtonDown;
                elem.MouseLeftButtonUp += el_MouseLeftButtonUp;
                elem.MouseMove += el_MouseMove;
                return;
            }
            if (elem is RichTextBox)
            {
                // Rich text boxes are selected when they get focus and get no drag handlers.
                elem.GotFocus += (object s, RoutedEventArgs args) =>
                {
                    SelectElement(s as FrameworkElement, elem.Name);
                };
                elem.LostFocus += (object s, RoutedEventArgs args) =>
                {
                    ShowInfo(string.Empty);
                };
                return;
            }
            elem.MouseLeftButtonDown += el_MouseLeftButtonDown;
            elem.MouseLeftButtonUp += el_MouseLeftButtonUp;
            elem.MouseMove += el_MouseMove;
        }
        public void UpdateSelectedElement()
        {
            // With no selection, the box is taken off the board and dropped, so the next selection
            // builds a fresh one.
            if (SelectedElement == null)
            {
                if (boundingBox != null)
                {
                    board.Children.Remove(boundingBox);
                    boundingBox = null;
                }
                return;
            }
            else if (boundingBox == null)
            {
                boundingBox = new BBoxElement();
                board.Children.Add(boundingBox);
                boundingBox.ControlPointDragged += boundingBox_ControlPointDragged;
                boundingBox.Dragged += boundingBox_Dragged;
            }
            double left = Canvas.GetLeft(SelectedElement);
            double top = Canvas.GetTop(SelectedElement);
            // Width is NaN when not set explicitly, so the laid-out ActualWidth is used instead.
            double width = (double.IsNaN(SelectedElement.Width) ? SelectedElement.ActualWidth : SelectedElement.Width);
            double height = (double.IsNaN(SelectedElement.Height) ? SelectedElement.ActualHeight : SelectedElement.Height);
            Border b = VisualTreeHelper.GetChild(vb, 0) as Border;
            ScaleTransform s = b.RenderTransform as ScaleTransform;
            // Maps canvas coordinates into the scaled view; with scale 0.5, an element at (100,40)
            // sized 200x80 gives a box at (50,20) sized 100x40.
            Point p = s.Transform(new Point(left, top));
            Canvas.SetLeft(boundingBox, p.X);
            Canvas.SetTop(boundingBox, p.Y);
            p = s.Transform(new Point(width, height));
            boundingBox.Width = p.X;
            boundingBox.Height = p.Y;
        }
        private void selectedSizeChanged(object s, SizeChangedEventArgs args)
        {
            UpdateSelectedElement();
        }
        /// <summary>
        /// Returns a unless it is NaN, otherwise b.
        /// </summary>
        private double containerSize(double a, double b)
        {
            if (!double.IsNaN(a))
            {
                return a;
            }
            return b;
        }
        private void boundingBox_ControlPointDragged(object sender, double x, double y, int draggingBits)
        {
            Border b = VisualTreeHelper.GetChild(vb, 0) as Border;
            ScaleTransform s = b.RenderTransform as ScaleTransform;
            // The box size is already in scaled units, so the inverse transform recovers the
            // element size; at scale 0.5 a 120x50 box gives 240x100.
            Point v = s.Inverse.Transform(new Point(boundingBox.Width, boundingBox.Height));
            SelectedElement.Width = v.X;
            SelectedElement.Height = v.Y;
            // A drag on the left edge also shifts Left by the unscaled x offset, and one on the top
            // edge does the same for Top.
            if ((draggingBits & (int)DragDirection.Left) == (int)DragDirection.Left)
            {
                // At scale 0.5, x = 10 gives p.X = 20, so Left drops by 20.
                Point p = s.Inverse.Transform(new Point(x, 0));
                Canvas.SetLeft(SelectedElement, Canvas.GetLeft(SelectedElement) - p.X);
            }
            if ((draggingBits & (int)DragDirection.Top) == (int)DragDirection.Top)
            {
                Point p = s.Inverse.Transform(new Point(0, y));
                Canvas.SetTop(SelectedElement, Canvas.GetTop(SelectedElement) - p.Y);
            }
            UpdateSelectedElement();
            OnContentChanged();
        }
        private void boundingBox_Dragged(object sender, double deltax, double deltay)
        {
            Border b = VisualTreeHelper.GetChild(vb, 0) as Border;
            ScaleTransform s = b.RenderTransform as ScaleTransform;
            // The element is moved by the unscaled delta, while the box, which is placed in scaled
            // coordinates, is moved by the raw delta without a full recompute.
            Point p = s.Inverse.Transform(new Point(deltax, deltay));
            Canvas.SetLeft(SelectedElement, p.X + Canvas.GetLeft(SelectedElement));
            Canvas.SetTop(SelectedElement, p.Y + Canvas.GetTop(SelectedElement));
            Canvas.SetLeft(boundingBox, deltax + Canvas.GetLeft(boundingBox));
            Canvas.SetTop(boundingBox, deltay + Canvas.GetTop(boundingBox));
            OnContentChanged();
        }
        private void ShowInfo(string info)
        {
        }
        private void SelectElement(FrameworkElement element, string info)
        {
            SelectedElement = element;
            ShowInfo(info);
        }


        private void el_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position relative to the root, so later deltas are in the same space the box uses.
            lastCenterPositionOnTarget = e.GetPosition(null);
            SelectedElement = sender as FrameworkElement;
            (sender as UIElement).CaptureMouse();
            e.Handled = true;
        }
        private void el_MouseMove(object sender, MouseEventArgs args)
        {
            if (lastCenterPositionOnTarget.HasValue)
            {
                Point mp = args.GetPosition(null);
                // Sends only the step since the last event, e.g. last (100,100) and now (105,98)
                // gives (5,-2), then stores the new point so steps do not add up twice.
                boundingBox_Dragged(boundingBox, mp.X - lastCenterPositionOnTarget.Value.X,
                    mp.Y - lastCenterPositionOnTarget.Value.Y);
                lastCenterPositionOnTarget = mp;
            }
        }
        private void el_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the point ends the drag, so later moves are ignored until the next press.
            lastCenterPositionOnTarget = null;
            (sender as UIElement).ReleaseMouseCapture();
        }


        /// <summary>
        /// Raised after every box drag, resize and mouse drag of the selected element.
        /// </summary>
        private void OnContentChanged()
        {
            if (SelectedObjectDragged != null)
            {
                SelectedObjectDragged();
            }
        }
    }
}
