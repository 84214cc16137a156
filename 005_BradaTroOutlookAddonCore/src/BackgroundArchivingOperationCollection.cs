#region Using Directives

using System.Linq;
using BradaTro.Outlook.Addon.Core.Properties;
using System.Collections.Generic;

#endregion

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides thread-safe encapsulation of the BackgroundArchivingOperation items of the ArchivingCoordinator.
    /// </summary>
    public class BackgroundArchivingOperationCollection
    {
        #region Fields

        /// <summary>
        /// The list itself serves as the lock object for every member of this class.
        /// </summary>
        private readonly List<BackgroundArchivingOperation> archivingOperations =
            new List<BackgroundArchivingOperation>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundArchivingOperationCollection"/> class.
        /// </summary>
        public BackgroundArchivingOperationCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified archiving operation.
        /// </summary>
        /// <param name="archivingOperation">The archiving operation.</param>
        public void Add(BackgroundArchivingOperation archivingOperation)
        {
            lock (this.archivingOperations)
                this.archivingOperations.Add(archivingOperation);
        }

        /// <summary>
        /// Removes the specified archiving operation.
        /// </summary>
        /// <param name="archivingOperation">The archiving operation.</param>
        public void Remove(BackgroundArchivingOperation archivingOperation)
        {
            lock (this.archivingOperations)
            {
                // The operation's leftover tally is folded into the persisted total before
                // removal, under the same lock, so the import count is not lost. UncommittedStatus
                // then never counts it both in the total and in the list.
                if (archivingOperation.UncommittedImports > 0)
                {
                    Settings.Default.ArchiveAssistantTotalImported += archivingOperation.UncommittedImports;
                    Settings.Default.Save();
                }

                this.archivingOperations.Remove(archivingOperation);
            }
        }

        /// <summary>
        /// Determines whether this collection instance contains any archiving operations.
        /// </summary>
        /// <returns>
        /// True if the collection contains any archiving operations, false otherwise.
        /// </returns>
        public bool Any()
        {
            lock (this.archivingOperations)
                return this.archivingOperations.Any();
        }

        /// <summary>
        /// Returns the total tally of all the uncommitted operations done by the archiving operation.
        /// </summary>
        /// <returns>The total of uncommitted imports.</returns>
        public long UncommittedStatus()
        {
            // Sums the tallies of all registered operations under the lock; it returns 0 when none
            // are registered.
            long uncommittedImports = 0;

            lock (this.archivingOperations)
                this.archivingOperations.ForEach(operation => { uncommittedImports += operation.UncommittedImports; });

            return uncommittedImports;
        }

        #endregion
    }
}
