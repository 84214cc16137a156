/*
 * Numbered codes for activity entries: file transfers and deletions, excluded or oversized files,
 * access and lock failures, mailbox and synchronization failures, and conflicts.
 */
namespace BradaTro.GARMETIX.Agent.Core
{
    public enum ActivityCode
    {
        /// <summary>
        /// Each member has an explicit number, 0 to 24 with no gaps, so reordering members leaves
        /// every code's value unchanged.
        /// </summary>
        FileTooBig = 0,
        FileDownloaded = 1,
        FileDeleted = 2,
        FileDeletedFromBradaTro = 3,
        FileUploaded = 4,
        NewFileUploaded = 5,
        ModifiedFileUploaded = 6,
        ExcludedExtension = 7,
        CannotAccessFile = 8,
        CannotCheckIfFileIsChanged = 9,
        FileLocked = 10,
        CannotRenameFile = 11,
        CannotAccessFolder = 12,
        CannotCreateFolder = 13,
        CannotDeleteLockedFile = 14,
        CannotDeleteFile = 15,
        CannotDownloadFile = 16,
        CannotDeleteFileFromBradaTro = 17,
        CannotUploadFileToBradaTro = 18,
        CannotSynchronizeMailbox = 19,
        MailboxSynchronizationFailed = 20,
        SynchronizationFailedCheckConfiguration = 21,
        SynchronizationFailed = 22,
        SynchronizationFailedUnexpectedly = 23,
        Conflict = 24,
    }
}
