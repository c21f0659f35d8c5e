// Stand-in for Silverlight's Application, out-of-browser Window, plug-in host content and
// MessageBox (System.Windows): the host program creates the application, raises Startup and shows
// RootVisual; MessageBox prints its text and returns the answer the host's input set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;

namespace System.Windows
{
    public class Application
    {
        UIElement rootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            MainWindow = new Window();
            Host = new SilverlightHost();
            BrowserHttp.Register();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; }

        public Window MainWindow { get; private set; }

        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null)
                    return;
                rootVisual = value;
                value.EnterLiveTree();
            }
        }

        public event StartupEventHandler Startup;

        public event EventHandler Exit;

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            if (Exit != null)
                Exit(this, EventArgs.Empty);
        }

        /// <summary>Reads the embedded XAML named by the URI (/Assembly;component/path) into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var text = resourceLocator.OriginalString;
            var split = text.IndexOf(";component/", StringComparison.Ordinal);
            var assemblyName = text.Substring(1, split - 1);
            var path = text.Substring(split + ";component/".Length);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            XamlReader.LoadComponent(component, assembly, path);
        }
    }

    public class ClosingEventArgs : CancelEventArgs
    {
    }

    /// <summary>The out-of-browser main window; Close ends the program.</summary>
    public class Window
    {
        public bool IsClosed { get; private set; }

        public string Title { get; set; }

        public WindowState WindowState { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Top { get; set; }

        public double Left { get; set; }

        public event EventHandler<ClosingEventArgs> Closing;

        public void Close()
        {
            if (IsClosed)
                return;
            var args = new ClosingEventArgs();
            if (Closing != null)
                Closing(this, args);
            if (args.Cancel)
                return;
            IsClosed = true;
            PluginHost.Driver.Print("[main window closed]");
            Application.Current.RaiseExit();
        }
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public sealed class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PluginHost.Driver.Print("[MessageBox] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            // The host's answer is taken even for an OK box, which always gives OK; Silverlight
            // waits for the user's click instead.
            var answer = PluginHost.Driver.TakeAnswer();
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : answer;
        }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    public sealed class Content
    {
        internal Content() { }

        /// <summary>
        /// Fixed at 1024 by 768 in this stub, whatever the host shows; Silverlight reports the
        /// plug-in area's real size.
        /// </summary>
        public double ActualWidth
        {
            get { return 1024; }
        }

        public double ActualHeight
        {
            get { return 768; }
        }

        /// <summary>The plug-in area keeps its size here, so this is never raised.</summary>
        public event EventHandler Resized { add { } remove { } }
    }
}
