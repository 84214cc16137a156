using System;
using System.Collections.Generic;
using System.Linq;
using BradaTro.GARMETIX.Agent.Synchronization;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// The synchronization folders of one user as edited in the settings, kept in the shared
    /// SyncFolders.xml beside the folders of other users.
    /// </summary>
    public class SyncFoldersManager
    {
        private List<SynchronizationFolder> folders = new List<SynchronizationFolder>();

        /// <summary>
        /// The default folder comes from the server and is never stored with the user's folders.
        /// </summary>
        public Guid DefaultFolderGuid
        {
            get { return FoldersManager.DefaultSyncFldGuid; }
        }

        /// <summary>
        /// Loads the user's folders; a user without any gets an empty list.
        /// </summary>
        public List<SynchronizationFolder> GetSyncFoldersOfCurrentUser(string userGuid)
        {
            UserSynchronizationFolders user = SynchronizationFolderCollection.DeSerialize().UserSynchronizationFolders
                .FirstOrDefault(u => u.UserGuid == userGuid);
            folders = user == null || user.SyncFolders == null ? new List<SynchronizationFolder>() : user.Clone().SyncFolders;
            return folders;
        }

        /// <summary>
        /// The user's folders, after the default one when there is one.
        /// </summary>
        public List<SynchronizationFolder> GetSyncFolders(SynchronizationFolder defaultSyncFolder)
        {
            var result = new List<SynchronizationFolder>(folders);
            if (defaultSyncFolder != null)
            {
                result.Insert(0, defaultSyncFolder);
            }
            return result;
        }

        public List<string> GetLocalFolders()
        {
            return folders.Select(f => f.LocalFolder).ToList();
        }

        /// <summary>
        /// Destinations as the wizard shows them, with a trailing backslash.
        /// </summary>
        public List<string> GetDestinationFolders()
        {
            return folders.Select(f => f.DestinationFolder + "\\").ToList();
        }

        public void AddSyncFolder(SynchronizationFolder folder)
        {
            folders.Add(folder);
        }

        public void RemoveSyncFolder(SynchronizationFolder folder)
        {
            folders.Remove(folder);
        }

        /// <summary>
        /// Replaces the user's stored folders with the edited list; false when the file could not
        /// be written.
        /// </summary>
        public bool SaveSyncFolders(string userGuid)
        {
            SynchronizationFolderCollection collection = SynchronizationFolderCollection.DeSerialize();
            collection.UserSynchronizationFolders.RemoveAll(u => u.UserGuid == userGuid);
            collection.UserSynchronizationFolders.Add(new UserSynchronizationFolders(userGuid, folders));
            return SynchronizationFolderCollection.Serialize(collection);
        }
    }
}
