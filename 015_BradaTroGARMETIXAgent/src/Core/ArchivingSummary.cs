using System;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// When the last file was archived and how many were archived that day.
    /// </summary>
    public class ArchivingSummary
    {
        private readonly object lockObj = new object();

        public ArchivingSummary(DateTime lastArchivingTime, int dayArchivedFilesCount)
        {
            LastArchivingTime = lastArchivingTime;
            DayArchivedFilesCount = dayArchivedFilesCount;
        }

        public DateTime LastArchivingTime { get; private set; }

        public int DayArchivedFilesCount { get; private set; }

        /// <summary>
        /// Counts one archived file; the day's count starts over on a new day.
        /// </summary>
        public void IncrementArchivedFilesCount(DateTime archivingTime)
        {
            lock (lockObj)
            {
                if (archivingTime.Date != LastArchivingTime.Date)
                {
                    DayArchivedFilesCount = 0;
                }
                DayArchivedFilesCount++;
                LastArchivingTime = archivingTime;
            }
        }
    }
}
