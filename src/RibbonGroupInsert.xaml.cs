/*
 * Ribbon group that starts insert actions on the main content area held by
 * App.Instance.MainContent. The text box button calls straight through, while the image and media
 * buttons each open a two-item menu below the button and act on the chosen item once the menu
 * closes. The symbol button appears only while a RichTextBox is selected, and it opens one shared
 * popup that hosts a symbol picker. That picker and this class share one InsertSymbolCommand
 * resource, so OnSelectedElementChanged must set the command's target before a symbol is picked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UnderGradFlash
{
    public partial class RibbonGroupInsert : UserControl
    {
 
        /// <summary>
        /// Created once and reused for every symbol insert; it is closed when the selection leaves
        /// a RichTextBox.
        /// </summary>
        Popup popup;    

        public RibbonGroupInsert()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the command comes from the XAML-loaded
            // Resources; this is the same instance whose Element is set on selection changes.
            popup = new Popup { Child = new SymbolsControl { Command = (InsertSymbolCommand)Resources["InsertSymbolCommand"] } };
        }


        ///
        /// OnSelectedElementChanged
        ///
        /// <param name="element">The selected element</param>
        public void OnSelectedElementChanged(FrameworkElement element)
        {
            ((InsertSymbolCommand)this.Resources["InsertSymbolCommand"]).Element = element;

            // Element is assigned before this type check, so the command receives every selected
            // element, including ones that are not rich text boxes.
            RichTextBox rtb = element as RichTextBox;

            // symbols can only be inserted into a richtextbox
            if (rtb == null)
            {
                BtnInsertSymbol.Visibility = Visibility.Collapsed;
                // Closing here stops a symbol picker from staying open with no RichTextBox to
                // insert into.
                popup.IsOpen = false;
                return;
            }

            BtnInsertSymbol.Visibility = Visibility.Visible;
        }

        private void BtnInsertTextBox_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.OnInsertTextBox();
        }

        private void BtnInsertImage_Click(object sender, RoutedEventArgs e)
        {
            ShowInsertMenu();
        }

        private void BtnInsertMedia_Click(object sender, RoutedEventArgs e)
        {
            ShowInsertMediaMenu();
        }

        private void BtnInsertSymbol_Click(object sender, RoutedEventArgs e)
        {
            OnInsertSymbol();
        }

        private void ShowInsertMenu()
        {

            Menu PhotoMenu = new Menu();

            // Item order matters: the Closed handler maps index 0 to a local file and index 1 to a
            // URL.
            string[] PhotoItems = new string[] { "Add Photo From Local PC", "Add Photo From Website" };

            PhotoMenu.ItemsSource = PhotoItems;

            // Coordinates relative to parent container are probably different
            // from those relative to main app window.
            Point positionInAppWindow = this.BtnInsertImage.TransformToVisual(
                App.Instance.MainContent).Transform(new Point(0, 0));

            // Any SelectedIndex other than 0 or 1 falls through the switch with no action.
            PhotoMenu.Closed += delegate(object s, EventArgs a)
            {

                switch (((Menu)s).SelectedIndex)
                {
                    case 0:
                        App.Instance.MainContent.OnInsertImageFromFile();
                        break;
                    case 1:
                        App.Instance.MainContent.OnInsertImageFromUrl();
                        break;
                }

            };            

            // Places the menu at the button's bottom-left corner; a button at (200,10) that is 60
            // high puts the menu at (200,70).
            PhotoMenu.Show(
                new Point(
                    positionInAppWindow.X,
                    positionInAppWindow.Y + (this.BtnInsertImage.ActualHeight)
                )
            );

        }


        private void ShowInsertMediaMenu()
        {

            Menu MediaMenu = new Menu();

            // Indices match the switch in the Closed handler below, as in the image menu.
            string[] MediaItems = new string[] { "Add Media From Local PC", "Add Media From URL" };

           MediaMenu.ItemsSource = MediaItems;

            // Coordinates relative to parent container are probably different
            // from those relative to main app window.
            Point positionInAppWindow = this.BtnInsertMedia.TransformToVisual(
                App.Instance.MainContent).Transform(new Point(0, 0));

            MediaMenu.Closed += delegate(object s, EventArgs a)
            {

                switch (((Menu)s).SelectedIndex)
                {
                    case 0:
                        App.Instance.MainContent.OnInsertMediaFromFile();
                        break;
                    case 1:
                        App.Instance.MainContent.OnInsertMediaFromUrl();
                        break;
                }

            };

            MediaMenu.Show(
                new Point(
                    positionInAppWindow.X,
                    positionInAppWindow.Y + (this.BtnInsertMedia.ActualHeight)
                )
            );

        }


        public void OnInsertSymbol()
        {
            // The popup is anchored to the card designer rather than to the symbol button.
            UIElement currentCard = App.Instance.MainContent.CardFaceDesigner;

            Point NavigationPos = currentCard.TransformToVisual(
          App.Instance.MainContent).Transform(new Point(0, 0));

            // Offsets 80 right and down from the designer's top-left corner; a designer at
            // (150,120) puts the popup at (230,200).
            NavigationPos.X += 80;
            NavigationPos.Y += 80;

            popup.HorizontalOffset = NavigationPos.X;
            popup.VerticalOffset = NavigationPos.Y;
            // Calling again while open only moves the same popup instance.
            popup.IsOpen = true;

        }




    }
}
