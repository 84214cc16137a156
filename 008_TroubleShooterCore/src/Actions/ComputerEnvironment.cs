/*
 * Writes two report sections to the action's output file. The first holds every environment
 * variable of the current process. The second holds operating system and runtime facts from
 * Environment, followed by fields of each Win32_OperatingSystem WMI instance, one labelled value
 * per line through StringExt.InfoLine. The outcome is written to action.Status as Done, Cancelled
 * or Failed, with a resource message on failure, and the writer and WMI class are disposed in
 * finally.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Management;
    using System.Threading;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    internal class ComputerEnvironment : IAction
    {
        public ComputerEnvironment()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("ComputerEnvironment Action starting <<<");
            StreamWriter outFile = null;
            ManagementClass osInfoClass = null;

            try
            {
                // Cancellation is honoured only here and just before the WMI query, so the
                // environment dump itself is never interrupted.
                ct.ThrowIfCancellationRequested();
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_Environment);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                // GetEnvironmentVariables returns an unordered IDictionary, so variables appear in
                // no set order, and each entry's key and value arrive as objects.
                foreach (DictionaryEntry de in Environment.GetEnvironmentVariables())
                {
                    outFile.WriteLine(StringExt.InfoLine(de.Key, de.Value));
                }

                outFile.WriteLine();
                // This flush pushes the finished environment section to disk before the OS queries
                // start.
                outFile.Flush();

                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_OS);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                outFile.WriteLine(StringExt.InfoLine("Machine Name", Environment.MachineName));
                outFile.WriteLine(StringExt.InfoLine("Platform", Environment.OSVersion.Platform));
                outFile.WriteLine(StringExt.InfoLine("OS Service Pack", Environment.OSVersion.ServicePack));
                // ToString(4) prints major.minor.build.revision. It throws if the version lacks a
                // build or revision part, and that would fail the whole action.
                outFile.WriteLine(StringExt.InfoLine("OS Version", Environment.OSVersion.Version.ToString(4)));
                outFile.WriteLine(StringExt.InfoLine("OS Version String", Environment.OSVersion.VersionString));
                outFile.WriteLine(StringExt.InfoLine(".NET CLR version", Environment.Version.ToString(4)));
                outFile.WriteLine(StringExt.InfoLine("64Bit OS", Environment.Is64BitOperatingSystem));
                outFile.WriteLine(StringExt.InfoLine("Number of Processors", Environment.ProcessorCount));

                ct.ThrowIfCancellationRequested();
                // Every instance the class returns adds another block with the same labels.
                osInfoClass = new ManagementClass("Win32_OperatingSystem");
                foreach (ManagementObject os in osInfoClass.GetInstances())
                {
                    outFile.WriteLine(StringExt.InfoLine("OS Name", os["Name"]));
                    outFile.WriteLine(StringExt.InfoLine("Organization", os["Organization"]));
                    outFile.WriteLine(StringExt.InfoLine("Serial Number", os["SerialNumber"]));
                    outFile.WriteLine(StringExt.InfoLine("Number of Users", os["NumberOfUsers"]));
                    outFile.WriteLine(StringExt.InfoLine("Boot Device", os["BootDevice"]));
                    outFile.WriteLine(StringExt.InfoLine("System Device", os["SystemDevice"]));
                    outFile.WriteLine(StringExt.InfoLine("System Drive", os["SystemDrive"]));
                    outFile.WriteLine(StringExt.InfoLine("WindowsDirectory", os["WindowsDirectory"]));
                    outFile.WriteLine(StringExt.InfoLine("System Directory", os["SystemDirectory"]));
                    // Memory figures are written as the raw WMI values, with no unit conversion.
                    outFile.WriteLine(StringExt.InfoLine("Free Physical Memory", os["FreePhysicalMemory"]));
                    outFile.WriteLine(StringExt.InfoLine("Free Space in Paging Files", os["FreeSpaceInPagingFiles"]));
                    outFile.WriteLine(StringExt.InfoLine("Free Virtual Memory", os["FreeVirtualMemory"]));
                }

                outFile.Flush();
                Log.Info("ComputerEnvironment Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                // Any error other than cancellation ends here. Sections already written stay in
                // the file, because the writer is disposed in finally.
                action.Message = string.Format(Resources.Msg_Environment, Resources.Name_Environment);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: ComputerEnvironment Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }

                if (osInfoClass != null)
                {
                    osInfoClass.Dispose();
                }
            }
        }
    }
}
