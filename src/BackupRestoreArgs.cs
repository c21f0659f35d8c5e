using System;

namespace UnderGradFlash
{
    /// <summary>
    /// Carries the outcome of a backup or restore; both fields are readonly and have no constructor
    /// setting them.
    /// </summary>
    public class BackupRestoreArgs : EventArgs
    {
        public readonly int Type;
        public readonly bool Success;
    }
}
