using System;

namespace UnderGradFlash
{
    /// <summary>
    /// The arguments of the colour-change handlers.
    /// </summary>
    public class SelectedColorEventArgs : EventArgs
    {
    }
}
