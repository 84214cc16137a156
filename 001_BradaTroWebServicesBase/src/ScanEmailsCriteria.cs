namespace BradaTro.Web.Services.Base
{
    /// <summary>
    /// What the archive assistant scans mailboxes for.
    /// </summary>
    public static class ScanEmailsCriteria
    {
        /// <summary>
        /// Message class prefixes of the items the archive assistant archives, in the upper case
        /// its restrictions compare them in.
        /// </summary>
        public static class MessageClass
        {
            public const string Mails = "IPM.NOTE";
            public const string Documents = "IPM.DOCUMENT";
            public const string Meetingitems = "IPM.SCHEDULE";
            public const string Appointments = "IPM.APPOINTMENT";
        }
    }
}
