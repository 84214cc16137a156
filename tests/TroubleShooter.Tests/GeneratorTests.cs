/*
 * Runs Generator end to end with a ProductModel saved to tsConfig.xml and records the name of
 * every event it raises. Start writes the model, hooks a recording handler onto each public
 * Generator event and calls Init. The first test runs Launch on a second thread while the test
 * thread saves info.xml and calls AllowCompressUpload, then waits for that thread to end. Results
 * come from the model's task statuses, the static Statics.GLOBAL_STATUS, the recorded event names
 * and the zip a local UploadServer receives. Static flags such as Archive.UPLOAD are set by the
 * tests themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using TroubleShooter.Core;
using Tests.Shared;
using Xunit;
using Action = TroubleShooter.Core.Actions.Action;

namespace TroubleShooter.Tests
{
    /// <summary>
    /// Drives the Generator the way the wizard's pages do: Init (intro page), Launch on its own
    /// thread (progress page), then info.xml and AllowCompressUpload.
    /// </summary>
    public class GeneratorTests : IDisposable
    {
        private readonly string work = Path.Combine(Path.GetTempPath(), "ts-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Handlers add to this list under a lock because they can fire on the thread running
        /// Launch.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public void Dispose()
        {
            Directory.Delete(work, true);
        }

        private Generator Start(ProductModel model)
        {
            Directory.CreateDirectory(work);
            model.ProductID = "Test";
            // EventLogs is always replaced with an empty list, while given Actions and
            // FileCopyProcesses are kept and missing ones become empty lists.
            model.EventLogs = new List<TroubleShooter.Core.EventLog>();
            model.Actions = model.Actions ?? new List<Action>();
            model.FileCopyProcesses = model.FileCopyProcesses ?? new List<FileCopy>();
            // The model is saved before Init is called below.
            Assert.True(Utilities.Save(model, typeof(ProductModel), "tsConfig.xml", true));
            var generator = new Generator();
            foreach (var e in typeof(Generator).GetEvents())
            {
                // One handler per public event, each recording that event's name, so the list
                // keeps the order in which events fired.
                e.AddEventHandler(generator, new EventHandler((s, a) => { lock (events) events.Add(e.Name); }));
            }

            generator.Init();
            return generator;
        }

        [Fact]
        public void RunCollectsPacksAndUploadsAndGoesOnPastAFailedTask()
        {
            string source = Path.Combine(work, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(work, "source", "app.log"), "log line");
            File.WriteAllText(Path.Combine(work, "source", "sub", "old.log"), "old line");
            int port = LocalSettings.FreePort();
            var server = new UploadServer.UploadServer(port, Path.Combine(work, "uploaded"));
            server.Start();
            var model = new ProductModel
            {
                Actions = new List<Action>
                {
                    new Action { IsEnabled = true, ActionType = "Services", File = "Services.txt" },
                    new Action { IsEnabled = true, ActionType = "RunningProcesses", File = "RunningProcesses.txt" },
                },
                ExternalProcesses = new List<ExternalProcess>
                {
                    new ExternalProcess { IsEnabled = true, ExternalProcessType = "ExternalProcRun", Command = "uname", Parameters = "-a", IsOutputStreamed = true, File = "uname.txt" },
                    new ExternalProcess { IsEnabled = true, ExternalProcessType = "ExternalProcRun", Command = "false" },
                },
                FileCopyProcesses = new List<FileCopy>
                {
                    new FileCopy { IsEnabled = true, FileCopyType = "FileCopyProcess", SourceFolder = source, IncludeFiles = new List<string> { "*.log" }, Folder = "Logs", Recursive = true },
                },
                Upload = new Upload { HTTP = new HTTP { Scheme = "http", Server = "127.0.0.1", Port = port, Path = "/upload" } },
            };
            try
            {
                Generator generator = Start(model);
                string target = generator.ProductModel.TargetFolder;
                // Launch runs on its own thread while this thread supplies info.xml and calls
                // AllowCompressUpload.
                var run = new Thread(generator.Launch);
                run.Start();
                Archive.UPLOAD = true;
                Archive.CUSTOMER = "jane@example.com";
                Assert.True(generator.SaveInfoXml(new CustomerData { Email = "jane@example.com", LastName = "Doe" }, typeof(CustomerData), Path.Combine(target, "info.xml")));
                generator.AllowCompressUpload();
                // The two-minute Join makes a hang fail the test instead of blocking it.
                Assert.True(run.Join(TimeSpan.FromMinutes(2)));

                Assert.Equal(STATUS.ADD_END, Statics.GLOBAL_STATUS);
                // A failed task does not stop the run: Services fails and RunningProcesses still
                // completes, and the command "false" fails while uname completes.
                Assert.Equal(new[] { TASK_STATUS.Failed, TASK_STATUS.Done }, generator.ProductModel.Actions.Select(a => a.Status).ToArray());
                Assert.Equal(new[] { TASK_STATUS.Done, TASK_STATUS.Failed }, generator.ProductModel.ExternalProcesses.Select(p => p.Status).ToArray());
                Assert.Equal(TASK_STATUS.Done, generator.ProductModel.FileCopyProcesses[0].Status);
                Assert.Equal(100, generator.Progress);
                Assert.Contains("jane@example.com", File.ReadAllText(Path.Combine(target, "info.xml")));
                Assert.Contains("Linux", File.ReadAllText(Path.Combine(target, "uname.txt")));
                // Distinct keeps first occurrences in order, so this checks the order in which
                // each event first fired.
                Assert.Equal(new[] { "ProgressChanged", "ActionsCompleted", "CompressionCompleted", "UploadCompleted", "ProcessCompleted" }, events.Distinct());

                // The uploaded zip's name starts with the ProductID and the customer email set
                // above, so exactly one file must match.
                string zip = Directory.GetFiles(Path.Combine(work, "uploaded"), "Test_jane@example.com_*.zip").Single();
                using (var archive = new ZipFile(zip))
                {
                    var names = archive.Cast<ZipEntry>().Select(e => e.Name).ToList();
                    Assert.Contains("RunningProcesses.txt", names);
                    Assert.Contains("uname.txt", names);
                    Assert.Contains("Logs/app.log", names);
                    // With Recursive set, files keep their subfolder below the "Logs" folder of
                    // the FileCopy.
                    Assert.Contains("Logs/sub/old.log", names);
                    Assert.Contains("info.xml", names);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AnAltPathUploadsThroughWebClient()
        {
            int port = LocalSettings.FreePort();
            var server = new UploadServer.UploadServer(port, Path.Combine(work, "uploaded"));
            server.Start();
            try
            {
                // With no actions, file copies or external processes, only packing and upload are
                // left to run.
                Generator generator = Start(new ProductModel
                {
                    ExternalProcesses = new List<ExternalProcess>(),
                    Upload = new Upload { HTTP = new HTTP { Scheme = "http", Server = "127.0.0.1", Port = port, Path = "/upload", AltPath = "/" } },
                });
                Archive.UPLOAD = true;
                // AllowCompressUpload is called before Launch, so Launch runs to the end on this
                // thread.
                generator.AllowCompressUpload();
                generator.Launch();

                Assert.Equal(STATUS.ADD_END, Statics.GLOBAL_STATUS);
                Assert.Single(Directory.GetFiles(Path.Combine(work, "uploaded"), "Test_*.zip"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CancelMidRunEndsCancelled()
        {
            var model = new ProductModel
            {
                ExternalProcesses = new List<ExternalProcess>
                {
                    new ExternalProcess { IsEnabled = true, ExternalProcessType = "ExternalProcRun", Command = "sleep", Parameters = "30" },
                    new ExternalProcess { IsEnabled = true, ExternalProcessType = "ExternalProcRun", Command = "uname", IsOutputStreamed = true, File = "uname.txt" },
                },
                Upload = new Upload(),
            };
            Generator generator = Start(model);
            var run = new Thread(generator.Launch);
            run.Start();
            // SpinUntil waits up to ten seconds for the first process to start, and its result is
            // not checked.
            SpinWait.SpinUntil(() => generator.ProductModel.ExternalProcesses[0].Status == TASK_STATUS.InProgress, 10000);
            Thread.Sleep(500);
            generator.Cancel();

            Assert.True(run.Join(TimeSpan.FromSeconds(20)));
            Assert.Equal(STATUS.CANCELLED, Statics.GLOBAL_STATUS);
            // The running process ends Cancelled, and the one that never started stays Idle.
            Assert.Equal(new[] { TASK_STATUS.Cancelled, TASK_STATUS.Idle }, generator.ProductModel.ExternalProcesses.Select(p => p.Status).ToArray());
            // The first recorded event is ProcessCancelled, so in this run no event fired before
            // the cancel.
            Assert.Equal("ProcessCancelled", events.First());
            Assert.Equal("ProcessCancelledCompleted", events.Last());
        }
    }
}
