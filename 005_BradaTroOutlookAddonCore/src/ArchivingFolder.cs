/*
 * Keeps only an Outlook folder's entry ID, its store ID and whether it has subfolders, so the
 * folder can be reopened later through a Redemption session instead of holding the COM folder.
 * Both UsingFolder overloads pass those IDs to the session's UsingFolder helper, which hands the
 * opened folder to the callback. HasSubfolders is captured once, in CreateFrom.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchivingFolder
    {
        public string EntryID { get; private set; }

        public string StoreID { get; private set; }

        public bool HasSubfolders { get; private set; }

        public static ArchivingFolder CreateFrom(MAPIFolder folder)
        {
            var archivingOutlookFolder = new ArchivingFolder
            {
                EntryID = folder.EntryID,
                StoreID = folder.StoreID,
                HasSubfolders = OutlookExtensions.HasFolders(folder)
            };
            return archivingOutlookFolder;
        }

        public void UsingFolder(RDOSession rdoSession, Action<RDOFolder> action)
        {
            rdoSession.UsingFolder(EntryID, StoreID, action);
        }

        public TResult UsingFolder<TResult>(RDOSession rdoSession, Func<RDOFolder, TResult> function)
        {
            return rdoSession.UsingFolder(EntryID, StoreID, function);
        }
    }
}
