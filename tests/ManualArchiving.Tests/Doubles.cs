using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;

namespace ManualArchiving.Tests
{
    /// <summary>
    /// Stands in for the WPF dialogs (006, which don't run here): each dialog answers as a user
    /// would, with the values the test gives, and the progress dialog records how the operation ended.
    /// </summary>
    public class TestDialogFactory : IDialogFactory
    {
        public ArchivingCoordinator Coordinator;
        public string FriendlyTargetPath, NewFolderName;
        public IList<string> SourceFilePaths;
        public IncludeSubfoldersResult IncludeSubfolders = IncludeSubfoldersResult.Yes;
        public string FormsUsername, FormsPassword;
        public readonly List<Exception> DialogErrors = new List<Exception>();
        public readonly List<string> Launched = new List<string>();
        public TestProgressDialog Progress;

        public void Initialize(ArchivingCoordinator archivingCoordinator) { Coordinator = archivingCoordinator; }
        public IArchiveProgressDialog CreateArchiveProgressDialog() { return Progress = new TestProgressDialog(); }
        public IArchiveToDialog CreateArchiveToDialog() { return new TestArchiveToDialog(this); }
        public bool CreateOrActivateArchiveSettingsDialog(out IArchiveSettingsDialog d) { throw new NotSupportedException(); }
        public bool CreateOrActivateAboutAddonDialog(out IAboutAddonDialog d) { throw new NotSupportedException(); }
        public INewFolderDialog CreateNewFolderDialog(IOwnerDialog ownerDialog) { throw new NotSupportedException(); }
        public IFormsCredentialsDialog CreateFormsCredentialsDialog(IOwnerDialog ownerDialog) { return new TestDialog(this, "FormsCredentials"); }
        public IIncludeSubfoldersDialog CreateIncludeSubfoldersDialog(IOwnerDialog ownerDialog) { return new TestDialog(this, "IncludeSubfolders"); }
        public ISelectFilesDialog CreateSelectFilesDialog() { return new TestDialog(this, "SelectFiles"); }
        public void Dispose() { }
    }

    public class TestDialog : IFormsCredentialsDialog, IIncludeSubfoldersDialog, ISelectFilesDialog
    {
        private readonly TestDialogFactory factory;
        private readonly string name;
        public TestDialog(TestDialogFactory factory, string name) { this.factory = factory; this.name = name; }
        public event EventHandler Affirmed;
        public event EventHandler Closed;
        public IList<string> SourceFilePaths { get { return factory.SourceFilePaths; } }

        public void Launch()
        {
            factory.Launched.Add(name);
            Affirmed?.Invoke(this, EventArgs.Empty);
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The forms credentials dialog copies what the user typed into the coordinator's settings, as the real one
        /// does (which then also saves them: that needs the password entropy the code keeps redacted, so not here).
        /// </summary>
        public bool LaunchDialog()
        {
            factory.Launched.Add(name);
            var pending = factory.Coordinator.ArchiveSettings.Clone();
            pending.FormsUsername = factory.FormsUsername;
            var password = new System.Security.SecureString();
            password.SetString(factory.FormsPassword);
            pending.FormsPassword = password;
            pending.CopyTo(factory.Coordinator.ArchiveSettings);
            return true;
        }

        IncludeSubfoldersResult IIncludeSubfoldersDialog.LaunchDialog()
        {
            factory.Launched.Add(name);
            return factory.IncludeSubfolders;
        }
    }

    /// <summary>
    /// The "archive to" dialog as its code runs it: on opening, the tree of the user's and the allowed mailboxes is
    /// read from the server into the coordinator's folder forest; the user clicks the folder named by the test's path
    /// (and makes a new folder below it when the test names one) or, when the tree holds no such folder, types the
    /// path; OK resolves it through the coordinator's mailbox manager. A refused path is shown and nothing affirmed.
    /// </summary>
    public class TestArchiveToDialog : IArchiveToDialog
    {
        private readonly TestDialogFactory factory;
        public TestArchiveToDialog(TestDialogFactory factory) { this.factory = factory; }
        public event EventHandler Affirmed;
        public event EventHandler Closed;
        public Mailbox TargetMailbox { get; private set; }
        public string TargetFolderPath { get; private set; }
        public bool RequiresInvoke() { return false; }
        public void Invoke(Action action) { action(); }
        public TResult Invoke<TResult>(Func<TResult> function) { return function(); }

        public void Launch(ArchiveWhat archiveWhat)
        {
            factory.Launched.Add("ArchiveTo " + archiveWhat);
            var manager = factory.Coordinator.MailboxManager;
            try
            {
                var currentUserMailbox = manager.GetCurrentUserMailbox(this);
                var mailboxes = new List<Mailbox> { currentUserMailbox };
                mailboxes.AddRange(manager.GetMailboxes(this).Where(mailbox => mailbox.MailboxID != currentUserMailbox.MailboxID));
                foreach (var mailbox in mailboxes)
                    manager.CurrentFolderForest.Merge(manager.GetMailboxFolders(mailbox, this));

                var path = factory.FriendlyTargetPath;
                var selected = Flatten(manager.CurrentFolderForest.Roots)
                    .FirstOrDefault(folder => string.Equals(folder.GetFriendlyFolderPath(), path, StringComparison.OrdinalIgnoreCase));
                if (selected != null && factory.NewFolderName != null)
                {
                    selected = selected.CreateChild(factory.NewFolderName, true);
                    path = selected.GetFriendlyFolderPath();
                }

                Mailbox mailboxChosen;
                string folderPath;
                manager.DetermineTargetFolder(selected, path, out mailboxChosen, out folderPath, this);
                TargetMailbox = mailboxChosen;
                TargetFolderPath = folderPath;
                manager.CurrentFriendlyFolderPath = path;
            }
            catch (Exception ex)
            {
                factory.DialogErrors.Add(ex);
                Closed?.Invoke(this, EventArgs.Empty);
                return;
            }
            Affirmed?.Invoke(this, EventArgs.Empty);
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private static IEnumerable<FolderViewModel> Flatten(IEnumerable<FolderViewModel> folders)
        {
            return folders.SelectMany(folder => new[] { folder }.Concat(Flatten(folder.Children)));
        }
    }

    /// <summary>Records the progress phases and errors; a blocking error is answered with "Stop".</summary>
    public class TestProgressDialog : IArchiveProgressDialog
    {
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        public readonly List<Exception> Errors = new List<Exception>();
        public readonly List<string> Phases = new List<string>();
        public bool Completed;
        public bool RequiresInvoke() { return false; }
        public void Invoke(Action action) { action(); }
        public TResult Invoke<TResult>(Func<TResult> function) { return function(); }
        public void Launch() { }
        public void UpdateProgress(ArchiveProgressPhase phase, double phaseProgressTotal = 0) { lock (Phases) Phases.Add(phase + " " + phaseProgressTotal); }
        public void UpdateProgress(double phaseProgressSoFar) { }
        public void ReportErrorRetrying(Exception error) { lock (Errors) Errors.Add(error); }
        public void ReportErrorBlocking(Exception error) { lock (Errors) Errors.Add(error); Done.Set(); throw new DialogClosedException(); }
        public void ReportErrorConclusive(Exception error) { lock (Errors) Errors.Add(error); Done.Set(); }
        public void SuppressError() { }
        public void Retire(bool immediateClose = false) { Completed = !immediateClose; Done.Set(); }
    }
}
