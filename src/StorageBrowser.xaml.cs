/*
 * Manages a tree of card groups and their card sets, held in an observable collection, and turns
 * toolbar, menu, mouse and keyboard actions into changes on it. Load and Unload replace that
 * collection and rebind the tree. One of them must run before any member that walks the
 * collection, since the field starts out null. Delete and print read every item's own IsSelected
 * flag rather than only the tree's single selected item. Listeners learn which set is shown
 * through SelectedCardSetChanged, and the text import writes cards into a chosen set's storage
 * element before saving storage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using System.IO;
using Telerik.Windows.Controls;

namespace UnderGradFlash
{
    public partial class StorageBrowser : UserControl
    {
        /// <summary>
        /// Raised only through RaiseSelectedCardSetChanged; a null CardSet in the args means no set
        /// is shown.
        /// </summary>
        public event EventHandler<SelectedCardSetChangedEventArgs> SelectedCardSetChanged;
        /// <summary>
        /// Bound as the tree's ItemsSource and replaced as a whole by Load and Unload; it is null
        /// until one of them runs.
        /// </summary>
        private ObservableCollection<CardGroup> cardGroups;

        public StorageBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets only each group's own flag; Storage.IsDirty is left as it is.
        /// </summary>
        public void ClearDirtyCardGroups()
        {
            foreach (var cardGroup in cardGroups)
            {
                cardGroup.IsDirty = false;
            }
        }

        /// <summary>
        /// Returns a fresh copy on every call, so adding to or removing from the list leaves the
        /// tree's collection unchanged, though the groups in it are the same objects.
        /// </summary>
        public List<CardGroup> CardGroups
        {
            get   
            {
                List<CardGroup> result = new List<CardGroup>();
                foreach (var cg in cardGroups)
                    result.Add(cg);
                return result;
            }
        }

        /// <summary>
        /// Delete removes the marked items unless the selected item is being edited in place, where
        /// the key belongs to the text box; a selected item that is not an EditingBase counts as
        /// not editing.
        /// </summary>
        private void TreeViewStorage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                EditingBase t = TreeViewStorage.SelectedItem as EditingBase;
                if (t == null || !t.IsEditing)
                {
                    DeleteSelectedItems();
                }
            }
        }

        /// <summary>
        /// Walks the groups in order, adding each marked group and then each marked set of that
        /// group, so a marked set inside a marked group is listed along with its group. The loop
        /// body runs once.
        /// </summary>
        private System.Collections.IList GetSelectedItems()
        {
            List<EditingBase> items = new List<EditingBase>();
            while(true)
            {
                foreach(CardGroup cardGroup in cardGroups)
                {
                    if (cardGroup.IsSelected)
                        items.Add(cardGroup);
                    foreach (CardSet cardSet in cardGroup.CardSets)
                    {
                        if (cardSet.IsSelected)
                        {
                            items.Add(cardSet);
                            continue;
                        }
                    }
                }
                break;
            }
            return items;
        }

        private void DeleteSelectedItems()
        {
            System.Collections.IList items = GetSelectedItems();
            var itemsCount = items.Count;
            if (itemsCount <= 0)
                return;
            if (MessageBox.Show("AssetBrowserMessageConfirmDelete", "AssetBrowserMessageConfirmDeleteTitle", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // itemsCount counts down while the index items.Count - itemsCount counts up, so
                // items are handled in list order: with three items the indexes are 0, 1 and 2.
                for (; itemsCount > 0; itemsCount--)
                {
                    object o = items[items.Count - itemsCount];
                    CardGroup cardGroup = o as CardGroup;
                    // A group is taken out of the bound collection, runs its own removal and marks
                    // storage dirty; a set is removed through its owning group instead.
                    if (cardGroup != null)
                    {
                        cardGroups.Remove(cardGroup);
                        cardGroup.OnRemove();
                        Storage.IsDirty = true;
                        continue;
                    }
                    CardSet cardSet = o as CardSet;
                    if (cardSet != null)
                    {
                        cardSet.CardGroup.RemoveCardSet(cardSet);
                    }
                }
            }
            // Runs after OK or Cancel alike; the selected item is read again, so listeners get
            // null unless a set is still selected.
            TreeViewStorage.Focus();
            RaiseSelectedCardSetChanged(TreeViewStorage.SelectedItem as CardSet, true);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItems();
        }

        /// <summary>
        /// Names the new group with a fixed key and selects it in the tree; the loop body runs
        /// once.
        /// </summary>
        private void AddCardGroup()
        {
            while (true)
            {
                CardGroup group = Storage.CreateCardGroup("AssetBrowserNewGroupName");
                cardGroups.Add(group);
                TreeViewStorage.SelectedItem = group;
                break;
            }
        }

        /// <summary>
        /// Does nothing when neither a group nor a set is selected; otherwise the new set goes into
        /// that group and the group's last set is selected.
        /// </summary>
        private void AddCardSet()
        {
            while (true)
            {
                CardGroup group = GetCurrentCardGroup();
                if (group != null)
                {
                    CardSet cardSet = group.AddCardSet();
                    cardSet.Name = "AssetBrowserNewSetName";
                    TreeViewStorage.SelectedItem = group.CardSets.Last();
                    break;
                }
                break;
            }
        }

        private void TreeViewStorage_Drop(object sender, RoutedEventArgs e)
        {
        }

        private void TreeViewStorage_DragOver(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A selected group is returned as it is, a selected set yields its owning group, and
        /// anything else, including no selection, gives null.
        /// </summary>
        private CardGroup GetCurrentCardGroup()
        {
            while (true)
            {
                CardGroup group = TreeViewStorage.SelectedItem as CardGroup;
                if (group != null)
                {
                    return group;
                }
                CardSet set = TreeViewStorage.SelectedItem as CardSet;
                if (set != null)
                {
                    return set.CardGroup;
                }
                break;
            }
            return null;
        }

        private void TreeViewStorage_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Does nothing when no handler is attached; selectFirstCard tells listeners whether to
        /// jump to the set's first card.
        /// </summary>
        public void RaiseSelectedCardSetChanged(CardSet cardSet, bool selectFirstCard)
        {
            if (SelectedCardSetChanged != null)
                SelectedCardSetChanged(this, new SelectedCardSetChangedEventArgs { CardSet = cardSet, SelectFirstCard= selectFirstCard });
        }

        private void CardSet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is taken as the set; if it is not a CardSet,
            // listeners receive null.
            RaiseSelectedCardSetChanged(((FrameworkElement)sender).DataContext as CardSet, true);
        }

        private void CardGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a group clears the shown set rather than picking one of its sets.
            RaiseSelectedCardSetChanged(null, false);
        }

        /// <summary>
        /// New Set is offered only when a current group exists, so menu positions match the switch
        /// in menu_Closed: 0 adds a group and 1 adds a set.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IEnumerable items;
            if (GetCurrentCardGroup() != null)
            {
                items = new string[2]
                {
                    "AssetBrowserMenuNewGroup",
                    "AssetBrowserMenuNewSet"
                };
            }
            else
            {
                items = new string[1]
                {
                    "AssetBrowserMenuNewGroup"
                };
            }
            Menu menu = new Menu();
            menu.ItemsSource = items;
            menu.Closed += new EventHandler(this.menu_Closed);
            // The menu opens at a fixed point, not at the button.
            menu.Show(new Point(6, 130));
        }

        /// <summary>
        /// A null SelectedIndex means the menu closed with no choice, and nothing is added. The
        /// loop body runs once.
        /// </summary>
        private void menu_Closed(object sender, EventArgs e)
        {
            while (true)
            {
                Menu menu = sender as Menu;
                int? i = menu.SelectedIndex;
                if (i.HasValue)
                {
                    switch (i.Value)
                    {
                        case 0:
                            AddCardGroup();
                            break;
                        case 1:
                            AddCardSet();
                            break;
                    }
                }
                break;
            }
        }

        private void BtnRename_Click(object sender, RoutedEventArgs e)
        {
            TreeViewStorage.BeginEdit();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The same save call the text import makes before it asks for a file.
            App.Instance.Save(false);
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            while (true)
            {
                BackupRestore backupRestore = new BackupRestore();
                // The backup window opens only when Backup reports success.
                if (backupRestore.Backup())
                {
                    backupRestore.Show();
                }
                break;
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            while (true)
            {
                CardSet cardSet;
                // Without a selected set the user is told and the method returns; with one,
                // pending changes are saved before a file is chosen, and the do block exits at
                // once.
                do
                {
                    cardSet = TreeViewStorage.SelectedItem as CardSet;
                    if (cardSet != null)
                    {
                        App.Instance.Save(false);
                        break;
                    }
                    MessageBox.Show("AssetBrowserMessageMustSelectCardSet", "AssetBrowserMessageMustSelectCardSetTitle", MessageBoxButton.OK);
                    return;
                }
                while (cardSet == null);
                // A null stream means no file was picked, which ends the method with nothing
                // imported; the using block disposes the stream either way.
                using (FileStream stream = MainContent.BrowseForFile("AssetBrowserImportBrowseCaption"))
                {
                    if (stream != null)
                    {
                        importTxt(stream, cardSet);
                        while (true)
                        {
                            MessageBox.Show("AssetBrowserImportCompleted", "AssetBrowserImportCompletedTitle", MessageBoxButton.OK);
                            // A finished import closes the main window.
                            App.Current.MainWindow.Close();
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A line starting with a dash and a space opens a card: its remaining text is the
        /// question, and every following line up to the next such line or the end of the file is
        /// the answer, one paragraph per line. Lines before the first marker are skipped. For
        /// example the lines "- Q1", "A", "- Q2" give a card Q1 with answer A and a card Q2 whose
        /// answer is empty.
        /// </summary>
        private void importTxt(FileStream stream, CardSet cardSet)
        {
            XElement newCardSetElement = cardSet.StorageElement;
            // Without a storage element for the set, nothing is read and nothing is saved.
            if (newCardSetElement == null)
                return;
            StreamReader sr = new StreamReader(stream);
            XElement newCardElement;
            XElement newFileElement;
            XElement newLetterElement;
            Run run;
            Paragraph paragraph;
            RichTextBox richTextBox;
            string line = sr.ReadLine();
            while (true)
            {
                if (line != null && line.StartsWith("- "))
                {
                    // Both marker characters and any further leading spaces are dropped, so "-
                    // Q" gives "Q"; a line such as "-Q" is not a marker.
                    line = line.Remove(0, 2).TrimStart(' ');
                    // Each card starts from a fresh copy of the same template in the storage
                    // namespace; the question and answer elements are appended after its existing
                    // children.
                    newCardElement = XElement.Parse("<C xmlns=\"http://SytaZo.ZFlash\" Vs=\"4.5.0\"><W Cs=\"#FFFFFFFF\" Pt=\"Normal\" S=\"20\"/><IG/><B/></C>");

                    // The rich text box only carries the text into SaveTextAsset, which stores it
                    // into the given element.
                    richTextBox = new RichTextBox();
                    richTextBox.BorderThickness = new Thickness(0);
                    richTextBox.Background = new SolidColorBrush(Colors.Transparent);

                    run = new Run();
                    run.Text = line;
                    paragraph = new Paragraph();
                    paragraph.Inlines.Add(run);
                    richTextBox.Blocks.Add(paragraph);

                    newLetterElement = XElement.Parse("<IG xmlns=\"http://SytaZo.ZFlash\"/>");
                    Storage.SaveTextAsset(newLetterElement, richTextBox);
                    newCardElement.Add(newLetterElement);

                    // A second box collects the answer; if the next line is a marker or the end of
                    // the file, it stays empty and the card still gets an answer element.
                    richTextBox = new RichTextBox();
                    richTextBox.BorderThickness = new Thickness(0);
                    richTextBox.Background = new SolidColorBrush(Colors.Transparent);

                    line = sr.ReadLine();
                    // The loop leaves with line holding the next marker or null, which the outer
                    // loop then uses without reading again.
                    while (line != null && !line.StartsWith("- "))
                    {
                        if (line.StartsWith("- "))
                        {
                            line = line.Remove(0, 2).TrimStart(' ');
                        }
                        run = new Run();
                        run.Text = line;
                        paragraph = new Paragraph();
                        paragraph.Inlines.Add(run);
                        richTextBox.Blocks.Add(paragraph);

                        try
                        {
                            line = sr.ReadLine();
                        }
                        catch
                        {
                            // A failed read ends the import with its error, as a failed read of a
                            // question line does.
                            throw;
                        }
                    }

                    newFileElement = XElement.Parse(@"<F xmlns=""http://SytaZo.ZFlash"" Vs=""4.5.0""><FG/></F>");
                    Storage.SaveTextAsset(newFileElement, richTextBox);
                    newCardElement.Add(newFileElement);
                    // Cards are appended to the set's element in file order.
                    newCardSetElement.Add(newCardElement);
                }
                else
                {
                    // Lines that are not markers and fall outside any answer, such as those before
                    // the first marker, are read past.
                    line = sr.ReadLine();
                }
                // The scan stops when no line is left, so a question on the last line still
                // becomes a card.
                if (line == null)
                    break;
            }
            // Storage is saved once, after all cards are added.
            Storage.Save();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            while (true)
            {
                PrintProgress printProgress = new PrintProgress();
                printProgress.Show();
                // Prints each set that is marked or lies in a marked group.
                printProgress.PrintCardSets(GetSelectedCardSets());
                break;
            }
        }

        private void myImportDataButton_Click(object sender, RoutedEventArgs e)
        {
            // The tree is emptied before the import and refilled only if it succeeds; on failure
            // it stays empty until a later Load.
            Unload();
            BackupRestore backupRestore = new BackupRestore();
            backupRestore.Done += new EventHandler<BackupRestoreArgs>(backupRestore_Done);
            backupRestore.ImportIsolatedStorage();
        }

        private void backupRestore_Done(object sender, BackupRestoreArgs e)
        {
            BackupRestore backup = (BackupRestore)sender;
            // A new delegate for the same method and target removes the one added earlier, so each
            // BackupRestore calls this handler once.
            backup.Done -= new EventHandler<BackupRestoreArgs>(backupRestore_Done);
            if (e.Success)
            {
                Load();
            }
        }

        private void myExportDataButton_Click(object sender, RoutedEventArgs e)
        {
            BackupRestore backupRestore = new BackupRestore();
            backupRestore.ExportIsolatedStorage();
        }

        private void myLoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            Load();
        }

        private void myUnloadDataButton_Click(object sender, RoutedEventArgs e)
        {
            Unload();
        }

        /// <summary>
        /// Builds a new collection from storage and rebinds the tree, then clears the
        /// modified-items list and the dirty flag, so anything marked before is dropped.
        /// </summary>
        public void Load()
        {
            while (true)
            {
                cardGroups = new ObservableCollection<CardGroup>(Storage.Load());
                TreeViewStorage.ItemsSource = cardGroups;
                ModifiedItemsContainer.Items.Clear();
                Storage.IsDirty = false;
                break;
            }
        }

        public void Unload()
        {
            for(;;)
            { 
                // Listeners are told first that no set is shown, so they let go of a set from the
                // old collection.
                RaiseSelectedCardSetChanged(null, false);
                // The tree shows an empty collection until the next Load, so groups can still be
                // added, deleted, printed and counted.
                cardGroups = new ObservableCollection<CardGroup>();
                TreeViewStorage.ItemsSource = cardGroups;
                ModifiedItemsContainer.Items.Clear();
                Storage.IsDirty = false;
                break;
            }
        }

        /// <summary>
        /// selectFirstCard is false, so listeners open the set without jumping to its first card,
        /// and the hit's card is then selected in the thumbnail list.
        /// </summary>
        public void SelectSearchResult(SearchResult result)
        {
            while (true)
            {
                RaiseSelectedCardSetChanged(result.CardSet, false);
                ThumbnailList thumbnailList = App.Instance.MainContent.ThumbnailList;
                thumbnailList.SelectedCard = result.Card;
                thumbnailList.SelectedCard = result.Card;
                break;
            }
        }

        private void BtnPlayAll_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.StartPlay(MainContent.PlayMode.All);
        }

        private void BtnPlaySelected_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.StartPlay(MainContent.PlayMode.Selected);
        }

        /// <summary>
        /// A set is included once if it or its group is marked; order follows the groups, then the
        /// sets within each group.
        /// </summary>
        public List<CardSet> GetSelectedCardSets()
        {
            List<CardSet> selectedCardSets = new List<CardSet>();
            foreach (var cardGroup in CardGroups)
                foreach (var cardSet in cardGroup.CardSets)
                    if (cardGroup.IsSelected || cardSet.IsSelected)
                        selectedCardSets.Add(cardSet);
            return selectedCardSets;
        }

        /// <summary>
        /// Lists every set, group by group, through the copying CardGroups property.
        /// </summary>
        public List<CardSet> GetAllCardSets()
        {
            List<CardSet> allCardSets = new List<CardSet>();
            foreach (var cardGroup in CardGroups)
                foreach (var cardSet in cardGroup.CardSets)
                    allCardSets.Add(cardSet);
            return allCardSets;
        }

        /// <summary>
        /// Sums the card counts of every set in every group; it reads the field directly, so it
        /// needs Load or Unload first, and gives 0 after Unload.
        /// </summary>
        public int TotalCardCount
        {
            get
            {
                int totalCardCount = 0;
                while (true)
                {
                    foreach (var cardGroup in cardGroups)
                        foreach (var cardSet in cardGroup.CardSets)
                            totalCardCount += cardSet.Cards.Count();
                    break;
                }
                return totalCardCount;
            }
        }
    }
}
