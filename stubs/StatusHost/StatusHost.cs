// Example host of the archive assistant status service (stands in for the Windows service that
// hosts it): initialises one Status with its data folder and serves it through a ServiceHost on
// 127.0.0.1. Start: StatusHost <data folder> <port>
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using BradaTro.ArchiveAssistant;
using BradaTro.ArchiveAssistant.Base;
using BradaTro.WCF.Base;

namespace StatusHost
{
    public static class StatusHost
    {
        /// <summary>
        /// Serves the one Status instance, so every call sees the status Init set up.
        /// </summary>
        public static ServiceHost Open(Status status, int port)
        {
            Uri address = new Uri("http://127.0.0.1:" + port + "/ArchiveAssistant/Status");
            ServiceHost host = new ServiceHost(status, address);
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            // Under Mono only the first of several HTTP listeners of a host answers: both endpoints
            // share one, and a message goes to the endpoint its address names.
            BasicHttpBinding binding = new BasicHttpBinding();
            host.AddServiceEndpoint(typeof(IStatus), binding, "", address);
            host.AddServiceEndpoint(typeof(IServiceBaseCommon), binding, "common", address);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            string dataFolder = Directory.CreateDirectory(args[0]).FullName;
            Status status = new Status();
            status.Init(dataFolder);
            using (ServiceHost host = Open(status, int.Parse(args[1])))
            {
                Console.WriteLine("Status service at {0}, Ctrl+C stops", host.BaseAddresses[0]);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            status.UnInit();
        }
    }
}
