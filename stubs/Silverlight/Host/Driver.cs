// Stand-in for the Silverlight plug-in host's part: it raises the application's Startup, keeps the
// open windows and popups, takes one typed command a line (click, type, key, select, drag, drop,
// answer, file, wait, show, quit), pumps the UI queue after each, and prints the screen as text,
// message boxes, opened and closed windows and printed pages. Tests drive the program through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;

namespace PluginHost
{
    public static class Driver
    {
        static readonly List<FrameworkElement> open = new List<FrameworkElement>();
        static readonly Queue<MessageBoxResult> answers = new Queue<MessageBoxResult>();
        static readonly Queue<string> files = new Queue<string>();
        static readonly Dictionary<int, UIElement> ids = new Dictionary<int, UIElement>();
        static UIElement lastClicked;

        /// <summary>Where the host prints; the console unless a test sets another writer.</summary>
        public static TextWriter Output = Console.Out;

        public static void Print(string text)
        {
            lock (open)
                Output.WriteLine(text);
        }

        /// <summary>Makes the calling thread the UI thread and forgets every window, answer and setting read (a new start).</summary>
        public static void Reset()
        {
            Dispatcher.Current.Attach();
            Dispatcher.Current.Clear();
            open.Clear();
            answers.Clear();
            files.Clear();
            ids.Clear();
            lastClicked = null;
            FocusManager.Focused = null;
            Mouse.Captured = null;
            IsolatedStorageSettings.Reset();
        }

        /// <summary>Does what the plug-in host does for an application: raises Startup, then runs the queue.</summary>
        public static void Start(Application application)
        {
            Dispatcher.Current.Attach();
            application.RaiseStartup();
            Pump(0);
        }

        /// <summary>Runs the UI queue and timers for the given seconds, and until background work is done.</summary>
        public static void Pump(double seconds)
        {
            Dispatcher.Current.Pump(TimeSpan.FromSeconds(seconds));
        }

        internal static MessageBoxResult TakeAnswer()
        {
            // With no answer queued a message box gets OK at once, where the real plug-in waits
            // for the user to press a button.
            return answers.Count > 0 ? answers.Dequeue() : MessageBoxResult.OK;
        }

        internal static string TakeFile()
        {
            return files.Count > 0 ? files.Dequeue() : null;
        }

        internal static void Open(FrameworkElement root)
        {
            open.Remove(root);
            open.Add(root);
            if (!(root is Popup))
                Print("[window opened] " + Title(root));
        }

        internal static void Close(FrameworkElement root)
        {
            open.Remove(root);
            if (!(root is Popup))
                Print("[window closed] " + Title(root));
        }

        static string Title(FrameworkElement window)
        {
            var child = window as ChildWindow;
            var rad = window as RadWindow;
            var title = child != null ? child.Title : rad != null ? rad.Header : null;
            return window.GetType().Name + (title == null ? "" : " \"" + title + "\"");
        }

        /// <summary>The open windows and popups, oldest first; they lie above the root visual.</summary>
        public static IList<FrameworkElement> OpenRoots
        {
            get { return open.ToList(); }
        }

        static IEnumerable<UIElement> Roots()
        {
            var app = Application.Current;
            if (app != null && app.RootVisual != null)
                yield return app.RootVisual;
            foreach (var root in open.ToList())
            {
                var popup = root as Popup;
                if (popup == null)
                    yield return root;
                else if (popup.Child != null)
                    yield return popup.Child;
            }
        }

        static FrameworkElement TopModal
        {
            get { return open.LastOrDefault(w => w is ChildWindow || w is RadWindow); }
        }

        static bool Within(UIElement element, UIElement root)
        {
            for (DependencyObject d = element; d != null; d = d is UIElement ? ((UIElement)d).parent : null)
                if (d == root)
                    return true;
            return false;
        }

        // ---- printing ----

