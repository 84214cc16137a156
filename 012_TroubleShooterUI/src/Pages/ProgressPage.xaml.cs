/*
 * Shows the running troubleshooting job and reacts to its stages until it reaches an end page. On
 * arrival it subscribes to the shared generator's events. It then queues a catch-up that evaluates
 * the step event, syncs the display with the current global status and saves customer data on a
 * worker thread. That worker calls AllowCompressUpload when done. Each stage handler marshals to
 * the dispatcher to move the bar and set the label, mirroring the label text into
 * WizardStatics.PROGRESSBAR_LABEL. Every end-type event, whether cancel-completed, upload or
 * compression cancelled, failed or completed, leads to FinishPageNavigate, which picks the end
 * page from the global status.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using LANDETRO.Common.WPF.Navigation;
using System.Resources;
using TroubleShooter.Core;
using TroubleShooter.UI.Properties;

namespace TroubleShooter.UI.Pages
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Page, INavigateable, IDisposable
    {
        /// <summary>
        /// Exposes the target folder and the Cancel command to the XAML.
        /// </summary>
        private ProgressPageViewModel vm = null;

        public ProgressPage()
            : base()
        {
            InitializeComponent();
            this.DataContext = this.vm = new ProgressPageViewModel();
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
            // Queued, so it runs after the event subscriptions below have been made. Stage events
            // raised from then on are caught, and UpdateToStatus covers any stage already reached.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.vm.UpdateView();
                // Disables the navigator so the user cannot leave while the job runs.
                vmm.DisableNavigator = true;
                WizardStatics.EvaluateEvent();
                UpdateToStatus();
                // Runs last in the batch because it starts the worker that unblocks compression
                // and upload.
                SaveCustomerData();
            }));
            
            // Generator events may arrive from other threads, which is why each handler dispatches
            // its UI changes.
            WizardStatics.GENERATOR.ProgressChanged += new EventHandler(ProgressChanged);
            WizardStatics.GENERATOR.ActionsCompleted += new EventHandler(ActionsCompleted);
            WizardStatics.GENERATOR.CompressionCompleted += new EventHandler(CompressionCompleted);
            WizardStatics.GENERATOR.UploadCompleted += new EventHandler(UploadCompleted);
            WizardStatics.GENERATOR.ProcessCancelled += new EventHandler(ProcessCancelled);
            WizardStatics.GENERATOR.ProcessCancelledCompleted += new EventHandler(ProcessFinish);
            WizardStatics.GENERATOR.UploadCancelled += new EventHandler(ProcessFinish);
            WizardStatics.GENERATOR.CompressionCancelled += new EventHandler(ProcessFinish);            
            WizardStatics.GENERATOR.ProcessFailed += new EventHandler(ProcessFinish);
            WizardStatics.GENERATOR.ProcessCompleted += new EventHandler(ProcessFinish);            
        }

        #endregion

        /// <summary>
        /// Replays the handler that matches the stage already recorded in the global status, since
        /// events raised before subscribing were not seen. For example, ADD_UPLOAD runs
        /// CompressionCompleted to show the uploading label, and any unlisted status falls back to
        /// ProgressChanged.
        /// </summary>
        private void UpdateToStatus()
        {
            switch (Statics.GLOBAL_STATUS)
            {
                case STATUS.ADD_TROUBLESHOOTING:
                    ProgressChanged(null, null);
                    break;
                case STATUS.ADD_COMPRESSION:
                    ActionsCompleted(null, null);
                    break;
                case STATUS.ADD_UPLOAD:
                    CompressionCompleted(null, null);
                    break;
                case STATUS.ADD_END:
                case STATUS.CANCELLED:
                case STATUS.FAILED:
                    // Ended, cancelled and failed runs go straight to the matching end page.
                    ProcessFinish(null, null);
                    break;
                default:
                    ProgressChanged(null, null);
                    break;
            }
        }

        private void ProgressChanged(object sender, EventArgs e)
        {
            // Ignored outside the troubleshooting stage, so late progress events cannot overwrite
            // the compressing or uploading labels.
            if (Statics.GLOBAL_STATUS == STATUS.ADD_TROUBLESHOOTING)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {                                       
                    this.ProgressBar.Value = WizardStatics.GENERATOR.Progress;
                    // The format string takes the generator's count of active troubleshooting
                    // tasks.
                    this.LabelProgessBar.Content = WizardStatics.PROGRESSBAR_LABEL = string.Format(Properties.Resources.ProgessBar_ExecutingTasks, WizardStatics.GENERATOR.ActiveTroubleshootingTasks);
                }));
            }
        }

        private void ActionsCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // While the generator reports under 100, the bar moves halfway toward full; at 100
                // or more it keeps its value and only the label changes.
                if (WizardStatics.GENERATOR.Progress < 100)
                {
                   // Halves the remaining gap: a bar at 40 becomes (100 - 40) / 2 + 40 = 70, and
                   // after a later stage 85.
                   this.ProgressBar.Value = ((100 - this.ProgressBar.Value) / 2) + this.ProgressBar.Value;
                }
                
                this.LabelProgessBar.Content = WizardStatics.PROGRESSBAR_LABEL = Properties.Resources.ProgessBar_Compressing;
            }));
        }

        private void CompressionCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (WizardStatics.GENERATOR.Progress < 100)
                {
                    this.ProgressBar.Value = ((100 - this.ProgressBar.Value) / 2) + this.ProgressBar.Value;
                }
                
                this.LabelProgessBar.Content = WizardStatics.PROGRESSBAR_LABEL = Properties.Resources.ProgessBar_Uploading;
            }));
        }

        private void UploadCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Upload done means the whole run is done, so the bar is forced full and
                // cancelling is no longer offered.
                this.ProgressBar.Value = 100;
                this.LabelProgessBar.Content = WizardStatics.PROGRESSBAR_LABEL = Properties.Resources.ProgessBar_Completed;
                this.ButtonCancel.Visibility = Visibility.Hidden;
            }));
        }        

        private void ProcessCancelled(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.LabelProgessBar.Content = WizardStatics.PROGRESSBAR_LABEL = Properties.Resources.ProgessBar_Cancelling;
                // Hidden so cancel cannot be requested twice while cancellation is already under
                // way.
                this.ButtonCancel.Visibility = Visibility.Hidden;
            }));            
        }

        private void ProcessFinish(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FinishPageNavigate();
            }));
        }

        private void FinishPageNavigate()
        {
            // The end page comes from the global status: ADD_END shows success, CANCELLED shows
            // cancelled and FAILED shows failure. With any other status no page is added, but
            // Next() is still called.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WizardStatics.MAINREGION_VM.DisableNavigator = true;

                if (Statics.GLOBAL_STATUS == STATUS.ADD_END)
                {
                    WizardStatics.MAINREGION_VM.AddNextEntry(new SuccessFinishPage());
                }
                else if (Statics.GLOBAL_STATUS == STATUS.CANCELLED)
                {
                    WizardStatics.MAINREGION_VM.AddNextEntry(new CancelledFinishPage());
                }
                else if (Statics.GLOBAL_STATUS == STATUS.FAILED)
                {
                    WizardStatics.MAINREGION_VM.AddNextEntry(new FailureFinishPage());
                }
                
                WizardStatics.MAINREGION_VM.Next();
            }));
        }

        private void SaveCustomerData()
        {
            // Runs on a separate thread so writing info.xml does not block the dispatcher.
            Thread saveCustomerDataThread = new Thread(new ThreadStart(LaunchSaveCustomerData));
            saveCustomerDataThread.Start();
        }

        private void LaunchSaveCustomerData()
        {
            try
            {
                // The file goes into the product's target folder, the same folder the archive is
                // built from.
                string customerDatafile = System.IO.Path.Combine(WizardStatics.GENERATOR.ProductModel.TargetFolder, "info.xml");

                // The customer's email is recorded on the shared Archive.
                Archive.CUSTOMER = WizardStatics.CUSTOMER.Email;

                if (!String.IsNullOrWhiteSpace(WizardStatics.CUSTOMER.CaseNumber))
                {
                    // A non-blank case number gets the fixed prefix from the format string, so
                    // "12345" becomes that prefix, a hyphen, then "12345". Blank or
                    // whitespace-only numbers are left unchanged.
                    WizardStatics.CUSTOMER.CaseNumber = string.Format("LANDETRO-{0}", WizardStatics.CUSTOMER.CaseNumber); 
                }

                WizardStatics.CUSTOMER.ProductID = WizardStatics.GENERATOR.ProductModel.ProductID;
                // The language is always set to EN here, whatever was entered.
                WizardStatics.CUSTOMER.Language = Languages.EN;

                WizardStatics.GENERATOR.SaveInfoXml(WizardStatics.CUSTOMER, typeof(CustomerData), customerDatafile);
            }
            catch (Exception ex)
            {
                // Failures are only logged; execution carries on to the call below either way.
                Log.Error(string.Format("Failure when saving customer data: {0}", ex));
            }
            // Runs after the attempt to save info.xml, so a saved file ends up in the archive.
            WizardStatics.GENERATOR.AllowCompressUpload();
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
