/*
 * Shows the add-on's about information in a modeless affirm dialog. The properties read version
 * and build values each time they are accessed, and OK raises Affirmed before it closes the
 * window.
 */
using System.Windows;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {
    /// <summary>
    /// Interaction logic for AboutAddonDialog.xaml.
    /// </summary>
    public partial class AboutAddonDialog : AffirmDialogWindow, IAboutAddonDialog {

        //
        // properties
        public AssemblyMetadata EntryAssemblyMetadata { get { return ArchivingCoordinator.EntryAssemblyMetadata; } }
        /// <summary>
        /// Each of these getters reads its source on every access and caches nothing, so the dialog
        /// shows whatever the settings and the registry reader hold at that moment.
        /// </summary>
        public string AddonProtocolVersion { get { return Core.Properties.Settings.Default.AddonProtocolVersion; } }
        public string AddonBuildNumber { get { return RegistryReader.Current.AddonBuildNumber; } }


        //
        // constructors
        AboutAddonDialog()
            : this(null) {
        }
        public AboutAddonDialog(ArchivingCoordinator archivingCoordinator)
            : base(archivingCoordinator) {
            InitializeComponent();
        }


        //
        // methods
        public override void Launch() {
            base.Launch();
        }


        //
        // event handlers
        #region okButton

        void okButton_Click(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(() => {
                OnAffirmed();
                Close();
            });
        }

        #endregion

    }

}
