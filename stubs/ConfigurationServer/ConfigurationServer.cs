// Stand-in for the configuration service (a server this code does not hold): a console
// ServiceHost on 127.0.0.1 answering IConfigurationService from an XML data file, read anew on
// each call. Start: ConfigurationServer <data file> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using BradaTro.ConfigurationService.Base;

namespace ConfigurationServer
{
    public class ConfigurationData
    {
        public ImportUser[] Users;
        public Database[] Databases;
        public List<IndexData> Indices;
        public SchedulerConf Scheduler;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ConfigurationServer : IConfigurationService
    {
        private readonly string dataFile;

        public ConfigurationServer(string dataFile)
        {
            this.dataFile = dataFile;
        }

        public ImportUser[] Import()
        {
            return Data().Users;
        }

        public Database[] GetDatabases()
        {
            return Data().Databases;
        }

        public List<IndexData> GetIndexData()
        {
            return Data().Indices;
        }

        public SchedulerConf GetSchedulerConfiguration()
        {
            return Data().Scheduler;
        }

        private ConfigurationData Data()
        {
            try
            {
                using (FileStream stream = File.OpenRead(dataFile))
                {
                    return (ConfigurationData)new XmlSerializer(typeof(ConfigurationData)).Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                throw new FaultException<ConfigurationServiceException>(new ConfigurationServiceException { Message = ex.Message }, ex.Message);
            }
        }

        public static ServiceHost Open(string dataFile, int port)
        {
            ServiceHost host = new ServiceHost(new ConfigurationServer(Path.GetFullPath(dataFile)), new Uri("http://127.0.0.1:" + port + "/ConfigurationService"));
            host.AddServiceEndpoint(typeof(IConfigurationService), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            using (ServiceHost host = Open(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Configuration service at {0}, Ctrl+C stops", host.BaseAddresses[0]);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
