using System.Windows;

namespace UnderGradFlash
{
    /// <summary>
    /// Deletes the selected asset.
    /// </summary>
    public class DeleteAssetCommand : AssetCommand
    {
        /// <summary>
        /// Executes the command deleting the selected sticker.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected override void OnExecute(object parameter)
        {
            // Removal goes through the designer so it can update its own state for the sticker.
            Designer.RemoveElement(Element);
        }
    }
}
