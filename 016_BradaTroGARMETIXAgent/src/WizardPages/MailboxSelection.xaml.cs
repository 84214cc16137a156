/*
 * A WPF dialog that lets the user pick a destination folder from a mailbox tree, add or remove
 * mailboxes, and create subfolders, then checks the chosen path against paths already in use. The
 * constructor starts two background loads: one builds the folder view model that becomes the
 * DataContext, and the other fetches the mailbox list for the combo box. Each load continues on
 * the UI thread and shows the error panel if it failed. Both loads share one
 * CancellationTokenSource, which Window_Closing cancels so that late continuations leave the
 * controls alone. Selecting a tree node sets DestinationFolder and enables the buttons, and OK
 * validates that path before closing with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using BradaTro.GARMETIX.Agent.WizardPages.UserControls;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;


namespace BradaTro.GARMETIX.Agent.WizardPages
{
    /// <summary>
    /// Interaction logic for MailboxSelection.xaml
    /// </summary>
    public partial class MailboxSelection : Window
    {
        private const string CAT = "MailboxSelection";
        /// <summary>
        /// Holds the FullPath of the selected tree node and defaults to an empty string;
        /// btnOK_Click reads it to validate the choice.
        /// </summary>
        public static readonly DependencyProperty DestinationFolderProperty =
        DependencyProperty.Register("DestinationFolder", typeof(string), typeof(MailboxSelection), new UIPropertyMetadata(string.Empty));

        private FolderViewModel _folderViewModel;
        private Web.Services.Base.Mailbox[] _allMailboxes;
        /// <summary>
        /// Paths already taken, supplied by the caller. btnOK_Click compares them to
        /// DestinationFolder plus a trailing backslash, so an entry only counts as an exact match
        /// if it also ends with a backslash.
        /// </summary>
        private List<string> _destFlds;

        public string DestinationFolder
        {
            get { return (string)GetValue(DestinationFolderProperty); }
            set { SetValue(DestinationFolderProperty, value); }
        }

        //Used to cancel the pending background loads when the window closes.
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();


        /// <summary>
        /// Both load methods assign this field from the same source, and their lambdas read the
        /// field, so every cancellation check sees the one source that Window_Closing cancels.
        /// </summary>
        private CancellationToken token;

        public MailboxSelection(List<string> destFlds)
        {
            InitializeComponent();

            _destFlds = destFlds;

            cntError.Visibility = Visibility.Hidden;

            // The tree load and the mailbox load run at the same time. The progress bar is only
            // tied to the mailbox load and stops spinning when that load finishes.
            LoadTree();

            prgBar.IsIndeterminate = true;
            LoadMaiboxes();
        }

        private void LoadMaiboxes()
        {
            token = tokenSource.Token;
            // Captured local: the worker writes it and the continuation reads it after the task
            // has finished. A failure is not recorded once the window is closing, so no error is
            // shown then.
            Exception error = null;
            // Because the token is passed to StartNew, cancelling before the task starts skips the
            // body. ContinueWith still runs in that case but returns at the cancellation check.
            Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            _allMailboxes = AgentManager.FoldersManager.GetMailboxes();
                                        }
                                        catch (Exception ex)
                                        {
                                            if (!token.IsCancellationRequested)
                                            {
                                                error = ex;
                                            }
                                            Trace.WriteLine("error: MailboxError getting mailboxes: " + ex.Message, CAT);
                                        }
                                    }, token).ContinueWith(x =>
                                                         {
                                                             // Cancellation only comes from Window_Closing, so
                                                             // this check keeps a late continuation from updating
                                                             // a window that is closing.
                                                             if (!token.IsCancellationRequested)
                                                             {
                                                                 //In UI thread.
                                                                 if (error != null)
                                                                 {
                                                                     cntError.Visibility = Visibility.Visible;
                                                                     cntError.SetErrorMessage = Properties.Resources.MailboxSelection_CouldNotLoadMailboxes;
                                                                 }
                                                                 // Runs even after an error. _allMailboxes may then
                                                                 // be null, which leaves the combo box empty.
                                                                 cmbMailboxes.ItemsSource = _allMailboxes;
                                                                 prgBar.IsIndeterminate = false;
                                                             }
                                                         }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoadTree()
        {
            token = tokenSource.Token;
            Exception error = null;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The view model is built only once, and its constructor runs on a thread pool
                    // thread rather than the UI thread.
                    if (_folderViewModel == null)
                        _folderViewModel = new FolderViewModel();
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested)
                    {
                        error = ex;
                    }
                    Trace.WriteLine("error: LoadTree: " + ex.Message, CAT);
                }
            }, token).ContinueWith(x =>
            {
                if (!token.IsCancellationRequested)
                {
                    //In UI thread.
                    if (error != null)
                    {
                        cntError.Visibility = Visibility.Visible;
                        cntError.SetErrorMessage = Properties.Resources.MailboxSelection_CouldNotLoadMailboxes;
                    }
                    // Set on the UI thread. If construction failed, it stays null and the tree
                    // shows nothing.
                    DataContext = _folderViewModel;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The references are cleared before cancelling. Any continuation still pending then
            // sees the cancellation and does not repopulate them.
            DataContext = null;
            _folderViewModel = null;
            _allMailboxes = null;

            //if there is pending task, cancel it.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The remove button carries its Folder in CommandParameter, so any other source or
            // parameter type is ignored.
            var btnRemove = e.Source as Button;

            if (btnRemove != null)
            {
                var fld = btnRemove.CommandParameter as Folder;

                if (fld != null)
                {
                    // If the view model has not loaded yet or RemoveMailbox returns false, the
                    // tree is left as it is and the error panel is shown instead.
                    if (_folderViewModel != null && _folderViewModel.RemoveMailbox(fld))
                    {
                        treeMailbox.Items.Refresh();
                    }
                    else
                    {
                        cntError.Visibility = Visibility.Visible;
                        cntError.SetErrorMessage = Properties.Resources.MailboxSelection_CouldNotRemoveMailbox;
                    }
                }
            }
        }

        private void cmbMailboxes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Opens the drop-down while the user types so that the matching mailboxes stay
            // visible.
            cmbMailboxes.IsDropDownOpen = true;
        }

        private void btnAddMailbox_Click(object sender, RoutedEventArgs e)
        {
            var mb = cmbMailboxes.SelectedItem as Web.Services.Base.Mailbox;

            if (mb != null)
            {
                // The tree is refreshed only when AddMailbox returns true. If the view model is
                // missing or the add fails, the error panel is shown.
                if (_folderViewModel != null && _folderViewModel.AddMailbox(mb))
                {
                    treeMailbox.Items.Refresh();
                }
                else
                {
                    cntError.Visibility = Visibility.Visible;
                    cntError.SetErrorMessage = Properties.Resources.MailboxSelection_CouldNotAddMailbox;
                }
            }
        }

        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            //Can't have folder @ root level.
            try
            {
                // An item that is not an IFolder makes this cast throw, and the catch below writes
                // the message to the trace.
                var selectedFolder = (IFolder)treeMailbox.SelectedItem;

                if (selectedFolder != null && !selectedFolder.IsRoot)
                {
                    var nf = new NewFolder { Owner = this };

                    if (nf.ShowDialog() == true)
                    {
                        // Names are compared case-insensitively with the invariant culture.
                        // Entering "reports" under a folder that already has "Reports" selects the
                        // existing folder instead of adding a duplicate.
                        var existingFolder = selectedFolder.SubFolders.Find(y => y.FolderName.Equals(nf.FolderName, StringComparison.InvariantCultureIgnoreCase));

                        //If folder doesn't exist.
                        if (existingFolder == null)
                        {
                            selectedFolder.SubFolders.Add(new Folder
                            {
                                FolderID = Guid.Empty.ToString(),
                                FolderName = nf.FolderName,
                                ParentFolder = selectedFolder,
                                SubFolders = new List<IFolder>(),
                                IsSelected = true
                            });

                            //make sure node is expanded when it has one or more subFolders.
                            selectedFolder.IsSelected = false;//this makes it so the children of selectedFolders are then visible
                            treeMailbox.Items.Refresh();
                            treeMailbox.Focus();//this makes it so the new folder is then selected.
                        }
                        else//folder exists, send focus to it.
                        {
                            selectedFolder.IsSelected = false;
                            existingFolder.IsSelected = true;
                            treeMailbox.Items.Refresh();
                            treeMailbox.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, CAT);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool addFolder = true;

            // Example: "Box\Sales" becomes "Box\Sales\". An entry "Box\Sales\" is an exact match,
            // and "Box\" or "Box\Sales\Q1\" are caught by the StartsWith test as parent or child.
            // The trailing backslash keeps "Box\Sal\" from matching "Box\Sales".
            string folder = DestinationFolder + @"\";//To guarantee we clearly have a single folder.

            // With an empty list the loop is skipped and the dialog closes with the chosen path.
            foreach (var folderName in _destFlds)
            {
                if (folderName.Equals(folder))//Can't have more than 1 gadget going to the same folder.
                {
                    cntError.Visibility = Visibility.Visible;
                    cntError.SetErrorMessage = Properties.Resources.MailboxSelection_SameFolder;
                    addFolder = false;
                    break;
                }

                // The test runs in both directions so that a new folder can neither sit inside nor
                // contain a folder that is already used.
                if (folder.StartsWith(folderName) || folderName.StartsWith(folder))
                {
                    cntError.Visibility = Visibility.Visible;
                    cntError.SetErrorMessage = Properties.Resources.MailboxSelection_AlreadyInUse;
                    addFolder = false;
                    break;
                }
            }

            if (addFolder)
            {
                DialogResult = true;
                Close();
            }
        }

        private void treeMailbox_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any earlier error is hidden as soon as the selection changes.
            cntError.Visibility = Visibility.Hidden;
            var newFld = e.NewValue as IFolder;

            if (newFld != null)
            {
                // Root nodes cannot hold new folders, matching the check in btnNewFolder_Click.
                if (newFld.IsRoot)
                {
                    btnNewFolder.IsEnabled = false;
                }
                else
                {
                    btnNewFolder.IsEnabled = true;
                }

                newFld.IsExpanded = true;

                //txtFolderName.Text = displays FullPath with mailboxName included.
                txtFolderName.Text = newFld.FullPathView;
                // FullPath, not the FullPathView text shown to the user, is the value btnOK_Click
                // validates.
                DestinationFolder = newFld.FullPath;// together with parent box name.

                // Only nodes whose CanBeSelected is true can be confirmed with OK.
                if (newFld.CanBeSelected)
                    btnOK.IsEnabled = true;
                else
                    btnOK.IsEnabled = false;
            }
        }

        private void treeMailbox_Expanded(object sender, RoutedEventArgs e)
        {
            //The tree is lazy, so the expanded node is selected to keep the selection in sync.
            try
            {
                // cast the source to a TreeViewItem
                var tvi = e.OriginalSource as System.Windows.Controls.TreeViewItem;

                if (tvi != null)
                {
                    // Selecting the node raises treeMailbox_SelectedItemChanged, which updates the
                    // path, the text box and the button states. OriginalSource is used because
                    // Expanded bubbles up from nested items.
                    tvi.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only traced, so a failed expansion never interrupts the dialog.
                Trace.WriteLine("Expand Tree: " + ex.Message, CAT);
            }
        }
    }
}
