// Stand-in for Silverlight's ChildWindow, Popup, OpenFileDialog, ToolTipService, range controls,
// Image and MediaElement (System.Windows.Controls and .Primitives). Windows and popups open as
// roots of their own that the host shows; the open dialog returns the file the host's input set;
// media never plays.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>A modal window: while one is open the host's input goes only to it.</summary>
    public class ChildWindow : ContentControl
    {
        bool? dialogResult;

        public object Title { get; set; }

        internal bool IsOpen { get; private set; }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public void Show()
        {
            if (IsOpen)
                return;
            IsOpen = true;
            dialogResult = null;
            PluginHost.Driver.Open(this);
            EnterLiveTree();
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            var args = new CancelEventArgs();
            OnClosing(args);
            if (args.Cancel)
                return;
            IsOpen = false;
            LeaveLiveTree();
            PluginHost.Driver.Close(this);
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            if (Closing != null)
                Closing(this, e);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }
    }

    public sealed class OpenFileDialog
    {
        public string Filter { get; set; }

        public bool Multiselect { get; set; }

        public FileInfo File { get; private set; }

        /// <summary>
        /// Filter and Multiselect are not read in this stub: one path comes from the host's input,
        /// and no user-initiated call is needed, unlike Silverlight, which throws when the dialog
        /// is not opened from a user action.
        /// </summary>
        public bool? ShowDialog()
        {
            var path = PluginHost.Driver.TakeFile();
            PluginHost.Driver.Print("[OpenFileDialog] " + (path == null ? "cancelled" : path));
            if (path == null)
                return false;
            File = new FileInfo(path);
            return true;
        }
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
    }

    public class ProgressBar : Primitives.RangeBase
    {
        public ProgressBar()
        {
            Maximum = 100;
        }

        public bool IsIndeterminate { get; set; }
    }

    public class Slider : Primitives.RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch { get; set; }

        /// <summary>
        /// Neither event is ever raised in this stub; Silverlight raises one of them when the
        /// source loads or fails.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public event EventHandler<RoutedEventArgs> ImageOpened;
    }

    /// <summary>Media never plays here, and a media element never reports its source opened.</summary>
    public sealed class MediaElement : FrameworkElement
    {
        public Uri Source { get; set; }

        public Stretch Stretch { get; set; }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue)));

        public RangeBase()
        {
            Maximum = 1;
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        /// <summary>
        /// Value is not kept between Minimum and Maximum in this stub, unlike Silverlight, which
        /// coerces it into that range.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null)
                ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        UIElement child;
        bool isOpen;

        public UIElement Child
        {
            get { return child; }
            set
            {
                if (child != null)
                {
                    child.LeaveLiveTree();
                    child.parent = null;
                }
                child = value;
                if (child != null)
                {
                    child.parent = this;
                    child.OnInheritedContextChanged();
                    if (isOpen)
                        child.EnterLiveTree();
                }
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                if (value)
                {
                    PluginHost.Driver.Open(this);
                    if (child != null)
                        child.EnterLiveTree();
                    if (Opened != null)
                        Opened(this, EventArgs.Empty);
                }
                else
                {
                    if (child != null)
                        child.LeaveLiveTree();
                    PluginHost.Driver.Close(this);
                    if (Closed != null)
                        Closed(this, EventArgs.Empty);
                }
            }
        }

        public double HorizontalOffset { get; set; }

        public double VerticalOffset { get; set; }

        public event EventHandler Opened;

        public event EventHandler Closed;
    }
}
