/*
 * Tests the file-sync agent end to end against an archive server hosted in the test process on a
 * loopback port. Each instance clears the agent's Data files, writes the server's mailbox list and
 * file policy, starts the host, saves settings that point at it, and builds the agent's object
 * graph from those saved settings. A test writes files into the local folder, registers the sync
 * folder, and runs single passes through Synchronize. It then checks the pass's activities and
 * conflicts, the server's listing through Live(ServerFiles()), and the local cache. Dispose stops
 * synchronization, closes the host and deletes the temporary tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel;
using System.Threading;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.FileUploading;
using BradaTro.GARMETIX.Agent.LocalCache;
using BradaTro.GARMETIX.Agent.LocalCache.Base;
using BradaTro.GARMETIX.Agent.Synchronization;
using BradaTro.GARMETIX.Agent.Synchronization.Base;
using BradaTro.GARMETIX.Agent.WcfClient;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The agent core as AgentManager (016) joins it, against the stand-in archive server started here. The agent keeps
    /// its files in Data beside its assembly, so these tests run one after another in this one class.
    /// </summary>
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// The server's mailbox line starts with this id, and the same id is used to load and save
        /// sync folders and to ask for updates, so all of these must match.
        /// </summary>
        private const string UserId = "6f1c3a52-9d0e-4b7a-8c21-0e5d7f3b9a10";
        /// <summary>
        /// Server folder paths and cache paths begin with this address and a backslash, e.g.
        /// sub\deeper\c.txt is cached under Email + "\Files\Docs\sub\deeper\".
        /// </summary>
        private const string Email = "user1@example.com";
        /// <summary>
        /// The agent's files sit next to the LocalDB assembly rather than under root, so every test
        /// shares this folder; the constructor clears it, and Dispose leaves it in place.
        /// </summary>
        private static readonly string DataDir = Path.Combine(Path.GetDirectoryName(typeof(LocalDB).Assembly.Location), "Data");

        /// <summary>
        /// Unique per instance, so the local folder and server data of two instances never overlap;
        /// Dispose deletes the whole tree.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string local;
        private readonly string url;
        private readonly ServiceHost host;
        /// <summary>
        /// These three are reassigned by BuildAgent; after the second-computer rebuild, ServerFiles
        /// and later passes use the new graph.
        /// </summary>
        private Handshaker handshaker;
        private LocalDB localDb;
        private SynchronizationManager synchronization;

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with empty agent files and a
        /// server speaking protocol 3.2.
        /// </summary>
        public AgentTests() : this("3.2")
        {
        }

        /// <summary>
        /// serverProtocol is passed to the server's --version option; the mismatch test builds a
        /// second instance with another value.
        /// </summary>
        private AgentTests(string serverProtocol)
        {
            local = Path.Combine(root, "Docs");
            Directory.CreateDirectory(local);
            // Removing these files makes settings, sync folders, sync status and cache start
            // empty; File.Delete ignores a file that is not there.
            foreach (string file in new[] { "Settings.xml", "SyncFolders.xml", "SyncStatus.xml", "GARMETIXCache.sdf" })
            {
                File.Delete(Path.Combine(DataDir, file));
            }
            string serverData = Path.Combine(root, "server");
            Directory.CreateDirectory(serverData);
            // One tab-separated line of id, login, password, display name and address; the login
            // and password match the forms credentials saved below.
            File.WriteAllText(Path.Combine(serverData, "mailboxes.txt"), string.Join("\t", UserId, "user1", "secret", "User One", Email) + "\n");
            // Written before the server starts, with no exclusions; a test may overwrite it before
            // its first pass, as the file-policy test does.
            WriteFilePolicy(new FileArchiveAssistant_Settings { PollingIntervalMins = 60, ExcludeMode = ExclMode.None });
            // Binding to port 0 makes the system choose a free port; the listener is stopped so
            // the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = OnOwnThread(() => ArchiveServer.Program.Start(port.ToString(), serverData, "--version", serverProtocol));
            ((ArchiveServer.ArchiveService)host.SingletonInstance).Licensed = true;
            // The settings test expects ServerAddress to read back as exactly this string.
            url = string.Format("http://127.0.0.1:{0}/Archiver", port);

            // Settings.xml was deleted above, so what Load returns here is not left over from an
            // earlier test.
            Settings settings = Settings.Load(null);
            settings.UseServerAddressGpo = false;
            settings.ServerAddressCustom = url;
            settings.AllowWindowsAuthentication = false;
            settings.AllowFormsAuthentication = true;
            settings.FormsUsername = "user1";
            settings.FormsPassword = Secure("secret");
            // Saved before BuildAgent, which loads the settings again from disk instead of reusing
            // this object.
            Assert.True(settings.Save(null));
            BuildAgent();
        }

        public void Dispose()
        {
            // Synchronization stops before the server closes, so no pass is left calling a closed
            // host.
            synchronization.Stop();
            OnOwnThread(() => { host.Close(); return true; });
            // Removes the local documents and server data; the Data folder is cleared by the next
            // constructor instead.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The graph AgentManager's static constructor builds.
        /// </summary>
        private void BuildAgent()
        {
            Settings settings = Settings.Load(null);
            // The cache lives in DataDir, which is why the second-computer test deletes
            // GARMETIXCache.sdf before rebuilding.
            localDb = new LocalDB(DataDir, "LocalCacheDB");
            var factory = new WcfClientFactory<IFileArchiveAssistant>();
            // This handshaker is shared: ServerFiles, the conflict test's upload and the mismatch
            // test build their clients on it.
            handshaker = new Handshaker(settings, factory, new WcfClientFactory<ICheckVersion>());
            var syncStatus = new GARMETIXOverlaySynch();
            // One container is handed to the folders manager, the archiving processor and the
            // synchronization manager, so all three reach the server through the same handshaker.
            var container = new WcfClientWrapperContainer(handshaker);
            var foldersManager = new FoldersManager(container);
            var archivingProcessor = new ArchivingProcessor(localDb, container, foldersManager, syncStatus);
            synchronization = new SynchronizationManager(settings, archivingProcessor, localDb, container, handshaker, foldersManager, syncStatus);
        }

        /// <summary>
        /// Mono's ServiceHost leaves an ambient transaction on the thread that opens or closes it, which would take in
        /// the agent's cache connections on that thread: the server is handled on a thread of its own.
        /// </summary>
        private static T OnOwnThread<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            // An exception thrown on another thread would not reach the test, so it is caught and
            // kept here.
            var thread = new Thread(() => { try { result = function(); } catch (Exception ex) { error = ex; } });
            thread.Start();
            // Join waits for the thread to finish, so result and error are set before they are
            // read.
            thread.Join();
            if (error != null)
            {
                // Rethrown wrapped, with the server's exception as the inner one.
                throw new InvalidOperationException("The stand-in server failed.", error);
            }
            return result;
        }

        /// <summary>
        /// The server's file settings, which the next handshake hands the agent.
        /// </summary>
        private void WriteFilePolicy(FileArchiveAssistant_Settings policy)
        {
            // File.Create replaces any earlier policy, so only the last policy written takes
            // effect.
            using (var stream = File.Create(Path.Combine(root, "server", "files.xml")))
            {
                new DataContractSerializer(typeof(FileArchiveAssistant_Settings)).WriteObject(stream, policy);
            }
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            secure.SetString(text);
            return secure;
        }

        /// <summary>
        /// The sync folder "Files\Docs" of the user's mailbox, as the settings window saves it.
        /// </summary>
        private void AddSyncFolder()
        {
            var folders = new SyncFoldersManager();
            // Loads the user's current list first, so the save keeps folders that are already
            // there.
            folders.GetSyncFoldersOfCurrentUser(UserId);
            // Maps the server folder Email\Files\Docs to the local folder; Live shows its files
            // under "Files|Docs|".
            folders.AddSyncFolder(new SynchronizationFolder(Guid.NewGuid(), Email + "\\Files\\Docs", local, true));
            Assert.True(folders.SaveSyncFolders(UserId));
        }

        /// <summary>
        /// Starts the agent's synchronization, waits for its first pass to end and stops it.
        /// </summary>
        private SynchronizationProgressEventArgs Synchronize()
        {
            // Stays null until a report with an end status arrives; a timeout fails the
            // Assert.True before end is read.
            SynchronizationProgressEventArgs end = null;
            var done = new ManualResetEventSlim();
            // The main window adds each report's activities and conflicts to its lists.
            var reported = new List<object>();
            // The handler may run on the agent's thread, which is why the test waits on the event
            // instead of returning at once.
            EventHandler<SynchronizationProgressEventArgs> handler = (sender, e) =>
            {
                reported.AddRange(e.Activities);
                reported.AddRange(e.Conflicts);
                // Any status other than Started or Running ends the wait, e.g. Completed or
                // NoUpdates; Failed ends it too and is rejected below.
                if (e.Status != SynchronizationStatus.Started && e.Status != SynchronizationStatus.Running)
                {
                    end = e;
                    done.Set();
                }
            };
            synchronization.SynchronizationProgress += handler;
            synchronization.Start();
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)), "the pass did not end");
            // Stopping after the first end report makes each call cover one pass.
            synchronization.Stop();
            synchronization.SynchronizationProgress -= handler;
            Assert.NotEqual(SynchronizationStatus.Failed, end.Status);
            // Distinct compares the reported objects, so this fails if any activity or conflict
            // came in more than one report.
            Assert.Equal(reported.Count, reported.Distinct().Count());
            return end;
        }

        private string WriteLocal(string relativePath, string content, DateTime lastWrite)
        {
            string path = Path.Combine(local, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            // Set after writing, because writing updates the time; the first test compares this
            // value with the cache's LastModified.
            File.SetLastWriteTime(path, lastWrite);
            return path;
        }

        /// <summary>
        /// What the server lists for the mailbox, asked through the agent's own client.
        /// </summary>
        private FileUpdates ServerFiles()
        {
            IClientWrapper client = new WcfClientWrapper(handshaker);
            // Single throws unless the server lists exactly one database.
            Guid db = new Guid(client.GetDBList(null, null).Single().DBGuid);
            // long.MinValue asks for all updates from the start, up to 1000.
            return client.GetUpdates(db, UserId, long.MinValue, null, null, 1000);
        }

        private static List<string> Live(FileUpdates updates)
        {
            // A file whose MsgId is among the deletions is left out, so a file deleted on the
            // server no longer counts as live.
            var deleted = new HashSet<int>(updates.DeletedFiles.Select(d => d.MsgId));
            // Joins path and name, e.g. Path "Files|Docs|sub" and "b.txt" give
            // "Files|Docs|sub|b.txt"; sorting removes the server's order, and duplicates stay.
            return updates.NewFiles.Where(f => !deleted.Contains(f.MsgId)).Select(f => f.Path + "|" + f.Filename).OrderBy(p => p).ToList();
        }

        [Fact]
        public void SyncRun_UploadsNewFilesInSubfolders_AndRecordsThemInTheCache()
        {
            DateTime time = DateTime.Now.AddHours(-1);
            WriteLocal("a.txt", "alpha", time);
            WriteLocal("sub\\b.txt", "beta", time);
            WriteLocal("sub\\deeper\\c.txt", "gamma", time);
            AddSyncFolder();

            SynchronizationProgressEventArgs pass = Synchronize();

            Assert.Equal(SynchronizationStatus.Completed, pass.Status);
            // Three uploads, one per file, including those in nested folders.
            Assert.Equal(3, pass.Activities.Count(a => a.Code == ActivityCode.NewFileUploaded));
            Assert.Equal(new[] { "Files|Docs|a.txt", "Files|Docs|sub|b.txt", "Files|Docs|sub|deeper|c.txt" }, Live(ServerFiles()));
            GARMETIXFile cached = localDb.GetFileByPath(Email + "\\Files\\Docs\\sub\\deeper\\", "c.txt");
            Assert.Equal(GARMETIXStatus.Uploaded, cached.Status);
            // Equal to the time WriteLocal set, so the cache keeps the file's modification time.
            Assert.Equal(time, cached.LastModified);

            // The next pass takes the server's copies into the cache and finds nothing to do.
            Assert.Equal(SynchronizationStatus.NoUpdates, Synchronize().Status);
            // After the second pass every record is marked Synced and carries a database id.
            Assert.All(localDb.GetFiles(), f => Assert.Equal(GARMETIXStatus.Synced, f.Status));
            Assert.All(localDb.GetFiles(), f => Assert.NotEqual(string.Empty, f.DbGuid));

            // A record edited without the archive's hash still reads back.
            cached.BradatroHash = null;
            // Saving a record whose hash is null must still leave it readable in GetFiles.
            Assert.True(localDb.EditFile(cached.Path, cached.Name, cached));
            Assert.Equal(3, localDb.GetFiles().Count);
        }

        [Fact]
        public void SyncRun_UploadsAChangedFileAgain_AndAnUnchangedOneNot()
        {
            DateTime time = DateTime.Now.AddHours(-1);
            string changed = WriteLocal("a.txt", "alpha", time);
            WriteLocal("sub\\b.txt", "beta", time);
            AddSyncFolder();
            Synchronize();

            // New content and a time ten minutes later, so the pass sees a change.
            WriteLocal("a.txt", "alpha, changed", time.AddMinutes(10));
            SynchronizationProgressEventArgs pass = Synchronize();

            // Only a.txt is uploaded again; b.txt, left unchanged, produces no activity.
            ActivityInformationDataItem upload = Assert.Single(pass.Activities);
            Assert.Equal(ActivityCode.ModifiedFileUploaded, upload.Code);
            Assert.Equal("a.txt", upload.ItemName);
            // The new upload sits beside the first copy, so a.txt is listed twice.
            Assert.Equal(new[] { "Files|Docs|a.txt", "Files|Docs|a.txt", "Files|Docs|sub|b.txt" }, Live(ServerFiles()));
        }

        [Fact]
        public void SyncRun_DeletesOnTheServerAFileDeletedLocally()
        {
            DateTime time = DateTime.Now.AddHours(-1);
            string gone = WriteLocal("sub\\a.txt", "alpha", time);
            WriteLocal("b.txt", "beta", time);
            AddSyncFolder();
            Synchronize();

            File.Delete(gone);
            SynchronizationProgressEventArgs pass = Synchronize();

            Assert.Equal(ActivityCode.FileDeletedFromBradaTro, Assert.Single(pass.Activities).Code);
            Assert.Equal(new[] { "Files|Docs|b.txt" }, Live(ServerFiles()));
            // The record for the deleted file is gone from the cache as well.
            Assert.Null(localDb.GetFileByPath(Email + "\\Files\\Docs\\sub\\", "a.txt"));
        }

        [Fact]
        public void SyncRun_RecordsAConflict_WhenTheFileChangedHereAndOnTheServer()
        {
            DateTime time = DateTime.Now.AddHours(-1);
            string mine = WriteLocal("a.txt", "alpha", time);
            AddSyncFolder();
            Synchronize();

            // Another computer archives its own version of the file to the same folder.
            string elsewhere = Path.Combine(root, "elsewhere", "a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(elsewhere));
            File.WriteAllText(elsewhere, "their alpha");
            string hash = null;
            ComputeFileHashResult hashResult;
            // The upload goes through a new client and not through the agent's cache, so the
            // server gets a newer version that the cache does not know about.
            Assert.True(new FileUpload(new WcfClientWrapper(handshaker)).Upload(elsewhere, Email, "Files|Docs\t", time, ref hash, out hashResult));
            // A local change after that upload means both sides changed since the last pass.
            WriteLocal("a.txt", "my alpha", time.AddMinutes(10));

            SynchronizationProgressEventArgs pass = Synchronize();

            ConflictsDataItem conflict = Assert.Single(pass.Conflicts);
            Assert.Equal("my alpha", File.ReadAllText(conflict.FullFileName));
            // The server's version is saved beside the local file as a_theirs.txt, and the local
            // file keeps its own content.
            Assert.Equal("their alpha", File.ReadAllText(conflict.TheirsFileName));
            Assert.Equal(Path.Combine(local, "a_theirs.txt"), Path.GetFullPath(conflict.TheirsFileName));
            Assert.Contains(pass.Activities, a => a.Code == ActivityCode.Conflict && a.Status == ActivityInformationStatus.Conflict);
            // The cache marks the file as conflicted.
            Assert.Equal(GARMETIXStatus.Conflicted, localDb.GetFileByPath(Email + "\\Files\\Docs\\", "a.txt").Status);
        }

        [Fact]
        public void ResyncAndASecondComputer_AfterAChangeAndADeletion_EndInStepWithTheServer()
        {
            DateTime time = DateTime.Now.AddHours(-1);
            WriteLocal("a.txt", "alpha", time);
            string gone = WriteLocal("b.txt", "beta", time);
            AddSyncFolder();
            Synchronize();
            WriteLocal("a.txt", "alpha, changed", time.AddMinutes(10));
            File.Delete(gone);
            Synchronize();

            // "Resync files": the next pass compares every file again.
            synchronization.ResetState();
            SynchronizationProgressEventArgs resync = Synchronize();

            Assert.Equal(SynchronizationStatus.NoUpdates, resync.Status);
            // b.txt was deleted and a.txt was changed, and the resync puts neither back nor adds a
            // copy.
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(local).Select(Path.GetFileName));

            // A second computer: a Data folder of its own, the same server folder in an empty local folder.
            Directory.Move(local, local + "-first");
            Directory.CreateDirectory(local);
            // Settings.xml is kept, so the rebuilt agent uses the same server and credentials.
            foreach (string file in new[] { "SyncFolders.xml", "SyncStatus.xml", "GARMETIXCache.sdf" })
            {
                File.Delete(Path.Combine(DataDir, file));
            }
            BuildAgent();
            AddSyncFolder();
            SynchronizationProgressEventArgs second = Synchronize();

            Assert.Equal(ActivityCode.FileDownloaded, Assert.Single(second.Activities).Code);
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(local).Select(Path.GetFileName));
            // The download brings the server's latest version, not the first one.
            Assert.Equal("alpha, changed", File.ReadAllText(Path.Combine(local, "a.txt")));
        }

        [Fact]
        public void FilePolicy_AnExcludedExtensionAndAFileOverTheSizeLimit_AreReportedAndNotUploaded()
        {
            // Written before the first pass, so the handshake gives the agent this policy.
            WriteFilePolicy(new FileArchiveAssistant_Settings
            {
                PollingIntervalMins = 60, ExcludeMode = ExclMode.Exclude, Extensions = new List<string> { "tmp" }, MaxEmailSizeMB = 1
            });
            DateTime time = DateTime.Now.AddHours(-1);
            WriteLocal("a.txt", "alpha", time);
            WriteLocal("scratch.tmp", "scratch", time);
            // This is 1,048,577 single-byte characters, one byte over 1 MB.
            WriteLocal("big.txt", new string('x', 1024 * 1024 + 1), time);
            AddSyncFolder();

            SynchronizationProgressEventArgs pass = Synchronize();

            // Only a.txt reaches the server.
            Assert.Equal(new[] { "Files|Docs|a.txt" }, Live(ServerFiles()));
            Assert.Equal(ActivityCode.ExcludedExtension, pass.Activities.Single(a => a.ItemName == "scratch.tmp").Code);
            Assert.Equal(ActivityCode.FileTooBig, pass.Activities.Single(a => a.ItemName == "big.txt").Code);
        }

        [Fact]
        public void Settings_SaveAndLoad_KeepTheFormsPasswordProtected()
        {
            // The constructor saved this file with the password "secret"; the plain text must not
            // contain it.
            string text = File.ReadAllText(Path.Combine(DataDir, "Settings.xml"));
            Assert.DoesNotContain("secret", text);

            Settings loaded = Settings.Load(null);

            Assert.Equal("secret", loaded.FormsPassword.ToUnsecureString());
            Assert.Equal("user1", loaded.FormsUsername);
            // The address saved as ServerAddressCustom reads back as ServerAddress.
            Assert.Equal(url, loaded.ServerAddress);
        }

        [Fact]
        public void VersionCheckAndHandshake_AreRefused_OnAProtocolMismatch()
        {
            // The second instance's constructor deletes the shared Data files and saves settings
            // for its own server, whose protocol is 2.0.
            using (var mismatch = new AgentTests("2.0"))
            {
                var client = new WcfClientWrapper(mismatch.handshaker);
                var versionError = Assert.Throws<GARMETIXAgentException>(() => client.CheckServerVersion());
                Assert.Equal(GARMETIXAgentErrorCode.ServiceProtocolVersionException, versionError.Code);

                // Testing settings that name another server address checks its protocol before the handshake.
                Settings other = Settings.Load(null);
                // The trailing slash makes a different address string, so the client checks that
                // server's protocol.
                other.ServerAddressCustom = mismatch.url + "/";
                var handshakeError = Assert.Throws<GARMETIXAgentException>(() => client.TestSettings(other));
                Assert.Equal(GARMETIXAgentErrorCode.ServiceProtocolVersionException, handshakeError.Code);
            }
        }
    }
}
