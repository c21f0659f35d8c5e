// Stand-in for Silverlight's media types (System.Windows.Media, .Imaging, .Animation and
// System.Windows.Shapes): colours and brushes, transforms (translation and scale), bitmaps whose
// Render draws nothing, the visual tree helper, and storyboards that set their animations' end
// values and report Completed through the dispatcher.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }

        public static bool operator !=(Color a, Color b) { return !(a == b); }

        public override bool Equals(object o) { return o is Color && (Color)o == this; }

        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
        /// <summary>
        /// Opacity starts at 0 here, while Silverlight's Brush.Opacity defaults to 1.
        /// </summary>
        public double Opacity { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString() { return Color.ToString(); }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }

        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : List<GradientStop>
    {
    }

    [ContentProperty("GradientStops")]
    public class GradientBrush : Brush
    {
        public GradientBrush()
        {
            GradientStops = new GradientStopCollection();
        }

        public GradientStopCollection GradientStops { get; set; }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush()
        {
        }

        public LinearGradientBrush(GradientStopCollection gradientStopCollection, double angle)
        {
            // The angle is ignored and StartPoint and EndPoint keep their defaults, where
            // Silverlight derives the gradient's direction from the angle.
            GradientStops = gradientStopCollection;
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public override string ToString() { return string.Join(" ", GradientStops.Select(s => s.Color.ToString())); }
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override bool Equals(object o) { return o is FontFamily && ((FontFamily)o).Source == Source; }

        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }

        public override string ToString() { return Source; }
    }

    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);

        public abstract GeneralTransform Inverse { get; }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(point.X + X, point.Y + Y);
        }

        public override GeneralTransform Inverse
        {
            get { return new TranslateTransform { X = -X, Y = -Y }; }
        }
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            ScaleX = ScaleY = 1;
        }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(point.X * ScaleX, point.Y * ScaleY);
        }

        public override GeneralTransform Inverse
        {
            get { return new ScaleTransform { ScaleX = 1 / ScaleX, ScaleY = 1 / ScaleY }; }
        }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
    }

    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return ((UIElement)reference).VisualChildren.Count();
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.parent;
        }

        /// <summary>Nothing is laid out, so no element is found at a point.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            // Silverlight instead returns the elements under the point, topmost first.
            return Enumerable.Empty<UIElement>();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            // The stream is not read, so PixelWidth and PixelHeight stay 0, where Silverlight
            // decodes the image and sets them.
            Opened = true;
        }

        internal bool Opened;
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        /// <summary>
        /// ImageOpened and ImageFailed are never raised here, unlike Silverlight, which raises one
        /// of them when the image loads or fails.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ImageOpened;

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public override string ToString() { return UriSource == null ? "(stream)" : UriSource.OriginalString; }
    }

    /// <summary>A bitmap of the given size; rendering an element into it draws nothing.</summary>
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get; private set; }

        public void Render(UIElement element, Transform transform)
        {
        }

        public void Invalidate()
        {
        }

        public override string ToString() { return "bitmap " + PixelWidth + "x" + PixelHeight; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;

        public Duration Duration { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    /// <summary>Begin sets each animation's end value at once and reports Completed through the dispatcher.</summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        internal FrameworkElement Owner;

        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }

        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path.Path; }

        /// <summary>
        /// Duration is ignored, so values jump straight to To (else From) instead of changing over
        /// the Duration as in Silverlight; only DoubleAnimation children whose target name is found
        /// through Owner are applied, and the rest are skipped.
        /// </summary>
        public void Begin()
        {
            foreach (var animation in Children.OfType<DoubleAnimation>())
            {
                var value = animation.To ?? animation.From;
                var name = animation.TargetName ?? TargetName;
                var target = name == null || Owner == null ? null : Owner.FindName(name) as DependencyObject;
                if (target == null || !value.HasValue)
                    continue;
                var property = (animation.TargetProperty ?? TargetProperty).Trim('(', ')');
                XamlReader.SetPropertyByName(target, property, value.Value);
            }
            Dispatcher.BeginInvoke(RaiseCompleted);
        }

        /// <summary>
        /// Stop does nothing, so values set by Begin remain; Silverlight's Stop returns animated
        /// properties to their values from before the animation.
        /// </summary>
        public void Stop()
        {
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public sealed class Rectangle : Shape
    {    }
}
