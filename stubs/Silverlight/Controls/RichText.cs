// Stand-in for Silverlight's rich text (System.Windows.Documents and RichTextBox): paragraphs of
// runs with their own text formatting; the selection and text pointers are character offsets
// into the text (paragraphs joined by one line break). Typing replaces the selection; formatting
// applies to the runs inside the selection, split at its ends.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    /// <summary>
    /// Each read of the text or of an offset walks the paragraphs again through Layout, so nothing
    /// is cached between edits. An edit first cuts runs at the range ends with SplitAt, which
    /// copies the run's locally set Formats to the new tail, and then changes or removes whole
    /// runs. A Format over an empty range inserts an empty run and keeps it as the run the next
    /// typed text goes into. Every inline or block change raises ContentChanged, so one edit can
    /// raise it several times.
    /// </summary>
    public abstract class TextElement : DependencyObject
    {
        internal TextElement owner;

        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextElement), new PropertyMetadata(11.0));
        /// <summary>
        /// FontFamily here, and Foreground below, default to null, whereas Silverlight's defaults
        /// are the Portable User Interface font and a black brush.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextElement), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextElement), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextElement), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextElement), null);
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextElement), null);

        internal static readonly DependencyProperty[] Formats = { FontSizeProperty, FontFamilyProperty, FontWeightProperty, FontStyleProperty, ForegroundProperty, TextDecorationsProperty };

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }
    }

    public abstract class Inline : TextElement
    {
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                var paragraph = owner as Paragraph;
                if (paragraph != null)
                    paragraph.Inlines.OnChanged();
            }
        }
    }

    public sealed class LineBreak : Inline
    {
    }

    public abstract class Block : TextElement
    {
    }

    /// <summary>Inlines of a paragraph or text block; Changed tells the owner its text changed.</summary>
    public sealed class InlineCollection : Collection<Inline>
    {
        internal event Action Changed;

        internal TextElement Owner;

        internal void OnChanged()
        {
            if (Changed != null)
                Changed();
        }

        internal IEnumerable<string> AsText()
        {
            return this.Select(i => i is Run ? ((Run)i).Text : "\n");
        }

        protected override void InsertItem(int index, Inline item)
        {
            item.owner = Owner;
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new InlineCollection { Owner = this };
        }

        public InlineCollection Inlines { get; private set; }

        internal override DependencyObject InheritanceParent
        {
            get { return owner; }
        }
    }

    public sealed class BlockCollection : Collection<Block>
    {
        internal RichTextBox Owner;

        protected override void InsertItem(int index, Block item)
        {
            base.InsertItem(index, item);
            var paragraph = item as Paragraph;
            if (paragraph != null)
                paragraph.Inlines.Changed += Owner.OnContentChanged;
            Owner.OnContentChanged();
        }

        protected override void RemoveItem(int index)
        {
            var paragraph = this[index] as Paragraph;
            if (paragraph != null)
                paragraph.Inlines.Changed -= Owner.OnContentChanged;
            base.RemoveItem(index);
            Owner.OnContentChanged();
        }

        protected override void ClearItems()
        {
            foreach (var paragraph in this.OfType<Paragraph>())
                paragraph.Inlines.Changed -= Owner.OnContentChanged;
            base.ClearItems();
            Owner.OnContentChanged();
        }
    }

    public class TextPointer
    {
        internal readonly RichTextBox Owner;
        internal readonly int Offset;

        internal TextPointer(RichTextBox owner, int offset)
        {
            Owner = owner;
            Offset = offset;
        }

        public int CompareTo(TextPointer position)
        {
            return Offset.CompareTo(position.Offset);
        }
    }

    public sealed class TextSelection
    {
        readonly RichTextBox owner;
        internal int Anchor;
        internal int Caret;

        internal TextSelection(RichTextBox owner) { this.owner = owner; }

        internal int From { get { return Math.Min(Anchor, Caret); } }

        internal int To { get { return Math.Max(Anchor, Caret); } }

        public TextPointer Start
        {
            get { return new TextPointer(owner, From); }
        }

        public TextPointer End
        {
            get { return new TextPointer(owner, To); }
        }

        public string Text
        {
            get { return owner.Text.Substring(From, To - From); }
            set { owner.Replace(From, To, value ?? ""); }
        }

        public void Select(TextPointer anchorPosition, TextPointer movingPosition)
        {
            owner.SetSelection(anchorPosition.Offset, movingPosition.Offset);
        }

        /// <summary>The value the runs of the selection share, or UnsetValue when they differ.</summary>
        public object GetPropertyValue(DependencyProperty formattingProperty)
        {
            var runs = owner.RunsIn(From, To).ToList();
            if (runs.Count == 0)
                return formattingProperty.DefaultValue;
            var first = runs[0].GetValue(formattingProperty);
            return runs.All(r => Equals(r.GetValue(formattingProperty), first)) ? first : DependencyProperty.UnsetValue;
        }

        public void ApplyPropertyValue(DependencyProperty formattingProperty, object value)
        {
            owner.Format(From, To, formattingProperty, value);
        }
    }

}

