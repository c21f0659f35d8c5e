/*
 * Carries one chosen brush to event handlers; it is set in the constructor and is read-only after.
 */
using System;
using System.Windows.Media;

namespace UnderGradFlash
{
    public class SelectedBrushEventArgs : EventArgs
    {
        public SelectedBrushEventArgs(Brush selectedBrush)
        {
            SelectedBrush = selectedBrush;
        }

        public Brush SelectedBrush { get; private set; }
    }
}
