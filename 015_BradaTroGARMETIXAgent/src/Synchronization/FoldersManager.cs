/*
 * Answers mailbox and folder questions for the agent by calling the client that the container
 * exposes, and caches the answers that are asked for repeatedly. Mailbox searches are cached per
 * lowercased e-mail address, and the current user's default archiving folder is built once.
 * InvalidateCache empties both caches, so the next calls reach the service again. The default
 * synchronisation folder is not cached and is rebuilt on every call from the settings that
 * Initialize returns.
 */
using System;
using System.Collections.Generic;
using BradaTro.Common.Utilities.Logging;
using BradaTro.Web.Services.Base;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    public class FoldersManager : IFoldersManager
    {
        /// <summary>
        /// Keyed by lowercased e-mail address; a value is null when the search found nothing, and
        /// that miss is kept until InvalidateCache.
        /// </summary>
        Dictionary<string, Mailbox> mailboxes = new Dictionary<string, Mailbox>();
        ILogger logger = new DebugLogger("FoldersManager");
        SyncFolder currentUserDefaultPath;

        /// <summary>
        /// The Client property is read afresh on each call, so every request uses whatever client
        /// the container holds at that moment.
        /// </summary>
        IClientWrapperContainer clientCacheContainer;

        public static Guid DefaultSyncFldGuid = new Guid("21EC2020-3AEA-1069-A2DD-08002B30309D"); 

        public FoldersManager(IClientWrapperContainer clientCacheContainer)
        {
            this.clientCacheContainer = clientCacheContainer;
        }

        #region IFoldersManager Members

        public Mailbox[] GetMailboxes()
        {
            IClientWrapper cacheClient = clientCacheContainer.Client;
            return cacheClient.GetAllAllowedMailboxes();
        }

        public MailboxRootFolder GetMailboxFolders(Mailbox mailbox)
        {
            IClientWrapper cacheClient = clientCacheContainer.Client;
            return cacheClient.GetFolderStructureForMailbox(mailbox.MailboxID);
        }

        public Mailbox GetCurrentUserMailbox()
        {
            IClientWrapper cacheClient = clientCacheContainer.Client;
            InitialisationData initData = cacheClient.Initialize();
            return initData.CurrentUserMailbox;
        }

        public Mailbox GetUserMailbox(string emailAddress)
        {
            IClientWrapper cacheClient = clientCacheContainer.Client;

            FileArchiveAssistantInitData initData = clientCacheContainer.Client.Initialize();
            // The current user's own address is answered straight from Initialize, ignoring case,
            // and never enters the cache.
            if (string.Compare(initData.CurrentUserMailbox.MailboxEmail, emailAddress, true)
                == 0)
            {
                return initData.CurrentUserMailbox;
            }

            Mailbox mbx = null;
            emailAddress = emailAddress.ToLowerInvariant();
            lock (mailboxes)
            {
                // Every lookup runs under the lock, so no read meets a write, and two threads never
                // both call the service for the same address. A null search result is cached as
                // well.
                if (!mailboxes.TryGetValue(emailAddress, out mbx))
                {
                    mbx = cacheClient.SearchUserMailboxFromEmail(emailAddress);

                    mailboxes[emailAddress] = mbx;
                }
            }
            return mbx;
        }

        public SyncFolder GetDefaultArchivingFolder(string defaultFld)
        {
            // Double-checked: the unlocked test skips the lock once the folder exists, and the
            // test inside the lock stops two racing threads from both building it. defaultFld is
            // used only by the call that builds the folder; later calls return the cached folder
            // whatever they pass.
            if (currentUserDefaultPath == null)
            {
                lock (this)
                {
                    if (currentUserDefaultPath == null)
                    {
                        IClientWrapper cacheClient = clientCacheContainer.Client;
                        FileArchiveAssistantInitData initData = clientCacheContainer.Client.Initialize();
                        MailboxRootFolder mbxRoot = clientCacheContainer.Client.GetFolderStructureForMailbox(initData.CurrentUserMailbox.MailboxID);
                        currentUserDefaultPath = new SyncFolder(initData.CurrentUserMailbox, string.Empty, defaultFld, null, mbxRoot);
                    }
                }
            }
            return currentUserDefaultPath;
        }

        public SynchronizationFolder GetDefaultSynchronizationFolder()
        {
            IClientWrapper cacheClient = clientCacheContainer.Client;
            FileArchiveAssistantInitData initData = clientCacheContainer.Client.Initialize();
            //defaults are received from the server...
            string syncFolder = initData.FileSettings.DefaultSyncFolder;
            string mbxPath = initData.FileSettings.DefaultMailboxPath;

            // A blank sync folder or an empty mailbox path means no default is configured, and the
            // method returns null.
            if (!string.IsNullOrWhiteSpace(syncFolder) && !string.IsNullOrEmpty(mbxPath))
            {
                //can use environment variables in those
                syncFolder = Environment.ExpandEnvironmentVariables(syncFolder);
                
                //mailbox path is relative to the personal folder of the user
                string personalFolder = GetCurrentUserMailbox().MailboxEmail + "\\Files\\";
                mbxPath = personalFolder + mbxPath.Trim('\\');

                return new SynchronizationFolder(DefaultSyncFldGuid, mbxPath, syncFolder, true);
            }
            return null;
        }

        public void InvalidateCache()
        {
            //Since all folders are linked to the mailboxes
            //cache, I should empty this as well
            lock (mailboxes)
            {
                // The same locks that the readers use are taken here, so a clear never interleaves
                // with a lookup or a build.
                mailboxes.Clear();
            }

            //and obviously the default path cache
            lock (this)
            {
                currentUserDefaultPath = null;
            }
        }

        #endregion
    }
}