        /// <summary>Prints every shown element of the root visual and of each open window and popup.</summary>
        public static void Show()
        {
            ids.Clear();
            foreach (var root in Roots())
                PrintTree(root, 0);
        }

        /// <summary>The printer: a printed page is printed as text.</summary>
        internal static void PrintPage(string document, int number, UIElement page)
        {
            Print("[printed page " + number + " of " + document + "]");
            if (page != null)
                PrintTree(page, 1);
        }

        static void PrintTree(UIElement element, int depth)
        {
            if (Hidden(element))
                return;
            var id = ids.Count + 1;
            ids[id] = element;
            Print(new string(' ', depth * 2) + "[" + id + "] " + Describe(element));
            foreach (var child in element.VisualChildren.ToList())
                PrintTree(child, depth + 1);
        }

        static string Describe(UIElement element)
        {
            var fe = element as FrameworkElement;
            var parts = new List<string> { element is ChildWindow || element is RadWindow ? Title((FrameworkElement)element) : element.GetType().Name };
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
                parts.Add(fe.Name);
            var text = ShownText(element);
            if (text != null)
                parts.Add("\"" + text + "\"");
            var toggle = element as ToggleButton;
            if (toggle != null)
                parts.Add(toggle.IsChecked == true ? "checked" : "unchecked");
            var range = element as RangeBase;
            if (range != null)
                parts.Add("value " + range.Value.ToString(CultureInfo.InvariantCulture));
            var selector = element as Selector;
            if (selector != null)
                parts.Add("selected " + string.Join(",", selector.selection.Select(i => selector.ItemList.IndexOf(i))));
            if (element is ListBoxItem && ((ListBoxItem)element).IsSelected || element is TreeViewItem && ((TreeViewItem)element).IsSelected || element is DataGridRow && ((DataGridRow)element).IsSelected)
                parts.Add("selected");
            var control = element as Control;
            if (control != null && !control.IsEnabled)
                parts.Add("disabled");
            var image = element as Image;
            if (image != null && image.Source != null)
                parts.Add("source " + image.Source);
            var rich = element as RichTextBox;
            if (rich != null)
                parts.Add(Formatting(rich));
            if (fe != null && fe.parent is Canvas)
                parts.Add(string.Format(CultureInfo.InvariantCulture, "at {0},{1} size {2}x{3}", Canvas.GetLeft(fe), Canvas.GetTop(fe), fe.Width, fe.Height));
            return string.Join(" ", parts);
        }

        static string Formatting(RichTextBox box)
        {
            var runs = box.Blocks.OfType<Paragraph>().SelectMany(p => p.Inlines.OfType<Run>()).Where(r => r.Text.Length > 0).Select(r =>
            {
                var format = new List<string>();
                foreach (var dp in TextElement.Formats)
                    if (r.HasLocalValue(dp) && r.GetValue(dp) != null)
                        format.Add(dp.Name + "=" + Convert.ToString(r.GetValue(dp), CultureInfo.InvariantCulture));
                return "[" + r.Text + (format.Count > 0 ? " " + string.Join(" ", format) : "") + "]";
            });
            return string.Join("", runs);
        }

        /// <summary>The text an element shows, by which the input can find it.</summary>
        static string ShownText(UIElement element)
        {
            var block = element as TextBlock;
            if (block != null)
                return block.Text;
            var box = element as TextBox;
            if (box != null)
                return box.Text;
            var auto = element as AutoCompleteBox;
            if (auto != null)
                return auto.Text;
            var rich = element as RichTextBox;
            if (rich != null)
                return rich.Text;
            var content = element as ContentControl;
            if (content != null && content.Content != null && !(content.Content is UIElement) && content.ContentTemplate == null)
                return Convert.ToString(content.Content, CultureInfo.InvariantCulture);
            return null;
        }

        // ---- finding elements ----

