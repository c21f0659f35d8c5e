/*
 * Toggles underline on the selection of whichever RichTextBox has keyboard focus; with no focused
 * RichTextBox, Execute does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace UnderGradFlash
{
    public class UnderlineCommand : ICommand
    {
        #region ICommand
        
        /// <summary>
        /// Always executable, because Execute itself checks for a focused rich text box.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }
        
        public event EventHandler CanExecuteChanged;

        private void RaiseCanExecuteChangedEvent()
        {
            EventHandler eh = CanExecuteChanged;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }
        
        public void Execute(object parameter)
        {
            RichTextBox RTB = FocusManager.GetFocusedElement() as RichTextBox;
            if (RTB != null)
            {
                // A null decoration value counts as not underlined and gets Underline; any other
                // value clears the decorations instead.
                if(RTB.Selection.GetPropertyValue(Inline.TextDecorationsProperty) == null)
                    RTB.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                else
                    RTB.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                // Focus is restored to the box, since pressing the command's source may have taken
                // it.
                RTB.Focus();
            }
        }
        #endregion
    }
}
