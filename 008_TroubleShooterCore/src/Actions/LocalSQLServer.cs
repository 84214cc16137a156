/*
 * Finds the SQL Server instances registered on this machine. For each one it writes the server
 * version, the xp_msver and xp_loginconfig output, and some sys.dm_os_sys_info columns to the
 * action's output file. Execute reads instance names from the registry, turns each into a Data
 * Source name, and calls GetSQLServerInfo once per instance using Windows authentication. A
 * failure for one instance is absorbed there, so the action still ends Done. Errors reading the
 * registry or writing the file mark it Failed.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    public class LocalSQLServer : IAction
    {
        public LocalSQLServer()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("LocalSQL Action starting <<<");
            StreamWriter outFile = null;
            List<string> instances = new List<string>();

            // Get all instances
            ct.ThrowIfCancellationRequested();

            // The cancellation check just above sits outside this try, so a request already made
            // at that point leaves Execute as an OperationCanceledException instead of setting
            // Cancelled.
            try
            {
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_SQLServers);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                // The view follows the OS bitness, not the process, so a 32-bit process on a
                // 64-bit OS reads the 64-bit registry instead of being redirected to the 32-bit
                // view.
                RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey localRegBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                   using (RegistryKey registryData = localRegBase.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
                   {
                       if (registryData != null)
                       {
                           // The value names are the instance names, and the value data is not
                           // used.
                           foreach (string instanceName in registryData.GetValueNames())
                           {
                               // Formed as MACHINE\INSTANCE, for example SRV01\SQLEXPRESS, or MACHINE
                               // alone for the default instance, which serves as the connection Data Source.
                               instances.Add(string.Equals(instanceName, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                                   ? Environment.MachineName
                                   : string.Format(@"{0}\{1}", Environment.MachineName, instanceName));
                           }
                       }
                   }
                }

                // With no registry key or no values, the list is empty: only the header is written
                // and the action still ends Done.
                foreach (string instanceName in instances)
                {
                  outFile.WriteLine(StringExt.InfoLine("MS SQL Server instance", instanceName));
                  outFile.WriteLine();
                  ct.ThrowIfCancellationRequested();
                  // The token is passed on, but the only cancellation check between instances is
                  // the one just above.
                  GetSQLServerInfo(outFile, instanceName, ct);
                }

                Log.Info("LocalSQL Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                action.Message = string.Format(Resources.Msg_LocalSQLServer, Resources.Name_LocalSQLServer);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: LocalSQL Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        private void GetSQLServerInfo(StreamWriter outFile, string server, CancellationToken ct)
        {
            try
            {
                // Integrated Security connects as the Windows identity of the running process.
                string cs = string.Format("Data Source={0}; Integrated Security=true", server);
                using (SqlConnection conn = new SqlConnection(cs))
                {
                    // If Open fails, for example for a stopped instance, control jumps to the
                    // generic catch and this instance gets only its header line.
                    conn.Open();
                    outFile.WriteLine(StringExt.InfoLine("Version", conn.ServerVersion));
                    outFile.WriteLine();

                    SqlCommand cmd = new SqlCommand("xp_msver", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row's Name and Character_Value become one labelled line.
                            outFile.WriteLine(StringExt.InfoLine(reader["Name"], reader["Character_Value"]));
                        }
                    }

                    outFile.WriteLine();

                    cmd = new SqlCommand("xp_loginconfig", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row's name and config_value become one line, so every login
                            // setting shows up under its own name.
                            outFile.WriteLine(StringExt.InfoLine(reader["name"], reader["config_value"]));
                        }
                    }

                    outFile.WriteLine();

                    // If a column read below is missing from the result, the indexer throws, and
                    // the rest of this instance's output is skipped, including the closing
                    // separator.
                    cmd = new SqlCommand("SELECT * FROM sys.dm_os_sys_info", conn);
                    cmd.CommandType = CommandType.Text;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            outFile.WriteLine(StringExt.InfoLine("CPU Count", reader["cpu_count"]));
                            outFile.WriteLine(StringExt.InfoLine("Hyperthread Ratio", reader["hyperthread_ratio"]));
                            outFile.WriteLine(StringExt.InfoLine("Physical memory kb", reader["physical_memory_kb"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual memory kb", reader["virtual_memory_kb"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual machine type 0 - NONE, 1 - HYPERVISOR, 2 - OTHER", reader["virtual_machine_type"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual machine description", reader["virtual_machine_type_desc"]));
                        }
                    }
                }

                // The separator is written only when every query for this instance succeeded.
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so that Execute can mark the action Cancelled, while
                // any other failure stays limited to this instance.
                throw;                
            }
            catch (Exception)
            {
                // Flushing keeps the lines written before the failure. The error itself is neither
                // logged nor written to the file.
                outFile.Flush();
            }
        }
    }
}
