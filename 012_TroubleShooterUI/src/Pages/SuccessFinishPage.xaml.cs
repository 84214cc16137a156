/*
 * Shows the success end page. When it is reached it refreshes its view model and then disables the
 * shared navigator, both queued on the dispatcher, so no further navigation is possible.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;
using TroubleShooter.Core;

namespace TroubleShooter.UI.Pages
{
    public partial class SuccessFinishPage : Page, INavigateable, IDisposable
    {
        private SuccessFinishPageViewModel vm = null;

        public SuccessFinishPage()
            : base()
        {
            InitializeComponent();
            this.DataContext = this.vm = new SuccessFinishPageViewModel();
        }

        #region INavigateable Members

        public bool CanNavigate(NavigationViewModel vmm)
        {
            return true;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            // Deferred so the view model refresh and the navigator lock happen after navigation to
            // this page completes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.vm.UpdateView();
                WizardStatics.MAINREGION_VM.DisableNavigator = true;
            }));
        }

        #endregion

        public void Dispose()
        {
        }

        #region IDisposable Members

        #endregion
    }
}
