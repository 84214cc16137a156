/*
 * Dialog that asks for a new folder name, with the OK button enabled only while FolderName is
 * non-empty. The enabled state is set once when the window loads and again whenever the FolderName
 * dependency property changes, through a static callback that forwards to an instance method. OK
 * marks the dialog affirmed and closes it, and Cancel only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Interaction logic for NewFolderDialog.xaml
    /// </summary>
    public partial class NewFolderDialog : AffirmDialogWindow, INewFolderDialog
    {
        #region Dependency Properties

        /// <summary>
        /// The change callback is what keeps the OK button in step with the name as it is edited.
        /// </summary>
        public static readonly DependencyProperty FolderNameProperty = DependencyProperty.Register("FolderName", typeof(string), typeof(NewFolderDialog), new UIPropertyMetadata(OnFolderNameChanged));

        #endregion

        public FolderViewModel ParentFolder { get; set; }

        public string FolderName
        {
            get { return (string)GetValue(FolderNameProperty); }
            set { SetValue(FolderNameProperty, value); }
        }

        
        /// <summary>
        /// Chains to the main constructor with no coordinator and no owner dialog.
        /// </summary>
        NewFolderDialog() : this(null, null) { }

        public NewFolderDialog(ArchivingCoordinator archivingCoordinator, IOwnerDialog ownerDialog)
            : base(archivingCoordinator, ownerDialog)
        {
            this.InitializeComponent();
        }

        public override void Launch()
        {
            base.Launch();
        }

        private void newFolderDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // The change callback does not fire for the property's default value, so without
                // this check the button keeps its markup state until the first edit.
                this.okButton.IsEnabled = !string.IsNullOrEmpty(this.FolderName);
            }, Constants.DefaultTraceCategory);
        }

        static void OnFolderNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                ((NewFolderDialog)d).OnFolderNameChanged(e);
            }, Constants.DefaultTraceCategory);
        }

        protected virtual void OnFolderNameChanged(DependencyPropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // A null or "" value disables OK, while whitespace such as " " still enables it.
                this.okButton.IsEnabled = !string.IsNullOrEmpty(e.NewValue as string);
            }, Constants.DefaultTraceCategory);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // Affirming before closing means the dialog already counts as affirmed when it
                // closes.
                this.OnAffirmed();
                this.Close();
            }, Constants.DefaultTraceCategory);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                this.Close();
            }, Constants.DefaultTraceCategory);
        }
    }
}
