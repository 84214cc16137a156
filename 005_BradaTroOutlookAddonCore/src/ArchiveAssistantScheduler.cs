/*
 * Drives a run inside weekly time windows taken from the server schedule. Start launches Process
 * on a long-running task. Each loop refreshes settings, gets the start and stop delays of the next
 * window from GetNextScheduledTask, arms a stop timer, and waits on stopProcessEvent until the
 * start delay runs out. It then starts the run and waits for the event, which StopSchedule sets at
 * the window's end and Stop sets on request. After a Stop, Process returns; otherwise it stops a
 * pass that is still running and computes the next window.
 */
using BradaTro.Archiving.Core.Common;
using BradaTro.Outlook.Addon;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantScheduler : IScheduler<SchedulerData>, IDisposable
    {
        const string traceCat = constants.Outlook_Addon_ArchiveAssistant_Scheduler;
        protected BradaTro.Web.Services.Base.ArchiveAssistantInitData initData;
        /// <summary>
        /// Recreated each time Process begins. Stop and StopSchedule set it, and Process resets it
        /// after each window.
        /// </summary>
        private System.Threading.ManualResetEvent stopProcessEvent;        
        private ArchivingCoordinator archivingCoordinator;
        private ArchiveAssistantBase archiveAssistantBase;
        private bool isStopped;
        /// <summary>
        /// Set when a window's end fires. It tells Process that a Stopped run came from the
        /// schedule and may be returned to Idle.
        /// </summary>
        private bool isStoppedByTimeout;
        private System.Threading.Timer stopTimer;
        private bool isDisposed;

        protected ArchiveAssistantScheduler()
        {

        }

        /// <summary>
        /// Fetches init data at once, so construction throws when no init data comes back.
        /// </summary>
        public ArchiveAssistantScheduler(ArchivingCoordinator archivingCoordinator, ArchiveAssistantBase archiveAssistantBase)
        {
            this.Initialize(archivingCoordinator, archiveAssistantBase);
        }

        /// <summary>
        /// isStopped is cleared before the task starts, so a scheduler that was stopped earlier can
        /// run again. With oneTime true, Process handles one window and exits; the manager passes
        /// nothing, so it loops.
        /// </summary>
        public void Start(bool oneTime = false)
        {
            this.isStopped = false;
            System.Threading.Tasks.Task.Factory.StartNew(ErrorCatcher.WrapAndUpdateStatus(() =>
                    {
                        this.Process(oneTime);
                    }, traceCat), System.Threading.CancellationToken.None,
                  System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Relies on Process having already created stopProcessEvent. Setting the event wakes the
        /// waiting loop, and isStopped makes Process return instead of scheduling again.
        /// </summary>
        public void Stop()
        {
            this.isStopped = true;
            this.stopProcessEvent.Set();
        }

        /// <summary>
        /// gets the next scheduled task detail. Does not check for days less than the current day or if current day was in schedule it ignores time
        /// </summary>
        public SchedulerData GetNextScheduledTask(bool exitOnFirstDayFound = false)
        {
            // Settings come from the server on every call, the recursive call included.
            this.ReinitializeSettings();

            SchedulerData data = null;
            
            short firstRun = 0;
            short scheduleDayCounter = 0;

            bool stop = false;
            
            // firstRun is today's weekday as a number, from Sunday 0 to Saturday 6.
            firstRun = (short)DateTime.Now.DayOfWeek;
            scheduleDayCounter = 0;
            if (initData.ImportSettings.Schedule.Days == null ||
                initData.ImportSettings.Schedule.Days.Length == 0)
            {
                System.Diagnostics.Trace.WriteLine("No valid days in schedule was provided");
                return null;
            }

            // The first pass checks today and the next five days. The recursive pass, with
            // exitOnFirstDayFound, checks one more day. Values of 7 or more wrap back to Sunday.
            for (short i = (short)(firstRun); i < (6 + firstRun + (exitOnFirstDayFound ? 1 : 0)); i++)
            {
                // Walk through the next days starting from today.
                if (i >= 7)
                {
                    scheduleDayCounter = (short)(i - 7);
                }
                else
                {
                    scheduleDayCounter = i;
                }

                if (initData.ImportSettings.Schedule.Days.Contains((DayOfWeek)scheduleDayCounter)) // Get the first day of schedule
                {
                    // For today, while the end time is still ahead, the window is today's start to
                    // end, or midnight to end when start is not before end. Once the end time has
                    // passed, today is kept only when start is not before end, and then the window
                    // runs from start to 23:59:59.
                    if (scheduleDayCounter == firstRun)
                    {
                        if (this.GetCurrentTimeOfDay() < initData.ImportSettings.Schedule.EndDate.TimeOfDay) // We only need to consider today if its time is not yet elapsed
                        {
                            if (initData.ImportSettings.Schedule.StartDate.TimeOfDay >= initData.ImportSettings.Schedule.EndDate.TimeOfDay)
                            {
                                data = this.SetEarliestScheduledDate((short)(i - firstRun), new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0), initData.ImportSettings.Schedule.EndDate);
                                break;
                            }
                            else
                            {
                                data = this.SetEarliestScheduledDate((short)(i - firstRun), initData.ImportSettings.Schedule.StartDate, initData.ImportSettings.Schedule.EndDate);
                                break;
                            }
                        }
                        else
                        {
                            // Check if time of day of start is greater than end time
                            if (initData.ImportSettings.Schedule.StartDate.TimeOfDay >= initData.ImportSettings.Schedule.EndDate.TimeOfDay)
                            {
                                data = this.SetEarliestScheduledDate((short)(i - firstRun), initData.ImportSettings.Schedule.StartDate,
                                    new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59));
                                break;
                            }
                            else
                            {
                                // What to do if there is no task today?, find the next day - no need to get the GetNowDate, since we know its a forward iteration
                                if (exitOnFirstDayFound)
                                {
                                    // Only on the second pass is today reused a week ahead. There
                                    // is no break, so a later matching day in the same pass
                                    // replaces it.
                                    data = this.SetEarliestScheduledDate((short)(i - firstRun + 7), 
                                        initData.ImportSettings.Schedule.StartDate,
                                        initData.ImportSettings.Schedule.EndDate);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For later days, start not before end gives a window from midnight to the
                        // end time of that day; otherwise the window runs from start to end.
                        if (initData.ImportSettings.Schedule.StartDate.TimeOfDay >= initData.ImportSettings.Schedule.EndDate.TimeOfDay)
                        {
                            data = this.SetEarliestScheduledDate((short)(i - firstRun), new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0), initData.ImportSettings.Schedule.EndDate);
                            break;
                        }
                        else
                        {
                            data = this.SetEarliestScheduledDate((short)(i - firstRun), initData.ImportSettings.Schedule.StartDate, initData.ImportSettings.Schedule.EndDate);
                            break;
                        }
                    }
                }
            }

            // Example: on Wednesday at 14:00 with Days {Wednesday} and a 09:00 to 13:00 window,
            // the first pass finds nothing and the second sets next Wednesday 09:00 (offset 7).
            // With Days {Monday, Wednesday}, the first pass stops at i = 8, which is Monday at
            // offset 5.
            if (data == null)
            {
                data = this.GetNextScheduledTask(true);
            }

            return data;
        }

        /// <summary>
        /// Gets the Time of Day of the selected DateTime
        /// </summary>
        /// <returns></returns>
        public virtual TimeSpan GetCurrentTimeOfDay()
        {
            return DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Gets the current time this was created to support testing 
        /// since we cannot simulate a datetime.now
        /// </summary>
        /// <returns>The current time.</returns>
        public virtual DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        // Reinitialize settings
        public virtual void ReinitializeSettings()
        {
            this.initData = this.archivingCoordinator.ClientProxyArchiveAssistant
                .Initialize(true, null) as ArchiveAssistantInitData;
        }
        
        private void Process(bool oneTime)
        {
            System.Diagnostics.Trace.WriteLine("Process: Starting scheduler >>", traceCat);
            // Disposes the event from an earlier Process run before replacing it.
            if (this.stopProcessEvent != null)
            {
                this.stopProcessEvent.Dispose();
            }

            this.stopProcessEvent = new System.Threading.ManualResetEvent(false);

            do
            {
                SchedulerData data = this.GetNextScheduledTask();

                // Reset the state to idle when the stopping is triggered by the scheduler
                if (this.isStoppedByTimeout)
                {
                    if (this.archiveAssistantBase.CurrentState == ProcessState.Stopped)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format(@"Process: Resetting to idle state for next day task."), traceCat);
                        this.archiveAssistantBase.CurrentState = ProcessState.Idle;
                    }
                }

                // A null schedule ends the task with an exception.
                if (data == null)
                {
                    throw new ApplicationException("Could not parse next schedule.");
                }

                System.Diagnostics.Trace.WriteLine(string.Format("Process: Retrieved next schedule task....waiting {0} milliseconds, stopping in {1}", data.StartDueTime, data.StopDueTime), traceCat);
                // Calls StopSchedule once StopDueTime has passed. Each loop creates a new timer
                // and replaces the reference.
                this.stopTimer = new System.Threading.Timer(this.StopSchedule, null, data.StopDueTime, new TimeSpan(-1));
                // WaitOne returns false on timeout; the run then starts and the wait becomes
                // infinite (-1 ms), so the loop leaves only when the event is set. A zero start
                // delay starts the run at once, while an event set before the start delay skips
                // the run.
                while (!this.stopProcessEvent.WaitOne(data.StartDueTime))
                {
                    System.Diagnostics.Trace.WriteLine("Process: Starting relevant import process", traceCat);
                    this.archiveAssistantBase.Start();
                    
                    data.StartDueTime = TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite);
                }

                if (this.isStopped)
                {
                    System.Diagnostics.Trace.WriteLine("Process: Scheduler has been stopped possibly due to new settings", traceCat);
                    GC.KeepAlive(this.stopTimer);
                    return;
                }
                
                System.Diagnostics.Trace.WriteLine("Process: Exited scheduler loop", traceCat);

                // Reset before the next window so a stale signal does not end that window at once.
                this.stopProcessEvent.Reset();
                if (this.archiveAssistantBase.CurrentState == ProcessState.Started) // If already started we need to stop to clean up or Automatic stop when due to schedule time passed.
                {
                    System.Diagnostics.Trace.WriteLine("Process: Stopping archiving operations since schedule time elapsed <<", traceCat);
                    this.archiveAssistantBase.Stop();
                }

            } while (!oneTime);

            System.Diagnostics.Trace.WriteLine("Process: One time schedule found possibly reimport <<", traceCat);


            // KeepAlive keeps the last stop timer referenced until this point.
            GC.KeepAlive(this.stopTimer);
        }

        private void Initialize(ArchivingCoordinator archivingCoordinator, ArchiveAssistantBase archiveAssistantBase)
        {
            this.archivingCoordinator = archivingCoordinator;
            this.archiveAssistantBase = archiveAssistantBase;
            // "as" turns a reply of another type into null, which the check below reports by
            // throwing.
            this.initData = this.archivingCoordinator.ClientProxy.Initialize(null) 
                as BradaTro.Web.Services.Base.ArchiveAssistantInitData;
            if (this.initData == null)
            {
                System.Diagnostics.Trace.WriteLine("Warning: Initialization data could not be casted", traceCat);
                throw new ApplicationException("Initialization data not set");
            }
   
        }

        /// <summary>
        /// Runs on a timer thread; flags the timeout and wakes Process.
        /// </summary>
        void StopSchedule(object obj)
        {
            System.Diagnostics.Trace.WriteLine("Process: Stop schedule triggered", traceCat);
            this.isStoppedByTimeout = true;
            this.stopProcessEvent.Set();
        }

        /// <summary>
        /// Sets the earliest scheduled date for the giving start and end data
        /// </summary>
        /// <param name="scheduleDayCounter"> scheduleDayCounter </param>
        /// <param name="startDate"> DateTime when the schedule will start eg. 1/1/0001 9:00:00 AM </param>
        /// <param name="endDate">  DateTime when the schedule will end eg. 1/1/0001 1:00:00 PM </param>
        /// <returns>number of Milliseconds to start and stop</returns>        
        private SchedulerData SetEarliestScheduledDate(short scheduleDayCounter, DateTime startDate, DateTime endDate)
        {
            // Example: now Wednesday 14:00, offset 5, start 09:00, end 13:00. The start is Monday
            // 09:00, due in 4 days 19 hours; the stop is Monday 13:00, due in 4 days 23 hours.
            DateTime scheduledDay = this.GetCurrentTime().AddDays(scheduleDayCounter);
            
            // Only the hour, minute and second of startDate and endDate are used; their date part
            // is ignored.
            scheduledDay = new DateTime(scheduledDay.Year, scheduledDay.Month, scheduledDay.Day, startDate.Hour, startDate.Minute, startDate.Second);
            // Retains the end date to determine how long the process will run
            var endScheduledDate = new DateTime(scheduledDay.Year, scheduledDay.Month, scheduledDay.Day, endDate.Hour, endDate.Minute, endDate.Second);

            // A moment already past is clamped to zero, so the run starts at once or the stop
            // fires at once.
            var startDateDueDate = (scheduledDay - this.GetCurrentTime()).Ticks < 0 ? TimeSpan.FromMilliseconds(0) : scheduledDay - this.GetCurrentTime();
            var stopDateDueDate = (endScheduledDate - this.GetCurrentTime()).Ticks < 0 ? TimeSpan.FromMilliseconds(0) : endScheduledDate - this.GetCurrentTime();
            return new SchedulerData(startDateDueDate, stopDateDueDate);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Disposes the last stop timer and the event; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    if (this.stopTimer != null)
                    {
                        this.stopTimer.Dispose();
                    }

                    if (this.stopProcessEvent != null)
                    {
                        this.stopProcessEvent.Dispose();
                    }
                }

                this.isDisposed = true;
            }
        }
    }
}
