// Stand-in for the Silverlight SDK's DataGrid and AutoCompleteBox (System.Windows.Controls): one
// row per item with a text cell per bound column; a click on a row selects its item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace System.Windows.Controls
{
    public struct DataGridLength
    {
        public DataGridLength(double value) : this() { Value = value; }

        public double Value { get; private set; }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        public DataGridLength Width { get; set; }
    }

    public class DataGridTextColumn : DataGridColumn
    {
        public Binding Binding { get; set; }
    }

    public class DataGridRow : Control
    {
        internal readonly StackPanel Cells = new StackPanel { Orientation = Orientation.Horizontal };

        public DataGridRow()
        {
            AttachChild(Cells);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { Cells }; }
        }

        public bool IsSelected { get; internal set; }
    }

    public class DataGrid : Control
    {
        readonly StackPanel rows = new StackPanel();
        object selectedItem;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(null, (d, e) => ((DataGrid)d).OnItemsSourceChanged()));

        public DataGrid()
        {
            Columns = new ObservableCollection<DataGridColumn>();
            AttachChild(rows);
        }

        public ObservableCollection<DataGridColumn> Columns { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Nothing here reads this flag, and it starts false; the Silverlight DataGrid defaults it
        /// to true and makes a column for each public property of the items.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }

        public bool IsReadOnly { get; set; }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value != null && (ItemsSource == null || !ItemsSource.Cast<object>().Contains(value)))
                    return;
                if (Equals(value, selectedItem))
                    return;
                selectedItem = value;
                foreach (var row in rows.Children.OfType<DataGridRow>())
                    row.IsSelected = Equals(row.DataContext, value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return new UIElement[] { rows }; }
        }

        /// <summary>
        /// Does nothing in this stub; the Silverlight DataGrid scrolls the item's row and the
        /// column into view.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        /// <summary>
        /// Rows are built only when ItemsSource is replaced, and only text columns get cells;
        /// unlike the Silverlight DataGrid, this stub doesn't follow later changes to the
        /// collection or to Columns.
        /// </summary>
        void OnItemsSourceChanged()
        {
            rows.Children.Clear();
            var items = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            foreach (var item in items)
            {
                var row = new DataGridRow { DataContext = item, IsSelected = Equals(item, selectedItem) };
                foreach (var column in Columns.OfType<DataGridTextColumn>())
                {
                    var cell = new TextBlock();
                    cell.SetBinding(TextBlock.TextProperty, column.Binding);
                    row.Cells.Children.Add(cell);
                }
                rows.Children.Add(row);
            }
            if (selectedItem != null && !items.Contains(selectedItem))
                SelectedItem = null;
        }

        internal override void OnRoutedEvent(string name, RoutedEventArgs e)
        {
            base.OnRoutedEvent(name, e);
            if (name != "MouseLeftButtonDown")
                return;
            for (var d = e.OriginalSource as UIElement; d != null && d != this; d = d.parent as UIElement)
                if (d is DataGridRow)
                {
                    SelectedItem = ((DataGridRow)d).DataContext;
                    return;
                }
        }
    }

    public class PopulatingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>A text box that asks for suggestions (Populating) as the text changes.</summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata("", (d, e) => ((AutoCompleteBox)d).OnTextChanged()));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public event PopulatingEventHandler Populating;

        void OnTextChanged()
        {
            if (Populating != null && Text.Length > 0)
                Populating(this, new PopulatingEventArgs { OriginalSource = this });
        }
    }
}
