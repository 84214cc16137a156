using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WpfDialogs.Properties;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Interaction logic for ArchiveToDialog.xaml. The target is picked in the coordinator's
    /// folder tree or typed as a friendly path (mailbox e-mail, then folders, separated by
    /// backslashes); the mailbox manager turns either into the target mailbox and folder path.
    /// </summary>
    public partial class ArchiveToDialog : AffirmDialogWindow, IArchiveToDialog
    {
        private static readonly IDictionary<ArchiveWhat, string> Titles = new Dictionary<ArchiveWhat, string>
        {
            { ArchiveWhat.Items,  DialogResources.ArchiveToDialog_Title_Items  },
            { ArchiveWhat.Folder, DialogResources.ArchiveToDialog_Title_Folder },
            { ArchiveWhat.Files,  DialogResources.ArchiveToDialog_Title_Files  },
        };

        public static readonly DependencyProperty FolderForestProperty = DependencyProperty.Register("FolderForest", typeof(FolderForestViewModel), typeof(ArchiveToDialog), new UIPropertyMetadata());

        public static readonly DependencyProperty FriendlyFolderPathProperty = DependencyProperty.Register("FriendlyFolderPath", typeof(string), typeof(ArchiveToDialog), new UIPropertyMetadata());

        public FolderForestViewModel FolderForest
        {
            get { return (FolderForestViewModel)GetValue(FolderForestProperty); }
            set { SetValue(FolderForestProperty, value); }
        }

        public string FriendlyFolderPath
        {
            get { return (string)GetValue(FriendlyFolderPathProperty); }
            set { SetValue(FriendlyFolderPathProperty, value); }
        }

        public Mailbox TargetMailbox { get; private set; }

        public string TargetFolderPath { get; private set; }

        private MailboxManager MailboxManager
        {
            get { return this.ArchivingCoordinator.MailboxManager; }
        }

        private ArchiveToDialog() : this(null) { }

        public ArchiveToDialog(ArchivingCoordinator archivingCoordinator) : base(archivingCoordinator)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The tree and the last chosen path belong to the coordinator's mailbox manager, so they
        /// are kept from one launch to the next.
        /// </summary>
        public void Launch(ArchiveWhat archiveWhat)
        {
            this.Title = Titles[archiveWhat];
            this.FolderForest = this.MailboxManager.CurrentFolderForest;
            this.FriendlyFolderPath = this.MailboxManager.CurrentFriendlyFolderPath;
            this.Launch();
        }

        /// <summary>
        /// The current user's mailbox and the allowed mailboxes are read from the server on a pool
        /// thread; their trees are merged on the UI thread, so folders created here earlier stay.
        /// </summary>
        private void archiveToDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                var mailboxManager = this.MailboxManager;
                this.asyncPanel.ExecuteAsync(() =>
                    {
                        var currentUserMailbox = mailboxManager.GetCurrentUserMailbox(this);
                        var mailboxes = new List<Mailbox> { currentUserMailbox };
                        mailboxes.AddRange(mailboxManager.GetMailboxes(this).Where(mailbox => mailbox.MailboxID != currentUserMailbox.MailboxID));
                        return mailboxes.Select(mailbox => mailboxManager.GetMailboxFolders(mailbox, this)).ToList();
                    },
                    roots => roots.ForEach(root => this.FolderForest.Merge(root)),
                    new UIElement[] { this.okButton, this.newFolderButton });
            }, Constants.DefaultTraceCategory);
        }

        private void folderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ErrorCatcher.Execute(() =>
            {
                var folder = e.NewValue as FolderViewModel;
                if (folder != null)
                {
                    this.FriendlyFolderPath = folder.GetFriendlyFolderPath();
                }
            }, Constants.DefaultTraceCategory);
        }

        /// <summary>
        /// The new folder is added to the tree only; the server creates it when something is
        /// archived into it.
        /// </summary>
        private void newFolderButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                var parentFolder = this.folderTreeView.SelectedItem as FolderViewModel;
                if (parentFolder == null)
                {
                    return;
                }

                var dialog = this.ArchivingCoordinator.DialogFactory.CreateNewFolderDialog(this);
                dialog.ParentFolder = parentFolder;
                dialog.Affirmed += (affirmedSender, affirmedArgs) => ErrorCatcher.Execute(() =>
                {
                    var newFolder = dialog.ParentFolder.CreateChild(dialog.FolderName, true);
                    // Expanding the new folder expands its ancestors, so its tree item exists
                    // when it is selected.
                    newFolder.IsExpanded = true;
                    newFolder.IsSelected = true;
                }, Constants.DefaultTraceCategory);
                dialog.Launch();
            }, Constants.DefaultTraceCategory);
        }

        /// <summary>
        /// Resolving runs on a pool thread, as a typed mailbox may have to be looked up on the
        /// server. Affirmed is raised only once the target is known; a bad path shows its error.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                var selectedFolder = this.folderTreeView.SelectedItem as FolderViewModel;
                var friendlyFolderPath = this.FriendlyFolderPath;
                var mailboxManager = this.MailboxManager;
                this.asyncPanel.ExecuteAsync(() =>
                    {
                        Mailbox targetMailbox;
                        string targetFolderPath;
                        mailboxManager.DetermineTargetFolder(selectedFolder, friendlyFolderPath, out targetMailbox, out targetFolderPath, this);
                        this.TargetMailbox = targetMailbox;
                        this.TargetFolderPath = targetFolderPath;
                    },
                    () =>
                    {
                        mailboxManager.CurrentFriendlyFolderPath = friendlyFolderPath;
                        this.OnAffirmed();
                        this.Close();
                    },
                    new UIElement[] { this.okButton, this.newFolderButton });
            }, Constants.DefaultTraceCategory);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.Close();
            }, Constants.DefaultTraceCategory);
        }
    }
}
