/*
 * Wraps an XML element as a group of card sets and supplies two commands that pass card additions
 * and deletions to the main content. CardGroup reads its CardSet child elements lazily on first
 * access to CardSets and adds the element of each new set to the stored XML. Changes of its
 * IsDirty flag put the group on, or take it off, the shared modified-items list, and clearing the
 * flag also clears the flag on each loaded set. DeleteCardCommand is enabled only once a selection
 * list has been assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using Telerik.Windows.Controls;
using System.Security.Cryptography;

namespace UnderGradFlash
{
    public class CardGroup : EditingBase, ISerialization
    {
        /// <summary>
        /// Backing list that CardSets exposes read-only; it is filled from the XML on the first
        /// read of CardSets.
        /// </summary>
        private ObservableCollection<CardSet> cardSets;
        private bool isLoaded;
        private ReadOnlyObservableCollection<CardSet> readOnlyCardSets;

        public CardGroup(XElement element) : base(element)
        {
            cardSets = new ObservableCollection<CardSet>();
            PropertyChanged += CardGroup_PropertyChanged;
        }

        public ReadOnlyObservableCollection<CardSet> CardSets
        {
            get
            {
                if (!isLoaded)
                {
                    // The read-only wrapper is a live view over cardSets, so sets added later
                    // through AddCardSet show up in it without rebuilding it.
                    readOnlyCardSets = new ReadOnlyObservableCollection<CardSet>(cardSets);
                    // Only direct CardSet child elements are read, in document order, and each is
                    // wrapped with this group as its owner.
                    foreach (XElement element in StorageElement.XPathSelectElements("CardSet"))
                    {
                        CardSet cardSet = new CardSet(element, this);
                        cardSets.Add(cardSet);
                    }
                    // Set after loading so later reads return the same list instead of adding the
                    // same elements again.
                    isLoaded = true;
                }
                return readOnlyCardSets;
            }
        }

        /// <summary>
        /// Adds the XML element before wrapping it, so the new set is part of the stored document
        /// and marks the group unsaved. The stored sets are read first, so the new element is not
        /// read a second time.
        /// </summary>
        public CardSet AddCardSet()
        {
            _ = CardSets;
            XElement element = new XElement("CardSet");
            StorageElement.Add(element);
            CardSet cardSet = new CardSet(element, this);
            cardSets.Add(cardSet);
            IsDirty = true;
            return cardSet;
        }

        public void RemoveCardSet(CardSet cardSet)
        {
            // If the set is not in the list, Remove returns false, but OnRemove and the dirty flag
            // still run.
            cardSets.Remove(cardSet);
            cardSet.OnRemove();
            IsDirty = true;
        }

        public void OnRemove()
        {
            // Detaches the group's element from its parent XML, then clears the dirty flag, which
            // through the handler below takes the group off the modified list and clears each
            // loaded set's flag.
            StorageElement.Remove();
            IsDirty = false;
        }

        public void Save()
        {
            // Only the name is written here; card set elements are already part of StorageElement
            // from the moment AddCardSet adds them.
            StorageElement.SetAttributeValue("Name", Name);
        }
        void CardGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDirty changes are handled; every other property change is ignored.
            if (e.PropertyName == "IsDirty")
            {
                if (IsDirty)
                {
                    ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                    {
                        ModifiedItemsContainer.Items.Remove(this);
                    }
                    // Clearing the group's flag also clears the flag of each set in the loaded
                    // list.
                    foreach (CardSet cardSet in readOnlyCardSets)
                    {
                        cardSet.IsDirty = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Always enabled; Execute ignores its parameter and asks the main content to add a card.
    /// </summary>
    public class AddCardCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }
        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            App.Instance.MainContent.AddCard();
        }
    }
    public class DeleteCardCommand : ICommand
    {
        private System.Collections.IList selectedCards;
        /// <summary>
        /// Assigning a different list raises CanExecuteChanged so bound controls query CanExecute
        /// again; assigning the same reference raises nothing.
        /// </summary>
        public System.Collections.IList SelectedCards
        {
            set
            {
                if (selectedCards != value)
                {
                    selectedCards = value;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
            get
            {
                return selectedCards;
            }
        }
        public bool CanExecute(object parameter)
        {
            return SelectedCards != null;
        }
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // The cards to delete come from the command parameter, not from SelectedCards; a
            // parameter that is not an IList arrives as null.
            App.Instance.MainContent.DeleteCards(parameter as System.Collections.IList);
        }
    }
}
