/*
 * Runs archiving actions one at a time, chosen by action type: it uploads new or changed files,
 * deletes files from the server, removes server folders left empty, refreshes icon overlay states
 * and resets per-sync state. Two collections carry state between calls within one sync. UploadNew
 * fills newLocalCacheItems, which UpdateIconOverlay merges into its file list. Delete fills
 * foldersWithDeletedFile, which DeleteFolders reads and then clears. EndOfSync clears both, so
 * uploads and deletes must run before the overlay and folder steps of the same sync to be seen by
 * them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BradaTro.GARMETIX.Agent.LocalCache.Base;
using BradaTro.GARMETIX.Agent.Core;
using System.IO;
using System.Diagnostics;
using BradaTro.GARMETIX.Agent.LocalCache;
using BradaTro.GARMETIX.Agent.FileUploading;
using BradaTro.Common.Utilities.Logging;
using BradaTro.GARMETIX.Agent.Synchronization.Base;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    /// <summary>
    /// Uploads and plain Delete return an activity record; every other action returns null.
    /// </summary>
    public sealed class ArchivingProcessor : BradaTro.GARMETIX.Agent.Synchronization.Base.IArchivingProcessor, IDisposable
    {
        #region IArchivingProcesor Members

        /// <summary>
        /// Local file cache; entries are added, edited and removed here as uploads and deletes
        /// succeed or fail.
        /// </summary>
        ILocalCache localCache;
        /// <summary>
        /// Client is read from this container on each server call, except for the uploader, which
        /// keeps the client it got in the constructor.
        /// </summary>
        IClientWrapperContainer clientCacheContainer;
        IFoldersManager foldersManager;
        /// <summary>
        /// Receives per-folder file overlay states from UpdateIconOverlay.
        /// </summary>
        GARMETIXOverlaySynch overlaySynch;

        ILogger logger = new DebugLogger("ArchivingProcessor");
        /// <summary>
        /// Files first seen by UploadNew in the current sync, including placeholder entries for
        /// uploads that threw; emptied by EndOfSync.
        /// </summary>
        List<GARMETIXFile> newLocalCacheItems = new List<GARMETIXFile>();
        /// <summary>
        /// Keyed by local folder path with a trailing backslash; the value is the matching BradaTro
        /// path passed to DeleteFolder.
        /// </summary>
        Dictionary<string, string> foldersWithDeletedFile = new Dictionary<string, string>();

        /// <summary>
        /// Uploader instance that will be used for file uploading
        /// </summary>
        BradaTro.GARMETIX.Agent.FileUploading.FileUpload uploader;

        /// <summary>
        /// All four dependencies are used without null checks, and clientCacheContainer.Client is
        /// dereferenced here to build the uploader.
        /// </summary>
        public ArchivingProcessor(ILocalCache localCache, IClientWrapperContainer clientCacheContainer, IFoldersManager foldersManager, GARMETIXOverlaySynch overlaySynch)
        {
            this.localCache = localCache;
            this.clientCacheContainer = clientCacheContainer;
            this.foldersManager = foldersManager;
            this.overlaySynch = overlaySynch;

            //initialize uploader
            uploader = new FileUpload(this.clientCacheContainer.Client);
        }

        /// <summary>
        /// Finalizer path; Dispose(bool) ignores its flag, so the uploader is disposed here too if
        /// it was not disposed already.
        /// </summary>
        ~ArchivingProcessor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Executes the given action
        /// </summary>
        /// <param name="action">Action to execute</param>
        public ArchivingActionResult Process(ArchivingAction action)
        {
            // Each type expects a matching action subclass; the as cast gives null for any other
            // subclass, and the handlers dereference it.
            switch (action.Type)
            {
                case ArchivingActionType.UploadNew:
                    {
                        return UploadNew(action as CommitArchivingAction);
                    }
                case ArchivingActionType.UploadChanged:
                    {
                        return UploadChanged(action as CommitArchivingAction);
                    }
                // All four delete variants share one handler, which branches on action.Type for
                // cache, history and result handling.
                case ArchivingActionType.Delete:
                case ArchivingActionType.DeleteOld:
                case ArchivingActionType.RetryDeleteOld:
                case ArchivingActionType.TryDelete:
                    {
                        return Delete(action as CommitArchivingAction);
                    }
                case ArchivingActionType.DeleteFolders:
                    {
                        return DeleteFolders(action as DeleteFoldersArchivingAction);
                    }
                case ArchivingActionType.UpdateIconOverlay:
                    {
                        return UpdateIconOverlay(action as UpdateIconOverlayArchivingAction);
                    }
                case ArchivingActionType.EndOfSync:
                    {
                        return EndOfSync();
                    }
                default:
                    {
                        // Unknown types do nothing and return null.
                        return null;
                    }
            }
        }

        /// <summary>
        /// Local conditions take precedence over server status: detached first, then Locked, then
        /// any other non-Normal local status as Alert. Only a Normal local status lets the server
        /// status decide. For example, Locked with FailedUpl shows Locked, and Normal with
        /// FailedUpl shows Alert.
        /// </summary>
        private ItemState GetOverlayState(GARMETIXFile file)
        {
            if (file.DetachedArchive)
            {
                return ItemState.Detached;
            }
            else if (file.LocalStatus == GARMETIXLocalStatus.Locked)
            {
                return ItemState.Locked;
            }
            else if (file.LocalStatus != GARMETIXLocalStatus.Normal)
            {
                return ItemState.Alert;
            }

            switch (file.Status)
            {
                case GARMETIXStatus.Uploaded:
                case GARMETIXStatus.Synced:
                    return ItemState.Synced;
                case GARMETIXStatus.FailedCnfl:
                case GARMETIXStatus.FailedDwnl:
                case GARMETIXStatus.FailedUpl:
                    return ItemState.Alert;
                case GARMETIXStatus.Conflicted:
                    return ItemState.Conflict;
                case GARMETIXStatus.Deleted:
                default:
                    return ItemState.Normal;
            }
        }

        private ArchivingActionResult UpdateIconOverlay(UpdateIconOverlayArchivingAction action)
        {
            // Adds files first seen this sync, so SearchByFolder can also find files that were
            // only just uploaded.
            action.LocalFiles.AddRange(newLocalCacheItems);

            // Each entry's Value is matched against file paths, and its Key is the folder
            // identifier handed to overlaySynch.
            foreach (var folder in action.ChangedOverlayDirs)
            {
                var fileSetOverlayStatesDict = new System.Collections.Generic.Dictionary<string, ItemState>();
                foreach (var fileEntry in action.LocalFiles.SearchByFolder(folder.Value))
                {
                    // Keeps only entries whose Path equals the folder value exactly.
                    if (fileEntry.Path == folder.Value)
                    {
                        var currentState = GetOverlayState(fileEntry);
                        // A conflicted file also gets a state for its "_theirs" copy. For
                        // FailedCnfl with a Normal local status, GetOverlayState gives Alert; the
                        // copy takes Alert and the original shows Conflict. In every other case
                        // the copy shows Conflict and the original keeps its computed state.
                        if (fileEntry.IsConflicted)
                        {
                            var newName = FilesHelper.PostfixFilename(fileEntry.Name, "_theirs");
                            if (fileEntry.Status == GARMETIXStatus.FailedCnfl && fileEntry.LocalStatus == GARMETIXLocalStatus.Normal)
                            {
                                fileSetOverlayStatesDict.Add(newName, currentState);
                                currentState = ItemState.Conflict;
                            }
                            else
                            {
                                fileSetOverlayStatesDict.Add(newName, ItemState.Conflict);
                            }
                        }
                        fileSetOverlayStatesDict.Add(fileEntry.Name, currentState);
                    }
                }

                // Called once per changed folder, even when no file matched and the dictionary is
                // empty.
                overlaySynch.SetFilesState(folder.Key, fileSetOverlayStatesDict);
            }

            return null;
        }

        private ArchivingActionResult EndOfSync()
        {
            newLocalCacheItems.Clear();
            foldersWithDeletedFile.Clear();
            return null;
        }

        /// <summary>
        /// Uploads the file to the server
        /// </summary>
        /// <param name="action">Action describing the file to be uploaded</param>
        private ArchivingActionResult UploadNew(CommitArchivingAction action)
        {
            var result = UploadFile(action);
            // UploadFile sets action.LocalCacheItem once the cache write is reached. It stays null
            // only when UploadFile threw before that point, so a FailedUpl placeholder with empty
            // hash and DbGuid is recorded for the overlay step.
            if (action.LocalCacheItem == null)
            {
                newLocalCacheItems.Add(
                    new GARMETIXFile(
                        action.Path.Path,
                        action.Path.Filename,
                        "",
                        GARMETIXStatus.FailedUpl,
                        DateTime.MinValue,
                        "",
                        0,
                        DateTime.MinValue,
                        ""));
            }
            else
            {
                newLocalCacheItems.Add(action.LocalCacheItem);
            }

            return result;
        }

        private ArchivingActionResult UploadChanged(CommitArchivingAction action)
        {
            var result = UploadFile(action);
            return result;
        }

        /// <summary>
        /// Cuts str at the last chr and returns true. It returns false and leaves str unchanged
        /// when chr is absent or at index 0. For example, "C:\a\b" with '\\' becomes "C:\a", while
        /// "|inbox" with '|' stays as it is and returns false.
        /// </summary>
        private bool GetParentPathOf(ref string str, char chr)
        {
            var lastIndex = str.LastIndexOf(chr);
            if (lastIndex <= 0)
            {
                return false;
            }
            else
            {
                str = str.Substring(0, lastIndex);
                return true;
            }
        }

        /// <summary>
        /// Deletes the file from the server
        /// </summary>
        /// <param name="action">Action describing the file to delete</param>
        private ArchivingActionResult Delete(CommitArchivingAction action)
        {
            ArchivingActionResult retVal = null;
            // An empty DbGuid means the server never recorded the file. Only FailedUpl entries are
            // dropped from the cache; other entries are left as they are, and nothing is sent to
            // the server.
            if (string.IsNullOrEmpty(action.LocalCacheItem.DbGuid))
            {
                if (action.LocalCacheItem.Status == GARMETIXStatus.FailedUpl)
                {
                    logger.Info("Delete - The file {0} was in the status {1} and we can't delete if from the server. Removing it from the cache",
                        action.Path.LocalPath, action.LocalCacheItem.Status);
                    localCache.DeleteFile(action.LocalCacheItem);
                }

                return null;
            }

            var file = action.LocalCacheItem;

            // The activity is filled in before the server call so that the failure branches can
            // still report it.
            retVal = new ArchivingActionResult();
            // BradaTro paths use '|' as the separator; it is shown with backslashes in the
            // activity.
            retVal.Activity.DestinationFolder = action.Path.BradaTroPath.Replace('|', '\\');
            retVal.Activity.DateTimeActivity = DateTime.Now;
            retVal.Activity.MailboxActivity = action.Path.BradaTroMailbox.MailboxEmail;
            retVal.Activity.ItemName = action.Path.Filename;

            // Lets the catch block tell a failed server delete from a failure in the local cache
            // updates that follow it.
            bool fileNowDeleted = false;
            try
            {
                //call DeleteFile using the DbGuid from the local cache
                clientCacheContainer.Client.DeleteFile(new Guid(file.DbGuid), file.BradatroId, action.Path.BradaTroMailbox.MailboxID, action.Path.BradaTroPath);
                retVal.Activity.Status = ActivityInformationStatus.Info;
                retVal.Activity.Code = ActivityCode.FileDeletedFromBradaTro;
                fileNowDeleted = true;

                // Only plain Delete removes the cache entry and marks the result Completed; the
                // other variants leave the entry in the cache.
                if (action.Type == ArchivingActionType.Delete)
                {
                    localCache.DeleteFile(file);
                    file.Status = GARMETIXStatus.Deleted;
                    retVal.Completed = true;
                    logger.Info("File deleted from the server: " + action.Path.FriendlyFullPath);
                }

                // Each pass records the current local folder, with a trailing backslash, against
                // the current BradaTro path, then climbs one level on both. It stops once the
                // BradaTro path is no longer longer than the sync folder's, or either path has no
                // separator left. The local climb runs first, so if it fails the BradaTro path is
                // not shortened. A later write to the same key replaces the earlier value.
                if (action.Type == ArchivingActionType.Delete || action.Type == ArchivingActionType.TryDelete)
                {
                    try
                    {
                        var folderBradaTroPath = action.Path.SyncFolder.BradaTroPath; // "|inbox"
                        var fileBradaTroPath = action.Path.BradaTroPath; // "|inbox|subfolder|xyz.txt"
                        var folderLocalPath = file.Path.TrimEnd('\\'); // "C:\xyz"

                        // for each directory in the hierarchy of this file that has a directory name, check it for emptiness later
                        do
                        {
                            foldersWithDeletedFile[folderLocalPath + "\\"] = fileBradaTroPath;
                        }
                        while (fileBradaTroPath.Length > folderBradaTroPath.Length && GetParentPathOf(ref folderLocalPath, '\\') && GetParentPathOf(ref fileBradaTroPath, '|'));
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged; the server delete already succeeded and
                        // the result is kept.
                        logger.Error("Exception occurred when finding the list of ancestor directories of {0} after deleting a file: {1}", file.Path, ex);
                    }
                }

                // A successful retry removes the entry that a failed DeleteOld added to the
                // history.
                if (action.Type == ArchivingActionType.RetryDeleteOld)
                {
                    //remove retried file from history
                    localCache.DeleteFileFromHistory(file.Path, file.Name, file.BradatroId, file.DbGuid);
                }
            }
            catch (Exception ex)
            {
                // Every failure is reported as a Warning. Only plain Delete returns it, and only
                // plain Delete sets the CannotDelete code.
                retVal.Activity.Status = ActivityInformationStatus.Warning;
                if (fileNowDeleted)
                {
                    logger.Error("File was marked as deleted but local cache could not be updated: {0}", ex);
                }
                else if (action.Type == ArchivingActionType.DeleteOld)
                {
                    logger.Error("Could not delete file {0} from the old archive store [{1}], adding it to the history: {2}",
                        action.Path.LocalPath, file.DbGuid, ex);
                    // A failed DeleteOld is recorded in the history; RetryDeleteOld later removes
                    // it from there once its delete succeeds.
                    localCache.AddFileToHistory(file);
                }
                else if (action.Type == ArchivingActionType.RetryDeleteOld)
                {
                    //just log error, will retry on next sync
                    logger.Error("Could not delete file {0} from the old archive store [{1}]: {2}", action.Path.LocalPath, file.DbGuid, ex);
                }
                else
                {
                    logger.Error("Could not delete file {0} from server: {1}", action.Path.LocalPath, ex);
                    if (action.Type == ArchivingActionType.Delete)
                    {
                        retVal.Activity.Status = ActivityInformationStatus.Warning;
                        retVal.Activity.Code = ActivityCode.CannotDeleteFileFromBradaTro;
                    }
                }
            }

            // For every variant except plain Delete, the activity is thrown away and null is
            // returned, on success as well as on failure.
            if (action.Type != ArchivingActionType.Delete)
                return null;

            return retVal;
        }

        /// <summary>
        /// Deletes folders left without files from the server
        /// </summary>
        private ArchivingActionResult DeleteFolders(DeleteFoldersArchivingAction action)
        {
            // Longest local paths come first, so deeper folders are handled before their
            // ancestors. A folder counts as empty when every entry SearchByFolder finds is Deleted
            // or FailedDel. A server error is logged and the loop moves on to the next folder.
            foreach (var kvp in foldersWithDeletedFile.OrderByDescending(i => i.Key.Length))
            {
                try
                {
                    if (!action.LocalFiles.SearchByFolder(kvp.Key).Any(f => (f.Status != GARMETIXStatus.Deleted) && (f.Status != GARMETIXStatus.FailedDel)))
                    {
                        clientCacheContainer.Client.DeleteFolder(kvp.Value, action.SyncFolder.BradaTroMailbox.MailboxID);
                        logger.Info("Folder {0} deleted from server", kvp.Key);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Could not delete folder {0} from server: {1}", kvp.Key, ex);
                }
            }

            // Cleared even after errors, so a folder that failed is not tried again unless a later
            // Delete records it again.
            foldersWithDeletedFile.Clear();
            return null;
        }

        /// <summary>
        /// Uploads the file to server
        /// </summary>
        private ArchivingActionResult UploadFile(CommitArchivingAction action)
        {
            bool wasAlreadyUploaded = false;
            // Starts as a CannotUpload warning. It is upgraded on a successful upload, changed for
            // locked or inaccessible files, and stays a warning if anything throws.
            var retVal = new ArchivingActionResult { Activity = { DateTimeActivity = DateTime.Now, Code = ActivityCode.CannotUploadFileToBradaTro, Status = ActivityInformationStatus.Warning } };

            string path = action.Path.LocalPath;
            string email = action.Path.MailboxEmail;
            string bradatroPath = action.Path.BradaTroPath;
            var mailboxId = action.Path.BradaTroMailbox.MailboxID;
            var localCacheItem = action.LocalCacheItem;
            // Values from an existing cache entry carry over to the new entry; new files get an
            // empty DbGuid and int.MinValue instead.
            var opContextDestination = localCacheItem == null ? String.Empty : localCacheItem.DbGuid;
            var opContextBradaTroId = localCacheItem == null ? int.MinValue : localCacheItem.BradatroId; // int.MinValue marks that the BradaTroId was NOT inherited from localCacheItem
            string hash = localCacheItem == null ? null : localCacheItem.Hash;

            try
            {
                GARMETIXStatus status = GARMETIXStatus.Uploaded;
                GARMETIXLocalStatus localStatus = GARMETIXLocalStatus.Normal;

                retVal.Activity.ItemName = action.Path.Filename;
                retVal.Activity.DestinationFolder = bradatroPath.Replace('|', '\\');
                retVal.Activity.MailboxActivity = action.Path.BradaTroMailbox.MailboxEmail;

                // The mailbox folder structure is fetched on every upload to build the formal
                // path.
                var structure = clientCacheContainer.Client.GetFolderStructureForMailbox(mailboxId);
                // The server path is the BradaTro path and the formal path joined by a tab, e.g.
                // "|inbox|a\t" followed by the formal path.
                var serverPath = String.Format("{0}\t{1}", bradatroPath, action.Path.GetBradaTroFormalPath(structure, true));

                ComputeFileHashResult hashResult = ComputeFileHashResult.Succeded;
                // Returns true on success. hash is passed by ref, so whatever value it holds after
                // the call is what gets stored in the cache. hashResult reports how hashing went.
                wasAlreadyUploaded = uploader.Upload(path, email, serverPath, action.LastModified, ref hash, out hashResult);
                if (wasAlreadyUploaded)
                {
                    retVal.Activity.Status = ActivityInformationStatus.Info;
                    if (localCacheItem == null)
                    {
                        retVal.Activity.Code = ActivityCode.NewFileUploaded;
                    }
                    else if (localCacheItem.Status == GARMETIXStatus.FailedUpl)
                    {
                        retVal.Activity.Code = ActivityCode.FileUploaded;
                    }
                    else
                    {
                        retVal.Activity.Code = ActivityCode.ModifiedFileUploaded;
                    }

                    // Summary is optional; statistics are counted only when a caller has assigned
                    // one.
                    if (Summary != null)
                    {
                        Summary.IncrementArchivedFilesCount(retVal.Activity.DateTimeActivity);
                    }
                }
                else
                {
                    // A failed upload never stores a null hash in the cache.
                    if (hash == null)
                    {
                        hash = "";
                    }

                    // Failures map to a local status: UnauthorizedAccess gives Unauth, FileLocked
                    // gives Locked, and any other hash failure gives Failed. If hashing succeeded
                    // but the upload did not, the local status stays Normal, and GetOverlayState
                    // then shows Alert for FailedUpl.
                    status = GARMETIXStatus.FailedUpl;
                    if (hashResult == ComputeFileHashResult.UnauthorizedAccess)
                    {
                        retVal.Activity.Code = ActivityCode.CannotAccessFile;
                        localStatus = GARMETIXLocalStatus.Unauth;
                    }
                    else if (hashResult == ComputeFileHashResult.FileLocked)
                    {
                        localStatus = GARMETIXLocalStatus.Locked;
                        retVal.Activity.Code = ActivityCode.FileLocked;
                    }
                    else if (hashResult != ComputeFileHashResult.Succeded)
                    {
                        localStatus = GARMETIXLocalStatus.Failed;
                    }
                }

                //add file to local cache
                if (localCacheItem == null)
                {
                    var newCacheFile = new GARMETIXFile(action.Path.Path, action.Path.Filename, hash, status, action.LastModified, opContextDestination, opContextBradaTroId, DateTime.MinValue, null)
                    {
                        LocalStatus = localStatus
                    };

                    localCache.AddFile(newCacheFile);
                    action.LocalCacheItem = newCacheFile;
                }
                else
                {
                    localCacheItem.Hash = hash;
                    localCacheItem.Status = status;
                    localCacheItem.LocalStatus = localStatus;
                    localCacheItem.LastModified = action.LastModified;
                    // A successful or failed upload both clear DetachedArchive, so the overlay no
                    // longer shows Detached.
                    localCacheItem.DetachedArchive = false; // an archive deleted by DeleteOld was revived
                    localCache.EditFile(localCacheItem.Path, localCacheItem.Name, localCacheItem);
                }

                // Set whenever no exception occurred, including uploads that failed but were
                // recorded in the cache.
                retVal.Completed = true;
            }
            catch (Exception ex)
            {
                // wasAlreadyUploaded tells an upload failure apart from a cache write that failed
                // after the upload succeeded.
                if (wasAlreadyUploaded)
                    logger.Error("File was successfully uploaded but could not be added to local cache: {0}", ex);
                else
                    logger.Error("Could not upload file {0} to server: {1}", path, ex);
            }

            // Logged from the upload outcome alone, even when the cache update afterwards threw.
            if (wasAlreadyUploaded)
            {
                logger.Info("File '{0}' successfully uploaded.", path);
            }
            else
            {
                logger.Error("File could not be uploaded at this time.");
            }

            return retVal;
        }

        /// <summary>
        /// Counts the statistics for a specific synchronization.
        /// </summary>
        public ArchivingSummary Summary
        {
            // Assigned by callers; null is allowed and skips counting.
            get;
            set;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// The flag is ignored. The uploader is nulled after disposal, so later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.uploader != null)
            {
                this.uploader.Dispose();
                this.uploader = null;
            }
        }
    }
}
