using System;
using System.Threading;

namespace TroubleShooter.Core.CustomTasks
{
    /// <summary>
    /// Creates the ICustomTask type that AssemblyName names ("Namespace.Type, Assembly"), keeps it
    /// in AssemblyObject and runs it; the loaded task sets its own status.
    /// </summary>
    public class CustomTaskLoader : ICustomTask
    {
        public void Execute(ProductModel model, CustomTask custom, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                custom.AssemblyObject = Activator.CreateInstance(Type.GetType(custom.AssemblyName, true));
                ((ICustomTask)custom.AssemblyObject).Execute(model, custom, ct);
            }
            catch (OperationCanceledException)
            {
                custom.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                custom.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Custom task {0} failed with error: {1}", custom.AssemblyName, e));
            }
        }
    }
}
