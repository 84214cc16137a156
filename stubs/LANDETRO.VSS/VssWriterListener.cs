// Stand-in for LANDETRO.VSS, the listener that makes a program a Windows Volume Shadow Copy
// (VSS) writer. VSS does not exist here: no shadow copy ever runs, so a check reports
// Participating unless ShutdownInProgress has been set by the caller standing in for the VSS
// service.
using System;

namespace LANDETRO.VSS
{
    public class VssWriterListener
    {
        /// <summary>
        /// Set while the (absent) VSS service would be shutting writers down.
        /// </summary>
        public static bool ShutdownRequested { get; set; }

        public bool Stopped { get; private set; }

        public VssWriterListener(string category) : this(category, null)
        {
        }

        public VssWriterListener(string category, string writerName)
        {
        }

        /// <summary>
        /// A disk write is made inside the scope this returns, unless it is ShutdownInProgress.
        /// </summary>
        public VssParticipation CheckVssParticipation()
        {
            return ShutdownRequested && !Stopped ? VssParticipation.ShutdownInProgress : VssParticipation.Participating;
        }

        public void Stop()
        {
            Stopped = true;
        }

        public sealed class VssParticipation : IDisposable
        {
            public static readonly VssParticipation Participating = new VssParticipation();
            public static readonly VssParticipation ShutdownInProgress = new VssParticipation();

            private VssParticipation()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
