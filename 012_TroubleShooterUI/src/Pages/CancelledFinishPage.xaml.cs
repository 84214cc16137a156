/*
 * Shows the cancelled-run end page, which is a dead end in the wizard. It reports that it can
 * never move on and hands itself to the navigator as its own view. On arrival it sets the shared
 * navigator's DisableNavigator flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LANDETRO.Common.WPF.Navigation;
using System.Resources;


namespace TroubleShooter.UI.Pages
{
    /// <summary>
    /// Interaction logic for CancelledFinishPage.xaml
    /// </summary>
    public partial class CancelledFinishPage : Page, INavigateable, IDisposable
    {
        public CancelledFinishPage()
            : base()
        {
            InitializeComponent();
        }              

        #region INavigateable Members

        public bool CanNavigate(NavigationViewModel vmm)
        {
            // Always false, so the navigator cannot advance past the cancelled page.
            return false;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            WizardStatics.MAINREGION_VM.DisableNavigator = true;
        }

        #endregion

        public void Dispose()
        {
        }

        #region IDisposable Members

        #endregion
    }
}
