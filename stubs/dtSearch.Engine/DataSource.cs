// Stand-in for the dtSearch Engine's .NET API (dtSearch.Engine), a commercial native indexing
// engine. Indexing is handed on to Lucene.Net; see IndexJob.cs.
using System;

namespace dtSearch.Engine
{
    /// <summary>
    /// Documents handed to an IndexJob one at a time: the job calls Rewind, then GetNextDoc until
    /// it returns false, and indexes the Doc* properties after each true. DocId is the id the
    /// job gave the document indexed last (0 before the first one).
    /// </summary>
    public abstract class DataSource
    {
        public string DocName { get; set; }
        public string DocDisplayName { get; set; }
        public DateTime DocModifiedDate { get; set; }
        public DateTime DocCreatedDate { get; set; }
        public string DocText { get; set; }
        public bool DocIsFile { get; set; }
        public bool HaveDocBytes { get; set; }
        public byte[] DocBytes { get; set; }

        /// <summary>
        /// Field names and values separated by tabs: "name\tvalue\tname\tvalue\t".
        /// </summary>
        public string DocFields { get; set; }

        public int DocId { get; set; }

        public abstract bool Rewind();

        public abstract bool GetNextDoc();
    }
}
