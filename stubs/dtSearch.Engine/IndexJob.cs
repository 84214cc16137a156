// Stand-in for the dtSearch Engine's IndexJob, handing indexing on to Lucene.Net. An index folder
// holds a Lucene index beside index_a.ix, which keeps the last document id given out, as
// dtSearch's own index_a.ix marks an index folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;
using LuceneDirectory = Lucene.Net.Store.Directory;
using FSDirectory = Lucene.Net.Store.FSDirectory;

namespace dtSearch.Engine
{
    [Flags]
    public enum IndexingFlags
    {
        None = 0,
        /// <summary>Add every document as new, without replacing one of the same name.</summary>
        dtsAlwaysAdd = 1,
        /// <summary>Merging keeps the documents' ids (ids are always kept here).</summary>
        dtsIndexKeepExistingDocIds = 2
    }

    public class IndexInfo
    {
        public uint DocCount { get; internal set; }
        public ulong IndexSize { get; internal set; }
        public uint LastDocId { get; internal set; }
    }

    /// <summary>
    /// The errors of a job or conversion: each failure's HRESULT and message.
    /// </summary>
    public class JobErrorInfo
    {
        private readonly List<Exception> errors = new List<Exception>();

        public int Count
        {
            get { return errors.Count; }
        }

        public int Code(int index)
        {
            // Code gives the .NET exception's HResult, not one of dtSearch's own error codes.
            return errors[index].HResult;
        }

        public string Message(int index)
        {
            return errors[index].Message;
        }

        internal void Add(Exception error)
        {
            errors.Add(error);
        }
    }

    public class IndexJob : IDisposable
    {
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        private const string InfoFileName = "index_a.ix";
        private const string IdField = "docid";
        private const string NameField = "docname";
        private const string TextField = "text";

        public string IndexPath { get; set; }
        public bool ActionCreate { get; set; }
        public bool ActionAdd { get; set; }
        public bool ActionMerge { get; set; }
        public bool ActionRemoveListed { get; set; }
        public StringCollection IndexesToMerge { get; set; }
        public string ToRemoveListName { get; set; }
        public StringCollection StoredFields { get; set; }
        public IndexingFlags IndexingFlags { get; set; }
        public int AutoCommitIntervalMB { get; set; }
        public int StartingDocId { get; set; }
        public DataSource DataSourceToIndex { get; set; }
        public JobErrorInfo Errors { get; } = new JobErrorInfo();

        /// <summary>
        /// Runs the actions set, in the order create, merge, remove listed, add. False when one
        /// failed; Errors says why.
        /// </summary>
        public bool Execute()
        {
            try
            {
                System.IO.Directory.CreateDirectory(IndexPath);
                uint lastDocId = ActionCreate ? 0 : GetIndexInfo(IndexPath).LastDocId;
                IndexWriterConfig config = new IndexWriterConfig(Version, new StandardAnalyzer(Version))
                {
                    OpenMode = ActionCreate ? OpenMode.CREATE : OpenMode.CREATE_OR_APPEND
                };
                if (AutoCommitIntervalMB > 0)
                {
                    // AutoCommitIntervalMB only sizes Lucene's RAM buffer, which flushes segments;
                    // nothing is committed until the single Commit at the end of Execute.
                    config.RAMBufferSizeMB = AutoCommitIntervalMB;
                }

                using (LuceneDirectory directory = FSDirectory.Open(IndexPath))
                using (IndexWriter writer = new IndexWriter(directory, config))
                {
                    if (ActionMerge)
                    {
                        lastDocId = Math.Max(lastDocId, Merge(writer));
                    }
                    if (ActionRemoveListed)
                    {
                        RemoveListed(writer);
                    }
                    if (ActionAdd && DataSourceToIndex != null)
                    {
                        lastDocId = Add(writer, Math.Max((uint)Math.Max(StartingDocId, 1), lastDocId + 1));
                    }
                    writer.Commit();
                }
                File.WriteAllText(Path.Combine(IndexPath, InfoFileName), lastDocId.ToString());
            }
            catch (Exception ex)
            {
                Errors.Add(ex);
            }
            return Errors.Count == 0;
        }

