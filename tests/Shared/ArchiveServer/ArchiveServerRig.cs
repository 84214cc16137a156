using System;
using System.Linq;
using System.ServiceModel;
using BradaTro.Outlook.Addon.Core;

namespace Tests.Shared
{
    /// <summary>
    /// The stand-in archive server (stubs/ArchiveServer) on a free port of 127.0.0.1 over a test's data folder, its
    /// licence set by the test's own call, and the add-in's server address setting pointed at it. In a folder of its own:
    /// the test projects that compile ../Shared/*.cs reference neither.
    /// </summary>
    public static class ArchiveServerRig
    {
        public static ServiceHost Start(string dataFolder, bool licensed, params string[] options)
        {
            var server = ArchiveServer.Program.Start(new[] { LocalSettings.FreePort().ToString(), dataFolder }.Concat(options).ToArray());
            ((ArchiveServer.ArchiveService)server.SingletonInstance).Licensed = licensed;
            return server;
        }

        public static void PointAt(this ArchiveSettings settings, ServiceHost server)
        {
            settings.UseServerAddressGpo = false;
            settings.ServerAddressCustom = server.BaseAddresses[0].GetLeftPart(UriPartial.Authority) + "/Archiver";
        }
    }
}
