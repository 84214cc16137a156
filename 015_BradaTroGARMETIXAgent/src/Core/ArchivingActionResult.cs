namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// The result of an Anctiong
    /// </summary>
    public class ArchivingActionResult
    {
        /// <summary>
        /// if true, it completed the action and no error occured
        /// </summary>
        public bool Completed;
        /// <summary>
        /// Created eagerly so callers can fill in activity details without a null check, even when
        /// Completed stays false.
        /// </summary>
        public ActivityInformationDataItem Activity = new ActivityInformationDataItem();
    }
}
