/*
 * Keeps a list of archiving operations that several threads may add to, remove from and query.
 * Each method locks the private list itself, so a count or emptiness check never sees a
 * half-finished change.
 */
using System.Collections.Generic;
using System.Linq;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchivingOperationCollection
    {
        private readonly List<ArchivingOperation> archivingOperations = new List<ArchivingOperation>();

        public ArchivingOperationCollection()
        {
        }

        public void Add(ArchivingOperation archivingOperation)
        {
            lock (archivingOperations)
            {
                archivingOperations.Add(archivingOperation);
            }
        }

        public void Remove(ArchivingOperation archivingOperation)
        {
            lock (archivingOperations)
            {
                // Removes only the first matching entry; if the operation is absent, List.Remove
                // returns false and nothing changes.
                archivingOperations.Remove(archivingOperation);
            }
        }

        public bool Any()
        {
            lock (archivingOperations)
            {
                return archivingOperations.Any();
            }
        }

        public int Count()
        {
            lock (archivingOperations)
            {
                return archivingOperations.Count;
            }
        }
    }
}
