/*
 * Shows an error message by exposing the Text of its markup's txtError element as a single
 * property.
 */
using System.Windows.Controls;
namespace BradaTro.GARMETIX.Agent.WizardPages.UserControls
{
    /// <summary>
    /// Interaction logic for MailboxError.xaml
    /// </summary>
    public partial class MailboxError : UserControl
    {
        /// <summary>
        /// The property keeps no separate copy, so reading it returns whatever text the element
        /// currently shows.
        /// </summary>
        public string SetErrorMessage
        {
            get
            {
                return this.txtError.Text;
            }
            set
            {
                this.txtError.Text = value;
            }
        }

        public MailboxError()
        {
            InitializeComponent();
        }
    }
}
