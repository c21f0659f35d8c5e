namespace UnderGradFlash
{
    /// <summary>
    /// Names of the files and folders kept in storage.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The data file at the storage root: every card group, set and card.
        /// </summary>
        public const string DataFileName = "UnderGradFlash.xml";

        /// <summary>
        /// The folder of stored pictures and media.
        /// </summary>
        public const string PicturesFolder = "UnderGradFlash/Pictures";

        /// <summary>
        /// The folder of restore points, one folder per point named by its ticks.
        /// </summary>
        public const string BackupFolder = "Backup";
    }
}
