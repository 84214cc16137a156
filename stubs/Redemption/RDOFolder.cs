// Stand-in for Redemption's RDO folders and item collections over the mailbox kept on disk: a
// folder is a directory, its sub-folders are its sub-directories and its items the .eml files
// in it (both in ordinal name order). Items.Find/FindNext evaluate the SQL-like restriction
// the add-in writes (see RDOFilter).
using System;
using System.IO;
using System.Linq;

namespace Redemption
{
    public class RDOFolder
    {
        internal readonly RDOSession Session;
        internal readonly string FullPath;

        internal RDOFolder(RDOSession session, string fullPath)
        {
            Session = session;
            FullPath = fullPath;
        }

        internal string StorePath
        {
            get { return Path.Combine(Session.Root, FullPath.Substring(Session.Root.Length + 1).Split(Path.DirectorySeparatorChar)[0]); }
        }

        public string Name
        {
            get { return Path.GetFileName(FullPath); }
        }

        public string EntryID
        {
            get { return Session.IDFromPath(FullPath); }
        }

        public string StoreID
        {
            get { return Session.IDFromPath(StorePath); }
        }

        public RDOStore Store
        {
            get { return new RDOStore(Session, StorePath); }
        }

        /// <summary>The IPM root folder of a store (the store's own directory) has no parent.</summary>
        public RDOFolder Parent
        {
            get { return FullPath == StorePath ? null : new RDOFolder2(Session, Path.GetDirectoryName(FullPath)); }
        }

        public RDOFolders Folders
        {
            get { return new RDOFolders(this); }
        }

        public RDOItems Items
        {
            get { return new RDOItems(this); }
        }

        /// <summary>MAPI properties by tag (number or DASL name): the container class and the source key.</summary>
        public object this[object propTag]
        {
            get
            {
                switch (RDOFilter.PropertyId(propTag))
                {
                    case 0x3613: return Name == "Calendar" ? "IPF.Appointment" : "IPF.Note";
                    case 0x65E0: return EntryID;
                    default: return null;
                }
            }
        }
    }

    public class RDOFolder2 : RDOFolder
    {
        internal RDOFolder2(RDOSession session, string fullPath) : base(session, fullPath)
        {
        }

        /// <summary>"\\Store\Folder\Sub-folder", as Outlook shows it.</summary>
        public string FolderPath
        {
            get { return @"\\" + FullPath.Substring(Session.Root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\'); }
        }
    }

    public class RDOFolders
    {
        private readonly RDOFolder folder;

        internal RDOFolders(RDOFolder folder)
        {
            this.folder = folder;
        }

        private string[] Paths()
        {
            return Directory.GetDirectories(folder.FullPath).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        public int Count
        {
            get { return Paths().Length; }
        }

        public RDOFolder this[int index]
        {
            get { return new RDOFolder2(folder.Session, Paths()[index - 1]); }
        }
    }

    public class RDOItems
    {
        private readonly RDOFolder folder;
        private RDOFilter filter;
        private string[] found;
        private int position;

        internal RDOItems(RDOFolder folder)
        {
            this.folder = folder;
        }

        private string[] Paths()
        {
            return Directory.GetFiles(folder.FullPath, "*.eml").OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        public int Count
        {
            get { return Paths().Length; }
        }

        public RDOMail this[int index]
        {
            get { return RDOMail.Open(folder.Session, Paths()[index - 1]); }
        }

        /// <summary>A new message of the given class in this folder; it is written on Save.</summary>
        public RDOMail Add(string messageClass)
        {
            return RDOMail.Create(folder.Session, Path.Combine(folder.FullPath, Guid.NewGuid().ToString("N") + ".eml"), messageClass);
        }

        /// <summary>The first item matching the restriction, or null; FindNext goes on from there.</summary>
        public RDOMail Find(string restriction)
        {
            filter = new RDOFilter(restriction);
            found = Paths();
            position = 0;
            return FindNext();
        }

        public RDOMail FindNext()
        {
            while (found != null && position < found.Length)
            {
                var path = found[position++];
                if (!File.Exists(path))
                    continue;
                var mail = RDOMail.Open(folder.Session, path);
                if (filter.Matches(mail))
                    return mail;
            }
            return null;
        }
    }
}
