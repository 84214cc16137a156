/*
 * Displays the chosen local and destination folders from the shared wizard details. Constructing
 * the page also marks that pending sync folder as Enabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradaTro.GARMETIX.Agent.WizardPages
{
    /// <summary>
    /// Interaction logic for SummaryWizardPage.xaml
    /// </summary>
    public partial class SummaryWizardPage : Page
    {
        public SummaryWizardPage()
        {
            InitializeComponent();

            lblLocalFldData.Content = AddSyncFolderWizard.CurrentSyncFldDetails.LocalFolder;
            lblDestinationData.Content = AddSyncFolderWizard.CurrentSyncFldDetails.DestinationFolderView;
            AddSyncFolderWizard.CurrentSyncFldDetails.Enabled = true;
        }
    }
}
