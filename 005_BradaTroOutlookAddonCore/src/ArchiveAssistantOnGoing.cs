/*
 * Runs ongoing archival as a repeating task. Start converts the server schedule interval to
 * milliseconds and arms a timer whose first tick comes after 1 ms and then repeats every interval.
 * Each tick goes through StartProcess, which works under a lock: it skips a pass that is already
 * Started, disables the timer once the state is Stopped, and otherwise runs the base Process.
 * Local state is never marked completed, so the manager resumes the same ongoing archival on its
 * next start. Start and completion are reported to the server through StatusCoordinator.
 */
using BradaTro.Archiving.Core.Common;
using BradaTro.Web.Services.Base;
using System;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantOnGoing : ArchiveAssistantBase, IDisposable
    {
        private string tokenId;
        private System.Threading.Timer timer;
        private bool isDisposed;

        protected ArchiveAssistantOnGoing(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager) : 
            base(archivingCoordinator, archiveAssistantManager)
        {
            
        }

        public static ArchiveAssistantOnGoing CreateInstance(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager)
        {
            ArchiveAssistantOnGoing archiveAssistant = new ArchiveAssistantOnGoing(archivingCoordinator, archiveAssistantManager);
            archiveAssistant.Initialize();

            return archiveAssistant;
        }

        /// <summary>
        /// Disables both due time and period with -1 before the base stop, so no new tick starts a
        /// pass while stopping. The timer is created in Start, so Start must have run first.
        /// </summary>
        public override bool Stop(int timeout)
        {
            this.timer.Change(-1, -1);
            bool result = base.Stop(timeout);
            return result;
        }

        /// <summary>
        /// Because the saved state stays RunningOnGoing, the manager takes its resume path on the
        /// next start.
        /// </summary>
        protected override void SetLocalCompletion()
        {
            return;// We don't need to set state if action completed, since OnGoing is always running....
        }

        protected override void SetServerCompletion(BradaTro.Web.Services.Base.User userStatus)
        {
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.CompletedOnGoing;
            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }

        protected override void SetServerStartStatus(ArchiveAssistantInitData initData,
            BradaTro.Web.Services.Base.User userStatus)
        {
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.InProgressOnGoing;
            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }

        public override void Start()
        {
            System.Diagnostics.Trace.WriteLine("Start: Starting OnGoing process >>", traceCat);
            this.tokenId = this.initData.TokenID;

            // Callback function for the timer invokes this which encapsulates the logic
            // that determines what to do based on the settings. This is done to support testing..
            Action timerAction = ErrorCatcher.Wrap(StartProcess, true);

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback((obj) =>
            {
                // Action for the timer tasks
                timerAction();
            });


            // Determione interval of the operation
            long milliseconds = 0;
            // Example: Hours with Interval 2 gives 2 * 60 * 60 * 1000 = 7,200,000 ms; Days with 1
            // gives 86,400,000 ms. Any other interval type throws before a timer exists.
            switch (this.initData.ImportSettings.Schedule.IntervalType)
            {
                case ArchiveAssistant_IntervalType.Days:
                    // The interval is widened to long before the multiplication. The negative check
                    // below guards against an invalid result.
                    milliseconds = (long)this.initData.ImportSettings.Schedule.Interval * 24 * 60 * 60 * 1000;
                    break;
                case ArchiveAssistant_IntervalType.Hours:
                    milliseconds = (long)this.initData.ImportSettings.Schedule.Interval * 60 * 60 * 1000;
                    break;
                case ArchiveAssistant_IntervalType.Minutes:
                    milliseconds = (long)this.initData.ImportSettings.Schedule.Interval * 60 * 1000;
                    break;
                default:
                    throw new ApplicationException(string.Format("Unrecognized interval type {0}", this.initData.ImportSettings.Schedule.IntervalType.ToString()));
            }

            System.Diagnostics.Trace.WriteLine(string.Format("Start: Found interval of {0} {1}, equivalent to {2} milliseconds", this.initData.ImportSettings.Schedule.Interval, this.initData.ImportSettings.Schedule.IntervalType, milliseconds), traceCat);

            // A negative product is rejected here, before the Timer constructor receives it.
            if (milliseconds < 0) 
            {
                throw new ApplicationException(string.Format("Start: Maximum long value reached while calculating milliseconds please check interval value"));
            }                

            System.Diagnostics.Trace.WriteLine("Start: Initializing timer", traceCat);
            
            // A due time of 1 makes the first pass start almost at once on a timer thread. The
            // stored timer is the one that Stop, StartProcess and Dispose later act on.
            this.timer = new System.Threading.Timer(timerDelegate, null, 1, milliseconds);
            System.Diagnostics.Trace.WriteLine("Start: Completed <<", traceCat);
        }

        /// <summary>
        /// lock(this) keeps a later tick from overlapping a pass still inside this method. The
        /// Stopped check comes first so a stopped run is not restarted; the timer is only disabled
        /// here, and disposing it is left to Dispose.
        /// </summary>
        private void StartProcess()
        {
            lock (this)
            {
                System.Diagnostics.Trace.WriteLine("StartProcess: >>", traceCat);
                if (this.CurrentState == ProcessState.Stopped) // Dispose the timer when the process is stopped.
                {
                    System.Diagnostics.Trace.WriteLine("StartProcess: A stop signal has been received....disposing timer and exiting this thread", traceCat);
                    this.timer.Change(-1, -1);
                    return;
                }

                // Any state other than Started, Idle included, starts a new pass.
                if (!(this.CurrentState == ProcessState.Started))
                {
                    this.Process();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("StartProcess: Started process already found <<", traceCat);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);            
        }

        /// <summary>
        /// isDisposed makes repeated calls harmless; the timer is disposed only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    if (this.timer != null)
                    {
                        this.timer.Dispose();
                    }
                }
                
                this.isDisposed = true;
            }
        }
    }
}
