using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TroubleShooter.Core.Actions;
using TroubleShooter.Core.CustomTasks;
using TroubleShooter.Core.EventLogs;
using TroubleShooter.Core.ExternalProcesses;
using TroubleShooter.Core.FileCopying;

namespace TroubleShooter.Core
{
    /// <summary>
    /// Runs the enabled troubleshooting tasks of tsConfig.xml into TargetFolder, then, once
    /// AllowCompressUpload is called, packs the folder into a zip and uploads it.
    /// Statics.GLOBAL_STATUS follows each stage.
    /// </summary>
    public class Generator
    {
        private readonly Utilities utilities = new Utilities();
        private readonly ManualResetEventSlim compressUploadAllowed = new ManualResetEventSlim(false);
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public event EventHandler ProgressChanged;
        public event EventHandler ActionsCompleted;
        public event EventHandler CompressionCompleted;
        public event EventHandler UploadCompleted;
        public event EventHandler ProcessCancelled;
        public event EventHandler ProcessCancelledCompleted;
        public event EventHandler UploadCancelled;
        public event EventHandler CompressionCancelled;
        public event EventHandler ProcessFailed;
        public event EventHandler ProcessCompleted;

        public ProductModel ProductModel { get; private set; }

        /// <summary>
        /// 0 - 100, raised with ProgressChanged after each task.
        /// </summary>
        public int Progress { get; private set; }

        /// <summary>
        /// Tasks not yet finished in the current run.
        /// </summary>
        public int ActiveTroubleshootingTasks { get; private set; }

        /// <summary>
        /// Loads the configuration and prepares an empty target folder.
        /// </summary>
        public void Init()
        {
            Statics.GLOBAL_STATUS = STATUS.NEW;
            cancellation = new CancellationTokenSource();
            compressUploadAllowed.Reset();
            Progress = 0;
            ProductModel = utilities.LoadModel();
            if (ProductModel == null)
            {
                Statics.GLOBAL_STATUS = STATUS.FAILED;
                return;
            }

            ProductModel.InstallPath = utilities.GetInstallPath(ProductModel.RegistryInstallPath, ProductModel.RegistryInstallPathKey);
            ProductModel.TargetFolder = Path.Combine(utilities.GetSupportLocation(), ProductModel.ProductID);
            Directory.CreateDirectory(ProductModel.TargetFolder);
        }

