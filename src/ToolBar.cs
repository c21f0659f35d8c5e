using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnderGradFlash
{
    public partial class ToolBar : UserControl
    {
        CardSearchWindow cSearch;

        public ToolBar()
        {
            InitializeComponent();
            cSearch = new CardSearchWindow();
            cSearch.SearchText.TextChanged += AutocompleteSearchBox_TextChanged;
        }

        //used to repopulate the ACB with the search window text
        private void AutocompleteSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Overwrites whatever was typed with the search window's text, keeping both boxes
            // showing the same query.
            AutocompleteSearchBox.Text = cSearch.SearchText.Text;
        }

        //If 'enter' is pressed in the search field
        private void AutocompleteSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            //Call Search() method in the search window, passing it current search text
            if (e.Key == Key.Enter)
            {
                cSearch.Search(AutocompleteSearchBox.Text);
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Same call as pressing Enter, so both paths search identically.
            cSearch.Search(AutocompleteSearchBox.Text);
        }

        private void BtnShowSettings_Click(object sender, RoutedEventArgs e)
        {
            //show settings window
            SettingsWindow sw = new SettingsWindow();
            // Attach the handler before Show so the close is always caught.
            sw.Closed += new EventHandler(SettingsWindow_Closed);
            // ChildWindow.Show returns at once rather than blocking, so any follow-up belongs in
            // the Closed handler.
            sw.Show();
        }

        /// <summary>
        /// DialogResult is a nullable bool, so comparing with true treats both false and null as
        /// not accepted.
        /// </summary>
        private void SettingsWindow_Closed(object sender, EventArgs e)
        {
            //returns null if closed via close button in upper-right corner
            if (((ChildWindow)sender).DialogResult == true)
            {

            }
        }

        //This cancels the populating event in the autocomplete search box
        //so that no suggestions are presented.
        private void AutocompleteSearchBox_Populating(object sender, PopulatingEventArgs e)
        {
            //Cancel populating event
            e.Cancel = true;
        }
    }
}
