using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Knows each store's root and default folders (cached by store entry id until Clear) and
    /// which stores of unknown kind may be archived.
    /// </summary>
    public class StoreManager
    {
        private const string traceCat = "Outlook.Addon";

        private readonly ConcurrentDictionary<string, IDictionary<string, rdoDefaultFolders>> defaultFolders = new ConcurrentDictionary<string, IDictionary<string, rdoDefaultFolders>>();
        private readonly ConcurrentDictionary<string, ICollection<string>> rootFolders = new ConcurrentDictionary<string, ICollection<string>>();

        public StoreManager(ArchivingCoordinator archivingCoordinator)
        {
            ArchivingCoordinator = archivingCoordinator;
        }

        public ArchivingCoordinator ArchivingCoordinator { get; private set; }

        public void Clear()
        {
            defaultFolders.Clear();
            rootFolders.Clear();
        }

        /// <summary>
        /// Entry ids of the folder's store's default folders (of FolderPathResolver's kinds),
        /// each with its kind.
        /// </summary>
        public IDictionary<string, rdoDefaultFolders> GetDefaultFolders(RDOFolder folder)
        {
            return defaultFolders.GetOrAdd(folder.StoreID, storeId => folder.UsingStore(store =>
            {
                var result = new Dictionary<string, rdoDefaultFolders>();
                foreach (var kind in FolderPathResolver.DefaultFoldersKinds)
                {
                    var entryId = GetEntryIdForDefaultFolder(store, kind);
                    if (!string.IsNullOrEmpty(entryId))
                        result[entryId] = kind;
                }
                return (IDictionary<string, rdoDefaultFolders>)result;
            }));
        }

        /// <summary>
        /// Entry ids of the top of the folder's store's personal folders tree and of its parent, the store's root.
        /// </summary>
        public ICollection<string> GetRootFolders(RDOFolder folder)
        {
            return rootFolders.GetOrAdd(folder.StoreID, storeId => folder.UsingStore(store =>
                store.IPMRootFolder.UsingComObject(ipmRoot =>
                {
                    ICollection<string> result = new List<string> { ipmRoot.EntryID };
                    MarshalHelper.UsingComObject(ipmRoot.Parent, storeRoot =>
                    {
                        if (storeRoot != null)
                            result.Add(storeRoot.EntryID);
                    });
                    return result;
                })));
        }

        public bool IsRootFolder(RDOFolder folder)
        {
            return folder != null && GetRootFolders(folder).Contains(folder.EntryID);
        }

        /// <summary>
        /// Null when the store has no such default folder.
        /// </summary>
        public string GetEntryIdForDefaultFolder(RDOStore store, rdoDefaultFolders defaultFolderKind)
        {
            try
            {
                return store.GetDefaultFolder(defaultFolderKind).UsingComObject(folder => folder.EntryID);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Store [{0}] has no default folder {1}: {2}", store.Name, defaultFolderKind, ex.Message), traceCat);
                return null;
            }
        }

        /// <summary>
        /// A store of unknown kind is accepted when its name is listed in the setting
        /// ArchiveAssistantAcceptedStoreUnknown (names separated by ';').
        /// </summary>
        public bool IsAcceptedUnknownStoreType(RDOStore store)
        {
            var accepted = (Properties.Settings.Default.ArchiveAssistantAcceptedStoreUnknown ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim());
            return accepted.Contains(store.Name, StringComparer.OrdinalIgnoreCase);
        }

        public void VerifyStoreNotUnknown(string storeId, RDOSession rdoSession)
        {
            rdoSession.GetStoreFromID(storeId).UsingComObject(store =>
            {
                if (store.StoreKind == TxStoreKind.skUnknown && !IsAcceptedUnknownStoreType(store))
                    throw new StoreKindUnknownException(store.Name);
            });
        }
    }
}
