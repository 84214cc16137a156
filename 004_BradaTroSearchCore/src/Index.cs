/*
 * Maintains one dtSearch full-text index for a single mail database, split into a main folder and
 * numbered subindex folders, next to a versioned MetaStore that maps messages to subindex and
 * document ids. Synchronise pulls changes from the store over WCF, first in bulk pages driven by a
 * Cookie and then by timestamp, and ApplyMessageUpdates turns each ResultSet into removals,
 * additions and tag updates. Merge folds every folder back into the main one. Rebuild grows a
 * replacement index under a sibling _REBUILD root, and Synchronise swaps it in once it catches up.
 * State survives restarts in an index.xml settings file with a .bak fallback, written by SaveState
 * and read by LoadState through Initialise.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using dtSearch.Engine;
using System.Xml;
using System.IO;
using System.Threading;
using System.Text;
using LANDETRO.VSS;
using Store.Core;
using Store.Dal.Elements.Email;
using BradaTro.WCF.Base;
using BradaTro.Common.Utilities;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
using BradaTro.Common.Utilities.Threading;
using BradaTro.Search.Base;
using BradaTro.Search.Base.Utilities;
using BradaTro.Search.Meta;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// After construction, call Initialise before any other operation: it loads or creates the
    /// version, the MetaStore and the sync state. While a rebuild is running, several members pass
    /// the call to the nested rebuilding index.
    /// </summary>
    public class Index
    {
        #region Members

        /// <summary>
        /// Either 1 or 2, which selects MetaStoreV1 or MetaStoreV2. It is set by
        /// InitialiseMetaAndVersion for a new index, or mapped back from the persisted legacy value
        /// by LoadState.
        /// </summary>
        private int version;
        /// <summary>
        /// This is the value written to the settings file's version attribute, always Version plus
        /// Constants.LegacyIndexVersioningBase. LoadState switches on it to recover Version.
        /// </summary>
        private int legacyVersion;
        private string dbGuid;
        private string name;
        private string path;
        /// <summary>
        /// This is the sync cursor, persisted as the timestamp attribute. In bulk mode it holds the
        /// cookie number. In normal mode it holds the highest store timestamp applied so far.
        /// </summary>
        private long timestamp;
        /// <summary>
        /// Persisted as localtimestamp. Together with Timestamp it rebuilds the Cookie for the next
        /// bulk page.
        /// </summary>
        private long endTimestamp;
        /// <summary>
        /// The subindex that receives new documents. The constructor derives it from the folders on
        /// disk, AddMessagesToIndex advances it, FinishMerge resets it to 0, and a completed
        /// rebuild copies it over.
        /// </summary>
        private int currentSubindex;
        private IndexState indexState;
        private MetaStore metaStore;
        private Logger logger;
        private Logger loggerMerge;
        /// <summary>
        /// One collection is reused as the dtSearch data source for every batch. It is cleared
        /// before each batch is filled. Its StopEvent is handed to MetaStore.Initialise, and
        /// StopIndexing and ResumeIndexing act through it.
        /// </summary>
        private NewMessageCollection newMessageCollection;
        private VssWriterListener vssWriterListener;
        /// <summary>
        /// Non-null only while a rebuild is in progress. Synchronise sets it back to null after
        /// swapping the rebuilt folder into place.
        /// </summary>
        private Index rebuildingIndex;
        /// <summary>
        /// Only SaveState takes this lock, and only as a writer, so two concurrent saves cannot
        /// interleave their file writes.
        /// </summary>
        private ReaderWriterLock stateLock;

        #endregion

        #region Properties

        #region Abstract

        public int Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        protected int LegacyVersion
        {
            get { return this.legacyVersion; }
            set { this.legacyVersion = value; }
        }

        public string DbGuid
        {
            get { return this.dbGuid; }
            protected set { this.dbGuid = value; }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string RootPath
        {
            get { return this.path; }
            protected set { this.path = value; }
        }

        /// <summary>
        /// The suffix is appended to the root path string itself, so a root of C:\Data\Idx1
        /// rebuilds in the sibling folder C:\Data\Idx1_REBUILD.
        /// </summary>
        private string RebuildRootPath
        {
            get
            {
                return this.RootPath + "_REBUILD";
            }
        }

        internal string MainIndexPath
        {
            get { return System.IO.Path.Combine(this.path, this.MainIndexFolderName); }
        }

        private string MergedIndexPath
        {
            get { return System.IO.Path.Combine(this.path, this.MergedIndexFolderName); }
        }

        /// <summary>
        /// The constructor turns -1 into 0, and no other code sets -1, so in practice this resolves
        /// to a numbered subindex path.
        /// </summary>
        private string CurrentIndexPath
        {
            get
            {
                if (this.currentSubindex == -1)
                {
                    return this.MainIndexPath;
                }
                else
                {
                    return this.GetSubindexPath(this.currentSubindex);
                }
            }
        }

        /// <summary>
        /// For example, with MaxSubindices of 10 this becomes true once currentSubindex reaches 9,
        /// because 9 + 1 &gt; 9.
        /// </summary>
        public bool NeedsImmediateMerge
        {
            get
            {
                if (this.rebuildingIndex == null)
                {
                    return (this.currentSubindex + 1) > IndexingSettings.Instance.MaxSubindices - 1;
                }
                else
                {
                    // Making an assumption here that the rebuild index is now active
                    // so check that instead of this index
                    // - see Synchronise()
                    return this.rebuildingIndex.NeedsImmediateMerge;
                }
            }
        }

        /// <summary>
        /// Right after AddMessagesToIndex advances currentSubindex, the new folder does not exist
        /// yet. In that case the previous subindex supplies the last doc id, so numbering carries
        /// on across folders.
        /// </summary>
        private int LastDocId
        {
            get
            {
                string path = this.GetSubindexPath(this.currentSubindex);
                if (!System.IO.Directory.Exists(path))
                    path = this.GetSubindexPath(this.currentSubindex - 1);
                return Convert.ToInt32(IndexJob.GetIndexInfo(path).LastDocId);
            }
        }

        /// <summary>
        /// Like LastDocId, this falls back to the previous subindex when the current folder does
        /// not exist yet. The count lets AddMessagesToIndex decide whether the next batch still
        /// fits.
        /// </summary>
        private int LastDocCount
        {
            get
            {
                string path = this.GetSubindexPath(this.currentSubindex);
                if (!System.IO.Directory.Exists(path))
                    path = this.GetSubindexPath(this.currentSubindex - 1);
                return Convert.ToInt32(IndexJob.GetIndexInfo(path).DocCount);
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Swaps the extension, so index.xml becomes index.bak in the same folder.
        /// </summary>
        protected string BackupSettingsFilePath
        {
            get
            {
                return Path.ChangeExtension(this.SettingsFilePath, "bak");
            }
        }

        protected string SettingsFilePath
        {
            get
            {
                return Index.GetSettingsFilePath(this.path, Index.SettingsFileName);
            }
        }

        #endregion

        #region Internal

        internal long Timestamp
        {
            get { return this.timestamp; }
            set { this.timestamp = value; }
        }

        internal long EndTimestamp
        {
            get { return this.endTimestamp; }
            set { this.endTimestamp = value; }
        }

        #endregion

        #region Public

        public IndexState IndexState
        {
            get { return this.indexState; }
        }

        public MetaStore MetaStore
        {
            get { return this.metaStore; }
            protected set { this.metaStore = value; }
        }

        /// <summary>
        /// Requires both the root folder and the settings file. A folder without index.xml counts
        /// as absent, and Initialise then treats it as a new index.
        /// </summary>
        public bool Exists
        {
            get { return Directory.Exists(this.RootPath) && File.Exists(this.SettingsFilePath); }
        }

        #endregion

        #region Virtual

        protected string MainIndexFolderName
        {
            get { return "index"; }
        }

        protected string SubindexFolderName
        {
            get { return "index"; }
        }

        protected string MergedIndexFolderName
        {
            get { return "merged"; }
        }

        /// <summary>
        /// The main folder, if present, comes first, followed by subindices 0 up to MaxSubindices
        /// inclusive. The scan stops at the first missing subindex, so folders after a gap are not
        /// listed.
        /// </summary>
        public virtual List<string> AllIndexFolders
        {
            get
            {
                List<string> folders = new List<string>();

                if (Directory.Exists(this.MainIndexPath))
                {
                    folders.Add(this.MainIndexPath);
                }

                for (int i = 0; i < IndexingSettings.Instance.MaxSubindices + 1; i++)
                {
                    string path = this.GetSubindexPath(i);
                    if (!Directory.Exists(path))
                    {
                        break;
                    }

                    folders.Add(path);
                }

                return folders;
            }
        }

        /// <summary>
        /// During a rebuild, this reports the rebuilding index's figures rather than this index's.
        /// Otherwise it sums size and document count over every folder from AllIndexFolders.
        /// </summary>
        public IndexStatistics Statistics
        {
            get
            {
                if (this.rebuildingIndex != null)
                {
                    return this.rebuildingIndex.Statistics;
                }

                List<string> indexFolders = this.AllIndexFolders;
                ulong indexSizeBytes = 0;
                uint itemCount = 0;
                for(int i = 0; i < indexFolders.Count; i++ ) 
                {
                    string indexFolder = indexFolders[i];
                    IndexInfo info = IndexJob.GetIndexInfo(indexFolder);
                    indexSizeBytes += info.IndexSize;
                    itemCount += info.DocCount;
                }

                return new IndexStatistics(indexSizeBytes, itemCount);
            }
        }

        #endregion

        #region Static

        protected static string SettingsFileName
        {
            get { return "index.xml"; }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Only in-memory state is set up here: the settings file is not read until Initialise.
        /// Timestamps default to long.MinValue, the same value Rebuild resets them to when it
        /// starts from scratch.
        /// </summary>
        public Index( string dbGuid, string name, string path, bool paused, long timestamp=long.MinValue, long endTimestamp=long.MinValue, bool isBulk=true, bool isMerging=false, bool isValid=true, int subindexes=0)
        {
            // Kept as the identifier for this index's general log output. Merge operations log
            // through the separate "Merge" logger created below.
            string loggerId = string.Format("Index", this.Version);
            this.dbGuid = dbGuid;
            this.name = name;
            this.path = path;
            this.timestamp = timestamp;
            this.endTimestamp = endTimestamp;
            this.indexState = new IndexState(paused, isBulk, isMerging, isValid);
            this.logger = new Logger(loggerId);
            this.loggerMerge = new Logger("Merge");
            // A null dbGuid is replaced by Guid.Empty here, because the Guid constructor would not
            // accept null.
            this.newMessageCollection = new NewMessageCollection(dbGuid == null ? Guid.Empty : new Guid(dbGuid), this.MainIndexPath);
            this.vssWriterListener = new VssWriterListener("VSSIndex");
            this.stateLock = new ReaderWriterLock();

            // Ignore the subindexes value input to the constructor and work it out here
            // We can also have selective rebuilds/deletes of subindices so we need to recalculate what the state of the existing indexes is
            for (int i = -1; i < IndexingSettings.Instance.MaxSubindices; i++)
            {
                string subindexPath = this.GetSubindexPath(i);
                if (!Directory.Exists(subindexPath))
                {
                    if (i == -1)
                    {
                        continue;
                    }

                    break;
                }

                // The field starts at 0. With subindex folders 0, 1 and 2 but not 3, the scan ends
                // at 2. With folders 0 and 2 only, it stops at the gap and ends at 0.
                this.currentSubindex = i;
            }

            // This holds only when the -1 path exists and subindex 0 does not.
            if (this.currentSubindex == -1)
            {
                this.logger.Info("Loaded index {0} with no subindices", this.dbGuid);
                this.currentSubindex = 0;
            }
            else
            {
                this.logger.Info("Loaded index {0} with current subindex {1}", this.dbGuid, this.currentSubindex);
            }

            if (Directory.Exists(this.RebuildRootPath))
            {
                this.logger.Info("Rebuild detected upon loading index");

                // We only need to worry about subindexing for the main index, not the rebuilding one
                this.rebuildingIndex = new Index(this.DbGuid, this.name + "_REBUILD", this.RebuildRootPath, false);
                // Creating the rebuilding index here, before Initialise runs, means a "Rebuild"
                // state read by LoadState reaches Rebuild with rebuildingIndex already set.
                // Rebuild then returns early and keeps the existing _REBUILD folder.
                this.rebuildingIndex.Initialise(false);
            }
        }

        /// <summary>
        /// With validateOnly, the MetaStore is not initialised from the loaded settings, and a
        /// missing index is marked invalid instead of being created.
        /// </summary>
        public void Initialise(bool validateOnly)
        {
            if (this.Exists)
            {
                // On a failure to load the state file, revert to the backup file and try that

                if (!(this.LoadState(this.SettingsFilePath, !validateOnly) || this.LoadState(this.BackupSettingsFilePath, !validateOnly)))
                {
                    // Load state will throw exceptions where it expects to find certain XML using selectsinglenode,
                    // hence may have left the state as valid.. set it to invalid explicitly here
                    this.IndexState.IsValid = false;
                }
            }
            else if (validateOnly)
            {
                this.IndexState.IsValid = false;
            }
            else
            {
                // The index is missing and may be created, so it starts with the configured
                // version and a fresh MetaStore.
                this.InitialiseMetaAndVersion();
            }
        }

        /// <summary>
        /// Sets up a brand-new or freshly swapped-in index. It takes the version from
        /// IndexingSettings, derives the persisted legacy version, and creates and initialises the
        /// matching MetaStore against RootPath.
        /// </summary>
        private void InitialiseMetaAndVersion()
        {
            this.Version = IndexingSettings.Instance.NewIndexVersion;
            this.LegacyVersion = this.Version + Constants.LegacyIndexVersioningBase;

            bool metaInitialised = false;
            switch (this.Version)
            {
                case 2:
                    this.MetaStore = new MetaStoreV2(this.RootPath, this.SubindexFolderName);
                    // The collection must know the version so that it produces data in the form
                    // the chosen MetaStore expects.
                    this.newMessageCollection.Version = this.Version;
                    metaInitialised = this.MetaStore.Initialise(this.DbGuid, this.newMessageCollection.StopEvent);
                    break;
                case 1:
                    this.MetaStore = new MetaStoreV1(this.RootPath, this.SubindexFolderName);
                    this.newMessageCollection.Version = this.Version;
                    metaInitialised = this.MetaStore.Initialise(this.DbGuid, this.newMessageCollection.StopEvent);
                    break;
                default:
                    // An unrecognised configured version still gets a V2 store, and Version and
                    // LegacyVersion are then overwritten to match it.
                    this.MetaStore = new MetaStoreV2(this.RootPath, this.SubindexFolderName);
                    this.newMessageCollection.Version = this.Version;
                    metaInitialised = this.MetaStore.Initialise(this.DbGuid, this.newMessageCollection.StopEvent);

                    this.Version = 2;
                    this.LegacyVersion = Constants.LegacyIndexVersioningBase + this.Version;
                    this.logger.Warning("Invalid new index version setting: {0}. Defaulting to 2.", this.Version);
                    break;
            }

            // A MetaStore that fails to initialise leaves the object usable, but the index is
            // marked invalid, so Synchronise and Merge skip it.
            if (!metaInitialised)
            {
                this.logger.Warning("MetaStore could not be initialised; index is not valid without it");
                this.IndexState.IsValid = false;
            }
        }

        public string GetSubindexPath(int subindex)
        {
            return IndexHelper.GetSubindexPath(this.path, this.SubindexFolderName, subindex);
        }

        /// <summary>
        /// A folder counts as a usable index only if it contains index_a.ix. AddMessagesToIndex
        /// uses this to decide whether dtSearch must create the index before adding to it.
        /// </summary>
        public bool IndexFolderExists(int subindex)
        {
            string path = this.GetSubindexPath(subindex);
            string indexFilepath = System.IO.Path.Combine(path, "index_a.ix");
            if (Directory.Exists(path) && File.Exists(indexFilepath))
                return true;
            return false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Nukes the index folder and marks for re-initialisation.
        /// Can run on non-errored previously or current state
        /// </summary>
        public bool Rebuild()
        {
            try
            {
                // Only one rebuild runs at a time. A repeated request while one is in progress
                // reports success without doing anything.
                if (this.rebuildingIndex != null)
                {
                    return true;
                }

                // A valid index whose root folder still exists can keep serving searches while a
                // replacement is built beside it. Any other index is wiped and rebuilt in place.
                bool wasValid = this.IndexState.IsValid && Directory.Exists(this.RootPath);
                if (wasValid)
                {
                    // Ensure operations are stopped on the actual index
                    this.StopIndexing(false);
                }

                // Every disk change here happens inside a VSS participation scope, and nothing is
                // touched if a VSS shutdown is under way.
                using (VssWriterListener.VssParticipation participation = this.vssWriterListener.CheckVssParticipation())
                {
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        this.logger.Error("Rebuild failed because of VSS shutdown");
                        return false;
                    }

                    // A leftover _REBUILD folder, for example from an interrupted earlier rebuild,
                    // is deleted so the new rebuild starts empty.
                    if (Directory.Exists(this.RebuildRootPath))
                    {
                        this.logger.Info("Deleting index {0} folder (the _REBUILD root folder) for rebuild operation...", this.Name);
                        if (Directory.Exists(this.RebuildRootPath))
                        {
                            Directory.Delete(this.RebuildRootPath, true);
                        }
                        this.logger.Info("Index {0} folder deleted (_REBUILD root folder) for rebuild operation", this.Name);
                    }

                    // The new state is unpaused, bulk, not merging and valid. For the in-place
                    // path this makes the next Synchronise fetch everything from the start.
                    this.indexState = new IndexState(false, true, false, true);

                    // Synchronise recurses into this nested index until its bulk load finishes,
                    // then swaps its folder over RootPath.
                    if (wasValid)
                    {
                        this.rebuildingIndex = new Index(this.DbGuid, this.name + "_REBUILD", this.RebuildRootPath, false);
                        this.rebuildingIndex.Initialise(false);
                        this.SaveState();
                    }
                    else
                    {
                        this.logger.Info("Deleting index {0} folder (the actual root folder) for rebuild operation...", this.Name);
                        if (Directory.Exists(this.RootPath))
                        {
                            Directory.Delete(this.RootPath, true);
                        }
                        this.logger.Info("Index {0} folder deleted (actual root folder) for rebuild operation", this.Name);
                        this.Timestamp = Int64.MinValue;
                        this.EndTimestamp = Int64.MinValue;
                        this.currentSubindex = 0;
                        // The root folder was just deleted, so Exists is false and
                        // Initialise(false) falls through to InitialiseMetaAndVersion, creating a
                        // fresh MetaStore.
                        this.Initialise(false);
                    }

                    // This records the "Rebuild" state for the swap path, so a restart recreates
                    // the nested index from the constructor.
                    this.SaveState();

                    return true;
                } 
            }
            catch (Exception ex)
            {
                // Any I/O or initialisation exception ends up here, and the method reports false
                // instead of throwing.
                this.logger.Error("Failed to delete index folder for rebuild: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Retries messages recorded as failed during earlier indexing. It removes them from the
        /// index, then fetches each one again and reindexes it. Exceptions are logged, not
        /// rethrown, so Synchronise continues either way.
        /// </summary>
        public void ProcessFailedMessages()
        {
            try
            {
                //Messages that were not indexed correctly (TIF)  
                string failedMessagesPath = this.MainIndexPath;
                // MainIndexPath is RootPath combined with "index", so the failed-message list is
                // read from the root folder itself.
                if (failedMessagesPath.EndsWith("index", StringComparison.InvariantCultureIgnoreCase))
                {
                    failedMessagesPath = System.IO.Directory.GetParent(failedMessagesPath).FullName;
                }
                BradaTro.Search.Base.FailedMessages existingFailedMessages = BradaTro.Search.Base.FailedMessages.LoadData(failedMessagesPath);
                if (existingFailedMessages.Messages.Count > 0)
                {
                    // Reindexing is skipped while merging, paused or invalid. The list stays as it
                    // is for a later sync.
                    if (!this.IndexState.IsMerging && !this.IndexState.Paused && this.IndexState.IsValid) 
                    {
                        // process failed messages only when index is not being merged or paused or in invalid state
                        this.logger.Info("Process failed messages. Total: " + existingFailedMessages.Messages.Count.ToString());

                        //Remove original before re-indexing
                        this.RemoveMessagesFromIndex(new List<int>(existingFailedMessages.Messages.Select(fm => fm.MessageId)));

                        Store.Dal.Elements.Email.DetailedMessage[] retrievedMessages = null;
                        Guid databaseGuid = new Guid(this.DbGuid);

                        using (WCFClient<IEmailMessageRetrieval> client = new WCFClient<IEmailMessageRetrieval>())
                        {
                            foreach (BradaTro.Search.Base.FailedMessage fm in existingFailedMessages.Messages)
                            {
                                // Messages are fetched one id per call. A message the store no
                                // longer returns is taken off the failed list rather than retried
                                // forever.
                                retrievedMessages = client.Client.GetBulkDetailedMessages(databaseGuid, new int[] { fm.MessageId });
                                if (retrievedMessages == null || retrievedMessages.Length == 0)
                                {
                                    this.logger.Info("Message ID [{0}] will be removed from the failed message list as it does not exist in database.", fm.MessageId);
                                    BradaTro.Search.Base.FailedMessages.RemoveFailedMessage(failedMessagesPath, new BradaTro.Search.Base.FailedMessage(fm.MessageId));
                                }
                                else
                                {
                                    this.ApplyFailedMessage(retrievedMessages[0], databaseGuid);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.logger.Warning("Failed messages not processed because state is either Paused, InValid or Merging");
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Failed on ProcessFailedMessages. error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Checks that the MetaStore belongs to this database GUID and that every index folder
        /// reports documents. A folder with zero documents triggers an automatic Rebuild.
        /// </summary>
        public void Validate()
        {
            this.logger.Info("Validate: [{0}]", this.Name);

            bool wasValid = this.IndexState.IsValid;
            bool isValid = true;

            try
            {
                if (!this.MetaStore.IsGuidValid(this.DbGuid))
                {
                    this.logger.Warning("Guids don't match!");
                    isValid = false;
                }
                //Check for corrupted index files on all subindices
                List<string> indices;
                indices = this.AllIndexFolders;
                for(int i = 0; i < indices.Count; i++ ) 
                {
                    string indexFolder = indices[i];
                    IndexInfo info = IndexJob.GetIndexInfo(indexFolder);
                    int docCount =  Convert.ToInt32(info.DocCount);
                    // dtSearch reporting zero or fewer documents for an existing folder is treated
                    // as corruption. One rebuild covers all folders, so the loop stops.
                    if (docCount <= 0)
                    {
                        this.logger.Warning("Index is corrupt. Auto Rebuild Index.");
                        this.Rebuild();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("Failed to validate {0}: {1}", this.Name, ex.ToString());
                isValid = false;
            }

            // State is saved only when validity actually changes, so repeated validation does not
            // rewrite the settings file.
            if (wasValid != isValid)
            {
                this.IndexState.IsValid = isValid;
                this.SaveState();
            }
        }

        /// <summary>
        /// Runs one sync step and returns true when the caller should notify its service: on the
        /// switch from bulk to normal, on every normal-mode pass, or when a rebuild completes. A
        /// VSS-shutdown exception from ApplyMessageUpdates is not caught here and reaches the
        /// caller.
        /// </summary>
        public bool Synchronise()
        {
            bool notifyServiceNecessary = false;

            // Report reason for skipping

            if (!this.IndexState.IsValid)
            {
                this.logger.Warning("Skipping sync [{0}]. Corrupt", this.Name);
            }
            else if (this.IndexState.Paused)
            {
                this.logger.Info("Skipping sync [{0}]. Paused", this.Name);
            }
            else if (this.IndexState.IsMerging)
            {
                this.logger.Info("Skipping sync [{0}]. Merging", this.Name);
            }
            else
            {
                //Messages that were not indexed correctly (TIF)
                this.ProcessFailedMessages();

                //  If a rebuild is in progress for this index, recurse into the rebuilding index
                //  Once it has caught up, we need to swap the rebuilding index root folder with
                //  the actual index's root folder, followed by a fresh initialisation of the actual index
                if (this.rebuildingIndex != null)
                {
                    this.logger.Info("Recursing into rebuilding index...");

                    // The rebuilding index returns true once its bulk load turns normal, because
                    // its normal-mode branch also returns true. That result doubles as the signal
                    // that the rebuild has caught up.
                    if (notifyServiceNecessary = this.rebuildingIndex.Synchronise())
                    {
                        this.logger.Info("Rebuilding complete... swapping root folders...");
                        //Clean up
                        IndexCacheManager.Instance.RemoveFromIndexCache(this.AllIndexFolders);
                        this.rebuildingIndex.MetaStore.Recycle();
                        this.MetaStore.Recycle();
                        DiskHelper.Instance.ReplaceDir(this.rebuildingIndex.RootPath, this.RootPath);

                        // The MetaStore must be recreated against the swapped-in folder, because
                        // the old instance was recycled above.
                        this.InitialiseMetaAndVersion();

                        this.logger.Info("Well, that seems to have worked.");

                        this.Timestamp = this.rebuildingIndex.Timestamp;
                        this.EndTimestamp = this.rebuildingIndex.EndTimestamp;
                        // Taking the rebuilt index's cursor and subindex lets the next sync
                        // continue from where the rebuild stopped, instead of starting bulk
                        // indexing again.
                        this.currentSubindex = this.rebuildingIndex.currentSubindex;
                        this.IndexState.IsBulk = false; // Don't need the rebuild index's bulk flag - already done
                        this.rebuildingIndex = null;
                        // Rebuild stopped this index's collection, so indexing has to be resumed
                        // before the next batch.
                        this.ResumeIndexing();// Resume writing from the new subindex where the rebuildingIndex left off
                        this.SaveState();
                    }
                }
                else
                {
                    int batchSize = IndexingSettings.Instance.BatchSize;
                    // The cookie is built from the persisted cursor pair. The bulk call updates it
                    // by reference to point past the page it returned.
                    Cookie cookie = new Cookie(this.Timestamp, this.EndTimestamp);
                    Guid dbguid = new Guid(this.DbGuid);
                    ResultSet resultSet = null;

                    //BULK INDEXING
                    if (this.IndexState.IsBulk)
                    {
                        using (WCFClient<ISync> client = new WCFClient<ISync>())
                        {
                            this.logger.Info("Sync [{0}] in bulk mode", this.Name);
                            // Passing the cookie by ref lets the service move it forward. The
                            // comparison below relies on the service leaving it unchanged when no
                            // bulk data remains.
                            resultSet = client.Client.GetBulkDetailedMessages(dbguid, null, ref cookie, null, null, batchSize);
                        }
                        // If the cookie is unchanged, we are now 'live'
                        if (cookie.Equals(new Cookie(this.Timestamp, this.EndTimestamp)))
                        {
                            // When the bulk pages are exhausted, the index becomes live and the
                            // cursor jumps to the cookie's local timestamp, from which normal mode
                            // continues.
                            this.IndexState.IsBulk = false;
                            this.Timestamp = cookie.LocalTimestamp;

                            this.logger.Info("Sync [{0}] Bulk to normal", this.Name);
                            notifyServiceNecessary = true;
                        }
                        else
                        {
                            this.Timestamp = cookie.Number;
                        }

                        // Both branches store LocalTimestamp as EndTimestamp, so the next Cookie
                        // is rebuilt from Timestamp and this value.
                        this.EndTimestamp = cookie.LocalTimestamp;

                        // ApplyMessageUpdates may push Timestamp further forward, to the highest
                        // item timestamp in the page, before the state is saved.
                        this.ApplyMessageUpdates(resultSet, dbguid);
                        this.SaveState();
                    }
                    //NORMAL INDEXING
                    else
                    {
                        long storeTimestamp = 0;
                        notifyServiceNecessary = true;

                        //Get latest timestamp from Store
                        using (WCFClient<Store.Cache.IUpdates> client = new WCFClient<Store.Cache.IUpdates>())
                        {
                            // A negative store timestamp is treated as no updates by the check
                            // that follows.
                            storeTimestamp = client.Client.GetDatabaseTimestamp(dbguid);
                        }

                        //GET UPDATED MESSAGES
                        bool gotNewMessages = storeTimestamp >= 0 && storeTimestamp > this.Timestamp;

                        this.logger.Info("Sync [{3}] Index TS: {0} Store TS: {1} ({2})",
                            this.Timestamp, storeTimestamp, gotNewMessages ? "normal mode" : "no updates", this.Name);

                        // Example: index at 100 and store at 150. Changes after 100 are fetched,
                        // and ApplyMessageUpdates raises Timestamp to the newest item it saw.
                        if (gotNewMessages)
                        {
                            using (WCFClient<ISync> client = new WCFClient<ISync>())
                            {
                                resultSet = client.Client.GetBulkDetailedMessages(dbguid, null, this.Timestamp, batchSize);
                            }

                            int itemCount = this.ApplyMessageUpdates(resultSet, dbguid);

                            // If store timestamp equals index timestamp when we don't get any more messages, then we've caught up
                            if (itemCount == 0)
                            {
                                // If the fetch returned nothing even though the store is ahead,
                                // the cursor jumps to the store timestamp. Without this, every
                                // later sync would ask for the same empty range.
                                this.Timestamp = storeTimestamp;
                            }

                            this.SaveState();
                        }
                    }
                }
            }

            return notifyServiceNecessary;
        }

        /// <summary>
        /// Indexes one failed message by itself. ProcessFailedMessages is set on the collection so
        /// that this batch is handled as a retry. Returns false without indexing when VSS is
        /// shutting down.
        /// </summary>
        private bool ApplyFailedMessage(Store.Dal.Elements.Email.DetailedMessage msg, Guid dbGuid)
        {
            using (VssWriterListener.VssParticipation participation = this.vssWriterListener.CheckVssParticipation())
            {
                if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    this.logger.Error("ProcessFailedMessages failed due to VSS shutdown");
                    return false;
                }
                this.newMessageCollection.Clear();
                this.logger.Info("Index failed Message: [{0}]", msg.MessageId);
                this.newMessageCollection.Add(msg);
                this.AddMessagesToIndex(true);
            }
            return true;
        }
            
        /// <summary>
        /// Applies one ResultSet and returns its total item count: new messages plus tag updates
        /// plus deletions. Synchronise treats a total of 0 as caught up. Each item moves Timestamp
        /// up to the maximum timestamp seen, never down.
        /// </summary>
        private int ApplyMessageUpdates(ResultSet resultSet, Guid dbGuid)
        {
            int itemCount = 0;
            int messageCount = resultSet.NewMessages == null ? 0 : resultSet.NewMessages.Length;
            int tagCount = resultSet.TagUpdates == null ? 0 : resultSet.TagUpdates.Length;
            int deletionCount = resultSet.DeletedMessages == null ? 0 : resultSet.DeletedMessages.Length;

            itemCount += messageCount;
            itemCount += tagCount;
            itemCount += deletionCount;

            this.logger.Info("New: {0} Upd: {1} Del: {2}", messageCount, tagCount, deletionCount);

            if (resultSet != null)
            {
                List<int> messageIdsToDelete = new List<int>();

                // A VSS shutdown aborts the whole batch with an exception before any index change.
                // Timestamp is not advanced and nothing is saved.
                using (VssWriterListener.VssParticipation participation = this.vssWriterListener.CheckVssParticipation())
                {
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        this.logger.Error("Sync failed because of VSS shutdown");
                        throw new Exception(string.Format("Index synchronisation for {0} failed because of VSS shutdown", this.Name));
                    }

                    //DELETED MESSAGES
                    if (resultSet.DeletedMessages != null && resultSet.DeletedMessages.Length > 0)
                    {
                        for (int i = 0; i < resultSet.DeletedMessages.Length; i++)
                        {
                            DeletedMessage dmsg = resultSet.DeletedMessages[i];

                            this.logger.Info("Deleted message: " + dmsg.MessageId);
                            // Math.Max keeps the cursor monotonic even when the items arrive out
                            // of timestamp order.
                            this.Timestamp = Math.Max(this.Timestamp, dmsg.TimeStamp);
                            messageIdsToDelete.Add(dmsg.MessageId);
                        }
                    }

                    //NEW MESSAGES
                    this.newMessageCollection.Clear();
                    if (resultSet.NewMessages != null)
                    {
                        foreach (GenericMessage msg in resultSet.NewMessages)
                        {
                            this.logger.Info("New message: {0} ({1})", msg.MessageId, msg.ChangeInOwner ? "owner change" : "new");

                            this.Timestamp = Math.Max(this.Timestamp, msg.TimeStamp);

                            // An owner change is applied as a delete followed by a fresh add, so
                            // the old document is removed before the new one is written below.
                            if (msg.ChangeInOwner)
                            {
                                messageIdsToDelete.Add(msg.MessageId);
                            }

                            this.newMessageCollection.Add(msg as DetailedMessage);
                        }
                    }

                    // All removals run before the additions. A message that appears in both the
                    // deletions and the new messages therefore ends up indexed once.
                    if (messageIdsToDelete.Count > 0)
                    {
                        RemoveMessagesFromIndex(messageIdsToDelete);
                    }

                    if (this.newMessageCollection.Count > 0)
                    {
                        // False means this is an ordinary sync batch, not a retry of failed
                        // messages.
                        this.AddMessagesToIndex(false); 
                    }

                    //TAG UPDATES
                    if (resultSet.TagUpdates != null && resultSet.TagUpdates.Length > 0)
                    {
                        for (int i = 0; i < resultSet.TagUpdates.Length; i++)
                        {
                            TagUpdate tagUpdate = resultSet.TagUpdates[i];

                            this.logger.Info("Tag update: " + tagUpdate.MessageId);
                            // Tag changes go only to the MetaStore. The dtSearch documents are not
                            // reindexed for them.
                            this.Timestamp = Math.Max(this.Timestamp, tagUpdate.TimeStamp);
                        }

                        // All tag updates are passed to the MetaStore in one call, after the
                        // cursor has been moved past each of them.
                        this.metaStore.UpdateTags(resultSet.TagUpdates);
                    }                    
                }
            }

            return itemCount;
        }
            
        /// <summary>
        /// Writes the buffered newMessageCollection into the current subindex through a dtSearch
        /// IndexJob, starting at the next free doc id. Afterwards it records in the MetaStore which
        /// messages went into which subindex.
        /// </summary>
        private void AddMessagesToIndex(bool processFailedMessages)
        {
            // Both values are read before currentSubindex can advance, so they describe the
            // subindex that is currently being filled.
            int lastDocId = this.LastDocId;
            int lastSubindexDocCount = this.LastDocCount;

            int subindexMessageCount = this.newMessageCollection.Messages.Count;

            this.logger.Info("AddMessagesToIndex [{0}]. lastDocId: {1}, currentSubIndex: {2}",
                this.Name,
                lastDocId,
                this.currentSubindex);

            // Do subindexing to avoid the 2Gb files limitation imposed by dtSearch
            if (this.currentSubindex != 0 || (Directory.Exists(this.GetSubindexPath(0))))
            {
                // Example: with MaxEmailsInSubindex of 1000, a subindex holding 990 documents and
                // a batch of 20, 1010 > 999, so the batch goes into the next subindex.
                if ((lastSubindexDocCount + subindexMessageCount) > (IndexingSettings.Instance.MaxEmailsInSubindex - 1))
                {
                    this.currentSubindex++;
                }
            }

            // Doc ids keep counting up across subindices. The ids therefore stay unique when Merge
            // combines the folders with dtsIndexKeepExistingDocIds.
            int startingDocId = lastDocId + 1;

            using (IndexJob job = new IndexJob())
            {
                job.IndexPath =  this.CurrentIndexPath;
                // A new subindex, one without index_a.ix, must be created by the same job that
                // adds to it.
                job.ActionCreate = !this.IndexFolderExists(this.currentSubindex);
                job.ActionAdd = true;
                job.AutoCommitIntervalMB = IndexingSettings.Instance.AutoCommitIntervalMB;
                job.StoredFields = NewMessageCollection.StoredFields;
                job.DataSourceToIndex = this.newMessageCollection;
                job.StartingDocId = startingDocId;
                job.IndexingFlags = IndexingFlags.dtsAlwaysAdd;
                // Set on the collection before Execute, so it is already in effect while dtSearch
                // reads the messages.
                this.newMessageCollection.ProcessFailedMessages = processFailedMessages;

                this.logger.Info("Indexing path: {0}, starting DocId: {1}", job.IndexPath, job.StartingDocId);

                // A failed job is only logged here; nothing is thrown.
                bool success = job.Execute();
                if (!success)
                {
                    JobErrorInfo errors = job.Errors;
                    for (int i = 0; i < errors.Count; i++)
                    {
                        int errcode = errors.Code(i);
                        string errmsg = errors.Message(i);
                        this.logger.Error("dtSearch error {0} at AddMessagesToIndex: {1}", errcode, errmsg);
                    }
                }
            }

            // The MetaStore receives the messages that the collection reports as processed, stored
            // under the subindex the batch was written to.
            this.metaStore.AddMessages(this.currentSubindex, this.newMessageCollection.ProcessedMessages);
        }
            
        /// <summary>
        /// Removes messages in two stages. First the MetaStore drops them and returns their doc ids
        /// grouped by subindex. Then, for each subindex, a dtSearch remove-listed job deletes those
        /// doc ids.
        /// </summary>
        private void RemoveMessagesFromIndex(List<int> messageIdsToDelete)
        {
            SubindexDocIdCollection col = this.metaStore.DeleteMessages(messageIdsToDelete);
            IDictionary<int, List<int>> data = col.Data;
            foreach (int subindex in data.Keys)
            {
                List<int> docids = data[subindex];

                string path = IndexingSettings.Instance.TempPath;

                // A GUID file name keeps concurrent removals in the shared temp folder from
                // overwriting each other's lists.
                string tempFile = System.IO.Path.Combine(path, Guid.NewGuid() + ".txt");

                using (FileStream fs = File.Create(tempFile))
                {
                    this.logger.Info("Created temporary file {0}", tempFile);

                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        for (int i = 0; i < docids.Count; i++)
                        {
                            // Each line of the removal list is a doc id prefixed with ">", one
                            // document per line.
                            sw.WriteLine(string.Format(@">{0}", docids[i]));
                            this.logger.Info(@"Deleting [subindex {0} docid {1}] from index", subindex, docids[i]);
                        }
                    }
                }

                // The removal job runs against the subindex the MetaStore reported for these doc
                // ids, not against the current subindex.
                string subindexPath = this.GetSubindexPath(subindex);

                using (IndexJob job = new IndexJob())
                {
                    job.IndexPath = subindexPath;
                    // Only the listed documents are removed; the rest of the subindex is left as
                    // it is.
                    job.ActionRemoveListed = true;
                    job.ToRemoveListName = tempFile;
                
                    bool success = job.Execute();
                    if (!success)
                    {
                        JobErrorInfo errors = job.Errors;
                        for (int i = 0; i < errors.Count; i++)
                        {
                            int errcode = errors.Code(i);
                            string errmsg = errors.Message(i);
                            this.logger.Error("dtSearch error {0} at RemoveMessagesFromIndex: {1}", errcode, errmsg);
                        }
                    }
                }

                // Leaving a temp file behind is only a warning, so the removal is not treated as
                // failed.
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    this.logger.Warning("Failed to delete temporary file {0}: {1}", tempFile, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Persists the sync cursor, version, MetaStore engine, pause flag and a single state word
        /// to the settings file, keeping the previous file as the backup.
        /// </summary>
        public void SaveState()
        {
            this.logger.Info("Saving state: [{0}]", this.Name);

            using (WriterLock writerLock = new WriterLock(this.stateLock))
            {
                string currentState = string.Empty;
                string mergeState = "None";
                
                // Only one word is stored, chosen in the order Rebuild, Invalid, Merge, Bulk,
                // Normal. For example, an invalid index in bulk mode is saved as "Invalid", and
                // LoadState then restores it as bulk and invalid.
                if (this.rebuildingIndex != null)
                {
                    currentState = "Rebuild";
                }
                else if (!this.IndexState.IsValid)
                {
                    currentState = "Invalid";
                }
                else if (this.IndexState.IsMerging)
                {
                    currentState = "Merge";
                    mergeState = "MergeIndex";
                }
                else if (this.IndexState.IsBulk)
                {
                    currentState = "Bulk";
                }
                else
                {
                    currentState = "Normal";
                }

                StringBuilder bufferLines = new StringBuilder(370);
                bufferLines.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                bufferLines.AppendLine("<root xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");

                // The version attribute gets LegacyVersion, not Version. Attributes autostoplimit
                // and maxfiles are always written as 0, because LoadState requires them to be
                // present.
                bufferLines.AppendFormat(
                    "  <index dbid=\"{0}\" timestamp=\"{1}\" localtimestamp=\"{2}\" currentstate=\"{3}\" mergestate=\"{4}\" version=\"{5}\" metadbengine=\"{6}\" hold=\"{7}\" autostoplimit=\"{8}\" maxfiles=\"{9}\" />{10}",
                    this.DbGuid.ToLowerInvariant(),
                    this.Timestamp,
                    this.EndTimestamp,
                    currentState,
                    mergeState,
                    this.LegacyVersion,
                    this.MetaStore == null ? "Unknown" : this.MetaStore.MetaDbEngine,
                    this.IndexState.Paused.ToString().ToLowerInvariant(),
                    0,
                    0,
                    Environment.NewLine);

                bufferLines.Append("</root>");

                // The XML is built before VSS participation is checked. Nothing is written during
                // a VSS shutdown, so the earlier file stays in effect.
                using (VssWriterListener.VssParticipation participation = this.vssWriterListener.CheckVssParticipation())
                {
                    if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                    {
                        this.logger.Error("Save failed because of VSS shutdown");
                        return;
                    }
                    
                    // The existing settings file is passed with the backup path to
                    // DiskHelper.ReplaceFile before the new file is created. Initialise reads the
                    // backup path when the main file fails to load.
                    DiskHelper.Instance.ReplaceFile(this.SettingsFilePath, this.BackupSettingsFilePath);

                    // FileMode.Create truncates any file still at that path before the new XML is
                    // written.
                    using (FileStream fs = File.Open(this.SettingsFilePath, FileMode.Create))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.Write(bufferLines.ToString());
                        }
                    }
                }
            }
        } 

        /// <summary>
        /// Reads one settings file into this object and returns false on any read or parse failure
        /// or an unknown version, so that Initialise can fall back to the backup. With initMeta
        /// false, the MetaStore is created but not initialised.
        /// </summary>
        protected bool LoadState(string settingsFilePath, bool initMeta)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(settingsFilePath);

                XmlNode indexNode = doc.SelectNodes("/root/index")[0];

                // Every attribute is read whether or not it is used later. A file missing any
                // attribute throws here and is reported as a failed load.
                string dbGuid = indexNode.Attributes["dbid"].Value;
                long timestamp = Convert.ToInt64(indexNode.Attributes["timestamp"].Value);
                long localtimestamp = Convert.ToInt64(indexNode.Attributes["localtimestamp"].Value);
                string indexState = indexNode.Attributes["currentstate"].Value;
                string mergeState = indexNode.Attributes["mergestate"].Value;
                int version = Convert.ToInt32(indexNode.Attributes["version"].Value);
                string metaDbEngine = indexNode.Attributes["metadbengine"].Value;
                bool hold = bool.Parse(indexNode.Attributes["hold"].Value);
                int autoStopLimit = Convert.ToInt32(indexNode.Attributes["autostoplimit"].Value);
                int maxFiles = Convert.ToInt32(indexNode.Attributes["maxfiles"].Value);

                // A GUID mismatch marks the index invalid but still counts as a successful load,
                // so the backup file is not tried in that case.
                if (new Guid(dbGuid) != new Guid(this.DbGuid))
                {
                    this.logger.Warning("Meta GUID does not match - index state corrupt");
                    this.IndexState.IsValid = false;
                }

                this.Timestamp = timestamp;
                this.EndTimestamp = localtimestamp;
                // Merging is cleared on load and set again only by a "Merge" state. Merge then
                // checks the folders on disk to resume or restart its work.
                this.IndexState.IsMerging = false;
                this.IndexState.Paused = hold;

                this.LegacyVersion = version;
                // The persisted value is the legacy number. For example, LegacyIndexVersioningBase
                // + 2 maps back to Version 2 and a V2 MetaStore.
                switch (version)
                {
                    case Constants.LegacyIndexVersioningBase +2:
                        {
                            this.Version = 2;
                            this.MetaStore = new MetaStoreV2(this.RootPath, this.SubindexFolderName);
                            this.newMessageCollection.Version = this.Version;
                            if (initMeta && !this.MetaStore.Initialise(this.dbGuid, this.newMessageCollection.StopEvent))
                            {
                                this.IndexState.IsValid = false;
                                this.logger.Warning("Failed to initialise V2 meta store - index state corrupt");
                                return false;
                            }
                        }
                        break;
                    case Constants.LegacyIndexVersioningBase + 1:
                        {
                            this.Version = 1;
                            this.MetaStore = new MetaStoreV1(this.RootPath, this.SubindexFolderName);
                            this.newMessageCollection.Version = this.Version;
                            if (initMeta && !this.MetaStore.Initialise(this.dbGuid, this.newMessageCollection.StopEvent))
                            {
                                this.IndexState.IsValid = false;
                                this.logger.Warning("Failed to initialise V1 meta store - index state corrupt");
                                return false;
                            }
                        }
                        break;
                    default:
                        this.logger.Warning("Invalid version found in index settings file: legacy version {0}", version);
                        return false;
                }

                switch (indexState)
                {
                    case "None":
                        this.IndexState.IsBulk = true;
                        break;
                    case "Rebuild":
                        this.IndexState.IsBulk = true;
                        // Rebuild replaces IndexState with a fresh unpaused bulk state unless a
                        // rebuild is already in progress, and the hold flag read above is then not
                        // restored.
                        this.Rebuild();
                        break;
                    case "Initialising":
                        this.IndexState.IsBulk = true;
                        break;
                    case "Normal":
                        this.IndexState.IsBulk = false;
                        break;
                    case "Bulk":
                        this.IndexState.IsBulk = true;
                        break;
                    case "Merge":
                        // The saved merge is not repeated during load. IsMerging is set so that
                        // Synchronise skips this index until a later Merge call.
                        this.IndexState.IsBulk = true;
                        this.IndexState.IsMerging = true;
                        break;
                    case "Invalid":
                        this.IndexState.IsBulk = true;
                        this.IndexState.IsValid = false;
                        this.logger.Warning("Invalid state read from index config file - index state corrupt");
                        break;
                    default:
                        // An unrecognised state word is handled like "Invalid", but the load still
                        // returns true.
                        this.IndexState.IsBulk = true;
                        this.IndexState.IsValid = false;
                        this.logger.Warning("Unknown state read from index config file - index state corrupt");
                        break;
                }

                this.logger.Info("Loaded settings from {0}", settingsFilePath);

                return true;
            }
            catch (Exception ex)
            {
                this.logger.Error("Failed to access settings file {0}: {1}", settingsFilePath, ex.ToString());
                return false;
            }
        }



        /// <summary>
        /// Combines the main folder and all subindices into a "merged" folder, merges the MetaStore
        /// to match, deletes the sources and renames merged to main. Any failed step deletes the
        /// merged folder so the originals stay in use.
        /// </summary>
        public void Merge()
        {
            if (this.rebuildingIndex != null)
            {
                // During a rebuild, only the rebuilding index is merged, because it is the one
                // receiving new documents.
                this.rebuildingIndex.Merge();
                return;
            }

            if (!this.IndexState.IsValid)
            {
                this.loggerMerge.Warning("Skipping merging [{0}]. Corrupt", this.Name);
                return;
            }

            using (VssWriterListener.VssParticipation participation = this.vssWriterListener.CheckVssParticipation())
            {
                if (participation == VssWriterListener.VssParticipation.ShutdownInProgress)
                {
                    // A merged folder left from a partial run is removed so that the next attempt
                    // starts clean.
                    this.loggerMerge.Error("Merge failed due to VSS shutdown; reverting...");

                    if (Directory.Exists(this.MergedIndexPath))
                    {
                        DiskHelper.Instance.RemoveDir(this.MergedIndexPath);
                    }

                    return;
                }

                StringCollection indexes = ListHelper.ToStringCollection(this.AllIndexFolders);

                // With zero or one folder there is nothing to combine, so IsMerging is never set.
                if (indexes.Count <= 1)
                {
                    if (indexes.Count == 1)
                    {
                        this.loggerMerge.Info("No need to merge - only [{0}] found", indexes[0]);
                    }
                    else
                    {
                        this.loggerMerge.Info("No need to merge - no folders yet");
                    }
                }
                else
                {
                    // While this is true, Synchronise and ProcessFailedMessages skip this index.
                    // The finally block clears it on every path, including the early return below.
                    this.IndexState.IsMerging = true;

                    try
                    {
                        // A merged folder without a main folder means an earlier merge already
                        // deleted its sources, so only the rename is left to do.
                        if (Directory.Exists(this.MergedIndexPath) && !Directory.Exists(this.MainIndexPath))
                        {
                            this.loggerMerge.Debug("Just finish previous merging");
                            this.FinishMerge();
                            return;
                        }
                        else 
                        {
                            this.loggerMerge.Info("Merging index folders [{0}]", this.Name);

                            using (IndexJob job = new IndexJob())
                            {
                                job.IndexPath = this.MergedIndexPath;
                                job.IndexesToMerge = indexes;
                                // Doc ids are kept as they are rather than renumbered, so the ids
                                // stored in the MetaStore stay valid after the merge.
                                job.IndexingFlags = IndexingFlags.dtsIndexKeepExistingDocIds;
                                job.ActionMerge = true;
                                job.ActionCreate = true;

                                bool success = job.Execute();
                                if (success)
                                {
                                    this.loggerMerge.Info("Merging meta [{0}]", this.Name);
                                    // The dtSearch merge is kept only if the MetaStore merge also
                                    // succeeds.
                                    bool metaSynced = this.MetaStore.Merge();
                                    if (metaSynced)
                                    {
                                        // Cached handles to the old folders are dropped before the
                                        // folders are deleted.
                                        IndexCacheManager.Instance.RemoveFromIndexCache(this.AllIndexFolders);
                                        foreach (string folder in indexes)
                                        {
                                            this.loggerMerge.Info(@"Deleting: {0}", folder);
                                            DiskHelper.Instance.RemoveDir(folder);
                                        }

                                        this.FinishMerge();
                                    }
                                    else
                                    {
                                        this.loggerMerge.Error("Merge meta failed; reverting...");

                                        if (Directory.Exists(this.MergedIndexPath))
                                        {
                                            DiskHelper.Instance.RemoveDir(this.MergedIndexPath);
                                        }
                                    }
                                }
                                else
                                {
                                    JobErrorInfo errors = job.Errors;
                                    this.loggerMerge.Error("Merge indices failed");
                                    for (int i = 0; i < errors.Count; i++)
                                    {
                                        int errcode = errors.Code(i);
                                        string errmsg = errors.Message(i);
                                        this.loggerMerge.Error("dtSearch error {0} at Search: {1}", errcode, errmsg);
                                    }

                                    // A failed dtSearch merge leaves every source folder
                                    // untouched; only the partial output is discarded.
                                    if (Directory.Exists(this.MergedIndexPath))
                                    {
                                        DiskHelper.Instance.RemoveDir(this.MergedIndexPath);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.loggerMerge.Error("While merging {0}: {1}", this.Name, ex.ToString());
                    }
                    finally
                    {
                        this.IndexState.IsMerging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the merged folder into place as the main index. After this the next batch starts
        /// at subindex 0 again.
        /// </summary>
        private void FinishMerge()
        {
            this.loggerMerge.Info("Renaming {0} to {1}", this.MergedIndexPath, this.MainIndexPath);
            DiskHelper.Instance.ReplaceDir(this.MergedIndexPath, this.MainIndexPath);
            this.currentSubindex = 0;
        }

        public static string GetSettingsFilePath(string path, string filename)
        {
            return System.IO.Path.Combine(path, filename);
        }

        /// <summary>
        /// Stops this index's collection. With true, a running rebuild's collection is stopped as
        /// well.
        /// </summary>
        public void StopIndexing(bool evenRebuildingIndex)
        {
            this.newMessageCollection.StopIndexing();
            if (evenRebuildingIndex && this.rebuildingIndex != null)
            {
                this.rebuildingIndex.StopIndexing(false);
            }
        }

        /// <summary>
        /// Resumes only this index's own collection.
        /// </summary>
        public void ResumeIndexing()
        {
            this.newMessageCollection.ResumeIndexing();
            // Can't resume indexing for any rebuilding index as the index should have already been (semi-)auto-completed
        }

        /// <summary>
        /// The database GUID serves as this index's text form, for example in log output.
        /// </summary>
        public override string ToString()
        {
            return this.dbGuid;
        }

        #endregion
    }
}
