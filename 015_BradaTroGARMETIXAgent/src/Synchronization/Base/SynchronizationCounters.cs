namespace BradaTro.GARMETIX.Agent.Synchronization.Base
{
    /// <summary>
    /// Running tallies for one synchronization pass.
    /// </summary>
    public class SynchronizationCounters
    {
        #region Counters

        /// <summary>
        /// No of missing folders, found but with a different path
        /// </summary>
        public int Folders;

        /// <summary>
        /// No of files, found with a different path
        /// </summary>
        public int Files;

        /// <summary>
        /// No of files uploaded
        /// </summary>
        public uint UploadedFiles;

        
        #endregion Counters

        public SynchronizationCounters()
        { }

        /// <summary>
        /// Copies the values, so the new object is a snapshot that does not follow later changes to
        /// other.
        /// </summary>
        public SynchronizationCounters(SynchronizationCounters other)
        {
            Folders = other.Folders;
            Files = other.Files;
            UploadedFiles = other.UploadedFiles;
        }
    }
}
