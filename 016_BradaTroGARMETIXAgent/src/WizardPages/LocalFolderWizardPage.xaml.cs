/*
 * This wizard page picks the local folder to sync and stores it in the shared
 * AddSyncFolderWizard.CurrentSyncFldDetails, so it survives navigating back. A folder chosen in
 * the browser is rejected if it overlaps an already added folder or is a special folder. Only an
 * accepted choice updates the text box and the shared details.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.WizardPages
{
    /// <summary>
    /// Interaction logic for LocalFolderWizardPage.xaml
    /// </summary>
    public partial class LocalFolderWizardPage : Page
    {
        #region Fields

        List<string> _localFlds;
       
        #endregion
        
        #region Constructor
        public LocalFolderWizardPage(List<string> localFlds)
        {
            InitializeComponent();
            _localFlds = localFlds;
            if (!string.IsNullOrWhiteSpace(AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder))           
            {
                // data is already saved and we have gone back to summary page
                txtPath.Text = AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder;
                this.DataContext = AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder;
            }
        }
        #endregion
        
        #region Event Handlers

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    bool ok = true;

                    //Target is local folder selected in browse window
                    string target = dlg.SelectedPath + @"\";
                    // The trailing backslash on target makes the prefix test match whole path
                    // segments. For example, C:\Database starts with C:\Data, but C:\Database\
                    // does not start with C:\Data\. Both directions are checked,
                    // case-insensitively, to catch a folder nested inside another.
                    for (int i = 0; i < _localFlds.Count; i++)
                    {
                        //source is already added local folder
                        if (_localFlds[i].StartsWith(target, StringComparison.InvariantCultureIgnoreCase) 
                            || target.StartsWith(_localFlds[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            // folder is already added for sync or overlapping folder found
                            lblError.Text = Properties.Resources.AddSyncFolderWizard_InvalidLocalFolder;
                            ok = false;
                            break;
                        }
                    }
                    // This check runs only when no overlap was found, so a single error message is
                    // shown.
                    if (ok && Utilities.IsASpecialFolders(dlg.SelectedPath))
                    {
                        lblError.Text = Properties.Resources.AddSyncFolderWizard_InvalidSystemFolder;
                        ok = false;
                    }
                    // A rejected choice leaves the previous path and shared details unchanged.
                    if (ok)
                    {
                        txtPath.Text = dlg.SelectedPath;
                        AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder = txtPath.Text;
                        lblError.Text = string.Empty;
                    }
                }
            }
        }
        #endregion
    }
}
