/*
 * Small file system helpers: a shared DiskHelper instance replaces a file or folder by deleting
 * the destination and then moving the source onto it, and ListHelper copies a list of strings into
 * a StringCollection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace BradaTro.Common.Utilities
{
    public class DiskHelper
    {
        public static DiskHelper Instance { get; } = new DiskHelper();

        /// <summary>
        /// Moves source to destination, replacing it; nothing happens when source is absent.
        /// </summary>
        public void ReplaceFile(string source, string destination)
        {
            if (File.Exists(source))
            {
                // File.Move throws when the destination exists, so it is deleted first;
                // File.Delete does nothing when there is no destination.
                File.Delete(destination);
                File.Move(source, destination);
            }
        }

        public void RemoveDir(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Moves the source folder to destination, replacing it.
        /// </summary>
        public void ReplaceDir(string source, string destination)
        {
            // Directory.Move also fails on an existing destination, hence the removal; the source
            // is not checked, so a missing source makes the move throw.
            RemoveDir(destination);
            Directory.Move(source, destination);
        }
    }

    public static class ListHelper
    {
        public static StringCollection ToStringCollection(List<string> list)
        {
            StringCollection collection = new StringCollection();
            collection.AddRange(list.ToArray());
            return collection;
        }
    }
}
