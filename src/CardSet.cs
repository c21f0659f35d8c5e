using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// A set of cards in a card group, backed by one XML element; its cards are read from that
    /// element on first access and written back to it by Save.
    /// </summary>
    public class CardSet : EditingBase, ISerialization
    {
        List<Card> cards;

        public CardSet(XElement element, CardGroup cardGroup) : base(element)
        {
            CardGroup = cardGroup;
            PropertyChanged += CardSet_PropertyChanged;
        }

        public CardGroup CardGroup { get; private set; }

        /// <summary>
        /// Set while the set is the one shown in the editor.
        /// </summary>
        public bool IsLoaded { get; set; }

        public IList<Card> Cards
        {
            get
            {
                if (cards == null)
                    cards = StorageElement.Elements().Where(e => e.Name.LocalName == "C").Select(e => new Card(e, this)).ToList();
                return cards;
            }
        }

        /// <summary>
        /// Adds a new blank card at the end of the set.
        /// </summary>
        public Card AddCard()
        {
            var card = new Card(Card.CreateElement(), this);
            Cards.Add(card);
            IsDirty = true;
            return card;
        }

        /// <summary>
        /// Puts a card into the set at the index; isDirty marks the set changed.
        /// </summary>
        public void AddCard(Card card, int index, bool isDirty)
        {
            Cards.Insert(index, card);
            if (isDirty)
                IsDirty = true;
        }

        public void RemoveCard(Card card)
        {
            Cards.Remove(card);
            IsDirty = true;
        }

        /// <summary>
        /// Detaches the set's element from its group and clears the dirty flag, since nothing is
        /// left to save.
        /// </summary>
        public void OnRemove()
        {
            StorageElement.Remove();
            IsDirty = false;
        }

        /// <summary>
        /// Writes the name and the cards, in the set's order, into the set's element.
        /// </summary>
        public void Save()
        {
            StorageElement.SetAttributeValue("Name", Name);
            StorageElement.Elements().Where(e => e.Name.LocalName == "C").Remove();
            foreach (var card in Cards)
            {
                card.Save();
                if (card.StorageElement.Parent != null)
                    card.StorageElement.Remove();
                StorageElement.Add(card.StorageElement);
            }
        }

        void CardSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsDirty")
                return;
            if (IsDirty)
            {
                if (!ModifiedItemsContainer.Items.Contains(this))
                    ModifiedItemsContainer.Items.Add(this);
            }
            else
            {
                ModifiedItemsContainer.Items.Remove(this);
            }
        }
    }
}
