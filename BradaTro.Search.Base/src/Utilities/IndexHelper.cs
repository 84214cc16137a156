using System.Collections.Generic;
using System.IO;

namespace BradaTro.Search.Base.Utilities
{
    public static class IndexHelper
    {
        /// <summary>
        /// Subindex -1 is the main index folder itself; subindex n is the folder name followed by n.
        /// </summary>
        public static string GetSubindexPath(string rootPath, string folderName, int subindex)
        {
            return Path.Combine(rootPath, subindex < 0 ? folderName : folderName + subindex);
        }
    }

    /// <summary>
    /// The index folders that searches hold open. Searching is not part of this library, so none
    /// are registered from here; removing a folder forgets it before the folder is deleted.
    /// </summary>
    public class IndexCacheManager
    {
        public static IndexCacheManager Instance { get; } = new IndexCacheManager();

        private readonly HashSet<string> cachedFolders = new HashSet<string>();

        public void RemoveFromIndexCache(IEnumerable<string> folders)
        {
            lock (cachedFolders)
            {
                cachedFolders.ExceptWith(folders);
            }
        }
    }
}