        private uint Add(IndexWriter writer, uint docId)
        {
            DataSource source = DataSourceToIndex;
            source.DocId = 0;
            source.Rewind();
            while (source.GetNextDoc())
            {
                Document document = new Document();
                document.Add(new StringField(IdField, docId.ToString(), Field.Store.YES));
                document.Add(new StringField(NameField, source.DocName ?? string.Empty, Field.Store.YES));
                document.Add(new TextField(TextField, DocumentText(source), Field.Store.NO));
                string[] fields = (source.DocFields ?? string.Empty).Split('\t');
                for (int i = 0; i + 1 < fields.Length; i += 2)
                {
                    bool stored = StoredFields != null && StoredFields.Contains(fields[i]);
                    document.Add(new TextField(fields[i], fields[i + 1], stored ? Field.Store.YES : Field.Store.NO));
                }

                if ((IndexingFlags & IndexingFlags.dtsAlwaysAdd) != 0)
                {
                    writer.AddDocument(document);
                }
                else
                {
                    writer.UpdateDocument(new Term(NameField, source.DocName ?? string.Empty), document);
                }
                source.DocId = (int)docId++;
            }
            return docId - 1;
        }

        private static string DocumentText(DataSource source)
        {
            if (source.DocText != null)
            {
                return source.DocText;
            }
            byte[] bytes = source.HaveDocBytes ? source.DocBytes : source.DocIsFile ? File.ReadAllBytes(source.DocName) : null;
            // Files and bytes go through FileConverter.ToText, so only text, HTML and XML give
            // searchable text here; the dtSearch engine reads many more formats.
            return bytes == null ? string.Empty : FileConverter.ToText(bytes);
        }

        private uint Merge(IndexWriter writer)
        {
            List<string> paths = IndexesToMerge.Cast<string>().ToList();
            LuceneDirectory[] sources = paths.Select(path => (LuceneDirectory)FSDirectory.Open(path)).ToArray();
            try
            {
                // Merged indexes are appended with Lucene's AddIndexes, so their documents keep
                // the docid values they had, whatever IndexingFlags says.
                writer.AddIndexes(sources);
            }
            finally
            {
                foreach (LuceneDirectory source in sources)
                {
                    source.Dispose();
                }
            }
            return paths.Max(path => GetIndexInfo(path).LastDocId);
        }

        /// <summary>
        /// Each line of the list names a document: "&gt;id" by its id, anything else by its name.
        /// </summary>
        private void RemoveListed(IndexWriter writer)
        {
            foreach (string line in File.ReadAllLines(ToRemoveListName).Where(l => l.Length > 0))
            {
                writer.DeleteDocuments(line.StartsWith(">") ? new Term(IdField, line.Substring(1).Trim()) : new Term(NameField, line));
            }
        }

        /// <summary>
        /// A folder without an index gives all zeros.
        /// </summary>
        public static IndexInfo GetIndexInfo(string indexPath)
        {
            IndexInfo info = new IndexInfo();
            if (!System.IO.Directory.Exists(indexPath))
            {
                return info;
            }

            using (LuceneDirectory directory = FSDirectory.Open(indexPath))
            {
                if (!DirectoryReader.IndexExists(directory))
                {
                    return info;
                }
                using (DirectoryReader reader = DirectoryReader.Open(directory))
                {
                    info.DocCount = (uint)reader.NumDocs;
                }
            }

            string infoFile = Path.Combine(indexPath, InfoFileName);
            info.LastDocId = File.Exists(infoFile) ? uint.Parse(File.ReadAllText(infoFile)) : 0;
            info.IndexSize = (ulong)new DirectoryInfo(indexPath).GetFiles().Sum(file => file.Length);
            return info;
        }

        /// <summary>
        /// Nothing is released here; the Lucene writer and directories are disposed inside Execute.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