namespace System.Windows.Controls
{
    using System.Windows.Documents;

    public class ContentChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);

    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        Run insertion;

        public RichTextBox()
        {
            Blocks = new BlockCollection { Owner = this };
            Selection = new TextSelection(this);
        }

        public BlockCollection Blocks { get; private set; }

        public TextSelection Selection { get; private set; }

        /// <summary>
        /// IsReadOnly, AcceptsReturn, TextWrapping and VerticalScrollBarVisibility are plain
        /// properties here, and none of the editing code reads them. Silverlight makes them
        /// dependency properties, and its AcceptsReturn defaults to true, where this one defaults
        /// to false.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool AcceptsReturn { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public event ContentChangedEventHandler ContentChanged;

        public event RoutedEventHandler SelectionChanged;

        /// <summary>A press in the box places the caret; it goes no further.</summary>
        protected override void OnMouseLeftButtonDown(Input.MouseButtonEventArgs e)
        {
            // Here the press is only marked handled, so the caret and the selection stay where
            // they were, whereas Silverlight's RichTextBox moves the caret to the point that was
            // clicked.
            e.Handled = true;
        }

        public void SelectAll()
        {
            SetSelection(0, TextLength);
        }

        IEnumerable<Paragraph> Paragraphs
        {
            get { return Blocks.OfType<Paragraph>(); }
        }

        internal string Text
        {
            get { return string.Join("\n", Paragraphs.Select(p => string.Concat(p.Inlines.AsText()))); }
        }

        internal int TextLength
        {
            get { return Text.Length; }
        }

        internal void OnContentChanged()
        {
            if (ContentChanged != null)
                ContentChanged(this, new ContentChangedEventArgs { OriginalSource = this });
        }

        internal void SetSelection(int anchor, int caret)
        {
            Selection.Anchor = Math.Max(0, Math.Min(anchor, TextLength));
            Selection.Caret = Math.Max(0, Math.Min(caret, TextLength));
            if (SelectionChanged != null)
                SelectionChanged(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>Each run with its start offset; a line break counts as one character.</summary>
        IEnumerable<Tuple<Paragraph, Inline, int>> Layout()
        {
            var offset = 0;
            foreach (var paragraph in Paragraphs)
            {
                foreach (var inline in paragraph.Inlines.ToList())
                {
                    yield return Tuple.Create(paragraph, inline, offset);
                    offset += inline is Run ? ((Run)inline).Text.Length : 1;
                }
                offset++;
            }
        }

        /// <summary>Makes a run boundary at the offset.</summary>
        void SplitAt(int offset)
        {
            foreach (var t in Layout())
            {
                var run = t.Item2 as Run;
                if (run == null || offset <= t.Item3 || offset >= t.Item3 + run.Text.Length)
                    continue;
                var cut = offset - t.Item3;
                var tail = new Run { Text = run.Text.Substring(cut) };
                foreach (var dp in TextElement.Formats)
                    if (run.HasLocalValue(dp))
                        tail.SetValue(dp, run.GetValue(dp));
                run.Text = run.Text.Substring(0, cut);
                t.Item1.Inlines.Insert(t.Item1.Inlines.IndexOf(run) + 1, tail);
                return;
            }
        }

        /// <summary>The runs covering the range; for an empty range, the run the caret types into.</summary>
        internal IEnumerable<Run> RunsIn(int from, int to)
        {
            if (from == to)
            {
                var run = RunAt(from);
                return run == null ? Enumerable.Empty<Run>() : new[] { run };
            }
            return Layout().Where(t => t.Item2 is Run && t.Item3 < to && t.Item3 + ((Run)t.Item2).Text.Length > from).Select(t => (Run)t.Item2);
        }

        /// <summary>The run typing at the offset goes into: the one ending or going on there, else the one starting there.</summary>
        Run RunAt(int offset)
        {
            if (insertion != null && insertion.owner != null)
                return insertion;
            Run starting = null;
            foreach (var t in Layout())
            {
                var run = t.Item2 as Run;
                if (run == null)
                    continue;
                if (t.Item3 < offset && offset <= t.Item3 + run.Text.Length)
                    return run;
                if (t.Item3 == offset && starting == null)
                    starting = run;
            }
            return starting;
        }

        internal void Format(int from, int to, DependencyProperty dp, object value)
        {
            if (from == to)
            {
                SplitAt(from);
                var run = new Run();
                var near = RunAt(from);
                if (near != null)
                    foreach (var f in TextElement.Formats)
                        if (near.HasLocalValue(f))
                            run.SetValue(f, near.GetValue(f));
                run.SetValue(dp, value);
                InsertRun(from, run);
                insertion = run;
            }
            else
            {
                SplitAt(from);
                SplitAt(to);
                foreach (var run in RunsIn(from, to).ToList())
                    run.SetValue(dp, value);
            }
            OnContentChanged();
        }

        void InsertRun(int offset, Run run)
        {
            foreach (var t in Layout())
                if (t.Item3 >= offset)
                {
                    t.Item1.Inlines.Insert(t.Item1.Inlines.IndexOf(t.Item2), run);
                    return;
                }
            var last = Paragraphs.LastOrDefault();
            if (last == null)
                Blocks.Add(last = new Paragraph());
            last.Inlines.Add(run);
        }

        /// <summary>Replaces the range with the text; the caret ends after it.</summary>
        internal void Replace(int from, int to, string text)
        {
            var keep = insertion;
            if (to > from)
            {
                SplitAt(from);
                SplitAt(to);
                // A range over a line break joins the paragraphs on either side of it.
                var joined = new List<Paragraph>();
                var offset = 0;
                foreach (var p in Paragraphs.ToList())
                {
                    if (offset > from && offset <= to)
                        joined.Add(p);
                    offset += string.Concat(p.Inlines.AsText()).Length + 1;
                }
                foreach (var run in RunsIn(from, to).ToList())
                    ((Paragraph)run.owner).Inlines.Remove(run);
                foreach (var p in joined)
                {
                    var previous = (Paragraph)Blocks[Blocks.IndexOf(p) - 1];
                    foreach (var inline in p.Inlines.ToList())
                    {
                        p.Inlines.Remove(inline);
                        previous.Inlines.Add(inline);
                    }
                    Blocks.Remove(p);
                }
                insertion = keep;
            }
            if (text.Length > 0)
            {
                var run = RunAt(from);
                if (run == null)
                    InsertRun(from, run = new Run());
                var start = Layout().First(t => t.Item2 == run).Item3;
                run.Text = run.Text.Insert(Math.Min(from - start, run.Text.Length), text);
            }
            insertion = null;
            SetSelection(from + text.Length, from + text.Length);
            OnContentChanged();
        }
    }
}
