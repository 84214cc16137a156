using System.Windows;
using System.Windows.Controls;

namespace BradaTro.GARMETIX.Agent.WizardPages
{
    /// <summary>
    /// Interaction logic for NewFolder.xaml
    /// </summary>
    public partial class NewFolder : Window
    {
        #region Window Properties

        public string FolderName
        {
            get { return (string)GetValue(FolderNameProperty); }
            set { SetValue(FolderNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FolderName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FolderNameProperty =
            DependencyProperty.Register("FolderName", typeof(string), typeof(NewFolder), new UIPropertyMetadata(string.Empty));

        #endregion
        
        #region Constructor
        public NewFolder()
        {
            InitializeComponent();
            // Focus is set here so the user can start typing straight away.
            txtFldName.Focus();
        }
        #endregion
        #region Event Handlers

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // FolderName is set only on OK; after Cancel it keeps its default empty string and
            // DialogResult is not true.
            FolderName = txtFldName.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtFldName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtbox = e.Source as TextBox;
            bool invalidChars = Utilities.FilePathHasInvalidChars(txtbox.Text);
            
            // Whitespace-only names and names containing characters rejected by
            // FilePathHasInvalidChars keep OK disabled, so Enter does nothing, even though OK is
            // the default button.
            if (!string.IsNullOrWhiteSpace(txtbox.Text) && !invalidChars)
            {
                // Enabling OK button when the box contains valid text.
                this.btnOk.IsEnabled = true;
            }
            else
            {
                // Disabling OK button when the box is empty or contains invalid characters.
                this.btnOk.IsEnabled = false;
            }
        }

        #endregion
    }
}
