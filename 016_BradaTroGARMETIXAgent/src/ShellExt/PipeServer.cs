using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace BradaTro.GARMETIX.Agent.ShellExt
{
    /// <summary>
    /// Receives one list of file and folder paths per client.
    /// </summary>
    public delegate void DelegateMessage(List<string> items);

    /// <summary>
    /// Named pipe that Explorer's context menu writes the selected paths to: UTF-8 text, one path a line, then the
    /// client closes. Each connection raises PipeMessage on a pool thread, and a new instance waits for the next client.
    /// </summary>
    public class PipeServer
    {
        private const string CAT = "PipeServer";
        private string pipeName;

        public event DelegateMessage PipeMessage;

        public void Listen(string pipeName)
        {
            this.pipeName = pipeName;
            var server = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            server.BeginWaitForConnection(OnConnection, server);
        }

        private void OnConnection(IAsyncResult result)
        {
            var items = new List<string>();
            using (var server = (NamedPipeServerStream)result.AsyncState)
            {
                try
                {
                    server.EndWaitForConnection(result);
                    Listen(pipeName);
                    using (var reader = new StreamReader(server, Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Length > 0)
                            {
                                items.Add(line);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: pipe read failed: " + ex.Message, CAT);
                    return;
                }
            }
            DelegateMessage handler = PipeMessage;
            if (handler != null && items.Count > 0)
            {
                handler(items);
            }
        }
    }
}
