// Stand-in for Silverlight's UIElement and FrameworkElement (System.Windows): one element tree
// (Parent, visual children), routed input events, Loaded when an element joins the shown tree,
// name scopes, resources, DataContext inheritance and bindings. Layout is not rebuilt: the
// actual size is the set size and positions come from Canvas offsets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        internal DependencyObject parent;
        internal bool isLive;
        readonly Dictionary<string, List<Tuple<Delegate, bool>>> handlers = new Dictionary<string, List<Tuple<Delegate, bool>>>();

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Point RenderTransformOrigin { get; set; }

        public Projection Projection { get; set; }

        public Geometry Clip { get; set; }

        public bool AllowDrop { get; set; }

        internal override DependencyObject InheritanceParent
        {
            get { return parent; }
        }

        // ---- tree ----

        /// <summary>The elements shown inside this one, in order.</summary>
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal void AttachChild(UIElement child)
        {
            if (child == null)
                return;
            if (child.parent is UIElement && child.parent != this)
                ((UIElement)child.parent).DetachChild(child);
            child.parent = this;
            child.OnInheritedContextChanged();
            if (isLive)
                child.EnterLiveTree();
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child.parent != this)
                return;
            child.parent = null;
            child.OnInheritedContextChanged();
            child.LeaveLiveTree();
        }

        internal void OnInheritedContextChanged()
        {
            var fe = this as FrameworkElement;
            if (fe != null && fe.HasLocalValue(FrameworkElement.DataContextProperty))
                return;
            RefreshContextBindings();
            foreach (var child in VisualChildren.ToList())
                if (child.parent == this)
                    child.OnInheritedContextChanged();
        }

        internal void EnterLiveTree()
        {
            if (isLive)
                return;
            isLive = true;
            OnEnteringLiveTree();
            foreach (var child in VisualChildren.ToList())
                child.EnterLiveTree();
            var fe = this as FrameworkElement;
            if (fe != null)
                Dispatcher.BeginInvoke(() =>
                {
                    if (fe.isLive)
                        fe.RaiseLoaded();
                });
        }

        internal void LeaveLiveTree()
        {
            if (!isLive)
                return;
            isLive = false;
            foreach (var child in VisualChildren.ToList())
                child.LeaveLiveTree();
        }

        internal virtual void OnEnteringLiveTree()
        {
        }

        internal IEnumerable<UIElement> Descendants()
        {
            foreach (var child in VisualChildren.ToList())
            {
                yield return child;
                foreach (var d in child.Descendants())
                    yield return d;
            }
        }

        // ---- routed events ----

        internal void AddRoutedHandler(string name, Delegate handler, bool handledEventsToo = false)
        {
            if (handler == null)
                return;
            List<Tuple<Delegate, bool>> list;
            if (!handlers.TryGetValue(name, out list))
                handlers[name] = list = new List<Tuple<Delegate, bool>>();
            list.Add(Tuple.Create(handler, handledEventsToo));
        }

        internal void RemoveRoutedHandler(string name, Delegate handler)
        {
            List<Tuple<Delegate, bool>> list;
            if (handler == null || !handlers.TryGetValue(name, out list))
                return;
            var index = list.FindLastIndex(h => Equals(h.Item1, handler));
            if (index >= 0)
                list.RemoveAt(index);
        }

        /// <summary>Calls this element's handlers of one event, in the order they were added.</summary>
        internal void InvokeHandlers(string name, object args)
        {
            List<Tuple<Delegate, bool>> list;
            if (!handlers.TryGetValue(name, out list))
                return;
            var routed = args as RoutedEventArgs;
            foreach (var h in list.ToList())
            {
                if (routed != null && routed.Handled && !h.Item2)
                    continue;
                h.Item1.DynamicInvoke(this, args);
            }
        }

        /// <summary>Raises a bubbling event from this element up through its parents.</summary>
        internal void RaiseRouted(string name, RoutedEventArgs e)
        {
            if (e.OriginalSource == null)
                e.OriginalSource = this;
            for (DependencyObject d = this; d != null; d = d is UIElement ? ((UIElement)d).parent : null)
            {
                var element = d as UIElement;
                if (element == null)
                    break;
                element.OnRoutedEvent(name, e);
                element.InvokeHandlers(name, e);
            }
        }

        /// <summary>The class handler an element runs before its own handlers (Control's On... methods).</summary>
        internal virtual void OnRoutedEvent(string name, RoutedEventArgs e)
        {
        }

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddRoutedHandler("MouseLeftButtonDown", value); } remove { RemoveRoutedHandler("MouseLeftButtonDown", value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddRoutedHandler("MouseLeftButtonUp", value); } remove { RemoveRoutedHandler("MouseLeftButtonUp", value); } }
        public event MouseButtonEventHandler MouseRightButtonDown { add { AddRoutedHandler("MouseRightButtonDown", value); } remove { RemoveRoutedHandler("MouseRightButtonDown", value); } }
        public event MouseEventHandler MouseMove { add { AddRoutedHandler("MouseMove", value); } remove { RemoveRoutedHandler("MouseMove", value); } }
        public event KeyEventHandler KeyDown { add { AddRoutedHandler("KeyDown", value); } remove { RemoveRoutedHandler("KeyDown", value); } }
        public event KeyEventHandler KeyUp { add { AddRoutedHandler("KeyUp", value); } remove { RemoveRoutedHandler("KeyUp", value); } }
        public event RoutedEventHandler GotFocus { add { AddRoutedHandler("GotFocus", value); } remove { RemoveRoutedHandler("GotFocus", value); } }
        public event RoutedEventHandler LostFocus { add { AddRoutedHandler("LostFocus", value); } remove { RemoveRoutedHandler("LostFocus", value); } }
        public event DragEventHandler Drop { add { AddRoutedHandler("Drop", value); } remove { RemoveRoutedHandler("Drop", value); } }

        // ---- input helpers ----

        public bool CaptureMouse()
        {
            // Capture always succeeds here and takes it from whichever element held it.
            // Silverlight's CaptureMouse returns false when another element already has capture.
            Mouse.Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (Mouse.Captured == this)
                Mouse.Captured = null;
        }

        /// <summary>The element's top-left corner in root coordinates, from the Canvas offsets of it and its parents.</summary>
        internal Point RootPosition
        {
            get
            {
                double x = 0, y = 0;
                for (DependencyObject d = this; d is UIElement; d = ((UIElement)d).parent)
                {
                    var e = (UIElement)d;
                    if (e.parent is Canvas)
                    {
                        var left = Canvas.GetLeft(e);
                        var top = Canvas.GetTop(e);
                        x += double.IsNaN(left) ? 0 : left;
                        y += double.IsNaN(top) ? 0 : top;
                    }
                }
                return new Point(x, y);
            }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var from = RootPosition;
            var to = visual == null ? new Point() : visual.RootPosition;
            // Only a translation between the two Canvas-based root positions comes back, leaving
            // out RenderTransform, margins and layout offsets. Silverlight's transform includes
            // them.
            return new TranslateTransform { X = from.X - to.X, Y = from.Y - to.Y };
        }

        /// <summary>
        /// Does nothing here, as there is no layout pass. Silverlight measures and arranges the
        /// tree before returning.
        /// </summary>
        public void UpdateLayout()
        {
        }

    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> nameScope;
        ResourceDictionary resources;
        internal DependencyObject templatedParent;
        internal Controls.ItemsControl itemsOwner;
        bool sizeChangePending;

        public static readonly DependencyProperty DataContextProperty = RegisterInherited();
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ApplyStyle((Style)e.NewValue)));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        static DependencyProperty RegisterInherited()
        {
            var dp = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
            dp.Inherits = true;
            return dp;
        }

        public string Name { get; set; }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MinWidth { get; set; }

        public double MinHeight { get; set; }

        public double ActualWidth
        {
            // Gives the set Width, or 0 when it is unset, with no measuring, MinWidth or alignment
            // applied. Silverlight reports the width from the last layout pass.
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public Cursor Cursor
        {
            get { return (Cursor)GetValue(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }

        /// <summary>
        /// A plain property here that child elements do not inherit, whereas Silverlight passes
        /// FlowDirection down the tree.
        /// </summary>
        public FlowDirection FlowDirection { get; set; }

        public DependencyObject Parent
        {
            get { return parent; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                    resources = new ResourceDictionary { Owner = this };
                return resources;
            }
            set
            {
                resources = value;
                if (value != null)
                    value.Owner = this;
            }
        }

        public event RoutedEventHandler Loaded;

        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
                OnInheritedContextChangedFromSelf();
            else if (e.Property == WidthProperty || e.Property == HeightProperty)
                ScheduleSizeChanged(e);
        }

        void OnInheritedContextChangedFromSelf()
        {
            RefreshContextBindings();
            foreach (var child in VisualChildren.ToList())
                if (child.parent == this)
                    child.OnInheritedContextChanged();
        }

        void ScheduleSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            // SizeChanged follows only explicit Width or Height changes, raised once when the
            // dispatcher is pumped. Silverlight raises it whenever layout changes the rendered
            // size.
            if (sizeChangePending)
                return;
            sizeChangePending = true;
            var previous = new Size(e.Property == WidthProperty ? Nan0((double)e.OldValue) : ActualWidth,
                                    e.Property == HeightProperty ? Nan0((double)e.OldValue) : ActualHeight);
            Dispatcher.BeginInvoke(() =>
            {
                sizeChangePending = false;
                var now = new Size(ActualWidth, ActualHeight);
                if (SizeChanged != null && (now.Width != previous.Width || now.Height != previous.Height))
                    SizeChanged(this, new SizeChangedEventArgs { PreviousSize = previous, NewSize = now, OriginalSource = this });
            });
        }

        static double Nan0(double v)
        {
            return double.IsNaN(v) ? 0 : v;
        }

        // ---- names ----

        internal void RegisterName(string name, object element)
        {
            if (nameScope == null)
                nameScope = new Dictionary<string, object>();
            nameScope[name] = element;
        }

        public object FindName(string name)
        {
            for (DependencyObject d = this; d != null; d = d is UIElement ? ((UIElement)d).parent : null)
            {
                var fe = d as FrameworkElement;
                if (fe != null && fe.nameScope != null)
                {
                    object found;
                    if (fe.nameScope.TryGetValue(name, out found))
                        return found;
                    return null;
                }
            }
            return null;
        }

        // ---- resources and styles ----

        /// <summary>Looks a resource up in this element, its parents, then the application.</summary>
        internal object FindResource(object key)
        {
            for (DependencyObject d = this; d != null; d = d is UIElement ? ((UIElement)d).parent : null)
            {
                var fe = d as FrameworkElement;
                if (fe != null && fe.resources != null && fe.resources.Contains(key))
                    return fe.resources[key];
            }
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key))
                return app.Resources[key];
            return null;
        }

        internal void ApplyStyle(Style style)
        {
            for (; style != null; style = style.BasedOn)
                foreach (var setter in style.Setters.OfType<Setter>())
                    Markup.XamlReader.SetPropertyByName(this, setter.Property, setter.Value);
        }

        // ---- bindings ----

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            SetBindingExpression(dp, expression);
            return expression;
        }

        public override string ToString()
        {
            return GetType().FullName;
        }
    }
}
