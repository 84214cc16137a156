/*
 * Shows the failed-run end page, which is a dead end in the wizard. It refuses to move on, acts as
 * its own view, and disables the shared navigator when it is reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANDETRO.Common.WPF.Navigation;

namespace TroubleShooter.UI.Pages
{
    /// <summary>
    /// Interaction logic for FailureFinishPage.xaml
    /// </summary>
    public partial class FailureFinishPage : Page, INavigateable, IDisposable
    {
        public FailureFinishPage()
        {
            InitializeComponent();
        }

        #region INavigateable Members

        public bool CanNavigate(NavigationViewModel vmm)
        {
            // Always false, so the failure page cannot be left through the navigator.
            return false;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            // Hides or locks the navigator controls on the shared main region view model.
            WizardStatics.MAINREGION_VM.DisableNavigator = true;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {            
        }
        
        #endregion
    }
}
