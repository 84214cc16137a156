namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Holds the UDF name strings used with Redemption.
    /// </summary>
    public static class LANDETROPropertyNames
    {
        /// <summary>
        /// These strings are stored as field names on items. Renaming one stops existing values
        /// from being found.
        /// </summary>
        public const string LANDETROArchivedOn = "LANDETRO Archived On";
        public const string LANDETROArchived = "LANDETRO Archived";
        public const string LANDETRODeleteOn = "LANDETRO Delete On";
    }
}
