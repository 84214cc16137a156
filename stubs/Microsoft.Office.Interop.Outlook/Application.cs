// Stand-in for Microsoft Outlook's object model (the host application of the add-in), sitting on
// the Redemption stand-in's mailbox kept on disk. A host opens it with
// `new Application(mailboxFolder)`; Session.MAPIOBJECT opens the same mailbox in an RDOSession.
// The one explorer's CurrentFolder and selection (AddToSelection/ClearSelection) and the item
// shown by Display() (the active inspector) are set by the host, as a user would in Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Redemption;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlRecurrenceState
    {
        olApptNotRecurring,
        olApptMaster,
        olApptOccurrence,
        olApptException
    }

    /// <summary>Named by the add-in's imports only.</summary>
    public enum OlObjectClass
    {
    }

    public enum OlExchangeConnectionMode
    {
    }

    public interface _Application
    {
        NameSpace Session { get; }

        string Version { get; }

        object ActiveWindow();
    }

    public class Application : _Application
    {
        private readonly Explorer explorer = new Explorer();
        private Inspector inspector;

        public Application(string mailboxFolder)
        {
            Session = new NameSpace(this, mailboxFolder);
        }

        public NameSpace Session { get; private set; }

        /// <summary>Raised when Display() opens an item in its own window.</summary>
        public event Action<Inspector> NewInspector;

        internal void Open(Inspector inspector)
        {
            this.inspector = inspector;
            NewInspector?.Invoke(inspector);
        }

        public string Version
        {
            get { return "16.0.0.0"; }
        }

        public object ActiveWindow()
        {
            return (object)inspector ?? explorer;
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        /// <summary>The window of the item last shown with Display(), or null.</summary>
        public Inspector ActiveInspector()
        {
            return inspector;
        }
    }

    public class NameSpace
    {
        internal readonly Application Application;
        internal readonly RDOSession Rdo = new RDOSession();

        internal NameSpace(Application application, string mailboxFolder)
        {
            Application = application;
            Rdo.MAPIOBJECT = mailboxFolder;
        }

        /// <summary>The mailbox folder, which RDOSession.MAPIOBJECT takes.</summary>
        public object MAPIOBJECT
        {
            get { return Rdo.MAPIOBJECT; }
        }

        /// <summary>The top folder of each store.</summary>
        public Folders Folders
        {
            get { return new Folders(this, Rdo.Stores.Cast<RDOStore>().Select(s => s.IPMRootFolder).ToList()); }
        }
    }

    public class Explorer
    {
        private MAPIFolder currentFolder;
        private readonly List<object> selected = new List<object>();

        public event Action SelectionChange;
        public event Action FolderSwitch;

        public Selection Selection
        {
            get { return new Selection(selected.ToList()); }
        }

        /// <summary>Switching folders empties the selection.</summary>
        public MAPIFolder CurrentFolder
        {
            get { return currentFolder; }
            set
            {
                currentFolder = value;
                FolderSwitch?.Invoke();
                ClearSelection();
            }
        }

        public void AddToSelection(object item)
        {
            selected.Add(item);
            SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            selected.Clear();
            SelectionChange?.Invoke();
        }
    }

    public class Inspector
    {
        internal Inspector(object currentItem)
        {
            CurrentItem = currentItem;
        }

        public object CurrentItem { get; private set; }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items;

        internal Selection(List<object> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>1-based, as Outlook's collections are.</summary>
        public object this[object index]
        {
            get { return items[Convert.ToInt32(index) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
