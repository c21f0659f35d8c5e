// Stand-in for Silverlight's buttons (System.Windows.Controls and .Primitives): a click from the
// host's input toggles a toggle button, raises Click and runs the button's command.
using System;
using System.Linq;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public enum ClickMode
    {
        Release = 0,
        Press = 1,
        Hover = 2
    }

    public abstract class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        /// <summary>
        /// Stored but ignored: a host click always acts once, while Silverlight clicks on press,
        /// release or hover by this.
        /// </summary>
        public ClickMode ClickMode { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>What a click of the host's input does, once the mouse events have gone through.</summary>
        internal virtual void PerformClick()
        {
            if (!IsEnabled)
                return;
            OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        void OnIsCheckedChanged(bool? value)
        {
            var handler = value == true ? Checked : value == false ? Unchecked : null;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            IsChecked = IsChecked != true;
        }
    }

    public class RepeatButton : ButtonBase
    {
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        protected override void OnToggle()
        {
            IsChecked = true;
        }

        /// <summary>Checking a radio button unchecks the others of its group under the same root.</summary>
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != IsCheckedProperty || (bool?)e.NewValue != true)
                return;
            DependencyObject root = this;
            while (root is UIElement && ((UIElement)root).parent != null)
                root = ((UIElement)root).parent;
            // Buttons without a GroupName all match across the whole root here, while Silverlight
            // groups those by their parent.
            foreach (var other in ((UIElement)root).Descendants().OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName && other.IsChecked == true)
                    other.IsChecked = false;
        }
    }
}
