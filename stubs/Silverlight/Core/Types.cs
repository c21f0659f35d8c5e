// Stand-in for Silverlight's value types and enumerations of System.Windows.
using System;
using System.Globalization;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Size
    {
        /// <summary>
        /// A negative width or height is stored as given, whereas Silverlight's Size constructor
        /// throws ArgumentException for it.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given, whereas Silverlight's Rect constructor
        /// throws ArgumentException for it.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }

        public double TopLeft { get; set; }

        public double TopRight { get; set; }

        public double BottomRight { get; set; }

        public double BottomLeft { get; set; }
    }

    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }

        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }

        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }

        public override string ToString()
        {
            return IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; }

        public TimeSpan TimeSpan { get; private set; }
    }

    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }

    public enum FlowDirection
    {
        LeftToRight = 0,
        RightToLeft = 1
    }

    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public enum TextAlignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Justify = 3
    }

    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2
    }

    public struct FontWeight
    {
        internal int Weight;

        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }

        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }

        public override bool Equals(object o) { return o is FontWeight && ((FontWeight)o).Weight == Weight; }

        public override int GetHashCode() { return Weight; }

        public override string ToString() { return Weight >= 700 ? "Bold" : "Normal"; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }

        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public struct FontStyle
    {
        internal int Style;

        public static bool operator ==(FontStyle a, FontStyle b) { return a.Style == b.Style; }

        public static bool operator !=(FontStyle a, FontStyle b) { return a.Style != b.Style; }

        public override bool Equals(object o) { return o is FontStyle && ((FontStyle)o).Style == Style; }

        public override int GetHashCode() { return Style; }

        public override string ToString() { return Style == 1 ? "Italic" : "Normal"; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle { Style = 0 }; } }

        public static FontStyle Italic { get { return new FontStyle { Style = 1 }; } }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection() { }

        public override string ToString() { return "Underline"; }
    }

    public static class TextDecorations
    {
        static readonly TextDecorationCollection underline = new TextDecorationCollection();

        public static TextDecorationCollection Underline { get { return underline; } }
    }
}
