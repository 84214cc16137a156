using System.IO;
using System.Reflection;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.LocalCache;
using BradaTro.GARMETIX.Agent.Synchronization;
using BradaTro.GARMETIX.Agent.WcfClient;
using BradaTro.GARMETIX.Agent.Synchronization.Base;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// Static composition root that builds the agent's shared services once, on first use of any
    /// member. It loads settings, opens a local cache database in a Data folder beside the
    /// assembly, and creates WCF client factories and a handshaker. It then wires one client
    /// container, one folders manager and one overlay status object into the archiving processor
    /// and the synchronization manager. An exception during this setup surfaces as a
    /// TypeInitializationException on every later access.
    /// </summary>
    public static class AgentManager
    {
        public static readonly FoldersManager FoldersManager;
        public static readonly SynchronizationManager SynchronizationManager;
        public static readonly Settings Settings;
        public static readonly WcfClientWrapperContainer ClientCacheContainer;

        private static readonly ArchivingProcessor archivingProcessor;

        private static ArchivingSummary archivingSummary;
        /// <summary>
        /// The setter writes the same summary into the archiving processor, keeping both references
        /// in step.
        /// </summary>
        public static ArchivingSummary ArchivingSummary
        {
            get
            {
                return archivingSummary;
            }
            set
            {
                archivingSummary = archivingProcessor.Summary = value;
            }
        }

        static AgentManager()
        {
            Settings = Settings.Load(null);

            // This is set before any service is created, so it is in place before that setup runs.
            ActivityInformationDataItem.ResourceManager = Properties.Resources.ResourceManager;

            string localDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data");
            LocalDB localDb = new LocalDB(localDir, "LocalCacheDB");

            WcfClientFactory<IFileArchiveAssistant> factory = new WcfClientFactory<IFileArchiveAssistant>();
            Handshaker handshaker = new Handshaker(Settings, factory, new WcfClientFactory<ICheckVersion>());

            GARMETIXOverlaySynch syncStatus = new GARMETIXOverlaySynch();

            ClientCacheContainer = new WcfClientWrapperContainer(handshaker);
            FoldersManager = new FoldersManager(ClientCacheContainer);
            // The order matters: the archiving processor must exist before SynchronizationManager
            // receives it, and the folders manager before both.
            archivingProcessor = new ArchivingProcessor(localDb, ClientCacheContainer, FoldersManager, syncStatus);
            SynchronizationManager = new SynchronizationManager(Settings, archivingProcessor, localDb, ClientCacheContainer, handshaker, FoldersManager, syncStatus);
        }
    }
}