        /// <summary>
        /// Runs every enabled task, then waits for AllowCompressUpload, compresses and uploads.
        /// A failing task is recorded as failed and the run goes on.
        /// </summary>
        public void Launch()
        {
            CancellationToken ct = cancellation.Token;
            try
            {
                Statics.GLOBAL_STATUS = STATUS.ADD_TROUBLESHOOTING;
                int increment = utilities.GetProgressIncrement(ProductModel);
                var tasks = ProductModel.Actions.Select(t => Run(t, () => Create<IAction>(t.ActionType).Execute(ProductModel, t, ct)))
                    .Concat(ProductModel.EventLogs.Select(t => Run(t, () => new EventLogExport().Execute(ProductModel, t, ct))))
                    .Concat(ProductModel.ExternalProcesses.Select(t => Run(t, () => Create<IExternalProcess>(t.ExternalProcessType).Execute(ProductModel, t, ct))))
                    .Concat(ProductModel.FileCopyProcesses.Select(t => Run(t, () => Create<IFileCopy>(t.FileCopyType).Execute(ProductModel, t, ct))))
                    .Concat((ProductModel.CustomTasks ?? new List<CustomTask>()).Select(t => Run(t, () => new CustomTaskLoader().Execute(ProductModel, t, ct))))
                    .Where(t => t.Key.IsEnabled).ToList();
                ActiveTroubleshootingTasks = tasks.Count;
                foreach (var task in tasks)
                {
                    ct.ThrowIfCancellationRequested();
                    task.Key.Status = TASK_STATUS.InProgress;
                    try
                    {
                        task.Value();
                    }
                    catch (Exception e)
                    {
                        task.Key.Status = TASK_STATUS.Failed;
                        task.Key.Message = e.Message;
                        Log.Error(string.Format("Generator task failed with error: {0}", e));
                    }

                    ActiveTroubleshootingTasks--;
                    Progress = Math.Min(100, Progress + increment);
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }

                ct.ThrowIfCancellationRequested();
                Statics.GLOBAL_STATUS = STATUS.ADD_COMPRESSION;
                ActionsCompleted?.Invoke(this, EventArgs.Empty);
                compressUploadAllowed.Wait(ct);

                // The zip goes beside TargetFolder so that it does not pack itself.
                string zip = Path.Combine(Path.GetDirectoryName(ProductModel.TargetFolder),
                    string.Format("{0}_{1}_{2:yyyyMMddHHmmss}.zip", ProductModel.ProductID, Archive.CUSTOMER, DateTime.Now));
                if (Stopped(utilities.Compress(zip, ProductModel.TargetFolder, ct), CompressionCancelled))
                {
                    return;
                }

                CompressionCompleted?.Invoke(this, EventArgs.Empty);
                if (Archive.UPLOAD)
                {
                    Statics.GLOBAL_STATUS = STATUS.ADD_UPLOAD;
                    if (Stopped(Upload(zip, ct), UploadCancelled))
                    {
                        return;
                    }

                    UploadCompleted?.Invoke(this, EventArgs.Empty);
                }

                Statics.GLOBAL_STATUS = STATUS.ADD_END;
                ProcessCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                Statics.GLOBAL_STATUS = STATUS.CANCELLED;
                ProcessCancelledCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Generator failed with error: {0}", e));
                Statics.GLOBAL_STATUS = STATUS.FAILED;
                ProcessFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lets the run go on from the tasks to compression and upload.
        /// </summary>
        public void AllowCompressUpload()
        {
            compressUploadAllowed.Set();
        }

        /// <summary>
        /// Stops the run at its next step.
        /// </summary>
        public void Cancel()
        {
            Statics.GLOBAL_STATUS = STATUS.CANCELLED;
            ProcessCancelled?.Invoke(this, EventArgs.Empty);
            cancellation.Cancel();
            utilities.CompressCancel();
        }

        public bool SaveInfoXml(object obj, Type type, string targetPath)
        {
            return utilities.SaveInfoXml(obj, type, targetPath);
        }

        private static KeyValuePair<BaseTask, System.Action> Run(BaseTask task, System.Action execute)
        {
            return new KeyValuePair<BaseTask, System.Action>(task, execute);
        }

        /// <summary>
        /// Creates the class named in the configuration from the namespace of its interface.
        /// </summary>
        private static T Create<T>(string typeName)
        {
            return (T)Activator.CreateInstance(typeof(T).Assembly.GetType(typeof(T).Namespace + "." + typeName, true));
        }

        /// <summary>
        /// Uploads by HTTP when it is configured, else (or when it fails) by FTP, then by the manual FTP.
        /// An FTP entry with a scheme goes over SSL.
        /// </summary>
        private TASK_STATUS Upload(string zip, CancellationToken ct)
        {
            HTTP http = ProductModel.Upload.HTTP;
            TASK_STATUS status = TASK_STATUS.Failed;
            if (http != null)
            {
                status = string.IsNullOrEmpty(http.AltPath) ? UploadUtilities.HTTPUpload(zip, ct, http) : UploadUtilities.WebClientUpload(zip, ct, http);
            }

            foreach (FTP ftp in new[] { ProductModel.Upload.FTP, ProductModel.Upload.ManualFTP })
            {
                if (status == TASK_STATUS.Failed && ftp != null)
                {
                    status = string.IsNullOrEmpty(ftp.Scheme) ? UploadUtilities.FTPUpload(zip, ct, ftp) : UploadUtilities.FTPSUpload(zip, ct, ftp);
                }
            }

            return status;
        }

        /// <summary>
        /// Ends the run when a stage did not finish: the stage's own event when cancelled, else ProcessFailed.
        /// </summary>
        private bool Stopped(TASK_STATUS status, EventHandler cancelled)
        {
            if (status == TASK_STATUS.Done)
            {
                return false;
            }

            bool isCancelled = status == TASK_STATUS.Cancelled;
            Statics.GLOBAL_STATUS = isCancelled ? STATUS.CANCELLED : STATUS.FAILED;
            (isCancelled ? cancelled : ProcessFailed)?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
