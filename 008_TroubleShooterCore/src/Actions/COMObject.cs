/*
 * Writes a report of in-process COM class registrations whose server DLL lies under the product
 * install path or under the expanded common path. Two WQL queries against
 * Win32_ClassicCOMClassSetting run in order, and each match's caption, ids, threading model and
 * server path go to the output file named by the action. The action's Status ends as Done, as
 * Cancelled on cancellation, or as Failed with a resource message on any other error. The writer
 * and WMI objects are disposed in finally.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using System.IO;
    using System.Management;
    using System.Threading;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    internal class COMObject : IAction
    {
        public COMObject()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("COMObject Action starting <<<");

            // Setup the search strings to get LANDETRO or product related COM objects
            string productPath = model.InstallPath.Replace(@"\", @"\\");
            // Environment variables in LANDETROCommonPath are expanded before the path goes into
            // the query, so a value such as %ProgramFiles% is matched as a real folder.
            var commonPath = System.Environment.ExpandEnvironmentVariables(model.LANDETROCommonPath);
            // Both paths have their backslashes doubled because a WQL string literal treats
            // backslash as an escape: C:\App becomes C:\\App.
            commonPath = commonPath.Replace(@"\", @"\\");
            // The common-path pattern has % on both sides, so it matches that path anywhere in
            // InprocServer32. The product pattern has % only at the end, so it matches only DLLs
            // whose path starts with the install path. A DLL matching both patterns is listed
            // twice.
            var searchStrings = new string[] { $"SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"%{commonPath}%\")",
                                               $"SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"{productPath}%\")" };

            ManagementObjectSearcher driversquery = null;
            ManagementObjectCollection drivers = null;
            StreamWriter outFile = null;

            try
            {
                ct.ThrowIfCancellationRequested();
                // StreamWriter(path) creates or overwrites the file, so a rerun replaces the
                // earlier report.
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_COM);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                foreach (var s in searchStrings)
                {
                    ct.ThrowIfCancellationRequested();
                    driversquery = new ManagementObjectSearcher(s);
                    drivers = driversquery.Get();

                    foreach (ManagementObject driver in drivers)
                    {
                        // If reading or writing one object's properties fails, the rest of that
                        // object's lines are skipped, but the loop goes on to the remaining
                        // objects.
                        try
                        {
                            // Get the information from each COM object
                            outFile.WriteLine(StringExt.InfoLine("Caption", driver["Caption"]));
                            outFile.WriteLine(StringExt.InfoLine("ProgId", driver["ProgId"]));
                            outFile.WriteLine(StringExt.InfoLine("Threading Model", driver["ThreadingModel"]));
                            outFile.WriteLine(StringExt.InfoLine("Component Id", driver["ComponentId"]));
                            outFile.WriteLine(StringExt.InfoLine("Type Library Id", driver["TypeLibraryId"]));
                            outFile.WriteLine(StringExt.InfoLine("InprocServer32", driver["InprocServer32"]));
                            outFile.WriteLine();
                        }
                        catch (Exception)
                        {
                            // continue if there is one issue
                        }
                    }
                }

                outFile.Flush();
                Log.Info("COMObject Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is checked only before opening the file and before each query, so a
                // query that is already running finishes first.
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                // Any other error, such as a failed WMI query, marks the whole action Failed.
                // Lines already written still reach the file, because the writer is disposed in
                // finally.
                action.Message = string.Format(Resources.Msg_COM, Resources.Name_COM);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("COMObject Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }

                if (driversquery != null)
                {
                    driversquery.Dispose();
                }

                if (drivers != null)
                {
                    drivers.Dispose();
                }
            }
        }
    }
}
