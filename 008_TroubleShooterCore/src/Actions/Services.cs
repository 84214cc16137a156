/*
 * Writes a text report of the Windows services, with display name, service name, status and type
 * for each, into the action's output file under the model's target folder. Execute lists the
 * services before its try block, writes a header, then one block per service. An error on one
 * service adds a message naming it through AddMessage, and the loop goes on. Cancellation sets the
 * status to Cancelled; any other failure sets Failed and logs the exception.
 */
#region

using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using TroubleShooter.Core.Properties;

#endregion

namespace TroubleShooter.Core.Actions
{
    public class Services : IAction
    {
        public Services()
        {
        }

        #region IAction Members

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("Services Action starting <<<");

            // Called outside the try, so an exception here leaves Execute without any status being
            // set.
            ServiceController[] services = ServiceController.GetServices();

            try
            {
                ct.ThrowIfCancellationRequested();

                using (StreamWriter sw = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    sw.WriteLine();
                    sw.WriteLine("==============================================================================");
                    sw.WriteLine(Resources.Title_Services);
                    sw.WriteLine("==============================================================================");
                    sw.WriteLine();

                    foreach (ServiceController s in services)
                    {
                        try
                        {
                            // The cancel check is inside the per-service try; OperationCanceledException
                            // is rethrown below, so a cancel stops the loop.
                            ct.ThrowIfCancellationRequested();

                            // Recorded before the reads so that AddMessage can name the service
                            // whose Status or ServiceType read fails.
                            RunningService = s.DisplayName;

                            sw.WriteLine(StringExt.InfoLine("NAME", s.DisplayName));
                            sw.WriteLine(StringExt.InfoLine("Service Name", s.ServiceName));
                            sw.WriteLine(StringExt.InfoLine("Status", s.Status));
                            sw.WriteLine(StringExt.InfoLine("Type", s.ServiceType));

                            sw.WriteLine();
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                            // Lines already written for this service stay in the file, and the
                            // next service block follows them.
                            AddMessage(action);
                        }

                        sw.Flush();
                    }

                    sw.Flush();
                }

                Log.Info("Services Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // The message here names the last service reached, if any.
                AddMessage(action);

                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: Services Action failed with error: {0}", e));
            }
        }

        #endregion

        /// <summary>
        /// Builds action.Message one line per failure: the first sets it, and later ones are joined
        /// with a newline. Does nothing when no service has been reached yet.
        /// </summary>
        private void AddMessage(Action action)
        {
            if (action != null)
            {
                if (!string.IsNullOrEmpty(RunningService))
                {
                    if (string.IsNullOrEmpty(action.Message))
                    {
                        action.Message = string.Format(Resources.Msg_Services, Resources.Name_Services, RunningService);
                    }
                    else
                    {
                        action.Message = string.Format("{0}{1}{2}", action.Message, Environment.NewLine,
                                                       string.Format(Resources.Msg_Services, Resources.Name_Services,
                                                                       RunningService));
                    }
                }
            }
        }

        #region Properties

        private string RunningService { set; get; }

        #endregion
    }
}
