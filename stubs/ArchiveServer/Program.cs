// Stand-in for the archive server's web services, which are not part of this code: a console ServiceHost on 127.0.0.1
// hosting the contracts of BradaTro.Web.Services.Base (ICheckVersion, IManualArchive, IArchiveAssistant,
// IFileArchiveAssistant) with BasicHttpBinding at the addresses the add-in (017) and the agent (015) build:
// http://127.0.0.1:<port>/Archiver_Services/<Contract>.svc and <Contract>.svc/Windows. It keeps what it receives in a
// data folder (see ArchiveData.cs). The HTTPS endpoints are left out (no certificate here).
//
// Start: mono ArchiveServer.exe <port> <dataFolder> [--version <protocol version>] [--windows]
//   --version  the protocol version GetVersionNumber answers (default 3.2, the one the clients speak)
//   --windows  IsAuthenticationTypeWindows answers true; a caller without forms credentials is then taken as the user
//              this server runs as (Mono's HttpListener can't negotiate Windows authentication; loopback only)
using System;
using System.ServiceModel;
using System.Threading;
using BradaTro.Web.Services.Base;

namespace ArchiveServer
{
    public class Program
    {
        public const string VirtualDirectory = "Archiver_Services/";

        /// <summary>
        /// Contract and relative address of each endpoint the clients' settings name.
        /// </summary>
        private static readonly Tuple<Type, string>[] Endpoints =
        {
            Tuple.Create(typeof(ICheckVersion), "CheckVersion.svc"),
            Tuple.Create(typeof(IManualArchive), "ManualArchive.svc"),
            Tuple.Create(typeof(IArchiveAssistant), "ArchiveAssistant.svc"),
            Tuple.Create(typeof(IFileArchiveAssistant), "FileArchiveAssistant.svc"),
        };

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ArchiveServer.exe <port> <dataFolder> [--version <v>] [--windows]");
                return 2;
            }
            var host = Start(args);
            Console.CancelKeyPress += (sender, e) => host.Close();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Opens the host for the arguments of Main and returns it; its SingletonInstance is the ArchiveService.
        /// </summary>
        public static ServiceHost Start(params string[] args)
        {
            int port = int.Parse(args[0]);
            string version = "3.2";
            bool windows = false;
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--version") version = args[++i];
                else if (args[i] == "--windows") windows = true;
                else throw new ArgumentException("Unknown option: " + args[i]);
            }

            var service = new ArchiveService(new ArchiveData(args[1]), version, windows);
            var baseAddress = new Uri(string.Format("http://127.0.0.1:{0}/{1}", port, VirtualDirectory));
            var host = new ServiceHost(service, baseAddress);
            var binding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max
            };
            // All endpoints listen on the base address: under Mono only the first of several HTTP listeners of one
            // host answers, so they share one and the messages go to the endpoint their address names.
            foreach (var endpoint in Endpoints)
            {
                host.AddServiceEndpoint(endpoint.Item1, binding, endpoint.Item2, baseAddress);
                host.AddServiceEndpoint(endpoint.Item1, binding, endpoint.Item2 + "/Windows", baseAddress);
            }
            host.Description.Behaviors.Add(new FaultErrorHandler());
            host.Open();
            Console.WriteLine("ArchiveServer listening on {0} (protocol {1}, {2} authentication)", baseAddress, version,
                windows ? "Windows" : "forms");
            return host;
        }
    }
}
