/*
 * This wizard page picks the destination folder. It reads and writes the shared static
 * AddSyncFolderWizard.CurrentSyncFldDetails, so a choice made earlier is shown again when the user
 * returns to the page. Find opens MailboxSelection with the destination folder list, owned by the
 * active window when one can be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradaTro.GARMETIX.Agent.WizardPages
{
    /// <summary>
    /// Interaction logic for DestinationWizardPage.xaml
    /// </summary>
    public partial class DestinationWizardPage : Page
    {
        #region Fields

        List<string> _destinationFlds;
        
        #endregion
        
        #region Constructor
        public DestinationWizardPage(List<string> destFlds)
        {
            InitializeComponent();
            _destinationFlds = destFlds;
            if (!string.IsNullOrWhiteSpace(AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolder))           
            {
                // data is already saved and we have gone back to summary page
                txtPath.Text = AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolderView;
                this.DataContext = AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolderView;
            }
        }
        #endregion
        
        #region Event Handlers

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            Window activeWindow = null;
            try
            {
                // SingleOrDefault throws if more than one window is active. The empty catch leaves
                // activeWindow null, and the dialog then opens without an owner.
                activeWindow = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
            }
            catch (Exception)
            {
            }

            MailboxSelection browse = new MailboxSelection(_destinationFlds);
            if (activeWindow != null)
            {
                browse.Owner = activeWindow;
            }

            if (browse.ShowDialog() == true)
            {
                AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolder = browse.DestinationFolder;
                // The text box shows DestinationFolderView, not the raw DestinationFolder that was
                // just set.
                txtPath.Text = AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolderView;
                lblError.Text = string.Empty;
            }
        }

        #endregion
    }
}
