/*
 * Runs each pass of Synchronize on a ProcessingThread that Start creates and Stop ends. Each pass
 * holds syncLock, which ResetState also takes. A pass reads the server's initial data, builds the
 * enabled sync folders, and loads the stored server positions once. It then reads one list of
 * cache entries, and ApplyServerUpdates and SynchronizeFolder both work on that list.
 * ApplyServerUpdates must run first: the entries it adds or removes keep the folder walk from
 * uploading a file just downloaded, or asking the server to delete one it already deleted.
 * Progress reaches subscribers through Raise, and every server call goes through the
 * IClientWrapper taken at the start of the pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaTro.Common.Utilities.Logging;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.FileUploading;
using BradaTro.GARMETIX.Agent.LocalCache.Base;
using BradaTro.GARMETIX.Agent.Synchronization.Base;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    /// <summary>
    /// Runs the synchronization passes on their own thread, at the server's polling interval. A
    /// pass first takes the server's changes since the last pass into the local cache (new versions
    /// are downloaded, or kept as the "_theirs" copy beside a locally changed file; files deleted on
    /// the server are deleted locally), then walks the sync folders and hands the archiving
    /// processor the uploads of new and changed files, the deletions of removed ones, the emptied
    /// folders, the overlay states and the end of the pass.
    /// </summary>
    public class SynchronizationManager : ISynchronizationManager
    {
        /// <summary>
        /// Used only as the first period; the value is replaced when the server's Initialize data
        /// gives a positive PollingIntervalMins.
        /// </summary>
        private const int DefaultPollingIntervalMins = 5;
        /// <summary>
        /// A batch that returns this many changes, new and deleted together, is taken to mean more
        /// may follow, so the update loop asks again.
        /// </summary>
        private const int MaxUpdatesPerCall = 500;
        /// <summary>
        /// Each GetAttachment request asks for 1 MiB. A shorter chunk ends the download, so a file
        /// of exactly 2 MiB takes a third request that returns nothing.
        /// </summary>
        private const int DownloadChunkSize = 1024 * 1024;
        /// <summary>
        /// Milliseconds given to Join. After this time Stop stops waiting and clears the thread
        /// field anyway.
        /// </summary>
        private const int StopTimeout = 30000;

        private readonly ILogger logger = new DebugLogger("SynchronizationManager");
        /// <summary>
        /// Keeps a pass and ResetState from running together. Start and Stop lock on the instance
        /// instead, so Stop never waits on this lock itself.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Not readonly: the SettingsSaved handler swaps in a clone, and the next pass reads the
        /// new server address.
        /// </summary>
        private Settings settings;
        private readonly IArchivingProcessor archivingProcessor;
        private readonly ILocalCache localCache;
        private readonly IClientWrapperContainer clientCacheContainer;
        private readonly IFoldersManager foldersManager;
        /// <summary>
        /// Null while stopped; Start uses it to detect that it is already running.
        /// </summary>
        private ProcessingThread thread;
        /// <summary>
        /// Per-archive, per-mailbox server positions. Loaded on the first pass and replaced by
        /// ResetState.
        /// </summary>
        private SyncStatus syncStatus;

        public event EventHandler<SynchronizationProgressEventArgs> SynchronizationProgress;

        public SynchronizationManager(Settings settings, IArchivingProcessor archivingProcessor, ILocalCache localCache, IClientWrapperContainer clientCacheContainer,
            IHandshaker handshaker, IFoldersManager foldersManager, GARMETIXOverlaySynch overlaySynch)
        {
            this.settings = settings;
            this.archivingProcessor = archivingProcessor;
            this.localCache = localCache;
            this.clientCacheContainer = clientCacheContainer;
            this.foldersManager = foldersManager;
            Settings.SettingsSaved += (sender, e) => this.settings = ((Settings)sender).Clone();
            // Any change in server settings is passed on to the folders manager, which supplies
            // the default folder and the mailboxes read in GetSyncFolders.
            handshaker.ServerSettingsChanged += (sender, e) => foldersManager.InvalidateCache();
        }

        /// <summary>
        /// Opens the local cache and starts the passes, the first one at once.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                // A second Start while running returns without opening the cache again.
                if (thread != null)
                {
                    return;
                }
                if (!localCache.Initialise())
                {
                    // The thread is not created here, so Start can be called again after a failed
                    // initialisation.
                    throw new GARMETIXAgentException(GARMETIXAgentErrorCode.InitializationException);
                }
                thread = new ProcessingThread("Synchronization", true, TimeSpan.FromMinutes(DefaultPollingIntervalMins), Synchronize);
            }
        }

        /// <summary>
        /// Waits for a running pass to end.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (thread != null)
                {
                    // Thread is cleared even when Join times out, so a new Start can begin while
                    // an old pass is still finishing; syncLock still keeps their passes apart.
                    thread.Stop();
                    thread.Join(StopTimeout);
                    thread = null;
                }
            }
        }

        /// <summary>
        /// Forgets the cache and the server positions, so the next pass compares every file again.
        /// </summary>
        public void ResetState()
        {
            lock (syncLock)
            {
                // Runs under syncLock, so it never clears the cache partway through a pass.
                localCache.Reset();
                // A fresh SyncStatus is saved at once, so the stored positions are replaced even
                // if no pass follows before a restart.
                syncStatus = new SyncStatus();
                syncStatus.Save();
            }
        }

        private void Synchronize()
        {
            var activities = new List<ActivityInformationDataItem>();
            var conflicts = new List<ConflictsDataItem>();
            var counters = new SynchronizationCounters();
            // Raised before taking syncLock, so a pass that is waiting behind ResetState or
            // another pass has already reported that it started.
            Raise(SynchronizationStatus.Started, counters, activities, conflicts);
            lock (syncLock)
            {
                try
                {
                    // A blank address fails the pass before any server call. The catch below turns
                    // the failure into a Critical activity.
                    if (string.IsNullOrWhiteSpace(settings.ServerAddress))
                    {
                        throw new GARMETIXAgentException(GARMETIXAgentErrorCode.ServerAddressInvalidException, string.Empty);
                    }
                    IClientWrapper client = clientCacheContainer.Client;
                    FileArchiveAssistantInitData initData = client.Initialize();
                    // Read once into a local, because Stop may set the field to null during the
                    // pass without taking syncLock.
                    ProcessingThread current = thread;
                    // A missing or non-positive interval keeps the current period.
                    if (current != null && initData.FileSettings != null && initData.FileSettings.PollingIntervalMins > 0)
                    {
                        current.SetPeriod(TimeSpan.FromMinutes(initData.FileSettings.PollingIntervalMins));
                    }
                    List<SyncFolder> syncFolders = GetSyncFolders(client, initData.CurrentUserMailbox, activities);
                    if (syncStatus == null)
                    {
                        // Loaded only on the first pass after construction; ResetState later
                        // supplies a fresh one.
                        syncStatus = SyncStatus.Load();
                    }
                    // This one list is changed in place by ApplyNewFile and ApplyDeletedFile and
                    // then searched per folder by SynchronizeFolder.
                    List<GARMETIXFile> cache = GetCachedFiles();
                    ApplyServerUpdates(client, syncFolders, cache, activities, conflicts);
                    // The main window adds each report's lists to its own: what this pass found is reported once, at its end.
                    Raise(SynchronizationStatus.Running, counters, new List<ActivityInformationDataItem>(), new List<ConflictsDataItem>());

                    foreach (SyncFolder syncFolder in syncFolders)
                    {
                        SynchronizeFolder(syncFolder, initData.FileSettings, cache, activities, counters);
                    }
                    // Sent after every folder, even when there are no folders.
                    archivingProcessor.Process(new ArchivingAction { Type = ArchivingActionType.EndOfSync });

                    // Counts entries by reading the cache again rather than using the in-memory
                    // list.
                    client.UpdateSyncCount(GetCachedFiles().Count, syncFolders.Count);
                    // Warnings count as activities, so a refused file makes the pass Completed
                    // rather than NoUpdates.
                    Raise(activities.Count == 0 && conflicts.Count == 0 ? SynchronizationStatus.NoUpdates : SynchronizationStatus.Completed, counters, activities, conflicts);
                }
                catch (Exception ex)
                {
                    logger.Error("Synchronization failed: {0}", ex);
                    // Only a GARMETIXAgentException carries a localized message. For other
                    // exceptions the message stays null and the code is
                    // SynchronizationFailedUnexpectedly.
                    var agentException = ex as GARMETIXAgentException;
                    activities.Add(new ActivityInformationDataItem
                    {
                        DateTimeActivity = DateTime.Now,
                        Status = ActivityInformationStatus.Critical,
                        Code = agentException == null ? ActivityCode.SynchronizationFailedUnexpectedly
                            : agentException.IsClientConfigurationRelated() ? ActivityCode.SynchronizationFailedCheckConfiguration : ActivityCode.SynchronizationFailed,
                        MessageActivity = agentException == null ? null : agentException.LocalizedMessage
                    });
                    // The report keeps the activities and conflicts gathered before the failure.
                    Raise(SynchronizationStatus.Failed, counters, activities, conflicts);
                }
            }
        }

        private void Raise(SynchronizationStatus status, SynchronizationCounters counters, List<ActivityInformationDataItem> activities, List<ConflictsDataItem> conflicts)
        {
            // Copied to a local, so an unsubscribe between the null check and the call cannot
            // leave a null delegate.
            EventHandler<SynchronizationProgressEventArgs> handler = SynchronizationProgress;
            if (handler == null)
            {
                return;
            }
            try
            {
                // The counters are copied, so later increments don't change a report already sent;
                // the lists are passed as they are.
                handler(this, new SynchronizationProgressEventArgs(status, new SynchronizationCounters(counters), activities, conflicts));
            }
            catch (Exception ex)
            {
                // A handler that throws is logged, and the pass carries on.
                logger.Error("A progress handler failed: {0}", ex);
            }
        }

        private List<GARMETIXFile> GetCachedFiles()
        {
            List<GARMETIXFile> files = localCache.GetFiles();
            if (files == null)
            {
                // A null file list fails the pass with the same error code Start uses for a cache
                // that could not be opened.
                throw new GARMETIXAgentException("The local cache could not be read.", GARMETIXAgentErrorCode.InitializationException);
            }
            return files;
        }

        /// <summary>
        /// The enabled folders of the user (the server's default one first), each with its mailbox
        /// and that mailbox's folder tree. A destination "email\Files\sub" names the mailbox and the
        /// archive path "Files|sub".
        /// </summary>
        private List<SyncFolder> GetSyncFolders(IClientWrapper client, Mailbox user, List<ActivityInformationDataItem> activities)
        {
            var manager = new SyncFoldersManager();
            manager.GetSyncFoldersOfCurrentUser(user.MailboxID);
            var result = new List<SyncFolder>();
            // Disabled folders are skipped here, before their paths are parsed.
            foreach (SynchronizationFolder folder in manager.GetSyncFolders(foldersManager.GetDefaultSynchronizationFolder()).Where(f => f.Enabled))
            {
                // ParsePath can return null; a null destination is parsed as an empty string
                // first.
                string[] destination = SyncFolder.ParsePath(folder.DestinationFolder ?? string.Empty);
                // An unparsable destination or a blank local folder skips the mailbox lookup, so
                // both lead to the warning below.
                Mailbox mailbox = destination == null || string.IsNullOrWhiteSpace(folder.LocalFolder) ? null : foldersManager.GetUserMailbox(destination[0]);
                if (mailbox == null)
                {
                    activities.Add(new ActivityInformationDataItem { DateTimeActivity = DateTime.Now, Status = ActivityInformationStatus.Warning, Code = ActivityCode.CannotSynchronizeMailbox, ItemName = folder.DestinationFolder, DestinationFolder = folder.DestinationFolder });
                    // A folder without a mailbox only adds a warning; the other folders are still
                    // synchronized.
                    continue;
                }
                // The local folder is created if missing, so the later EnumerateFiles finds an
                // empty tree instead of throwing.
                Directory.CreateDirectory(folder.LocalFolder);
                // Trailing separators are trimmed, e.g. "C:\Sync\" becomes "C:\Sync". This keeps
                // the Substring in SynchronizeFolder starting at a separator that Trim then
                // removes.
                result.Add(new SyncFolder(mailbox, folder.LocalFolder.TrimEnd('\\', '/'), destination[1], null, client.GetFolderStructureForMailbox(mailbox.MailboxID)));
            }
            return result;
        }

        /// <summary>
        /// Takes each archive's changes since the position kept in SyncStatus, mailbox by mailbox,
        /// and moves the position on. New versions are taken before deletions, so the deletion of a
        /// version this agent replaced doesn't touch the file; a version deleted, or replaced by a
        /// newer one, later in the same batch is not fetched.
        /// </summary>
        private void ApplyServerUpdates(IClientWrapper client, List<SyncFolder> syncFolders, List<GARMETIXFile> cache, List<ActivityInformationDataItem> activities, List<ConflictsDataItem> conflicts)
        {
            // Positions and server timestamps are kept per user, so folders of the same mailbox
            // share one pass over the archives.
            foreach (IGrouping<string, SyncFolder> mailboxFolders in syncFolders.GroupBy(f => f.BradaTroMailbox.MailboxID))
            {
                string userId = mailboxFolders.Key;
                // A null answer becomes an empty dictionary, and then every archive is asked for
                // updates.
                Dictionary<Guid, long> serverTimestamps = client.GetUserTimestamps(userId) ?? new Dictionary<Guid, long>();
                foreach (DBInfo db in client.GetDBList(null, null) ?? new DBInfo[0])
                {
                    Guid dbGuid = new Guid(db.DBGuid);
                    SyncStatus.Mailbox position = syncStatus.GetStatus(dbGuid, new Guid(userId));
                    long serverTimestamp;
                    // An archive is skipped only when the server lists its timestamp and it is not
                    // past the kept position. With position 120, a server value of 120 skips it,
                    // 121 fetches it, and an archive the server doesn't list is always asked.
                    if (serverTimestamps.TryGetValue(dbGuid, out serverTimestamp) && serverTimestamp <= position.Timestamp)
                    {
                        continue;
                    }
                    FileUpdates updates;
                    int count;
                    do
                    {
                        updates = client.GetUpdates(dbGuid, userId, position.Timestamp, null, null, MaxUpdatesPerCall);
                        NewFile[] newFiles = updates.NewFiles ?? new NewFile[0];
                        DeletedFile[] deletedFiles = updates.DeletedFiles ?? new DeletedFile[0];
                        foreach (NewFile newFile in newFiles)
                        {
                            // A version is current unless the same batch deletes its message or
                            // holds a later version with the same name and path. The path is
                            // compared ignoring case, the name is not. Versions of report.docx at
                            // timestamps 10 and 12 in one folder leave only 12 current.
                            bool current = !deletedFiles.Any(d => d.MsgId == newFile.MsgId) && !newFiles.Any(n => n.TimeStamp > newFile.TimeStamp
                                && n.Filename == newFile.Filename && string.Equals(n.Path, newFile.Path, StringComparison.OrdinalIgnoreCase));
                            ApplyNewFile(client, mailboxFolders, dbGuid, newFile, current, cache, activities, conflicts);
                        }
                        foreach (DeletedFile deletedFile in deletedFiles)
                        {
                            ApplyDeletedFile(mailboxFolders, dbGuid, deletedFile, cache, activities);
                        }
                        count = newFiles.Length + deletedFiles.Length;
                        // A missing TimeStamps block, or no progress past the position, ends the
                        // loop instead of asking for the same position again.
                        long reached = updates.TimeStamps == null ? position.Timestamp : updates.TimeStamps.LocalTimestamp;
                        if (reached <= position.Timestamp)
                        {
                            break;
                        }
                        // Both values move to the reached timestamp.
                        position.Timestamp = position.EndTimestamp = reached;
                    }
                    while (count >= MaxUpdatesPerCall);
                    // Saved once per archive after its loop, including after the break. A skipped
                    // archive is not saved.
                    syncStatus.Save();
                }
            }
        }

        private void ApplyNewFile(IClientWrapper client, IEnumerable<SyncFolder> syncFolders, Guid dbGuid, NewFile newFile, bool current, List<GARMETIXFile> cache,
            List<ActivityInformationDataItem> activities, List<ConflictsDataItem> conflicts)
        {
            // Matches the folder path exactly or as a parent followed by "|". So "Files|x" matches
            // "Files|x|y" but not "Files|x2". The first matching folder of the mailbox wins.
            SyncFolder syncFolder = syncFolders.FirstOrDefault(f => string.Equals(newFile.Path, f.BradaTroPath, StringComparison.OrdinalIgnoreCase)
                || newFile.Path.StartsWith(f.BradaTroPath + "|", StringComparison.OrdinalIgnoreCase));
            if (syncFolder == null)
            {
                return;
            }
            GARMETIXPath path = GARMETIXPath.GetInstanceFromBradaTroPath(syncFolder, newFile.Path, newFile.Filename);
            GARMETIXFile entry = Find(cache, path);
            // The cache already records this exact server copy, by message id and archive, so
            // applying the update again does nothing.
            if (entry != null && entry.BradatroId == newFile.MsgId && string.Equals(entry.DbGuid, dbGuid.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            bool localExists = File.Exists(path.LocalPath);
            // With a cache entry the cached hash is compared. Without one, the local file, if any,
            // is hashed the same way uploads are.
            bool sameContent = entry != null ? entry.Hash == newFile.Hash
                : localExists && FileUpload.ComputeHash(path.Filename, File.ReadAllBytes(path.LocalPath)) == newFile.Hash;

            var activity = new ActivityInformationDataItem { DateTimeActivity = DateTime.Now, Status = ActivityInformationStatus.Info, ItemName = path.Filename, DestinationFolder = newFile.Path.Replace('|', '\\'), MailboxActivity = path.MailboxEmail };
            GARMETIXStatus status = GARMETIXStatus.Synced;
            bool downloaded = false;
            // Branch order matters: equal content, or a cached file missing locally, only records
            // the server identity before the current-version test is reached.
            if (sameContent || (entry != null && !localExists))
            {
                // This agent's own upload, or a file deleted here since: only the server copy is recorded.
            }
            else if (!current)
            {
                // A superseded or deleted version with different content is dropped; its successor
                // or deletion in the same batch deals with the file.
                return;
            }
            else if (localExists && (entry == null || entry.LastModified != File.GetLastWriteTime(path.LocalPath)))
            {
                // Changed on both sides: the server's version is kept beside the local one.
                if (!Download(client, dbGuid, newFile.MsgId, path, path.TheirsLocalPath, activity, activities))
                {
                    // On failure Download has already reported a warning, and the cache is left as
                    // it was.
                    return;
                }
                status = GARMETIXStatus.Conflicted;
                activity.Status = ActivityInformationStatus.Conflict;
                activity.Code = ActivityCode.Conflict;
                activities.Add(activity);
                conflicts.Add(new ConflictsDataItem { FullFileName = path.LocalPath, TheirsFileName = path.TheirsLocalPath });
            }
            else
            {
                // Reached when no local file exists, or the local one is unchanged since it was
                // cached; the server copy replaces it.
                if (!Download(client, dbGuid, newFile.MsgId, path, path.LocalPath, activity, activities))
                {
                    return;
                }
                downloaded = true;
                activity.Code = ActivityCode.FileDownloaded;
                activities.Add(activity);
            }

            if (entry == null)
            {
                // A conflicted new entry gets an empty hash and DateTime.MinValue.
                // SynchronizeFolder ignores the time of a conflicted entry and uploads it once the
                // "_theirs" copy is gone. A synced entry takes the file's write time, so the next
                // walk sees it as unchanged.
                entry = new GARMETIXFile(path.Path, path.Filename, status == GARMETIXStatus.Conflicted ? string.Empty : newFile.Hash, status,
                    status == GARMETIXStatus.Conflicted ? DateTime.MinValue : File.GetLastWriteTime(path.LocalPath), string.Empty, 0, DateTime.MinValue, string.Empty);
                localCache.AddFile(entry);
                cache.Add(entry);
            }
            else if (downloaded)
            {
                entry.Hash = newFile.Hash;
                entry.LastModified = File.GetLastWriteTime(path.LocalPath);
            }
            // Every branch that gets this far records the server identity and clears the local
            // status before saving the entry by path and name.
            entry.Status = status;
            entry.LocalStatus = GARMETIXLocalStatus.Normal;
            entry.DbGuid = dbGuid.ToString();
            entry.BradatroId = newFile.MsgId;
            entry.ArchivedDate = newFile.ArchiveDate;
            entry.BradatroHash = newFile.Hash;
            localCache.EditFile(entry.Path, entry.Name, entry);
        }

        /// <summary>
        /// A file deleted on the server is deleted here unless it changed since; either way the
        /// cache forgets it, so a changed file is uploaded again as new.
        /// </summary>
        private void ApplyDeletedFile(IEnumerable<SyncFolder> syncFolders, Guid dbGuid, DeletedFile deletedFile, List<GARMETIXFile> cache, List<ActivityInformationDataItem> activities)
        {
            // The entry is found by server id and archive, because the path may be all that
            // changed.
            GARMETIXFile entry = cache.FirstOrDefault(f => f.BradatroId == deletedFile.MsgId && string.Equals(f.DbGuid, dbGuid.ToString(), StringComparison.OrdinalIgnoreCase));
            // The folder is matched by prefix on the cached path. With no entry or no folder the
            // deletion is ignored.
            SyncFolder syncFolder = entry == null ? null : syncFolders.FirstOrDefault(f => entry.Path.StartsWith(f.Path, StringComparison.OrdinalIgnoreCase));
            if (syncFolder == null)
            {
                return;
            }
            GARMETIXPath path = GARMETIXPath.GetInstanceFromPath(syncFolder, entry.Path, entry.Name);
            // Only an unchanged file, whose write time equals the cached one, is deleted. An
            // edited file stays, and since the cache forgets it, the next walk uploads it as new.
            if (File.Exists(path.LocalPath) && File.GetLastWriteTime(path.LocalPath) == entry.LastModified)
            {
                File.Delete(path.LocalPath);
                activities.Add(new ActivityInformationDataItem { DateTimeActivity = DateTime.Now, Status = ActivityInformationStatus.Info, Code = ActivityCode.FileDeleted, ItemName = entry.Name, DestinationFolder = path.BradaTroPath.Replace('|', '\\'), MailboxActivity = path.MailboxEmail });
            }
            // Removing the entry from both the cache and the list keeps SynchronizeFolder from
            // sending a Delete to the server for it.
            localCache.DeleteFile(entry);
            cache.Remove(entry);
        }

        /// <summary>
        /// Fetches the server copy into the download file first, so an interrupted transfer never
        /// replaces the target. A transfer that fails is reported as the file not downloaded, and
        /// the pass goes on.
        /// </summary>
        private bool Download(IClientWrapper client, Guid dbGuid, int msgId, GARMETIXPath path, string target,
            ActivityInformationDataItem activity, List<ActivityInformationDataItem> activities)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path.TempDownloadFile));
                // FileMode.Create truncates any leftover download file from an earlier attempt.
                using (var stream = new FileStream(path.TempDownloadFile, FileMode.Create))
                {
                    byte[] data;
                    do
                    {
                        int size = DownloadChunkSize;
                        string fileName;
                        // The offset is the bytes already written, so each request continues where
                        // the last ended. A null result counts as empty and ends the loop.
                        data = client.GetAttachment(dbGuid, msgId, 0, (int)stream.Length, ref size, out fileName) ?? new byte[0];
                        stream.Write(data, 0, data.Length);
                    }
                    while (data.Length == DownloadChunkSize);
                }
                // File.Move fails when the target exists, so it is deleted first; File.Delete
                // doesn't throw for a missing file.
                File.Delete(target);
                File.Move(path.TempDownloadFile, target);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Could not download {0}: {1}", target, ex);
                // Any partial download file is removed. A failure before the move leaves the
                // target untouched.
                if (File.Exists(path.TempDownloadFile))
                {
                    File.Delete(path.TempDownloadFile);
                }
                // The caller's activity is reused, turned into a warning and reported here.
                activity.Status = ActivityInformationStatus.Warning;
                activity.Code = ActivityCode.CannotDownloadFile;
                activities.Add(activity);
                return false;
            }
        }

        /// <summary>
        /// Why the server's file policy refuses the file: its extension is excluded (Exclude: one of
        /// the extensions; Include: none of them), or it is larger than MaxEmailSizeMB (no limit
        /// when 0). Null when the file may be archived.
        /// </summary>
        private static ActivityCode? Refused(FileArchiveAssistant_Settings policy, string file)
        {
            if (policy == null)
            {
                return null;
            }
            // The dot is stripped on both sides and case ignored, so ".PDF" matches a listed
            // "pdf".
            string extension = Path.GetExtension(file).TrimStart('.');
            bool listed = policy.Extensions != null && policy.Extensions.Any(e => string.Equals(e.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
            // Exclude refuses listed extensions, Include refuses unlisted ones, and any other mode
            // never refuses by extension.
            if (policy.ExcludeMode == ExclMode.Exclude ? listed : policy.ExcludeMode == ExclMode.Include && !listed)
            {
                return ActivityCode.ExcludedExtension;
            }
            // With a limit of 10 a file may be up to 10485760 bytes; one byte more is refused.
            if (policy.MaxEmailSizeMB > 0 && new FileInfo(file).Length > policy.MaxEmailSizeMB * 1024 * 1024)
            {
                return ActivityCode.FileTooBig;
            }
            return null;
        }

        private static GARMETIXFile Find(List<GARMETIXFile> cache, GARMETIXPath path)
        {
            // The folder path is compared ignoring case, the file name exactly.
            return cache.FirstOrDefault(f => string.Equals(f.Path, path.Path, StringComparison.OrdinalIgnoreCase) && f.Name == path.Filename);
        }

        /// <summary>
        /// Compares one sync folder with the cache: files not cached are uploaded as new, files
        /// changed since (or whose upload failed, or whose conflict the user resolved) again, and
        /// cached files no longer there are deleted from the server. A file the server's file policy
        /// refuses (its extension, its size) is not uploaded, and reported.
        /// </summary>
        private void SynchronizeFolder(SyncFolder syncFolder, FileArchiveAssistant_Settings policy, List<GARMETIXFile> cache, List<ActivityInformationDataItem> activities, SynchronizationCounters counters)
        {
            // Taken after ApplyServerUpdates, so it includes entries for files just downloaded.
            List<GARMETIXFile> folderFiles = cache.SearchByFolder(syncFolder.Path).ToList();
            var present = new HashSet<GARMETIXFile>();
            // Maps each local directory that holds a file to its cache path; empty directories are
            // never listed.
            var overlayDirs = new Dictionary<string, string>();
            foreach (string file in Directory.EnumerateFiles(syncFolder.LocalPath, "*", SearchOption.AllDirectories))
            {
                string directory = Path.GetDirectoryName(file);
                // With LocalPath "C:\Sync", a file in "C:\Sync\a\b" gives "a\b". Files directly in
                // the folder give an empty string.
                string relative = directory.Substring(syncFolder.LocalPath.Length).Trim('\\', '/').Replace('/', '\\');
                GARMETIXPath path = GARMETIXPath.GetInstanceFromPath(syncFolder, syncFolder.Path + relative, Path.GetFileName(file));
                // Recorded before the skip test, so a directory holding only partial downloads or
                // "_theirs" copies still gets its overlay.
                overlayDirs[directory] = path.Path;
                // Partial downloads and the "_theirs" copies of conflicted entries are never
                // uploaded or tracked.
                if (file.EndsWith(GARMETIXPath.DOWNLODING_EXT, StringComparison.OrdinalIgnoreCase)
                    || folderFiles.Any(f => f.IsConflicted && f.Path == path.Path && FilesHelper.PostfixFilename(f.Name, GARMETIXPath.THEIRS_POSTFIX) == path.Filename))
                {
                    continue;
                }
                GARMETIXFile entry = Find(folderFiles, path);
                DateTime lastModified = File.GetLastWriteTime(file);
                ArchivingActionType type;
                if (entry == null)
                {
                    type = ArchivingActionType.UploadNew;
                }
                else
                {
                    present.Add(entry);
                    // A conflicted entry counts as changed once the user removes its "_theirs"
                    // copy. Any other entry counts as changed after a failed upload or when its
                    // write time differs.
                    bool changed = entry.IsConflicted ? !File.Exists(path.TheirsLocalPath) : entry.Status == GARMETIXStatus.FailedUpl || entry.LastModified != lastModified;
                    if (!changed)
                    {
                        continue;
                    }
                    type = ArchivingActionType.UploadChanged;
                }
                // Only files about to be uploaded are checked, and a refused file stays in
                // present, so it is not deleted on the server.
                ActivityCode? refused = Refused(policy, file);
                if (refused != null)
                {
                    activities.Add(new ActivityInformationDataItem { DateTimeActivity = DateTime.Now, Status = ActivityInformationStatus.Warning, Code = refused.Value, ItemName = path.Filename, DestinationFolder = path.BradaTroPath.Replace('|', '\\'), MailboxActivity = path.MailboxEmail });
                    continue;
                }
                ArchivingActionResult result = archivingProcessor.Process(new CommitArchivingAction { Type = type, Path = path, LastModified = lastModified, LocalCacheItem = entry });
                if (result != null)
                {
                    activities.Add(result.Activity);
                    // Only Info results count as uploaded; a null result adds nothing.
                    if (result.Activity.Status == ActivityInformationStatus.Info)
                    {
                        counters.UploadedFiles++;
                    }
                }
            }

            // Cached entries whose files were not found on disk, including conflicted entries
            // whose local file was removed.
            List<GARMETIXFile> removed = folderFiles.Where(f => !present.Contains(f)).ToList();
            foreach (GARMETIXFile entry in removed)
            {
                var action = new CommitArchivingAction { Type = ArchivingActionType.Delete, Path = GARMETIXPath.GetInstanceFromPath(syncFolder, entry.Path, entry.Name), LastModified = entry.LastModified, LocalCacheItem = entry };
                ArchivingActionResult result = archivingProcessor.Process(action);
                if (result != null)
                {
                    activities.Add(result.Activity);
                }
            }
            // Emptied folders are dealt with only after at least one deletion, and receive the
            // whole folder list.
            if (removed.Count > 0)
            {
                archivingProcessor.Process(new DeleteFoldersArchivingAction { SyncFolder = syncFolder, LocalFiles = folderFiles });
            }
            // Overlays are refreshed on every pass, even when nothing changed.
            archivingProcessor.Process(new UpdateIconOverlayArchivingAction { ChangedOverlayDirs = overlayDirs, LocalFiles = folderFiles });
        }
    }
}
