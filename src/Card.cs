using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// One card of a set, backed by a C element: its front (the text in the IG element), its back
    /// (the F element) and its state in play, kept as attributes of the element.
    /// </summary>
    public class Card : INotifyPropertyChanged
    {
        public static readonly XNamespace Namespace = "http://SytaZo.ZFlash";

        CardFace frontFace;
        CardFace backFace;
        bool isDirty;

        public Card(XElement element, CardSet cardSet)
        {
            StorageElement = element;
            CardSet = cardSet;
        }

        /// <summary>
        /// A new card element in the form the text import writes.
        /// </summary>
        public static XElement CreateElement()
        {
            return XElement.Parse("<C xmlns=\"http://SytaZo.ZFlash\" Vs=\"4.5.0\"><W Cs=\"#FFFFFFFF\" Pt=\"Normal\" S=\"20\"/><IG/><B/></C>");
        }

        public XElement StorageElement { get; private set; }

        public CardSet CardSet { get; set; }

        public CardFace FrontFace
        {
            get
            {
                if (frontFace == null)
                    frontFace = new CardFace(this, true);
                return frontFace;
            }
        }

        public CardFace BackFace
        {
            get
            {
                if (backFace == null)
                    backFace = new CardFace(this, false);
                return backFace;
            }
        }

        /// <summary>
        /// The card's position in its set.
        /// </summary>
        public int Index
        {
            get { return CardSet == null ? -1 : CardSet.Cards.IndexOf(this); }
        }

        /// <summary>
        /// Tells the card's views that its position changed; the position shows through the whole
        /// card, so every property is reported changed.
        /// </summary>
        public void UpdateIndex()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// A changed card makes its set changed, so the set saves it.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
                if (value && CardSet != null)
                    CardSet.IsDirty = true;
            }
        }

        /// <summary>
        /// New, Missed or Correct, in normal play.
        /// </summary>
        public string Status
        {
            get { return (string)StorageElement.Attribute("Status") ?? "New"; }
            set { SetState("Status", value); }
        }

        public double EF
        {
            get { return (double?)StorageElement.Attribute("EF") ?? 2.5; }
            set { SetState("EF", value); }
        }

        /// <summary>
        /// The interval, in days, to the next view.
        /// </summary>
        public int IV
        {
            get { return (int?)StorageElement.Attribute("IV") ?? 2; }
            set { SetState("IV", value); }
        }

        public int Iteration
        {
            get { return (int?)StorageElement.Attribute("Iteration") ?? 1; }
            set { SetState("Iteration", value); }
        }

        public DateTime? LastViewed
        {
            get { return (DateTime?)StorageElement.Attribute("LastViewed"); }
            set { SetState("LastViewed", value); }
        }

        public DateTime? NextView
        {
            get { return (DateTime?)StorageElement.Attribute("NextView"); }
            set { SetState("NextView", value); }
        }

        /// <summary>
        /// The card's place in spaced play: New (never viewed), Missed (failed today), Review (due),
        /// or Correct (scheduled ahead).
        /// </summary>
        public string SpacedStatus
        {
            get
            {
                var today = DateTime.Now.Date;
                if (LastViewed == null && NextView == null)
                    return "New";
                if (LastViewed == null || NextView == null)
                    return "";
                if (LastViewed.Value.Date == today && NextView.Value.Date == today)
                    return "Missed";
                if (LastViewed.Value.Date < today && NextView.Value.Date <= today)
                    return "Review";
                if (LastViewed.Value.Date <= today && NextView.Value.Date > today)
                    return "Correct";
                return "";
            }
        }

        void SetState(string name, object value)
        {
            StorageElement.SetAttributeValue(name, value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture) : value);
            IsDirty = true;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Writes both faces into the card's element.
        /// </summary>
        public void Save()
        {
            FrontFace.Save();
            BackFace.Save();
            IsDirty = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
