/*
 * Acts as the central hub of the add-in. It holds the Outlook application, the dialog and client
 * factories, the settings and the shared helper services. Each archiving operation it starts is
 * built with a reference to it so it can reach those. A constructor flag picks one of two modes:
 * manual archiving creates the manual client proxy and initializes the dialog factory, while
 * archive-assistant mode creates the assistant proxy plus a concurrency-limited task scheduler for
 * background operations. Menu entry points either start an operation at once or first show a
 * target dialog and start it from that dialog's Affirmed callback. A settings change resets the
 * proxies and caches, and disposal releases the proxies and, optionally, the factories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System.ComponentModel;
using BradaTro.Outlook.Addon.Core.Utility;
using BradaTro.Hash;
using logic = BradaTro.Web.Services.Base;


namespace BradaTro.Outlook.Addon.Core
{
    public class ArchivingCoordinator : IDisposable
    {
        /// <summary>
        /// Category string passed with every Trace.WriteLine in this class.
        /// </summary>
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// Exposed through BackgroundArchivingOperations and summed by
        /// GetArchiveBackgroundUncommitted.
        /// </summary>
        private readonly BackgroundArchivingOperationCollection backgroundArchivingOperations = new BackgroundArchivingOperationCollection();
        private readonly Core.ArchivingOperationCollection archivingOperations = new Core.ArchivingOperationCollection();

        #region Constructors
        /// <summary>
        /// Order matters here. Both client factories are initialized with this instance before the
        /// settings are loaded and any proxy is built. The four helper services are created last,
        /// so they get a coordinator whose factories, settings and proxies are already set. The
        /// dialog factory is initialized only in manual mode. The scheduler and task factory exist
        /// only in assistant mode, and ArchiveBackground hands that task factory to each background
        /// operation.
        /// </summary>
        public ArchivingCoordinator(Microsoft.Office.Interop.Outlook.Application application, AssemblyMetadata entryAssemblyMetadata,
            IDialogFactory dialogFactory, IClientFactory clientFactory, IClientFactory clientFactoryVersionCheck,
            bool shouldCloseFactories = true, bool isManualArchiving = true)
        {
            OutlookApplication = application;
            EntryAssemblyMetadata = entryAssemblyMetadata;
            DialogFactory = dialogFactory;
            ClientFactory = clientFactory;
            ClientFactoryVersionCheck = clientFactoryVersionCheck;
            ShouldCloseFactories = shouldCloseFactories;
            clientFactory.Initialize(this);
            clientFactoryVersionCheck.Initialize(this);
            ArchiveSettings = Core.ArchiveSettings.Load();
            // Any property change on the loaded settings runs archiveSettings_PropertyChanged,
            // which resets the proxies and caches.
            ArchiveSettings.PropertyChanged += archiveSettings_PropertyChanged;
            this.isManualArchiving = isManualArchiving;
            if (this.isManualArchiving)
            {
                ClientProxyManualArchiving = new ClientProxyManualArchiving(this);
                dialogFactory.Initialize(this);
            }
            else
            {
                ClientProxyArchiveAssistant = new ClientProxyArchiveAssistant(this);
                // The scheduler width comes from CalculateThreadsPerCore. For example, 8
                // processors with a per-core setting of 2 allow 16 tasks to run at once.
                this.lcts = new LimitedConcurrencyLevelTaskScheduler(CalculateThreadsPerCore());
                this.factory = new TaskFactory(this.lcts);
            }
            ClientProxyCheckVersion = new ClientProxyCheckVersion(this);
            
            MessageHashGenerator = new MessageHashGenerator(this);
            MailboxManager = new MailboxManager(this);
            FolderPathResolver = new FolderPathResolver(this);
            StoreManager = new StoreManager(this);
        }

        /// <summary>
        /// Returns the maximum number of threads for the background scheduler. A per-core setting
        /// below 1 means automatic: one thread when the power line is offline (on battery) or the
        /// machine has a single processor, otherwise one per processor. For example, 4 processors
        /// on mains power give 4. A setting of 1 or more multiplies the processor count, so 4
        /// processors with a setting of 3 give 12.
        /// </summary>
        private int CalculateThreadsPerCore()
        {
            int maxThreads;
            int processors = 1;
            bool runningOnBattery = false;

            if (Core.Properties.Settings.Default.ArchiveAssistantMaxThreadsPerCore < 1) {
                runningOnBattery = PowerStatusHelper
                    .PowerLineStatus == System.Windows.Forms.PowerLineStatus
                    .Offline;
                processors = Environment.ProcessorCount;
                if (runningOnBattery || processors == 1) {
                    maxThreads = 1;
                }
                else {
                    maxThreads = Environment.ProcessorCount;
                }
            } 
            else {
                maxThreads = Environment.ProcessorCount * Core.Properties.Settings.Default.ArchiveAssistantMaxThreadsPerCore;
            }

            // In the configured branch, processors and runningOnBattery keep their defaults of 1
            // and false, so the trace shows those values rather than the real ones.
            Trace.WriteLine(string.Format("Processor count - [{0}]; Battery - [{1}]; MaxThreads - [{2}]", processors, runningOnBattery.ToString(), maxThreads), traceCat);

            return maxThreads;
        }

        #endregion Constructors

        /// <summary>
        /// Runs for any settings property change. It deinitializes the active proxy and also the
        /// assistant proxy, which in assistant mode is the same object as ClientProxy. It then
        /// clears the store, folder-path and mailbox caches so they are rebuilt under the new
        /// settings.
        /// </summary>
        private void archiveSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ClientProxy != null)
                ClientProxy.Deinitialize();
            if (this.ClientProxyArchiveAssistant != null)
                this.ClientProxyArchiveAssistant.Deinitialize();
            if (StoreManager != null)
                StoreManager.Clear();
            if (FolderPathResolver != null)
                FolderPathResolver.Clear();
            if (MailboxManager != null)
                MailboxManager.Clear();
        }

        #region -- ArchivingOperations --

        public ArchivingOperationCollection ArchivingOperations
        {
            get {return this.archivingOperations;}
        }

        public BackgroundArchivingOperationCollection BackgroundArchivingOperations
        {
            get {return this.backgroundArchivingOperations;}
        }

        /// <summary>
        /// Every task started by ArchiveBackground, in start order. WaitArchiveBackground without
        /// an ID waits on this whole list.
        /// </summary>
        List<Task> tasks = new List<Task>(10);
        /// <summary>
        /// The same tasks grouped by the store entry ID passed to ArchiveBackground, so a caller
        /// can wait for one store only.
        /// </summary>
        Dictionary<string, List<Task>> syncTasks = new Dictionary<string,List<Task>>(10);

        /// <summary>
        /// Starts a background operation on the assistant-mode task factory and returns without
        /// waiting. The returned task is recorded in both the overall list and the per-store list
        /// keyed by storeEntryID. The per-store list is created when the first task for that store
        /// arrives. Callers block on completion through WaitArchiveBackground.
        /// </summary>
        public void ArchiveBackground(IList<ArchivingEntry> archivingEntries,
            logic.ArchiveAssistantInitData initData,
            ArchiveAssistantManager archiveManager,
            string storeEntryID,
            logic.Mailbox targetMailbox = null, string targetFolderPath = null)
        {
            var backgroundArchivingOperation = new BackgroundArchivingOperation(this, initData, archiveManager, this.factory, targetMailbox, targetFolderPath);
            List<Task> syncTask = null;
           
            // For a store with no earlier task, TryGetValue leaves syncTask null, which selects
            // the create branch below. A null storeEntryID makes the dictionary throw
            // ArgumentNullException.
            syncTasks.TryGetValue(storeEntryID, out syncTask);
            Task newTask = backgroundArchivingOperation.Start(archivingEntries);
            this.tasks.Add(newTask);
            if (syncTask != null)
                syncTask.Add(newTask);
            else
            {
                syncTask = new List<Task>(10);
                syncTask.Add(newTask);
                syncTasks.Add(storeEntryID, syncTask);
            }
        }

        /// <summary>
        /// Blocks until background tasks finish. With a null or empty ID it waits on all tasks from
        /// ArchiveBackground; otherwise the argument is matched against the storeEntryID keys, and
        /// an unknown ID returns at once. Task.WaitAll rethrows task failures wrapped in an
        /// AggregateException.
        /// </summary>
        public void WaitArchiveBackground(string mailboxID = null)
        {
            if (String.IsNullOrEmpty(mailboxID))
                Task.WaitAll(this.tasks.ToArray());
            else
            {
                List<Task> synctask = null;
                syncTasks.TryGetValue(mailboxID, out synctask);
                if (synctask != null)
                    Task.WaitAll(synctask.ToArray());
            }
        }

        /// <summary>
        /// Returns 0 when the background collection is empty; otherwise returns the collection's
        /// UncommittedStatus value.
        /// </summary>
        public long GetArchiveBackgroundUncommitted()
        {
            long ret = 0;
            if (backgroundArchivingOperations.Any())
                ret = backgroundArchivingOperations.UncommittedStatus();

            return ret;
        }

        /// <summary>
        /// Each call builds a new operation and starts it. A null target mailbox and folder path
        /// are passed on unchanged to the operation.
        /// </summary>
        public void ArchiveSelection(IList<ArchivingEntry> archivingEntries,
            logic.Mailbox targetMailbox = null, string targetFolderPath = null)
        {
            var arcitveSelectionOperation = new SelectionArchivingOperation(this, targetMailbox, targetFolderPath);
            arcitveSelectionOperation.Start(archivingEntries);
        }

        /// <summary>
        /// Leaving includeSubfolders null hands the choice to FolderArchivingOperation, which asks
        /// the user only when the folder has subfolders.
        /// </summary>
        public void ArchiveFolder(ArchivingFolder archivingFolder, bool? includeSubfolders = null,
            logic.Mailbox targetMailbox = null, string targetFolderPath = null)
        {
            var archiveFolderOperation = new FolderArchivingOperation(this, targetMailbox, targetFolderPath);
            archiveFolderOperation.Start(archivingFolder, includeSubfolders);
        }

        /// <summary>
        /// A null entry is tolerated: ItemArchivingOperation then starts with nothing added to its
        /// list.
        /// </summary>
        public void ArchiveItem(ArchivingEntry archivingEntry,
            logic.Mailbox targetMailbox = null, string targetFolderPath = null)
        {
            var archiveItemOperation = new ItemArchivingOperation(this, targetMailbox, targetFolderPath);
            archiveItemOperation.Start(archivingEntry);
        }
        #endregion -- ArchivingOperations --

        #region -- Main --

        /// <summary>
        /// The ...To methods archive nothing until the user affirms the target dialog. The
        /// ArchiveWhat value tells that dialog what kind of source is being archived.
        /// </summary>
        public void ArchiveSelectionTo(IList<ArchivingEntry> archivingEntries)
        {
            LaunchArchiveToDialog(ArchiveWhat.Items,
                (targetMailbox, targetFolderPath) => ArchiveSelection(archivingEntries, targetMailbox, targetFolderPath));
        }

        public void ArchiveFolderTo(ArchivingFolder folder)
        {
            // The named arguments skip includeSubfolders and leave it null, so the folder
            // operation decides for itself.
            LaunchArchiveToDialog(ArchiveWhat.Folder,
                (targetMailbox, targetFolderPath) => ArchiveFolder(folder, targetMailbox: targetMailbox,
                    targetFolderPath: targetFolderPath));
        }

        public void ArchiveItemTo(ArchivingEntry archivingEntry)
        {
            LaunchArchiveToDialog(ArchiveWhat.Items,
                (targetMailbox, targetFolderPath) => ArchiveItem(archivingEntry, targetMailbox, targetFolderPath));
        }

        /// <summary>
        /// Two dialogs run in sequence. The file picker's Affirmed handler opens the target dialog,
        /// and that dialog's Affirmed handler starts a filesystem operation with the chosen paths.
        /// </summary>
        public void ArchiveFilesTo()
        {
            LaunchSelectFilesDialog(sourceFilePaths =>
            {
                LaunchArchiveToDialog(ArchiveWhat.Files,
                    (targetMailbox, targetFolderPath) =>
                    {
                        var archiveFilesOperation = new FilesystemArchivingOperation(this, targetMailbox, targetFolderPath);
                        archiveFilesOperation.Start(sourceFilePaths);    
                    });
            });    
        }
        #endregion -- Main --        

        #region -- GUI --

        public void LaunchSettingsDialog()
        {
            IArchiveSettingsDialog dialog;
            // Launch is called only when the factory returns true; otherwise this method does
            // nothing further.
            if (DialogFactory.CreateOrActivateArchiveSettingsDialog(out dialog))
                dialog.Launch();
        }

        public void LaunchTroubleshooter()
        {
            var buttonBaseDirectoryPath = EntryAssemblyMetadata.CodeBaseDirectoryPath;
            ProcessLauncher.Current.LaunchTroubleshooter(buttonBaseDirectoryPath);
        }
        
        public void LaunchHelpManual()
        {
            var buttonBaseDirectoryPath = EntryAssemblyMetadata.CodeBaseDirectoryPath;

            var onlineManualUrl = Core.Properties.Settings.Default.OnlineManualURL;
            // Both the code base directory and the configured online manual URL are handed over;
            // ProcessLauncher decides which one it uses.
            ProcessLauncher.Current.LaunchHelpManual(buttonBaseDirectoryPath, onlineManualUrl);
        }

        public void LaunchAboutDialog()
        {
            IAboutAddonDialog dialog;
            if (DialogFactory.CreateOrActivateAboutAddonDialog(out dialog))
                dialog.Launch();
        }

        #endregion -- GUI --

        public IntPtr GetActiveWindowHandle()
        {
            // Returns IntPtr.Zero when the coordinator was built without an Outlook application.
            if (OutlookApplication == null)
                return IntPtr.Zero;

            return OutlookApplication.GetActiveWindowHandle();
        }

        /// <summary>
        /// Creates a fresh dialog on each call and attaches the Affirmed handler before Launch. The
        /// handler reads the dialog's target mailbox and folder path at confirmation time and
        /// passes them to the action.
        /// </summary>
        void LaunchArchiveToDialog(ArchiveWhat archiveWhat, Action<logic.Mailbox, string> action)
        {
            var dialog = DialogFactory.CreateArchiveToDialog();
            dialog.Affirmed += (sender, e) =>
            {
                var targetMailbox = dialog.TargetMailbox;
                var targetFolderPath = dialog.TargetFolderPath;

                action.Invoke(targetMailbox, targetFolderPath);
            };
            dialog.Launch(archiveWhat);
        }

        /// <summary>
        /// Same pattern as LaunchArchiveToDialog: the chosen source file paths are read from the
        /// dialog only when it is affirmed.
        /// </summary>
        void LaunchSelectFilesDialog(Action<IList<string>> action)
        {
            var dialog = DialogFactory.CreateSelectFilesDialog();
            dialog.Affirmed += (sender, e) =>
            {
                var sourceFilePaths = dialog.SourceFilePaths;
                action.Invoke(sourceFilePaths);
            };
            dialog.Launch();
        }

        #region Properties

        public Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; private set; }

        public AssemblyMetadata EntryAssemblyMetadata { get; private set; }

        public IDialogFactory DialogFactory { get; private set; }

        public IClientFactory ClientFactoryVersionCheck { get; private set; }

        public IClientFactory ClientFactory { get; private set; }

        /// <summary>
        /// When false, Dispose leaves the client and dialog factories undisposed for their owner.
        /// </summary>
        public bool ShouldCloseFactories { get; private set; }

        public ArchiveSettings ArchiveSettings { get; private set; }

        /// <summary>
        /// Routes to the proxy of the current mode. The setter casts with 'as', so a value of the
        /// other proxy type is stored as null. Assigning null clears the current mode's proxy, as
        /// Dispose does.
        /// </summary>
        public IClientProxy ClientProxy 
        { 
            get 
            {
                if (isManualArchiving)
                    return this.ClientProxyManualArchiving;
                else
                    return this.ClientProxyArchiveAssistant;
            } 
            set 
            {
                if (isManualArchiving)
                    this.ClientProxyManualArchiving = value as ClientProxyManualArchiving;
                else
                    this.ClientProxyArchiveAssistant = value as ClientProxyArchiveAssistant;
            } 
        }

        public ClientProxyManualArchiving ClientProxyManualArchiving { get; private set; }

        public ClientProxyArchiveAssistant ClientProxyArchiveAssistant { get; private set; }

        public ClientProxyCheckVersion ClientProxyCheckVersion { get; private set; }
        
        public MessageHashGenerator MessageHashGenerator { get; private set; }

        public MailboxManager MailboxManager { get; private set; }

        public FolderPathResolver FolderPathResolver { get; private set; }

        public StoreManager StoreManager { get; private set; }

        #endregion Properties

        #region Disposal

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true when called from Dispose and false when called from the finalizer.
        /// Only the true path touches other managed objects, because during finalization they may
        /// already have been finalized. The isDisposed flag turns any repeat call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)         
                {
                    if (ClientProxy != null)
                        ClientProxy.Dispose();
                    if (this.ClientProxyArchiveAssistant != null)
                        this.ClientProxyArchiveAssistant.Dispose();
                    if (ClientProxyCheckVersion != null)
                        ClientProxyCheckVersion.Dispose();
                    if (ShouldCloseFactories)
                    {
                        if (ClientFactory != null)
                            ClientFactory.Dispose();
                        if (ClientFactoryVersionCheck != null)
                            ClientFactoryVersionCheck.Dispose();
                        if (DialogFactory != null)
                            DialogFactory.Dispose();
                    }
                }

                // set large fields to null
                ClientProxy = null;
                // These are cleared on both paths, so after disposal they read as null even when
                // ShouldCloseFactories left the factories alive.
                ClientFactory = null;
                DialogFactory = null;

                // mark state
                this.isDisposed = true;
            }
        }

        ~ArchivingCoordinator()
        {
            Dispose(false);
        }

        #endregion Disposal

        /// <summary>
        /// Created only in assistant mode; both this and factory stay null in manual mode.
        /// </summary>
        private LimitedConcurrencyLevelTaskScheduler lcts;
        private TaskFactory factory;
        /// <summary>
        /// Fixed at construction. It decides which proxy ClientProxy reads and writes, and which
        /// objects the constructor creates.
        /// </summary>
        private bool isManualArchiving;

        #region Fields

        // mark whether object has been disposed
        private bool isDisposed;

        #endregion Fields
    }
}
