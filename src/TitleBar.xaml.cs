using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    /// <summary>
    /// The custom title bar of the main window: the name of the loaded card set and the close button.
    /// </summary>
    public partial class TitleBar : UserControl
    {
        public TitleBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing the window asks first: to save what is unsaved, else to confirm.
        /// </summary>
        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Storage.IsDirty || ModifiedItemsContainer.Items.Count > 0)
                new ExitSaveConfirmation().Show();
            else
                new ExitConfirmation().Show();
        }
    }
}
