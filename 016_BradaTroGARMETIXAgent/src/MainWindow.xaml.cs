/*
 * Runs the agent as a tray application whose window stays hidden until it is opened from the tray
 * icon. The constructor builds the tray menu and starts a background startup pass: version check,
 * starting synchronization, loading the saved activity history and looking up the current mailbox.
 * A continuation on the UI thread then either shuts the application down or fills the summary tab,
 * sets the archiver link and starts the pipe listener for right-click uploads. Synchronization
 * progress events, pipe messages and finished uploads all add to the shared newest-first activity
 * list under _lockObj. That list is capped at 10000 entries and saved to disk periodically and on
 * exit.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.Synchronization.Base;
using BradaTro.Web.Services.Base;
using Trace = System.Diagnostics.Trace;
using BradaTro.GARMETIX.Agent.ShellExt;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
#endregion

namespace BradaTro.GARMETIX.Agent
{
    ///<summary>
    /// The main window for the application.
    ///</summary>
    public partial class MainWindow
    {
        #region Class constructor

        /// <summary>
        /// The key is a window message id that WndProc compares against, so it is stored before the
        /// hook is added. RunBackgroundWork posts its continuation to this thread's synchronization
        /// context, so that continuation cannot run until this constructor has returned and the UI
        /// thread is free.
        /// </summary>
        public MainWindow(int key)
        {
            try
            {
                _registeredKey = key;
                InitializeComponent();

                // Startup work is started before the window is hidden and before the tray icon
                // exists. Its background part does not touch UI elements; the UI steps run in the
                // continuation.
                RunBackgroundWork();
                // The window starts hidden and is reached through the tray icon's double-click or
                // its menu.
                Hide();

                // tray icon
                Trace.WriteLine("Setting tray icon", CAT);
                // In a WinForms ContextMenu, an item with the text "-" is drawn as a separator
                // line. The groups are: open web page and window, settings, help and about, and
                // exit.
                _trayMenu = new ContextMenu();
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_OpenWebPage, OnWebPage);
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_OpenMainWindow, OnMainWindow);
                _trayMenu.MenuItems.Add("-");
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_Settings, OnSettings);
                _trayMenu.MenuItems.Add("-");
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_Help, OnHelp);
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_About, OnAbout);
                _trayMenu.MenuItems.Add("-");
                _trayMenu.MenuItems.Add(Properties.Resources.MainAgent_Exit, OnExit);

                _ni.ContextMenu = _trayMenu;
                _ni.Icon = Properties.Resources.MainIcon;
                _ni.Text = Properties.Resources.MainAgent_Title;
                _ni.Visible = true;
                // If the window is already shown, double-clicking only restores and activates it.
                // If it is hidden, the activity list is re-sorted and the summary rebuilt before
                // showing it on the summary tab.
                _ni.DoubleClick += (sender, args) =>
                                       {
                                           if (Visibility == Visibility.Visible)
                                           {
                                               WindowState = WindowState.Normal;
                                               Activate();
                                           }
                                           else
                                           {
                                               // SortActivityAndSetSummary only schedules a task
                                               // that takes this same lock itself, so this outer
                                               // lock is held just while the task is queued.
                                               lock (_lockObj)
                                               {
                                                   SortActivityAndSetSummary();
                                               }
                                               Show();
                                               mainTabControl.SelectedIndex = 0; // select the summary tab
                                               WindowState = WindowState.Normal;
                                               Activate();
                                           }
                                       };
                Trace.WriteLine("Tray icon set", CAT);

                // register for WndProc
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).EnsureHandle());
                // EnsureHandle creates the native window handle even though the window has never
                // been shown, which the message hook needs.
                source.AddHook(WndProc);
            }
            catch (GARMETIXAgentException fex)
            {
                // Agent exceptions are shown as a warning box; any other exception is only written
                // to the trace, and the constructor returns normally either way.
                Utilities.DisplayGARMETIXException(CAT, fex, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, CAT);
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Trace category used for every trace line written by this window.
        /// </summary>
        private const string CAT = "MainWindow";

        /// <summary>
        /// Created with the window and disposed in OnExit together with the tray menu.
        /// </summary>
        private readonly NotifyIcon _ni = new NotifyIcon();
        private ContextMenu _trayMenu;
        /// <summary>
        /// Registered window message id; WndProc shows the "already running" balloon when this
        /// message arrives.
        /// </summary>
        private int _registeredKey;

        /// <summary>
        /// Mailbox of the current user. It stays null if the startup lookup fails; ps_PipeMessage
        /// and Settings_SettingsSaved look it up again.
        /// </summary>
        private Mailbox _currentUser;
        /// <summary>
        /// Activity entries kept newest first. The instance is replaced by the deserialized history
        /// at startup, and writes from background threads are made under _lockObj.
        /// </summary>
        private ActivityHistory _activity = new ActivityHistory();
        /// <summary>
        /// Conflicts collected from synchronization progress. CheckConflicts prunes them, and the
        /// ResolveConflicts dialog receives this same list.
        /// </summary>
        private List<ConflictsDataItem> _conflicts = new List<ConflictsDataItem>();
        private object _lockObj = new object();

        /// <summary>
        /// On the first read, the getter fetches AgentManager.Settings and subscribes to the static
        /// SettingsSaved event. Later reads find a non-null value and do not subscribe again.
        /// Assigning null would cause one more subscription on the next read.
        /// </summary>
        private Settings _maSettings;
        public Settings MASettings
        {
            get
            {
                if (_maSettings == null)
                {
                    _maSettings = AgentManager.Settings;
                    Settings.SettingsSaved +=
                            new EventHandler(Settings_SettingsSaved);
                }
                return _maSettings;
            }
            set { _maSettings = value; }
        }
        /// <summary>
        /// Number of activity entries added since the history was last written;
        /// ReduceActivityAndAddNew saves once it exceeds 10.
        /// </summary>
        private int currentActivityCount;
        #endregion

        #region Run

        /// <summary>
        /// Called when the app is supposed to start working.
        /// </summary>
        public void Run()
        {
            Trace.WriteLine("Run >>", CAT);

            // The balloon is shown with a 2000 ms timeout. The startup work itself was already
            // started by the constructor.
            _ni.ShowBalloonTip(2000, Properties.Resources.MainAgent_Title, Properties.Resources.Common_Started, ToolTipIcon.Info);
            Trace.WriteLine("Run <<", CAT);
        }

        #endregion

        #region RunBackgroundWork

        /// <summary>
        /// Startup runs in two stages: a pool task does the blocking service calls, and a
        /// continuation on the UI context applies the results. Every failure path in the task sets
        /// shutdown and returns, so the continuation decides between closing the application and
        /// finishing setup.
        /// </summary>
        private void RunBackgroundWork()
        {

            // Written by the task and read by the continuation. The continuation only starts after
            // the task has completed, so it sees the final value.
            bool shutdown = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // check to see if UA is newer than SA
                    try
                    {
                        // Compares this agent's protocol version with the server's and reports
                        // mismatches through GARMETIXAgentException codes.
                        AgentManager.ClientCacheContainer.Client.CheckServerVersion();
                    }
                    catch (GARMETIXAgentException fex)
                    {
                        // A newer server minor version only warns and startup goes on. A major
                        // mismatch stops the agent. Any other code from the version check is ignored.
                        if (fex.Code == GARMETIXAgentErrorCode.ServiceProtocolVersionWarning || fex.Code == GARMETIXAgentErrorCode.ServiceProtocolVersionException)
                        {
                            Utilities.DisplayGARMETIXException("CheckVersion", fex, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Warning);

                            // ensure that the UA shuts down if server update is required
                            if (fex.Code == GARMETIXAgentErrorCode.ServiceProtocolVersionException)
                            {
                                // Returning here skips synchronization and history loading
                                // entirely; the continuation then calls Shutdown.
                                shutdown = true;
                                return;
                            }
                        }
                    }

                    try
                    {
                        Trace.WriteLine("Starting Synchronization", CAT);

                        // The handler is attached before Start so that progress events raised as
                        // soon as synchronization begins are not missed.
                        AgentManager.SynchronizationManager.SynchronizationProgress
                        += SynchronizationManager_SynchronizationProgress;
                        AgentManager.SynchronizationManager.Start();

                        Trace.WriteLine("Synchronization Started", CAT);
                    }
                    catch (GARMETIXAgentException fex)
                    {
                        // A failure to start synchronization is shown as an error box and ends the
                        // agent.
                        Utilities.DisplayGARMETIXException("StartSynchronization", fex, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Error);

                        // couldn't register to receive notifications,
                        // quit.
                        shutdown = true;
                        return;
                    }

                    // History loading and the mailbox lookup run under the lock because the
                    // synchronization started above may already be raising progress events that
                    // write _activity.
                    lock (_lockObj)
                    {
                        try
                        {
                            _activity = ActivityHistory.DeSerialize();
                            //need to sort activity here when the UA is opened.
                            if (_activity.AllActivity.Count > 0)
                            {
                                // The comparer swaps x and y, so the list sorts newest first: an
                                // entry from 11:00 comes before one from 10:00.
                                _activity.AllActivity.Sort((x, y) => DateTime.Compare(y.DateTimeActivity, x.DateTimeActivity));
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unreadable history is replaced on disk by an empty one and read
                            // back. If that write fails, _activity keeps its previous instance,
                            // which at startup is the empty one from the field initializer.
                            Debug.WriteLine(ex.ToString(), CAT);
                            if (ActivityHistory.Serialize(new ActivityHistory()))
                            {
                                _activity = ActivityHistory.DeSerialize();
                            }
                        }

                        try
                        {
                            // A failed lookup is only traced and leaves _currentUser null; startup
                            // continues.
                            _currentUser = AgentManager.FoldersManager.GetCurrentUserMailbox();

                        }
                        catch (GARMETIXAgentException fex)
                        {
                            Trace.WriteLine("error: Agent manager failed: " + fex.ToString(), CAT);
                        }

                    }

                    // The archiving summary is seeded from the values stored in the history file,
                    // so the summary tab shows the last known figures at startup.
                    AgentManager.ArchivingSummary = new ArchivingSummary(_activity.LastArchivingTime, _activity.DayArchiveFileCount);
                }
                catch (Exception ex)
                {
                    // Any other failure ends the agent. An agent exception wrapped as the inner
                    // exception is still shown to the user before shutdown.
                    Trace.WriteLine("RunBackgroundWork(): " + ex, CAT);

                    // this is for people where connected to VPN
                    if (ex.InnerException is GARMETIXAgentException)
                    {
                        Utilities.DisplayGARMETIXException("StartSynchronization", ex.InnerException, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Error);

                    }

                    shutdown = true;
                    return;
                }
            }).ContinueWith(x =>
            {
                // Runs on the UI thread because of FromCurrentSynchronizationContext. Because the
                // task catches every exception, this continuation runs whether startup succeeded
                // or not, and shutdown decides which branch applies.
                if (shutdown)
                {
                    Application.Current.Shutdown();
                    return;
                }
                SetSummaryInfo();
                SetArchiverUrl();

                // begin listening
                InitializeRightClick();

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Starts a named-pipe server on a fixed pipe name and routes each received list of paths
        /// to ps_PipeMessage. A failure here is only traced, so the agent keeps running without
        /// right-click uploads.
        /// </summary>
        private void InitializeRightClick()
        {
            try
            {
                var ps = new PipeServer();
                ps.Listen("LANDETRO.MA.GARMETIX.Agent");
                ps.PipeMessage += ps_PipeMessage;

                Trace.WriteLine("RightClick Enabled", CAT);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: Could not initialize right click " + ex.Message, CAT);
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Runs on whichever thread raises the progress event and does all list changes under the
        /// lock. UI work is handed to the dispatcher.
        /// </summary>
        private void SynchronizationManager_SynchronizationProgress(object sender, SynchronizationProgressEventArgs e)
        {
            lock (_lockObj)
            {
                Debug.WriteLine(e.Status.ToString());

                //if there are no updates like file modified deleted etc,
                //add empty activity to let the user know sync occured
                if (e.Status == SynchronizationStatus.NoUpdates)
                {
                    // A pass with no changes still gets an informational entry at the top of the
                    // list, so the user can see that synchronization ran.
                    _activity.AllActivity.Insert(0, new ActivityInformationDataItem
                    {
                        DateTimeActivity = DateTime.Now,
                        MessageActivity = Properties.Resources.Common_NoUpdates,
                        Status = ActivityInformationStatus.Info
                    });
                }

                if (e.Activities.Count > 0)
                {
                    // Adding the entries also trims the list to its cap and may save the history
                    // to disk.
                    ReduceActivityAndAddNew(e.Activities);
                }

                if (e.Conflicts.Count > 0)
                {
                    _conflicts.AddRange(e.Conflicts);
                }

                // The list is sorted here, and only a visible window is refreshed. A hidden one is
                // refreshed when it is reopened from the tray.
                if (e.Status == SynchronizationStatus.NoUpdates || e.Activities.Count > 0 || e.Conflicts.Count > 0)
                {
                    try
                    {
                        // A sort failure is only written to debug output, and the refresh below is
                        // still queued.
                        _activity.AllActivity.Sort((x, y) => DateTime.Compare(y.DateTimeActivity, x.DateTimeActivity));
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.ToString(), CAT);
                    }
                    // BeginInvoke queues the refresh on the UI thread without waiting, so this
                    // handler releases the lock before the grid is rebuilt. Visibility is read on
                    // the UI thread, inside the queued action.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (Visibility == Visibility.Visible)
                        {
                            SetSummaryInfo();
                        }
                    }), null);

                }
            }
        }

        /// <summary>
        /// Callers hold _lockObj, which covers the sort here. The grid rebinding and the 10000 ms
        /// warning balloon happen later on the UI thread.
        /// </summary>
        private void UpdateActivityAndShowNotification()
        {

            _activity.AllActivity.Sort((x, y) => DateTime.Compare(y.DateTimeActivity, x.DateTimeActivity));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // ItemsSource is cleared first because the same List instance is assigned again.
                // Assigning an unchanged reference would not make the grid re-read it.
                activityGrid.ItemsSource = null;
                activityGrid.ItemsSource = _activity.AllActivity;

                _ni.ShowBalloonTip(10000, Properties.Resources.UploadFile_Upload, Properties.Resources.Common_FilesCouldNotBeUploaded, ToolTipIcon.Warning);
            }), null);

        }

        /// <summary>
        /// Called from a pool thread, so the UploadFile window is created and shown through the
        /// dispatcher on the UI thread.
        /// </summary>
        private void UploadSentFiles(List<string> itemsToSend, string emailAddress, string destinationFolder)
        {
            Trace.WriteLine("UploadSentFiles >>", CAT);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                var upload = new UploadFile(itemsToSend, emailAddress, destinationFolder);
                upload.Closing += upload_Closing;
                upload.Show();
            }), null);
        }

        /// <summary>
        /// Runs on the UI thread when an upload window closes and merges that window's activity
        /// into the history. Entries with Info status drive the balloon: one such entry shows its
        /// own message, and three give the multiple-files text formatted with 3.
        /// </summary>
        private void upload_Closing(object sender, CancelEventArgs e)
        {
            var uploadWin = sender as UploadFile;
            List<ActivityInformationDataItem> activityItems = uploadWin.Activity;

            int noOfErrors = activityItems.Count(x => x.Status == ActivityInformationStatus.Info);

            if (noOfErrors == 1)
            {
                // Single cannot fail here, because the count above is exactly 1.
                var activity = activityItems.Single(s => s.Status == ActivityInformationStatus.Info);
                _ni.ShowBalloonTip(1000, Properties.Resources.UploadFile_Upload, activity.MessageActivity, ToolTipIcon.Info);
            }
            else if (noOfErrors > 1)
            {
                _ni.ShowBalloonTip(1000, Properties.Resources.UploadFile_Upload, string.Format(Properties.Resources.UploadFile_MultipleFiles, noOfErrors), ToolTipIcon.Info);
            }

            lock (_lockObj)
            {
                ReduceActivityAndAddNew(activityItems);
                // Only a visible window is refreshed immediately; a hidden one is refreshed when
                // it is next opened.
                if (Visibility == Visibility.Visible)
                {
                    SortActivityAndSetSummary();
                }
            }
        }

        /// <summary>
        /// Receives paths from the right-click pipe and processes them on a pool thread. Existing
        /// files are queued for upload, ordinary folders are expanded recursively, and special
        /// folders and missing paths become error entries in the activity list. All queued files go
        /// to one UploadFile window.
        /// </summary>
        private void ps_PipeMessage(List<string> items)
        {
            Task.Factory.StartNew(() =>
            {
                Trace.WriteLine("Processing " + Thread.CurrentThread.ManagedThreadId.ToString() + "...", CAT);

                try
                {
                    var itemsToSend = new List<string>();
                    // The destination has the form "Files|<folder>"; AddErrorsToActivity turns the
                    // '|' into a backslash for display.
                    string destinationFolder = DefaultRightClickFolder();

                    // AddErrorsToActivity and the upload both read _currentUser, so the lookup is
                    // retried here if startup did not set it. If the lookup throws an
                    // GARMETIXAgentException, a balloon is shown and nothing is uploaded.
                    if (_currentUser == null)
                    {
                        _currentUser = AgentManager.FoldersManager.GetCurrentUserMailbox();
                    }

                    // Lets the grid and balloon be refreshed once after the loop, instead of once
                    // per failing path.
                    bool isActivityUpdated = false;
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (File.Exists(items[i]))
                        {
                            itemsToSend.Add(items[i]);
                        }
                        else if (Directory.Exists(items[i]))
                        {
                            // Special folders are never expanded; each one produces a single error
                            // entry instead.
                            if (!Utilities.IsASpecialFolders(items[i]))
                            {
                                // try to process the folder:
                                try
                                {
                                    // Maps each unreadable path to its exception text. Only the
                                    // keys are used, and each one becomes its own activity entry.
                                    var errors = new Dictionary<string, string>();

                                    // Recursively process folder and add files to the list
                                    ProcessFile(items[i], itemsToSend, errors);

                                    if (errors.Count > 0)
                                    {
                                        lock (_lockObj)
                                        {
                                            foreach (var kvp in errors)
                                            {
                                                AddErrorsToActivity(destinationFolder,kvp.Key);
                                            }

                                            isActivityUpdated = true;
                                        }

                                        Trace.WriteLine(string.Format("Found {0} errors.", errors.Count), CAT);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A folder that fails outright is only traced. The loop
                                    // continues with the next path, and that folder gets no
                                    // activity entry.
                                    Trace.WriteLine(string.Format("error: Failed to process {0}. {1}", items[i], ex.ToString()), CAT);
                                }
                            }
                            else
                            {
                                lock (_lockObj)
                                {
                                    AddErrorsToActivity(destinationFolder,string.Format(Properties.Resources.UploadFile_SpecialFolder, items[i]));
                                    isActivityUpdated = true;
                                }
                            }
                        }
                        else
                        {
                            lock (_lockObj)
                            {
                                // A path that is neither an existing file nor an existing
                                // directory is recorded as deleted.
                                AddErrorsToActivity(destinationFolder, string.Format(Properties.Resources.Common_FileDeleted, items[i]));
                                isActivityUpdated = true;
                            }
                            Trace.WriteLine(string.Format("File has been deleted: {0}.", items[i]), CAT);
                        }
                    }

                    if (isActivityUpdated)
                    {
                        lock (_lockObj)
                        {
                            UpdateActivityAndShowNotification();
                        }
                    }

                    // An upload window is opened only when at least one file was collected. If
                    // every path failed, only the error entries and balloon appear.
                    if (itemsToSend.Count > 0)
                    {
                        UploadSentFiles(itemsToSend, _currentUser.MailboxEmail, destinationFolder);
                    }

                    // Traces the number of paths received against the number of files collected;
                    // for example, "2 -> 15" when one of two paths was a folder containing 14
                    // files.
                    Trace.WriteLine(items.Count + " -> " + itemsToSend.Count, CAT);
                }
                catch (GARMETIXAgentException ex)
                {
                    // Agent exceptions, including one from the mailbox lookup above, end
                    // processing of the whole batch with a warning balloon.
                    _ni.ShowBalloonTip(2000, Properties.Resources.MainAgent_Title, ex.LocalizedMessage, ToolTipIcon.Warning);
                    
                }
                catch (Exception ex)
                {
                    int threadId = Thread.CurrentThread.ManagedThreadId;
                    Trace.WriteLine(threadId + ":error = " + ex, CAT);
                }

                Trace.WriteLine("Processed " + Thread.CurrentThread.ManagedThreadId.ToString() + ".", CAT);
            });
        }

        /// <summary>
        /// Inserts an error entry at the top of the list. Callers hold _lockObj. "Files|Archive
        /// Files" is stored as "Files\Archive Files", and the mailbox comes from _currentUser.
        /// </summary>
        private void AddErrorsToActivity(string destinationFolder, string itemMessage)
        {
            _activity.AllActivity.Insert(0, new ActivityInformationDataItem
                                                 {
                                                     DateTimeActivity = DateTime.Now,
                                                     DestinationFolder = destinationFolder.Replace('|', '\\'),
                                                     MailboxActivity = _currentUser.MailboxEmail,
                                                     MessageActivity = itemMessage,
                                                     Status = ActivityInformationStatus.Error
                                                 });
        }

        /// <summary>
        /// Adds a batch at the top and trims the oldest entries from the end. For example, 9995
        /// entries plus 10 new ones make 10005, so stopAt is 5 and indexes 10000 to 10004 are
        /// removed. The counter grows before the try, so batches of 4, 4 and 4 reach 12, which
        /// exceeds 10 and triggers a save and reset.
        /// </summary>
        private void ReduceActivityAndAddNew(List<ActivityInformationDataItem> newData)
        {
            const int count = 10000;
            currentActivityCount = currentActivityCount + newData.Count;
            try
            {
                _activity.AllActivity.InsertRange(0, newData);

                if (_activity.AllActivity.Count > count)
                {
                    int stopAt = _activity.AllActivity.Count - count;
                    // Removing from the end drops the oldest entries only because the list is kept
                    // sorted newest first.
                    _activity.AllActivity.RemoveRange(_activity.AllActivity.Count - stopAt, stopAt);
                }
                if (currentActivityCount > 10)
                {
                    AddActivityToFile();
                    currentActivityCount = 0;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: Could not reduce activity: " + ex.Message, CAT);
            }
        }

        /// <summary>
        /// Adds every file under path to items, depth first. Folders that are reparse points are
        /// skipped without being read, so linked folders are not followed. An access failure on a
        /// folder records that folder in errors and stops that branch; other exceptions reach the
        /// caller.
        /// </summary>
        private void ProcessFile(string path, List<string> items, Dictionary<string, string> errors)
        {
            try
            {
                if ((File.GetAttributes(path) & FileAttributes.ReparsePoint)
                    != FileAttributes.ReparsePoint)
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    // Only this folder's own files are listed here; subfolders are handled by the
                    // recursive calls below.
                    FileInfo[] files = directory.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                    foreach (FileInfo file in files)
                    {
                        try
                        {
                            items.Add(file.FullName);
                        }
                        catch (PathTooLongException)
                        {
                            //for PathTooLongException files get the .NET fullname doesnt work
                            //so use the name which may not contain the full path including root folder
                            //get the path to avoid error later 
                            //get internal property
                            FieldInfo fullPath = typeof(FileSystemInfo)
                                                      .GetField("FullPath", BindingFlags.Instance | BindingFlags.NonPublic);
                            // Reads the non-public FullPath field of FileSystemInfo by reflection,
                            // so that the file's path can still be added when reading FullName
                            // throws PathTooLongException.
                            items.Add((string)fullPath.GetValue(file));
                        }
                        catch (Exception ex)
                        {
                            // Any other per-file failure records that file and continues with the
                            // rest of the folder.
                            errors.Add(file.FullName, ex.ToString());
                        }
                    }

                    // Iterate through nested directories (or folders)
                    string[] dirs = Directory.GetDirectories(path);
                    foreach (string dir in dirs)
                    {
                        ProcessFile(dir, items, errors);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                errors.Add(path, ex.ToString());
            }
        }

        /// <summary>
        /// The sort runs on a pool thread under the lock, and SetSummaryInfo runs afterwards on the
        /// caller's synchronization context. This method must therefore be called from the UI
        /// thread, as the tray, window and upload handlers do.
        /// </summary>
        private void SortActivityAndSetSummary()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    //need to sort activity here when the client is opened.
                    lock (_lockObj)
                    {
                        _activity.AllActivity.Sort((x, y) => DateTime.Compare(y.DateTimeActivity, x.DateTimeActivity));
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString(), CAT);
                }

            }).ContinueWith(x =>
            {
                SetSummaryInfo();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Picks the server address in priority order: the GPO address if it is enabled and not
        /// blank, then the custom address if not blank, then ServerAddress. For example, with GPO
        /// enabled but blank and the custom address blank, ServerAddress is returned.
        /// </summary>
        private string GetServerAddress()
        {
            string searchFolderStr = string.Empty;
            if (MASettings.UseServerAddressGpo)
            {
                searchFolderStr = MASettings.ServerAddressGpo;
            }
            //if GPO settings server url from, are empty or not applied fallback to
            //custom server address
            if (string.IsNullOrWhiteSpace(searchFolderStr))
            {
                if (string.IsNullOrWhiteSpace(MASettings.ServerAddressCustom))
                {
                    searchFolderStr = MASettings.ServerAddress;
                }
                else
                {
                    searchFolderStr = MASettings.ServerAddressCustom;
                }
            }

            return searchFolderStr;
        }

        /// <summary>
        /// The address text is added to the hyperlink before the Uri is built. A malformed address
        /// therefore leaves the text in place without a link and is only traced.
        /// </summary>
        private void SetArchiverUrl()
        {
            try
            {
                string searchFolderStr = GetServerAddress();

                // Inlines are appended rather than replaced, which is why Settings_SettingsSaved
                // clears them before calling this again.
                hypArchiver.Inlines.Add(searchFolderStr);
                hypArchiver.NavigateUri = new Uri(searchFolderStr);
            }
            catch (Exception)
            {
                Trace.WriteLine("Invalid Address", CAT);
            }
        }

        private void CheckConflicts()
        {
            try
            {
                // Conflicts whose "theirs" file no longer exists are dropped. The label below then
                // reflects only the conflicts that remain.
                _conflicts.RemoveAll(x => !File.Exists(x.TheirsFileName));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, CAT);
            }


            if (_conflicts.Count > 0)
            {
                lblConflicts.Content = Properties.Resources.MainAgent_Summary_ResolveConflicts;
                lblConflicts.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                lblConflicts.Content = Properties.Resources.MainAgent_Summary_NoConflicts;
                lblConflicts.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Keeps a clone of the saved settings. If there was no current user, or the mailbox id
        /// changed, the history is emptied and saved, conflicts are cleared, and the link and
        /// summary are rebuilt on the UI thread. _currentUser is updated only after that.
        /// </summary>
        private void Settings_SettingsSaved(object sender, EventArgs e)
        {
            try
            {
                MASettings = ((Settings)sender).Clone();
                // When _currentUser is null, the short-circuit skips the lookup in this condition,
                // so the mailbox is looked up once, at the end of the block.
                if (_currentUser == null || AgentManager.FoldersManager.GetCurrentUserMailbox().MailboxID != _currentUser.MailboxID)
                {
                    //current User Email has been changed
                    //clear all activity and conflicts
                    lock (_lockObj)
                    {
                        _activity.AllActivity.Clear();
                        // The emptied history is written immediately, so the previous user's
                        // entries are also gone from disk.
                        ActivityHistory.Serialize(_activity);
                        _conflicts.Clear();
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            hypArchiver.Inlines.Clear();
                            SetArchiverUrl();
                            if (Visibility == Visibility.Visible)
                            {
                                SetSummaryInfo();
                            }
                        }), null);
                    }
                    _currentUser = AgentManager.FoldersManager.GetCurrentUserMailbox();
                }
            }
            catch (GARMETIXAgentException fex)
            {
                Utilities.DisplayGARMETIXException("Settings_SettingsSaved", fex, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, CAT);
                // Failures other than agent exceptions tell the user the settings were not saved,
                // although the clone above may already have been stored.
                System.Windows.MessageBox.Show(Properties.Resources.AgentSettings_Sync_SettingsNotSaved);
            }
        }

        /// <summary>
        /// Rebuilds the summary tab on the UI thread. The warning image depends on the entry at
        /// index 0, which is the newest only while the list is sorted newest first.
        /// DateTime.MinValue as the last archiving time means nothing has been archived and is
        /// shown as not available. "G" is the general date and long time format of the current
        /// culture.
        /// </summary>
        private void SetSummaryInfo()
        {
            try
            {
                activityGrid.ItemsSource = null;
                activityGrid.ItemsSource = _activity.AllActivity;
                CheckConflicts();

                //check to see if there were any conflicts
                if (_activity.AllActivity != null && _activity.AllActivity.Count > 0)
                {
                    if (_activity.AllActivity[0].Status == ActivityInformationStatus.Conflict)
                    {
                        mainImage.Visibility = Visibility.Hidden;
                        mainImageWarn.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mainImage.Visibility = Visibility.Visible;
                        mainImageWarn.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    mainImage.Visibility = Visibility.Visible;
                    mainImageWarn.Visibility = Visibility.Hidden;
                }

                if (AgentManager.ArchivingSummary != null)
                {
                    if (AgentManager.ArchivingSummary.LastArchivingTime == DateTime.MinValue)
                    {
                        lblLastDate.Content = Properties.Resources.Common_NA;
                    }
                    else
                    {
                        lblLastDate.Content = AgentManager.ArchivingSummary.LastArchivingTime.ToString("G");
                    }

                    lblNoOfFiles.Content = AgentManager.ArchivingSummary.DayArchivedFilesCount;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: SetSummaryInfo: " + ex, CAT);
            }

        }

        /// <summary>
        /// With a blank ArchiveFolder setting, this returns "Files|Archive Files". The '|'
        /// separates the root from the folder name.
        /// </summary>
        private string DefaultRightClickFolder()
        {
            var defaultRightClickFolder = Agent.Properties.Settings.Default.ArchiveFolder;
            if (string.IsNullOrWhiteSpace(defaultRightClickFolder))
            {
                defaultRightClickFolder = "Archive Files";
            }
            return "Files|" + defaultRightClickFolder;
        }

        /// <summary>
        /// Copies the current archiving summary into the history and writes it to disk. Callers
        /// hold _lockObj. A null summary or a failed write is only traced.
        /// </summary>
        private void AddActivityToFile()
        {
            try
            {
                // save summary to file when it changes
                _activity.DayArchiveFileCount = AgentManager.ArchivingSummary.DayArchivedFilesCount;
                _activity.LastArchivingTime = AgentManager.ArchivingSummary.LastArchivingTime;
                ActivityHistory.Serialize(_activity);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: AddActivityToFile() " + ex.Message, CAT);
            }
        }
        #endregion


        #region ContextMenu & Window Event Handlers

        /// <summary>
        /// Opens the server address with the system's default handler, and does nothing when no
        /// address is configured. Only agent exceptions are caught here.
        /// </summary>
        private void OnWebPage(object sender, EventArgs e)
        {
            try
            {
                string searchFolderStr = GetServerAddress();

                if (!string.IsNullOrWhiteSpace(searchFolderStr))
                {
                    Process.Start(searchFolderStr);
                }
            }
            catch (GARMETIXAgentException fex)
            {
                Utilities.DisplayGARMETIXException("OnWebPage", fex, CAT, Properties.Resources.MainAgent_Title, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same behavior as the tray double-click, except that a hidden window is shown without
        /// first resetting WindowState.
        /// </summary>
        private void OnMainWindow(object sender, EventArgs e)
        {
            if (Visibility != Visibility.Visible)
            {

                lock (_lockObj)
                {
                    SortActivityAndSetSummary();
                }
                Show();
                mainTabControl.SelectedIndex = 0; // select the summary tab
                Activate();
            }
            else
            {
                WindowState = WindowState.Normal;
                Activate();
            }
        }

        /// <summary>
        /// Only one settings window is opened at a time; it receives the current MASettings and
        /// opens on the configuration tab.
        /// </summary>
        private void OnSettings(object sender, EventArgs e)
        {
            //make sure that the dialog is not already open, we don't need 2 of them!!
            if (!Utilities.IsWindowOpen<AgentSettings>())
            {
                AgentSettings settings = new AgentSettings(SelectedSettingsTab.Configuration, MASettings);
                settings.Show();
            }
        }

        private void OnHelp(object sender, EventArgs e)
        {
            Help.ShowHelp(null, Utilities.OnlineHelpURL);
        }

        private void OnAbout(object sender, EventArgs e)
        {
            //make sure that the dialog is not already open, we don't need 2 of them!!
            if (!Utilities.IsWindowOpen<About>())
            {
                var about = new About();
                about.Show();
            }
        }

        /// <summary>
        /// Only a Yes answer exits; No and Cancel leave the agent running. The history is saved
        /// first, then synchronization is stopped and the tray objects are disposed. Shutdown runs
        /// even if stopping or disposing throws.
        /// </summary>
        private void OnExit(object sender, EventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.MainAgent_ExitMessage, Properties.Resources.MainAgent_ExitCaption, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                lock (_lockObj)
                {
                    AddActivityToFile();
                }
                try
                {
                    AgentManager.SynchronizationManager.Stop();
                    _ni.Dispose();
                    _trayMenu.Dispose();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("OnExit: " + ex.Message, CAT);
                }

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Closing the window is always cancelled and the window is only hidden, so the agent keeps
        /// running in the tray.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// The cursor override applies to the whole application until MouseLeave sets it back to
        /// the arrow.
        /// </summary>
        private void lblConflicts_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void lblConflicts_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Opens a modal dialog on the shared conflicts list. When it closes, CheckConflicts prunes
        /// conflicts whose file is gone and updates the label.
        /// </summary>
        private void lblConflicts_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //resolve conflicts
            var resolvedConflictsWindow = new ResolveConflicts(_conflicts) { Owner = this };
            resolvedConflictsWindow.ShowDialog();
            CheckConflicts();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Help.ShowHelp(null, Utilities.OnlineHelpURL);
        }

        private void hypArchiver_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Setting Handled stops the hyperlink from performing any further navigation of its
            // own after the URI has been opened externally.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!Utilities.IsWindowOpen<AgentSettings>())
            {
                AgentSettings settings = new AgentSettings(SelectedSettingsTab.Configuration, MASettings);
                settings.Show();
            }
        }

        /// <summary>
        /// Shows the "already running" balloon when the registered message arrives. handled is left
        /// unchanged and zero is returned, so the message still gets default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == _registeredKey)
            {
                _ni.ShowBalloonTip(1000, Properties.Resources.MainAgent_Title, Properties.Resources.Common_AlreadyRunning, ToolTipIcon.Info);
            }
            return IntPtr.Zero;
        }

        #endregion
    }
}
