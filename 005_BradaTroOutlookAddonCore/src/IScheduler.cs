namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a scheduler for uploads
    /// </summary>
    public interface IScheduler<T>
    {
        /// <summary>
        /// Initiates scheduler to be ready to provide processing jobs
        /// </summary>
        void Start(bool oneTime);

        /// <summary>
        /// Gets next processing job
        /// </summary>
        T GetNextScheduledTask(bool exitOnFirstDayFound);
    }
}
