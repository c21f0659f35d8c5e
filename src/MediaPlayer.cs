using System;
using System.IO;
using System.Windows;

namespace UnderGradFlash
{
    /// <summary>
    /// A media player on a card face, for a stored media file (in the pictures folder) or for an
    /// address.
    /// </summary>
    public class MediaPlayer : VideoPlayer.Page
    {
        public MediaPlayer(string fileName)
        {
            FileName = fileName;
            Loaded += MediaPlayer_Loaded;
        }

        public MediaPlayer(Uri url)
        {
            Url = url;
            Loaded += MediaPlayer_Loaded;
        }

        public string FileName { get; private set; }

        public Uri Url { get; private set; }

        /// <summary>
        /// The media is opened once the player is shown, since the file may be stored after the
        /// player is made.
        /// </summary>
        void MediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MediaPlayer_Loaded;
            if (Url != null)
            {
                Source = Url;
                return;
            }
            var path = Path.Combine(Global.PicturesFolder, FileName);
            if (Storage.MainStorage.FileExists(path))
            {
                using (var stream = Storage.MainStorage.OpenFileForReading(path))
                    SetSource(stream);
            }
            else
                SetSource(null);
        }
    }
}
