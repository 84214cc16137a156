/*
 * Runs an archiving pass for a caller-supplied list of entries on a thread from the given
 * TaskFactory, reusing the ArchivingOperation pipeline and overriding its hooks. Start registers
 * the operation in the coordinator's BackgroundArchivingOperations collection and then queues
 * RunBackground. RunBackground opens an RDO session, tests the connection, processes the entries
 * and deregisters in its finally block. The progress hooks poll the archive assistant manager and
 * throw ArchiveAssistantStoppedException on Stopped or Paused, which unwinds the pipeline back to
 * RunBackground. Each local state update increments UncommittedImports; ReportCompletion adds the
 * successful count to the saved settings total and resets the counter, and removal from the
 * collection adds any count still left.
 */
#region Using Directives

using System;
using System.IO;
using BradaTro.Hash;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using BradaTro.Outlook.Addon.Core.Properties;
using Redemption;
using BradaTro.Web.Services.Base;

#endregion

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Contains the logic for the Background Archiving Operation.
    /// </summary>
    public class BackgroundArchivingOperation : ArchivingOperation
    {
        #region Constants

        /// <summary>
        /// Trace category used by every Trace.WriteLine call in this class.
        /// </summary>
        private const string traceCat = "Outlook.Addon.BackgroundArchivingOperation";

        #endregion

        #region Fields

        /// <summary>
        /// Supplied by the constructor; Start queues RunBackground on it, so this factory's
        /// scheduler decides which thread runs the operation.
        /// </summary>
        private TaskFactory factory;

        private string currentMailboxID;

        /// <summary>
        /// Archive Assistant manager class that is associated to the individual archive assistant operation.
        /// </summary>
        private ArchiveAssistantManager archiveAssistantManager;

        /// <summary>
        /// Archive Assistant ArchiveAssistantInitData fetched from the server has additional settings stored here
        /// that are not available to the Base ArchiveAssistantInitData class.
        /// </summary>
        private ArchiveAssistantInitData initData;

        #endregion

        #region Properties

        /// <summary>
        /// Counter for local actions executed as part of the Archive Assistant tasks such as deleting archived or removing from home messages.
        /// </summary>
        public long UncommittedImports { get; set; }

        /// <summary>
        /// Gets the archive assistant manager used to track the activity of this archiving operation.
        /// </summary>
        /// <value>The ArchiveAssistantManager instance.</value>
        public ArchiveAssistantManager ArchiveAssistantManager
        {
            get
            {
                // With no manager given to the constructor the field stays null, so every read
                // falls back to the instance returned by GetInstance.
                if (this.archiveAssistantManager == null)
                    return ArchiveAssistantManager.GetInstance();

                return this.archiveAssistantManager;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundArchivingOperation"/> class.
        /// </summary>
        /// <param name="archivingCoordinator">The archiving coordinator.</param>
        /// <param name="importSettings">ArchiveAssistantInitData</param>
        /// <param name="archiveManager">Archive Assistant manager instance to log messages to.</param>
        /// <param name="factory">Background thread.</param>
        /// <param name="targetMailbox">The target mailbox.</param>
        /// <param name="targetFolderPath">The target folder path.</param>
        public BackgroundArchivingOperation(ArchivingCoordinator archivingCoordinator,
            ArchiveAssistantInitData importSettings, ArchiveAssistantManager archiveManager, TaskFactory factory,
            Mailbox targetMailbox = null, string targetFolderPath = null)
            : base(archivingCoordinator, targetMailbox, targetFolderPath)
        {
            // A null archiveManager leaves the field null, which makes the ArchiveAssistantManager
            // property use the shared instance.
            if (archiveManager != null)
                this.archiveAssistantManager = archiveManager;

            // Stored as given; UpdateLocalState reads its ImportSettings and ReportCompletion
            // reads its CurrentUserMailbox, so it must be non-null before either hook runs.
            this.initData = importSettings;

            this.factory = factory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts background archiving using the list of archiving entries provided.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries.</param>
        public Task Start(IList<ArchivingEntry> archivingEntries)
        {
            // Stays null only if StartNew throws, and that path rethrows, so a normal return
            // always hands back the queued task.
            Task task = null;
            // The entries are appended before the task is queued, so RunBackground already sees
            // them in the inherited list.
            this.ArchivingEntries.AddRange(archivingEntries);

            System.Diagnostics.Trace.WriteLine("Background Archiving operation started.", traceCat);

            // Registration comes before queuing, so the collection counts this operation as active
            // even before its thread starts; RunBackground's finally block removes it.
            this.ArchivingCoordinator.BackgroundArchivingOperations.Add(this);
            try
            {
                task = this.factory.StartNew(ErrorCatcher.Wrap(RunBackground, true, "Outlook.Addon"));
            }
            catch (Exception)
            {
                // If queuing fails, RunBackground never runs and its finally never removes the
                // operation, so the registration is undone here before rethrowing.
                this.ArchivingCoordinator.BackgroundArchivingOperations.Remove(this);
                throw;
            }

            return task;
        }

        /// <summary>
        /// Background runs skip the RBAC permission check entirely.
        /// </summary>
        protected override void CheckRBACPermissions(ArchivingEntry archivingEntry, InitialisationData initializationData){}

        /// <summary>
        /// Always true, so the base pipeline applies local state updates to every archived item in
        /// a background run.
        /// </summary>
        protected override bool IsLocalStateEnabled()
        {
            return true;
        }

        protected override void UpdateLocalState(RDOMail mailItem)
        {
            LocalDeletionPolicy deletionPolicy;
            // Items whose message class IsAppointment accepts take the calendar deletion policy;
            // all others take the general deletion policy.
            if (MessageClassHelper.IsAppointment(mailItem.MessageClass, true))
                deletionPolicy = this.ConvertDeletionPolicy(
                    this.initData.ImportSettings.DeletePolicyForCalendarItems.ArchiveAssistant_Policy,
                    this.initData.ImportSettings.DeletePolicyForCalendarItems.ArchiveAssistant_DayAmount);
            else
                deletionPolicy = this.ConvertDeletionPolicy(this.initData.ImportSettings.DeletePolicy.ArchiveAssistant_Policy,
                    this.initData.ImportSettings.DeletePolicy.ArchiveAssistant_DayAmount);

            this.UpdateLocalState(mailItem, deletionPolicy);
            // Counted once per local update; the count is committed in ReportCompletion or when
            // the collection removes this operation.
            this.UncommittedImports++;
        }

        protected override void UpdateProgressMessageHashUploading(IList<ArchivingEntry> archivingEntries)
        {
            // These stage hooks report no progress here; they only check whether the manager was
            // stopped or paused and abort the stage if so.
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        protected override void UpdateProgressMessageHashGeneration(IList<ArchivingEntry> archivingEntries)
        {
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        /// <summary>
        /// i is the running number of processed messages; the trace line is written before the
        /// state check, so the last processed message is logged even when the run is then aborted.
        /// </summary>
        protected override void UpdateProgressCounter(double i, string type)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("Processed {0} for message {1}", type, i.ToString()), traceCat);
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        protected override void UpdateProgressMessageContentGeneration(IList<ArchivingEntry> archivingEntries)
        {
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        protected override void UpdateProgressMessageContentUploading(IList<ArchivingEntry> archivingEntries)
        {
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        protected override void ReportCompletion()
        {
            var archivingEntriesSuccessfulCount = this.ArchivingEntriesSuccessful.Count;
            System.Diagnostics.Trace.WriteLine(
                string.Format("ReportCompletion, completed with {0} archived", archivingEntriesSuccessfulCount), traceCat);
            // Adds the successful entry count to the persisted total and saves at once, so the
            // figure survives even if the run is then stopped.
            Settings.Default.ArchiveAssistantTotalImported += this.ArchivingEntriesSuccessful.Count;
            Settings.Default.Save();
            StatusCoordinator.Instance.UpdateStatus(
                new User(this.initData.CurrentUserMailbox.MailboxID, this.initData.CurrentUserMailbox.DisplayName,
                    Settings.Default.ArchiveAssistantTotalImported), false, null);
            // Reset after committing so that Remove does not add the same updates to the saved
            // total a second time.
            this.UncommittedImports = 0;
            // Checked after saving, so a stop or pause still leaves this batch's counts recorded.
            if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped ||
                this.ArchiveAssistantManager.CurrentState == ProcessState.Paused)
                throw new ArchiveAssistantStoppedException();
        }

        protected override void TestClientConnection()
        {
            // The connection test runs through RetryableFunction.ExecuteNew with this operation as
            // its context.
            RetryableFunction.ExecuteNew(this, () =>
            {
                ArchivingCoordinator.ClientProxy.TestConnection(this.ProgressDialog);

            });
        }

        protected override void RunBackground()
        {
            Trace.WriteLine("Archiving operation running on background thread.", traceCat);
            // Both try blocks together keep any exception from escaping the task: the inner
            // catches handle pause and stop, the outer catch traces everything else, and the outer
            // finally always deregisters.
            try
            {
                try
                {
                    this.ArchivingCoordinator.OutlookApplication.UsingRdoSession(rdoSession =>
                    {
                        // The session is only valid inside the UsingRdoSession callback, so it is
                        // exposed to the pipeline here and cleared in the inner finally.
                        this.RDOSession = rdoSession;
                        try
                        {
                            try
                            {
                                Trace.WriteLine("Testing client connection.", traceCat);
                                this.TestClientConnection();
                                Trace.WriteLine("Processing archiving entries.", traceCat);
                                this.ProcessArchivingEntries();
                            }
                            catch (ArchiveAssistantPausedException)
                            {
                                System.Diagnostics.Trace.WriteLine("Pause instruction found, stopping all current threads.",
                                    traceCat);
                                // Stop(-1) ends the current threads and Init then reinitialises
                                // the manager, which the trace messages describe as starting the
                                // pause timer.
                                this.ArchiveAssistantManager.Stop(-1);
                                System.Diagnostics.Trace.WriteLine(
                                    "All threads terminated, reinitializing archive assistant manager to initiate pause timer.",
                                    traceCat);
                                this.ArchiveAssistantManager.Init();
                            }
                            catch (ArchiveAssistantStoppedException)
                            {
                                // A stop is an expected outcome, so it is only traced and not
                                // reported as a failure.
                                System.Diagnostics.Trace.WriteLine("Archive operation stopped.", traceCat);
                            }
                        }
                        finally
                        {
                            // Cleared so nothing uses the session after UsingRdoSession has
                            // released it.
                            this.RDOSession = null;
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any other failure, including connection test errors, is traced and swallowed
                    // here rather than faulting the task.
                    Trace.WriteLine(string.Format("Archiving operation failed with {0}.", ex.ToString()), traceCat);
                }
            }
            finally
            {
                // Removing the operation also commits any UncommittedImports left over from an
                // aborted run to the saved total.
                this.ArchivingCoordinator.BackgroundArchivingOperations.Remove(this);
                Trace.WriteLine("Archiving operation concluded.", traceCat);
            }
        }

        protected override void UploadMessageContent()
        {
            var archivingEntriesForMessageContentUploading =
                           this.ArchivingEntriesForMessageContentUploading;

            // With nothing to upload the method returns before any state check or trace output.
            if (!archivingEntriesForMessageContentUploading.Any())
                return;

            this.UpdateProgressMessageContentUploading(archivingEntriesForMessageContentUploading);

            Trace.WriteLine(
                string.Format("Uploading message content for {0} messages...", archivingEntriesForMessageContentUploading.Count),
                traceCat);

            // Entries that UploadMessageContentStream chooses to batch collect here; the batch
            // size and counter i are passed by ref so both calls keep one shared tally.
            IList<ArchivingEntry> archivingEntriesForCumulativeUploading = new List<ArchivingEntry>();
            var aggregatedUploadSizeMB = 0;

            var i = 0.0;
            foreach (var archivingEntry in archivingEntriesForMessageContentUploading)
            {
                // Only Stopped is checked per entry here; a pause is still caught by
                // UpdateProgressCounter, which throws on Paused as well.
                if (this.ArchiveAssistantManager.CurrentState == ProcessState.Stopped)
                    throw new ArchiveAssistantStoppedException();

                Stream messageContentStream;
                if (TryCreateMessageContentStream(archivingEntry, true, out messageContentStream))
                {
                    using (messageContentStream)
                    {
                        UploadMessageContentStream(archivingEntry, messageContentStream,
                            archivingEntriesForCumulativeUploading, ref aggregatedUploadSizeMB, ref i);
                    }
                }
                else{
                    // When no stream can be created the entry is still counted, so the progress
                    // count covers every entry in the list.
                    i++;
                    UpdateProgressCounter(i, "Upload Message Content");
                }
            }

            // Entries still held in the batch after the loop are uploaded in one final cumulative
            // call.
            if (archivingEntriesForCumulativeUploading.Any())
                this.UploadMessageContentCumulativeInner(archivingEntriesForCumulativeUploading, ref i);
        }

        /// <summary>
        /// Converts the Archive Assistant deletion policy of Advanced Assistant to Online Addon deletion policy.
        /// </summary>
        /// <param name="serverDeletionPolicy">Deletion policy from the Archive Assistant.</param>
        /// <param name="deleteAfterDays">Day settings if it was specified by the Archive Assistant.</param>
        /// <returns>Returns a new LocalDeletionPolicy object mapped from the settings from the Archive Assistant.</returns>
        private LocalDeletionPolicy ConvertDeletionPolicy(ArchiveAssistant_DeletionPolicyType serverDeletionPolicy,
            int deleteAfterDays)
        {
            // Starts as DeleteNever, so any server value not matched below keeps that policy;
            // DeleteAfter is copied whatever the policy, e.g. DeleteImmediately with 30 yields
            // DeleteImmediately with DeleteAfter 30.
            var resultLocalPolicy = new LocalDeletionPolicy
            {
                DeletionPolicy = DeletionPolicies.DeleteNever,
                DeleteAfter = deleteAfterDays
            };

            switch (serverDeletionPolicy)
            {
                case ArchiveAssistant_DeletionPolicyType.DeleteAfterDays:
                    resultLocalPolicy.DeletionPolicy = DeletionPolicies.DeleteAfterDays;
                    break;
                case ArchiveAssistant_DeletionPolicyType.DeleteImmediately:
                    resultLocalPolicy.DeletionPolicy = DeletionPolicies.DeleteImmediately;
                    break;
                case ArchiveAssistant_DeletionPolicyType.DeleteNever:
                    resultLocalPolicy.DeletionPolicy = DeletionPolicies.DeleteNever;
                    break;
            }

            return resultLocalPolicy;
        }
        #endregion
    }
}
