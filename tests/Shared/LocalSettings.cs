using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace Tests.Shared
{
    /// <summary>
    /// Free loopback ports for the servers a test starts, and the settings that point the clients
    /// at them (written to the test host's configuration file, which the clients read anew).
    /// </summary>
    public static class LocalSettings
    {
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void SetAppSetting(string key, string value)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save();
        }
    }
}
