using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace UnderGradFlash
{
    /// <summary>
    /// Base class for sticker commands.
    /// </summary>
    public abstract class AssetCommand : ICommand
    {
        private FrameworkElement element;                           // Sticker control
        private EventHandler handler;                               // Command can execute changed handler
        private CardFaceDesigner designer;                          // Designer

        /// <summary>
        /// Gets or sets the designer hosting the sticker being manipulated.
        /// </summary>
        public CardFaceDesigner Designer
        {
            get { return designer; }
            set { designer = value; }
        }

        /// <summary>
        /// Gets or sets the sticker being manipulated.
        /// </summary>
        public FrameworkElement Element
        {
            get { return element; }
            set
            {
                // Raise CanExecuteChanged only on a real change, so setting the same sticker again
                // does not make bound controls re-query CanExecute.
                if (element != value)
                {
                    element = value;
                    // Copy-free check of the handler field; with no subscribers nothing is raised.
                    if (handler != null)
                    {
                        // Let the framework know we can execute changed
                        handler(this, new EventArgs());
                    }
                }
            }
        }

        #region Support for ICommand

        /// <summary>
        /// Checks if the command can be executed.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the command can be executed, false otherwise.</returns>
        public bool CanExecute(object parameter)
        {
            // Both must be set before Execute; subclasses dereference Designer and Element without
            // checking for null.
            return Designer != null && Element != null; 
        }

        /// <summary>
        /// Called when the sticker has changed such that the command can now be
        /// executed or the ability to execute removed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add 
            { 
                // Lock-free subscribe: build a combined delegate from a snapshot and swap it in
                // only if no other thread replaced the field meanwhile.
                EventHandler handler2;
                EventHandler handler1 = handler;
                do
                {
                    handler2 = handler1;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref handler, handler3, handler2);
                } while (handler1 != handler2);
            }

            remove 
            {
                // Same compare-and-swap loop as add; removing a handler that was never added
                // leaves the list unchanged.
                EventHandler handler2;
                EventHandler handler1 = handler;
                do
                {
                    handler2 = handler1;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref handler, handler3, handler2);
                } while (handler1 != handler2);
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void Execute(object parameter)
        {
            // Execute does not call CanExecute itself, so callers invoking it directly must ensure
            // Designer and Element are set.
            OnExecute(parameter);
        }

        /// <summary>
        /// Performs command execution.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        protected abstract void OnExecute(object parameter);
        #endregion
    }
}
