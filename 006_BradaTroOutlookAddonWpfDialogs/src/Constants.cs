namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Values shared by the dialogs.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The add-in's trace category; dialog traces add ".Dialogs" to it.
        /// </summary>
        public const string DefaultTraceCategory = "Outlook.Addon";
    }
}
