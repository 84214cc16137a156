/*
 * Runs the add-in's archiving coordinator and its client proxy against an archive server hosted
 * inside the test process. Each test first calls StartServer, which writes a data folder of
 * mailbox, server and assistant files and starts the host with a licence flag and command-line
 * options. It then calls CreateCoordinator, which reads the running host's address, so the order
 * of the two calls matters. Dispose closes the host and deletes the folder after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Text;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WcfClient;
using BradaTro.Web.Services.Base;
using Tests.Shared;
using Xunit;

namespace WcfClient.Tests
{
    /// <summary>
    /// The add-in's WCF client (017 factories, 005 client proxies and recycler) against the stand-in archive server,
    /// which each test starts on a free port of 127.0.0.1 with a data folder of its own.
    /// </summary>
    public class ArchiveServerClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and no
        /// files are shared between tests.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "WcfClientTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null until StartServer runs; Dispose checks for null before closing it.
        /// </summary>
        private ServiceHost server;

        private void StartServer(bool licensed, params string[] options)
        {
            Directory.CreateDirectory(dataFolder);
            // One tab-separated mailbox. The first field is the owner Guid that the HashData
            // entries use, the next two match the forms credentials set in CreateCoordinator, and
            // the last is the address that Initialize returns.
            File.WriteAllText(Path.Combine(dataFolder, "mailboxes.txt"), "mbx-1\talice\tsecret\tAlice\talice@example.test\n");
            File.WriteAllText(Path.Combine(dataFolder, "server.txt"), "HashEvaluationOnAttributes=63\nBytesThresholdForChunking=1048576\nEncodeMessages=false\n");
            File.WriteAllText(Path.Combine(dataFolder, "assistant.xml"),
                "<ArchiveAssistant_ImportSettings xmlns=\"http://schemas.datacontract.org/2004/07/BradaTro.Web.Services.Base\" />");
            // All three files are written before the host starts, so it can read them when it
            // starts.
            server = ArchiveServerRig.Start(dataFolder, licensed, options);
        }

        /// <summary>
        /// A coordinator as the add-in builds it, manual or for the archive assistant, with the server address and the
        /// forms credentials set as the settings dialog sets them.
        /// </summary>
        private ArchivingCoordinator CreateCoordinator(bool isManualArchiving)
        {
            // The manual coordinator gets the manual factory and the empty dialog factory; the
            // assistant coordinator gets the assistant factory and no dialog factory. Both share
            // the version-check factory.
            var coordinator = isManualArchiving
                ? new ArchivingCoordinator(null, AssemblyMetadata.Load(Assembly.GetExecutingAssembly()), new NoDialogs(),
                    new WcfClientFactory(), new WcfClientFactoryCheckVersion())
                : new ArchivingCoordinator(null, AssemblyMetadata.Load(Assembly.GetExecutingAssembly()), null,
                    new WcfClientFactoryArchiveAssistant(), new WcfClientFactoryCheckVersion(), true, false);
            ArchiveAssistantManager.CreateInstance(coordinator);
            var formsPassword = new SecureString();
            formsPassword.SetString("secret");
            // Takes the address from the running host, so this fails if StartServer has not run.
            coordinator.ArchiveSettings.PointAt(server);
            coordinator.ArchiveSettings.FormsUsername = "alice";
            coordinator.ArchiveSettings.FormsPassword = formsPassword;
            return coordinator;
        }

        [Fact]
        public void ServerOfAnotherMajorProtocolVersionIsRefused()
        {
            StartServer(true, "--version", "4.0");
            var coordinator = CreateCoordinator(true);

            // The server was started with version 4.0, and the handshake refuses it before any
            // data is exchanged.
            var refusal = Assert.Throws<ServiceProtocolVersionException>(() => coordinator.ClientProxy.Initialize(null));

            Assert.Equal(new Version(4, 0), refusal.ServiceProtocolVersion);
        }

        [Fact]
        public void HandshakeThenHashCheckUploadOfTwoMessagesAndTheServerHoldsBoth()
        {
            StartServer(true);
            var proxy = CreateCoordinator(false).ClientProxy;
            // Each hash is the upper-cased id. The owner Guid matches the mailbox row, so the
            // server can tie the messages to that mailbox.
            var hashes = new[] { "first", "second" }.Select(id => new HashData
            {
                MsgId = id, MsgHash = id.ToUpperInvariant(), FolderData = "Inbox", EmailOwner = new Owner { Guid = "mbx-1" }
            }).ToList();

            var initialisation = proxy.Initialize(null);
            // Nothing is archived yet, so both messages come back as not held.
            var notHeld = proxy.HashArchive(hashes, null);
            string sequence = null;
            // The sequence starts null and is passed by ref. The server's value after the call is
            // the id under which the chunk at offset 0 is stored.
            var chunk = proxy.UploadEmailChunk(Encoding.ASCII.GetBytes("Subject: second\r\n\r\nbody"), 0, ref sequence, null);
            // The first message is sent inline. The second refers to the single uploaded chunk
            // through its sequence id. The result lists the messages that failed to upload.
            var notUploaded = proxy.UploadEmails(new EmailData[]
            {
                new EmailDataByContent { ID = "first", Data = Encoding.ASCII.GetBytes("Subject: first\r\n\r\nbody") },
                new EmailDataByRefernce { ID = "second", Guid = sequence, TotalParts = 1 }
            }, null);

            Assert.Equal("alice@example.test", initialisation.CurrentUserMailbox.MailboxEmail);
            Assert.Equal(new[] { "first", "second" }, notHeld.Select(n => n.MsgId));
            Assert.All(notHeld, n => Assert.Equal(ReturnCode.QueryTaskFailed, n.ReturnCode));
            Assert.Equal(ReturnCode.OK, chunk.ReturnCode);
            Assert.Empty(notUploaded);
            // The same hash check now returns nothing, which shows the server holds both messages.
            Assert.Empty(proxy.HashArchive(hashes, null));
        }

        [Fact]
        public void ServerInWindowsModeIsReachedAtItsWindowsEndpointAsTheLoggedOnUser()
        {
            StartServer(true, "--windows");
            // The row is appended after the host starts. The test expects the logged-on user's
            // mailbox to be found at the handshake.
            File.AppendAllText(Path.Combine(dataFolder, "mailboxes.txt"), "mbx-2\t" + Environment.UserName + "\t-\tMe\tme@example.test\n");
            var proxy = CreateCoordinator(true).ClientProxy;

            var initialisation = proxy.Initialize(null);

            Assert.Equal("me@example.test", initialisation.CurrentUserMailbox.MailboxEmail);
            Assert.EndsWith("/Archiver_Services/ManualArchive.svc/Windows", proxy.ServiceEndpointAddress);
        }

        [Fact]
        public void ExpiredServerLicenceStopsTheHandshake()
        {
            StartServer(false);

            // The unlicensed server makes the handshake throw instead of returning initialisation
            // data.
            Assert.Throws<LicenseExpiredException>(() => CreateCoordinator(true).ClientProxy.Initialize(null));
        }

        public void Dispose()
        {
            server?.Close();
            // Recursive delete removes the files written in StartServer.
            Directory.Delete(dataFolder, true);
        }

        /// <summary>
        /// The manual coordinator initializes a dialog factory; these tests open no dialog.
        /// </summary>
        private class NoDialogs : IDialogFactory
        {
            public void Initialize(ArchivingCoordinator archivingCoordinator) { }
            public void Dispose() { }
            /// <summary>
            /// Any dialog request throws, so a code path that opens a dialog fails the test.
            /// </summary>
            public IArchiveProgressDialog CreateArchiveProgressDialog() => throw new NotSupportedException();
            public IArchiveToDialog CreateArchiveToDialog() => throw new NotSupportedException();
            public bool CreateOrActivateArchiveSettingsDialog(out IArchiveSettingsDialog dialog) => throw new NotSupportedException();
            public bool CreateOrActivateAboutAddonDialog(out IAboutAddonDialog dialog) => throw new NotSupportedException();
            public INewFolderDialog CreateNewFolderDialog(IOwnerDialog ownerDialog) => throw new NotSupportedException();
            public IFormsCredentialsDialog CreateFormsCredentialsDialog(IOwnerDialog ownerDialog) => throw new NotSupportedException();
            public IIncludeSubfoldersDialog CreateIncludeSubfoldersDialog(IOwnerDialog ownerDialog) => throw new NotSupportedException();
            public ISelectFilesDialog CreateSelectFilesDialog() => throw new NotSupportedException();
        }
    }
}
