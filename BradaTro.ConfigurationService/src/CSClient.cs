using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using BradaTro.ConfigurationService.Base;

namespace BradaTro.ConfigurationService
{
    /// <summary>
    /// Client of the configuration service, at the address of the appSettings key
    /// ConfigurationServiceAddress, read from the configuration file each time a client is made.
    /// </summary>
    public class CSClient : IDisposable
    {
        public const string AddressKey = "ConfigurationServiceAddress";

        private readonly ChannelFactory<IConfigurationService> factory;
        private readonly IConfigurationService channel;

        public event SettingsChangedEventHandler SettingsChanged;

        public StoreSettings Store { get; private set; }

        public SearchSettings Search { get; private set; }

        public ImportUser[] Import
        {
            get { return channel.Import(); }
        }

        public CSClient()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            KeyValueConfigurationElement address = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[AddressKey];
            if (address == null || string.IsNullOrEmpty(address.Value))
            {
                throw new ConfigurationErrorsException("Setting " + AddressKey + " is missing");
            }

            factory = new ChannelFactory<IConfigurationService>(new BasicHttpBinding(), new EndpointAddress(address.Value));
            channel = factory.CreateChannel();
            Store = new StoreSettings(channel);
            Search = new SearchSettings(channel);
        }

        public void Dispose()
        {
            try
            {
                factory.Close();
            }
            catch (CommunicationException)
            {
                factory.Abort();
            }
            catch (TimeoutException)
            {
                factory.Abort();
            }
        }

        public class StoreSettings
        {
            private readonly IConfigurationService channel;

            internal StoreSettings(IConfigurationService channel)
            {
                this.channel = channel;
            }

            public Database[] Databases
            {
                get { return channel.GetDatabases(); }
            }
        }

        public class SearchSettings
        {
            private readonly IConfigurationService channel;

            internal SearchSettings(IConfigurationService channel)
            {
                this.channel = channel;
            }

            public List<IndexData> DBData
            {
                get { return channel.GetIndexData(); }
            }

            public SchedulerConf SchedulerConfiguration
            {
                get { return channel.GetSchedulerConfiguration(); }
            }
        }
    }
}
