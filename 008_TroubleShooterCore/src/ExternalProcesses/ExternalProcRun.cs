/*
 * Runs a configured external command as a hidden child process, with the model's target folder as
 * its working directory, and records the result on the ExternalProcess entry. When output
 * streaming is on, stdout is copied line by line into the entry's file and stderr is appended
 * after it. The Exited handler signals completion through MRES, which Execute waits on with the
 * cancellation token; the exit code then decides Done or Failed. On cancellation the child is
 * killed, and the Process object is closed in every path.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Properties;

#endregion

namespace TroubleShooter.Core.ExternalProcesses
{
    public class ExternalProcRun : IExternalProcess
    {
        /// <summary>
        /// Set by Process_Exited; Execute blocks on it until the child has exited.
        /// </summary>
        private ManualResetEventSlim MRES = new ManualResetEventSlim(false);

        public ExternalProcRun()
        {
        }

        #region IExternalProcess Members

        public void Execute(ProductModel model, ExternalProcess externalProc, CancellationToken ct)
        {
            Log.Info(string.Format("External process starting {0} <<<", externalProc.Command));

            Process p = null;

            try
            {
                ct.ThrowIfCancellationRequested();

                p = new Process();

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Shell execute must be off for the redirection below to be allowed.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;

                p.StartInfo.WorkingDirectory = model.TargetFolder;
                // Environment variables in the command are expanded, so %SystemRoot% becomes the
                // Windows folder path.
                p.StartInfo.FileName = Environment.ExpandEnvironmentVariables(externalProc.Command);

                if (!string.IsNullOrEmpty(externalProc.Parameters))
                {
                    p.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(externalProc.Parameters);
                }

                if (externalProc.IsOutputStreamed)
                {
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                }

                // Events are enabled and the handler attached before Start, so an exit right after
                // start still sets MRES.
                p.EnableRaisingEvents = true;
                p.Exited += Process_Exited;

                p.Start();

                Process = p;

                if (externalProc.IsOutputStreamed)
                {
                    // The stdout read loop does not check the token, so a cancel is seen only
                    // after the child closes stdout.
                    string output = string.Empty;
                    using (StreamWriter sw = new StreamWriter(Path.Combine(model.TargetFolder, externalProc.File)))
                    {
                                sw.WriteLine();
                                sw.WriteLine("==============================================================================");
                                sw.WriteLine(externalProc.Command.ToString());
                                sw.WriteLine("==============================================================================");
                                sw.WriteLine();
                                // Stderr is drained on a separate thread so that a full stderr
                                // buffer cannot block the child while stdout is read.
                                string errors = null;
                                Thread errThread = new Thread(() => errors = p.StandardError.ReadToEnd());
                                errThread.IsBackground = true;
                                errThread.Start();
                                while ((output = p.StandardOutput.ReadLine()) != null)
                                {
                                    sw.WriteLine(output);
                                }
                                sw.Flush();
                                ct.ThrowIfCancellationRequested();

                                errThread.Join();
                                // Stderr text is written after all stdout text, not interleaved
                                // with it.
                                sw.Write(errors);
                                sw.Flush();
                                ct.ThrowIfCancellationRequested();
                    }
                }

                ct.ThrowIfCancellationRequested();

                // Wait throws OperationCanceledException when ct is cancelled, which routes to the
                // kill below.
                MRES.Wait(ct);

                // Any non-zero code counts as failure. For example, an exit code of 1 sets Failed
                // with a message naming the command.
                if (p.ExitCode != 0)
                {
                    externalProc.Message = string.Format(Resources.Msg_ExternalProc, Resources.Name_ExternalProc, externalProc.Command);
                    externalProc.Status = TASK_STATUS.Failed;
                    Log.Error(string.Format("External process failed with exit code: {0}", p.ExitCode));
                }
                else
                {
                    externalProc.Status = TASK_STATUS.Done;
                    Log.Info("External process marked as Done >>>");
                }
            }
            catch (OperationCanceledException)
            {
                // p is null if cancellation came before it was created; the empty catch covers
                // that case and a child that has already exited.
                try
                {
                    p.Kill();
                }
                catch (Exception)
                {
                }

                externalProc.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                externalProc.Message = string.Format(Resources.Msg_ExternalProc, Resources.Name_ExternalProc, externalProc.Command);
                externalProc.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("External process failed with error: {0}", e));
            }
            finally
            {
                if (p != null)
                {
                    // Releases the Process resources; Close does not stop a child that is still
                    // running.
                    p.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs on a thread-pool thread. It only signals the exit; the status is set on the
        /// calling thread.
        /// </summary>
        private void Process_Exited(Object sender, EventArgs e)
        {
            MRES.Set();
        }

        #region Properties

        private Process Process { get; set; }

        #endregion
    }
}
