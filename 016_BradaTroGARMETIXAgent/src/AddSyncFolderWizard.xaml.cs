/*
 * Runs a three-step dialog that picks a destination folder, then a local folder, then shows a
 * summary, all hosted in one navigation frame. The folder being built or edited lives in the
 * static CurrentSyncFldDetails, which the constructor resets and the caller reads after a true
 * DialogResult. Next and Back decide the current step from the type name of the frame's content,
 * so they depend on the page class names matching the constants. Each move builds a fresh page
 * instance from the stored folder lists. Step labels and the Next/Finish caption are updated by
 * hand alongside each navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.GARMETIX.Agent.WizardPages;

namespace BradaTro.GARMETIX.Agent
{
    public partial class AddSyncFolderWizard : Window
    {
        /// <summary>
        /// These must equal the page class names exactly, because the current step is found through
        /// GetType().Name.
        /// </summary>
        private const string DESTINATION = "DestinationWizardPage";
        private const string LOCALFOLDER = "LocalFolderWizardPage";
        private const string SUMMARY = "SummaryWizardPage";
        private string _currentWizardPage = String.Empty;

        private List<string> _localFolders;
        private List<string> _destFlds;

        /// <summary>
        /// Static, so it is shared by every wizard instance, and each new wizard overwrites it. It
        /// stays readable after the window closes.
        /// </summary>
        public static SynchronizationFolder CurrentSyncFldDetails;

        public AddSyncFolderWizard(SynchronizationFolder fld, List<string> localFlds, List<string> destFlds)
        {
            InitializeComponent();

            _localFolders = localFlds;
            _destFlds = destFlds;

            // When editing, only the two folder paths are copied from the existing folder. ID and
            // Enabled are set only for a new folder.
            CurrentSyncFldDetails = new SynchronizationFolder();

            if (fld != null)
            {
                CurrentSyncFldDetails.DestinationFolder = fld.DestinationFolder;
                CurrentSyncFldDetails.LocalFolder = fld.LocalFolder;
                // _destFlds holds the same list object, so this removal also changes the caller's
                // list.
                destFlds.Remove(fld.DestinationFolder + "\\"); //Existing node displayed with a trailing '\'

                lblMainTitle.Content = Properties.Resources.AddSyncFolderWizard_InfoEdit;
            }
            else
            {
                CurrentSyncFldDetails.ID = Guid.NewGuid();
                CurrentSyncFldDetails.Enabled = true; //default
            }

            _mainFrame.NavigationService.Navigate(new DestinationWizardPage(_destFlds));            
            lblDestination.Foreground = Brushes.DodgerBlue; //First wizard step...
            // Back stays disabled on the first step, which is why btnBack_Click has no destination
            // branch.
            btnBack.IsEnabled = false;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            _currentWizardPage = _mainFrame.NavigationService.Content.GetType().Name; //Get the current frame page being visibe...

            if (_currentWizardPage.Equals(DESTINATION, StringComparison.InvariantCultureIgnoreCase))
            {
                // Advances only once a non-blank destination is set. Otherwise it stays on the
                // page and shows an error there. The cast is valid because the type name has just
                // matched.
                if (!string.IsNullOrWhiteSpace(CurrentSyncFldDetails.DestinationFolder))
                {
                    _mainFrame.NavigationService.Navigate(new LocalFolderWizardPage(_localFolders));
                    btnBack.IsEnabled = true;
                    UpdateStepColor(LOCALFOLDER);                    
                }
                else
                {
                    DestinationWizardPage page = (DestinationWizardPage)_mainFrame.NavigationService.Content;
                    page.lblError.Text = Properties.Resources.AddSyncFolderWizard_NoDestinationFolder;
                }
                
            }
            else if (_currentWizardPage.Equals(LOCALFOLDER, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(CurrentSyncFldDetails.LocalFolder))
                {
                    _mainFrame.NavigationService.Navigate(new SummaryWizardPage());
                    // On the summary step Next becomes Finish. btnBack_Click restores the caption
                    // when leaving that step.
                    btnNext.Content = Properties.Resources.Common_Finish;
                    UpdateStepColor(SUMMARY);
                }
                else
                {
                    LocalFolderWizardPage page = (LocalFolderWizardPage)_mainFrame.NavigationService.Content;
                    page.lblError.Text = Properties.Resources.AddSyncFolderWizard_NoLocalFolder;                
                }
            }
            else if (_currentWizardPage.Equals(SUMMARY, StringComparison.InvariantCultureIgnoreCase))
            {
                //Close windows and process the sync folder
                DialogResult = true;
                // DialogResult is set before Close, so ShowDialog returns true and the caller
                // knows to process CurrentSyncFldDetails.
                this.Close();
            }
        }

        /// <summary>
        /// Only labels next to the target step are reset. For example, going to SUMMARY blackens
        /// lblLocal but leaves lblDestination alone, which holds because that step can only be
        /// reached from LOCALFOLDER.
        /// </summary>
        private void UpdateStepColor(string nextPage)
        {
            if (nextPage.Equals(DESTINATION))
            {
                lblDestination.Foreground = Brushes.DodgerBlue;
                lblLocal.Foreground = Brushes.Black;
            }
            else  if (nextPage.Equals(LOCALFOLDER))
            {
                lblLocal.Foreground = Brushes.DodgerBlue;
                lblDestination.Foreground = Brushes.Black;
                lblSummary.Foreground = Brushes.Black;
            }
            else  if (nextPage.Equals(SUMMARY))
            {
                lblSummary.Foreground = Brushes.DodgerBlue;
                lblLocal.Foreground = Brushes.Black;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // A fresh page is built from the stored lists rather than returning through the
            // frame's history.
            _currentWizardPage = _mainFrame.NavigationService.Content.GetType().Name; //Get the current frame page being visible...

            if (_currentWizardPage.Equals(LOCALFOLDER, StringComparison.InvariantCultureIgnoreCase))
            {
                _mainFrame.NavigationService.Navigate(new DestinationWizardPage(_destFlds));                
                btnBack.IsEnabled = false;
                UpdateStepColor(DESTINATION);
            }
            else if (_currentWizardPage.Equals(SUMMARY, StringComparison.InvariantCultureIgnoreCase))
            {
                _mainFrame.NavigationService.Navigate(new LocalFolderWizardPage(_localFolders));
                btnNext.Content = Properties.Resources.Common_Next;
                UpdateStepColor(LOCALFOLDER);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
