namespace BradaTro.Outlook.Addon
{
    using BradaTro.Outlook.Addon.Core;
    using BradaTro.Outlook.Addon.WpfDialogs;

    /// <summary>
    /// Hands each request on to a WpfDialogFactory made when the first dialog is asked for. The
    /// WPF types load with that factory, so the add-in starts, and archives in the background,
    /// where WPF can't load (Mono); there only showing a dialog fails.
    /// </summary>
    internal sealed class DeferredDialogFactory : IDialogFactory
    {
        private ArchivingCoordinator archivingCoordinator;
        private IDialogFactory factory;

        private IDialogFactory Factory
        {
            get
            {
                if (factory == null)
                {
                    factory = new WpfDialogFactory();
                    factory.Initialize(archivingCoordinator);
                }
                return factory;
            }
        }

        public void Initialize(ArchivingCoordinator archivingCoordinator)
        {
            this.archivingCoordinator = archivingCoordinator;
        }

        public IArchiveProgressDialog CreateArchiveProgressDialog() => Factory.CreateArchiveProgressDialog();

        public IArchiveToDialog CreateArchiveToDialog() => Factory.CreateArchiveToDialog();

        public bool CreateOrActivateArchiveSettingsDialog(out IArchiveSettingsDialog archiveSettingsDialog) => Factory.CreateOrActivateArchiveSettingsDialog(out archiveSettingsDialog);

        public bool CreateOrActivateAboutAddonDialog(out IAboutAddonDialog aboutAddonDialog) => Factory.CreateOrActivateAboutAddonDialog(out aboutAddonDialog);

        public INewFolderDialog CreateNewFolderDialog(IOwnerDialog ownerDialog) => Factory.CreateNewFolderDialog(ownerDialog);

        public IFormsCredentialsDialog CreateFormsCredentialsDialog(IOwnerDialog ownerDialog) => Factory.CreateFormsCredentialsDialog(ownerDialog);

        public IIncludeSubfoldersDialog CreateIncludeSubfoldersDialog(IOwnerDialog ownerDialog) => Factory.CreateIncludeSubfoldersDialog(ownerDialog);

        public ISelectFilesDialog CreateSelectFilesDialog() => Factory.CreateSelectFilesDialog();

        public void Dispose()
        {
            factory?.Dispose();
        }
    }
}
