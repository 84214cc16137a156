namespace BradaTro.Archiving.Core.Common
{
    /// <summary>
    /// Names shared by the archive assistant: the item fields its filters restrict on and its
    /// trace categories.
    /// </summary>
    public static class constants
    {
        public const string Field_ReceivedTime = "ReceivedTime";
        public const string Field_Start = "Start";

        public const string Outlook_Addon_ArchiveAssistant_Manager = "Outlook.Addon.ArchiveAssistant.Manager";
        public const string Outlook_Addon_ArchiveAssistant_Scheduler = "Outlook.Addon.ArchiveAssistant.Scheduler";
    }
}
