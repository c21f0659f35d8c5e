// Stand-in for Silverlight's TextBlock and TextBox (System.Windows.Controls): text, TextChanged,
// selection; a two-way binding of a TextBox's text is written back when it loses focus.
using System;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled = 0,
        Auto = 1,
        Hidden = 2,
        Visible = 3
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text, Foreground and Inlines are the only dependency properties here; the font, wrapping
        /// and alignment properties below are plain properties that start at their type's default,
        /// unlike Silverlight, where they are dependency properties.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public TextBlock()
        {
            Inlines = new InlineCollection();
            Inlines.Changed += () => Text = string.Concat(Inlines.AsText());
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public InlineCollection Inlines { get; private set; }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double FontSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public FontWeight FontWeight { get; set; }

        public FontStyle FontStyle { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).OnTextChanged()));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public bool IsReadOnly { get; set; }

        public bool AcceptsReturn { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        void OnTextChanged()
        {
            SelectionStart = Math.Min(SelectionStart, Text.Length);
            SelectionLength = 0;
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        /// <summary>
        /// Any start and length are kept here, unlike Silverlight, which throws for a negative
        /// start or length.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            var binding = FindBindingExpression(TextProperty);
            if (binding != null && binding.Binding.Mode == Data.BindingMode.TwoWay)
                binding.UpdateSource();
        }
    }
}
