/*
 * Declares the progress dialog an archive run drives: its phase, progress within that phase, three
 * severities of error, and retirement.
 */
using System;

namespace BradaTro.Outlook.Addon.Core
{
    public interface IArchiveProgressDialog : IOwnerDialog
    {
        void Launch();
        void UpdateProgress(ArchiveProgressPhase phase, double phaseProgressTotal = 0);
        void UpdateProgress(double phaseProgressSoFar);
        void ReportErrorRetrying(Exception error);
        void ReportErrorBlocking(Exception error);
        void ReportErrorConclusive(Exception error);
        void SuppressError();
        void Retire(bool immediateClose = false);
    }

}
