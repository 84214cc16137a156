namespace BradaTro.GARMETIX.Agent.Synchronization.Base
{
    /// <summary>
    /// Synchronization status.
    /// </summary>
    public enum SynchronizationStatus
    {
        /// <summary>
        /// Stages of a synchronization run; each run ends as Completed, NoUpdates (nothing changed
        /// on either side) or Failed.
        /// </summary>
        Started,
        Running,
        Completed,
        Failed,
        NoUpdates,
    }
}
