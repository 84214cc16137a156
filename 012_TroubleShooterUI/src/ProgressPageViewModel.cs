/*
 * Binds the progress page to the target folder path and offers two commands. One opens File
 * Explorer with that folder selected, on a background task. The other marks the global status as
 * cancelled and asks the shared generator to cancel.
 */
using LANDETRO.Common.WPF.MVVM;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TroubleShooter.Core;
using System.Diagnostics;

namespace TroubleShooter.UI
{
    public class ProgressPageViewModel : SimpleViewModelBase
    {
        string targetFolder = string.Empty;

        public ProgressPageViewModel()
        {
        }

        public ICommand HyperLink
        {
            // A new command object is built on each read of the property.
            get { return new DelegateCommand<object>(HyperLinkClicked); }
        }

        void HyperLinkClicked(object sender)
        {
            // Started as a task so launching Explorer does not hold up the UI thread.
            Task.Factory.StartNew(() => { HyperLinkMethod(); });
        }

        void HyperLinkMethod()
        {
            try
            {
                // For a folder D:\Out the arguments are /select, "D:\Out"; the quotes keep paths
                // with spaces intact.
                string args = string.Format("/select, \"{0}\"", TargetFolder);
                ProcessStartInfo pfi = new ProcessStartInfo("Explorer.exe", args);
                pfi.UseShellExecute = true;                
                Process.Start(pfi);
            }
            catch (Exception)
            {
            }
        }

        public string TargetFolder
        {
            get
            {
                return this.targetFolder;
            }
            set
            {
                this.targetFolder = value;
                OnPropertyChanged("TargetFolder");        
            }
        }

        public void UpdateView()
        {            
            // Left unchanged while the generator has no product model, so the path stays at its
            // previous value.
            if (WizardStatics.GENERATOR.ProductModel != null)
            {
                this.TargetFolder = WizardStatics.GENERATOR.ProductModel.TargetFolder;
            }
        }

        public ICommand Cancel
        {
            get { return new DelegateCommand<object>(CancelMethod); }
        }

        private void CancelMethod(object sender)
        {
            // The status is set before Cancel() so handlers that read the global status already
            // see CANCELLED.
            Statics.GLOBAL_STATUS = STATUS.CANCELLED;
            WizardStatics.GENERATOR.Cancel();
        }

        private delegate void UIUpdateProgress();
    }
}
