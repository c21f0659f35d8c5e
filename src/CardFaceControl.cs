/*
 * Handles files dropped onto the control, picks out those whose extension is .png, .jpg or .gif,
 * and opens each one for reading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.IO;
using System.Windows.Resources;


namespace UnderGradFlash
{
    public class CardFaceControl : Control
    {

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            FileInfo[] fileNames = (FileInfo[])e.Data.GetData(DataFormats.FileDrop);
            foreach (FileInfo fileInfo in fileNames)
            {
                if (isValidImageFile(fileInfo.Extension))
                {
                    fileInfo.OpenRead().Close();
                }
            }
        }



        /// <summary>
        /// Matching ignores case, so ".PNG" passes. The argument must include the leading dot, as
        /// FileInfo.Extension gives it.
        /// </summary>
        bool isValidImageFile(string ext)
        {
            return (ext.Equals(".png", StringComparison.InvariantCultureIgnoreCase)
                  || ext.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase)
                  || ext.Equals(".gif", StringComparison.InvariantCultureIgnoreCase));

        }

    }


}
