// Stand-in for Silverlight's event arguments and handler delegates (System.Windows and
// System.Windows.Input), with the state the host's input sets on them.
using System;
using System.Windows.Input;

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }

        /// <summary>Handled is kept on the base here, so every routed event can be marked handled.</summary>
        public bool Handled { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }

        public Size PreviousSize { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; internal set; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public interface IDataObject
    {
        object GetData(string format);
    }

    public static class DataFormats
    {
        public static readonly string FileDrop = "FileDrop";
    }

    /// <summary>Data of a drop: the dropped files.</summary>
    internal class DataObject : IDataObject
    {
        readonly object data;

        internal DataObject(object data) { this.data = data; }

        public object GetData(string format)
        {
            return format == DataFormats.FileDrop ? data : null;
        }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;

        /// <summary>
        /// The position is the pointer point minus the Canvas offsets of the element and its
        /// parents, so layout, margins and transforms are ignored. Silverlight uses the element's
        /// laid-out, transformed position.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
                return Position;
            var origin = relativeTo.RootPosition;
            return new Point(Position.X - origin.X, Position.Y - origin.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public int ClickCount { get; internal set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum Key
    {
        None, Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home,
        Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Subtract, Decimal, Divide, Unknown
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8
    }

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    /// <summary>The pointer's state: the element that captured it.</summary>
    internal static class Mouse
    {
        internal static UIElement Captured;
    }

    public sealed class Cursor
    {
        readonly string name;

        internal Cursor(string name) { this.name = name; }

        public override string ToString() { return name; }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor IBeam = new Cursor("IBeam");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor SizeNWSE = new Cursor("SizeNWSE");
        public static readonly Cursor SizeNESW = new Cursor("SizeNESW");
        public static readonly Cursor Wait = new Cursor("Wait");
    }

    public static class FocusManager
    {
        internal static object Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}
