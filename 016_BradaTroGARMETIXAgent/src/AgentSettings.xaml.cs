/*
 * Runs a WPF settings window that loads the agent settings and the current user's synchronization
 * folders on a background task, then binds them to the controls on the UI thread. Folder edits are
 * held in the SyncFoldersManager and settings edits in _localSettings, and both enable the Apply
 * button. Apply and OK test the settings against the server on a background task and compare
 * mailbox IDs. If the mailbox changed, the user is asked to confirm, and ChangeUserSettings
 * performs a second save. All tasks share one CancellationTokenSource that Window_Closing cancels,
 * so later continuations skip their UI work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BradaTro.GARMETIX.Agent.Core;
using System.Diagnostics;
using System.Security;
using BradaTro.GARMETIX.Agent.Properties;
using BradaTro.GARMETIX.Agent.ShellExt;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using BradaTro.Web.Services.Base;
using System.Windows.Input;
using BradaTro.Outlook.Addon.Core;
using Settings = BradaTro.GARMETIX.Agent.Core.Settings;
namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// Interaction logic for AgentSettings.xaml
    /// </summary>
    public partial class AgentSettings : Window, IDisposable
    {
        #region Fields (6) 

        /// <summary>
        /// Category string passed to Trace.WriteLine and to DisplayGARMETIXException for this
        /// window's logging and error dialogs.
        /// </summary>
        private const string CAT = "AgentSettings";

        /// <summary>
        /// Created lazily through SyncFolders; Window_Closing sets it to null, so any later access
        /// builds a new manager.
        /// </summary>
        SyncFoldersManager _syncFolders = null;
        /// <summary>
        /// Working copy from Settings.Load; it becomes the DataContext, and its PropertyChanged
        /// enables Apply.
        /// </summary>
        Settings _localSettings = null;
        /// <summary>
        /// Holds the caller's settings and is replaced by _localSettings whenever a save runs.
        /// </summary>
        Settings _currentSettings = null;
        /// <summary>
        /// Passed to GetSyncFolders so the grid includes the default folder, which the edit, remove
        /// and toggle handlers refuse to change.
        /// </summary>
        SynchronizationFolder _defaultSyncFolder = null;
        /// <summary>
        /// Mailbox ID of the logged-in user; if it is still null or empty after loading, the folder
        /// toolbar stays disabled.
        /// </summary>
        string _userGuid = null;
        /// <summary>
        /// Copied from tokenSource before each background task; the lambdas and continuations check
        /// it to discard results once the window is closing.
        /// </summary>
        CancellationToken token;
        /// <summary>
        /// The only source for the window's lifetime and never recreated, so once Window_Closing
        /// cancels it every later task sees cancellation.
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Makes a second Dispose call return without disposing tokenSource again.
        /// </summary>
        bool isDisposed;


        #endregion Fields 

        #region Properties (1) 

        /// <summary>
        /// Creates the manager on first access, which may happen on the background thread in
        /// RunBackgroundWork.
        /// </summary>
        SyncFoldersManager SyncFolders
        {
            get
            {
                if (_syncFolders == null)
                    _syncFolders = new SyncFoldersManager();

                return _syncFolders;
            }
        }

        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// Controls are filled only after the background load finishes, and mainGrid is enabled by
        /// that continuation.
        /// </summary>
        public AgentSettings(SelectedSettingsTab selectedTab, Settings settings)
        {
            _currentSettings = settings;

            // Must run before tabSettings and resyncFiles are used, because it creates and assigns
            // those elements.
            InitializeComponent();             

            // The enum value is cast to a tab index, so the enum's numeric order must match the
            // tab order in the XAML.
            tabSettings.SelectedIndex = (int)selectedTab;            

            resyncFiles.Inlines.Add(Properties.Resources.AgentSettings_Advanced_ResyncFiles);          
            // Returns at once, so the window shows before any settings or folders have arrived.
            RunBackgroundWork();
                             
        }

        #endregion Constructors 

        #region Methods (20) 

        // Public Methods (1) 

        /// <summary>
        /// Refresh the grid with the active SynchronizationFolders
        /// </summary>
        public void RefreshGrid()
        {
            try
            {
                // Clearing the source first forces the grid to rebind even when GetSyncFolders
                // returns the same collection instance.
                fldsGrid.ItemsSource = null;
                fldsGrid.ItemsSource = SyncFolders.GetSyncFolders(_defaultSyncFolder);
            }
            catch (Exception exc)
            {
                Utilities.DisplayGARMETIXException("RefreshGrid", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                     Properties.Resources.AgentSettings_Sync_InvalidSyncFolders);

                // After a failed load the toolbar is disabled so folders cannot be added or
                // changed on a list that could not be read.
                tlbSyncFlds.IsEnabled = false;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: only the managed token source is released, and only when
        /// called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
            {
                if (tokenSource != null)
                    tokenSource.Dispose();
            }

            isDisposed = true;
        }

        #endregion

        // Private Methods (19) 

        private void btnAddSyncFolder_Click(object sender, RoutedEventArgs e)
        {
            // Passing null asks the wizard for a new folder; the existing local and destination
            // folders go in as lists.
            AddSyncFolderWizard wizard = new AddSyncFolderWizard(null, this.SyncFolders.GetLocalFolders(),
                this.SyncFolders.GetDestinationFolders());
            // Owner ties the modal wizard to this window.
            wizard.Owner = this;
            bool? result = wizard.ShowDialog();

            // Only an explicit true result adds the folder; the wizard publishes it through the
            // static CurrentSyncFldDetails, which Window_Closing later clears.
            if (result == true && result != null)
            {
                SyncFolders.AddSyncFolder(AddSyncFolderWizard.CurrentSyncFldDetails);
                RefreshGrid();
                // The addition stays in the manager until SaveSyncFolders runs, so Apply is
                // enabled to mark unsaved changes.
                btnApply.IsEnabled = true;
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and casting null gives null, which
            // leads to the message at the end.
            SynchronizationFolder syncFolder = (SynchronizationFolder)fldsGrid.SelectedItem;

            if (syncFolder != null)
            {
                // The default folder is matched by its ID and is protected from removal; edit and
                // toggle apply the same check.
                if (syncFolder.ID == SyncFolders.DefaultFolderGuid)
                {
                    MessageBox.Show(Properties.Resources.AgentSettings_Sync_ModifyDefaultSyncFolder, Properties.Resources.AgentSettings_Sync_RemoveSyncFolder,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    SyncFolders.RemoveSyncFolder(syncFolder);
                    RefreshGrid();
                    btnApply.IsEnabled = true;
                }

                // Ends here so the "no folder selected" message below appears only when nothing
                // was selected.
                return;
            }

            MessageBox.Show(Properties.Resources.AgentSettings_Sync_NoSyncFolderSelected, Properties.Resources.AgentSettings_Sync_RemoveSyncFolder,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            SynchronizationFolder syncFolder = (SynchronizationFolder)fldsGrid.SelectedItem;            
            
            if (syncFolder != null)
            {
                if (syncFolder.ID == SyncFolders.DefaultFolderGuid)
                {
                    MessageBox.Show(Properties.Resources.AgentSettings_Sync_ModifyDefaultSyncFolder, Properties.Resources.AgentSettings_Sync_EditSyncFolder,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Passing the selected folder opens the wizard in edit mode for it.
                AddSyncFolderWizard wizard = new AddSyncFolderWizard(syncFolder, this.SyncFolders.GetLocalFolders(),
                    this.SyncFolders.GetDestinationFolders());
                bool? result = wizard.ShowDialog();
                if (result == true && result != null)
                {
                    // Only the local and destination folders are copied back onto the grid item;
                    // its other properties, such as Enabled, keep their values.
                    syncFolder.LocalFolder = AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder;
                    syncFolder.DestinationFolder = AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolder;
                    RefreshGrid();
                    btnApply.IsEnabled = true;
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.AgentSettings_Sync_NoSyncFolderSelected, Properties.Resources.AgentSettings_Sync_EditSyncFolder,
                      MessageBoxButton.OK, MessageBoxImage.Information);
            }            
        }

        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            SynchronizationFolder syncFolder = (SynchronizationFolder)fldsGrid.SelectedItem;

            if (syncFolder != null)
            {
                if (syncFolder.ID == SyncFolders.DefaultFolderGuid)
                {
                    MessageBox.Show(Properties.Resources.AgentSettings_Sync_ModifyDefaultSyncFolder, Properties.Resources.AgentSettings_Sync_ToggleSyncFolder,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Flips Enabled on the item in memory; nothing is saved until Apply or OK.
                    syncFolder.Enabled = syncFolder.Enabled ? false : true;
                    RefreshGrid();
                    btnApply.IsEnabled = true;
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.AgentSettings_Sync_NoSyncFolderSelected, Properties.Resources.AgentSettings_Sync_ToggleSyncFolder,
                      MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Hides the overflow part and clears the border margin by looking up named parts of the
        /// toolbar template; if a template lacks a part, FindName returns null and that step is
        /// skipped.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;

            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;

            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;

            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }            
        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // apply is true, so after a successful save the window stays open and the grid
                // refreshes.
                SaveAgentSettings(true);
            }
            catch (Exception exc)
            {
                Utilities.DisplayGARMETIXException("ApplySettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                    Properties.Resources.AgentSettings_ProblemSave);
            }         
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no pending change OK just closes; otherwise it saves with apply false, and
                // ChangeSettingsUI closes the window on success.
                if (btnApply.IsEnabled)
                    SaveAgentSettings(false);                    
                else
                    this.Close();
            }
            catch (Exception exc)
            {
                Utilities.DisplayGARMETIXException("OKSettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                   Properties.Resources.AgentSettings_ProblemSave);
            }         
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(); 
        }

        /// <summary>
        /// Unsubscribes from the settings object so it no longer calls back into this window, then
        /// drops references and signals cancellation.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_localSettings != null)
            {
                _localSettings.PropertyChanged -= settings_PropertyChanged;
                _localSettings = null;
            }

            _currentSettings = null;
            
            this.DataContext = null;
            _syncFolders = null;

            // Cancelling does not stop a task that is already running; it only makes the lambdas
            // and continuations skip error recording and UI updates.
            tokenSource.Cancel();
            // The wizard result is static, so it is cleared here so the next wizard does not start
            // from this window's data.
            AddSyncFolderWizard.CurrentSyncFldDetails = null;
        }
       

        /// <summary>
        /// The null check covers a Checked event that fires before txtCustomServer has been
        /// created.
        /// </summary>
        private void rbGrpServer_Checked(object sender, RoutedEventArgs e)
        {
            if (txtCustomServer != null)
            {
                if (rbDefault.IsChecked.Value)
                    txtCustomServer.IsEnabled = false;
                else
                    txtCustomServer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the SecurePassword into the settings by hand because PasswordBox has no bindable
        /// password property.
        /// </summary>
        private void boxPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pwd = (PasswordBox)e.Source;
            _localSettings.FormsPassword = pwd.SecurePassword;
        }


        /// <summary>
        /// Any settings change enables Apply; a new username also empties the password box, and
        /// through PasswordChanged it also clears FormsPassword.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {     
            if (e.PropertyName == "FormsUsername")
                boxPwd.Clear();
           
            btnApply.IsEnabled = true;           
        }

        /// <summary>
        /// The credential fields are editable only while the custom checkbox is checked.
        /// </summary>
        private void chkCustom_Checked(object sender, RoutedEventArgs e)
        {
            if (chkCustom.IsChecked.Value)
            {
                txtUsername.IsEnabled = true;
                boxPwd.IsEnabled = true;                
            }
            else
            {
                txtUsername.IsEnabled = false;
                boxPwd.IsEnabled = false;               
            }            
        }

        private void resyncFiles_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes starts the reset; No and Cancel leave everything unchanged.
            if (MessageBox.Show(Properties.Resources.AgentSettings_Advanced_ResyncWarning, Properties.Resources.MainAgent_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning)
                == MessageBoxResult.Yes)
            {
                // ResetState runs off the UI thread; a failure is only traced, and the user gets
                // no message.
                Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            AgentManager.SynchronizationManager.ResetState();
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("error: ResyncFiles: " + exc.Message, CAT);
                        }
                    } 
                    );
            }       
        }

        /// <summary>
        /// Performs all the required methods in the background in order to minimize network calls
        /// </summary>
        private void RunBackgroundWork()
        {
            // The wait cursor stays on until the continuation clears it, whatever the outcome.
            Mouse.OverrideCursor = Cursors.Wait;

            token = tokenSource.Token;

            // Captured by both lambdas: written on the background thread and read in the
            // continuation after the task has finished.
            GARMETIXAgentException exc = null;

            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        // The handler is attached on the background thread; later property changes
                        // made through bindings raise it on the UI thread.
                        _localSettings = Settings.Load(null);
                        _localSettings.PropertyChanged += settings_PropertyChanged;
                      
                        // If this call throws, _userGuid stays null and the later steps are
                        // skipped, so the continuation disables the toolbar.
                        _userGuid = AgentManager.FoldersManager.GetCurrentUserMailbox().MailboxID;
                        SyncFolders.GetSyncFoldersOfCurrentUser(_userGuid);
                        _defaultSyncFolder = AgentManager.FoldersManager.GetDefaultSynchronizationFolder();
                    }
                    catch (GARMETIXAgentException e)
                    {
                        // Agent exceptions are kept for display only while the window is open; any
                        // other exception is only traced, and the continuation shows whatever was
                        // loaded.
                        if (!token.IsCancellationRequested)
                        {
                            exc = e;
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("RunBackgroundWork(): " + e.Message, CAT);
                    }
                },
                token).ContinueWith(x =>
                    {
                        // The cursor is reset before the cancellation check so that a closed
                        // window does not leave the wait cursor in place.
                        Mouse.OverrideCursor = null;
                        if (!token.IsCancellationRequested)
                        {
                            if (exc != null)
                                Utilities.DisplayGARMETIXException("RunBackgroundWork", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                                    "");                            

                            //Set the UI
                            PopulateSettings();                            
                            // Fills the grid directly rather than through RefreshGrid.
                            fldsGrid.ItemsSource = SyncFolders.GetSyncFolders(_defaultSyncFolder);

                            // The form becomes usable only here, after the load has finished.
                            mainGrid.IsEnabled = true;
                            //if the user is not logged in, then disable the toolbar
                            if (string.IsNullOrEmpty(_userGuid))
                                tlbSyncFlds.IsEnabled = false;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext()
                );
        }

        /// <summary>
        /// Populate the settings
        /// </summary>
        private void PopulateSettings()
        {
            try
            {
                // Setting Password raises PasswordChanged, which writes the same password back
                // into _localSettings.
                boxPwd.Password = _localSettings.FormsPassword.ToUnsecureString();

                //username password enable
                if (!chkCustom.IsChecked.Value)
                {
                    txtUsername.IsEnabled = false;
                    boxPwd.IsEnabled = false;
                }

                // Default text shown for the server; it is replaced by ServerAddressCustom only
                // when the custom option is selected.
                txtCustomServer.Text = "http://localhost/Archiver";
                if (rbCustom.IsChecked.Value)
                {
                    txtCustomServer.IsEnabled = true;
                    txtCustomServer.Text = _localSettings.ServerAddressCustom;
                }

                // Apply is disabled after the password write above, so changes made while filling
                // the form are not counted as user edits.
                btnApply.IsEnabled = false;      

                this.DataContext = _localSettings;

                
            }
            catch (Exception exc)
            {
                Trace.WriteLine("error: PopulateSettings()" + exc.Message, CAT);
            }
        }

        /// <summary>
        /// apply true keeps the window open after saving (Apply); false closes it on success (OK).
        /// </summary>
        private void SaveAgentSettings(bool apply)
        {
            try
            {              
                // Captured on the UI thread so both this continuation and the one in
                // ChangeUserSettings can update controls.
                TaskScheduler m_syncContextTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                // Taken again from the same source; if the window has already been cancelled, the
                // token stays cancelled.
                token = tokenSource.Token;
                
                //UI stuff    
                mainGrid.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                bool savedSettings = false;
                System.Exception exc = null;
                bool changeUser = false;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A failure to read the current mailbox is swallowed; null then means
                        // there is no previous user and the comparison is skipped.
                        Mailbox currentUser = null;
                        try {
                             currentUser = AgentManager.FoldersManager.GetCurrentUserMailbox();
                        }
                        catch (Exception){}
                       
                        // Asks the server which mailbox the edited settings resolve to, before
                        // anything is saved.
                        Mailbox newUser = AgentManager.ClientCacheContainer.Client.TestSettings(_localSettings);

                        // Example: current ID "A" and new ID "A" saves in place; new ID "B" sets
                        // changeUser, saves nothing, and leads to the confirmation prompt.
                        if (currentUser == null || newUser.MailboxID == currentUser.MailboxID)
                        {
                            // From here _currentSettings and _localSettings refer to the same
                            // object.
                            _currentSettings = _localSettings;
                            savedSettings = _currentSettings.Save(null);
                            if (savedSettings)
                            {
                                _userGuid = AgentManager.FoldersManager.GetCurrentUserMailbox().MailboxID;
                                // With no previous user the folder list is fetched for the new
                                // mailbox ID before SaveSyncFolders runs.
                                if (currentUser == null)
                                    SyncFolders.GetSyncFoldersOfCurrentUser(_userGuid);

                                _defaultSyncFolder = AgentManager.FoldersManager.GetDefaultSynchronizationFolder();
                                // savedSettings ends true only when both the settings and the
                                // folders were saved.
                                savedSettings = SyncFolders.SaveSyncFolders(_userGuid);
                            }
                        }
                        else
                            changeUser = true;

                        // Uses its own trace category rather than CAT.
                        Trace.WriteLine("Change User: " + changeUser, "SaveSettings");

                        
                    }
                    catch (GARMETIXAgentException e)
                    {
                        // Both exception types are recorded; the continuation picks the error
                        // message by type.
                        if (!token.IsCancellationRequested)
                        {
                            exc = e;
                        }
                    }
                    catch (Exception e)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            exc = e;
                        }
                    }
                },
                token).ContinueWith(x =>
                {


                    // Closing cancels the token. The continuation still runs, but it then skips
                    // all UI work on the closing window apart from restoring the cursor.
                    if (token.IsCancellationRequested)
                        Mouse.OverrideCursor = null;
                    if (!token.IsCancellationRequested)
                    {
                        if (exc != null)
                    {
                        // Agent exceptions are shown with empty extra text; any other exception
                        // adds the "settings not saved" text.
                        if (exc is GARMETIXAgentException)
                            Utilities.DisplayGARMETIXException("SaveConnectionSettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                                "");
                        else
                            Utilities.DisplayGARMETIXException("SaveConnectionSettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                            Properties.Resources.AgentSettings_Sync_SettingsNotSaved);
                    }

                    // Yes runs a second save for the new user; any other answer restores the form
                    // and cursor without saving.
                    if (changeUser)
                    {
                        if (MessageBox.Show(Properties.Resources.AgentSettings_UsernameChanged, Properties.Resources.MainAgent_Settings,
                           MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            ChangeUserSettings(savedSettings, exc, apply, m_syncContextTaskScheduler);
                        }
                        else
                        {
                            mainGrid.IsEnabled = true;
                            Mouse.OverrideCursor = null;
                        }

                        
                    }
                    else
                    {
                        // Handles the same-user path and also runs after an error shown above.
                        ChangeSettingsUI(savedSettings, exc, apply);
                    }
                    }
                    
                }, m_syncContextTaskScheduler);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("error:SaveAgentSettings(): " + exc.Message, CAT);
            }

            
        }

        /// <summary>
        /// Results: saved with apply disables Apply, refreshes the grid and re-enables the toolbar;
        /// not saved with no exception shows a warning and keeps the window open; OK with no
        /// exception closes. Example: OK with savedSettings true and exc null fails the first two
        /// tests and closes.
        /// </summary>
        private void ChangeSettingsUI(bool savedSettings, System.Exception exc, bool apply)
        {
            try
            {
                mainGrid.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (savedSettings && apply)
                {
                    btnApply.IsEnabled = false;
                    RefreshGrid();
                    tlbSyncFlds.IsEnabled = true;
                }

                //if operation unsuccessful, display message and leave the window open
                else if (!savedSettings && exc == null)
                {
                    MessageBox.Show(Properties.Resources.AgentSettings_ProblemSave, Properties.Resources.AgentSettings_Title,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (!apply && exc == null)
                {
                    Close();
                }
            }
            catch (Exception exc2)
            {
                Trace.WriteLine("error: ChangeSettingsUI: " + exc2.Message, CAT);
            }
        }

        /// <summary>
        /// Saves the edited settings with no mailbox comparison, then reloads and saves the folders
        /// under the new mailbox ID.
        /// </summary>
        private void ChangeUserSettings(bool savedSettings, System.Exception exc, bool apply, TaskScheduler m_syncContextTaskScheduler)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {

                        _currentSettings = _localSettings;
                        // The captured parameter is overwritten here, so the incoming
                        // savedSettings value is not used.
                        savedSettings = _localSettings.Save(null);
                        _userGuid = AgentManager.FoldersManager.GetCurrentUserMailbox().MailboxID;                        
                        // The folder list is fetched for the new mailbox ID even if Save returned
                        // false, but it is saved only when Save succeeded.
                        SyncFolders.GetSyncFoldersOfCurrentUser(_userGuid);

                        _defaultSyncFolder = AgentManager.FoldersManager.GetDefaultSynchronizationFolder();
                        if (savedSettings)
                            savedSettings = SyncFolders.SaveSyncFolders(_userGuid);
                    }
                    catch (GARMETIXAgentException e)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            exc = e;
                        }
                    }
                    catch (Exception e)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            exc = e;
                        }
                    }
                },
                token).ContinueWith(x =>
                {
                    // After the window has closed, no error is shown and the UI is left unchanged.
                    if (!token.IsCancellationRequested)
                    {
                        if (exc != null)
                        {
                            if (exc is GARMETIXAgentException)
                                Utilities.DisplayGARMETIXException("SaveConnectionSettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                                    "");
                            else
                                Utilities.DisplayGARMETIXException("SaveConnectionSettings", exc, CAT, Properties.Resources.MainAgent_Settings, System.Windows.MessageBoxImage.Error,
                                Properties.Resources.AgentSettings_Sync_SettingsNotSaved);
                        }

                        // Reuses the same outcome rules as the same-user path, which also restore
                        // the form and cursor.
                        ChangeSettingsUI(savedSettings, exc, apply);
                    }

                }, m_syncContextTaskScheduler);
            }
            catch (Exception exc2)
            {
                System.Diagnostics.Trace.WriteLine("error:ChangeUserSettings(): " + exc2.Message, CAT);
            }


        }


        #endregion Methods 
    }
}
