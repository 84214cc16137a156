/*
 * Archives a caller-supplied list: Start appends every entry, in order, to the inherited entry
 * list and then runs the base operation's Start.
 */
using System.Collections.Generic;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    public class SelectionArchivingOperation : ArchivingOperation
    {
        public SelectionArchivingOperation(ArchivingCoordinator archivingCoordinator,
            BradaTro.Web.Services.Base.Mailbox targetMailbox = null, string targetFolderPath = null)
            : base(archivingCoordinator, targetMailbox, targetFolderPath)
        {
        }

        public void Start(IList<ArchivingEntry> archivingEntries)
        {
            ArchivingEntries.AddRange(archivingEntries);

            Start();
        }
    }
}
