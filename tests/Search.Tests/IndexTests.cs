/*
 * Tests Index against a store server started for each test over a temporary folder. Each test
 * writes MimeKit messages as .eml files into the store's database folder, fills the index through
 * RebuiltIndex and Synchronise, then counts Lucene hits on the "text" field across the index's
 * folders. The constructor points the store contracts and credentials at that server by writing
 * appSettings into the test host's configuration file. Dispose closes the server and deletes the
 * folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using BradaTro.Search.Base;
using BradaTro.Search.Core;
using Lucene.Net.Index;
using Lucene.Net.Search;
using MimeKit;
using Tests.Shared;
using Xunit;

namespace Search.Tests
{
    /// <summary>
    /// Runs Index against the store stand-in, with messages written as .eml files into its
    /// database folder.
    /// </summary>
    public class IndexTests : IDisposable
    {
        /// <summary>
        /// The database folder under the store is named by this guid, and RebuiltIndex passes the
        /// same string as the index's database name, so the index reads exactly the messages these
        /// tests write.
        /// </summary>
        private static readonly Guid DbGuid = new Guid("6f1c2a4e-0b7d-4c55-9a51-2d3c1e0f9a10");
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly string databaseFolder;
        private readonly ServiceHost store;

        public IndexTests()
        {
            databaseFolder = Directory.CreateDirectory(Path.Combine(folder, "store", DbGuid.ToString())).FullName;
            int port = LocalSettings.FreePort();
            store = StoreServer.StoreServer.Open(Path.Combine(folder, "store"), port);
            // Each contract gets an address on this test's port, ending in the contract's own
            // name.
            foreach (string contract in new[] { "ISync", "IUpdates", "IEmailMessageRetrieval", "IEmailRetrieval" })
            {
                LocalSettings.SetAppSetting(contract, "http://127.0.0.1:" + port + "/Store/" + contract);
            }
            LocalSettings.SetAppSetting("WCFUserName", "indexer");
            LocalSettings.SetAppSetting("WCFPassword", "indexer");
            // A batch a pass, so a bulk read takes a pass a message.
            LocalSettings.SetAppSetting("BatchSize", "1");
            // Without this refresh, ConfigurationManager would go on returning the appSettings
            // section it cached before these writes.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public void Dispose()
        {
            store.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RebuildIndexesEveryMessagePastTheBatchSize()
        {
            WriteMessage(1, "Budget", "The pelican budget is approved.");
            WriteMessage(2, "Travel", "Booked the heron trip.");
            WriteMessage(3, "Lunch", "Meet at noon.");

            Index index = RebuiltIndex();

            // With a batch size of 1, three messages need several passes, so a count of 3 shows
            // the rebuild went past its first batch.
            Assert.Equal(3u, index.Statistics.ItemCount);
            Assert.Equal(1, Hits(index, "pelican"));
            Assert.Equal(1, Hits(index, "heron"));
        }

        [Fact]
        public void SynchroniseAddsNewMessageWhoseFileIsOlder()
        {
            WriteMessage(1, "Budget", "The pelican budget is approved.");
            Index index = RebuiltIndex();

            // The new file's write time is set well before the first message's, so Synchronise has
            // to find it without relying on it being the newest file.
            File.SetLastWriteTimeUtc(WriteMessage(2, "Travel", "Booked the heron trip."), new DateTime(2001, 1, 1));
            Assert.True(index.Synchronise());

            Assert.Equal(2u, index.Statistics.ItemCount);
            Assert.Equal(1, Hits(index, "heron"));
        }

        [Fact]
        public void ZipAttachmentTextIsIndexed()
        {
            MemoryStream zip = new MemoryStream();
            // Both the writer and the archive are disposed before ToArray, so the zip is complete
            // when it is written into the message; leaveOpen keeps the MemoryStream usable
            // afterwards.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (StreamWriter entry = new StreamWriter(archive.CreateEntry("minutes.txt").Open()))
            {
                entry.Write("The flamingo committee met twice.");
            }
            WriteMessage(1, "Minutes", "See attached.", "minutes.zip", zip.ToArray());

            Assert.Equal(1, Hits(RebuiltIndex(), "flamingo"));
        }

        [Fact]
        public void AMessageWithoutABodyLeavesNoTemporaryFile()
        {
            // Larger than the memory limit, so what the store sends of its body goes to a file.
            WriteMessage(1, "Scan", null, "scan.bin", new byte[IndexingSettings.Instance.MaxMessageMemoryMb]);
            // Listing the temp folder before the rebuild lets the second assertion catch any file
            // the rebuild leaves behind.
            string[] before = Directory.GetFiles(IndexingSettings.Instance.TempPath);

            Assert.Equal(1u, RebuiltIndex().Statistics.ItemCount);
            Assert.Equal(before, Directory.GetFiles(IndexingSettings.Instance.TempPath));
        }

        [Fact]
        public void SynchroniseRetriesFailedMessagesAndDropsThoseGoneFromStore()
        {
            WriteMessage(1, "Budget", "The pelican budget is approved.");
            Index index = RebuiltIndex();
            string root = Path.Combine(folder, "index");
            // Message 1 exists in the store and 7 was never written, so an empty list afterwards
            // shows that one was retried and the other dropped.
            FailedMessages.AddFailedMessage(root, new FailedMessage(1));
            FailedMessages.AddFailedMessage(root, new FailedMessage(7));

            index.Synchronise();

            Assert.Empty(FailedMessages.LoadData(root).Messages);
            Assert.Equal(1, Hits(index, "pelican"));
        }

        private Index RebuiltIndex()
        {
            // The index root is the same folder/index path that the failed-messages test hands to
            // FailedMessages.
            Index index = new Index(DbGuid.ToString(), "Archive", Path.Combine(folder, "index"), false);
            index.Initialise(false);
            // The loop stops after 20 passes even if Synchronise never reports being done; the
            // test's assertions then fail on the counts.
            Assert.True(index.Rebuild());
            // Each pass reads a batch into the rebuilding index; the one that finds nothing left
            // swaps it in.
            for (int pass = 0; pass < 20 && !index.Synchronise(); pass++)
            {
            }
            return index;
        }

        private string WriteMessage(int id, string subject, string text, string attachmentName = null, byte[] attachment = null)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress("Alice", "alice@example.com"));
            message.To.Add(new MailboxAddress("Bob", "bob@example.com"));
            message.Subject = subject;
            BodyBuilder body = new BodyBuilder { TextBody = text };
            if (attachment != null)
            {
                body.Attachments.Add(attachmentName, attachment);
            }
            message.Body = body.ToMessageBody();
            // The file is named by the id, which is the number FailedMessage refers to in the
            // retry test.
            string path = Path.Combine(databaseFolder, id + ".eml");
            message.WriteTo(path);
            return path;
        }

        private static int Hits(Index index, string word)
        {
            int hits = 0;
            // Every folder in AllIndexFolders is searched and the hits are summed, so a term
            // counts wherever it was indexed.
            foreach (string indexFolder in index.AllIndexFolders)
            {
                using (DirectoryReader reader = DirectoryReader.Open(Lucene.Net.Store.FSDirectory.Open(indexFolder)))
                {
                    // TotalHits counts every matching document, not only the 10 that are returned.
                    hits += new IndexSearcher(reader).Search(new TermQuery(new Term("text", word)), 10).TotalHits;
                }
            }
            return hits;
        }
    }
}
