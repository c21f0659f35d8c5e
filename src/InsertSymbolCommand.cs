/*
 * A command for a rich text box bound through the Element property: executing it puts the
 * character whose code is the command parameter into that box and gives the box focus again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnderGradFlash
{
    public class InsertSymbolCommand : DependencyObject, ICommand
    {
        #region SelectedElementProperty
        /// <summary>
        /// The selected element.
        /// </summary>
        public FrameworkElement Element
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }

        /// <summary>
        /// Registered under the name "SelectedElement", although its CLR wrapper is named Element.
        /// </summary>
        public static readonly DependencyProperty SelectedElementProperty
            = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(InsertSymbolCommand),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedElementChanged)));

        /// <summary>
        /// Changing the element needs no extra work, so the callback is empty.
        /// </summary>
        private static void OnSelectedElementChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion


        #region ICommand
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        private void RaiseCanExecuteChangedEvent()
        {
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot cause a null call.
            EventHandler eh = CanExecuteChanged;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }

        public void Execute(object parameter)
        {
            // Any element that is not a RichTextBox makes Execute do nothing.
            RichTextBox RTB = Element as RichTextBox;
            if (RTB != null)
            {
                // Replaces the selection with the character whose code is the parameter; an empty
                // selection inserts it at the caret.
                RTB.Selection.Text = char.ConvertFromUtf32(Convert.ToInt32(parameter));
                // Focus goes back to the box, since pressing the command's source may have taken
                // it.
                RTB.Focus();
            }
        }
        #endregion
    }
}
