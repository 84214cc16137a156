using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Free loopback ports for the servers a test starts, the settings that point the clients
    /// at them (written to the test host's configuration file, which the clients read anew),
    /// and a wait for what a server or a background job does meanwhile.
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

        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }
    }
}
