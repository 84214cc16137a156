/*
 * Serves as the add-in core's client factory in process, so tests need no network. Each client it
 * creates answers the version check with Version, reports Windows authentication and manual
 * archiving as enabled, and returns a licensed user's handshake data. The archive assistant
 * handshake also carries ImportSettings. Both are public fields read on every call, so a test can
 * change them between calls. Hashing, upload and mailbox search throw NotSupportedException.
 * CreateCoordinator builds a coordinator over a TestMailbox and registers it with the assistant
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using Microsoft.Office.Interop.Outlook;
using Xunit;

// The add-in core keeps its settings and assistant in process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddinCore.Tests
{
    /// <summary>
    /// The archive server as the tests need it, in process: the client factory the add-in core
    /// asks for clients, answering the version check and handshakes with a licensed user and the
    /// archive assistant settings the test gives.
    /// </summary>
    public class TestServer : IClientFactory
    {
        /// <summary>
        /// Defaults to the add-in's own protocol version so the version check matches; a test can
        /// set another value to see a mismatch.
        /// </summary>
        public string Version = BradaTro.Outlook.Addon.Core.Properties.Settings.Default.AddonProtocolVersion;
        public ArchiveAssistant_ImportSettings ImportSettings = new ArchiveAssistant_ImportSettings();

        public void Initialize(ArchivingCoordinator archivingCoordinator) { }
        /// <summary>
        /// Returns the base address unchanged, so clients carry it as their endpoint.
        /// </summary>
        public string ResolveServiceEndpointAddress(string serverBaseAddress, bool useWindowsAuthentication) => serverBaseAddress;
        public IClientWrapper CreateClient(string serviceEndpointAddress) => new Client(this, serviceEndpointAddress);
        public void Dispose() { }

        /// <summary>
        /// A coordinator as the add-in builds it for the archive assistant, over the test's mailbox.
        /// </summary>
        public ArchivingCoordinator CreateCoordinator(TestMailbox mailbox)
        {
            // This factory is passed for both client-factory parameters, so version checks and
            // archive assistant handshakes both reach the clients below.
            var coordinator = new ArchivingCoordinator(new Application(mailbox.Root), AssemblyMetadata.Load(Assembly.GetExecutingAssembly()),
                null, this, this, false, false);
            // CreateInstance registers the coordinator with the process-wide assistant manager,
            // which is why the assembly runs its tests one at a time.
            ArchiveAssistantManager.CreateInstance(coordinator);
            return coordinator;
        }

        /// <summary>
        /// Built anew on each call, so a change a caller makes to the returned data does not carry
        /// into later handshakes.
        /// </summary>
        private InitialisationData InitData() => new InitialisationData
        {
            TokenID = "token",
            HashEvaluationOnAttributes = 127,
            LicensingExpired = false,
            CurrentUserMailbox = new Mailbox { MailboxID = "mbx-1", MailboxEmail = "alice@example.org", DisplayName = "Alice", UserName = "alice", UserHash = 42 }
        };

        private class Client : IClientWrapperCheckVersion, IClientWrapperManualArchiving, IClientWrapperArchiveAssistant
        {
            private readonly TestServer server;

            public Client(TestServer server, string address)
            {
                this.server = server;
                ServiceEndpointAddress = address;
            }

            public string ServiceEndpointAddress { get; private set; }
            public ServiceEndpointOption ServiceEndpointOption => ServiceEndpointOption.WindowsHttp;
            public bool IsUsable => true;
            public DateTime LastAccessTime => DateTime.Now;
            public void Dispose() { }

            public string GetVersionNumber() => server.Version;
            public bool IsAuthenticationTypeWindows() => true;
            public bool IsManualArchivingEnabled() => true;
            /// <summary>
            /// Explicit implementations are required because two interfaces declare
            /// PerformHandShaking with the same parameter but different return types.
            /// </summary>
            InitialisationData IManualArchive.PerformHandShaking(Credentials c) => server.InitData();
            ArchiveAssistantInitData IArchiveAssistant.PerformHandShaking(Credentials c) => new ArchiveAssistantInitData(server.InitData()) { ImportSettings = server.ImportSettings };
            public bool SaveUserStatus(User usr, Tokenized token) => true;
            public void ResetReImportState(Tokenized token) { }

            /// <summary>
            /// From here on each call throws NotSupportedException, so a test that reaches hashing,
            /// upload or mailbox search fails.
            /// </summary>
            public NotUploadedEmail[] HashArchive(HashData[] hashList, Tokenized token) => throw new NotSupportedException();
            public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, Tokenized token) => throw new NotSupportedException();
            public NotUploadedEmail[] UploadEmails(EmailData[] lstEmails, Tokenized token) => throw new NotSupportedException();
            public Mailbox SearchUserMailboxFromEmail(string emailAddress, Tokenized token) => throw new NotSupportedException();
            public Mailbox[] GetAllAllowedMailboxes(Tokenized token) => throw new NotSupportedException();
            public Mailbox[] SearchAllowedMailboxes(string strUserSearch, Tokenized token) => throw new NotSupportedException();
            public MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID, Tokenized token) => throw new NotSupportedException();
        }
    }
}
