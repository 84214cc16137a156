namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Item archive status.
    /// </summary>
    public enum ArchiveStatus
    {
        /// <summary>
        /// Explicit numbers fix each status value; existing numbers must not be reordered or
        /// reused.
        /// </summary>
        Normal = 0,
        ReadOnly = 1,
        Detached = 2,
        Missing = 3,
        MissingForLong = 4,
    }
}
