using System;

namespace UnderGradFlash
{
    /// <summary>
    /// Carries the outcome of a backup or restore: what was done (a RestoreStatus) and whether it
    /// succeeded.
    /// </summary>
    public class BackupRestoreArgs : EventArgs
    {
        public readonly int Type;
        public readonly bool Success;

        public BackupRestoreArgs(RestoreStatus type, bool success)
        {
            Type = (int)type;
            Success = success;
        }
    }

    /// <summary>
    /// What a BackupRestore window has done.
    /// </summary>
    public enum RestoreStatus
    {
        BackupDone = 1,
        RestoreDone = 2,
        Delete = 3,
        IsolatedImported = 4,
        IsolatedExported = 5
    }
}
