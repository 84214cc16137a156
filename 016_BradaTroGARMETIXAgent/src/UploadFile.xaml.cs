/*
 * Runs the upload on a pool thread while the window shows the current file and a progress bar,
 * then closes. The destination is resolved once, before the loop. If that fails, there is no
 * uploader, and each file is still recorded with Error status. Activity collects one entry per
 * file, in the order given, to be read after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.FileUploading;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// Uploads the files sent from Explorer's context menu to destinationFolder ("Files|Archive Files") of the
    /// mailbox, one activity item per file, and closes itself when done.
    /// </summary>
    public partial class UploadFile : Window
    {
        private const string CAT = "UploadFile";

        public List<ActivityInformationDataItem> Activity { get; private set; }

        public UploadFile(List<string> files, string emailAddress, string destinationFolder)
        {
            InitializeComponent();
            Activity = new List<ActivityInformationDataItem>();
            prgBar.Maximum = files.Count;
            // Close is scheduled on the synchronization context captured here, so the constructor
            // must run on the UI thread. Close runs whether Upload finished or threw.
            Task.Factory.StartNew(() => Upload(files, emailAddress, destinationFolder))
                .ContinueWith(x => Close(), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Upload(List<string> files, string emailAddress, string destinationFolder)
        {
            FileUpload uploader = null;
            string serverPath = null;
            try
            {
                IClientWrapper client = AgentManager.ClientCacheContainer.Client;
                var mailbox = AgentManager.FoldersManager.GetUserMailbox(emailAddress);
                // The server path is the path and its formal form joined by a tab, as the synchronization sends it.
                var folder = new SyncFolder(mailbox, null, destinationFolder, null, client.GetFolderStructureForMailbox(mailbox.MailboxID));
                // For "Files|Archive Files" this gives "Files|Archive Files", then a tab, then the
                // folder's formal path.
                serverPath = string.Format("{0}\t{1}", destinationFolder, folder.BradaTroFormalPath);
                uploader = new FileUpload(client);
            }
            catch (Exception ex)
            {
                // Every file is then reported as not uploaded.
                Trace.WriteLine("error: upload destination: " + ex.Message, CAT);
            }
            foreach (string file in files)
            {
                // Controls belong to the UI thread, so each update is posted to the Dispatcher
                // instead of being set from this pool thread.
                Dispatcher.BeginInvoke(new Action(() => txtFile.Text = file));
                // Each item starts as a failure and becomes Info only after a successful upload.
                // Its DestinationFolder shows "Files|Archive Files" as "Files\Archive Files".
                var item = new ActivityInformationDataItem
                {
                    DateTimeActivity = DateTime.Now,
                    DestinationFolder = destinationFolder.Replace('|', '\\'),
                    MailboxActivity = emailAddress,
                    ItemName = Path.GetFileName(file),
                    Status = ActivityInformationStatus.Error,
                    MessageActivity = string.Format(Properties.Resources.UploadFile_NotUploaded, file)
                };
                try
                {
                    string hash = null;
                    ComputeFileHashResult hashResult;
                    // A false return, a null uploader or an exception all leave the item marked as
                    // an error.
                    if (uploader != null && uploader.Upload(file, emailAddress, serverPath, File.GetLastWriteTime(file), ref hash, out hashResult))
                    {
                        item.Status = ActivityInformationStatus.Info;
                        item.MessageActivity = string.Format(Properties.Resources.UploadFile_Uploaded, file);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: upload of " + file + ": " + ex.Message, CAT);
                }
                // The list is filled from the pool thread, so it is complete only once the task
                // has ended, which is when Close runs.
                Activity.Add(item);
                Dispatcher.BeginInvoke(new Action(() => prgBar.Value++));
            }
        }
    }
}
