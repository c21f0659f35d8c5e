/*
 * Shows header content together with an image whose source, width and height are dependency
 * properties. Each property's change callback copies the new value onto the template's Image part
 * when that part exists. OnApplyTemplate copies all three current values once the part is found,
 * so values set before the template is applied are not lost. Width and height default to NaN,
 * which the Image treats as automatic sizing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UnderGradFlash
{
    public class HeaderedImageControl : HeaderedContentControl
    {
        /// <summary>
        /// Template part named Image; it stays null until OnApplyTemplate runs.
        /// </summary>
        private Image image;

        /// <summary>
        /// Defaults to null; the callback forwards each new value to the image part.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(HeaderedImageControl), new PropertyMetadata(null, OnImageSourcePropertyChanged));

        public ImageSource ImageSource
        {
            get
            {
                return GetValue(ImageSourceProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        private static void OnImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeaderedImageControl imageControl = d as HeaderedImageControl;
            ImageSource newSource = e.NewValue as ImageSource;
            // Before the template is applied there is no part, so the value stays only on the
            // property and OnApplyTemplate copies it later.
            if (imageControl.image != null)
            {
                imageControl.image.Source = newSource;
            }
        }

        /// <summary>
        /// The NaN default leaves the image to size itself; for example, setting 48 makes the
        /// callback set image.Width to 48.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(HeaderedImageControl), new PropertyMetadata(double.NaN, OnImageWidthPropertyChanged));

        public double ImageWidth
        {
            get
            {
                return (double)GetValue(ImageWidthProperty);

            }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }

        private static void OnImageWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeaderedImageControl imageControl = d as HeaderedImageControl;
            double newWidth = (double)e.NewValue;
            if (imageControl.image != null)
            {
                imageControl.image.Width = newWidth;
            }
        }

        /// <summary>
        /// Same pattern as ImageWidth, applied to the image's height.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(HeaderedImageControl), new PropertyMetadata(double.NaN, OnImageHeightPropertyChanged));

        public double ImageHeight
        {
            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }

        private static void OnImageHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeaderedImageControl imageControl = d as HeaderedImageControl;
            double newHeight = (double)e.NewValue;
            if (imageControl.image != null)
            {
                imageControl.image.Height = newHeight;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Looks up the part by the name Image, so the control template must declare an Image
            // element with that name.
            this.image = (Image)GetTemplateChild("Image");

            // Pushes values that were set before the template existed, since the change callbacks
            // skipped them while image was null.
            image.Source = ImageSource;
            image.Width = ImageWidth;
            image.Height = ImageHeight;
        }
    }
}
