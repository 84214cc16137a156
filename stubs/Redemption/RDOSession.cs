// Stand-in for Redemption's RDO session and stores (the MAPI access library the add-in uses).
// The "MAPI session" is a mailbox kept on disk: MAPIOBJECT is the path of a mailbox folder,
// each sub-folder of it is a store, each folder below a store is a MAPI folder and each .eml
// file in it a message. Entry ids are the hex of the path relative to the mailbox folder, so
// they stay the same across sessions.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderDeletedItems,
        olFolderSentMail,
        olFolderInbox,
        olFolderDrafts
    }

    public enum TxStoreKind
    {
        skUnknown,
        skPrimaryExchangeMailbox,
        skPublicFolders
    }

    public enum rdoItemType
    {
    }

    public enum rdoMsgFileFormat
    {
    }

    public interface IRDOSession
    {
        RDOMail GetMessageFromID(string entryID, object storeID = null);
        RDOFolder GetFolderFromID(string entryID, object storeID = null);
        RDOStore GetStoreFromID(string storeID);
        RDOMail CreateMessageFromMsgFile(string path, object type, object format);
    }

    public class RDOSession : IRDOSession
    {
        internal string Root { get; private set; }

        /// <summary>The mailbox folder: set it to a path, or to the MAPIOBJECT of the stand-in Outlook's NameSpace.</summary>
        public object MAPIOBJECT
        {
            get { return Root; }
            set { Root = Path.GetFullPath((string)value); }
        }

        public RDOStores Stores
        {
            get { return new RDOStores(this); }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            return Stores[1].GetDefaultFolder(folderType);
        }

        public RDOMail GetMessageFromID(string entryID, object storeID = null)
        {
            var path = PathFromID(entryID);
            if (!File.Exists(path))
                throw NotFound(entryID);
            return RDOMail.Open(this, path);
        }

        public RDOFolder GetFolderFromID(string entryID, object storeID = null)
        {
            var path = PathFromID(entryID);
            if (!Directory.Exists(path) || !path.StartsWith(Root + Path.DirectorySeparatorChar))
                throw NotFound(entryID);
            return new RDOFolder2(this, path);
        }

        public RDOStore GetStoreFromID(string storeID)
        {
            var path = PathFromID(storeID);
            if (!Directory.Exists(path) || Path.GetDirectoryName(path) != Root)
                throw NotFound(storeID);
            return new RDOStore(this, path);
        }

        /// <summary>A message kept in its own file, outside any folder (written on Save).</summary>
        public RDOMail CreateMessageFromMsgFile(string path, object type, object format)
        {
            return RDOMail.Create(this, path, type as string ?? "IPM.Note");
        }

        internal string IDFromPath(string path)
        {
            var relative = path.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
            return BitConverter.ToString(Encoding.UTF8.GetBytes(relative)).Replace("-", "");
        }

        internal string PathFromID(string entryID)
        {
            try
            {
                var bytes = Enumerable.Range(0, entryID.Length / 2).Select(i => Convert.ToByte(entryID.Substring(i * 2, 2), 16)).ToArray();
                var relative = Encoding.UTF8.GetString(bytes);
                if (relative.Split('/').Contains(".."))
                    throw NotFound(entryID);
                return Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));
            }
            catch (FormatException)
            {
                throw NotFound(entryID);
            }
        }

        internal static COMException NotFound(string entryID)
        {
            return new COMException("MAPI_E_NOT_FOUND: " + entryID, unchecked((int)0x8004010F));
        }
    }

    public class RDOStores : IEnumerable
    {
        private readonly RDOSession session;

        internal RDOStores(RDOSession session)
        {
            this.session = session;
        }

        private string[] Paths()
        {
            return Directory.GetDirectories(session.Root).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        public int Count
        {
            get { return Paths().Length; }
        }

        public RDOStore this[int index]
        {
            get { return new RDOStore(session, Paths()[index - 1]); }
        }

        public IEnumerator GetEnumerator()
        {
            return Paths().Select(p => new RDOStore(session, p)).GetEnumerator();
        }
    }

    /// <summary>A store: its folder on disk is the IPM root folder.</summary>
    public class RDOStore
    {
        private readonly RDOSession session;
        private readonly string path;

        internal RDOStore(RDOSession session, string path)
        {
            this.session = session;
            this.path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public string EntryID
        {
            get { return session.IDFromPath(path); }
        }

        /// <summary>A store folder holding a file "StoreKind" is of the kind it names (e.g. skUnknown, a store of another
        /// provider); one named "Public Folders" holds public folders; every other is a mailbox.</summary>
        public TxStoreKind StoreKind
        {
            get
            {
                var kind = Path.Combine(path, "StoreKind");
                return File.Exists(kind) ? (TxStoreKind)Enum.Parse(typeof(TxStoreKind), File.ReadAllText(kind).Trim())
                    : Name == "Public Folders" ? TxStoreKind.skPublicFolders : TxStoreKind.skPrimaryExchangeMailbox;
            }
        }

        public RDOFolder IPMRootFolder
        {
            get { return new RDOFolder2(session, path); }
        }

        /// <summary>Default folders are found by their folder name, and made when a mailbox lacks one.</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            string name;
            switch (folderType)
            {
                case rdoDefaultFolders.olFolderInbox: name = "Inbox"; break;
                case rdoDefaultFolders.olFolderSentMail: name = "Sent Items"; break;
                case rdoDefaultFolders.olFolderDeletedItems: name = "Deleted Items"; break;
                case rdoDefaultFolders.olFolderDrafts: name = "Drafts"; break;
                default: throw new ArgumentException("No such default folder.", "folderType");
            }
            if (StoreKind == TxStoreKind.skPublicFolders)
                throw new ArgumentException("Public folders have no default folders.", "folderType");
            return new RDOFolder2(session, Directory.CreateDirectory(Path.Combine(path, name)).FullName);
        }

        public RDOMail GetMessageFromID(string entryID)
        {
            return session.GetMessageFromID(entryID, EntryID);
        }
    }
}
