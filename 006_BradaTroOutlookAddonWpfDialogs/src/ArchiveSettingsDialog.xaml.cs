/*
 * A WPF dialog that edits a copy of the archiving coordinator's settings and writes that copy back
 * to the live settings on OK or Apply. Launch clones the live settings, turns off the
 * retroactive-deletion flag, subscribes to the copy's change notifications, sets the radio buttons
 * from the copy and then calls the base Launch. The radio button handlers write the chosen policy
 * or server mode into the copy, and each PropertyChanged raised by the copy sets
 * HasPendingChanges. Affirm runs a validation step and then an apply step through asyncPanel; the
 * apply step saves the settings, can start a background retroactive update and closes the dialog
 * for OK.
 */
namespace BradaTro.Outlook.Addon.WpfDialogs
{
    using System.Windows;
    using System.ComponentModel;
    using BradaTro.Outlook.Addon.Core;

    
    public partial class ArchiveSettingsDialog : AffirmDialogWindow, IArchiveSettingsDialog, System.Windows.Markup.IComponentConnector
    {
        
        /// <summary>
        /// Holds the editable copy made in Launch; Cancel closes without copying it back, which
        /// discards the edits.
        /// </summary>
        public static readonly DependencyProperty PendingArchiveSettingsProperty = DependencyProperty.Register("PendingArchiveSettings", typeof(ArchiveSettings), typeof(ArchiveSettingsDialog), new UIPropertyMetadata());
        
        /// <summary>
        /// Starts as false, the default for bool. It is set to true by any change notification from
        /// the pending copy and back to false only after a successful apply.
        /// </summary>
        public static readonly DependencyProperty HasPendingChangesProperty = DependencyProperty.Register("HasPendingChanges", typeof(bool), typeof(ArchiveSettingsDialog), new UIPropertyMetadata());
        
        public ArchiveSettings PendingArchiveSettings
        {
            get
            {
                return ((ArchiveSettings)(this.GetValue(ArchiveSettingsDialog.PendingArchiveSettingsProperty)));
            }
            set
            {
                this.SetValue(ArchiveSettingsDialog.PendingArchiveSettingsProperty, value);
            }
        }
        
        public bool HasPendingChanges
        {
            get
            {
                return ((bool)(this.GetValue(ArchiveSettingsDialog.HasPendingChangesProperty)));
            }
            set
            {
                this.SetValue(ArchiveSettingsDialog.HasPendingChangesProperty, value);
            }
        }
        
        /// <summary>
        /// Chains to the public constructor with a null coordinator.
        /// </summary>
        private ArchiveSettingsDialog() : 
                this(null)
        {
        }
        
        public ArchiveSettingsDialog(ArchivingCoordinator archivingCoordinator) : 
                base(archivingCoordinator)
        {
            InitializeComponent();
        }
        
        public override void Launch()
        {
            // A clone is used so that edits leave the live settings untouched until Affirm copies
            // them back.
            this.PendingArchiveSettings = ArchivingCoordinator.ArchiveSettings.Clone();
            // Each time the dialog opens, the retroactive option starts off, whatever value was
            // saved.
            this.PendingArchiveSettings.LocalDeletionApplyRetroactively = false;
            // Subscribing after the clone and the flag reset keeps those first assignments from
            // raising the dirty flag. Checking the radio buttons below fires their Checked
            // handlers, which assign to this copy while it is already subscribed.
            this.PendingArchiveSettings.PropertyChanged += pendingArchiveSettings_PropertyChanged;

            // Maps the stored policy to one radio button. A value outside these three cases leaves
            // all three email buttons unchecked.
            switch (this.PendingArchiveSettings.LocalDeletionPolicyEmails.DeletionPolicy)
            {
                case DeletionPolicies.DeleteNever:
                    this.localDeleteNeverRadioButton.IsChecked = true;
                    break;
                case DeletionPolicies.DeleteImmediately:
                    this.localDeleteImmediatelyRadioButton.IsChecked = true;
                    break;
                case DeletionPolicies.DeleteAfterDays:
                    this.localDeleteAfterDaysRadioButton.IsChecked = true;
                    break;
            }
            
            switch (this.PendingArchiveSettings.LocalDeletionPolicyCalendar.DeletionPolicy)
            {
                case DeletionPolicies.DeleteNever:
                    this.localDeleteNeverRadioButtonCalendar.IsChecked = true;
                    break;
                case DeletionPolicies.DeleteImmediately:
                    this.localDeleteImmediatelyRadioButtonCalendar.IsChecked = true;
                    break;
                case DeletionPolicies.DeleteAfterDays:
                    this.localDeleteAfterDaysRadioButtonCalendar.IsChecked = true;
                    break;
            }

            // Exactly one of the two server address buttons is checked, so the pending copy's flag
            // is mirrored in the UI.
            if (this.PendingArchiveSettings.UseServerAddressGpo)
            {
                this.serverAddressGpoRadioButton.IsChecked = true;
            }
            else
            {
                this.serverAddressCustomRadioButton.IsChecked = true;
            }
            
            // Called last, after the controls already reflect the pending copy.
            base.Launch();
        }
        
