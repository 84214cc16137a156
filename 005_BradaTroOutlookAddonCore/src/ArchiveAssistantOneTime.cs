/*
 * Runs a single archival pass through the base class and reports in-progress and completed states
 * to the server through StatusCoordinator. On completion it saves CompletedOneTime locally, which
 * makes the manager's next start exit instead of running again.
 */
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantOneTime : ArchiveAssistantBase
    {
        protected ArchiveAssistantOneTime(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager) : 
            base(archivingCoordinator, archiveAssistantManager)
        {
            
        }

        public static ArchiveAssistantOneTime CreateInstance(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager)
        {
            ArchiveAssistantOneTime archiveAssistant = new ArchiveAssistantOneTime(archivingCoordinator, archiveAssistantManager);
            archiveAssistant.Initialize();

            return archiveAssistant;
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Saved immediately so the completed state is still there when the manager next reads the
        /// settings.
        /// </summary>
        protected override void SetLocalCompletion()
        {
            Properties.Settings.Default.ArchiveAssistantState = ArchiveAssistantState.CompletedOneTime;
            Properties.Settings.Default.Save();
        }

        protected override void SetServerCompletion(BradaTro.Web.Services.Base.User userStatus)
        {
            System.Diagnostics.Trace.WriteLine("Setting status to completed one time", traceCat);
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.CompletedOneTime;
            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }

        protected override void SetServerStartStatus(ArchiveAssistantInitData initData, 
            BradaTro.Web.Services.Base.User userStatus)
        {
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.InProgressOneTime;
            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }

    }
}
