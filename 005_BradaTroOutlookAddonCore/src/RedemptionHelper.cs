using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    public static class RedemptionHelper
    {
        /// <summary>
        /// A new, not yet logged on Redemption session; the caller hands it the host's MAPI
        /// session and releases it.
        /// </summary>
        public static RDOSession CreateRdoSession()
        {
            return new RDOSession();
        }
    }
}
