namespace BradaTro.GARMETIX.Agent.Synchronization
{
    /// <summary>
    /// The icon overlay a file shows in Explorer.
    /// </summary>
    public enum ItemState
    {
        Normal,
        Synced,
        Conflict,
        Alert,
        Locked,
        Detached
    }
}
