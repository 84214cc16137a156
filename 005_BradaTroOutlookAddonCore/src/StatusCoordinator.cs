/*
 * Keeps one shared instance that sends a user's archive status through the client proxy of an
 * ArchivingCoordinator. Before Init has run, ResetReimport and the status-only UpdateStatus return
 * without doing anything; after it has run, further Init calls are ignored. Status saves are
 * queued as background tasks, while ResetReimport calls the client synchronously and traces any
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace BradaTro.Outlook.Addon.Core
{
    public class StatusCoordinator
    {
        private const string traceCat = "Outlook.AddOn.ArchiveAssistant.StatusCoordinator";

        private ArchivingCoordinator archivingCoordinator;
        private bool isInitialized = false;
        public bool IsInitialized { get { return isInitialized; } }

        /// <summary>
        /// Lazy builds the single instance on the first access to Instance.
        /// </summary>
        private static readonly Lazy<StatusCoordinator> lazy = new Lazy<StatusCoordinator>(() => new StatusCoordinator());
        public static StatusCoordinator Instance { get { return lazy.Value; } }

        public string Guid;
        public string DisplayName;

        public void Init(ArchivingCoordinator archivingCoordinator, string Guid, string DisplayName)
        {
            if (isInitialized) return;

            this.archivingCoordinator = archivingCoordinator;
            this.Guid = Guid;
            this.DisplayName = DisplayName;

            isInitialized = true;
        }

        private StatusCoordinator()
        {
        }

        public void ResetReimport() {
            if (!isInitialized) return;
            try {
                archivingCoordinator.ClientProxy.ResetReimport(null);
            } catch (Exception exc) {
                Trace.WriteLine(string.Format("Reset ReImport failed with {0}", exc.ToString()), traceCat);
            }
        }

        public void UpdateStatus(BradaTro.Web.Services.Base.User.ArchiveStatus status)
        {
            if (!isInitialized) return;

            // Passing TaskScheduler.Default keeps the work off whatever scheduler is current for
            // the caller. The User is built from the Guid and DisplayName given to Init.
            Task.Factory.StartNew(ErrorCatcher.Wrap(() => 
            {
                archivingCoordinator.ClientProxy.SaveUserStatus(new BradaTro.Web.Services.Base.User(this.Guid, this.DisplayName, status), null);
            }, true, "Outlook.Addon"), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// This overload has no isInitialized guard, so Init must already have set
        /// archivingCoordinator.
        /// </summary>
        public void UpdateStatus(BradaTro.Web.Services.Base.User user, bool mailboxProcessed = false, String currentStoreEntryID = null)
        {
            Task.Factory.StartNew(ErrorCatcher.Wrap(() =>
            {
                if (String.IsNullOrEmpty(currentStoreEntryID) == false)
                {
                   // WaitArchiveBackground runs inside the task, so the caller is not held up by
                   // it.
                   archivingCoordinator.WaitArchiveBackground(currentStoreEntryID);
                }

                if (ArchiveAssistantManager.GetInstance().CurrentState == ProcessState.Stopped && mailboxProcessed)
                {
                    return;
                }

                // Adds one only when mailboxProcessed is true: null becomes 1 and 3 becomes 4.
                // Otherwise the count is left unchanged.
                user.ProcessedMbxs = mailboxProcessed ? (user.ProcessedMbxs == null ? 1 : user.ProcessedMbxs + 1) : user.ProcessedMbxs;
                archivingCoordinator.ClientProxy.SaveUserStatus(user, null);
            }, true, "Outlook.Addon"), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
