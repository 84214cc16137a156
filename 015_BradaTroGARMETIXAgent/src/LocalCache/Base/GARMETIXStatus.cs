/*
 * Explicit values 0 to 7 keep each status's number fixed even if members are reordered.
 */
namespace BradaTro.GARMETIX.Agent.LocalCache.Base
{
    /// <summary>
    /// Available file statuses.
    /// </summary>
    public enum GARMETIXStatus
    {
        Uploaded = 0,
        Synced = 1,
        Conflicted = 2,
        FailedCnfl = 3,
        FailedDwnl = 4,
        FailedUpl = 5,
        FailedDel = 6,
        Deleted = 7
    }
}
