/*
 * Keeps per-mailbox sync progress, grouped by archive ID, and persists it as XML through
 * DataContractSerializer in Data\SyncStatus.xml beside the executing assembly. Load reads the
 * whole file, callers get or lazily create Mailbox entries through GetStatus and change them in
 * place, and Save writes the whole object graph back. Changes exist only in memory until Save
 * succeeds. ResetMailboxStatus drops a mailbox from every archive so that the next GetStatus
 * starts it over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Core
{
    [DataContract]
    public class SyncStatus
    {
        /// <summary>
        /// The path is resolved once from the assembly's folder, not the working directory. Save
        /// does not create the Data folder, so if that folder is absent, opening the stream throws
        /// and Save returns false.
        /// </summary>
        static string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data\\SyncStatus.xml");

        /// <summary>
        /// The Mailbox and Archive contract names set the XML element names, and each [DataMember]
        /// property name sets its element name. Renaming one means values saved under the old name
        /// are not read back.
        /// </summary>
        [DataContract(Name = "Mailbox")]
        public class Mailbox
        {
            private Guid id;
            private long timestamp;
            private long endTimestamp;
            private bool bulk;

            [DataMember]
            public Guid ID
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [DataMember]
            public long Timestamp
            {
                get
                {
                    return timestamp;
                }
                set
                {
                    timestamp = value;
                }
            }

            [DataMember]
            public long EndTimestamp
            {
                get
                {
                    return endTimestamp;
                }
                set
                {
                    endTimestamp = value;
                }
            }

            [DataMember]
            public bool Bulk
            {
                get
                {
                    return bulk;
                }
                set
                {
                    bulk = value;
                }
            }

            public Mailbox()
            {
            }

            /// <summary>
            /// Timestamp and EndTimestamp both start at the given value. GetStatus passes
            /// Int64.MinValue, so a new entry has both at Int64.MinValue with Bulk set.
            /// </summary>
            public Mailbox(Guid id, long timestamp, bool bulk)
            {
                this.id = id;
                endTimestamp = this.timestamp = timestamp;
                this.bulk = bulk;
            }
        }

        [DataContract(Name = "Archive")]
        public class Archive
        {
            private Guid id;
            private DateTime? missingSince;
            private ArchiveStatus status;
            private List<Mailbox> mailboxes;
            [DataMember]
            public Guid ID
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [DataMember]
            public ArchiveStatus Status
            {
                get
                {
                    return status;
                }
                set
                {
                    status = value;
                }
            }

            [DataMember]
            public DateTime? MissingSince
            {
                get
                {
                    return missingSince;
                }
                set
                {
                    missingSince = value;
                }
            }

            [DataMember]
            public List<Mailbox> Mailboxes
            {
                get
                {
                    return mailboxes;
                }
                set
                {
                    mailboxes = value;
                }
            }

            public Archive()
            {
            }

            /// <summary>
            /// The list instance is kept as given, so entries later added through Mailboxes are the
            /// ones Save writes.
            /// </summary>
            public Archive(Guid id, List<Mailbox> mailboxes)
            {
                this.id = id;
                this.mailboxes = mailboxes;
            }
        }

        [DataMember]
        public List<Archive> Archives { get; set; }

        /// <summary>
        /// FileMode.Create truncates an existing file before writing. Any exception is swallowed
        /// and reported only as false.
        /// </summary>
        public bool Save()
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(SyncStatus));

            try
            {
                using (FileStream sw = new FileStream(fileName, FileMode.Create))
                {
                    dcs.WriteObject(sw, this);
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file gives an empty status. A file that exists but cannot be read or parsed
        /// throws GARMETIXAgentException with the file name, and the underlying exception is dropped.
        /// </summary>
        public static SyncStatus Load()
        {
            SyncStatus result = null;

            DataContractSerializer dcs = new DataContractSerializer(typeof(SyncStatus));

            if (File.Exists(fileName))
            {
                try
                {
                    using (FileStream sr = new FileStream(fileName, FileMode.Open))
                    {
                        result = (SyncStatus)dcs.ReadObject(sr);
                    }
                }
                catch (Exception)
                {                    
                    throw new GARMETIXAgentException(GARMETIXAgentErrorCode.InvalidConfigurationFileException, new string[] { fileName });
                }
            }
            else
            {
                result = new SyncStatus();
            }

            return result;
        }

        /// <summary>
        /// New instances start with an empty Archives list. In Load, Archives is filled from the
        /// XML instead.
        /// </summary>
        public SyncStatus()
        {
            Archives = new List<Archive>();
        }

        /// <summary>
        /// Never returns null. A missing archive or mailbox is created and added, so even a lookup
        /// changes what the next Save writes. The returned Mailbox is the stored object, so
        /// updating it updates the saved state.
        /// </summary>
        public Mailbox GetStatus(Guid dbid, Guid mailboxid)
        {
            Mailbox mailbox = null;

            Archive archive = GetArchive(dbid);
            if (archive == null)
            {
                archive = AddArchive(dbid);
            }

            mailbox = archive.Mailboxes.Find(e => e.ID == mailboxid);
            if (mailbox == null)
            {
                mailbox = new Mailbox(mailboxid, Int64.MinValue, true);
                archive.Mailboxes.Add(mailbox);
            }

            return mailbox;
        }

        /// <summary>
        /// Removes matching entries from every archive but keeps the archives, even when one
        /// becomes empty.
        /// </summary>
        public void ResetMailboxStatus(Guid mailboxid)
        {
            foreach (Archive archive in Archives)
            {
                archive.Mailboxes.RemoveAll(e => e.ID == mailboxid);
            }
        }

        /// <summary>
        /// Returns the first archive with that ID, or null when there is none.
        /// </summary>
        public Archive GetArchive(Guid dbid)
        {
            Archive archive = Archives.Find(e => e.ID == dbid);

            return archive;
        }

        /// <summary>
        /// Adds without checking for an existing ID. GetStatus calls it only after GetArchive
        /// returned null, which keeps IDs unique along that path.
        /// </summary>
        public Archive AddArchive(Guid dbid)
        {
            List<Mailbox> mailboxes = new List<Mailbox>();
            Archive archive = new Archive(dbid, mailboxes);
            Archives.Add(archive);
            return archive;
        }
    }
}
