/*
 * Shows the first wizard page, which always allows moving on. When it is reached it queues two
 * steps on the dispatcher: evaluate this step's configured event, then append the next page from
 * the flow. That keeps the shared wizard counters in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANDETRO.Common.WPF.Navigation;

namespace TroubleShooter.UI.Pages
{
    /// <summary>
    /// Interaction logic for IntroPage.xaml
    /// </summary>
    public partial class IntroPage : Page, INavigateable, IDisposable
    {
        public IntroPage()
        {
            InitializeComponent();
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
            // Deferred through the dispatcher so the evaluation and page creation run after
            // navigation to this page has finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WizardStatics.EvaluateEvent();
                WizardStatics.MAINREGION_VM.AddNextEntry(WizardStatics.GetNextPage());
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
