/*
 * Runs an ExternalProcess task's command as a hidden child process and writes its output to a file
 * in the model's target folder, blocking until the process exits or the token is cancelled.
 * Execute starts the process and waits on a ManualResetEventSlim, and the Exited handler marks the
 * task Done and sets that event. On cancellation the process is killed and the task is marked
 * Cancelled. Any other exception marks the task Failed with a resource message and is logged.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TroubleShooter.Core.ExternalProcesses
{
    public class SystemCmd : IExternalProcess
    {
        private ExternalProcess ExternalProc;
        /// <summary>
        /// This event is never reset, so after one process has exited, later waits on the same
        /// instance return at once.
        /// </summary>
        private ManualResetEventSlim MRES = new ManualResetEventSlim(false);

        public SystemCmd()
        {
        }

        public void Execute(ProductModel model, ExternalProcess externalProc, CancellationToken ct)
        {
            Process processExe = null;
            try
            {
                this.ExternalProc = externalProc;
                ct.ThrowIfCancellationRequested();
                processExe = new Process();
                processExe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processExe.StartInfo.UseShellExecute = false;
                processExe.StartInfo.CreateNoWindow = true;
                processExe.StartInfo.FileName = externalProc.Command;
                // The arguments are built for an interpreter that takes /c and redirects with >.
                // For example, Parameters "ipconfig /all", TargetFolder C:\out and File net.txt
                // give: /c ipconfig /all > "C:\out\net.txt".
                processExe.StartInfo.Arguments = string.Format(@"/c {0} > ""{1}""", externalProc.Parameters, Path.Combine(model.TargetFolder, externalProc.File));
                processExe.EnableRaisingEvents = true;
                processExe.Exited += this.Process_Exited;
                processExe.Start();
                ct.ThrowIfCancellationRequested();
                // This blocks until Exited sets the event, or throws OperationCanceledException
                // when the token fires.
                this.MRES.Wait(ct);
            }
            catch (OperationCanceledException)
            {
                // If cancellation came before the Process was created, processExe is null and the
                // empty catch absorbs the exception; it also absorbs Kill failing on a process
                // that has already exited.
                try { processExe.Kill(); }
                catch (Exception) { }
                externalProc.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                externalProc.Message = string.Format(Properties.Resources.Msg_SystemCmd, Properties.Resources.Name_SystemCmd, externalProc.Command);
                externalProc.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("System Command process failed with error: {0}", e));
            }
            finally
            {
                if (processExe != null)
                {
                    // Close releases the process handle but does not stop a process that is still
                    // running.
                    processExe.Close();
                }
            }
        }

        /// <summary>
        /// This runs when the child exits, usually on a thread-pool thread, and releases the wait
        /// in Execute.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            this.ExternalProc.Status = TASK_STATUS.Done;
            this.MRES.Set();/// signal to go ahead 
        }
    }
}
