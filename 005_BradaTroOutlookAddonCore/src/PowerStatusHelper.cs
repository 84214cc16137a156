using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BradaTro.Outlook.Addon.Core
{
    public static class PowerStatusHelper
    {
        /// <summary>
        /// Whether the machine runs on mains power; Unknown where the platform cannot tell (Mono's
        /// Windows Forms has no power status).
        /// </summary>
        public static PowerLineStatus PowerLineStatus
        {
            get
            {
                try
                {
                    return SystemInformation.PowerStatus.PowerLineStatus;
                }
                catch (NotImplementedException ex)
                {
                    Trace.WriteLine("Power status not available: " + ex.Message, "Outlook.Addon");
                    return PowerLineStatus.Unknown;
                }
            }
        }
    }
}
