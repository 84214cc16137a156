/*
 * Lets the user pick up to five files, kept in five fixed FilePath slots. The load button opens a
 * multi-select file picker, writes the chosen paths into the slots in order, clears any unused
 * slots, lists the filled ones and selects the first. SourceFilePaths reads back only the filled
 * slots, and OK affirms the dialog and closes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Win32;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Interaction logic for SelectFilesDialog.xaml
    /// </summary>
    public partial class SelectFilesDialog : AffirmDialogWindow, ISelectFilesDialog
    {
        /// <summary>
        /// Chains to the main constructor with no coordinator.
        /// </summary>
        public SelectFilesDialog() : this(null) { }

        public SelectFilesDialog(ArchivingCoordinator archivingCoordinator) : base(archivingCoordinator)
        {
            this.InitializeComponent();

            // Five slots, matching the Take(5) limit in the load handler.
            this.Files = new[] {new FilePath(), new FilePath(), new FilePath(), new FilePath(), new FilePath()};
        }

        public FilePath[] Files { get; set; }

        /// <summary>
        /// The paths of the filled slots, read by the coordinator once the dialog is affirmed.
        /// </summary>
        public IList<string> SourceFilePaths
        {
            get { return this.Files.Where(f => !string.IsNullOrEmpty(f.Path)).Select(f => f.Path).ToList(); }
        }

        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                var ofd = new OpenFileDialog();
                ofd.Multiselect = true;

                var result = ofd.ShowDialog();
                // ShowDialog returns a nullable bool; both false and null mean the picker was
                // dismissed, and then the slots keep their earlier paths.
                if(result != true)
                    return;

                // Picking 7 files fills slots 0–4 and ends with i = 5, so the clearing loop does
                // nothing; picking 2 fills slots 0–1 and the loop sets slots 2–4 to null.
                var filenames = ofd.FileNames.Take(5);
                int i = 0;
                foreach(var filename in filenames)
                {
                    Files[i].Path = filename;
                    ++i;
                }
                for(; i < Files.Length; ++i)
                    Files[i].Path = null;

                // This deferred query is evaluated by the list box, so it shows only the slots
                // that have a path.
                this.filesListBox.ItemsSource = this.Files.Where(f => !string.IsNullOrEmpty(f.Path));
                // When no slot is filled, FirstOrDefault gives null and nothing is selected.
                this.filesListBox.SelectedItem = this.filesListBox.Items.OfType<FilePath>().FirstOrDefault();
            }, Constants.DefaultTraceCategory);

        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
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
