/*
 * Creates every WPF dialog for the add-in, passing each one the ArchivingCoordinator that
 * Initialize stores, so Initialize must come first. Each create method first calls VerifyOpen,
 * which throws once Dispose has run. Stand-alone dialogs are owned by the coordinator's active
 * window handle, while child dialogs receive an IOwnerDialog instead. The settings and about
 * dialogs are kept as single instances: a live one is activated instead of being created again.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Provides a WPF dialog implementation
    /// </summary>
    public class WpfDialogFactory : IDialogFactory
    {
        const string traceCat = Constants.DefaultTraceCategory + ".Dialogs";

        bool isDisposed = false;
        /// <summary>
        /// These hold the last created settings and about dialogs so that a still-open one can be
        /// reused.
        /// </summary>
        ArchiveSettingsDialog currentArchiveSettingsDialog = null;
        AboutAddonDialog currentAboutAddonDialog = null;

        /// <summary>
        /// Set only by Initialize; before that it is null.
        /// </summary>
        public ArchivingCoordinator ArchivingCoordinator { get; private set; }

        public WpfDialogFactory() { }

        #region IDialogFactory

        public void Initialize(ArchivingCoordinator archivingCoordinator)
        {
            this.ArchivingCoordinator = archivingCoordinator;
        }

        public IArchiveProgressDialog CreateArchiveProgressDialog()
        {
            this.VerifyOpen();

            var dialog = new ArchiveProgressDialog(this.ArchivingCoordinator);
            // if the owner process is Outlook
            SetOutlookActiveWindowAsOwner(dialog);
            return dialog;
        }

        public IArchiveToDialog CreateArchiveToDialog()
        {
            this.VerifyOpen();

            var archiveConfigDialog = new ArchiveToDialog(this.ArchivingCoordinator);
            // if the owner process is Outlook
            SetOutlookActiveWindowAsOwner(archiveConfigDialog);
            return archiveConfigDialog;
        }

        public IArchiveSettingsDialog CreateArchiveSettingsDialog()
        {
            this.VerifyOpen();

            var archiveSettingsDialog = new ArchiveSettingsDialog(this.ArchivingCoordinator);
            // if the owner process is Outlook
            SetOutlookActiveWindowAsOwner(archiveSettingsDialog);
            return archiveSettingsDialog;
        }

        public IAboutAddonDialog CreateAboutAddonDialog()
        {
            this.VerifyOpen();

            var aboutAddonDialog = new AboutAddonDialog(this.ArchivingCoordinator);
            // if the owner process is Outlook
            SetOutlookActiveWindowAsOwner(aboutAddonDialog);
            return aboutAddonDialog;
        }

        public bool CreateOrActivateArchiveSettingsDialog(out IArchiveSettingsDialog archiveSettingsDialog)
        {
            this.VerifyOpen();

            bool result;
            // A new dialog is made when none exists yet or the previous one has closed, and true
            // is returned only in that case.
            if (this.currentArchiveSettingsDialog == null || this.currentArchiveSettingsDialog.IsClosed)
            {
                // The cast always succeeds because CreateArchiveSettingsDialog builds an
                // ArchiveSettingsDialog.
                this.currentArchiveSettingsDialog = (ArchiveSettingsDialog)this.CreateArchiveSettingsDialog();
                result = true;
            }
            else
            {
                this.currentArchiveSettingsDialog.Activate();
                result = false;
            }

            archiveSettingsDialog = this.currentArchiveSettingsDialog;
            return result;
        }

        public bool CreateOrActivateAboutAddonDialog(out IAboutAddonDialog aboutAddonDialog)
        {
            this.VerifyOpen();

            bool result;
            if (this.currentAboutAddonDialog == null || this.currentAboutAddonDialog.IsClosed)
            {
                this.currentAboutAddonDialog = (AboutAddonDialog)this.CreateAboutAddonDialog();
                result = true;
            }
            else
            {
                this.currentAboutAddonDialog.Activate();
                result = false;
            }

            aboutAddonDialog = this.currentAboutAddonDialog;
            return result;
        }

        public INewFolderDialog CreateNewFolderDialog(IOwnerDialog ownerDialog)
        {
            this.VerifyOpen();

            // No window-handle owner is set here; the dialog gets ownerDialog instead.
            var newFolderDialog = new NewFolderDialog(this.ArchivingCoordinator, ownerDialog);

            return newFolderDialog;
        }

        public IFormsCredentialsDialog CreateFormsCredentialsDialog(IOwnerDialog ownerDialog)
        {
            this.VerifyOpen();

            // Construction is passed to ownerDialog.Invoke, and the dialog it returns is handed
            // back.
            var dialog = ownerDialog.Invoke(() =>
            {
                var formsCredentialsDialog = new FormsCredentialsDialog(this.ArchivingCoordinator, ownerDialog);
                return formsCredentialsDialog;
            });

            return dialog;
        }

        public IIncludeSubfoldersDialog CreateIncludeSubfoldersDialog(IOwnerDialog ownerDialog)
        {
            this.VerifyOpen();

            var dialog = ownerDialog.Invoke(() =>
            {
                var includeSubfoldersDialog = new IncludeSubfoldersDialog(this.ArchivingCoordinator, ownerDialog);
                return includeSubfoldersDialog;
            });

            return dialog;
        }

        public ISelectFilesDialog CreateSelectFilesDialog()
        {
            this.VerifyOpen();

            var dialog = new SelectFilesDialog(this.ArchivingCoordinator);
            // if the owner process is Outlook
            this.SetOutlookActiveWindowAsOwner(dialog);
            return dialog;
        }

        #endregion

        protected virtual void VerifyOpen()
        {
            // The exception carries the runtime type name, so a derived factory reports its own
            // name.
            if (this.isDisposed) throw new ObjectDisposedException(this.GetType().Name);
        }

        public void SetOutlookActiveWindowAsOwner(Window childWindow)
        {
            try
            {
                // With a null ArchivingCoordinator this throws, and the catch below only traces
                // the error.
                var hwndOwner = this.ArchivingCoordinator.GetActiveWindowHandle();

                // A zero handle means there is no active window, so the dialog stays unowned.
                if (hwndOwner != IntPtr.Zero)
                {
                    // WindowInteropHelper lets a WPF window take a Win32 HWND as its owner.
                    var wih = new WindowInteropHelper(childWindow);
                    wih.Owner = hwndOwner;
                }
            }
            catch (Exception ex)
            {
                // Any failure is only traced, and the caller still gets the dialog without an
                // owner.
                Trace.WriteLine("Error setting Outlook active window as owner of dialog window." + Environment.NewLine + ex, traceCat);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                // Only the flag is set, and only once; later calls do nothing, and the create
                // methods then throw.
                this.isDisposed = true;
            }
        }

        ~WpfDialogFactory()
        {
            // Runs only when Dispose was never called.
            this.Dispose(false);
        }

        #endregion
    }
}
