// Stand-in for Telerik's Silverlight controls (Telerik.Windows.Controls): RadWindow as a modal
// window of the host, and RadDragAndDropManager, whose drag of one element onto another (started
// by the host's input) raises the query and info events on the source and the destination.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public enum WindowStartupLocation
    {
        Manual = 0,
        CenterOwner = 1,
        CenterScreen = 2
    }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; internal set; }
    }

    /// <summary>A modal window: while one is open the host's input goes only to it.</summary>
    public class RadWindow : ContentControl
    {
        bool isOpen;

        public object Header { get; set; }

        public bool? DialogResult { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        public event EventHandler<WindowClosedEventArgs> Closed;

        public void ShowDialog()
        {
            if (isOpen)
                return;
            isOpen = true;
            PluginHost.Driver.Open(this);
            EnterLiveTree();
        }

        public void Close()
        {
            if (!isOpen)
                return;
            isOpen = false;
            LeaveLiveTree();
            PluginHost.Driver.Close(this);
            if (Closed != null)
                Closed(this, new WindowClosedEventArgs { DialogResult = DialogResult });
        }
    }
}

namespace Telerik.Windows.Controls.DragDrop
{
    public enum DragStatus
    {
        None = 0,
        DragQuery,
        DragInProgress,
        DragComplete,
        DragCancel,
        DropDestinationQuery,
        DropSourceQuery,
        DropPossible,
        DropImpossible,
        DropComplete,
        DropCancel
    }

    public class DragDropOptions
    {
        public FrameworkElement Source { get; internal set; }

        public FrameworkElement Destination { get; internal set; }

        public DragStatus Status { get; internal set; }

        public object Payload { get; set; }

        public object DragCue { get; set; }

        public Point CurrentDragPoint { get; internal set; }
    }

    public class DragDropQueryEventArgs : RoutedEventArgs
    {
        public DragDropOptions Options { get; internal set; }

        public bool? QueryResult { get; set; }
    }

    public class DragDropEventArgs : RoutedEventArgs
    {
        public DragDropOptions Options { get; internal set; }
    }

    public delegate void DragDropQueryEventHandler(object sender, DragDropQueryEventArgs e);

    public delegate void DragDropEventHandler(object sender, DragDropEventArgs e);

    public class DragVisualCue : ContentControl
    {
    }

    public static class RadDragAndDropManager
    {
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(RadDragAndDropManager), null);
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(RadDragAndDropManager), null);

        public static void SetAllowDrag(DependencyObject obj, bool value) { obj.SetValue(AllowDragProperty, value); }

        public static void SetAllowDrop(DependencyObject obj, bool value) { obj.SetValue(AllowDropProperty, value); }

        public static void AddDragQueryHandler(DependencyObject target, DragDropQueryEventHandler handler) { ((UIElement)target).AddRoutedHandler("DragQuery", handler); }

        public static void AddDragInfoHandler(DependencyObject target, DragDropEventHandler handler) { ((UIElement)target).AddRoutedHandler("DragInfo", handler); }

        public static void AddDropQueryHandler(DependencyObject target, DragDropQueryEventHandler handler) { ((UIElement)target).AddRoutedHandler("DropQuery", handler); }

        public static void AddDropInfoHandler(DependencyObject target, DragDropEventHandler handler) { ((UIElement)target).AddRoutedHandler("DropInfo", handler); }

        public static DragVisualCue GenerateVisualCue(FrameworkElement source)
        {
            // Always returns an empty cue whatever the source, where Telerik's manager builds a
            // cue that shows the dragged element.
            return new DragVisualCue();
        }

        static FrameworkElement Find(FrameworkElement element, DependencyProperty allow)
        {
            for (var e = element; e != null; e = e.Parent as FrameworkElement)
                if ((bool)e.GetValue(allow))
                    return e;
            return null;
        }

        static bool? Query(string name, FrameworkElement target, DragDropOptions options, DragStatus status)
        {
            options.Status = status;
            var args = new DragDropQueryEventArgs { Options = options };
            target.RaiseRouted(name, args);
            return args.QueryResult;
        }

        static void Info(string name, FrameworkElement target, DragDropOptions options, DragStatus status)
        {
            options.Status = status;
            target.RaiseRouted(name, new DragDropEventArgs { Options = options });
        }

        /// <summary>
        /// Drags the draggable element at or above <paramref name="element"/> onto the drop target
        /// at or above <paramref name="onto"/>, the pointer in the upper or lower half of it. The
        /// source is told the drag is complete before the destination is told of the drop.
        /// </summary>
        internal static bool Drag(FrameworkElement element, FrameworkElement onto, bool before)
        {
            var source = Find(element, AllowDragProperty);
            var destination = Find(onto, AllowDropProperty);
            if (source == null || destination == null)
                return false;
            var options = new DragDropOptions { Source = source };
            // This stub raises each query and info event once, in this one call, with no
            // DragInProgress steps between them. Telerik's manager raises them from mouse input as
            // the pointer moves.
            if (Query("DragQuery", source, options, DragStatus.DragQuery) != true)
                return false;
            var position = destination.RootPosition;
            options.Destination = destination;
            options.CurrentDragPoint = new Point(position.X, position.Y + destination.ActualHeight / 2 + (before ? -1 : 1));
            if (Query("DropQuery", destination, options, DragStatus.DropDestinationQuery) != true
                || Query("DragQuery", source, options, DragStatus.DropSourceQuery) != true)
            {
                Info("DropInfo", destination, options, DragStatus.DropImpossible);
                Info("DragInfo", source, options, DragStatus.DragCancel);
                return false;
            }
            Info("DropInfo", destination, options, DragStatus.DropPossible);
            Info("DragInfo", source, options, DragStatus.DragComplete);
            Info("DropInfo", destination, options, DragStatus.DropComplete);
            return true;
        }
    }
}
