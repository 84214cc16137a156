/*
 * Runs two Exchange cmdlets in a remote PowerShell session and writes the properties of each
 * returned object to the action's output file. GetRemotePowershellURL finds a server address
 * through Active Directory for this computer's site. GetExchangeServerInfo opens a Kerberos
 * WS-Management runspace to that address for one command, and Execute calls it once per command.
 * Failures inside GetExchangeServerInfo are swallowed, so an unreachable server leaves empty
 * sections while the action still ends Done. Only file errors and cancellation change that status.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using System.Data.SqlClient;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    public class ExchagerServer : IAction
    {
        public ExchagerServer()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("ExchangeServer Action starting <<<");
            StreamWriter outFile = null;
            // Each command gets its own runspace, so the directory lookup and the connection are
            // repeated for each one.
            string[] psCommands = { "Get-ExchangeServer", "Get-ExchangeAdministrator" };

            try
            {
                ct.ThrowIfCancellationRequested();
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_ExchangeServers);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                foreach (string cmd in psCommands)
                {
                    ct.ThrowIfCancellationRequested();
                    // Cancellation is checked only between commands, not while a remote command is
                    // running.
                    GetExchangeServerInfo(outFile, cmd);
                    outFile.WriteLine();
                }

                outFile.Flush();
                Log.Info("ExchangeServer Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                action.Message = string.Format(Resources.Msg_ExchangeServers, Resources.Name_ExchangeServers);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: ExchangeServer Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        private void GetExchangeServerInfo(StreamWriter outFile, string psCmd)
        {
            Runspace runspace = null;
            Pipeline pipeline = null;

            try
            {
                // Schema URI of the remote endpoint
                const string Schema = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

                // Gets a remote Runspace on Exchange 2013
                string remoteShellURL = GetRemotePowershellURL();
                PSCredential cred = null;
                // A null URL from GetRemotePowershellURL makes new Uri throw here, and the empty
                // catch absorbs it, leaving this command's section blank. The null credential
                // means no explicit credential is handed to the connection.
                WSManConnectionInfo connection = new WSManConnectionInfo(new Uri(remoteShellURL), Schema, cred);
                connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

                using (runspace = RunspaceFactory.CreateRunspace(connection))
                {
                    runspace.Open();
                    pipeline = runspace.CreatePipeline(psCmd);
                    var output = pipeline.Invoke();
                    output.GetEnumerator();
                    foreach (PSObject outputObj in output)
                    {
                        var memberEnumerator = outputObj.Members.GetEnumerator();
                        // The foreach over Members only sets how many steps run. The member
                        // actually written comes from memberEnumerator, which advances once per
                        // step, and only property-type members become name/value lines.
                        foreach (PSMemberInfo member in outputObj.Members)
                        {
                            // Reposition the MemberEnumerator to the next entry in the loop
                            // so we are not re-getting the same members.
                            memberEnumerator.MoveNext();
                            var currentProperty = (PSMemberInfo)memberEnumerator.Current;
                            if (currentProperty.MemberType == PSMemberTypes.Property)
                            {
                                outFile.WriteLine(StringExt.InfoLine(currentProperty.Name, currentProperty.Value));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Flushing in finally pushes out whatever this command produced, even when it
                // failed partway.
                outFile.Flush();
                if (runspace != null)
                {
                    runspace.Dispose();
                }

                if (pipeline != null)
                {
                    pipeline.Dispose();
                }
            }
        }

        public string GetRemotePowershellURL()
        {
            try
            {
                string server = string.Empty;
                var localSite = ActiveDirectorySite.GetComputerSite();
                // The forest name comes from the first domain listed for the site and serves as
                // the LDAP host for the configuration search.
                string forestName = localSite.Domains[0].Forest.Name;
                var siteDE = localSite.GetDirectoryEntry();
                string localSiteName = siteDE.Path.Substring(siteDE.Path.LastIndexOf('/') + 1);
                siteDE.Dispose();
                localSite.Dispose();

                var rootDirectoryEntry = new DirectoryEntry("LDAP://rootDSE");
                // configurationNamingContext from rootDSE gives the configuration partition's
                // distinguished name, which is used as the search base below.
                var configurationContext = rootDirectoryEntry.Properties["configurationNamingContext"].Value.ToString();
                rootDirectoryEntry.Dispose();

                var exchangeConfig = new DirectoryEntry("LDAP://" + forestName + "/" + configurationContext);

                var searchFilter = "(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)(msExchServerSite=" + localSiteName + "))";
                using (var directorySearcher = new DirectorySearcher(exchangeConfig, searchFilter, new[] { "msexchcurrentserverroles", "networkaddress", "serialnumber" }, SearchScope.Subtree))
                {
                    // Setting PageSize turns on paged results, so more entries than one server
                    // response allows can still be returned.
                    directorySearcher.PageSize = 1000;
                    var results = directorySearcher.FindAll();
                    foreach (SearchResult result in results)
                    {
                        // Reading [0] needs the attribute to be present. A result without it
                        // throws, and the method then returns null.
                        int serverRoles = (int)result.Properties["msexchcurrentserverroles"][0];
                        if ((serverRoles & 4) != 0)
                        {
                            foreach (var address in result.Properties["networkaddress"])
                            {
                                string serverAddress = address.ToString();
                                // Substring(13) drops the 12-character ncacn_ip_tcp prefix and the
                                // one separator after it, leaving the host name.
                                if (serverAddress.StartsWith("ncacn_ip_tcp"))
                                {
                                    // Split the network address into Network Type and Server Name
                                    server = serverAddress.Substring(13);
                                    // break leaves only the address loop and the outer loop keeps
                                    // going, so when several servers qualify, the last one found
                                    // supplies the address.
                                    break;
                                }
                            }
                        }
                    }
                }

                exchangeConfig.Dispose();

                // We didn't find a CAS on this site. Throw.
                if (string.IsNullOrEmpty(server))
                {
                    throw new Exception("Failed to Locate CAS Exchange Server");
                }

                // Put together the remote shell URI
                return "http://" + server + "/Powershell";
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
