/*
 * Serves Status through StatusHost over HTTP on a fresh data folder, with a configuration server
 * opened per test instance. The constructor opens that server on a free port and writes its
 * address to the IConfigurationService app setting. Each test then calls Start, which initialises
 * a Status on the data folder, hosts it on another free port and returns a client channel. Restart
 * stops and starts again, so Load reads only what earlier saves left on disk. Dispose stops the
 * host, closes the configuration server and deletes the folder.
 */
using System;
using System.IO;
using System.ServiceModel;
using BradaTro.ArchiveAssistant;
using BradaTro.ArchiveAssistant.Base;
using BradaTro.ArchiveAssistant.Elements;
using LANDETRO.VSS;
using Tests.Shared;
using Xunit;

namespace StatusService.Tests
{
    /// <summary>
    /// Runs Status as StatusHost serves it, with the configuration service stand-in serving
    /// alice (default settings) and bob (custom settings).
    /// </summary>
    public class StatusTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own GUID-named folder and
        /// never sees another test's saved status.
        /// </summary>
        private readonly string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly ServiceHost configurationHost;
        /// <summary>
        /// Set by Start and cleared by Stop, so they always describe the host that is currently
        /// running.
        /// </summary>
        private Status status;
        private ServiceHost statusHost;
        private ChannelFactory<IStatus> factory;

        public StatusTests()
        {
            int port = LocalSettings.FreePort();
            configurationHost = ConfigurationServer.ConfigurationServer.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration.xml"), port);
            LocalSettings.SetAppSetting("IConfigurationService", "http://127.0.0.1:" + port + "/ConfigurationService");
        }

        public void Dispose()
        {
            // Stop runs before the folder is deleted, so the status is uninitialised before its
            // data folder goes.
            Stop();
            configurationHost.Close();
            Directory.Delete(dataFolder, true);
        }

        [Fact]
        public void SavedStatusSurvivesRestartAndIsRemoved()
        {
            IStatus client = Start();
            Assert.True(client.Save(new User("alice", "Alice", ArchiveStatus.InProgressOnGoing)));
            // None means "not reported": the stored status stays.
            Assert.True(client.Save(new User("alice", "Alice A.", ArchiveStatus.None)));

            // After Restart, the display name comes from the second save while the status keeps
            // the first save's value.
            client = Restart();
            User alice = Assert.Single(client.Load().Users);
            Assert.Equal("Alice A.", alice.DisplayName);
            Assert.Equal(ArchiveStatus.InProgressOnGoing, alice.CurrentStatus);

            Assert.True(client.Remove("alice"));
            // Remove returns true only when the user was stored, so the second call for the same
            // user returns false.
            Assert.False(client.Remove("alice"));
            client = Restart();
            Assert.Empty(client.Load().Users);
        }

        [Fact]
        public void LoadTakesSettingsFromConfigurationService()
        {
            IStatus client = Start();
            client.Save(new User("alice", "Alice", "Mine", null));
            client.Save(new User("bob", "Bob", "Mine", null));
            client.Save(new User("carol", "Carol", "Mine", null));

            // Load takes settings from the configuration service, not from what was saved: alice
            // gets Default and bob gets Custom, although both were saved with "Mine".
            UserStatus loaded = Restart().Load();
            Assert.Equal("Default", loaded.Users.Find(u => u.Guid == "alice").Settings);
            Assert.Equal("Custom", loaded.Users.Find(u => u.Guid == "bob").Settings);
            // Unknown to the configuration service: settings are not kept in the file.
            Assert.Null(loaded.Users.Find(u => u.Guid == "carol").Settings);
        }

        [Fact]
        public void SaveIsRefusedWhileVssShutdownIsInProgress()
        {
            IStatus client = Start();
            // ShutdownRequested is static, so the finally block resets it even when an assertion
            // fails and later tests still see a normal state.
            VssWriterListener.ShutdownRequested = true;
            try
            {
                Assert.False(client.Save(new User("alice", "Alice", ArchiveStatus.Paused)));
                // The refused save wrote no file, so its change is held only in memory.
                Assert.False(File.Exists(Path.Combine(dataFolder, "AAStatus.xml")));
            }
            finally
            {
                VssWriterListener.ShutdownRequested = false;
            }

            // The change kept in memory is written by the next save.
            Assert.True(client.Save(new User("bob", "Bob", ArchiveStatus.Paused)));
            // Two users come back: alice from the refused save and bob from this one.
            Assert.Equal(2, Restart().Load().Users.Count);
        }

        private IStatus Start()
        {
            status = new Status();
            status.Init(dataFolder);
            int port = LocalSettings.FreePort();
            statusHost = StatusHost.StatusHost.Open(status, port);
            factory = new ChannelFactory<IStatus>(new BasicHttpBinding(), "http://127.0.0.1:" + port + "/ArchiveAssistant/Status");
            return factory.CreateChannel();
        }

        private IStatus Restart()
        {
            Stop();
            return Start();
        }

        private void Stop()
        {
            // The null check lets Stop run more than once, as Restart and then Dispose do, and
            // before any Start.
            if (statusHost != null)
            {
                // The client factory is aborted before the host closes.
                factory.Abort();
                statusHost.Close();
                status.UnInit();
                statusHost = null;
            }
        }
    }
}