        /// <summary>Collapsed, or in a grid column of no width, which shows nothing.</summary>
        static bool Hidden(UIElement element)
        {
            var fe = element as FrameworkElement;
            var grid = fe == null ? null : fe.parent as Grid;
            var column = grid == null ? -1 : Grid.GetColumn(fe);
            return element.Visibility != Visibility.Visible
                || column >= 0 && column < grid.ColumnDefinitions.Count && grid.ColumnDefinitions[column].Width.GridUnitType == GridUnitType.Pixel && grid.ColumnDefinitions[column].Width.Value == 0;
        }

        static IEnumerable<UIElement> Shown(UIElement root)
        {
            if (Hidden(root))
                yield break;
            yield return root;
            foreach (var child in root.VisualChildren.ToList())
                foreach (var e in Shown(child))
                    yield return e;
        }

        /// <summary>The element named (x:Name), else the one showing the text, else #id of the last show; windows on top first.</summary>
        public static UIElement Find(string target)
        {
            if (target.StartsWith("#"))
            {
                UIElement byId;
                int id;
                return int.TryParse(target.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out id) && ids.TryGetValue(id, out byId) ? byId : null;
            }
            var roots = Roots().Reverse().ToList();
            return roots.SelectMany(Shown).FirstOrDefault(e => e is FrameworkElement && ((FrameworkElement)e).Name == target)
                ?? roots.SelectMany(Shown).FirstOrDefault(e => ShownText(e) == target);
        }

        /// <summary>Input outside the top modal window is refused; a popup's full-window overlay takes clicks outside its content.</summary>
        static UIElement Route(UIElement element)
        {
            var modal = TopModal;
            if (modal != null && !Within(element, modal) && !open.Skip(open.IndexOf(modal) + 1).Any(p => Within(element, p is Popup ? ((Popup)p).Child : p)))
                return null;
            var popup = open.LastOrDefault() as Popup;
            if (popup != null && popup.Child != null && !Within(element, popup.Child))
            {
                var host = Application.Current.Host.Content;
                var overlay = Shown(popup.Child).OfType<Panel>().LastOrDefault(p => p.Background != null && p.Width >= host.ActualWidth && p.Height >= host.ActualHeight);
                if (overlay != null)
                    return overlay;
            }
            return element;
        }

        // ---- commands ----

