namespace BradaTro.Outlook.Addon.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using BradaTro.Hash;
    using BradaTro.Outlook.Addon.Core.Properties;

    using BradaTro.Web.Services.Base;

    using Redemption;

    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Provides core operations for the different archiving types.
    /// </summary>
    public abstract class ArchivingOperation
    {
        /// <summary>
        /// The trace category.
        /// </summary>
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// The trace category for the status outputs.
        /// </summary>
        private const string traceCatStatus = "Outlook.Addon.Status";

        /// <summary>
        /// The trace category for the processing message.
        /// </summary>
        private const string traceCatProcessing = "Outlook.Addon.Processing";

        /// <summary>
        /// The weight ratio of message content chunks relative to all the chunks that are uploaded.
        /// </summary>
        private const double MessageContentUploadChunksWeightRatio = 0.9;

        /// <summary>
        /// Gets the maximum number of messages that can be uploaded in one message hash upload operation.
        /// </summary>
        /// <value>The maximum number of message hash uploads.</value>
        private static int MessageHashUploadCountMax
        {
            get
            {
                return Settings.Default.MessageHashUploadCountMax;
            }
        }

        /// <summary>
        /// Gets the maximum number of messages that can be uploaded in one message content operation.
        /// </summary>
        /// <value>The maximum number of message content uploads.</value>
        private static int MessageContentUploadCountMax
        {
            get
            {
                return Settings.Default.MessageContentUploadCountMax;
            }
        }

        /// <summary>
        /// Gets the minimum allowed size, in bytes, for a message content upload chunk.
        /// </summary>
        /// <value>The minimum allowed  upload chunk size.</value>
        private static int MessageContentUploadChunkSizeMin
        {
            get
            {
                return Settings.Default.MessageContentUploadChunkSizeMin;
            }
        }

        /// <summary>
        /// Gets the maximum allowed size, in bytes, for a message content upload chunk.
        /// </summary>
        /// <value>The maximum allowed upload chunk size.</value>
        private static int MessageContentUploadChunkSizeMax
        {
            get
            {
                return Settings.Default.MessageContentUploadChunkSizeMax;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to output verbose debugging information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to output verbose debugging information; otherwise, <c>false</c>.
        /// </value>
        private static bool VerboseDebugging
        {
            get
            {
                return Settings.Default.ArchiveAssistantVerboseDebugging;
            }
        }

        /// <summary>
        /// Gets the <see cref="ArchivingCoordinator"/> used by this <see cref="ArchivingOperation"/>.
        /// </summary>
        /// <value>The <see cref="ArchivingCoordinator"/>.</value>
        public ArchivingCoordinator ArchivingCoordinator { get; private set; }

        /// <summary>
        /// Gets the <see cref="BradaTro.Outlook.Addon.Core.FolderPathResolver"/> used by this <see cref="ArchivingOperation"/>.
        /// </summary>
        /// <value>The <see cref="FolderPathResolver"/>.</value>
        public FolderPathResolver FolderPathResolver
        {
            get
            {
                return this.ArchivingCoordinator.FolderPathResolver;
            }
        }

        /// <summary>
        /// Gets the <see cref="BradaTro.Outlook.Addon.Core.StoreManager"/> used by this <see cref="ArchivingOperation"/>.
        /// </summary>
        /// <value>The <see cref="StoreManager"/>.</value>
        public StoreManager StoreManager
        {
            get
            {
                return this.ArchivingCoordinator.StoreManager;
            }
        }

        /// <summary>
        /// Gets the <see cref="BradaTro.Outlook.Addon.Core.MessageHashGenerator"/> used by this <see cref="ArchivingOperation"/>.
        /// </summary>
        /// <value>The <see cref="MessageHashGenerator"/>.</value>
        public MessageHashGenerator MessageHashGenerator
        {
            get
            {
                return this.ArchivingCoordinator.MessageHashGenerator;
            }
        }

        /// <summary>
        /// Gets the target mailbox to archive to.
        /// </summary>
        /// <value>The target mailbox to archive to.</value>
        protected internal BradaTro.Web.Services.Base.Mailbox TargetMailbox { get; private set; }

        /// <summary>
        /// Gets the path to the target folder to archive to.
        /// </summary>
        /// <value>The target folder path to archive to.</value>
        protected internal string TargetFolderPath { get; private set; }

        /// <summary>
        /// Gets the progress dialog.
        /// </summary>
        /// <value>The progress dialog.</value>
        protected internal IArchiveProgressDialog ProgressDialog { get; private set; }

        /// <summary>
        /// Gets or privately sets the RDO session used by this <see cref="ArchivingOperation"/>.
        /// </summary>
        /// <value>The RDO session used by this <see cref="ArchivingOperation"/>.</value>
        protected internal RDOSession RDOSession { get; protected set; }

        /// <summary>
        /// Gets the archiving entries.
        /// </summary>
        /// <value>The archiving entries.</value>
        protected internal IList<ArchivingEntry> ArchivingEntries { get; private set; }

        /// <summary>
        /// Gets the successfully archived archiving entries.
        /// </summary>
        /// <value>The successfully archived archiving entries.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesSuccessful { get; private set; }

        /// <summary>
        /// Gets the archiving entries that caused processing errors.
        /// </summary>
        /// <value>The archiving entries with processing errors.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesWithProcessingError { get; private set; }

        /// <summary>
        /// Gets the archiving entries for message hash generation.
        /// </summary>
        /// <value>The archiving entries for message content hash generation.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesForMessageHashGeneration { get; private set; }

        /// <summary>
        /// Gets the archiving entries for message hash data uploading.
        /// </summary>
        /// <value>The archiving entries for message hash data uploading.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesForMessageHashUploading { get; private set; }

        /// <summary>
        /// Gets the archiving entries for message content generation.
        /// </summary>
        /// <value>The archiving entries for message content generation.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesForMessageContentGeneration { get; private set; }

        /// <summary>
        /// Gets the archiving entries for message content data uploading.
        /// </summary>
        /// <value>The archiving entries for message content data uploading.</value>
        protected internal IList<ArchivingEntry> ArchivingEntriesForMessageContentUploading { get; private set; }

        /// <summary>
        /// Gets the path of the temporary files subfolder.
        /// </summary>
        /// <value>The path of the temporary files subfolder.</value>
        protected internal string TempSubfolderPath { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArchivingOperation"/> class.
        /// </summary>
        /// <param name="archivingCoordinator">The <see cref="ArchivingCoordinator"/> to use for this operation.</param>
        /// <param name="targetMailbox">The target mailbox to archive to (optional).</param>
        /// <param name="targetFolderPath">The path to the target folder to archive to (optional).</param>
        protected ArchivingOperation(
            ArchivingCoordinator archivingCoordinator,
            Mailbox targetMailbox = null,
            string targetFolderPath = null)
        {
            this.ArchivingCoordinator = archivingCoordinator;
            this.TargetMailbox = targetMailbox;
            this.TargetFolderPath = targetFolderPath;

            this.ArchivingEntries = new List<ArchivingEntry>();
            this.ArchivingEntriesSuccessful = new List<ArchivingEntry>();
            this.ArchivingEntriesWithProcessingError = new List<ArchivingEntry>();
            this.ArchivingEntriesForMessageHashGeneration = new List<ArchivingEntry>();
            this.ArchivingEntriesForMessageHashUploading = new List<ArchivingEntry>();
            this.ArchivingEntriesForMessageContentGeneration = new List<ArchivingEntry>();
            this.ArchivingEntriesForMessageContentUploading = new List<ArchivingEntry>();
        }

        /// <summary>
        /// Performs debug output, if enabled in the settings, and performs string formatting, if needed.
        /// </summary>
        /// <param name="message">The message or format string.</param>
        /// <param name="parameters">The parameters for the format string (optional).</param>
        private void Debug(string message, object[] parameters = null)
        {
            if (!VerboseDebugging) return;
            if (parameters != null)
            {
                Trace.WriteLine(string.Format(message, parameters), traceCatStatus);
                return;
            }

            Trace.WriteLine(message, traceCatStatus);
        }

        /// <summary>
        /// Starts this <see cref="ArchivingOperation"/>,
        /// adding it to the <see cref="ArchivingCoordinator"/>'s collection and firing a background task.
        /// </summary>
        protected void Start()
        {
            Trace.WriteLine("Archiving operation started.", traceCat);
            // The operation is registered before the dialog is launched. If anything fails before
            // the background task starts, catch removes it again, and otherwise RunBackground's
            // finally always removes it.
            this.ArchivingCoordinator.ArchivingOperations.Add(this);

            try
            {
                // Launch the progress dialog.
                this.ProgressDialog = this.ArchivingCoordinator.DialogFactory.CreateArchiveProgressDialog();
                this.ProgressDialog.Launch();

                // Start running this operation on a threadpool thread.
                Task.Factory.StartNew(
                    ErrorCatcher.Wrap(this.RunBackground, true, ArchivingOperation.traceCat),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }
            catch
            {
                // If unable to start, remove self from operation collection.
                this.ArchivingCoordinator.ArchivingOperations.Remove(this);

                throw;
            }
        }

        /// <summary>
        /// Executes the operation asynchronously.
        /// </summary>
        protected virtual void RunBackground()
        {
            Trace.WriteLine("Archiving operation running on background thread.", ArchivingOperation.traceCat);

            try
            {
                // All MAPI work in the run, including the RDO session, happens inside this scope.
                using (new FastMapiAccess("ArchivingOperation.RunBackground"))
                {
                    var outlook = this.ArchivingCoordinator.OutlookApplication;

                    // Work within an RdoSession.
                    outlook.UsingRdoSession(rdoSession =>
                    {
                        this.RDOSession = rdoSession;
                        try
                        {
                            this.TestClientConnection();

                            // Enumerate and process messages.
                            this.EnumerateArchivingEntries();
                            this.ProcessArchivingEntries();

                            // Report success.
                            this.ProgressDialog.Retire(false);
                        }
                        catch (DialogClosedException)
                        {
                            // Abort archiving.
                        }
                        finally
                        {
                            // The session reference is cleared once the callback ends, so nothing
                            // keeps using it after UsingRdoSession has finished with it.
                            this.RDOSession = null;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Report error.
                try
                {
                    // The dialog may be null if the failure came before it was created. A closed
                    // dialog is ignored here so that error reporting cannot mask the original
                    // exception.
                    if (this.ProgressDialog != null)
                        this.ProgressDialog.ReportErrorConclusive(ex);
                }
                catch (DialogClosedException)
                {
                    // Ignore
                }
            }
            finally
            {
                this.ArchivingCoordinator.ArchivingOperations.Remove(this);
                Trace.WriteLine("Archiving operation concluded.", ArchivingOperation.traceCat);
            }
        }

        /// <summary>
        /// Contructs a dictionary of archiving messages by ID.
        /// </summary>
        /// <param name="archivingEntries">The archiving messages.</param>
        /// <returns>A dictionary of archiving messages by ID.</returns>
        protected internal static IDictionary<string, ArchivingEntry> ConstructArchivingEntriesDictionary(
            IEnumerable<ArchivingEntry> archivingEntries)
        {
            // Duplicate IDs make ToDictionary throw. IDs are compared case-sensitively.
            return archivingEntries.ToDictionary(archivingEntry => archivingEntry.ID, StringComparer.Ordinal);
        }

        /// <summary>
        /// Tests the working connection to the Client server to confirm proper operation during the archiving operation.
        /// </summary>
        protected virtual void TestClientConnection()
        {
            // Update progress.
            this.ProgressDialog.UpdateProgress(ArchiveProgressPhase.TestClient);

            // Test the connection.
            RetryableFunction.ExecuteNew(this, () => this.ArchivingCoordinator.ClientProxy.TestConnection(this.ProgressDialog));
        }

        /// <summary>
        /// Enumerates all the archiving entries.
        /// </summary>
        protected virtual void EnumerateArchivingEntries()
        {
            // Update progress.
            this.ProgressDialog.UpdateProgress(ArchiveProgressPhase.MessageEnumeration);
        }

        /// <summary>
        /// Processes the archiving entries.
        /// </summary>
        protected void ProcessArchivingEntries()
        {
            // Do the archiving entries consist only of calendar items?
            bool allCalendar = true;
            foreach (var archivingEntry in this.ArchivingEntries)
            {
                // The back reference is set before any processing step, because entries may need
                // their operation while they are being validated, hashed or uploaded.
                archivingEntry.ArchivingOperation = this; // Backreference
                // A single non-calendar entry makes allCalendar false. An empty entry list leaves
                // it true.
                allCalendar = allCalendar && archivingEntry.ItemEntryKind().Equals(EntryKind.Calendar);
            }

            try
            {
                // Perform the different processing steps for the archiving entries.
                Debug(">> ProcessArchivingEntries ");
                Debug("   Validating archiving entries");
                this.ValidateArchivingEntries();

                // For an all-calendar selection, MIME content is generated before hashing. Only
                // entries whose content was produced then go on to hash generation, and both
                // content lists are cleared. As a result, the later GenerateMessageContent and
                // UploadMessageContent calls find empty lists and return without doing anything.
                if (allCalendar)
                {
                    // Reorder the message's processing so that there are calendar items do not to be uploaded twice.
                    foreach (var item in this.ArchivingEntriesForMessageHashGeneration)
                    {
                        this.ArchivingEntriesForMessageContentGeneration.Add(item);
                    }

                    Debug("   Creating temporary subfolder ");
                    this.CreateTempSubfolder();

                    Debug("   Generating message content ");
                    this.GenerateMessageContent();

                    this.ArchivingEntriesForMessageHashGeneration.Clear();
                    foreach (var item in this.ArchivingEntriesForMessageContentUploading)
                    {
                        this.ArchivingEntriesForMessageHashGeneration.Add(item);
                    }

                    this.ArchivingEntriesForMessageContentGeneration.Clear();
                    this.ArchivingEntriesForMessageContentUploading.Clear();
                }

                Debug("   Generating message hashes ");
                this.GenerateMessageHashes();

                Debug("   Uploading message hashes ");
                this.UploadMessageHashes();

                // The all-calendar path has already created the temp subfolder before generating
                // content, so it is not created a second time here.
                if (!allCalendar)
                {
                    Debug("   Creating temporary subfolder ");

                    // Only required for regular items (yet ;)
                    this.CreateTempSubfolder();
                }

                Debug("   Generating message content ");
                this.GenerateMessageContent();

                Debug("   Uploading message content ");
                this.UploadMessageContent();

                Debug("<< Finished ");


                // Indicate completion.
                this.ReportCompletion();

                // Handle non-fatal processing errors reported in the archiving entries.
                if (this.ArchivingEntriesWithProcessingError.Any())
                {
                    throw new AggregateProcessingException(this.ArchivingEntriesWithProcessingError);
                }
            }
            catch (ArchiveAssistantStoppedException)
            {
                // Handle explicit cancellation
                throw;
            }
            finally
            {
                // The temp subfolder is removed on every exit path, including cancellation and
                // errors.
                this.DeleteTempSubfolder();
            }
        }

        /// <summary>
        /// Creates the temporary files subfolder.
        /// </summary>
        protected virtual void CreateTempSubfolder()
        {
            // No folder is created when no content will be generated. In that case
            // TempSubfolderPath stays null and DeleteTempSubfolder does nothing.
            if (!this.ArchivingEntriesForMessageContentGeneration.Any()) return;

            // Get the temp folder from the system.
            var tempFolder = System.IO.Path.GetTempPath();

            // Read the premitted subfolder name.
            var subfolderName = Settings.Default.TempSubfolderName;

            // Expand the subfolder name if it contains path templating variables (wrapped in % characters).
            if (subfolderName.Contains('%'))
                // Expand the directory, which contains templating variables.
                subfolderName = Environment.ExpandEnvironmentVariables(subfolderName);

            // Construct a randomised folder name to be used.
            var randomFolderName = PathHelper.GetRandomFolderName();

            // Combine it with the TEMP folder path.
            var tempSubfolderPath = System.IO.Path.Combine(tempFolder, subfolderName, randomFolderName);

            // Create the subfolder.
            System.IO.Directory.CreateDirectory(tempSubfolderPath);

            this.TempSubfolderPath = tempSubfolderPath;
        }

        /// <summary>
        /// Deletes the temporary files subfolder.
        /// </summary>
        protected virtual void DeleteTempSubfolder()
        {
            // When the setting keeps temp files, the path is not cleared, so the folder stays on
            // disk.
            if ((this.TempSubfolderPath != null) && Settings.Default.DeleteMimeTempFiles)
            {
                DirectoryHelper.SafeDelete(this.TempSubfolderPath, true);
                this.TempSubfolderPath = null;
            }
        }

        /// <summary>
        /// Reports completion of the archiving operation to the progress dialog.
        /// </summary>
        protected virtual void ReportCompletion()
        {
            // Update progress.
            var messagesCommitted = this.ArchivingEntriesSuccessful.Count;
            this.ProgressDialog.UpdateProgress(ArchiveProgressPhase.Completion, messagesCommitted);
        }

        /// <summary>
        /// Validates the archiving entries.
        /// </summary>
        protected virtual void ValidateArchivingEntries()
        {
            var archivingEntries = this.ArchivingEntries;

            if (!archivingEntries.Any()) return;

            foreach (var archivingEntry in this.ArchivingEntries)
            {
                try
                {
                    // Entries that pass validation are the only ones queued for hashing. Invalid
                    // calendar items are logged and skipped without being recorded as processing
                    // errors, so they do not make the run fail.
                    archivingEntry.VerifyEntryValidity(isThorough: true);
                    this.ArchivingEntriesForMessageHashGeneration.Add(archivingEntry);
                }
                catch (CalendarInvalidException invalidEx)
                {
                    Trace.WriteLine(string.Format("Skipped item with [{0}]", invalidEx.Message), traceCatProcessing);
                }
                catch (Exception ex)
                {
                    // Record the error and continue.
                    this.HandleProcessingError(archivingEntry, ex);
                }
            }
        }

        /// <summary>
        /// Generates the message hashes on archiving entries.
        /// </summary>
        protected void GenerateMessageHashes()
        {
            var archivingEntries = this.ArchivingEntriesForMessageHashGeneration;

            if (!archivingEntries.Any()) return;

            // Update progress.
            this.UpdateProgressMessageHashGeneration(archivingEntries);

            // Output output.
            Trace.WriteLine(string.Format("Generating message hashes for {0} messages...", archivingEntries.Count), ArchivingOperation.traceCat);

            // Initialise target mailboxes
            this.InitializeTargetMailbox();

            for (int i = 0; i < archivingEntries.Count; i++)
            {
                var archivingEntry = archivingEntries[i];

                try
                {
                    // Attempt with retries.
                    RetryableFunction.ExecuteNew(this, () => this.GenerateMessageHash(archivingEntry));
                    // Entries are queued for the next stage only after their hash succeeds. Failed
                    // entries get a recorded error and drop out of later stages.
                    this.ArchivingEntriesForMessageHashUploading.Add(archivingEntry);
                }
                catch (Exception ex)
                {
                    // Record the error
                    this.HandleProcessingError(archivingEntry, ex);
                }

                // Update progress counter.
                this.UpdateProgressCounter(i + 1, "Hashes");
            }
        }

        /// <summary>
        /// Updates the progress indicator for the message content uploading.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries for message content uploading.</param>
        protected virtual void UpdateProgressMessageContentUploading(IList<ArchivingEntry> archivingEntries)
        {
            this.ProgressDialog.UpdateProgress(
                 ArchiveProgressPhase.MessageContentUploading,
                 archivingEntries.Count);
        }

        /// <summary>
        /// Updates the progress indicator for the message content generation.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries for message content generation.</param>
        protected virtual void UpdateProgressMessageContentGeneration(IList<ArchivingEntry> archivingEntries)
        {
            this.ProgressDialog.UpdateProgress(
                ArchiveProgressPhase.MessageContentGeneration,
                archivingEntries.Count);
        }

        /// <summary>
        /// Updates the progress indicator with the counter.
        /// </summary>
        /// <param name="i">The counter.</param>
        /// <param name="type">The type of the message being uploaded.</param>
        protected virtual void UpdateProgressCounter(double i, string type)
        {
            this.ProgressDialog.UpdateProgress(i);
        }

        /// <summary>
        /// Updates the progress indicator for the message hash uploading.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries for message hash uploading.</param>
        protected virtual void UpdateProgressMessageHashUploading(IList<ArchivingEntry> archivingEntries)
        {
            this.ProgressDialog.UpdateProgress(
                 ArchiveProgressPhase.MessageHashUploading,
                 archivingEntries.Count);
        }

        /// <summary>
        /// Updates the progress indicator for the message hash generation.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries for message hash generation.</param>
        protected virtual void UpdateProgressMessageHashGeneration(IList<ArchivingEntry> archivingEntries)
        {
            this.ProgressDialog.UpdateProgress(
                 ArchiveProgressPhase.MessageHashGeneration,
                 archivingEntries.Count);
        }

        /// <summary>
        /// Initializes the target mailbox according to user policy if not already initialized from command-line args.
        /// </summary>
        private void InitializeTargetMailbox()
        {
            // A mailbox supplied by the constructor takes precedence over the user's policy
            // mailbox.
            if (this.TargetMailbox != null) return;

            // Retrieve user policy.
            var clientInitData = RetryableFunction.ExecuteNew(
                this,
                () => this.ArchivingCoordinator.ClientProxy.Initialize(this.ProgressDialog));

            this.TargetMailbox = clientInitData.CurrentUserMailbox;
        }

        /// <summary>
        /// Generates the message hash from the given archiving data.
        /// </summary>
        /// <param name="archivingEntry">The archiving data.</param>
        private void GenerateMessageHash(ArchivingEntry archivingEntry)
        {
            // Retrieve user policy.
            var clientInitData = this.ArchivingCoordinator.ClientProxy.Initialize(this.ProgressDialog);

            this.CheckRBACPermissions(archivingEntry, clientInitData);

            // Generate and retrieve the message hash.
            archivingEntry.GenerateMessageHash();
            var messageHash = archivingEntry.MessageHash;

            // Output to trace.
            Trace.WriteLine(string.Concat(
                "Email owner: ", messageHash.EmailOwner.Guid, Environment.NewLine,
                "Folder path: ", messageHash.FolderData, Environment.NewLine,
                "Message hash: ", messageHash.MsgHash, Environment.NewLine,
                "Email date: ", messageHash.EmailDate.ToString("s")), ArchivingOperation.traceCat);
        }

        /// <summary>
        /// Checks the current archiving entry for RBAC permissions.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry to check.</param>
        /// <param name="initializationData">The initialization data from Client.</param>
        /// <exception cref="ApplicationException">Thrown if an issue with archiving entry is detected.</exception>
        protected virtual void CheckRBACPermissions(ArchivingEntry archivingEntry, InitialisationData initializationData)
        {
            // Determine whether mailbox access is for own mailbox or access mailbox.
            if (this.TargetMailbox.MailboxID == initializationData.CurrentUserMailbox.MailboxID)
            {
                // Check own mailbox manual archiving setting.
                if (!initializationData.ManuallyArchiveEmailsToOwnMailbox)
                {
                    throw new ManualArchivingDisabledException("Archive to own mailbox disabled for user.");
                }
            }
            else
            {
                // Check access mailbox manual archiving setting.
                if (!initializationData.ManuallyArchiveEmailsToMailboxWithAccess)
                {
                    throw new ManualArchivingDisabledException("Archive to access mailboxes disabled for user.");
                }
            }

            // Check file archiving permissions.
            if (archivingEntry.IsFileArchiving() && !initializationData.ManuallyArchiveFiles)
            {
                throw new ApplicationException("Archive file functionality disabled for user.");
            }
        }

        /// <summary>
        /// Uploads the message hashes of the archiving entries.
        /// </summary>
        private void UploadMessageHashes()
        {
            var archivingEntries = this.ArchivingEntriesForMessageHashUploading;

            if (!archivingEntries.Any()) return;

            // Update progress.
            this.UpdateProgressMessageHashUploading(archivingEntries);

            // Output status.
            Trace.WriteLine(string.Format("Uploading message hashes for {0} messages...", archivingEntries.Count), ArchivingOperation.traceCat);

            // Hashes are uploaded in batches of at most MessageHashUploadCountMax entries.
            // uploadProgress is shared across batches by ref.
            var archivingEntryPartitions = archivingEntries.Partition(MessageHashUploadCountMax);

            double uploadProgress = 0;

            // Iterate in batches of ArchivingEntry's.
            foreach (var archivingEntryPartition in archivingEntryPartitions)
            {
                RetryableUploadHashes.ExecuteNew(this, archivingEntryPartition, ref uploadProgress);
            }
        }

        /// <summary>
        /// Uploads the message hashes using the Client proxy.
        /// </summary>
        /// <param name="messageHashes">The message hashes to upload.</param>
        /// <returns>The uploaded email data.</returns>
        internal ICollection<NotUploadedEmail> UploadMessageHashes(ICollection<HashData> messageHashes)
        {
            // The service proxy throws exception on error, which is the expected behavior in this method.
            return this.ArchivingCoordinator.ClientProxy.HashArchive(messageHashes, this.ProgressDialog);
        }

        /// <summary>
        /// Generates the message contents as MIME data for the uploadable archiving entries.
        /// </summary>
        private void GenerateMessageContent()
        {
            var uploadableArchivingEntries = this.ArchivingEntriesForMessageContentGeneration;

            if (!uploadableArchivingEntries.Any()) return;

            // Update progress.
            this.UpdateProgressMessageContentGeneration(uploadableArchivingEntries);

            // Output status.
            Trace.WriteLine(string.Format("Generating message content for {0} messages...", uploadableArchivingEntries.Count), ArchivingOperation.traceCat);

            for (int i = 0; i < uploadableArchivingEntries.Count; i++)
            {
                var archivingEntry = uploadableArchivingEntries[i];

                try
                {
                    // Attempt with retries.
                    RetryableFunction.ExecuteNew(this, () => this.GenerateMessageMime(archivingEntry));
                    // Only entries that have a generated MIME file move on to content upload.
                    this.ArchivingEntriesForMessageContentUploading.Add(archivingEntry);
                }
                catch (Exception ex)
                {
                    // Record the error
                    this.HandleProcessingError(archivingEntry, ex);
                }

                // Update progress counter.
                this.UpdateProgressCounter(i + 1, "Content Generation");
            }
        }

        /// <summary>
        /// Generates the message MIME data for the given archiving entry.
        /// </summary>
        /// <param name="archivingEntry">The archiving data.</param>
        private void GenerateMessageMime(ArchivingEntry archivingEntry)
        {
            // Generate a random file name.
            var fileName = PathHelper.GetRandomFileName(".eml");

            // Combine the file name with our temporary store dir for the item to be archived.
            var tempSubFolderFullPath = System.IO.Path.Combine(this.TempSubfolderPath, fileName);

            // Save the message file.
            archivingEntry.GenerateMessageMime(tempSubFolderFullPath);
        }

        /// <summary>
        /// Uploads the message contents.
        /// </summary>
        protected virtual void UploadMessageContent()
        {
            var messageContentUploadableArchivingEntries = this.ArchivingEntriesForMessageContentUploading;

            if (!messageContentUploadableArchivingEntries.Any())
                return;

            // Update progress
            this.UpdateProgressMessageContentUploading(messageContentUploadableArchivingEntries);

            // Output status
            Trace.WriteLine(
                string.Format(
                    "Uploading message content for {0} messages...", messageContentUploadableArchivingEntries.Count),
                ArchivingOperation.traceCat);

            IList<ArchivingEntry> cumulativeMessageContent = new List<ArchivingEntry>();
            var cumulativeMessageSize = 0;

            double uploadProgress = 0;

            foreach (var archivingEntry in messageContentUploadableArchivingEntries)
            {
                // Create the message content upload stream, updating the progress in the process
                Stream messageContentStream;
                if (this.TryCreateMessageContentStream(archivingEntry, true, out messageContentStream))
                {
                    using (messageContentStream)
                    {
                        this.UploadMessageContentStream(
                            archivingEntry, messageContentStream, cumulativeMessageContent, ref cumulativeMessageSize, ref uploadProgress);
                    }
                }
                else
                {
                    // Update progress counter.
                    ++uploadProgress;
                    this.UpdateProgressCounter(uploadProgress, "Upload Message Content");
                }
            }

            // Upload remaining items, if any
            if (cumulativeMessageContent.Any())
                this.UploadMessageContentCumulativeInner(cumulativeMessageContent, ref uploadProgress);
        }

        /// <summary>
        /// Tries creating <paramref name="messageContentStream"/> from the MIME data in the MIME file stored in
        /// <paramref name="archivingEntry"/> and returns a value indicating whether the attempt was successful.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry from where the MIME data is to be read from.</param>
        /// <param name="deleteMimeTempFile">
        /// A value indicating whether to delete the MIME data file after it has been uploaded.
        /// </param>
        /// <param name="messageContentStream">
        /// A variable to receive the message content stream, or <c>null</c> if the attempt was not successful.
        /// </param>
        /// <returns>A value indicating whether the attempt was successful.</returns>
        protected bool TryCreateMessageContentStream(
            ArchivingEntry archivingEntry, bool deleteMimeTempFile, out Stream messageContentStream)
        {
            try
            {
                messageContentStream = RetryableFunction.ExecuteNew(this, () => this.CreateMessageContentStream(archivingEntry, deleteMimeTempFile));
                return true;
            }
            catch (Exception ex)
            {
                // Record the error, update progress, and continue.
                this.HandleProcessingError(archivingEntry, ex);
                messageContentStream = null;
                return false;
            }
        }

        /// <summary>
        /// Creates a message content stream with or without compression.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry.</param>
        /// <param name="deleteMimeTempFile">
        /// A value indicating whether to delete the MIME data file after it has been uploaded.
        /// </param>
        /// <returns>The message content stream.</returns>
        private Stream CreateMessageContentStream(ArchivingEntry archivingEntry, bool deleteMimeTempFile)
        {
            var mimeTempFilePath = archivingEntry.MimeTempFilePath;

            var xheadersData = this.GenerateMessageXHeaders(archivingEntry);
            var clientConfigData = this.ArchivingCoordinator.ClientProxy.Initialize(this.ProgressDialog);

            var encodeToBase64 = clientConfigData.EncodeMessages;
            // Compression is used only above the client's byte threshold, and line 907 adds the
            // condition that the machine is on mains power. This spares CPU work on battery, so
            // the same item may be sent compressed or uncompressed depending on power state.
            var compress = archivingEntry.MimeTempFileSize > clientConfigData.CompressIfGreaterThanBytes;
            compress &= PowerStatusHelper.PowerLineStatus == PowerLineStatus.Online;
            try
            {
                // The stream is built from the temp file plus the X-headers. Any intermediate file
                // goes in TempSubfolderPath, which is deleted as a whole at the end of
                // ProcessArchivingEntries.
                return StreamHelper.CreateMessageContentStream(mimeTempFilePath, xheadersData, encodeToBase64, compress, this.TempSubfolderPath, false);
            }
            finally
            {
                // The temp MIME file is deleted in finally, whether stream creation succeeds or
                // fails. On failure the retry wrapper may then call this again with the path
                // cleared. When the setting keeps temp files, the path stays set for reuse.
                if (deleteMimeTempFile && Settings.Default.DeleteMimeTempFiles)
                {
                    FileHelper.SafeDelete(mimeTempFilePath);
                    archivingEntry.MimeTempFilePath = null;
                    archivingEntry.MimeTempFileSize = 0;
                }
            }
        }

        /// <summary>
        /// Generates the message with additional X-Headers from the given email item and flags.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry.</param>
        /// <returns>The X-Headers data.</returns>
        private byte[] GenerateMessageXHeaders(ArchivingEntry archivingEntry)
        {
            // The owner and folder headers read TargetMailbox and MessageHash. They therefore
            // require InitializeTargetMailbox and hash generation to have run for this entry
            // first.
            var xheaders = 
                MimeHeaderUtility.QEncodeField("X-LANDETRO-Owner", this.TargetMailbox.MailboxEmail) +
                MimeHeaderUtility.QEncodeField("X-LANDETRO-Folder", archivingEntry.MessageHash.FolderData) +
                MimeHeaderUtility.QEncodeField("X-LANDETRO-ManualArchiving", "True");

            if (archivingEntry.IsFileArchiving())
            {
                xheaders += MimeHeaderUtility.QEncodeField("X-LANDETRO-FileArchiving", "True");
            }

            if (archivingEntry.IsCalendarArchiving())
            {
                xheaders += MimeHeaderUtility.QEncodeField("X-LANDETRO-CalendarArchiving", "CalendarItem");
            }

            // ASCII encoding is assumed to be enough here, because the fields are Q-encoded before
            // being concatenated.
            return Encoding.ASCII.GetBytes(xheaders);
        }

        /// <summary>
        /// Uploads the message content <see cref="Stream"/> of an archiving entry.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry.</param>
        /// <param name="messageContentStream">The message content stream.</param>
        /// <param name="cumulativeMessageContent">The cumulative message content to upload.</param>
        /// <param name="cumulativeMessageSize">The cumulative message content size.</param>
        /// <param name="uploadProgress">The upload progress.</param>
        protected void UploadMessageContentStream(
            ArchivingEntry archivingEntry, Stream messageContentStream, IList<ArchivingEntry> cumulativeMessageContent, ref int cumulativeMessageSize, ref double uploadProgress)
        {
            // The length is cast to int, so this assumes message content streams below 2 GB. It
            // must fit the int sizes used for batching below.
            var messageSize = (int)messageContentStream.Length;
            var chunkSize = RetryableFunction.ExecuteNew(this, this.GetChunkSize);

            // Perform a multi-item upload, if needed, and sets the new cumulative message size.
            this.UploadMessageContentCumulativeMaybe(cumulativeMessageContent, ref cumulativeMessageSize,
                messageSize, chunkSize, ref uploadProgress);

            // A message no larger than one chunk is read into memory and sent in a batch later. A
            // larger message is uploaded at once in chunks by reference, so the stream must still
            // be open when that upload runs.
            if (messageSize <= chunkSize)
            {
                // Add message content to the cumulative message content to be uploaded later.
                archivingEntry.MessageContent = new EmailDataByContent
                {
                    ID = archivingEntry.ID,
                    Data = messageContentStream.ReadAllBytes(),
                };
                cumulativeMessageContent.Add(archivingEntry);
                cumulativeMessageSize += messageSize;
            }
            else
            {
                // Create a message data object with chunked content, and upload it.
                archivingEntry.MessageContent = new EmailDataByRefernce
                {
                    ID = archivingEntry.ID,
                };

                // Attempt with retries.
                RetryableUploadMessagesChunked.ExecuteNew(this, archivingEntry, messageContentStream, ref uploadProgress);
            }
        }

        /// <summary>
        /// Gets the ideal upload chunk size from the Client and adjusts it according to Archive Assistant's
        /// <see cref="MessageContentUploadChunkSizeMin"/> and <see cref="MessageContentUploadChunkSizeMax"/>.
        /// </summary>
        /// <returns>The adjusted chunk size.</returns>
        private int GetChunkSize()
        {
            var uploadLimitsData = this.ArchivingCoordinator.ClientProxy.Initialize(this.ProgressDialog);
            // The service threshold is clamped into [MessageContentUploadChunkSizeMin,
            // MessageContentUploadChunkSizeMax]. For example, with a min of 64 KB and a max of 4
            // MB, a threshold of 10 MB becomes 4 MB and 1 KB becomes 64 KB. The cast to int
            // truncates whatever wider numeric type the threshold has.
            var chunkSize = (int)uploadLimitsData.BytesThresholdForChunking;
            if (chunkSize > MessageContentUploadChunkSizeMax)
                chunkSize = MessageContentUploadChunkSizeMax;
            else if (chunkSize < MessageContentUploadChunkSizeMin)
                chunkSize = MessageContentUploadChunkSizeMin;
            return chunkSize;
        }

        /// <summary>
        /// Uploads a cumulative upload, if needed, and sets a new value for <paramref name="cumulativeMessageSize"/>
        /// to indicate the next available space in <paramref name="cumulativeMessageContent"/>.
        /// </summary>
        /// <param name="cumulativeMessageContent">The cumulative message content to upload.</param>
        /// <param name="cumulativeMessageSize">The cumulative message content size.</param>
        /// <param name="nextMessageSize">The size of the next message.</param>
        /// <param name="chunkSize">The upload chunk size.</param>
        /// <param name="uploadProgress">The upload progress.</param>
        private void UploadMessageContentCumulativeMaybe(IList<ArchivingEntry> cumulativeMessageContent, ref int cumulativeMessageSize, int nextMessageSize, int chunkSize, ref double uploadProgress)
        {
            // Upload cumulative content, if needed.
            if (cumulativeMessageContent.Any())
            {
                // A flush happens when the batch already holds the maximum count, or when adding
                // the next message would push its total size past chunkSize. For example, with
                // chunkSize 1000 and 700 bytes pending, a 400-byte message triggers a flush, while
                // a 300-byte message is added to the batch.
                if (cumulativeMessageContent.Count >= MessageContentUploadCountMax
                    || cumulativeMessageSize + nextMessageSize > chunkSize)
                {
                    this.UploadMessageContentCumulativeInner(cumulativeMessageContent, ref uploadProgress);
                    // The list and the size are reset together. The caller relies on
                    // cumulativeMessageSize always matching the content of
                    // cumulativeMessageContent.
                    cumulativeMessageContent.Clear();
                    cumulativeMessageSize = 0;
                }
            }
        }

        /// <summary>
        /// Uploads the cumulative message data (that contain content within their objects).
        /// </summary>
        /// <param name="cumulativeMessageContent">The cumulative message content to upload.</param>
        /// <param name="uploadProgress">The upload progress.</param>
        protected void UploadMessageContentCumulativeInner(IList<ArchivingEntry> cumulativeMessageContent, ref double uploadProgress)
        {
            // Attempt with retries.
            RetryableUploadMessages.ExecuteNew(this, cumulativeMessageContent, ref uploadProgress);
        }

        /// <summary>
        /// Uploads multiple email messages to the Client.
        /// </summary>
        /// <param name="uploadEmails">The upload emails.</param>
        /// <returns>The uploaded email data.</returns>
        internal ICollection<NotUploadedEmail> UploadMessageData(IEnumerable<EmailData> uploadEmails)
        {
            return this.ArchivingCoordinator.ClientProxy.UploadEmails(uploadEmails.AsCollection(), this.ProgressDialog);
        }

        /// <summary>
        /// Uploads the chunks for a message to the Client
        /// and sets appropriate values to the properties of the specified <paramref name="messageData"/> parameter.
        /// </summary>
        /// <param name="messageData">The message data indicates that its content is by reference.</param>
        /// <param name="messageContentStream">The message content stream.</param>
        /// <param name="uploadProgress">The upload progress.</param>
        internal void UploadMessageChunks(EmailDataByRefernce messageData, Stream messageContentStream, ref double uploadProgress)
        {
            string chunksGuid = null;
            var totalParts = 0;

            try
            {
                this.UploadMessageChunks(messageContentStream, ref uploadProgress, out chunksGuid, out totalParts);
            }
            finally
            {
                // Set the message data to let Client know how to reassemble the chunks
                messageData.Guid = chunksGuid;
                messageData.TotalParts = totalParts;
            }
        }

        /// <summary>
        /// Uploads the chunks for a message to the Client and returns the value for chunks upload GUID
        /// and the number of upload chunks through <paramref name="chunksGuid"/> and <paramref name="totalParts"/>
        /// parameters, respectively.
        /// </summary>
        /// <param name="messageContentStream">The message content stream.</param>
        /// <param name="uploadProgress">The upload progress.</param>
        /// <param name="chunksGuid">The resulting chunks upload GUID.</param>
        /// <param name="totalParts">The resulting number of upload chunks.</param>
        private void UploadMessageChunks(Stream messageContentStream, ref double uploadProgress, out string chunksGuid, out int totalParts)
        {
            // The chunk size is fetched again here instead of being passed in. If the client's
            // threshold has changed since the size comparison in UploadMessageContentStream,
            // chunks may differ in size from the value used for that decision.
            var chunkSize = this.GetChunkSize();
            var messageSize = messageContentStream.Length;

            var expectedChunk = false;

            chunksGuid = null;
            totalParts = 0;

            // Read the chunk and loop until done.
            var chunks = this.ReadMessageChunks(messageContentStream, chunkSize);

            foreach (var chunk in chunks)
            {
                expectedChunk = true;

                // Upload the first/next chunk, which would generate/reuse the chunks Guid, respectively.
                var uploadResult = this.ArchivingCoordinator.ClientProxy.UploadEmailChunk(chunk, totalParts, ref chunksGuid, this.ProgressDialog);

                // Check upload result
                this.CheckChunkUploadResult(uploadResult);

                // totalParts is incremented only after a successful result check. Its value before
                // the call is the zero-based index of the chunk being sent, and after the loop it
                // is the chunk count.
                totalParts++;

                // Update progress.
                uploadProgress += (double)chunk.Length / messageSize * MessageContentUploadChunksWeightRatio;
                if (this.ProgressDialog != null)
                    this.ProgressDialog.UpdateProgress(uploadProgress);
            }

            // This guards against a stream that yields no chunks. Without it the message would be
            // reported with zero parts and a null GUID.
            if (!expectedChunk)
            {
                throw new ApplicationException("The message content stream must produce at least one chunk.");
            }
        }

        /// <summary>
        /// Reads the message content chunks from the provided stream.
        /// </summary>
        /// <param name="messageContentStream">The message content stream.</param>
        /// <param name="chunkSize">The upload chunk size.</param>
        /// <returns>An enumeration of udpate chunks.</returns>
        private IEnumerable<byte[]> ReadMessageChunks(Stream messageContentStream, int chunkSize)
        {
            var totalSize = messageContentStream.Length;
            var totalRead = (long)0;

            // Reading starts at position 0 because the stream may already have been read or
            // measured by the caller. The StreamProtector wrapper appears to keep the BinaryReader
            // from disposing the caller's stream, which UploadMessageContent disposes itself.
            messageContentStream.Seek(0, SeekOrigin.Begin);
            using (var messageContentProtector = new StreamProtector(messageContentStream))
            using (var messageContentReader = new BinaryReader(messageContentProtector))
            {
                // A do/while loop is used so that at least one read is attempted. Chunks are
                // yielded lazily, so each chunk is read only after the previous one has been
                // uploaded by the caller's foreach loop.
                do
                {
                    // Cast totalSize - totalRead to (int) - it's ok since it's smaller than chunkSize, which is an int
                    int targetRead = Math.Min(chunkSize, (int)(totalSize - totalRead));

                    // Read the next chunk
                    var chunkData = messageContentReader.ReadBytes(targetRead);

                    // Were we prematurely closed?
                    if (chunkData.Length == 0)
                    {
                        throw new ApplicationException("Premature end of stream while reading message content chunks.");
                    }

                    // Count total bytes read
                    totalRead += chunkData.Length;

                    yield return chunkData;
                }
                while (totalRead < totalSize);
            }
        }

        /// <summary>
        /// Checks the upload result of an individual message content chunk, throwing an exception for failed upload.
        /// </summary>
        /// <param name="uploadResult">The upload result.</param>
        /// <exception cref="ServiceResultException">The result was null.</exception>
        /// <exception cref="ServiceUploadException">The result indicated failure.</exception>
        private void CheckChunkUploadResult(ReturnResult uploadResult)
        {
            if (uploadResult == null)
            {
                throw new ServiceResultException(string.Format("{0} element was returned as null by the service.", typeof(ReturnResult).Name));
            }

            if (uploadResult.ReturnCode != ReturnCode.OK)
            {
                throw new ServiceUploadException(uploadResult);
            }
        }

        /// <summary>
        /// Finds the corresponding upload entry for a not uploaded email by ID.
        /// </summary>
        /// <param name="uploadDictionary">The upload dictionary containing all uploadable entries indexed by ID.</param>
        /// <param name="notUploadedEmail">A not uploaded email.</param>
        /// <param name="uploadIDs">The IDs of all uploaded entries.</param>
        /// <returns>An archiving entry.</returns>
        /// <exception cref="ServiceResultException">The service result element was null or invalid.</exception>
        internal static ArchivingEntry FindNotUploadedArchivingEntry(
            IDictionary<string, ArchivingEntry> uploadDictionary,
            NotUploadedEmail notUploadedEmail,
            IEnumerable<string> uploadIDs)
        {
            if (notUploadedEmail == null)
            {
                throw new ServiceResultException(string.Format("{0} element was returned as null by the service.", typeof(NotUploadedEmail).Name));
            }

            ArchivingEntry archivingEntry;
            // A null or unknown ID in the service's response is treated as an invalid result, not
            // as an entry error. The message lists every uploaded ID to help diagnose the
            // mismatch.
            if ((notUploadedEmail.MsgId != null)
                && uploadDictionary.TryGetValue(notUploadedEmail.MsgId, out archivingEntry))
            {
                return archivingEntry;
            }

            throw new ServiceResultException(
                string.Format(
                    "Invalid message ID returned in {0} element by the service. Uploaded IDs: {{ {1} }}. Returned ID: \"{2}\".",
                    typeof(NotUploadedEmail).Name,
                    string.Join(", ", uploadIDs.Select(uploadID => string.Format("\"{0}\"", uploadID ?? "<null>"))),
                    notUploadedEmail.MsgId ?? "<null>"));
        }

        /// <summary>
        /// Handles an error that occured in uploading a message.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry associated with the error.</param>
        /// <param name="notUploadedEmail">The error to handle.</param>
        internal void HandleNotUploadedError(ArchivingEntry archivingEntry, NotUploadedEmail notUploadedEmail)
        {
            try
            {
                // The exception is thrown and caught so that it has a stack trace before it is
                // recorded on the entry.
                throw new ServiceUploadException(notUploadedEmail);
            }
            catch (Exception ex)
            {
                // Record the error and continue.
                this.HandleProcessingError(archivingEntry, ex);
            }
        }

        /// <summary>
        /// Handles an individual message content chunk upload failure.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry to the report the error for.</param>
        /// <param name="chunkUploadFailure">The chunk upload failure to handle.</param>
        internal void HandleChunkUploadFailure(ArchivingEntry archivingEntry, MessageChunkUploadFailure chunkUploadFailure)
        {
            try
            {
                throw new MessageChunkUploadException(chunkUploadFailure);
            }
            catch (Exception ex)
            {
                // Record the error and continue.
                this.HandleProcessingError(archivingEntry, ex);
            }
        }

        /// <summary>
        /// Handles a processing error by reporting its exception.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry to the report the error for.</param>
        /// <param name="error">The error.</param>
        internal void HandleProcessingError(ArchivingEntry archivingEntry, Exception error)
        {
            // The latest error always replaces the entry's ProcessingError. The entry is added to
            // the error list, and logged, only once, matched by reference.
            archivingEntry.ProcessingError = error;

            if (!this.ArchivingEntriesWithProcessingError.Any(entry => ReferenceEquals(entry, archivingEntry)))
            {
                this.ArchivingEntriesWithProcessingError.Add(archivingEntry);
                Trace.WriteLine(
                    string.Format(
                        "Error processing message.{0}Subject: {1}{0}Sent on: {2}{0}Error: {3}",
                        Environment.NewLine,
                        archivingEntry.Subject ?? "<unknown>",
                        archivingEntry.SentOn.HasValue ? archivingEntry.SentOn.Value.ToString() : "<unknown>",
                        error), traceCatProcessing);
            }
        }

        /// <summary>
        /// Updates the local state for the given archiving entries.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries.</param>
        internal void UpdateLocalState(IEnumerable<ArchivingEntry> archivingEntries)
        {
            // Delay the local state update process if enabled by a registry setting
            if (this.IsLocalStateEnabled())
            {
                // The delay applies before each entry, including the first. A value of 0 updates
                // entries back to back.
                var delay = RegistryReader.Current.DelayValue.Value;
                if (delay > 0)
                    Trace.WriteLine(string.Format("Updating local state with a delay of [{0}]", delay), traceCat);

                foreach (var archivingEntry in archivingEntries)
                {
                    Thread.Sleep(delay);
                    UpdateLocalState(archivingEntry);
                }
            }
        }

        /// <summary>
        /// Updates the local state for the given archiving entry.
        /// </summary>
        /// <param name="archivingEntry">The archiving entry.</param>
        private void UpdateLocalState(ArchivingEntry archivingEntry)
        {
            try
            {
                var outlookArchivingEntry = archivingEntry as OutlookArchivingEntry;
                if (outlookArchivingEntry != null)
                {
                    // Only Outlook entries have a local item to update. Failures are recorded for
                    // each entry, so the other entries still get updated.
                    outlookArchivingEntry.UsingMailItem(mailItem => UpdateLocalState(mailItem));
                }
            }
            catch (Exception ex)
            {
                this.HandleProcessingError(archivingEntry, ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the local state update is enabled.
        /// </summary>
        /// <returns><c>true</c> if the local state is to be updated; otherwise, <c>false</c>.</returns>
        protected virtual bool IsLocalStateEnabled()
        {
            // By default, always perform the local state update if user delete policy permits it
            return Maintenance.IsUpdateLocalStateEnabled;
        }

        /// <summary>
        /// Perfroms an update of the local state of the given email item.
        /// </summary>
        /// <param name="mailItem">The <see cref="RDOMail"/> item to update.</param>
        /// <param name="localDeletionPolicy">The local deletion policy to apply.</param>
        /// <exception cref="Exception">Thrown if an error occurs while the local state is being updated.</exception>
        protected void UpdateLocalState(RDOMail mailItem, LocalDeletionPolicy localDeletionPolicy)
        {
            var isRecurringItem = false;

            try
            {
                // Update flags.
                UpdateFlags.SetArchivedUserProperty("LANDETRO Archived", true, mailItem);
                UpdateFlags.SetDateTimeUserProperty("LANDETRO Archived On", DateTime.Now, mailItem);

                // Recurring appointments are marked as archived but are never deleted or scheduled
                // for deletion.
                if (MessageClassHelper.IsAppointment(mailItem.MessageClass, true))
                {
                    this.RDOSession.UsingAppointmentItem(mailItem.EntryID, mailItem.GetStoreID(), appItem =>
                    {
                        if (appItem != null)
                        {
                            if (appItem.RecurrenceState != rdoRecurrenceState.rdoRecursNone)
                            {
                                Trace.WriteLine(
                                    string.Format("Email with subject \"{0}\" not flagged for deletion since its a recurring item", mailItem.Subject), 
                                    "Outlook.Addon.Deletes");
                                isRecurringItem = true;
                            }
                        }
                    });
                }

                // Check if recurring event
                if (isRecurringItem)
                {
                    return;
                }

                // Delete or tag, depending on deltion policy.
                switch (localDeletionPolicy.DeletionPolicy)
                {
                    case DeletionPolicies.DeleteImmediately:
                        Trace.WriteLine(
                            string.Format("Email with subject \"{0}\" deleted", mailItem.Subject), "Outlook.Addon.Deletes");
                        ProcessDeletion.DeleteMailItem(mailItem);
                        break;
                    case DeletionPolicies.DeleteNever:
                        // DeleteNever writes a null Delete On value.
                        UpdateFlags.SetDateTimeUserProperty(
                            "LANDETRO Delete On", null, mailItem);
                        break;
                    case DeletionPolicies.DeleteAfterDays:
                        // For example, DeleteAfter 30 on 1 March sets Delete On to 31 March at the
                        // current time of day.
                        UpdateFlags.SetDateTimeUserProperty(
                            "LANDETRO Delete On",
                            DateTime.Now.AddDays((double)localDeletionPolicy.DeleteAfter),
                            mailItem);
                        break;
                }
            }
            catch (Exception finalEx)
            {
                // Any failure is wrapped together with the policy that was being applied,
                // including failures while setting the archived flags.
                throw new LocalStateUpdateException(localDeletionPolicy.DeletionPolicy, finalEx);
            }
        }

        /// <summary>
        /// Performs an update of the local state of the given email item.
        /// </summary>
        /// <param name="mailItem">The <see cref="RDOMail"/> item to update.</param>
        /// <exception cref="Exception">Thrown if an error occurs while the local state is being updated.</exception>
        protected virtual void UpdateLocalState(RDOMail mailItem)
        {
            LocalDeletionPolicy localDeletionPolicy;

            // Appointments use the calendar deletion policy and everything else uses the email
            // policy. The classification is the same one used in the recurring check.
            if (MessageClassHelper.IsAppointment(mailItem.MessageClass, true))
            {
                localDeletionPolicy = this.ArchivingCoordinator.ArchiveSettings.LocalDeletionPolicyCalendar;
            }
            else
            {
                localDeletionPolicy = this.ArchivingCoordinator.ArchiveSettings.LocalDeletionPolicyEmails;
            }

            this.UpdateLocalState(mailItem, localDeletionPolicy);
        }
    }
}
