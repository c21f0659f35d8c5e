/*
 * Tracks the editing state of a storage-browser item backed by one XML element: its name, read
 * from the Name attribute, and its dirty, selected and editing flags. Every setter raises
 * PropertyChanged only when the value actually changes, so views and subclasses react just to real
 * changes. Renaming also sets IsDirty, which subclasses such as CardSet watch to record the item
 * as modified.
 */
using System.ComponentModel;
using System.Xml.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// An item of the storage browser backed by one XML element: its name, whether it has unsaved
    /// changes, is selected in the tree, or is being renamed there.
    /// </summary>
    public abstract class EditingBase : INotifyPropertyChanged
    {
        string name;
        bool isDirty;
        bool isSelected;
        bool isEditing;

        protected EditingBase(XElement storageElement)
        {
            StorageElement = storageElement;
            // The name is read once here, and a missing Name attribute gives null; later renames
            // stay in the field until a subclass writes them back.
            name = (string)storageElement.Attribute("Name");
        }

        public XElement StorageElement { get; private set; }

        /// <summary>
        /// A new name marks the item dirty.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                name = value;
                OnPropertyChanged("Name");
                // Name is reported before IsDirty, so handlers of the dirty flag already see the
                // new name.
                IsDirty = true;
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                // An unchanged value raises nothing, so CardSet's handler adds itself to or
                // removes itself from the modified items only on a real change.
                if (isDirty == value)
                    return;
                isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing == value)
                    return;
                isEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
