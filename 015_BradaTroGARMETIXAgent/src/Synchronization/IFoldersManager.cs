/*
 * Looks up mailboxes (current user, all, or by email address) and a mailbox's folder tree,
 * supplies default synchronization and archiving folders, and offers InvalidateCache.
 */
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    public interface IFoldersManager
    {
        Mailbox GetCurrentUserMailbox();
        Mailbox[] GetMailboxes();
        MailboxRootFolder GetMailboxFolders(Mailbox mailbox);
        Mailbox GetUserMailbox(string emailAddress);

        SynchronizationFolder GetDefaultSynchronizationFolder();
        SyncFolder GetDefaultArchivingFolder(string defaultFolder);

        void InvalidateCache();
    }
}
