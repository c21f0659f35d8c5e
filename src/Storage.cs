using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// The stored data: one XML document (Global.DataFileName) of card groups, their sets and
    /// cards, and the folder of stored pictures and media (Global.PicturesFolder).
    /// </summary>
    public static class Storage
    {
        static XDocument document;

        /// <summary>
        /// The storage the program reads and writes its data in.
        /// </summary>
        public static StorageSystem MainStorage
        {
            get { return StorageSystemIsolated.Instance; }
        }

        /// <summary>
        /// The storage that holds the restore points.
        /// </summary>
        public static StorageSystem BackupStorage
        {
            get { return StorageSystemIsolated.Instance; }
        }

        /// <summary>
        /// Set when a group has been added or removed since the last save.
        /// </summary>
        public static bool IsDirty { get; set; }

        static XElement Root
        {
            get
            {
                if (document == null)
                    Load();
                return document.Root;
            }
        }

        /// <summary>
        /// Reads the data file again and returns its card groups.
        /// </summary>
        public static List<CardGroup> Load()
        {
            document = null;
            if (MainStorage.FileExists(Global.DataFileName))
            {
                using (var stream = MainStorage.OpenFileForReading(Global.DataFileName))
                    document = XDocument.Load(stream);
            }
            if (document == null)
                document = new XDocument(new XElement("UnderGradFlash"));
            return document.Root.Elements("CardGroup").Select(e => new CardGroup(e)).ToList();
        }

        /// <summary>
        /// Writes the data file.
        /// </summary>
        public static void Save()
        {
            var root = Root;
            using (var stream = MainStorage.OpenFileForWriting(Global.DataFileName))
                root.Document.Save(stream);
            IsDirty = false;
        }

        public static CardGroup CreateCardGroup(string name)
        {
            var element = new XElement("CardGroup", new XAttribute("Name", name));
            Root.Add(element);
            IsDirty = true;
            return new CardGroup(element);
        }

        /// <summary>
        /// Adds the text of the box to the face element as a text asset: its place on the face, then
        /// each paragraph (P) of runs (R) with the formatting set on them.
        /// </summary>
        public static void SaveTextAsset(XElement element, RichTextBox richTextBox)
        {
            // Spaces are kept as typed, also a run of spaces alone, when the data is read again.
            var asset = new XElement("Text", new XAttribute(XNamespace.Xml + "space", "preserve"));
            SavePlacement(asset, richTextBox);
            foreach (var paragraph in richTextBox.Blocks.OfType<Paragraph>())
            {
                var p = new XElement("P");
                foreach (var run in paragraph.Inlines.OfType<Run>())
                {
                    var r = new XElement("R", run.Text);
                    if (run.ReadLocalValue(TextElement.FontSizeProperty) is double)
                        r.SetAttributeValue("Size", ((double)run.FontSize).ToString(CultureInfo.InvariantCulture));
                    if (run.FontFamily != null)
                        r.SetAttributeValue("Font", run.FontFamily.Source);
                    if (run.FontWeight == System.Windows.FontWeights.Bold)
                        r.SetAttributeValue("Bold", true);
                    if (run.FontStyle == System.Windows.FontStyles.Italic)
                        r.SetAttributeValue("Italic", true);
                    if (run.TextDecorations != null)
                        r.SetAttributeValue("Underline", true);
                    var brush = run.Foreground as SolidColorBrush;
                    if (brush != null)
                        r.SetAttributeValue("Color", brush.Color.ToString());
                    p.Add(r);
                }
                asset.Add(p);
            }
            element.Add(asset);
        }

        /// <summary>
        /// Writes where an element sits on its face (unset sizes are left out).
        /// </summary>
        internal static void SavePlacement(XElement asset, System.Windows.FrameworkElement element)
        {
            asset.SetAttributeValue("Left", Canvas.GetLeft(element).ToString(CultureInfo.InvariantCulture));
            asset.SetAttributeValue("Top", Canvas.GetTop(element).ToString(CultureInfo.InvariantCulture));
            if (!double.IsNaN(element.Width))
                asset.SetAttributeValue("Width", element.Width.ToString(CultureInfo.InvariantCulture));
            if (!double.IsNaN(element.Height))
                asset.SetAttributeValue("Height", element.Height.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores a picture or media file under the given name in the pictures folder; false when
        /// there is not enough space or it cannot be written.
        /// </summary>
        public static bool ImportFile(Stream stream, string fileName)
        {
            try
            {
                if (!MainStorage.RequestFreeSpace(stream.Length))
                    return false;
                MainStorage.CreateDirectory(Global.PicturesFolder);
                using (var output = MainStorage.OpenFileForWriting(Path.Combine(Global.PicturesFolder, fileName)))
                    StorageSystem.CopyStreams(stream, output);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Every image asset inserted from an address (Url).
        /// </summary>
        public static List<XElement> LinkedImageAssets
        {
            get { return Root.Descendants().Where(e => e.Name.LocalName == "Image" && e.Attribute("Url") != null).ToList(); }
        }

        /// <summary>
        /// The linked images whose Path holds a stored file name.
        /// </summary>
        public static List<XElement> LoadedLinkedImageAssets
        {
            get { return LinkedImageAssets.Where(e => e.Attribute("Path") != null && (string)e.Attribute("Path") != (string)e.Attribute("Url")).ToList(); }
        }

        /// <summary>
        /// The linked images not stored; an unloaded one gets its address back in Path, where the
        /// loader reads it.
        /// </summary>
        public static List<XElement> UnloadedLinkedImageAssets
        {
            get
            {
                var unloaded = LinkedImageAssets.Except(LoadedLinkedImageAssets).ToList();
                foreach (var asset in unloaded)
                    asset.SetAttributeValue("Path", (string)asset.Attribute("Url"));
                return unloaded;
            }
        }

        /// <summary>
        /// The times of the restore points, from the names (ticks) of the backup folder's folders.
        /// </summary>
        public static List<DateTime> GetRestorePointList()
        {
            var points = new List<DateTime>();
            foreach (var name in BackupStorage.GetDirectoryNames(Global.BackupFolder))
            {
                long ticks;
                if (long.TryParse(name, out ticks))
                    points.Add(new DateTime(ticks));
            }
            points.Sort();
            return points;
        }
    }
}