        /// <summary>Runs one typed command, then the UI queue; false when the program has ended.</summary>
        public static bool Run(string line)
        {
            // The caller's thread is the UI thread even where a test framework set its own context.
            Dispatcher.Current.Attach();
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("//"))
                return true;
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "quit":
                        return false;
                    case "show":
                        Show();
                        break;
                    case "wait":
                        Pump(double.Parse(rest, CultureInfo.InvariantCulture));
                        return !Ended;
                    case "answer":
                        answers.Enqueue((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), rest, true));
                        return true;
                    case "file":
                        files.Enqueue(Path.GetFullPath(rest));
                        return true;
                    default:
                        Act(verb, rest);
                        break;
                }
            }
            catch (Exception e)
            {
                var error = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Print("[error] " + error.GetType().Name + ": " + error.Message);
                if (Environment.GetEnvironmentVariable("UGF_TRACE") != null)
                    Print(error.StackTrace);
            }
            Pump(0);
            return !Ended;
        }

        static bool Ended
        {
            get { return Application.Current == null || Application.Current.MainWindow.IsClosed; }
        }

        static string[] SplitTarget(string rest, out UIElement element)
        {
            // The target is the longest leading part of the line that names an element.
            var words = rest.Split(' ');
            for (var n = words.Length; n > 0; n--)
            {
                var candidate = string.Join(" ", words.Take(n));
                if (candidate.StartsWith("\"") && candidate.EndsWith("\"") && candidate.Length > 1)
                    candidate = candidate.Substring(1, candidate.Length - 2);
                element = Find(candidate);
                if (element != null)
                    return words.Skip(n).ToArray();
            }
            throw new ArgumentException("No element '" + rest + "' is shown.");
        }

        static void Act(string verb, string rest)
        {
            UIElement element;
            string[] args;
            if (verb == "drop")
            {
                var onto = rest.LastIndexOf(" onto ", StringComparison.Ordinal);
                SplitTarget(rest.Substring(onto + 6), out element);
                var dropped = rest.Substring(0, onto).Split(',').Select(f => new FileInfo(Path.GetFullPath(f.Trim()))).ToArray();
                // Only Drop is raised, with no DragEnter or DragOver before it and no check of
                // AllowDrop, which Silverlight requires to be true before it delivers drop events
                // to an element.
                Deliver(element, e => e.RaiseRouted("Drop", new DragEventArgs { Data = new DataObject(dropped) }));
                return;
            }
            args = SplitTarget(rest, out element);
            var argument = string.Join(" ", args);
            switch (verb)
            {
                case "click":
                    Deliver(element, Click);
                    break;
                case "type":
                    Deliver(element, e => Type(e, argument));
                    break;
                case "key":
                    Deliver(element, e => Key(e, (Key)Enum.Parse(typeof(Key), argument, true)));
                    break;
                case "select":
                    Deliver(element, e => Select(e, argument));
                    break;
                case "drag":
                    Deliver(element, e => Drag(e, args));
                    break;
                default:
                    throw new ArgumentException("Unknown command '" + verb + "'.");
            }
        }

        static void Deliver(UIElement element, Action<UIElement> action)
        {
            var target = Route(element);
            if (target == null)
            {
                Print("[refused] " + Title(TopModal) + " is open");
                return;
            }
            action(target);
        }

        static MouseButtonEventArgs Press(UIElement element, int clickCount)
        {
            return new MouseButtonEventArgs { Position = element.RootPosition, ClickCount = clickCount };
        }

        static void Click(UIElement element)
        {
            // A second click on the same element counts as a double click (ClickCount 2), however
            // much time has passed, unless a type, key, select or drag command cleared lastClicked
            // in between; Silverlight counts by the time and distance between presses instead.
            var count = element == lastClicked ? 2 : 1;
            lastClicked = element;
            if (element is TextBox || element is RichTextBox)
                ((Control)element).Focus();
            element.RaiseRouted("MouseLeftButtonDown", Press(element, count));
            (Mouse.Captured ?? element).RaiseRouted("MouseLeftButtonUp", Press(element, count));
            Mouse.Captured = null;
            for (DependencyObject d = element; d is UIElement; d = ((UIElement)d).parent)
            {
                var button = d as ButtonBase;
                if (button != null)
                {
                    button.PerformClick();
                    break;
                }
            }
        }

        static void Type(UIElement element, string text)
        {
            lastClicked = null;
            var box = element as TextBox;
            if (box != null)
            {
                box.Focus();
                var start = box.SelectionStart;
                // The text goes in as one change of Text, with no KeyDown or TextInput raised for
                // each character as real typing would; for example, typing "ab" over a selection
                // of 3 characters at 2 removes those 3, inserts "ab" at 2 and leaves the caret at
                // 4.
                box.Text = box.Text.Remove(start, box.SelectionLength).Insert(start, text);
                box.Select(start + text.Length, 0);
                return;
            }
            var rich = element as RichTextBox;
            if (rich != null)
            {
                rich.Focus();
                rich.Selection.Text = text;
                return;
            }
            var auto = element as AutoCompleteBox;
            if (auto != null)
            {
                auto.Focus();
                auto.Text += text;
                return;
            }
            throw new ArgumentException("Cannot type into " + element.GetType().Name + ".");
        }

        static void Key(UIElement element, Key key)
        {
            lastClicked = null;
            // Both events go to the element named in the command, not to the focused element as
            // real keyboard input does, and focus is not moved to it.
            element.RaiseRouted("KeyDown", new KeyEventArgs { Key = key });
            element.RaiseRouted("KeyUp", new KeyEventArgs { Key = key });
        }

        static void Select(UIElement element, string what)
        {
            lastClicked = null;
            var selector = element as Selector;
            if (selector != null)
            {
                var items = selector.ItemList.Cast<object>().ToList();
                var byText = items.FindIndex(i => ItemText(i) == what);
                var indexes = byText < 0 && what.Split(',').All(w => w.Trim().Length > 0 && w.Trim().All(char.IsDigit))
                    ? what.Split(',').Select(w => int.Parse(w, CultureInfo.InvariantCulture)).ToList()
                    : new List<int> { byText };
                if (indexes.Any(i => i < 0 || i >= items.Count))
                    throw new ArgumentException("No item '" + what + "'.");
                selector.Select(indexes.Select(i => items[i]));
                return;
            }
            var grid = element as DataGrid;
            if (grid != null)
            {
                // The row is chosen by setting SelectedItem to the item at that index in
                // ItemsSource, with no press on a row as a user would make; an index past the end
                // throws from ElementAt.
                grid.SelectedItem = grid.ItemsSource.Cast<object>().ElementAt(int.Parse(what, CultureInfo.InvariantCulture));
                return;
            }
            var rich = element as RichTextBox;
            if (rich != null)
            {
                rich.Focus();
                var at = rich.Text.IndexOf(what, StringComparison.Ordinal);
                if (at < 0)
                    throw new ArgumentException("No text '" + what + "'.");
                rich.SetSelection(at, at + what.Length);
                return;
            }
            var box = element as TextBox;
            if (box != null)
            {
                box.Focus();
                var at = box.Text.IndexOf(what, StringComparison.Ordinal);
                if (at < 0)
                    throw new ArgumentException("No text '" + what + "'.");
                box.Select(at, what.Length);
                return;
            }
            throw new ArgumentException("Cannot select in " + element.GetType().Name + ".");
        }

        static string ItemText(object item)
        {
            var content = item as ContentControl;
            if (content != null)
                return Convert.ToString(content.Content, CultureInfo.InvariantCulture);
            return Convert.ToString(item, CultureInfo.InvariantCulture);
        }

        /// <summary>drag X onto Y [before|after] (drag and drop), or drag X by DX,DY (press, move, release).</summary>
        static void Drag(UIElement element, string[] args)
        {
            lastClicked = null;
            if (args.Length >= 2 && args[0] == "by")
            {
                var d = args[1].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                var down = Press(element, 1);
                element.RaiseRouted("MouseLeftButtonDown", down);
                var target = Mouse.Captured ?? element;
                var moved = new Point(down.Position.X + d[0], down.Position.Y + d[1]);
                // One MouseMove carries the whole offset where a real drag raises many along the
                // way; for example, "drag X by 10,-5" moves from X's RootPosition to 10 right and
                // 5 up in a single event, and the release comes at that same point.
                target.RaiseRouted("MouseMove", new MouseEventArgs { Position = moved });
                target.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs { Position = moved, ClickCount = 1 });
                Mouse.Captured = null;
                return;
            }
            if (args.Length < 2 || args[0] != "onto")
                throw new ArgumentException("drag X onto Y [before|after], or drag X by DX,DY");
            var place = args.Last() == "before" || args.Last() == "after" ? args.Last() : null;
            var name = string.Join(" ", args.Skip(1).Take(args.Length - 1 - (place == null ? 0 : 1)));
            var onto = Find(name.Trim('"')) as FrameworkElement;
            if (onto == null)
                throw new ArgumentException("No element '" + name + "' is shown.");
            if (!RadDragAndDropManager.Drag((FrameworkElement)element, onto, place == "before"))
                Print("[drag refused]");
        }

        /// <summary>Reads typed commands until quit, the end of input or the end of the program.</summary>
        public static void RunInput(TextReader input)
        {
            string line;
            while (!Ended && (line = input.ReadLine()) != null)
            {
                if (!Run(line))
                    break;
            }
        }
    }
}
