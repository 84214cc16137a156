using System;

namespace BradaTro.GARMETIX.Agent.WcfClient
{
    public partial class WcfClientFactory<T>
    {
        /// <summary>
        /// The services live in a virtual directory named after the server's own with the settings'
        /// suffix: "http://host/Archiver" gives "http://host/Archiver_Services/"; an address with no
        /// path takes the default name. The trailing slash keeps the relative address inside it.
        /// </summary>
        private static Uri GetServiceVirtualDirectory(Uri serverBaseUri)
        {
            string name = serverBaseUri.AbsolutePath.Trim('/');
            if (name.Length == 0)
            {
                name = Properties.Settings.Default.ServiceAddress_VirtualDirectory_NameBaseDefault;
            }
            return new Uri(serverBaseUri, "/" + name + Properties.Settings.Default.ServiceAddress_VirtualDirectory_NameBaseSuffix + "/");
        }
    }
}
