// Stand-in for the separate VideoPlayer assembly's player page (VideoPlayer.Page). Media never
// plays here: a source that can be read is reported opened, any other source failed.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace VideoPlayer
{
    public class Page : UserControl
    {
        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        /// <summary>Opens the media in the stream (it is only reported opened).</summary>
        public void SetSource(Stream stream)
        {
            Report(stream != null && stream.CanRead ? null : new IOException("The media cannot be read."));
        }

        /// <summary>A media address: a local file is reported opened; any other address cannot be played here.</summary>
        public Uri Source
        {
            set
            {
                var local = value.IsAbsoluteUri && value.IsFile && File.Exists(value.LocalPath);
                Report(local ? null : new IOException("The media at " + value.OriginalString + " cannot be played."));
            }
        }

        void Report(Exception error)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (error == null && MediaOpened != null)
                    MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
                else if (error != null && MediaFailed != null)
                    MediaFailed(this, new ExceptionRoutedEventArgs { ErrorException = error, OriginalSource = this });
            });
        }
    }
}
