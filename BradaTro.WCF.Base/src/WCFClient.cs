/*
 * Builds a WCF channel for a service contract over a BasicHttpBinding, reading from appSettings
 * the endpoint address and, for basic authentication, the user name and password. The constructor
 * does all the work, so a missing setting makes construction fail. Dispose closes the factory and
 * falls back to Abort when closing fails.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Xml;

namespace BradaTro.WCF.Base
{
    public enum Authentication
    {
        None,
        /// <summary>HTTP basic authentication with the WCFUserName and WCFPassword settings.</summary>
        Basic
    }

    /// <summary>
    /// Client of the service contract T at the address of the appSettings key named after the
    /// contract (for example ISync), read from the configuration file each time a client is made.
    /// </summary>
    public class WCFClient<T> : IDisposable where T : class
    {
        private readonly ChannelFactory<T> factory;

        public T Client { get; private set; }

        public WCFClient() : this(Authentication.None)
        {
        }

        public WCFClient(Authentication authentication)
        {
            // Message size and reader quotas are raised to their maximums so that large replies
            // are not rejected by the default limits.
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            if (authentication == Authentication.Basic)
            {
                binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            }

            factory = new ChannelFactory<T>(binding, new EndpointAddress(Setting(typeof(T).Name)));
            if (authentication == Authentication.Basic)
            {
                // Credentials have to be set before CreateChannel opens the factory, because an
                // opened factory's credentials can no longer be changed.
                factory.Credentials.UserName.UserName = Setting("WCFUserName");
                factory.Credentials.UserName.Password = Setting("WCFPassword");
            }
            Client = factory.CreateChannel();
        }

        private static string Setting(string key)
        {
            // The file is opened fresh on each call rather than read through the cached
            // ConfigurationManager.AppSettings, so edits to the configuration file are seen by the
            // next client made.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            KeyValueConfigurationElement setting = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[key];
            // An empty value is rejected just like an absent key.
            if (setting == null || string.IsNullOrEmpty(setting.Value))
            {
                throw new ConfigurationErrorsException("Setting " + key + " is missing");
            }
            return setting.Value;
        }

        public void Dispose()
        {
            try
            {
                factory.Close();
            }
            catch (CommunicationException)
            {
                // Close throws on a faulted factory, whereas Abort tears it down without waiting
                // or throwing; exceptions of other types still propagate.
                factory.Abort();
            }
            catch (TimeoutException)
            {
                factory.Abort();
            }
        }
    }
}
