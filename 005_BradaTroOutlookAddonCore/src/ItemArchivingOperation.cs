/*
 * Archives a single entry: Start adds it to the inherited list unless it is null, then runs the
 * base Start.
 */
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    public class ItemArchivingOperation : ArchivingOperation
    {
        public ItemArchivingOperation(ArchivingCoordinator archivingCoordinator,
            BradaTro.Web.Services.Base.Mailbox targetMailbox = null, string targetFolderPath = null)
            : base(archivingCoordinator, targetMailbox, targetFolderPath)
        {
        }
        public void Start(ArchivingEntry archivingEntry)
        {
            if (archivingEntry != null)
                ArchivingEntries.Add(archivingEntry);

            Start();
        }
    }
}
