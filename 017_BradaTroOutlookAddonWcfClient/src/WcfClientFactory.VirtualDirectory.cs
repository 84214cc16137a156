using System;
using System.Linq;

namespace BradaTro.Outlook.Addon.WcfClient {
    public partial class WcfClientFactory {
        /// <summary>
        /// The services stand in a virtual directory beside the server's web application: "http://host/Archiver"
        /// gives "http://host/Archiver_Services/", and a server address without a path takes the default name base.
        /// </summary>
        internal static Uri GetServiceVirtualDirectory(Uri serverBaseUri) {
            var settings = Properties.Settings.Default;
            var segments = serverBaseUri.Segments;
            var nameBase = segments.Length > 1
                ? segments[segments.Length - 1].TrimEnd('/')
                : settings.ServiceAddress_VirtualDirectory_NameBaseDefault;
            var parentPath = string.Concat(segments.Take(Math.Max(segments.Length - 1, 1)));
            return new Uri(serverBaseUri, parentPath + nameBase + settings.ServiceAddress_VirtualDirectory_NameBaseSuffix + "/");
        }
    }

    public partial class WcfClientFactoryCheckVersion {
        internal static Uri GetServiceVirtualDirectory(Uri serverBaseUri) => WcfClientFactory.GetServiceVirtualDirectory(serverBaseUri);
    }

    public partial class WcfClientFactoryArchiveAssistant {
        internal static Uri GetServiceVirtualDirectory(Uri serverBaseUri) => WcfClientFactory.GetServiceVirtualDirectory(serverBaseUri);
    }
}
