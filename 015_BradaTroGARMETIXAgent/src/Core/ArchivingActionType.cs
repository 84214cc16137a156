namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Specify the type of action to perform.
    /// </summary>
    public enum ArchivingActionType
    {
        /// <summary>
        /// No action to perform; as the first member it is also the default value of this enum.
        /// </summary>
        NoOp,
        /// <summary>
        /// Finalize synchronization settings.
        /// </summary>
        EndOfSync,
        /// <summary>
        /// Create new file in archive.
        /// </summary>
        UploadNew,
        /// <summary>
        /// Upload changed file to archive.
        /// </summary>
        UploadChanged,
        /// <summary>
        /// Delete local file.
        /// </summary>
        Delete,
        /// <summary>
        /// Delete file from archive.
        /// </summary>
        DeleteOld,
        /// <summary>
        /// Retry deletion from archive (meaning the first try was started by user).
        /// </summary>
        RetryDeleteOld,
        /// <summary>
        /// Try deletion from archive.
        /// </summary>
        TryDelete,
        /// <summary>
        /// Delete local folders.
        /// </summary>
        DeleteFolders,
        /// <summary>
        /// Update list of files in local cache after sync.
        /// </summary>
        UpdateIconOverlay
    }
}
