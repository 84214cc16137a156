/*
 * Owns the single archive assistant of the process and chooses, from server init data and locally
 * saved settings, which kind of run to launch. Init runs Start on a long-running task. Start may
 * sleep first, then fetches init data and does one of four things: stops early, performs a
 * blocking reimport, starts a OneTime run under a scheduler, or starts an OnGoing run directly.
 * The chosen run is kept in aaBase, and CurrentState, Pause, Stop and Restart all act on it.
 * Progress is persisted through Settings.Default, so a later Start can tell a finished OneTime run
 * from one that must resume.
 */
using BradaTro.Archiving.Core.Common;
using BradaTro.Web.Services.Base;
using BradaTro.Web.Services;
using BradaTro.Outlook.Addon.Core.Properties;
using System;
using System.Linq;
namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantManager
    {
        const string traceCat = constants.Outlook_Addon_ArchiveAssistant_Manager;
        System.Threading.Timer pauseTimer;
        bool IsPauseTimerStarted;
        /// <summary>
        /// Single shared instance; GetInstance returns null until CreateInstance has run.
        /// </summary>
        private static ArchiveAssistantManager INSTANCE;
        /// <summary>
        /// The active run, replaced by each Start that reaches a run. It is null until then, and
        /// CurrentState reports that as Idle.
        /// </summary>
        ArchiveAssistantBase aaBase;
        /// <summary>
        /// Set only for OneTime runs; Restart stops it before starting again.
        /// </summary>
        ArchiveAssistantScheduler scheduler;
        private ArchivingCoordinator archivingCoordinator;
        private int MaxBatchSizeInBytes = 50 * 1024 * 1024;
        private int MaxItemsPerBatch = 100;
        private int batchNumber;
        /// <summary>
        /// Latest server init data. Start reads it, and both the pause timer and the reimport path
        /// overwrite it.
        /// </summary>
        private BradaTro.Web.Services.Base.ArchiveAssistantInitData initData;

        public static ArchiveAssistantManager GetInstance()
        {
            return INSTANCE;
        }

        /// <summary>
        /// Returns the existing instance if there is one, so a second call ignores its coordinator
        /// argument.
        /// </summary>
        public static ArchiveAssistantManager CreateInstance(ArchivingCoordinator archivingCoordinator)
        {
            if (INSTANCE == null)
            {
                INSTANCE = new ArchiveAssistantManager(archivingCoordinator);
            }

            return INSTANCE;
        }

        private ArchiveAssistantManager(ArchivingCoordinator archivingCoordinator)
        {
            this.archivingCoordinator = archivingCoordinator;
            INSTANCE = this;
        }

        public ProcessState CurrentState
        {
            get 
            {
                ProcessState toReturn = ProcessState.Idle;
                if (this.aaBase != null)
                {
                    toReturn = this.aaBase.CurrentState;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("ArchiveAssistantBase could not successfully read current state since its not been set yet", traceCat);
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Stops the active run with a timeout of 3 only while the coordinator still has background
        /// archiving operations. Without a run, or with no operations pending, it still starts the
        /// pause timer and saves Paused locally.
        /// </summary>
        public void Pause()
        {
            if (this.aaBase != null)
            {
                if (this.archivingCoordinator.BackgroundArchivingOperations.Any())
                {
                    this.aaBase.Stop(3);
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("ArchiveAssistantBase could not be stopped since its not been set yet", traceCat);
            }
              
            StartPauseTimer();

            SavePropertiesState(ArchiveAssistantState.Paused);
        }

        /// <summary>
        /// Runs on a background task so the caller is not blocked. A run that is Started gets 30 as
        /// its stop timeout and any other state gets 1. The scheduler, if any, is then told to
        /// stop, and Start(true) repeats the whole start-up without the delay.
        /// </summary>
        public void Restart()
        {
            System.Diagnostics.Trace.WriteLine("Restart instruction received. New settings found.", traceCat);

            System.Threading.Tasks.Task.Factory.StartNew(ErrorCatcher.Wrap(() =>
            {

                if (this.aaBase != null)
                {
                    if (this.aaBase.CurrentState == ProcessState.Started)
                    {
                        this.aaBase.Stop(30);
                    }
                    else
                    {
                        this.aaBase.Stop(1);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("ArchiveAssistantBase could not be stopped since its not been set yet", traceCat);
                }

                // Check if scheduler is started then stop it.
                if (scheduler != null)
                {
                    scheduler.Stop();
                }

                this.Start(true);
            }, true));
        }

        /// <summary>
        /// Passes the timeout straight to the active run; with no run it only traces.
        /// </summary>
        public void Stop(int timeout = -1)
        {
            if (this.aaBase != null)
            {
                this.aaBase.Stop(timeout);
                
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("ArchiveAssistantBase could not be stopped since its not been set yet", traceCat);
            }            
        }

        /// <summary>
        /// Disposes the pause timer and clears the flag so the next Pause can start a new timer.
        /// The field still refers to the disposed timer.
        /// </summary>
        public void StopPauseTimer()
        {
            if (this.pauseTimer != null)
            {
                this.pauseTimer.Dispose();
                this.IsPauseTimerStarted = false;
            }
        }

        /// <summary>
        /// Start may sleep for the configured delay and block on a reimport, so it runs as a
        /// LongRunning task, which hints the default scheduler to give it a dedicated thread
        /// instead of a pool thread.
        /// </summary>
        public void Init()
        {
            System.Threading.Tasks.Task.Factory.StartNew(ErrorCatcher.WrapAndUpdateStatus(() =>
            {
                this.Start();
            }, traceCat), System.Threading.CancellationToken.None,
              System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Blocks the calling thread for ArchiveAssistantDelayStart. Start calls it only when it is
        /// not restarting internally.
        /// </summary>
        private void DelayStart()
        {
            TimeSpan delayInterval = Settings.Default.ArchiveAssistantDelayStart;
            System.Diagnostics.Trace.WriteLine(string.Format("DelayStart: Delayed start detected with an interval of {0} seconds", Settings.Default.ArchiveAssistantDelayStart.TotalSeconds), traceCat);
            System.Threading.Thread.Sleep(Settings.Default.ArchiveAssistantDelayStart);
        }
        
        private void Start(bool internalRestart = false)
        {
            System.Diagnostics.Trace.WriteLine("Start: >>", traceCat);

            if (!internalRestart)
            {
                System.Diagnostics.Trace.WriteLine("Start: Checking for Delay Start", traceCat);
                DelayStart();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Start: Delay start ignored", traceCat);
            }

            // Initialize fills initData. The store exclusions setting is then cleared and saved
            // before any run starts.
            this.Initialize();

            Settings.Default.ArchiveAssistantStoreExclusions = string.Empty;
            Settings.Default.Save();

            System.Diagnostics.Trace.WriteLine("Start: Initialized client proxy....", traceCat);

            if (this.initData == null)
            {
                System.Diagnostics.Trace.WriteLine("Start: Initializing returned null settings. Exiting. <<", traceCat);
                return;
            }

            // When the server reports pause enabled, Start returns without creating a run.
            // Otherwise the pause flag is cleared so that a later Pause starts a new timer. The
            // timer itself is disposed only by StopPauseTimer.
            if (!this.initData.ImportSettings.PauseEnabled)
            {
                this.IsPauseTimerStarted = false;
            }
            else
            {
                return;
            }

            // Reimport takes priority over the archival type: the local total and state are reset,
            // the reimport run is started, and this thread waits on FinishWaitHandle, which the
            // reimport sets from SetLocalCompletion. The server flag is then reset and init data
            // is fetched again, but this call returns without starting a OneTime or OnGoing run.
            if (this.initData.ImportSettings.ReImportEnabled)
            {
                System.Diagnostics.Trace.WriteLine("Start: Reimport detected....starting resetting properties process", traceCat);
                Settings.Default.ArchiveAssistantTotalImported = 0;
                Settings.Default.ArchiveAssistantState = ArchiveAssistantState.RunningReImport;
                Settings.Default.Save();

                this.aaBase = ArchiveAssistantReImport.CreateInstance(this.archivingCoordinator, this);
                aaBase.Start();

                ArchiveAssistantReImport reimportBase = this.aaBase as ArchiveAssistantReImport;
                reimportBase.FinishWaitHandle.WaitOne(); // waits until the reimport finishes, then it will continue below

                System.Diagnostics.Trace.WriteLine("CheckReImport: Reimport completed....resetting reimport on server", traceCat);
                StatusCoordinator.Instance.ResetReimport();

                System.Diagnostics.Trace.WriteLine("Start: Reimport completed....reinitializating <<", traceCat);

                this.initData = this.archivingCoordinator.ClientProxyArchiveAssistant
                    .Initialize(true, null) as ArchiveAssistantInitData;
                System.Diagnostics.Trace.WriteLine("Start: Completed <<", traceCat);
                return;
            }

            // Archival types other than OneTime and OnGoing match no case and start nothing.
            switch ((ArchiveAssistant_ArchivalType)this.initData.ImportSettings.ArchivalType)
            {                
                case ArchiveAssistant_ArchivalType.OneTime:

                    // The saved state decides between resuming and starting fresh.
                    // CompletedOneTime exits and RunningOneTime resumes with the saved count.
                    // Idle, RunningOnGoing or CompletedReImport start over with the count zeroed
                    // and the start date stamped. Any other saved state, such as Paused, falls
                    // through unchanged and keeps its count.
                    switch (Settings.Default.ArchiveAssistantState)
                    {
                        case ArchiveAssistantState.CompletedOneTime:
                            // Simply exit !! done !!
                            if (!this.initData.ImportSettings.ReImportEnabled)
                            {
                                 System.Diagnostics.Trace.WriteLine("Start: Previous process completed and no reimport signalled....exiting <<", traceCat);
                                return;
                            }
                            System.Diagnostics.Trace.WriteLine("Start: Previous process completed but reimport signalled", traceCat);
                            break;
                        case ArchiveAssistantState.RunningOneTime:
                            System.Diagnostics.Trace.WriteLine("Start: Previous process unfinished, enabling resume OneTime import", traceCat);
                            break;
                        case ArchiveAssistantState.Idle:
                        case ArchiveAssistantState.RunningOnGoing:
                        case ArchiveAssistantState.CompletedReImport:
                            System.Diagnostics.Trace.WriteLine("Start: New OneTime import detected", traceCat);
                            this.SavePropertiesState(ArchiveAssistantState.RunningOneTime, true, true);
                            break;
                    }

                    // The OneTime run is not started here. The scheduler starts and stops it
                    // inside its time windows, and it keeps looping because Start is called
                    // without oneTime.
                    this.aaBase = ArchiveAssistantOneTime.CreateInstance(this.archivingCoordinator, this);
                    this.scheduler = new ArchiveAssistantScheduler(this.archivingCoordinator, this.aaBase);
                    System.Diagnostics.Trace.WriteLine("Start: Starting scheduler for OneTime import", traceCat);
                    this.scheduler.Start();

                    break;
                case ArchiveAssistant_ArchivalType.OnGoing:
                    // Only a switch into OnGoing resets the count and start date. An OnGoing run
                    // already recorded resumes with its count, since OnGoing never writes a
                    // completed state locally.
                    if (Settings.Default.ArchiveAssistantState != ArchiveAssistantState.RunningOnGoing)
                    {
                        System.Diagnostics.Trace.WriteLine("Start: New Ongoing archival detected", traceCat);
                        this.SavePropertiesState(ArchiveAssistantState.RunningOnGoing, true, true);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Start: Resuming previous ongoing archival", traceCat);
                    }
                   
                    // Started at once. The OnGoing run repeats itself on its own timer, so no
                    // scheduler is created.
                    this.aaBase = ArchiveAssistantOnGoing.CreateInstance(this.archivingCoordinator, this);
                    this.aaBase.Start();
                    break;
            }

            System.Diagnostics.Trace.WriteLine("Start: Completed <<", traceCat);

        }

        /// <summary>
        /// reset zeros the local total imported count and startDate stamps the local time. The
        /// state is always written, and everything is saved in one Save call.
        /// </summary>
        private void SavePropertiesState(ArchiveAssistantState state, bool reset = false, bool startDate = false)
        {
            if (reset)
            {
                Settings.Default.ArchiveAssistantTotalImported = 0;
            }

            if (startDate)
            {
                Settings.Default.ArchiveAssistantStartDate = DateTime.Now;
            }

            Settings.Default.ArchiveAssistantState = state;
            Settings.Default.Save();
        }

        /// <summary>
        /// At most one timer runs: a second Pause while the flag is set only traces.
        /// </summary>
        private void StartPauseTimer()
        {
            if (IsPauseTimerStarted)
            {
                System.Diagnostics.Trace.WriteLine(string.Format(" Pause instruction detected. Timer already started"), traceCat);
                return;
            }

            IsPauseTimerStarted = true;
            System.Diagnostics.Trace.WriteLine(string.Format(" Pause instruction detected. Starting timer with an interval of {0} seconds", Settings.Default.ArchiveAssistantPauseInterval.TotalSeconds), traceCat);

            TimeSpan interval = Settings.Default.ArchiveAssistantPauseInterval;

            // The first tick fires after one interval and repeats every interval. It only
            // refreshes init data and never resumes archiving itself; a refused handshake is
            // traced as it is on start.
            this.pauseTimer = new System.Threading.Timer(
             (obj) => ErrorCatcher.WrapAndUpdateStatus(() =>
             {
                 this.initData = this.archivingCoordinator.ClientProxyArchiveAssistant
                        .Initialize(true, null) as ArchiveAssistantInitData;
             }, traceCat)(),
             null,
             interval,
             interval);
        }

        /// <summary>
        /// Direct cast: a null reply stays null and is handled in Start, while a reply of another
        /// type throws InvalidCastException.
        /// </summary>
        private void Initialize()
        {
            this.initData = (BradaTro.Web.Services.Base.ArchiveAssistantInitData)this.archivingCoordinator.ClientProxy.Initialize(null);
        }
        
    }
}
