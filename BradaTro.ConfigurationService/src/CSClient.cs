/*
 * Wraps one WCF channel to the configuration service and groups its calls into store settings and
 * search settings. Every property getter makes a fresh service call, and nothing is cached.
 */
using System;
using System.Collections.Generic;
using BradaTro.ConfigurationService.Base;
using BradaTro.WCF.Base;

namespace BradaTro.ConfigurationService
{
    /// <summary>
    /// Client of the configuration service, at the address of the setting IConfigurationService.
    /// </summary>
    public class CSClient : IDisposable
    {
        /// <summary>
        /// Store and Search take client.Client once, in the constructor, and keep that channel.
        /// Import reads client.Client on every call.
        /// </summary>
        private readonly WCFClient<IConfigurationService> client = new WCFClient<IConfigurationService>();

        public event SettingsChangedEventHandler SettingsChanged;

        public StoreSettings Store { get; private set; }

        public SearchSettings Search { get; private set; }

        public ImportUser[] Import
        {
            get { return client.Client.Import(); }
        }

        public CSClient()
        {
            Store = new StoreSettings(client.Client);
            Search = new SearchSettings(client.Client);
        }

        /// <summary>
        /// Store and Search still hold a reference to the channel of the wrapper disposed here.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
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
                // Each read asks the service again, so cache the array when it is needed more than
                // once.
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
