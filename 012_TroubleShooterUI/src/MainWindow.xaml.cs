/*
 * Sets up the wizard's shared state when the window is built: the flow from WizardFlow.xml and a
 * new CustomerData go into WizardStatics, then a NavigationViewModel becomes the data context,
 * gets the first page as its next entry and moves to it.
 */
using System.Windows;
using System.Windows.Input;
using LANDETRO.Common.WPF.Navigation;
using TroubleShooter.Core;

namespace TroubleShooter.UI
{
    /// <summary>
    /// Hosts the wizard: loads the flow from WizardFlow.xml and shows its first page.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            WizardStatics.UI_MODEL = (WizardUIModel)Utilities.Load(typeof(WizardUIModel), "WizardFlow.xml", true);
            WizardStatics.CUSTOMER = new CustomerData();
            this.DataContext = WizardStatics.MAINREGION_VM = new NavigationViewModel();
            WizardStatics.MAINREGION_VM.AddNextEntry(WizardStatics.GetNextPage());
            WizardStatics.MAINREGION_VM.Next();
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
