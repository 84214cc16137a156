/*
 * Archives an Outlook folder, optionally together with all its descendant folders. Start stores
 * the folder and the subfolder choice, then runs the base Start. The EnumerateArchivingEntries
 * override settles the subfolder choice, asking the user if needed. It then collects folder IDs
 * and the total item count in one pass and reports that count. Finally it reopens each folder by
 * ID and turns each item into an archiving entry tagged with its path relative to the chosen
 * folder. One item counter runs across all folders, so progress climbs from 0 to the total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    public class FolderArchivingOperation : ArchivingOperation
    {
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// Parallel lists: index i in both refers to the same folder. AddFolder fills them together
        /// and ProcessFolders reads them together.
        /// </summary>
        private readonly IList<string> folderEntryIDs 
            = new List<string>();
        private readonly IList<string> folderStoreIDs 
            = new List<string>();

        private ArchivingFolder archivingFolder;
        private bool? includeSubfolders;
        /// <summary>
        /// Sum of the item counts of all collected folders, reported as the progress total.
        /// </summary>
        private int itemsCount;

        #region Constructors

        public FolderArchivingOperation(ArchivingCoordinator archivingCoordinator,
            BradaTro.Web.Services.Base.Mailbox targetMailbox = null, string targetFolderPath = null)
            : base(archivingCoordinator, targetMailbox, targetFolderPath)
        {
        }

        #endregion Constructors

        #region Core

        public void Start(ArchivingFolder archivingFolder, bool? includeSubfolders = null)
        {
            this.archivingFolder = archivingFolder;
            this.includeSubfolders = includeSubfolders;

            Start();
        }

        protected override void EnumerateArchivingEntries()
        {
            base.EnumerateArchivingEntries();

            DetermineIncludeSubfolders();

            Trace.WriteLine(string.Format("Enumerating folder IDs..."), traceCat);
            EnumerateFolders();

            // The total is reported before any entry is built, so progress already has its maximum
            // when ProcessFolders starts counting.
            ProgressDialog.UpdateProgress(ArchiveProgressPhase.MessageEnumeration, itemsCount);

            Trace.WriteLine(string.Format("Enumerating message IDs for {0} messages...", itemsCount), traceCat);
            ProcessFolders();
        }

        /// <summary>
        /// An explicit caller choice is left untouched. Otherwise a folder without subfolders
        /// resolves to false with no prompt. A folder with subfolders shows the include-subfolders
        /// dialog, owned by the progress dialog. Cancel retires the progress dialog and throws
        /// DialogClosedException before any folder is read.
        /// </summary>
        private void DetermineIncludeSubfolders()
        {
            if (includeSubfolders != null)
                return;

            if (!archivingFolder.HasSubfolders)
            {
                includeSubfolders = false;
            }
            else
            {
                var dialog = ArchivingCoordinator.DialogFactory.CreateIncludeSubfoldersDialog(ProgressDialog);
                var result = dialog.LaunchDialog();
                switch (result)
                {
                    case IncludeSubfoldersResult.Yes:
                        includeSubfolders = true;
                        break;
                    case IncludeSubfoldersResult.No:
                        includeSubfolders = false;
                        break;
                    case IncludeSubfoldersResult.Cancel:
                        ProgressDialog.Retire(true);
                        throw new DialogClosedException();
                }
            }
        }

        /// <summary>
        /// Adds the chosen folder first, so it is at index 0. Only when includeSubfolders is true
        /// does it then add every descendant. Access denied is rethrown as
        /// OutlookFolderUnauthorizedAccessException, which wraps the original exception.
        /// </summary>
        private void EnumerateFolders()
        {
            try
            {
                archivingFolder.UsingFolder(RDOSession, 
                    sourceFolder =>
                    {
                        AddFolder(sourceFolder);

                        if (includeSubfolders == true)
                        {
                            sourceFolder.ForeachDescendant(descendant =>
                            {
                                AddFolder(descendant);
                            });
                        }
                    });
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new OutlookFolderUnauthorizedAccessException(ex); 
            }
        }

        private void AddFolder(RDOFolder folder)
        {
            folderEntryIDs.Add(folder.EntryID);
            folderStoreIDs.Add(folder.StoreID);

            // Items are counted here, before any are read. For example, 120 in the root plus 30 in
            // one subfolder give a total of 150.
            itemsCount += folder.GetItemsCount();
        }

        private void ProcessFolders()
        {
            try
            {
                // The chosen folder stays open as baseFolder for the whole loop so that relative
                // paths can be computed against it. Each collected folder is opened by its stored
                // IDs, one at a time.
                archivingFolder.UsingFolder(RDOSession, baseFolder =>
                {
                    // A running count shared by all folders and passed by ref, so numbering
                    // continues: if the first folder holds 120 items, the second folder starts at
                    // 120.
                    int itemsReady = 0;
                    for (var i = 0; i < folderEntryIDs.Count; i++)
                    {
                        var folderEntryID = folderEntryIDs[i];
                        var folderStoreID = folderStoreIDs[i];

                        RDOSession.UsingFolder(folderEntryID, folderStoreID, folder =>
                            ProcessFolder(folder, baseFolder, ref itemsReady));
                    }
                });
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new OutlookFolderUnauthorizedAccessException(ex); 
            }
        }

        private void ProcessFolder(RDOFolder folder, RDOFolder baseFolder, ref int itemsReady)
        {
            var folderStoreID = folder.StoreID;
            var relativeFolderPath = FolderPathResolver.GetRelativeFolderPath(folder,
                baseFolder, ProgressDialog);

            // A lambda cannot capture a ref parameter, so a local copy is counted and written back
            // in finally. This keeps the shared count right even when ForeachItem throws partway
            // through.
            var itemsReadyInner = itemsReady;
            try
            {
                folder.ForeachItem(mailItem =>
                {
                    // The count before increment is passed as a string, so the first item gets
                    // "0". A null result is skipped but still advances progress.
                    var archivingEntry = FactoryOutlookArchivingEntry.CreateFrom(mailItem, folderStoreID,
                        itemsReadyInner.ToString());
                    if (archivingEntry != null)
                    {
                        archivingEntry.RelativeFolderPath = relativeFolderPath;
                        ArchivingEntries.Add(archivingEntry);
                    }

                    ProgressDialog.UpdateProgress(++itemsReadyInner);
                });
            }
            finally
            {
                itemsReady = itemsReadyInner;
            }
        }

        #endregion Core
    }
}
