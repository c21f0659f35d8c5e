// Stand-in for Silverlight's panels and decorators (System.Windows.Controls): Panel with its
// children, Canvas offsets, Grid rows and columns, StackPanel, Border, Viewbox and GridSplitter.
// Nothing is measured or arranged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Panels and decorators hold their children through AttachChild and DetachChild and list them
    /// as VisualChildren. Canvas and Grid values are stored on each child, and a Viewbox always
    /// puts its child inside its own inner Border.
    /// </summary>
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1
    }

    /// <summary>A panel's children; adding or removing one attaches it to or detaches it from the panel.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;

        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.AttachChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.DetachChild(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                owner.DetachChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            var old = this[index];
            base.SetItem(index, item);
            owner.DetachChild(old);
            owner.AttachChild(item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }

        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }

        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public class StackPanel : Panel
    {
        /// <summary>
        /// Here this is a plain property, while Silverlight's StackPanel makes it a dependency
        /// property; it still defaults to Vertical, as in Silverlight.
        /// </summary>
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
        public RowDefinition()
        {
            Height = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Height { get; set; }

        public double MinHeight { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition()
        {
            Width = new GridLength(1, GridUnitType.Star);
        }

        public GridLength Width { get; set; }

        public double MinWidth { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        /// <summary>
        /// These are plain lists here, not Silverlight's RowDefinitionCollection and
        /// ColumnDefinitionCollection types.
        /// </summary>
        public List<RowDefinition> RowDefinitions { get; private set; }

        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }

        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }

        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }

        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;

        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);

        public UIElement Child
        {
            get { return child; }
            set
            {
                DetachChild(child);
                child = value;
                AttachChild(value);
            }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// BorderBrush, BorderThickness, CornerRadius and Padding are plain properties here, while
        /// Silverlight's Border makes them dependency properties, so here they cannot be bound or
        /// set by a style.
        /// </summary>
        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public CornerRadius CornerRadius { get; set; }

        public Thickness Padding { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return child == null ? Enumerable.Empty<UIElement>() : new[] { child }; }
        }
    }

    /// <summary>Shows its child inside a Border whose render transform is the (unit) zoom.</summary>
    [ContentProperty("Child")]
    public class Viewbox : FrameworkElement
    {
        readonly Border zoom = new Border { RenderTransform = new ScaleTransform() };

        public Viewbox()
        {
            AttachChild(zoom);
        }

        public UIElement Child
        {
            get { return zoom.Child; }
            set { zoom.Child = value; }
        }

        public Stretch Stretch { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { zoom }; }
        }
    }

    /// <summary>
    /// The body is empty here, so dragging it resizes no rows or columns, unlike Silverlight's
    /// GridSplitter.
    /// </summary>
    public class GridSplitter : Control
    {
    }
}
