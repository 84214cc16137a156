// Stand-in for Microsoft Outlook's folders, stores and items: each wraps the Redemption
// stand-in's folder, store or message of the mailbox kept on disk, so the add-in sees the same
// entry ids through Outlook and through RDO. The item class follows the message class.
using System;
using System.Collections.Generic;
using System.Linq;
using Redemption;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        private readonly NameSpace session;
        internal readonly RDOFolder Rdo;

        internal MAPIFolder(NameSpace session, RDOFolder rdo)
        {
            this.session = session;
            Rdo = rdo;
        }

        public string Name
        {
            get { return Rdo.Name; }
        }

        public string EntryID
        {
            get { return Rdo.EntryID; }
        }

        public string StoreID
        {
            get { return Rdo.StoreID; }
        }

        public Store Store
        {
            get { return new Store(session, Rdo.Store); }
        }

        public Folders Folders
        {
            get { return new Folders(session, Enumerable.Range(1, Rdo.Folders.Count).Select(i => Rdo.Folders[i]).ToList()); }
        }

        public Items Items
        {
            get { return new Items(session, Rdo.Items); }
        }
    }

    public class Folders
    {
        private readonly NameSpace session;
        private readonly List<RDOFolder> folders;

        internal Folders(NameSpace session, List<RDOFolder> folders)
        {
            this.session = session;
            this.folders = folders;
        }

        public int Count
        {
            get { return folders.Count; }
        }

        /// <summary>By 1-based position or by name.</summary>
        public MAPIFolder this[object index]
        {
            get { return new MAPIFolder(session, index is string name ? folders.Single(f => f.Name == name) : folders[Convert.ToInt32(index) - 1]); }
        }
    }

    public class Store
    {
        private readonly NameSpace session;
        private readonly RDOStore rdo;

        internal Store(NameSpace session, RDOStore rdo)
        {
            this.session = session;
            this.rdo = rdo;
        }

        public MAPIFolder GetRootFolder()
        {
            return new MAPIFolder(session, rdo.IPMRootFolder);
        }
    }

    public class Items
    {
        private readonly NameSpace session;
        private readonly RDOItems rdo;

        internal Items(NameSpace session, RDOItems rdo)
        {
            this.session = session;
            this.rdo = rdo;
        }

        public int Count
        {
            get { return rdo.Count; }
        }

        /// <summary>1-based: a MailItem, AppointmentItem, MeetingItem, DocumentItem or ReportItem.</summary>
        public object this[object index]
        {
            get { return OutlookItem.From(session, rdo[Convert.ToInt32(index)]); }
        }
    }

    /// <summary>What the item classes share.</summary>
    public abstract class OutlookItem
    {
        private NameSpace session;
        private RDOMail rdo;

        internal static OutlookItem From(NameSpace session, RDOMail rdo)
        {
            var messageClass = rdo.MessageClass;
            // Any message class not listed here, such as a contact's IPM.Contact or a task's
            // IPM.Task, gives a MailItem in this stub, whereas Outlook gives a ContactItem or a
            // TaskItem for those.
            OutlookItem item = messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase) ? new AppointmentItem()
                : messageClass.StartsWith("IPM.Schedule.Meeting", StringComparison.OrdinalIgnoreCase) ? new MeetingItem()
                : messageClass.StartsWith("IPM.Document", StringComparison.OrdinalIgnoreCase) ? new DocumentItem()
                : messageClass.StartsWith("REPORT.", StringComparison.OrdinalIgnoreCase) ? new ReportItem()
                : (OutlookItem)new MailItem();
            item.session = session;
            item.rdo = rdo;
            return item;
        }

        internal RDOMail Rdo
        {
            get { return rdo; }
        }

        public string EntryID
        {
            get { return rdo.EntryID; }
        }

        public string MessageClass
        {
            get { return rdo.MessageClass; }
        }

        public int Size
        {
            get { return rdo.Size; }
        }

        /// <summary>The MAPIFolder holding the item.</summary>
        public object Parent
        {
            get { return new MAPIFolder(session, (RDOFolder)rdo.Parent); }
        }

        /// <summary>Opens the item in its own window, which becomes the active inspector.</summary>
        public void Display()
        {
            session.Application.Open(new Inspector(this));
        }
    }

    public class MailItem : OutlookItem
    {
    }

    public class MeetingItem : OutlookItem
    {
    }

    public class DocumentItem : OutlookItem
    {
    }

    public class ReportItem : OutlookItem
    {
    }

    public class AppointmentItem : OutlookItem
    {
        public DateTime Start
        {
            get { return ((RDOAppointmentItem)Rdo).Start; }
        }

        public OlRecurrenceState RecurrenceState
        {
            // Only a series master and a non-recurring item are told apart here; Outlook also
            // reports olApptOccurrence and olApptException, which this stub never gives.
            get { return ((RDOAppointmentItem)Rdo).RecurrenceState == rdoRecurrenceState.olApptMaster ? OlRecurrenceState.olApptMaster : OlRecurrenceState.olApptNotRecurring; }
        }
    }
}
