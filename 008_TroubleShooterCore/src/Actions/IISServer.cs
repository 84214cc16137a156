namespace TroubleShooter.Core.Actions
{
    using System;
    using System.DirectoryServices;
    using System.IO;
    using System.Threading;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    public class IISServer : IAction
    {
        public IISServer()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("IIServer Action starting <<<");
            StreamWriter outFile = null;
            try
            {
                ct.ThrowIfCancellationRequested();
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_IISServers);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();

                //// Grab the properties of each vDir or Site under w3svc
                DirectoryEntry de = new DirectoryEntry("IIS://LocalHost/w3svc");
                ct.ThrowIfCancellationRequested();
                // Creating the DirectoryEntry does not bind to the provider. The connection is
                // first made when the recursion reads SchemaClassName or Children.
                GetIISServerInfo(de, outFile);

                outFile.Flush();
                Log.Info("IIServer Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                action.Message = string.Format(Resources.Msg_IISServers, Resources.Name_IISServers);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: IIServer Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        private void GetIISServerInfo(DirectoryEntry de, StreamWriter outFile)
        {
            //// Only interested in Site or Virtual Directories
            try
            {
                // Sites and other nodes fail this case-insensitive check, so they are not written
                // themselves but are still recursed into.
                if (de.SchemaClassName.Equals("IIsWebVirtualDir", StringComparison.InvariantCultureIgnoreCase))
                {
                      outFile.WriteLine(StringExt.InfoLine("Path", de.Path));
                      outFile.WriteLine(StringExt.InfoLine("Authentication Type", de.AuthenticationType));
                      outFile.WriteLine(StringExt.InfoLine("Name", de.Name));
                      outFile.WriteLine(StringExt.InfoLine("Site", de.Site));
                      outFile.WriteLine();

                      foreach (string propertyName in de.Properties.PropertyNames)
                      {
                          try
                          {
                              // A property can hold several values, and each one gets its own line
                              // under the same name.
                              foreach (var value in de.Properties[propertyName])
                              {
                                  outFile.WriteLine(StringExt.InfoLine(propertyName, value));
                              }
                          }
                          catch (Exception)
                          {
                              // we can't access certain properties
                          }
                      }

                      outFile.WriteLine();
                      outFile.WriteLine("==============================================================================");
                      outFile.WriteLine();
                }
            }
            catch (Exception)
            {
            }

            //// Recursive Search for virtual dirs and Sites
            if (de.Children != null)
            {
                // Child enumeration sits outside the try, so an error while listing children
                // propagates up through every recursion level to Execute.
                foreach (DirectoryEntry child in de.Children)
                {
                    GetIISServerInfo(child, outFile);
                }
            }
        }
    }
}
