// Stand-in for Silverlight's items controls (System.Windows.Controls, the SDK's TreeView and the
// Toolkit's ItemsControlExtensions): items from Items or ItemsSource (followed through
// INotifyCollectionChanged), one container per item prepared with the item template, selection
// with SelectionChanged, and tree items from hierarchical data templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>
    /// Here Items is a list of its own that ItemsSource never fills; in Silverlight, once
    /// ItemsSource is set, Items shows the source's items and refuses changes.
    /// </summary>
    public sealed class ItemCollection : ObservableCollection<object>
    {
    }

    public class ItemContainerGenerator
    {
        readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        public DependencyObject ContainerFromItem(object item)
        {
            var index = owner.containerItems.IndexOf(item);
            return index < 0 ? null : owner.containers[index];
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        internal readonly List<DependencyObject> containers = new List<DependencyObject>();
        internal readonly List<object> containerItems = new List<object>();
        /// <summary>
        /// Items always go into this vertical StackPanel, because this stub has no ItemsPanel
        /// property like the one Silverlight's ItemsControl has.
        /// </summary>
        internal readonly StackPanel ItemsHost = new StackPanel();
        INotifyCollectionChanged observed;
        bool syncPending;
        bool regenerate;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged()));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Regenerate()));

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) =>
            {
                if (ItemsSource == null)
                    OnCollectionChanged(e);
            };
            ItemContainerGenerator = new ItemContainerGenerator(this);
            AttachChild(ItemsHost);
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public Style ItemContainerStyle { get; set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        /// <summary>The items shown: the source's when one is set, else Items.</summary>
        internal IList ItemList
        {
            get { return ItemsSource == null ? (IList)Items : ItemsSource.Cast<object>().ToList(); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return templateRoot != null ? new UIElement[] { templateRoot } : new UIElement[] { ItemsHost }; }
        }

        internal override void OnTemplateLoaded()
        {
            var presenter = templateRoot.Descendants().OfType<ItemsPresenter>().FirstOrDefault();
            if (presenter != null)
                presenter.Show(ItemsHost);
        }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            var fe = container as FrameworkElement;
            return fe == null ? null : fe.itemsOwner;
        }

        void OnItemsSourceChanged()
        {
            if (observed != null)
                observed.CollectionChanged -= SourceCollectionChanged;
            observed = ItemsSource as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += SourceCollectionChanged;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            ScheduleSync();
            OnItemsChanged(e);
        }

        void Regenerate()
        {
            regenerate = true;
            ScheduleSync();
        }

        /// <summary>Containers follow the items on the next pass of the dispatcher, as layout makes them.</summary>
        void ScheduleSync()
        {
            if (syncPending)
                return;
            syncPending = true;
            Dispatcher.BeginInvoke(Sync);
        }

        /// <summary>Keeps the container of each item that stays, makes one for each new item and orders them as the items.</summary>
        void Sync()
        {
            syncPending = false;
            if (regenerate)
            {
                regenerate = false;
                while (containers.Count > 0)
                    RemoveContainer(containers.Count - 1);
            }
            var items = ItemList.Cast<object>().ToList();
            var kept = new List<DependencyObject>();
            var keptItems = new List<object>();
            var free = Enumerable.Range(0, containers.Count).ToList();
            foreach (var item in items)
            {
                var index = free.FirstOrDefault(i => Equals(containerItems[i], item), -1);
                if (index >= 0)
                {
                    free.Remove(index);
                    kept.Add(containers[index]);
                }
                else
                    kept.Add(null);
                keptItems.Add(item);
            }
            foreach (var index in free.OrderByDescending(i => i))
                RemoveContainer(index);
            for (var i = 0; i < kept.Count; i++)
            {
                var container = kept[i];
                if (container == null)
                {
                    container = IsItemItsOwnContainerOverride(keptItems[i]) ? (DependencyObject)keptItems[i] : GetContainerForItemOverride();
                    var fe = container as FrameworkElement;
                    if (fe != null)
                        fe.itemsOwner = this;
                    PrepareContainerForItemOverride(container, keptItems[i]);
                }
                var at = containers.IndexOf(container);
                if (at == i)
                    continue;
                if (at >= 0)
                {
                    containers.RemoveAt(at);
                    containerItems.RemoveAt(at);
                    ItemsHost.Children.Remove((UIElement)container);
                }
                containers.Insert(i, container);
                containerItems.Insert(i, keptItems[i]);
                ItemsHost.Children.Insert(i, (UIElement)container);
            }
            OnContainersChanged();
        }

        internal virtual void OnContainersChanged()
        {
        }

        void RemoveContainer(int index)
        {
            var container = containers[index];
            containers.RemoveAt(index);
            containerItems.RemoveAt(index);
            ItemsHost.Children.Remove((UIElement)container);
            var fe = container as FrameworkElement;
            if (fe != null)
                fe.itemsOwner = null;
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        /// <summary>
        /// Silverlight's ItemsControl uses a ContentPresenter as the container; this stub makes a
        /// ContentControl, which PrepareContainerForItemOverride then fills with the item and the
        /// item template.
        /// </summary>
        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenterItem();
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var control = element as ContentControl;
            if (control != null && control != item)
            {
                control.DataContext = item;
                control.ContentTemplate = ItemTemplate;
                control.Content = item;
            }
            var fe = element as FrameworkElement;
            if (fe != null && ItemContainerStyle != null && fe.Style == null)
                fe.Style = ItemContainerStyle;
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }
    }

    /// <summary>The container of a plain items control.</summary>
    internal class ContentPresenterItem : ContentControl
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public enum SelectionMode
    {
        Single = 0,
        Multiple = 1,
        Extended = 2
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>Items control with a selection kept in SelectedItems, in the order it was made.</summary>
    public abstract class Selector : ItemsControl
    {
        internal readonly ObservableCollection<object> selection = new ObservableCollection<object>();
        int? pendingIndex;
        bool updating;

        protected Selector()
        {
            selection.CollectionChanged += (s, e) =>
            {
                if (updating)
                    return;
                var added = e.NewItems == null ? new List<object>() : e.NewItems.Cast<object>().ToList();
                var removed = e.OldItems == null ? new List<object>() : e.OldItems.Cast<object>().ToList();
                Changed(removed, added);
            };
        }

        public object SelectedItem
        {
            get { return selection.Count == 0 ? null : selection[0]; }
            set
            {
                if (value == null)
                    Select(new object[0]);
                else if (ItemList.Contains(value))
                    Select(new[] { value });
            }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : ItemList.IndexOf(SelectedItem); }
            set
            {
                var items = ItemList;
                if (value >= items.Count)
                    pendingIndex = value;
                else
                    SelectedItem = value < 0 ? null : items[value];
            }
        }

        /// <summary>
        /// In this stub this is always the selected item itself; Silverlight's Selector reads the
        /// value at SelectedValuePath from the selected item.
        /// </summary>
        public object SelectedValue
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Makes the given items the whole selection, raising SelectionChanged once.</summary>
        internal void Select(IEnumerable<object> items)
        {
            var wanted = items.ToList();
            var removed = selection.Where(i => !wanted.Contains(i)).ToList();
            var added = wanted.Where(i => !selection.Contains(i)).ToList();
            if (removed.Count == 0 && added.Count == 0)
                return;
            updating = true;
            selection.Clear();
            foreach (var item in wanted)
                selection.Add(item);
            updating = false;
            Changed(removed, added);
        }

        void Changed(List<object> removed, List<object> added)
        {
            ShowSelection();
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }

        void ShowSelection()
        {
            for (var i = 0; i < containers.Count; i++)
            {
                var item = containers[i] as ListBoxItem;
                if (item != null)
                    item.IsSelected = selection.Contains(containerItems[i]);
            }
        }

        internal override void OnContainersChanged()
        {
            ShowSelection();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var items = ItemList;
            if (pendingIndex.HasValue && pendingIndex.Value < items.Count)
            {
                var index = pendingIndex.Value;
                pendingIndex = null;
                SelectedIndex = index;
                return;
            }
            var gone = selection.Where(i => !items.Contains(i)).ToList();
            if (gone.Count > 0)
                Select(selection.Where(i => items.Contains(i)).ToList());
        }

        /// <summary>A click on one of the containers selects its item.</summary>
        internal virtual void OnContainerClicked(object item)
        {
            Select(new[] { item });
        }

        internal override void OnRoutedEvent(string name, RoutedEventArgs e)
        {
            base.OnRoutedEvent(name, e);
            if (name != "MouseLeftButtonDown" || e.Handled)
                return;
            for (var d = e.OriginalSource as DependencyObject; d != null && d != this; d = d is UIElement ? ((UIElement)d).parent : null)
            {
                var index = containers.IndexOf(d);
                if (index >= 0)
                {
                    OnContainerClicked(containerItems[index]);
                    return;
                }
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// A plain property here, set only to mirror the owner's selection; in Silverlight it is a
        /// dependency property, and setting it selects or unselects the item in its list box.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public class ListBox : Selector
    {
        public IList SelectedItems
        {
            get { return selection; }
        }

        public SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// Does nothing in this stub; Silverlight's ListBox scrolls the item's container into view.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        /// <summary>With Ctrl held (or in Multiple mode) a click adds or removes the item.</summary>
        internal override void OnContainerClicked(object item)
        {
            // Shift is not read, so Extended mode gives no range selection here, unlike
            // Silverlight; without Ctrl a click replaces the whole selection.
            if (SelectionMode == SelectionMode.Multiple || SelectionMode == SelectionMode.Extended && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (selection.Contains(item))
                    selection.Remove(item);
                else
                    selection.Add(item);
            }
            else
                base.OnContainerClicked(item);
        }
    }

    public class ComboBoxItem : ListBoxItem
    {
    }

    public class ComboBox : Selector
    {
        /// <summary>
        /// Never raised, because this stub has no drop-down or IsDropDownOpen; Silverlight's
        /// ComboBox raises it when its popup closes.
        /// </summary>
        public event EventHandler DropDownClosed;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ComboBoxItem;
        }
    }

    public class HeaderedContentControl : ContentControl
    {
        /// <summary>
        /// Plain properties that nothing here shows; Silverlight's HeaderedContentControl shows the
        /// header through its template.
        /// </summary>
        public object Header { get; set; }

        public DataTemplate HeaderTemplate { get; set; }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata(null, (d, e) => ((HeaderedItemsControl)d).PresentHeader()));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), new PropertyMetadata(null, (d, e) => ((HeaderedItemsControl)d).PresentHeader()));
        internal UIElement headerElement;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>Shows the header: itself when it is an element, else through the header template.</summary>
        internal void PresentHeader()
        {
            DetachChild(headerElement);
            headerElement = Header as UIElement;
            if (headerElement == null && Header != null && HeaderTemplate != null)
            {
                var root = HeaderTemplate.Load(null);
                root.DataContext = Header;
                headerElement = root;
            }
            AttachChild(headerElement);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (headerElement != null)
                    yield return headerElement;
                foreach (var child in base.VisualChildren)
                    yield return child;
            }
        }
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(false, (d, e) => ((TreeViewItem)d).OnIsSelectedChanged((bool)e.NewValue)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Nothing here reads this, so child items are shown whether or not the item is expanded;
        /// in Silverlight a TreeViewItem shows its children only while IsExpanded is true, and it
        /// is false by default.
        /// </summary>
        public bool IsExpanded { get; set; }

        internal TreeView Tree
        {
            get
            {
                for (DependencyObject d = this; d != null; d = ItemsControlFromItemContainer(d))
                    if (d is TreeView)
                        return (TreeView)d;
                return null;
            }
        }

        void OnIsSelectedChanged(bool selected)
        {
            var tree = Tree;
            if (tree != null)
                tree.OnItemSelected(this, selected);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TreeView.Prepare((TreeViewItem)element, item, ItemTemplate, ItemContainerStyle);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var tree = Tree;
            if (tree != null)
                tree.CheckSelection();
        }

        internal override void OnRoutedEvent(string name, RoutedEventArgs e)
        {
            base.OnRoutedEvent(name, e);
            if (name == "MouseLeftButtonDown" && !e.Handled && headerElement != null)
            {
                for (var d = e.OriginalSource as DependencyObject; d != null && d != this; d = d is UIElement ? ((UIElement)d).parent : null)
                    if (d == headerElement)
                    {
                        IsSelected = true;
                        return;
                    }
            }
        }
    }

    public class TreeView : ItemsControl
    {
        TreeViewItem selectedContainer;

        public object SelectedItem { get; private set; }

        public object SelectedValue
        {
            get { return SelectedItem; }
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            Prepare((TreeViewItem)element, item, ItemTemplate, ItemContainerStyle);
        }

        /// <summary>A tree item shows its data item through the template; a hierarchical template gives its children.</summary>
        internal static void Prepare(TreeViewItem container, object item, DataTemplate template, Style style)
        {
            if (container == item)
                return;
            container.DataContext = item;
            var hierarchical = template as HierarchicalDataTemplate;
            if (hierarchical != null)
            {
                container.ItemTemplate = hierarchical.ItemTemplate;
                if (hierarchical.ItemsSource != null)
                {
                    var binding = hierarchical.ItemsSource;
                    container.SetBinding(ItemsSourceProperty, new Binding { Path = binding.Path, Source = item, Converter = binding.Converter });
                }
            }
            container.HeaderTemplate = template;
            container.Header = item;
            if (style != null && container.Style == null)
                container.Style = style;
        }

        internal void OnItemSelected(TreeViewItem container, bool selected)
        {
            var old = SelectedItem;
            if (selected)
            {
                if (selectedContainer != null && selectedContainer != container)
                    selectedContainer.IsSelected = false;
                selectedContainer = container;
                SelectedItem = container.Header;
            }
            else if (container == selectedContainer)
            {
                selectedContainer = null;
                SelectedItem = null;
            }
            else
                return;
            if (old != SelectedItem && SelectedItemChanged != null)
                SelectedItemChanged(this, new RoutedPropertyChangedEventArgs<object>(old, SelectedItem) { OriginalSource = this });
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CheckSelection();
        }

        /// <summary>A selected item that left the tree, or whose parent left it, is no longer selected.</summary>
        internal void CheckSelection()
        {
            for (ItemsControl c = selectedContainer; c is TreeViewItem; c = ItemsControlFromItemContainer(c))
            {
                var owner = ItemsControlFromItemContainer(c);
                if (owner != null && owner.ItemList.Contains(c.DataContext))
                    continue;
                var old = SelectedItem;
                selectedContainer = null;
                SelectedItem = null;
                if (SelectedItemChanged != null)
                    SelectedItemChanged(this, new RoutedPropertyChangedEventArgs<object>(old, null) { OriginalSource = this });
                return;
            }
        }
    }

    public static class ItemsControlExtensions
    {
        public static IEnumerable<DependencyObject> GetContainers(this ItemsControl control)
        {
            return control.containers.ToList();
        }
    }
}
