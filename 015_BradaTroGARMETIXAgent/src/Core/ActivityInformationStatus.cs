namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Generic status for <see cref="ActivityInformation"/>.
    /// </summary>
    public enum ActivityInformationStatus
    {
        /// <summary>
        /// Severity levels for an activity entry; Conflict sits between Warning and Critical in
        /// declaration order.
        /// </summary>
        Info,
        Warning,
        Conflict,
        Critical,
        Error
    }
}
