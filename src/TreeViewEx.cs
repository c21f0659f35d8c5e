using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnderGradFlash
{
    /// <summary>
    /// A tree view whose selected item can be set, whose items' IsSelected follows the selection,
    /// and whose selected item can be renamed in place.
    /// </summary>
    public class TreeViewEx : TreeView
    {
        TextBox editBox;
        TreeViewItem editedItem;

        public TreeViewEx()
        {
            SelectedItemChanged += TreeViewEx_SelectedItemChanged;
        }

        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                // A new item has its tree item only once the tree has made it.
                var container = FindContainer(this, value);
                if (container != null)
                    container.IsSelected = true;
                else
                    Dispatcher.BeginInvoke(() =>
                    {
                        var made = FindContainer(this, value);
                        if (made != null)
                            made.IsSelected = true;
                    });
            }
        }

        /// <summary>
        /// The tree item showing the item, searched through the whole tree.
        /// </summary>
        static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            foreach (var child in parent.ItemsSource ?? parent.Items)
            {
                var container = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (container == null)
                    continue;
                if (child == item)
                    return container;
                var found = FindContainer(container, item);
                if (found != null)
                    return found;
            }
            return null;
        }

        void TreeViewEx_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting another item ends the renaming, as leaving the box does.
            EndEdit(true);
            var old = e.OldValue as EditingBase;
            if (old != null)
                old.IsSelected = false;
            var selected = e.NewValue as EditingBase;
            if (selected != null)
                selected.IsSelected = true;
        }

        /// <summary>
        /// Shows the selected item's name in a text box; Enter or leaving the box renames the
        /// item, Escape keeps the old name.
        /// </summary>
        public void BeginEdit()
        {
            var item = base.SelectedItem as EditingBase;
            var container = FindContainer(this, item);
            if (item == null || container == null || item.IsEditing)
                return;
            item.IsEditing = true;
            editedItem = container;
            editBox = new TextBox { Name = "EditBox", Text = item.Name };
            editBox.KeyDown += EditBox_KeyDown;
            editBox.LostFocus += EditBox_LostFocus;
            container.Header = editBox;
            editBox.Focus();
            editBox.SelectAll();
        }

        void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                EndEdit(true);
            else if (e.Key == Key.Escape)
                EndEdit(false);
        }

        void EditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(true);
        }

        void EndEdit(bool commit)
        {
            if (editBox == null)
                return;
            var box = editBox;
            var item = (EditingBase)editedItem.DataContext;
            editBox = null;
            box.LostFocus -= EditBox_LostFocus;
            if (commit && !string.IsNullOrWhiteSpace(box.Text))
                item.Name = box.Text;
            item.IsEditing = false;
            editedItem.Header = item;
            Focus();
        }
    }
}
