/*
 * Writes a text report of the processes running at the moment of the call into the action's output
 * file under the model's target folder. Execute takes a process snapshot, and GetWMIInfo then
 * fills wmiInfoList with command-line and page-fault data from a WMI query. Each process is
 * written with its counters plus the WMI entry matched by process Id. A failure on one process
 * adds a line to action.Message through AddMessage, and the loop moves on. Cancellation, or a
 * failure outside the loop, sets action.Status and ends the run.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using TroubleShooter.Core.Properties;

#endregion

namespace TroubleShooter.Core.Actions
{
    public class RunningProcesses : IAction
    {
        /// <summary>
        /// Filled by GetWMIInfo before the loop and searched by process Id for each process
        /// written.
        /// </summary>
        private List<WMIInfo> wmiInfoList = new List<WMIInfo>();

        public RunningProcesses()
        {
        }

        #region IAction Members

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("RunningProcesses Action starting <<<");

            // The snapshot is taken before the try, so an exception here leaves the method without
            // action.Status being set. A process that exits after this point can make the property
            // reads below throw, and the per-process catch records that.
            Process[] processes = Process.GetProcesses();

            // Must run before the loop, because the lookup by Id reads the list it fills. A WMI
            // failure leaves the list empty or partial instead of stopping the report.
            GetWMIInfo();

            try
            {
                ct.ThrowIfCancellationRequested();

                using (StreamWriter sw = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    sw.WriteLine();
                    sw.WriteLine("==============================================================================");
                    sw.WriteLine(Resources.Title_RunningProcesses);
                    sw.WriteLine("==============================================================================");
                    sw.WriteLine();

                    for (int i = 0; i < processes.Length; i++)
                    {
                        // This sits outside the per-process try, so the bare catch does not
                        // swallow a cancel and it reaches the OperationCanceledException handler.
                        ct.ThrowIfCancellationRequested();

                        try
                        {
                            Process p = processes[i];

                            // Stored before the reads so that AddMessage can name this process if
                            // one of them throws.
                            RunningProcess = p.ProcessName;

                            sw.WriteLine(StringExt.InfoLine("NAME", p.ProcessName));
                            sw.WriteLine(StringExt.InfoLine("Process Id", p.Id));
                            sw.WriteLine(StringExt.InfoLine("Priority", p.BasePriority));
                            sw.WriteLine(StringExt.InfoLine("Thread Count", p.Threads.Count));
                            sw.WriteLine(StringExt.InfoLine("Handle Count", p.HandleCount));
                            sw.WriteLine(StringExt.InfoLine("Working Set Size", p.WorkingSet64));
                            sw.WriteLine(StringExt.InfoLine("Peak Working Set Size", p.PeakWorkingSet64));
                            sw.WriteLine(StringExt.InfoLine("Paged Memory:", p.PagedMemorySize64));
                            sw.WriteLine(StringExt.InfoLine("Peak Paged Memory", p.PeakPagedMemorySize64));
                            
                            // If no WMI entry has this Id, Find returns null and the next line
                            // throws. The process is then reported through AddMessage, after its
                            // other fields were already written to the file.
                            WMIInfo wi = wmiInfoList.Find(x => x.ProcessID == p.Id);

                            sw.WriteLine(StringExt.InfoLine("Page Faults", wi.PageFaults));
                            sw.WriteLine(StringExt.InfoLine("Command Line", wi.CommandLine));
                            sw.WriteLine(Environment.NewLine);
                        }
                        catch
                        {
                            AddMessage(action);
                        }

                        sw.Flush();
                    }

                    sw.Flush();
                }

                Log.Info("RunningProcesses Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // The message names the last process reached, if any.
                AddMessage(action);

                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: RunningProcesses Action failed with error: {0}", e));
            }
        }

        #endregion

        private void GetWMIInfo()
        {
            try
            {
                using (ManagementObjectSearcher processSearcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine, PageFaults FROM Win32_Process"))
                {
                    using (ManagementObjectCollection processCollection = processSearcher.Get())
                    {
                        foreach (ManagementObject process in processCollection)
                        {
                            WMIInfo wbInfo = new WMIInfo();

                            wbInfo.ProcessID = Convert.ToInt32(process["ProcessId"]);
                            wbInfo.CommandLine = Convert.ToString(process["CommandLine"]);
                            wbInfo.PageFaults = Convert.ToString(process["PageFaults"]);

                            wmiInfoList.Add(wbInfo);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one formatted line naming RunningProcess to action.Message: the first failure
        /// sets it, and later ones are joined after a newline. Nothing is added while
        /// RunningProcess is still empty, as when the failure comes before the first process.
        /// </summary>
        private void AddMessage(Action action)
        {
            if (action != null)
            {
                if (!string.IsNullOrEmpty(RunningProcess))
                {
                    if (string.IsNullOrEmpty(action.Message))
                    {
                        action.Message = string.Format(Resources.Msg_RunningProcesses, Resources.Name_RunningProcesses, RunningProcess);
                    }
                    else
                    {
                        action.Message = string.Format("{0}{1}{2}", action.Message, Environment.NewLine,
                                                       string.Format(Resources.Msg_RunningProcesses,
                                                                     Resources.Name_RunningProcesses, RunningProcess));
                    }
                }
            }
        }

        #region Properties

        private string RunningProcess { set; get; }

        #endregion
    }

    public class WMIInfo
    {
        public WMIInfo()
        {
        }

        public int ProcessID { get; set; }

        public string CommandLine { get; set; }

        public string PageFaults { get; set; }
    }
}
