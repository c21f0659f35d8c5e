/*
 * Offers to load linked images when some are still unloaded, and records whether the user wants to
 * be asked again. The static Check shows the prompt, and the Yes and No buttons both save the
 * checkbox choice.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnderGradFlash
{
    public partial class LinkedImagesCheck : ChildWindow
    {
        /// <summary>
        /// The prompt appears only when the setting is on and at least one linked image asset is
        /// unloaded; otherwise nothing happens.
        /// </summary>
        public static void Check()
        {
            if (Settings.Instance.CheckLinkedImages)
            {
                if (Storage.UnloadedLinkedImageAssets.Count > 0)
                {
                    LinkedImagesCheck win = new LinkedImagesCheck();
                    win.Show();
                }
            }
        }
        public LinkedImagesCheck()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving the checkbox on Yes as well as on No means unticking it stops Check from
            // prompting later.
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();
            // Loading is handed to a new LinkedImagesWindow.
            new LinkedImagesWindow().LoadLinkedImages();
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();
            DialogResult = false;
        }
    }
}
