using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace UnderGradFlash
{
    /// <summary>
    /// An image on a card face: a stored picture (fileName, in the pictures folder) or a linked
    /// image (url), shown from its stored copy once one is loaded.
    /// </summary>
    public class ImageAsset : UserControl
    {
        readonly Image image = new Image();

        public ImageAsset(string url, string fileName)
        {
            Url = url;
            FileName = fileName;
            Content = image;
            var path = fileName == null ? null : Path.Combine(Global.PicturesFolder, fileName);
            if (path != null && Storage.MainStorage.FileExists(path))
            {
                var bitmap = new BitmapImage();
                using (var stream = Storage.MainStorage.OpenFileForReading(path))
                    bitmap.SetSource(stream);
                image.Source = bitmap;
                Dispatcher.BeginInvoke(() =>
                {
                    if (StateChanged != null)
                        StateChanged(this, EventArgs.Empty);
                });
            }
            else if (url != null)
            {
                image.Source = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// The address a linked image was inserted from.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// The name of the stored picture.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Raised once the picture has been read.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Shrinks the image, keeping its proportions, until it fits in the size.
        /// </summary>
        public void FitToSize(Size size)
        {
            var scale = Math.Min(1, Math.Min(size.Width / ActualWidth, size.Height / ActualHeight));
            if (double.IsNaN(scale) || double.IsInfinity(scale))
                return;
            Width = ActualWidth * scale;
            Height = ActualHeight * scale;
        }
    }
}
