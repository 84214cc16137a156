namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Outcome of hashing a local file; only Succeded means a hash was produced, and the other
    /// values separate out the reason it was not.
    /// </summary>
    public enum ComputeFileHashResult
    {
        /// <summary>
        /// File hash is successfully computed.
        /// </summary>
        Succeded,
        /// <summary>
        /// Unable to compute file hash for the specified path.
        /// </summary>
        Failed,
        /// <summary>
        /// Access denied to compute the hash of the file.
        /// </summary>
        UnauthorizedAccess,
        /// <summary>
        /// The file specified is locked.
        /// </summary>
        FileLocked
    }
}
