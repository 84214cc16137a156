#region Using Directives

using System.Collections.Generic;
using BradaTro.Web.Services.Base;

#endregion

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Contains the logic for the File system archiving of selected files stored in the local file system.
    /// </summary>
    public class FilesystemArchivingOperation : ArchivingOperation
    {
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// Gets the source file paths.
        /// </summary>
        /// <value>
        /// The source file paths.
        /// </value>
        public ICollection<string> SourceFilePaths { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilesystemArchivingOperation" /> class.
        /// </summary>
        /// <param name="archivingCoordinator">The archiving coordinator.</param>
        /// <param name="targetMailbox">The target mailbox.</param>
        /// <param name="targetFolderPath">The target folder path.</param>
        public FilesystemArchivingOperation(ArchivingCoordinator archivingCoordinator, Mailbox targetMailbox = null,
            string targetFolderPath = null)
            : base(archivingCoordinator, targetMailbox, targetFolderPath)
        {
        }

        /// <summary>
        /// Starts the specified source file paths.
        /// </summary>
        /// <param name="sourceFilePaths">The source file paths.</param>
        public void Start(ICollection<string> sourceFilePaths)
        {
            // This must be set before Start, because Start calls EnumerateArchivingEntries, which
            // reads it.
            this.SourceFilePaths = sourceFilePaths;
            this.Start();
        }

        protected override void EnumerateArchivingEntries()
        {
            // Base entries are enumerated first; entries created from the file paths are appended
            // after them.
            base.EnumerateArchivingEntries();

            // The entries are built from the paths stored by Start(ICollection<string>).
            var filesystemArchivingEntries = FilesystemArchivingEntry.CreateFrom(this.SourceFilePaths);

            this.ArchivingEntries.AddRange(filesystemArchivingEntries);
        }
    }
}
