using System.Diagnostics;

namespace TroubleShooter.Core
{
    /// <summary>
    /// The toolkit's log, written to the configured trace listeners.
    /// </summary>
    public static class Log
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }
}
