namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// MAPI property tags read through the Redemption objects' property indexer.
    /// </summary>
    public static class MAPITags
    {
        /// <summary>Folder's item class, e.g. "IPF.Appointment" (PT_UNICODE).</summary>
        public const int PR_CONTAINER_CLASS = 0x3613001F;

        /// <summary>Folder's source key, stable across stores (PT_BINARY).</summary>
        public const int PR_SOURCE_KEY = 0x65E00102;

        /// <summary>Address entry's primary SMTP address (PR_SMTP_ADDRESS_A, PT_STRING8).</summary>
        public const int PR_PrimarySMTPAddress_A = 0x39FE001E;
    }
}
