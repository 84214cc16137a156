/*
 * Edits the archive credentials on a copy of the coordinator's settings. LaunchDialog clones the
 * current settings into PendingArchiveSettings before the window opens. OK copies the edited copy
 * back, saves it and raises Affirmed. Cancel closes without touching the live settings.
 */
using System;
using System.Windows;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {

    /// <summary>
    /// Interaction logic for FormsCredentialsDialog.xaml.
    /// </summary>
    public partial class FormsCredentialsDialog : AffirmDialogWindow, IFormsCredentialsDialog {

        //
        // fields
        public static readonly DependencyProperty PendingArchiveSettingsProperty = DependencyProperty.Register(
            "PendingArchiveSettings", typeof(ArchiveSettings), typeof(FormsCredentialsDialog),
            new UIPropertyMetadata());


        //
        // properties
        public ArchiveSettings PendingArchiveSettings {
            get { return (ArchiveSettings)GetValue(PendingArchiveSettingsProperty); }
            set { SetValue(PendingArchiveSettingsProperty, value); }
        }


        //
        // constructors
        FormsCredentialsDialog()
            : this(null, null) {
        }
        public FormsCredentialsDialog(ArchivingCoordinator archivingCoordinator, IOwnerDialog ownerDialog)
            : base(archivingCoordinator, ownerDialog) {
            InitializeComponent();
        }


        //
        // methods
        public bool LaunchDialog() {
            return
                LaunchAffirmDialog(
                    () => {
                        // The clone is made in the pre-launch callback, so each opening starts
                        // from the currently saved settings and not from edits left by an earlier
                        // cancelled session.
                        PendingArchiveSettings = ArchivingCoordinator.ArchiveSettings.Clone();
                    });
        }


        //
        // event handlers
        #region dialog

        void formsCredentialsDialog_Loaded(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(() => {
                formsCredentialsPanel.usernameBox.Focus();
            });
        }
        void okButton_Click(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(() => {
                ArchiveSettings updatedSettings = PendingArchiveSettings;
                ArchiveSettings settings = ArchivingCoordinator.ArchiveSettings;

                // Copying into the existing settings object, rather than replacing it, means the
                // coordinator's own object receives the values. Saving before OnAffirmed means
                // Affirmed handlers find the values already persisted.
                updatedSettings.CopyTo(settings);
                settings.Save();

                OnAffirmed();
                Close();
            });
        }
        void cancelButton_Click(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(() => {
                Close();
            });
        }

        #endregion

    }

}
