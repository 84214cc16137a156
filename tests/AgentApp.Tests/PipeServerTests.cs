/*
 * Checks that the pipe server hands each client's newline-separated paths to its PipeMessage
 * listeners as one list, in order. It also checks that the server keeps serving after a client
 * disconnects, by sending from two clients in turn.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using BradaTro.GARMETIX.Agent.ShellExt;
using Xunit;

namespace AgentApp.Tests
{
    /// <summary>
    /// Upload from Explorer's context menu: the menu's process writes the selected paths to the agent's pipe.
    /// </summary>
    public class PipeServerTests
    {
        [Fact]
        public void EachClientsFileListReachesTheListener()
        {
            // A GUID in the name keeps this server's pipe apart from any other pipe on the
            // machine.
            string pipeName = "LANDETRO.MA.GARMETIX.Agent." + Guid.NewGuid().ToString("N");
            var received = new List<List<string>>();
            var arrived = new AutoResetEvent(false);
            var server = new PipeServer();
            server.Listen(pipeName);
            // The lock guards the list against the server's thread, and the event lets the test
            // wait up to ten seconds for each message.
            server.PipeMessage += items => { lock (received) { received.Add(items); } arrived.Set(); };

            Send(pipeName, @"C:\Users\me\report final.docx", @"C:\Users\me\Photos");
            Assert.True(arrived.WaitOne(10000));
            // The server waits for the next client after each one.
            Send(pipeName, "notes.txt");
            Assert.True(arrived.WaitOne(10000));

            Assert.Equal(new[] { @"C:\Users\me\report final.docx", @"C:\Users\me\Photos" }, received[0]);
            Assert.Equal(new[] { "notes.txt" }, received[1]);
        }

        private static void Send(string pipeName, params string[] paths)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect(10000);
                // Every path ends with a newline, the last one included; UTF-8 keeps paths with
                // spaces or non-ASCII characters intact.
                byte[] data = Encoding.UTF8.GetBytes(string.Join("\n", paths) + "\n");
                client.Write(data, 0, data.Length);
            }
        }
    }
}
