/*
 * Keeps one face of a card as asset elements (Text, Image, Media) inside a face element of the
 * card's XML, found by local name and created when missing. GetCanvas turns those elements into
 * controls placed on a fixed-size canvas. Canvas builds that canvas once and keeps it for editing.
 * Save clears the face's asset elements and writes the canvas children back in canvas order.
 * GetCanvasText and Save read the cached canvas when one exists. When no canvas has been built,
 * GetCanvasText reads the XML and Save leaves the element untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace UnderGradFlash
{
    /// <summary>
    /// One face of a card: the assets (Text, Image, Media) of its face element, shown on a canvas.
    /// The front is the card's last IG element, the back its F element.
    /// </summary>
    public class CardFace : INotifyPropertyChanged
    {
        public const double FaceWidth = 650;
        public const double FaceHeight = 500;
        /// <summary>
        /// Only children with these local names are read as assets or removed by Save; any other
        /// child, such as FG, stays in the element.
        /// </summary>
        static readonly string[] assetNames = { "Text", "Image", "Media" };

        readonly Card card;
        Canvas canvas;
        ImageSource thumbnail;

        public CardFace(Card card, bool isFront)
        {
            this.card = card;
            IsFront = isFront;
        }

        public bool IsFront { get; private set; }

        public bool IsDirty { get; set; }

        public ImageSource Thumbnail
        {
            get { return thumbnail; }
            set
            {
                thumbnail = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
            }
        }

        /// <summary>
        /// The face's element, made (as the text import makes it) when the card has none yet.
        /// </summary>
        XElement Element
        {
            get
            {
                var name = IsFront ? "IG" : "F";
                // Matching is by local name, so the element is found in any namespace; when
                // several share the name, the last one is used.
                var element = card.StorageElement.Elements().LastOrDefault(e => e.Name.LocalName == name);
                if (element == null)
                {
                    element = new XElement(Card.Namespace + name, new XElement(Card.Namespace + "FG"));
                    card.StorageElement.Add(element);
                }
                return element;
            }
        }

        /// <summary>
        /// The canvas the designer edits; Save writes it back to the face.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                if (canvas == null)
                    canvas = GetCanvas();
                return canvas;
            }
        }

        /// <summary>
        /// A new canvas built from the saved face.
        /// </summary>
        public Canvas GetCanvas()
        {
            var result = new Canvas { Width = FaceWidth, Height = FaceHeight };
            foreach (var asset in Element.Elements().Where(e => assetNames.Contains(e.Name.LocalName)))
            {
                FrameworkElement element;
                switch (asset.Name.LocalName)
                {
                    case "Text":
                        element = LoadTextAsset(asset);
                        break;
                    case "Image":
                        var url = (string)asset.Attribute("Url");
                        var path = (string)asset.Attribute("Path");
                        element = new ImageAsset(url, url == null ? (string)asset.Attribute("File") : path != url ? path : null);
                        break;
                    default:
                        var file = (string)asset.Attribute("File");
                        // A File attribute means a stored media file; otherwise the Url attribute
                        // is used as a relative or absolute address.
                        element = file != null ? new MediaPlayer(file) : new MediaPlayer(new Uri((string)asset.Attribute("Url"), UriKind.RelativeOrAbsolute));
                        break;
                }
                // Missing Left and Top place the asset at 0. Missing Width and Height give NaN,
                // which leaves the control to size itself.
                Canvas.SetLeft(element, Number(asset, "Left", 0));
                Canvas.SetTop(element, Number(asset, "Top", 0));
                element.Width = Number(asset, "Width", double.NaN);
                element.Height = Number(asset, "Height", double.NaN);
                result.Children.Add(element);
            }
            return result;
        }

        static double Number(XElement asset, string name, double missing)
        {
            var value = (string)asset.Attribute(name);
            // Invariant culture makes "12.5" parse the same on every locale; text that is not a
            // number throws FormatException.
            return value == null ? missing : double.Parse(value, CultureInfo.InvariantCulture);
        }

        static RichTextBox LoadTextAsset(XElement asset)
        {
            var box = new RichTextBox
            {
                Background = new SolidColorBrush(Colors.Transparent),
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                BorderThickness = new Thickness(0)
            };
            foreach (var p in asset.Elements("P"))
            {
                var paragraph = new Paragraph();
                foreach (var r in p.Elements("R"))
                {
                    var run = new Run { Text = r.Value };
                    if (r.Attribute("Size") != null)
                        run.FontSize = Number(r, "Size", 0);
                    if (r.Attribute("Font") != null)
                        run.FontFamily = new FontFamily((string)r.Attribute("Font"));
                    // A missing attribute casts to null, so only an explicit true value turns the
                    // style on.
                    if ((bool?)r.Attribute("Bold") == true)
                        run.FontWeight = FontWeights.Bold;
                    if ((bool?)r.Attribute("Italic") == true)
                        run.FontStyle = FontStyles.Italic;
                    if ((bool?)r.Attribute("Underline") == true)
                        run.TextDecorations = TextDecorations.Underline;
                    if (r.Attribute("Color") != null)
                        run.Foreground = new SolidColorBrush(Settings.ParseColor((string)r.Attribute("Color")));
                    paragraph.Inlines.Add(run);
                }
                box.Blocks.Add(paragraph);
            }
            new RTBController(box);
            return box;
        }

        /// <summary>
        /// The text of the face, a paragraph a line: from the canvas being edited, else the saved face.
        /// </summary>
        public IEnumerable<string> GetCanvasText()
        {
            // The live canvas is preferred so that unsaved edits are included. Each paragraph
            // becomes its runs' text joined, plus "\n": runs "Hi " and "there" give "Hi there\n".
            if (canvas != null)
                return canvas.Children.OfType<RichTextBox>().SelectMany(b => b.Blocks.OfType<Paragraph>())
                    .Select(p => string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text)) + "\n").ToList();
            return Element.Elements("Text").Elements("P").Select(p => string.Concat(p.Elements("R").Select(r => r.Value)) + "\n").ToList();
        }

        /// <summary>
        /// Writes the edited canvas back to the face element.
        /// </summary>
        public void Save()
        {
            // A face whose canvas was never built has no edits, so its element is kept as stored.
            if (canvas == null)
                return;
            var element = Element;
            // Old assets are removed first, so the rewritten list matches the canvas exactly,
            // including assets that were deleted or reordered.
            element.Elements().Where(e => assetNames.Contains(e.Name.LocalName)).Remove();
            foreach (var child in canvas.Children.OfType<FrameworkElement>())
            {
                var text = child as RichTextBox;
                var image = child as ImageAsset;
                var media = child as MediaPlayer;
                if (text != null)
                {
                    // Storage writes text assets, placement included, so the placement step below
                    // is skipped.
                    Storage.SaveTextAsset(element, text);
                    continue;
                }
                XElement asset;
                if (image != null)
                    asset = image.Url != null
                        ? new XElement("Image", new XAttribute("Url", image.Url), new XAttribute("Path", image.FileName ?? image.Url))
                        : new XElement("Image", new XAttribute("File", image.FileName));
                else if (media != null)
                    asset = new XElement("Media", media.FileName != null ? new XAttribute("File", media.FileName) : new XAttribute("Url", media.Url.OriginalString));
                else
                    continue;
                Storage.SavePlacement(asset, child);
                element.Add(asset);
            }
            IsDirty = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
