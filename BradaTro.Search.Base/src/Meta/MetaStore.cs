using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Store.Dal.Elements.Email;

namespace BradaTro.Search.Meta
{
    /// <summary>
    /// Document ids grouped by the subindex that holds them.
    /// </summary>
    public class SubindexDocIdCollection
    {
        public IDictionary<int, List<int>> Data { get; } = new SortedDictionary<int, List<int>>();

        internal void Add(int subindex, int docId)
        {
            if (!Data.ContainsKey(subindex))
            {
                Data[subindex] = new List<int>();
            }
            Data[subindex].Add(docId);
        }
    }

    /// <summary>
    /// Where each indexed message stands (subindex and document id) and its tags. Kept in
    /// meta.txt in the index's root folder: a first line "dbGuid version", then one line
    /// "messageId subindex docId tags" per message, tab separated.
    /// </summary>
    public abstract class MetaStore
    {
        private const string FileName = "meta.txt";

        private class Entry
        {
            public int Subindex;
            public int DocId;
            public string Tags = string.Empty;
        }

        private readonly string rootPath;
        private readonly int version;
        private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
        private string dbGuid;

        public string MetaDbEngine
        {
            get { return "Text"; }
        }

        private string FilePath
        {
            get { return Path.Combine(rootPath, FileName); }
        }

        protected MetaStore(string rootPath, int version)
        {
            this.rootPath = rootPath;
            this.version = version;
        }

        /// <summary>
        /// Loads the store, or creates it for dbGuid. False when the store on disk is of another
        /// version. Loading is quick, so the stop event is not waited on.
        /// </summary>
        public bool Initialise(string dbGuid, ManualResetEvent stopEvent)
        {
            lock (entries)
            {
                entries.Clear();
                if (!File.Exists(FilePath))
                {
                    this.dbGuid = dbGuid;
                    Save();
                    return true;
                }

                string[] lines = File.ReadAllLines(FilePath);
                string[] header = lines[0].Split('\t');
                if (int.Parse(header[1]) != version)
                {
                    return false;
                }
                this.dbGuid = header[0];
                foreach (string[] line in lines.Skip(1).Select(l => l.Split('\t')))
                {
                    entries[int.Parse(line[0])] = new Entry { Subindex = int.Parse(line[1]), DocId = int.Parse(line[2]), Tags = line[3] };
                }
                return true;
            }
        }

        public bool IsGuidValid(string dbGuid)
        {
            return string.Equals(this.dbGuid, dbGuid, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Records the messages indexed into subindex, keyed by their document ids.
        /// </summary>
        public void AddMessages(int subindex, Dictionary<int, DetailedMessage> messages)
        {
            lock (entries)
            {
                foreach (KeyValuePair<int, DetailedMessage> message in messages)
                {
                    entries[message.Value.MessageId] = new Entry { Subindex = subindex, DocId = message.Key };
                }
                Save();
            }
        }

        /// <summary>
        /// Forgets the messages and returns where their documents stand.
        /// </summary>
        public SubindexDocIdCollection DeleteMessages(List<int> messageIds)
        {
            SubindexDocIdCollection documents = new SubindexDocIdCollection();
            lock (entries)
            {
                foreach (int messageId in messageIds)
                {
                    Entry entry;
                    if (entries.TryGetValue(messageId, out entry))
                    {
                        documents.Add(entry.Subindex, entry.DocId);
                        entries.Remove(messageId);
                    }
                }
                Save();
            }
            return documents;
        }

        public void UpdateTags(TagUpdate[] tagUpdates)
        {
            lock (entries)
            {
                foreach (TagUpdate update in tagUpdates)
                {
                    Entry entry;
                    if (entries.TryGetValue(update.MessageId, out entry))
                    {
                        entry.Tags = string.Join(",", update.Tags ?? new string[0]);
                    }
                }
                Save();
            }
        }

        /// <summary>
        /// After the subindices are merged into the main index (subindex -1), every document
        /// stands there under its old id.
        /// </summary>
        public bool Merge()
        {
            lock (entries)
            {
                foreach (Entry entry in entries.Values)
                {
                    entry.Subindex = -1;
                }
                Save();
            }
            return true;
        }

        /// <summary>
        /// Lets go of the loaded store, so its folder can be moved; Initialise loads it again.
        /// </summary>
        public void Recycle()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(rootPath);
            IEnumerable<string> lines = entries.Select(e => string.Join("\t", e.Key, e.Value.Subindex, e.Value.DocId, e.Value.Tags));
            File.WriteAllLines(FilePath, new[] { dbGuid + "\t" + version }.Concat(lines));
        }
    }

    public class MetaStoreV1 : MetaStore
    {
        public MetaStoreV1(string rootPath, string subindexFolderName) : base(rootPath, 1)
        {
        }
    }

    /// <summary>
    /// Version 2 indexes also hold each message's owners.
    /// </summary>
    public class MetaStoreV2 : MetaStore
    {
        public MetaStoreV2(string rootPath, string subindexFolderName) : base(rootPath, 2)
        {
        }
    }
}
