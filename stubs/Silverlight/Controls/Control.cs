// Stand-in for Silverlight's Control, ContentControl, UserControl and the presenters
// (System.Windows.Controls): control templates come from the control's Template or from the
// implicit style for its DefaultStyleKey (resources, the application, then the themes/generic.xaml
// of the control's assembly) and are applied when the control joins the shown tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();
        internal FrameworkElement templateRoot;

        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Padding and the two content alignments are plain properties in this stub, while
        /// Silverlight's Control declares them as dependency properties (PaddingProperty,
        /// HorizontalContentAlignmentProperty, VerticalContentAlignmentProperty).
        /// </summary>
        public Thickness Padding { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public VerticalAlignment VerticalContentAlignment { get; set; }

        protected object DefaultStyleKey { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return templateRoot == null ? Enumerable.Empty<UIElement>() : new UIElement[] { templateRoot }; }
        }

        internal override void OnEnteringLiveTree()
        {
            ApplyTemplate();
        }

        /// <summary>The implicit style for this control: the nearest resources, the application, then the theme.</summary>
        Style FindDefaultStyle()
        {
            // With no DefaultStyleKey set, this stub uses the control's own type as the key; in
            // Silverlight a control that leaves DefaultStyleKey unset gets no theme style.
            var key = DefaultStyleKey ?? GetType();
            var style = FindResource(key) as Style;
            if (style != null)
                return style;
            var type = key as Type;
            if (type == null)
                return null;
            ResourceDictionary theme;
            lock (themes)
                if (!themes.TryGetValue(type.Assembly, out theme))
                    themes[type.Assembly] = theme = XamlReader.LoadDictionary(type.Assembly, "themes/generic.xaml");
            return theme == null ? null : theme[type] as Style;
        }

        public bool ApplyTemplate()
        {
            if (templateRoot != null)
                return false;
            // This stub looks up a style only when neither Template nor Style is set, and it
            // applies just the one it finds; Silverlight applies the theme style from generic.xaml
            // beneath any explicit or implicit style.
            if (Template == null && Style == null)
                ApplyStyle(FindDefaultStyle());
            if (Template == null)
                return false;
            templateRoot = Template.Load(this);
            AttachChild(templateRoot);
            OnTemplateLoaded();
            OnApplyTemplate();
            return true;
        }

        /// <summary>Puts the control's own parts (content, items) into the template's presenters.</summary>
        internal virtual void OnTemplateLoaded()
        {
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateRoot == null ? null : templateRoot.FindName(childName) as DependencyObject;
        }

        public bool Focus()
        {
            // This stub refuses focus only for a disabled control; Silverlight's Focus also
            // returns false for a control that is not visible, not in the shown tree, or has
            // IsTabStop set to false.
            if (!IsEnabled)
                return false;
            var old = FocusManager.Focused as UIElement;
            if (old == this)
                return true;
            FocusManager.Focused = this;
            if (old != null)
                old.RaiseRouted("LostFocus", new RoutedEventArgs());
            RaiseRouted("GotFocus", new RoutedEventArgs());
            return true;
        }

        internal override void OnRoutedEvent(string name, RoutedEventArgs e)
        {
            switch (name)
            {
                case "MouseLeftButtonDown":
                    OnMouseLeftButtonDown((MouseButtonEventArgs)e);
                    break;
                case "MouseLeftButtonUp":
                    OnMouseLeftButtonUp((MouseButtonEventArgs)e);
                    break;
                case "MouseMove":
                    OnMouseMove((MouseEventArgs)e);
                    break;
                case "KeyDown":
                    OnKeyDown((KeyEventArgs)e);
                    break;
                case "KeyUp":
                    OnKeyUp((KeyEventArgs)e);
                    break;
                case "Drop":
                    OnDrop((DragEventArgs)e);
                    break;
                case "GotFocus":
                    OnGotFocus(e);
                    break;
                case "LostFocus":
                    OnLostFocus(e);
                    break;
            }
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        protected virtual void OnKeyUp(KeyEventArgs e)
        {
        }

        protected virtual void OnDrop(DragEventArgs e)
        {
        }

        protected virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        protected virtual void OnLostFocus(RoutedEventArgs e)
        {
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        UIElement presented;

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).Present()));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            Present();
        }

        /// <summary>Shows the content: itself when it is an element, else through the content template.</summary>
        void Present()
        {
            if (presented != null)
                DetachChild(presented);
            presented = Content as UIElement;
            // In this stub, content that is not an element and has no ContentTemplate shows
            // nothing; Silverlight shows such content as text.
            if (presented == null && Content != null && ContentTemplate != null)
            {
                var root = ContentTemplate.Load(null);
                root.DataContext = Content;
                presented = root;
            }
            var presenter = templateRoot == null ? null : templateRoot.Descendants().OfType<ContentPresenter>().FirstOrDefault();
            if (presenter != null)
                presenter.Show(presented);
            else
                AttachChild(presented);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (templateRoot != null)
                    return new UIElement[] { templateRoot };
                return presented == null ? Enumerable.Empty<UIElement>() : new[] { presented };
            }
        }

        internal override void OnTemplateLoaded()
        {
            if (presented != null)
                Present();
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, (d, e) =>
        {
            var control = (UserControl)d;
            control.DetachChild(e.OldValue as UIElement);
            control.AttachChild(e.NewValue as UIElement);
        }));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content == null ? Enumerable.Empty<UIElement>() : new[] { Content }; }
        }
    }

    /// <summary>Shows the templated parent's content inside a control template.</summary>
    public class ContentPresenter : FrameworkElement
    {
        UIElement shown;

        internal void Show(UIElement element)
        {
            if (shown != null && shown.parent == this)
                DetachChild(shown);
            shown = element;
            AttachChild(element);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return shown == null ? Enumerable.Empty<UIElement>() : new[] { shown }; }
        }
    }

    /// <summary>Shows the templated parent's items inside a control template.</summary>
    public class ItemsPresenter : ContentPresenter
    {
    }

    public class Page : UserControl
    {
        protected virtual void OnNavigatedTo(Navigation.NavigationEventArgs e)
        {
        }
    }
}

namespace System.Windows.Navigation
{
    /// <summary>
    /// Empty in this stub; Silverlight's NavigationEventArgs carries the Uri and the Content of the
    /// navigation.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }
}