        /// <summary>
        /// Does nothing unless the retroactive flag is set. Both policies are read into locals
        /// before the task starts, so the task uses the values as they were at apply time. It is
        /// started as a long-running task on the default scheduler, and the dialog does not wait
        /// for it.
        /// </summary>
        private void ApplyLocalDeletionRetroactively(ArchiveSettings newSettings, ArchiveSettings oldSettings)
        {
            if (newSettings.LocalDeletionApplyRetroactively)
            {
                LocalDeletionPolicy localDeletionPolicyEmails = newSettings.LocalDeletionPolicyEmails;
                LocalDeletionPolicy localDeletionPolicyCalendar = newSettings.LocalDeletionPolicyCalendar;
                System.Threading.Tasks.Task.Factory.StartNew(ErrorCatcher.Wrap(() =>
                    {
                        UpdateFlags updateFlags = UpdateFlags.CreateInstance(localDeletionPolicyEmails, localDeletionPolicyCalendar);
                        updateFlags.Start(this.ArchivingCoordinator);
                    }, true, "Outlook.Addon"), 
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.LongRunning,
                    System.Threading.Tasks.TaskScheduler.Default);
            }
        }
        
        /// <summary>
        /// newSettings refers to the pending copy itself, not a clone. After Apply the dialog keeps
        /// editing the same object. The OK and Apply button containers are passed to asyncPanel
        /// together with the two steps.
        /// </summary>
        private void Affirm(bool shouldClose)
        {
            ArchiveSettings newSettings = this.PendingArchiveSettings;
            this.asyncPanel.ExecuteAsync(
                () =>
                    {
                        // At least one authentication mode must stay enabled. For example, with
                        // Windows and forms authentication both off, this step throws.
                        if (!newSettings.AllowWindowsAuthentication && !newSettings.AllowFormsAuthentication)
                        {
                            throw new AuthenticationModeNoneAllowedException();
                        }
                    }, 
                () =>
                    {
                        ArchiveSettings oldSettings = this.ArchivingCoordinator.ArchiveSettings;
                        // Copies into the coordinator's existing instance instead of replacing it,
                        // so that object keeps its identity and receives the new values before
                        // Save persists them.
                        newSettings.CopyTo(oldSettings);
                        oldSettings.Save();
                        // Cleared only after Save returns, so a Save that throws leaves the dialog
                        // marked as changed.
                        this.HasPendingChanges = false;
                        
                        // Runs after the save so the background update starts only once the new
                        // settings are stored.
                        this.ApplyLocalDeletionRetroactively(newSettings, oldSettings);
                        this.OnAffirmed();

                        // Apply passes false and keeps the dialog open for further edits. OK
                        // passes true.
                        if (shouldClose)
                        {
                            this.Close();
                        }
                    }, 
                new System.Windows.Controls.Panel[] { this.okButtonContainer, this.applyButtonContainer });
        }

        /// <summary>
        /// OK and Apply differ only in whether Affirm closes the dialog afterwards.
        /// </summary>
        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.Affirm(true);
                }, "Outlook.Addon");
        }

        private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.Close();
                }, "Outlook.Addon");
        }

        private void applyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.Affirm(false);
                }, "Outlook.Addon");
        }

        /// <summary>
        /// Each handler assigns a new policy object instead of changing the existing one, and it
        /// carries over the current DeleteAfter. For example, a day count of 30 survives a switch
        /// to Never and back to after-days.
        /// </summary>
        private void localDeleteNeverRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.PendingArchiveSettings.LocalDeletionPolicyEmails = new LocalDeletionPolicy
                        {
                            DeletionPolicy = DeletionPolicies.DeleteNever,
                            DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyEmails.DeleteAfter
                        };
                }, "Outlook.Addon");
        }

        private void localDeleteImmediatelyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.PendingArchiveSettings.LocalDeletionPolicyEmails = new LocalDeletionPolicy
                        {
                            DeletionPolicy = DeletionPolicies.DeleteImmediately,
                            DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyEmails.DeleteAfter
                        };
                }, "Outlook.Addon");
        }

        private void localDeleteAfterDaysRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.PendingArchiveSettings.LocalDeletionPolicyEmails = new LocalDeletionPolicy
                        {
                            DeletionPolicy = DeletionPolicies.DeleteAfterDays,
                            DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyEmails.DeleteAfter
                        };
                }, "Outlook.Addon");
        }

        /// <summary>
        /// The calendar handlers follow the same pattern on the calendar policy, independently of
        /// the email policy.
        /// </summary>
        private void localDeleteNeverRadioButtonCalendar_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.PendingArchiveSettings.LocalDeletionPolicyCalendar = new LocalDeletionPolicy
                    {
                        DeletionPolicy = DeletionPolicies.DeleteNever,
                        DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyCalendar.DeleteAfter
                    };
            }, "Outlook.Addon");
        }

        private void localDeleteImmediatelyRadioButtonCalendar_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.PendingArchiveSettings.LocalDeletionPolicyCalendar = new LocalDeletionPolicy
                    {
                        DeletionPolicy = DeletionPolicies.DeleteImmediately,
                        DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyCalendar.DeleteAfter
                    };
            }, "Outlook.Addon");
        }

        private void localDeleteAfterDaysRadioButtonCalendar_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.PendingArchiveSettings.LocalDeletionPolicyCalendar = new LocalDeletionPolicy
                    {
                        DeletionPolicy = DeletionPolicies.DeleteAfterDays,
                        DeleteAfter = this.PendingArchiveSettings.LocalDeletionPolicyCalendar.DeleteAfter
                    };
            }, "Outlook.Addon");
        }

        /// <summary>
        /// Selects the server address from group policy; the custom button below clears the same
        /// flag.
        /// </summary>
        private void serverAddressGpoRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.PendingArchiveSettings.UseServerAddressGpo = true;
                }, "Outlook.Addon");
        }

        private void serverAddressCustomRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.PendingArchiveSettings.UseServerAddressGpo = false;
                }, "Outlook.Addon");
        }

        /// <summary>
        /// Fires on any property of the pending copy without checking which one, so a value changed
        /// back to its original still counts as a pending change.
        /// </summary>
        private void pendingArchiveSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
                {
                    this.HasPendingChanges = true;
                }, "Outlook.Addon");
        }
    }
}
