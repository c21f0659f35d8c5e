/*
 * Code-behind for the card editor. It connects a thumbnail list of cards, a front and a back
 * card-face designer, the storage browser, the text-formatting controls and the play screen.
 * Selecting a card set copies its cards into an ObservableCollection that the thumbnail list
 * displays. The cardsChanged handler copies single-item adds and removes from that collection back
 * into the card set, and it is detached whenever code updates both sides itself. The formatting
 * controls show the attributes of the RichTextBox selected in the active designer and apply
 * changes to it. Play mode runs a curtain storyboard, and its completion handler either builds or
 * removes the PlayControl depending on whether one already exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;

namespace UnderGradFlash
{
    /// <summary>
    /// The main content area for the editor section.
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Compared in AddCard with StorageBrowser.TotalCardCount, so the limit counts cards across
        /// every stored set, not only the loaded one; the 40th card is the last that can be added.
        /// </summary>
        const int MaxTrialCards = 40;

        /// <summary>
        /// Index in the thumbnail list of the most recent selection; UpdateCardSelection uses it to
        /// reselect a nearby card after the selection becomes empty, and CardSetLoaded clears it.
        /// </summary>
        int? lastSelectedIndex;
        /// <summary>
        /// The designer that formatting and insert commands act on; DesignerGotFocus switches it
        /// between DesignerFront and DesignerBack.
        /// </summary>
        CardFaceDesigner designer;
        CardSet cardSet;
        /// <summary>
        /// Column width saved when the storage pane is hidden, so the same width can be restored
        /// when it is shown again.
        /// </summary>
        double? storageBrowserWidth;
        /// <summary>
        /// True only while CardSetLoaded swaps the list's ItemsSource; while it is set,
        /// UpdateCardSelection does not pick a replacement card for the cleared selection.
        /// </summary>
        bool isChangingCardSet;
        /// <summary>
        /// RichTextBox whose SelectionChanged is currently subscribed; kept so the handler can be
        /// removed when a different element is selected.
        /// </summary>
        RichTextBox selectedTextBox;
        /// <summary>
        /// Non-null exactly while the play screen is shown; IsPlaying and the curtain completion
        /// handler depend on this.
        /// </summary>
        PlayControl playControl;
        List<SolidColorBrush> fontColors;
        /// <summary>
        /// Copy of cardSet.Cards bound to the thumbnail list. Edits made through the list reach the
        /// set through cardsChanged.
        /// </summary>
        ObservableCollection<Card> cardsCollection;
        LicenseCode licenseCode;
        PlayMode playMode;

        public MainContent()
        {
            // Event wiring comes after InitializeComponent because the named designers, lists and
            // buttons only exist once the XAML has loaded.
            InitializeComponent();

            // The front face is the active designer until the user clicks or selects something on
            // the back.
            designer = DesignerFront;
            DesignerFront.SelectedElementChanged += DesignerFrontElementSelected;
            DesignerBack.SelectedElementChanged += DesignerBackElementSelected;
            DesignerFront.ThumbnailChanged += FrontThumbnailUpdated;
            DesignerBack.ThumbnailChanged += BackThumbnailUpdated;
            StorageBrowser.SelectedCardSetChanged += SelectedCardSetChanged;
            // Checking the button hides the storage pane and unchecking restores it; see
            // ToggleStorageExpander for why the argument looks reversed.
            ToolBar.BtnShowHideStoragePane.Checked += ExpandStorageBrowser;
            ToolBar.BtnShowHideStoragePane.Unchecked += CollapseStorageBrowser;

            var list = ThumbnailList.ListBoxCardThumbnails;
            list.ItemTemplate = Resources["cardThumbnailTemplate"] as DataTemplate;
            // The delete button receives the list's live SelectedItems collection, so DeleteCards
            // must copy it before removing anything.
            BtnDeleteCard.CommandParameter = list.SelectedItems;
            // Four Telerik drag-and-drop handlers on the thumbnail list: the two drag handlers
            // build the cue and remove the item from its source list, and the two drop handlers
            // choose the insert position and insert the item.
            RadDragAndDropManager.AddDragQueryHandler(list, DragCue_Query);
            RadDragAndDropManager.AddDragInfoHandler(list, DragCue_Dropped);
            RadDragAndDropManager.AddDropQueryHandler(list, DraggedItems_Query);
            RadDragAndDropManager.AddDropInfoHandler(list, DraggedItems_Dropped);

            // Each font item stores its family name in Tag. UpdateTextAttributes matches a
            // selection's font against Tag, and cmbFonts_SelectionChanged builds a FontFamily from
            // it.
            foreach (var font in new[] { "Arial", "Courier New", "Georgia", "Times New Roman", "Verdana" })
                CBoxFonts.Items.Add(new ComboBoxItem { Content = font, Tag = font });
            // The sizes are doubles so that a FontSize read back from text, such as 14.0, can
            // match an entry when UpdateTextAttributes assigns it as SelectedItem.
            cmbFontSizes.ItemsSource = new List<double> { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32, 36, 48, 72 };
            fontColors = new List<SolidColorBrush>
            {
                new SolidColorBrush(Colors.Black), new SolidColorBrush(Colors.Red), new SolidColorBrush(Colors.Green),
                new SolidColorBrush(Colors.Blue), new SolidColorBrush(Colors.Orange), new SolidColorBrush(Colors.Purple)
            };
            // The brushes are created once and kept in fontColors; CBoxFontColors_SelectionChanged
            // applies the selected brush object directly to text.
            CBoxFontColors.ItemsSource = fontColors;
        }

        /// <summary>
        /// The designer that currently has focus (front or back), not a fixed face.
        /// </summary>
        public CardFaceDesigner CardFaceDesigner
        {
            get { return designer; }
        }

        void CollapseStorageBrowser(object s, RoutedEventArgs e)
        {
            // Passing true restores the saved width; this handler is wired to the toggle button's
            // Unchecked event.
            ToggleStorageExpander(true);
        }

        void ExpandStorageBrowser(object s, RoutedEventArgs e)
        {
            ToggleStorageExpander(false);
        }
        
        void DesignerPreviewKeyDown(object s, KeyEventArgs e)
        {
            // Delete removes every selected thumbnail through the same command object the delete
            // button uses, including its confirmation prompt.
            if (e.Key == Key.Delete)
            // HACK:
                (Resources["deleteCardCommand"] as DeleteCardCommand).Execute(ThumbnailList.ListBoxCardThumbnails.SelectedItems);
        }

        /// <summary>
        /// Appends a card that the caller has already placed in the set. The handler is detached so
        /// cardsChanged does not add the card to cardSet a second time.
        /// </summary>
        public void AddCard(Card card)
        {
            cardsCollection.CollectionChanged -= cardsChanged;
            cardsCollection.Add(card);
            cardsCollection.CollectionChanged += cardsChanged;
        }

        /// <summary>
        /// Creates a new card in the loaded set and selects it, or shows the trial window once the
        /// total card count has reached MaxTrialCards.
        /// </summary>
        public void AddCard()
        {
            // Only add cards if it will not exceed the trial maximum
            if (StorageBrowser.TotalCardCount < MaxTrialCards)
            {
                // cardSet.AddCard creates the card, so the collection add below is done with
                // cardsChanged detached to keep it from being forwarded back to the set.
                var card = cardSet.AddCard();
                cardsCollection.CollectionChanged -= cardsChanged;
                cardsCollection.Add(card);
                cardsCollection.CollectionChanged += cardsChanged;

                // Selection and scrolling are queued on the dispatcher so they run after the list
                // has created a container for the new item.
                Dispatcher.BeginInvoke(() =>
                    {
                        ThumbnailList.ListBoxCardThumbnails.SelectedItem = card;
                        ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(card);
                    });
            }
            else
            {
                new TrialMode().Show();
            }
        }

        /// <summary>
        /// Asks for confirmation showing the number of cards, then removes each card from both the
        /// displayed collection and the set. Cancelling leaves everything unchanged.
        /// </summary>
        public void DeleteCards(System.Collections.IList cards)
        {
            if (MessageBox.Show(string.Format(Strings.Get("deleteCardsFormat"), cards.Count),
                                Strings.Get("deleteCards"), MessageBoxButton.OKCancel) ==
                                MessageBoxResult.OK)
            {
                // SelectionChanged is detached so that each removal, which also drops the card
                // from the selection, does not trigger a selection update for every card.
                ThumbnailList.ListBoxCardThumbnails.SelectionChanged -= ThumbnailList.ListBoxCardThumbnails_SelectionChanged;

                // cards is normally the list's live SelectedItems, which shrinks as cards are
                // removed, so the loop iterates a snapshot instead.
                var selection = new List<Card>(cards.Cast<Card>());
                foreach (var c in selection)
                {
                    // With cardsChanged detached, the set is updated by the explicit RemoveCard
                    // call, and exactly once.
                    cardsCollection.CollectionChanged -= cardsChanged;
                    cardsCollection.Remove(c);
                    cardSet.RemoveCard(c);
                    cardsCollection.CollectionChanged += cardsChanged;
                }

                ThumbnailList.ListBoxCardThumbnails.SelectionChanged += ThumbnailList.ListBoxCardThumbnails_SelectionChanged;

                // Runs once after all removals, picking a replacement selection through
                // lastSelectedIndex if nothing remains selected.
                UpdateCardSelection();

                UpdateCardIndexes();
            }
        }

        /// <summary>
        /// Moves every selected card one place down. Each collection Remove and Insert goes through
        /// cardsChanged, so the set is reordered as well.
        /// </summary>
        void MoveCardsDown()
        {
            if (ThumbnailList.SelectedCard == null)
                return;

            // The selection is copied to an array because reordering the collection changes the
            // live selection.
            var items = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(items, 0);

            // The last item has to move first
            SortCards(items, true);

            // Ignore the last item, cant move it down anymore
            if (cardsCollection.IndexOf(items[0]) == cardsCollection.Count - 1)
                return;

            // Cards are processed from last to first, so a card never lands in a slot that a later
            // selected card still needs. Example in five cards: selected at 2 and 3, the card at 3
            // is removed and appended at 4, then the card at 2 is inserted at 3, leaving them at 3
            // and 4.
            foreach (var item in items)
            {
                // Remove and insert later in the list
                var index = cardsCollection.IndexOf(item);
                cardsCollection.Remove(item);

                // After the removal, index + 1 equal to Count means the card came from the
                // second-last slot, and Insert at Count is the same as Add.
                if (index + 1 == cardsCollection.Count)
                    cardsCollection.Add(item);
                else
                    cardsCollection.Insert(index + 1, item);
            }

            // Reassigns the moved cards as the selection, since removal from the collection
            // dropped them from it.
            ThumbnailList.SelectedCards = items;
        }

        /// <summary>
        /// Sorts items in place by Card.Index with a bubble sort that repeats passes until a pass
        /// makes no swap; descending reverses the ascending result. Example: indexes 3, 1, 2 become
        /// 1, 2, 3, or 3, 2, 1 when descending.
        /// </summary>
        void SortCards(Card[] items, bool descending)
        {
            // Sort if not sorted
            var moved = true;
            while (moved)
            {
                moved = false;
                // Each pass compares neighbours and swaps any pair that is out of order; a pass
                // with no swap leaves moved false and ends the loop.
                for (var i = 0; i < items.Length - 1; ++i)
                {
                    if (items[i].Index > items[i + 1].Index)
                    {
                        var f = items[i];
                        items[i] = items[i + 1];
                        items[i + 1] = f;
                        moved = true;
                    }
                }
            }

            if (descending)
                Array.Reverse(items);
        }

        /// <summary>
        /// Moves every selected card one place up, mirroring MoveCardsDown. Cards are sorted
        /// ascending so the topmost moves first. Example: selected at 1 and 2 become 0 and 1.
        /// </summary>
        void MoveCardsUp()
        {
            if (ThumbnailList.SelectedCard == null)
                return;

            var items = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(items, 0);

            // The early return below checks only the first sorted card. If that card is already at
            // 0, the whole selection stays where it is.
            SortCards(items, false);

            // Ignore the first item, cant move it up anymore
            if (cardsCollection.IndexOf(items[0]) == 0)
                return;

            foreach (var item in items)
            {
                // Remove and insert earlier in the list
                var index = cardsCollection.IndexOf(item);
                // Removing shifts later cards up by one, but the earlier neighbour keeps its
                // position, so Insert at index - 1 places the card directly before it.
                cardsCollection.Remove(item);
                cardsCollection.Insert(index - 1, item);
            }

            // Restores the selection that the remove and insert calls cleared.
            ThumbnailList.SelectedCards = items;
        }

        /// <summary>
        /// Queued on the dispatcher so it runs after the list has updated its item containers for
        /// the latest collection change. Each card bound to a container then recomputes its Index.
        /// </summary>
        void UpdateCardIndexes()
        {
            Dispatcher.BeginInvoke(() =>
            {
                foreach (ListBoxItem item in System.Windows.Controls.ItemsControlExtensions.GetContainers(ThumbnailList.ListBoxCardThumbnails))
                    (item.Content as Card).UpdateIndex();
            });
        }

        /// <summary>
        /// True shows the pane again at the width saved by the last collapse; false saves the
        /// current width, collapses the column to 0 and hides the splitter. Showing depends on a
        /// width having been saved first.
        /// </summary>
        void ToggleStorageExpander(bool expand)
        {
            if (expand)
            {
                // HACK: Events fire multiple times if we dont check
                if (StorageBrowser != null)
                {
                    ColumnDefinitionStorage.Width = new GridLength(storageBrowserWidth.Value);
                    GridSplitter.Visibility = Visibility.Visible;
                }
            }
            else
            {
                storageBrowserWidth = ColumnDefinitionStorage.Width.Value;
                ColumnDefinitionStorage.Width = new GridLength(0);
                GridSplitter.Visibility = Visibility.Collapsed;
            }
        }

        void SelectedCardSetChanged(object s, SelectedCardSetChangedEventArgs e)
        {
            // Forwards the browser's selection, including whether the first card should be
            // selected once the list is rebuilt.
            CardSetChanged(e.CardSet, e.SelectFirstCard);
        }

        /// <summary>
        /// Called when a card set has been selected from the browser panel.
        /// </summary>
        void CardSetChanged(CardSet newSet, bool selectFirstCard)
        {
            // Only one set is marked IsLoaded at a time: the outgoing set is cleared before the
            // new one is set.
            if (cardSet != null)
                cardSet.IsLoaded = false;

            cardSet = newSet;

            if (cardSet != null)
                cardSet.IsLoaded = true;

            CardSetLoaded(selectFirstCard);
        }

        /// <summary>
        /// Called from CardSetChanged when the card set is loaded.
        /// </summary>
        void CardSetLoaded(bool selectFirstCard)
        {
            // A null cardSet leads to a null collection and ItemsSource, and the placeholder is
            // shown in place of the edit panel.
            IList<Card> cards = cardSet != null ? cardSet.Cards : null;
            lastSelectedIndex = null;
            // Set before ItemsSource changes, because that change clears the selection and
            // UpdateCardSelection must not choose a card from the old set.
            isChangingCardSet = true;

            // Stop listening for collection changed
            if (cardsCollection != null)
            {
                // The old collection is unhooked so that later changes to it are no longer copied
                // into any set.
                cardsCollection.CollectionChanged -= cardsChanged;
                cardsCollection = null;
            }

            // Update the card collection
            if (cards != null)
            {
                // The ObservableCollection constructor copies the cards, so from here on the list
                // and the set are separate collections that cardsChanged keeps in step.
                cardsCollection = new ObservableCollection<Card>(cards);
                cardsCollection.CollectionChanged += cardsChanged;
            }

            ThumbnailList.ListBoxCardThumbnails.ItemsSource = cardsCollection;
            isChangingCardSet = false;

            // Update the thumbnail items
            ThumbnailList.ListBoxCardThumbnails.Dispatcher.BeginInvoke(() =>
                {
                    // Runs after the list has applied the new ItemsSource. The first card is
                    // selected only when requested and the set is not empty; in every case the
                    // current selection is scrolled into view.
                    if (selectFirstCard)
                    {
                        ThumbnailList.ListBoxCardThumbnails.SelectedItem = cards != null && cards.Count > 0
                     ? cards.First() : null;
                    }

                    ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(ThumbnailList.ListBoxCardThumbnails.SelectedItem);
                });

            (Resources["cardThumbnailItemIndexConverter"] as CardThumbnailItemIndexConverter).Cards = cards;

            // Cardset placeholder
            CardSetPlaceholder.Visibility = cardSet == null ? Visibility.Visible : Visibility.Collapsed;
            CardEditPanel.Visibility = cardSet == null ? Visibility.Collapsed : Visibility.Visible;

            // Updates the title bar for the new set, or hides the path when no set is loaded.
            UpdateLoadedCardSetPath(cardSet);
        }

        /// <summary>
        /// Copies single-item adds and removes from the displayed collection into cardSet. Only the
        /// first item of each change is used, which matches the one-item events that
        /// ObservableCollection Add, Insert and Remove raise. Move, Replace and Reset are ignored.
        /// </summary>
        void cardsChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                    // The new item's position in the displayed collection becomes its position in
                    // the set, so an Insert at 3 here also places the card at 3 in the set.
                    cardSet.AddCard(e.NewItems[0] as Card, e.NewStartingIndex, false);
                    // Indexes are refreshed after adds only, because a removal in MoveCards is
                    // always followed by an insert.
                    UpdateCardIndexes();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                    cardSet.RemoveCard(e.OldItems[0] as Card);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Makes d the active designer. The previous designer's element is deselected, so only one
        /// face shows a selection at a time.
        /// </summary>
        void DesignerGotFocus(CardFaceDesigner d)
        {
            if (designer == d)
                return;

            if (designer != null)
                designer.SelectedElement = null;

            designer = d;
        }

        /// <summary>
        /// Handles files dropped onto a face. PNG and JPEG files become images and media files
        /// become players in the designer they were dropped on; any other extension is skipped.
        /// Each file stream is closed after its import.
        /// </summary>
        void DesignerDragOver(CardFaceDesigner designer, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];

            foreach (var f in files)
            {
                string extension = f.Extension;
                if (IsInsertCommandImage(extension))
                {
                    using (var stream = f.OpenRead())
                        ImportImage(stream, designer);
                }
                else if (IsInsertCommandMedia(extension))
                {
                    using (var stream = f.OpenRead())
                        ImportMedia(stream, designer);
                }
            }
        }

        bool IsInsertCommandImage(string extension)
        {
            // Extensions are compared case-insensitively, so ".PNG" and ".png" are handled the
            // same way.
            return extension.Equals(Settings.FileAssociation.PNGExtension, StringComparison.OrdinalIgnoreCase) ||
                   extension.Equals(Settings.FileAssociation.JpegExtension, StringComparison.OrdinalIgnoreCase) ||
                   extension.Equals(Settings.FileAssociation.JpgExtension, StringComparison.OrdinalIgnoreCase);
        }

        bool IsInsertCommandMedia(string extension)
        {
            return
                   extension.Equals(Settings.FileAssociation.WMVExtension, StringComparison.OrdinalIgnoreCase)  ||
                   extension.Equals(Settings.FileAssociation.MP4Extension, StringComparison.OrdinalIgnoreCase)  ||
                   extension.Equals(Settings.FileAssociation.WMVExtension, StringComparison.OrdinalIgnoreCase);
        }

        void FrontThumbnailUpdated(ImageSource thumbnail)
        {
            UpdateFaceThumbnail(thumbnail, true);
        }

        void BackThumbnailUpdated(ImageSource thumbnail)
        {
            UpdateFaceThumbnail(thumbnail, false);
        }

        /// <summary>
        /// Stores a designer's new thumbnail on the matching face of the selected card and marks
        /// both the face and the card dirty. With no selection the thumbnail is ignored.
        /// </summary>
        void UpdateFaceThumbnail(ImageSource thumbnail, bool front)
        {
            if (ThumbnailList.ListBoxCardThumbnails.SelectedItem == null)
                return;

            var face = front ? ThumbnailList.SelectedCard.FrontFace : ThumbnailList.SelectedCard.BackFace;
            face.Thumbnail = thumbnail;
            face.IsDirty = true;
            ThumbnailList.SelectedCard.IsDirty = true;
        }

        void DesignerFrontElementSelected(FrameworkElement element)
        {
            DesignerElementSelected(DesignerFront, element);
        }

        void DesignerBackElementSelected(FrameworkElement element)
        {
            DesignerElementSelected(DesignerBack, element);
        }

        /// <summary>
        /// Selecting an element also moves focus to that element's designer, which must happen
        /// before UpdateSelectedTextBox reads designer.SelectedElement.
        /// </summary>
        void DesignerElementSelected(CardFaceDesigner d, FrameworkElement element)
        {
            DesignerGotFocus(d);
            UpdateSelectedTextBox();
            RibbonGroupInsert.OnSelectedElementChanged(element);
            RibbonGroupAsset.OnDesignerSelectedElement(d, element);
        }

        void RichTextBoxSelectionChanged(object s, RoutedEventArgs e)
        {
            UpdateTextAttributes();
        }

        /// <summary>
        /// Moves the SelectionChanged subscription from the previously selected text box to the new
        /// one. The font group is shown only while a RichTextBox is selected, and the formatting
        /// controls are then refreshed.
        /// </summary>
        void UpdateSelectedTextBox()
        {
            if (selectedTextBox != null)
                selectedTextBox.SelectionChanged -= RichTextBoxSelectionChanged;

            selectedTextBox = designer.SelectedElement as RichTextBox;

            if (selectedTextBox != null)
            {
                selectedTextBox.SelectionChanged += RichTextBoxSelectionChanged;
                GroupFont.Visibility = Visibility.Visible;
            }
            else
            {
                GroupFont.Visibility = Visibility.Collapsed;
            }

            UpdateTextAttributes();
        }

        /// <summary>
        /// Sets the formatting controls from the current text selection. Without a text box, only
        /// the bold, italic and underline buttons are reset; the font, size and color controls keep
        /// their last values.
        /// </summary>
        void UpdateTextAttributes()
        {
            if (selectedTextBox == null)
            {
                btnBold.IsChecked = false;
                btnItalic.IsChecked = false;
                btnUnderline.IsChecked = false;
                return;
            }

            var selection = selectedTextBox.Selection;

            var weight = selection.GetPropertyValue(Inline.FontWeightProperty);
            // The type check comes before the cast, so any value that is not a FontWeight leaves
            // the Bold button unchecked.
            btnBold.IsChecked = weight is FontWeight && (FontWeight)weight == FontWeights.Bold;

            var style = selection.GetPropertyValue(Inline.FontStyleProperty);
            btnItalic.IsChecked = style is FontStyle && (FontStyle)style == FontStyles.Italic;

            var decorations = selection.GetPropertyValue(Inline.TextDecorationsProperty);
            // Underline is checked only when the selection's decorations are the
            // TextDecorations.Underline instance itself.
            btnUnderline.IsChecked = decorations is TextDecorationCollection && decorations == TextDecorations.Underline;

            // A font the box does not list leaves it with no selection.
            var font = selection.GetPropertyValue(Inline.FontFamilyProperty) as FontFamily;
            if (font != null)
                CBoxFonts.SelectedItem = CBoxFonts.Items.Cast<ComboBoxItem>().Where(i => i.Tag as string == font.Source).FirstOrDefault();

            // Reading the size as double? gives null for a value that is not a double, in which
            // case the size box keeps its previous selection.
            var size = selection.GetPropertyValue(Inline.FontSizeProperty) as double?;
            if (size.HasValue)
                cmbFontSizes.SelectedItem = size.Value;

            var brush = selection.GetPropertyValue(Inline.ForegroundProperty) as SolidColorBrush;
            if (brush != null)
            {
                // The handler is detached while the picker is updated, so showing the text's color
                // does not apply it back to the text.
                ColorPicker.SelectedBrushChanged -= RBoxBrushPicker_SelectedBrushChanged;
                ColorPicker.SelectedBrush = brush;
                ColorPicker.SelectedBrushChanged += RBoxBrushPicker_SelectedBrushChanged;
            }
        }

        /// <summary>
        /// Adds an element to the given designer, or to the active one when target is null, selects
        /// it and marks the selected card dirty.
        /// </summary>
        void AddDesignerElement(FrameworkElement element, CardFaceDesigner target = null)
        {
            if (target == null)
                target = designer;

            target.Add(element);
            target.SelectedElement = element;
            ThumbnailList.SelectedCard.IsDirty = true;
        }

        /// <summary>
        /// Inserts an empty 200 by 100 text box with a transparent background and no visible border
        /// into the active designer.
        /// </summary>
        public void OnInsertTextBox()
        {
            var elem = new RichTextBox();
            elem.Width = 200;
            elem.Height = 100;
            elem.Background = new SolidColorBrush(Colors.Transparent);
            elem.BorderBrush = new SolidColorBrush(Colors.LightGray);
            elem.BorderThickness = new Thickness(0);

            new RTBController(elem);
            AddDesignerElement(elem);
        }

        /// <summary>
        /// Copies the stream into storage under a new GUID name and adds a 200 by 120 image that
        /// refers to that name. If the import fails, nothing is added.
        /// </summary>
        public void ImportImage(Stream s, CardFaceDesigner designer = null)
        {
            var fileName = Guid.NewGuid().ToString();
            if (Storage.ImportFile(s, fileName))
            {
                var image = new ImageAsset(null, fileName);
                image.Width = 200;
                image.Height = 120;
                AddDesignerElement(image, designer);
            }
        }

        /// <summary>
        /// Adds an image that refers to the given URL. No file is copied into storage.
        /// </summary>
        public void ImportImageAsset(string url, CardFaceDesigner designer = null)
        {
            var image = new ImageAsset(url, null);
            image.Width = 200;
            image.Height = 120;
            AddDesignerElement(image, designer);
        }

        /// <summary>
        /// Stores the stream under a new GUID name and adds a 256 by 192 player that uses it, but
        /// only if the import succeeds.
        /// </summary>
        void ImportMedia(Stream s, CardFaceDesigner designer = null)
        {
            var fileName = Guid.NewGuid().ToString();
            var player = new MediaPlayer(fileName);
            player.Width = 256;
            player.Height = 192;
            if (Storage.ImportFile(s, fileName))
                AddDesignerElement(player, designer);
        }

        public void OnInsertMediaFromFile()
        {
            // A cancelled dialog gives a null stream and nothing is inserted; otherwise the stream
            // is disposed once the media import returns.
            using (var stream = BrowseForFile(Strings.Get("mediaFileFilter")))
            {
                if (stream != null)
                    ImportMedia(stream);
            }
        }

        public void OnInsertMediaFromUrl()
        {
            // The prompt is not modal; the URL is handled in MediaUrlPromptClosed when the window
            // closes.
            var prompt = new PromptWindow();
            prompt.Title = Strings.Get("insertMediaFromUrlTitle");
            prompt.Question = Strings.Get("insertMediaFromUrlQuestion");
            prompt.Closed += MediaUrlPromptClosed;
            prompt.Show();
        }

        public void OnInsertImageFromFile()
        {
            using (var stream = BrowseForFile(Strings.Get("imageFileFilter")))
            {
                if (stream != null)
                    ImportImage(stream);
            }
        }

        public void OnInsertImageFromUrl()
        {
            // Same non-modal prompt flow as the media URL, finished by ImageUrlPromptClosed.
            var prompt = new PromptWindow();
            prompt.Title = Strings.Get("insertImageFromUrlTitle");
            prompt.Question = Strings.Get("insertImageFromUrlQuestion");
            prompt.Closed += ImageUrlPromptClosed;
            prompt.Show();
        }

        void MediaUrlPromptClosed(object sender, EventArgs e)
        {
            var answer = (sender as PromptWindow).Answer;
            // A cancelled prompt and blank or whitespace-only answers insert nothing.
            if ((sender as PromptWindow).DialogResult == true && !string.IsNullOrWhiteSpace(answer))
                AddDesignerElement(new MediaPlayer(new Uri(answer, UriKind.RelativeOrAbsolute)) { Width = 256, Height = 192 });
        }

        void ImageUrlPromptClosed(object sender, EventArgs e)
        {
            var answer = (sender as PromptWindow).Answer;
            if ((sender as PromptWindow).DialogResult == true && !string.IsNullOrWhiteSpace(answer))
                ImportImageAsset(answer);
        }

        /// <summary>
        /// Applies the size to the selected text of the active designer's RichTextBox, then returns
        /// focus to it. Nothing happens if a different kind of element is selected.
        /// </summary>
        void OnFontSizeChange(double size)
        {
            if (designer != null)
            {
                var rtb = designer.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontSizeProperty, size);
                    rtb.Focus();
                }
            }
        }

        void OnFontChanged(FontFamily font)
        {
            if (designer != null)
            {
                var rtb = designer.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, font);
                    rtb.Focus();
                }
            }
        }

        /// <summary>
        /// Shows a single-file open dialog with the given filter and returns an open read stream,
        /// or null if the dialog is cancelled. The caller owns the stream and must dispose it.
        /// </summary>
        public static FileStream BrowseForFile(string extension)
        {
            FileStream stream = null;
            var dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = extension;
            if (dialog.ShowDialog() == true)
                stream = dialog.File.OpenRead();
            return stream;
        }

        /// <summary>
        /// Keeps the front clip rectangle equal to the pane's new size, anchored at 0,0.
        /// </summary>
        void UpdateClipRectFront(Size size)
        {
            FrontClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        void UpdateClipRectBack(Size size)
        {
            BackClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        void cmbFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and no font is applied then.
            if (e.AddedItems.Count == 0)
                return;
            // The item's Tag holds the family name that was set in the constructor.
            var font = new FontFamily((e.AddedItems[0] as ComboBoxItem).Tag as string);
            OnFontChanged(font);
        }

        void cmbFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is the double taken from the sizes list, so the cast matches the
            // values supplied in the constructor.
            if (e.AddedItems.Count > 0)
                OnFontSizeChange((double)cmbFontSizes.SelectedValue);
        }

        void CBoxFontColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (designer != null)
            {
                var rtb = designer.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    // Applies the chosen brush to the selected text, then returns focus to the
                    // text box.
                    rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, e.AddedItems[0] as Brush);
                    rtb.Focus();
                }
            }
        }

        void MediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void MediaPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Source = new Uri("/UGF;component/Icons/loading.jpg", UriKind.Relative);
            (sender as MediaElement).Play();
        }

        void MediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        void CardBackFacePane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the back pane makes the back designer active, clearing any selection on the
            // front.
            DesignerGotFocus(DesignerBack);
        }

        void CardFrontPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRectFront(e.NewSize);
        }

        void CardBackFacePane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRectBack(e.NewSize);
        }

        /// <summary>
        /// Show the selected card in the designers, or restore a selection when nothing is selected.
        /// </summary>
        public void UpdateCardSelection()
        {
            var lastItem = ThumbnailList.ListBoxCardThumbnails.SelectedItem as Card;
            var selectedCount = ThumbnailList.ListBoxCardThumbnails.SelectedItems.Count;

            // Set commands properties
            var deleteCommand = Resources["deleteCardCommand"] as DeleteCardCommand;
            deleteCommand.SelectedCards = ThumbnailList.ListBoxCardThumbnails.SelectedItems;

            // With a selection, the designers show the faces of SelectedItem, the most recently
            // selected card, and its index is remembered for later.
            if (selectedCount > 0)
            {
                lastSelectedIndex = ThumbnailList.ListBoxCardThumbnails.SelectedIndex;
                CardViewPlaceholder.Visibility = Visibility.Collapsed;
                CardView.Visibility = Visibility.Visible;
                DesignerFront.Canvas = lastItem.FrontFace.Canvas;
                DesignerBack.Canvas = lastItem.BackFace.Canvas;
                return;
            }

            // The designers are cleared before a fallback selection is chosen, so no removed card
            // stays on screen.
            DesignerFront.Canvas = null;
            DesignerBack.Canvas = null;

            IList<Card> cards = cardSet != null ? cardSet.Cards : null;
            // Example: the card at index 4 was selected, then cards were deleted leaving 3.
            // ElementAtOrDefault(4) returns null, so the last card is selected instead.
            if (!isChangingCardSet && cards != null && cards.Count > 0)
            {
                // Restore the previous selection, or the last card if it no longer exists
                var card = lastSelectedIndex.HasValue ? cards.ElementAtOrDefault(lastSelectedIndex.Value) : null;
                ThumbnailList.ListBoxCardThumbnails.SelectedItem = card ?? cards.Last();
                return;
            }

            // Visibilities
            CardViewPlaceholder.Visibility = Visibility.Visible;
            CardView.Visibility = Visibility.Collapsed;
        }

        void TextBlockCardViewPlaceholder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the placeholder text adds the first card, subject to the same trial limit
            // as any other add.
            AddCard();
        }

        void CardFrontPane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DesignerGotFocus(DesignerFront);
        }

        void importXmlButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog with the generic filter followed by the XML filter.
            BrowseForFile(Settings.FileAssociation.GenericFilterExtensions + "|" + Settings.FileAssociation.XmlExtension);
        }

        /// <summary>
        /// Update the loaded card set header path (custom titlebar).
        /// </summary>
        public void UpdateLoadedCardSetPath(CardSet cardSet)
        {
            // The title bar belongs to the main page, which is reached through the application
            // instance.
            var titleBar = App.Instance.MainPage.TitleBar;
            titleBar.PanelLoadedCardSetPath.Visibility = cardSet == null ? Visibility.Collapsed : Visibility.Visible;
            // The label's bindings resolve against the loaded set, or against null once no set is
            // loaded.
            titleBar.TxtBlockTitlebarLabel.DataContext = cardSet;
        }

        void StoryboardHideStorage_Completed(object sender, EventArgs e)
        {
        }

        void StoryboardShowStorage_Completed(object sender, EventArgs e)
        {
        }

        void GridSplitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        void DesignerBack_Drop(object sender, DragEventArgs e)
        {
            // Both faces use the same drop handling and pass themselves as the target designer.
            DesignerDragOver(sender as CardFaceDesigner, e);
        }

        void DesignerFront_Drop(object sender, DragEventArgs e)
        {
            DesignerDragOver(sender as CardFaceDesigner, e);
        }

        void RBoxBrushPicker_SelectedBrushChanged(object sender, SelectedBrushEventArgs e)
        {
            if (designer != null)
            {
                var rtb = designer.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(Inline.ForegroundProperty, e.SelectedBrush);
                    // Focus is queued on the dispatcher rather than set directly, so it runs after
                    // the picker's current event has finished.
                    Dispatcher.BeginInvoke(() => rtb.Focus());
                }
            }
        }

        void ColorPicker_DropDownClosed(object sender, EventArgs e)
        {
            if (designer != null)
            {
                var rtb = designer.SelectedElement as RichTextBox;
                if (rtb != null)
                    Dispatcher.BeginInvoke(() => rtb.Focus());
            }
        }

        /// <summary>
        /// Builds the drag cue for a dragged thumbnail. The cue shows the item's data with the
        /// source container's template, and the payload wraps that data in a DragDropOperation for
        /// the drop handlers. The query always reports that dragging may start.
        /// </summary>
        void DragCue_Query(object sender, DragDropQueryEventArgs e)
        {
            //setting drag cue
            var source = e.Options.Source as ContentControl;
            if (e.Options.Status == DragStatus.DragQuery && source != null)
            {
                var draggingElement = e.Options.Source;
                var dragCue =
                    RadDragAndDropManager.GenerateVisualCue(draggingElement);
                dragCue.HorizontalAlignment = HorizontalAlignment.Left;
                dragCue.Content = draggingElement.DataContext;
                dragCue.ContentTemplate = source.ContentTemplate;
                e.Options.DragCue = dragCue;
                e.Options.Payload = new DragDropOperation { Payload = draggingElement.DataContext };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Once a drag completes, the payload is removed from the ItemsSource of the list it came
        /// from. The drop handler inserts it at its new position, so together they move the card.
        /// When that ItemsSource is the displayed card collection, the removal reaches the set
        /// through cardsChanged.
        /// </summary>
        void DragCue_Dropped(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status == DragStatus.DragComplete)
            {
                var items = ControlExtensions.FindItemsControlParent(e.Options.Source);
                var dragDropList = items.ItemsSource as IList;
                var dragDropOperation = e.Options.Payload as DragDropOperation;
                dragDropList.Remove(dragDropOperation.Payload);
            }
        }

        /// <summary>
        /// Decides whether a drop is allowed and, over an item, whether it goes before or after
        /// that item. DropPosition is stored on the payload for the drop handler to use.
        /// </summary>
        void DraggedItems_Query(object sender, DragDropQueryEventArgs e)
        {
            var destinationListBoxItem = e.Options.Destination as ListBoxItem;
            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationListBoxItem != null)
            {
                e.QueryResult = true;
                e.Handled = true;
            }

            var overElement = e.Options.Destination;
            var dragDropOperation = e.Options.Payload as DragDropOperation;

            // dragging over a ListBoxItem
            if (e.Options.Status == DragStatus.DropDestinationQuery && overElement is ListBoxItem && dragDropOperation != null)
            {
                // Dropping an item onto its own container is refused.
                if (e.Options.Source == e.Options.Destination)
                {
                    e.QueryResult = false;
                    return;
                }

                // Position of the hovered item relative to the root, the same space as
                // CurrentDragPoint. The pointer's offset into the item picks the side. Example: an
                // item at y 100 with height 40; a pointer at 115 is 15 in, under half of 40, so
                // Before; at 125 it is After.
                var position = overElement.TransformToVisual(null).Transform(new Point());
                var overYpoint = e.Options.CurrentDragPoint.Y;
                var dropBefore = overYpoint - position.Y < overElement.ActualHeight / 2;
                dragDropOperation.DropPosition = dropBefore ? DropPosition.Before : DropPosition.After;

                e.QueryResult = true;
                e.Handled = true;
            }

            // dragging over the ListBox itself
            if (e.Options.Status == DragStatus.DropDestinationQuery && overElement is ListBox && dragDropOperation != null)
            {
                // Dropping on the list's empty area appends the item. This is allowed for an empty
                // list, or when the dragged item is not already last, since appending the last
                // item would not move it.
                var listBox = overElement as ListBox;
                if (listBox.ItemsSource != null)
                {
                    var draggedItems = listBox.ItemsSource.Cast<object>();
                    if (!draggedItems.Any() || draggedItems.Last() != dragDropOperation.Payload)
                    {
                        e.QueryResult = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drives the drop feedback and performs the insert. DropPossible moves the template's drag
        /// line, impossible, cancelled or completed drops hide it, and a completed drop inserts the
        /// payload into the target ItemsSource.
        /// </summary>
        void DraggedItems_Dropped(object sender, DragDropEventArgs e)
        {
            const string elementNameOnItemTemplate = "dragLine";
            const string visualStateNoDrop = "NoDrop";
            const string visualStateAfter = "AfterDropState";
            const string ddCueTranslateTransformName = "startTransform";

            var destinationItem = e.Options.Destination;

            // show the drop line before or after the item
            if (e.Options.Status == DragStatus.DropPossible && destinationItem is ListBoxItem)
            {
                var listBox = ControlExtensions.FindItemsControlParent(destinationItem) as ListBox;
                VisualStateManager.GoToState(listBox, visualStateAfter, false);
                // The drag line is found by name within the list's first visual child.
                var dragLine = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName(elementNameOnItemTemplate) as FrameworkElement;

                var dragDropOperation = e.Options.Payload as DragDropOperation;
                if (dragDropOperation != null)
                {
                    var parent = VisualTreeHelper.GetParent(destinationItem) as UIElement;
                    var position = destinationItem.TransformToVisual(parent).Transform(new Point());
                    // The line goes at the top edge of the hovered item for Before and at its
                    // bottom edge for After, relative to the item's parent.
                    var y = dragDropOperation.DropPosition == DropPosition.Before
                                ? position.Y
                                : position.Y + destinationItem.ActualHeight;
                    dragLine.RenderTransform = new TranslateTransform { Y = y };
                }

                e.Handled = true;
            }

            // show the drop line after the last item
            if (e.Options.Status == DragStatus.DropPossible && destinationItem is ListBox)
            {
                var listBox = destinationItem as ListBox;
                VisualStateManager.GoToState(listBox, visualStateAfter, false);
                var dragLine = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName(elementNameOnItemTemplate) as FrameworkElement;

                // Over the empty area the line goes below the template's startTransform content,
                // whose height is taken from its first child panel.
                var rootDdCue = ControlExtensions.GetTemplateChild<FrameworkElement>(listBox, ddCueTranslateTransformName);
                var rootElementInDdCue = VisualTreeHelper.GetChild(rootDdCue, 0) as Panel;
                if (rootElementInDdCue != null)
                {
                    dragLine.RenderTransform =
                        new TranslateTransform() { Y = rootElementInDdCue.ActualHeight };
                }
            }

            // hide the drop line
            if (e.Options.Status == DragStatus.DropImpossible ||
                e.Options.Status == DragStatus.DropCancel ||
                e.Options.Status == DragStatus.DropComplete)
            {
                // The target list is the destination itself, or the list that contains the
                // destination item.
                var listBox = destinationItem as ListBox ?? ControlExtensions.FindItemsControlParent(e.Options.Destination) as ListBox;
                VisualStateManager.GoToState(listBox, visualStateNoDrop, false);
            }

            // draggedelement was dropped on a ListBoxItem
            if (e.Options.Status == DragStatus.DropComplete && destinationItem is ListBoxItem)
            {
                var dropTarget = ControlExtensions.FindItemsControlParent(e.Options.Destination) as ListBox;
                var itemsSource = dropTarget.ItemsSource as IList;
                int dropIndex = itemsSource.IndexOf(e.Options.Destination.DataContext);
                var dragDropOperation = e.Options.Payload as DragDropOperation;
                // Example: dropping after the item at index 3 inserts at 4; dropping before it
                // inserts at 3.
                int insertIndex = dragDropOperation.DropPosition == DropPosition.Before
                                      ? dropIndex
                                      : dropIndex + 1;
                itemsSource.Insert(insertIndex, dragDropOperation.Payload);

                // Selecting is queued so it happens after the inserted item has a container.
                dropTarget.Dispatcher.BeginInvoke(() => dropTarget.SelectedIndex = insertIndex);
            }

            // dropped on empty part of the list
            if (e.Options.Status == DragStatus.DropComplete && destinationItem is ListBox)
            {
                var dropTarget = destinationItem as ListBox;
                var itemsSource = dropTarget.ItemsSource as IList;
                var dragDropOperation = e.Options.Payload as DragDropOperation;
                itemsSource.Add(dragDropOperation.Payload);

                // Selects the appended item, which is now last, once the list has updated.
                dropTarget.Dispatcher.BeginInvoke(() => dropTarget.SelectedIndex = itemsSource.Count - 1);
            }
        }

        /// <summary>
        /// Opens a modal window with a tree of the stored card sets and a move button. The button
        /// stores the selected tree node in the window's Tag and closes it; closing the window any
        /// other way leaves Tag empty.
        /// </summary>
        void BtnMoveCard_Click(object sender, RoutedEventArgs e)
        {
            var treeView = new TreeView();
            treeView.ItemTemplate = App.Current.Resources["storageBrowserTreeViewTemplate"] as DataTemplate;
            treeView.ItemsSource = StorageBrowser.TreeViewStorage.ItemsSource;
            treeView.ItemContainerStyle = App.Current.Resources["selectableTreeViewItemStyle"] as System.Windows.Style;
            var radWindow = new RadWindow { Width = 400, Height = 600 };
            radWindow.WindowStartupLocation = Telerik.Windows.Controls.WindowStartupLocation.CenterScreen;

            var grid = new Grid();
            radWindow.Content = grid;
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(treeView);

            var button = new Button();
            button.Content = Strings.Get("moveCard");
            button.HorizontalAlignment = HorizontalAlignment.Center;
            button.Click += (s1, e1) =>
            {
                radWindow.DialogResult = true;
                radWindow.Tag = treeView.SelectedItem;
                radWindow.Close();
            };
            Grid.SetRow(button, 1);
            grid.Children.Add(button);

            radWindow.Closed += MoveCardWindow_Closed;

            radWindow.ShowDialog();
        }

        void MoveCardWindow_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            // Nothing moves unless the chosen node is a CardSet; choosing another kind of node, or
            // none, returns here.
            var targetSet = (sender as FrameworkElement).Tag as CardSet;
            if (targetSet == null)
                return;

            // The selection is copied because removing each card from the displayed collection
            // also removes it from the live selection.
            var items = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(items, 0);

            foreach (var card in items)
            {
                // The card leaves the current set explicitly, so the collection removal below is
                // done with cardsChanged detached to keep RemoveCard from running twice.
                cardSet.RemoveCard(card);
                cardsCollection.CollectionChanged -= cardsChanged;
                cardsCollection.Remove(card);
                // Appends the card to the end of the target set and points the card at its new
                // set.
                targetSet.AddCard(card, targetSet.Cards.Count, true);
                card.CardSet = targetSet;
                cardsCollection.CollectionChanged += cardsChanged;
                UpdateCardIndexes();
            }
        }

        void BtnMoveCardDown_Click(object sender, RoutedEventArgs e)
        {
            MoveCardsDown();
        }

        void BtnMoveCardUp_Click(object sender, RoutedEventArgs e)
        {
            MoveCardsUp();
        }

        void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            StartPlay(PlayMode.Single);
        }

        void EndPlayClicked(object sender, RoutedEventArgs e)
        {
            StoryboardCurtainIn.Begin();
        }

        /// <summary>
        /// Saves first, records which sets to play, then starts the curtain. The play screen itself
        /// is built when the curtain finishes closing.
        /// </summary>
        public void StartPlay(PlayMode mode)
        {
            App.Instance.Save(false);
            playMode = mode;
            StoryboardCurtainIn.Begin();
        }

        public bool IsPlaying
        {
            get { return playControl != null; }
        }

        /// <summary>
        /// Runs when the curtain has closed and toggles play. If a PlayControl exists, its timers
        /// are stopped, settings are saved, it is removed and the editor's stats are refreshed and
        /// saved. Otherwise a PlayControl is built for the sets chosen by playMode. In both cases
        /// the curtain then opens again.
        /// </summary>
        void StoryboardCurtainIn_Completed(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                playControl.StopTimers();
                Settings.Instance.Save();
                playControl.BtnEndPlay.Click -= EndPlayClicked;
                App.Instance.MainPage.MainContainer.Children.Remove(playControl);
                playControl = null;
                ThumbnailList.UpdateSpacedCardStats();
                App.Instance.Save(false);
            }
            else
            {
                var cardSets = new List<CardSet>();
                // Single plays only the loaded set; Selected and All take their sets from the
                // storage browser.
                switch (playMode)
                {
                    case PlayMode.Single:
                        cardSets.Add(cardSet);
                        break;
                    case PlayMode.Selected:
                        cardSets = StorageBrowser.GetSelectedCardSets();
                        break;
                    case PlayMode.All:
                        cardSets = StorageBrowser.GetAllCardSets();
                        break;
                }

                playControl = new PlayControl();
                // Inserted at position 1 in the main container rather than appended at the end.
                App.Instance.MainPage.MainContainer.Children.Insert(1, playControl);
                // Ending play starts the curtain again, and this handler then takes the teardown
                // branch because playControl is set.
                playControl.BtnEndPlay.Click += EndPlayClicked;
                playControl.SetCardSets(cardSets);
                playControl.Focus();
            }

            StoryboardCurtainOut.Begin();
        }

        /// <summary>
        /// Carries a dragged item from the drag handlers to the drop handlers, together with the
        /// side chosen while hovering.
        /// </summary>
        public class DragDropOperation
        {
            public DropPosition DropPosition { get; set; }

            public object Payload { get; set; }
        }

        /// <summary>
        /// Side of the hovered item where a dropped thumbnail is inserted.
        /// </summary>
        public enum DropPosition
        {
            After = 0,
            Before = 1,
            Inside = 2,
        }

        /// <summary>
        /// Which card sets StoryboardCurtainIn_Completed passes to the play screen.
        /// </summary>
        public enum PlayMode
        {
            Single = 0,
            Selected = 1,
            All = 2,
        }
    }
}
