namespace BradaTro.GARMETIX.Agent.LocalCache.Base
{
    /// <summary>
    /// Available file LocalCache local statuses.
    /// </summary>
    public enum GARMETIXLocalStatus
    {
        /// <summary>
        /// Explicit numbers fix each local status value; keep existing numbers unchanged.
        /// </summary>
        Normal = 0,
        Locked = 1,
        Unauth = 2,
        Failed = 3,
        TooBig = 4,
        Error = 5,
    }
}
