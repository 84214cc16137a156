using System.Windows;
using System.Windows.Controls;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Interaction logic for IncludeSubfoldersDialog.xaml
    /// </summary>
    public partial class IncludeSubfoldersDialog : AffirmDialogWindow, IIncludeSubfoldersDialog
    {
        /// <summary>
        /// This stays Cancel unless Yes or No is clicked.
        /// </summary>
        private IncludeSubfoldersResult includeSubfoldersResult;

        private IncludeSubfoldersDialog() : this(null, null) { }

        public IncludeSubfoldersDialog(ArchivingCoordinator archivingCoordinator, IOwnerDialog ownerDialog)
            : base(archivingCoordinator, ownerDialog)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns Cancel whenever the dialog is not affirmed, whether by Cancel, Escape or the close
        /// box. Otherwise returns the Yes/No value set by the button.
        /// </summary>
        public IncludeSubfoldersResult LaunchDialog()
        {
            var result = this.LaunchAffirmDialog();
            if(!result)
                return IncludeSubfoldersResult.Cancel;

            return this.includeSubfoldersResult;
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // The result is stored before OnAffirmed and Close, so it is already in place when
                // LaunchDialog reads it.
                this.includeSubfoldersResult = IncludeSubfoldersResult.Yes;

                this.OnAffirmed();
                this.Close();
            }, Constants.DefaultTraceCategory);
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.includeSubfoldersResult = IncludeSubfoldersResult.No;

                this.OnAffirmed();
                this.Close();
            }, Constants.DefaultTraceCategory);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.includeSubfoldersResult = IncludeSubfoldersResult.Cancel;

                this.Close();
            }, Constants.DefaultTraceCategory);
        }
    }

}
