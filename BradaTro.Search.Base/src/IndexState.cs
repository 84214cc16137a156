/*
 * Plain holders for an index's state flags and size figures, plus the offset under which index
 * versions are stored.
 */
namespace BradaTro.Search.Base
{
    /// <summary>
    /// With a base of 100, index version 2 is stored as 102, and a stored 101 reads back as version
    /// 1.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// An index's settings file stores its version plus this base.
        /// </summary>
        public const int LegacyIndexVersioningBase = 100;
    }

    public class IndexState
    {
        public bool Paused { get; set; }
        public bool IsBulk { get; set; }
        public bool IsMerging { get; set; }
        public bool IsValid { get; set; }

        public IndexState(bool paused, bool isBulk, bool isMerging, bool isValid)
        {
            Paused = paused;
            IsBulk = isBulk;
            IsMerging = isMerging;
            IsValid = isValid;
        }
    }

    public class IndexStatistics
    {
        /// <summary>
        /// Both figures are set only by the constructor, the size as a ulong and the item count as
        /// a uint.
        /// </summary>
        public ulong IndexSizeBytes { get; private set; }
        public uint ItemCount { get; private set; }

        public IndexStatistics(ulong indexSizeBytes, uint itemCount)
        {
            IndexSizeBytes = indexSizeBytes;
            ItemCount = itemCount;
        }
    }
}
