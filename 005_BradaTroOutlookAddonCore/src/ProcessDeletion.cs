/*
 * Deletes mail items whose "LANDETRO Delete On" user property has passed, on a repeating timer.
 * Start runs on a background task: it sets the state to Idle, creates and runs UpdateFlags when
 * the saved state is Updated and no instance exists, then schedules ProcessDeletes. Each tick
 * finishes a started UpdateFlags pass, opens an RDO session and walks the stores, and DoAction
 * deletes matching items through DeleteMailItem. CurrentState is shared with the Maintenance base;
 * when it reads Stopped, the loop ends, the timer is disposed and stopWaitHandle is signalled.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides a singleton that processes local deletes
    /// </summary>
    public class ProcessDeletion : Maintenance
    {
        /// <summary>
        /// Singleton slot filled only by CreateInstance; GetInstance returns null until that has
        /// run.
        /// </summary>
        static ProcessDeletion INSTANCE = null;
        /// <summary>
        /// Reads LocalDeleteMode once, on the first DeleteMode access. A missing, non-numeric or
        /// undefined value falls back to dfHardDelete; for example, "abc" fails TryParse and gives
        /// hard delete.
        /// </summary>
        static Lazy<redDeleteFlags> deleteMode = new Lazy<redDeleteFlags>(() =>
        {
            int localDeleteMode;
            return int.TryParse(ConfigurationManager.AppSettings["LocalDeleteMode"], out localDeleteMode) &&
                   Enum.IsDefined(typeof (redDeleteFlags), localDeleteMode)
                       ? (redDeleteFlags) localDeleteMode
                       : redDeleteFlags.dfHardDelete;
        });

        /// <summary>
        /// Trace category for per-item deletion messages; UpdateFlags writes to the same literal
        /// category.
        /// </summary>
        public const string DeleteCat = "Outlook.Addon.Deletes";



        private Application application;
        private System.Threading.Timer timer;

        public static ProcessDeletion GetInstance()
        {
            return INSTANCE;
        }

        /// <summary>
        /// Returns the existing instance if there is one, so later calls never replace it.
        /// </summary>
        public static ProcessDeletion CreateInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new ProcessDeletion();
            }

            return INSTANCE;
        }

        public static redDeleteFlags DeleteMode { get { return deleteMode.Value; } }

        private ProcessDeletion()
        {
        }

        /// <summary>
        /// The lock covers only storing the application and queueing the task; the task body runs
        /// later on the default scheduler, after the lock is released.
        /// </summary>
        public void Start(ArchivingCoordinator archivingCoordinator)
        {
            lock(this)
            {
                this.application = archivingCoordinator.OutlookApplication;
                Task.Factory.StartNew(ErrorCatcher.Wrap(() =>
                {
                    try
                    {
                        CurrentState = ProcessState.Idle;

                        //check if update flags is still running
                        UpdateFlags updateFlags = UpdateFlags.GetInstance();
                        // Starts UpdateFlags only when settings say Updated and none exists; its
                        // Start runs synchronously on this task before the timer is created.
                        if (Properties.Settings.Default.UpdateFlagsState == UpdateFlagsState.Updated && updateFlags == null)
                        {
                            updateFlags = UpdateFlags.CreateInstance(
                                archivingCoordinator.ArchiveSettings.LocalDeletionPolicyEmails,
                                archivingCoordinator.ArchiveSettings.LocalDeletionPolicyCalendar);
                            updateFlags.Start(archivingCoordinator);
                        }

                        int dueTime;
                        // With neither setting present, the first run comes after 1800000 ms (30
                        // minutes) and then every 14400000 ms (4 hours).
                        if (!Int32.TryParse(ConfigurationManager.AppSettings["MaintenanceDueTime"], out dueTime))
                        {
                            dueTime = 1800000; //30 mins
                        }
                        int period;
                        if (!Int32.TryParse(ConfigurationManager.AppSettings["MaintenanceInterval"], out period))
                        {
                            period = 14400000; //4 hours
                        }

                        Trace.WriteLine(string.Format(">>Start Delete Maintenance process with dueTime - {0}, interval - {1} ", dueTime, period), traceCat);

                        var timerAction = ErrorCatcher.Wrap(ProcessDeletes, true, "Outlook.Addon");
                        // The timer field keeps the reference that ProcessDeletes disposes on
                        // stop; thread-pool callbacks can overlap if one run outlasts the period.
                        timer = new Timer(state => { timerAction.Invoke(); }, null, dueTime, period);

                    }
                    catch (System.Exception e)
                    {
                        Trace.WriteLine(string.Format("Error: ProcessDeletion failed with {0}", e.Message), traceCat);
                    }
                }, true, "Outlook.Addon"), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
        }

        private void ProcessDeletes()
        {
            try
            {
                Trace.WriteLine(">>ProcessDeletes - Start", traceCat);
                UpdateFlags updateFlags = UpdateFlags.GetInstance();
                // A started UpdateFlags pass is finished before this pass sets its own state to
                // Started.
                if (updateFlags != null && updateFlags.CurrentState == ProcessState.Started)
                {
                   updateFlags.Finish();
                }

                CurrentState = ProcessState.Started;

                application.UsingRdoSession(rdoSession =>
                {

                    // The state is read again inside the session because it may have become
                    // Stopped after the Started assignment above.
                    if (CurrentState != ProcessState.Stopped)
                    {
	                    Trace.WriteLine("  ProcessDeletes - Iterating Stores",traceCat);
                        rdoSession.Stores.UsingComObject(IterateStores);
                        Trace.WriteLine("<<ProcessDeletes - Finished Iterating Stores",traceCat);
                     }

                    // Stopped disposes the timer so no further ticks occur and releases stop
                    // waiters; otherwise finishedWaitHandle is set and the state returns to Idle
                    // for the next tick.
                    if (CurrentState == ProcessState.Stopped)
                    {
                        timer.Dispose();
                        stopWaitHandle.Set();
						Trace.WriteLine("<<ProcessDeletes - Stopped",traceCat);
                    }
                    else
                    {
                        finishedWaitHandle.Set();
                        CurrentState = ProcessState.Idle;
                    }
                });
            }
            catch (System.Exception e)
            {
                // On failure, both handles are set so no waiter stays blocked, and the error is
                // only traced.
                stopWaitHandle.Set();
                finishedWaitHandle.Set();
                Trace.WriteLine(string.Format("Error: ProcessDeletes failed with {0}", e.Message), traceCat);
            }
        }


        protected override void DoAction(RDOItems items)
        {
            try
            {
                // The restriction selects items whose Delete On is set and earlier than the
                // current UTC time, formatted as yyyy-MM-dd HH:mm:ss; at 14:05 local in UTC+2, the
                // cutoff string ends in 12:05:00.
                string filter = string.Format("SELECT \"{1}\" FROM Folder WHERE \"{1}\" IS NOT NULL AND \"{1}\" < '{0}'",
                                              DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                                              "LANDETRO Delete On");

                //50 milliseconds is the maximum value to just pause without visible impact to UI operation;
                int delayValue = RegistryReader.Current.DelayValue.Value;
                Trace.WriteLine(string.Format("Delay Value found for email restriction [{0}]", delayValue), traceCat);

                // The callback pauses delayValue ms per item, deletes it, then returns false once
                // the state is Stopped.
                items.FindAll(filter, mailItem =>
                {
                    Thread.Sleep(delayValue);
                    
                    Trace.WriteLine(string.Format("Email with subject \"{0}\" deleted.", mailItem.Subject), DeleteCat);
                    DeleteMailItem(mailItem);
                    return CurrentState != ProcessState.Stopped;
                });
            }
            //This is only expected, and happens with the softdelete (reversible) option;
            //It just means that no email updated with delete flag, and then none can be deleted;
            catch (ArgumentException e)
            {
               // An ArgumentException whose message contains "Unknown property name" is ignored
               // silently; other ArgumentExceptions are traced; other exception types propagate to
               // ProcessDeletes.
               if (!e.Message.Contains("Unknown property name"))
	           {
		          Trace.WriteLine(string.Format("Error: Process Deletion failed: {0}",e),traceCat);
                }
            }
        }

        /// <summary>
        /// Tries the configured mode first and steps down after each failure: hard, then soft, then
        /// move to Deleted Items. The third failure rethrows; for example, three failures starting
        /// from dfHardDelete throw from dfMoveToDeletedItems. A mode the switch does not list is
        /// retried unchanged.
        /// </summary>
        public static void DeleteMailItem(RDOMail mailItem)
        {
            //try with default or configured mode first, fall back to lesser default modes
            var deleteMode = ProcessDeletion.DeleteMode;
            const int maxAttempts = 3;
            // attempt grows only in the catch; a successful Delete leaves the loop through break.
            for (int attempt = 0; attempt < maxAttempts; )
            {
                try
                {
                    Trace.WriteLine(string.Format("Deleting using {0} mode",deleteMode.ToString()),DeleteCat);
                    mailItem.Delete(deleteMode);
                    break;
                }
                catch (System.Exception e)
                {
                    attempt++;
                    if (attempt >= maxAttempts) throw;
                    Trace.WriteLine(string.Format("warning: Could not delete using {0} with {1}",deleteMode.ToString(),e.ToString()),DeleteCat);
                    switch (deleteMode)
                    {
                        case redDeleteFlags.dfHardDelete: deleteMode = redDeleteFlags.dfSoftDelete; break;
                        case redDeleteFlags.dfSoftDelete: deleteMode = redDeleteFlags.dfMoveToDeletedItems; break;
                    }
                }
            }
        }
    }
}
