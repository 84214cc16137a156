/*
 * Walks the mail stores and folders of the Outlook profile through Redemption, selects items that
 * match the server's import settings, and hands them in batches to the archiving coordinator for
 * background archiving. The constructor loads settings from the server, and Start runs Process on
 * a long-running task. Process opens an RDO session and calls IterateStores, which first counts
 * writable stores and then calls IterateFolders for each accepted store. IterateFolders sets
 * CurrentFolder and calls DoAction, which builds a restriction with GenerateFilter and sends
 * matches through ValidateEmail into ArchiveEmails batches. Shared state is initData, the current
 * store and folder fields, and CurrentState; the store, folder and item loops check CurrentState
 * so that a stop request ends work early.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BradaTro.Web.Services.Base;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Subclasses supply the three reporting hooks: the start status sent to the server, local
    /// completion, and server completion.
    /// </summary>
    public abstract class ArchiveAssistantBase : Maintenance
    {
        /// <summary>
        /// These two values serve only as temporary markers in the fallback branch of
        /// SetCleanFolderPath, so neither may occur in a real folder name.
        /// </summary>
        const string encodedBackSlash = "%5C_LANDETRO_TEMPGUID_MA#";
        const string encodedForwardSlash = "%2F_LANDETRO_TEMPGUID_MA#";

        protected const string traceCat = "Outlook.Addon.ArchiveAssistant";

        ArchiveAssistantManager archiveAssistantManager;

        /// <summary>
        /// This status object is sent to the server and to StatusCoordinator. EnumerateStores fills
        /// TotalMbxs, and IterateStores resets ProcessedMbxs at the start of each pass.
        /// </summary>
        BradaTro.Web.Services.Base.User userStatus;
        protected int totalMbxs;
        protected int processedMbxs;

        /// <summary>
        /// Both entry ids are refreshed per store in IterateStores and compared against each folder
        /// in IterateFolders to skip Drafts and Deleted Items trees.
        /// </summary>
        string CurrentDraftFolderEntryId = string.Empty;
        string CurrentDeletedItemsFolderEntryId = string.Empty;

        /// <summary>
        /// The batch counter persists across folders and stores for the lifetime of the instance
        /// and appears only in trace output.
        /// </summary>
        int batchNumber;

        /// <summary>
        /// A configured minimum date at or before this value makes
        /// GenerateWhereClauseWithDateRestriction emit only the upper date bound.
        /// </summary>
        internal DateTime minDate = new DateTime(1601, 1, 1);

        protected ArchivingCoordinator archivingCoordinator;
        /// <summary>
        /// The settings are reloaded from the server in Process, CheckReImport and before every
        /// item in ArchiveEmails, so later reads see the latest values.
        /// </summary>
        protected BradaTro.Web.Services.Base.ArchiveAssistantInitData initData;

        public string Guid { get; set; }
        public string DisplayName { get; set; }

        protected ArchiveAssistantBase(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager)
        {
            this.archiveAssistantManager = archiveAssistantManager;
            this.archivingCoordinator = archivingCoordinator;

            // The constructor must get settings here, because Guid, DisplayName and userStatus are
            // all derived from the current user mailbox in the returned data.
            this.initData = this.archivingCoordinator.ClientProxyArchiveAssistant.Initialize(null) as ArchiveAssistantInitData;


            if (initData == null)
            {
                Trace.WriteLine("Initialization data is null", traceCat);
                throw new ApplicationException("Initialization data not set");
            }

            Guid = initData.CurrentUserMailbox.MailboxID;
            DisplayName = initData.CurrentUserMailbox.DisplayName;

            // The status is seeded with the locally persisted imported total so that the start
            // status reported in Initialize carries it.
            userStatus = new BradaTro.Web.Services.Base.User()
            {
                Guid = initData.CurrentUserMailbox.MailboxID,
                DisplayName = initData.CurrentUserMailbox.DisplayName,
                TotalImported = Properties.Settings.Default.ArchiveAssistantTotalImported,
                ProcessedMbxs = 0
            };
        }

        /// <summary>
        /// Initialize must be called before Start if the server is to receive the start status.
        /// Clearing TotalImported afterwards means later status updates no longer send the
        /// persisted total.
        /// </summary>
        public void Initialize()
        {
            SetServerStartStatus(initData, userStatus);
            userStatus.TotalImported = null;
        }

        public virtual void Start()
        {
            // The returned task is not kept, so Start returns at once. Exceptions in Process go
            // through ErrorCatcher.Wrap instead of reaching the caller, and completion is
            // signalled by finishedWaitHandle.
            var task = Task.Factory.StartNew(
                ErrorCatcher.Wrap(Process, true, "Outlook.Addon"),
                System.Threading.CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// This method builds the SQL-style restriction string passed to items.FindAll. For
        /// example, EmailsOnly mode with no date bounds and disableProperties false gives the
        /// SELECT, then WHERE with the three message-class LIKE tests, then the clause requiring
        /// the archived-on property to be older than the start date or NULL. An ArchivingMode value
        /// not listed below leaves only the SELECT with no WHERE.
        /// </summary>
        public virtual string GenerateFilter(bool disableProperties = false)
        {
            StringBuilder sb = new StringBuilder("SELECT ReceivedTime, Size, EntryId, MessageClass FROM Folder");

            string calendarFilter = string.Format(" MESSAGECLASS LIKE '{0}%'", "IPM.APPOINTMENT");
            // IPM.NOTE is matched anywhere in the class with a leading %, while the document and
            // schedule classes must start the class string.
            string emailFilter = string.Format(" (MESSAGECLASS LIKE '%{0}%' OR MESSAGECLASS LIKE '{1}%' OR MESSAGECLASS LIKE '{2}%')", "IPM.NOTE", "IPM.DOCUMENT", "IPM.SCHEDULE");

            bool allEmailsDate = false;

            // If either bound is missing, all date restrictions are dropped, because
            // GenerateWhereClauseWithDateRestriction returns an empty string unless both are set.
            if (initData.ImportSettings.EmailSettings.MinEmailDate == null ||
                initData.ImportSettings.EmailSettings.MaxEmailDate == null)
            {
                allEmailsDate = true;
            }

            switch (initData.ImportSettings.ArchivingMode)
            {
                case BradaTro.Web.Services.Base.ArchiveAssistant_ArchivingMode.All:

                    sb.Append(GenerateFilter(disableProperties,
                        () =>
                        {
                            string whereClause = string.Empty;

                            if (allEmailsDate)
                            {
                                whereClause = string.Format(" WHERE ({0} OR {1})", emailFilter, calendarFilter);
                            }
                            else
                            {
                                // Emails are bounded by ReceivedTime and calendar items by Start,
                                // each with its own date clause, and the two groups are ORed.
                                whereClause = string.Format(" WHERE (({0} AND {1}) OR ({2} AND {3})) ", emailFilter, GenerateWhereClauseWithDateRestriction("ReceivedTime"), calendarFilter, GenerateWhereClauseWithDateRestriction("Start"));
                            }
                            return whereClause;
                        }));
                    break;
                case BradaTro.Web.Services.Base.ArchiveAssistant_ArchivingMode.CalendarItemsOnly:
                    sb.Append(GenerateFilter(disableProperties,
                         () =>
                         {
                             string whereClause = string.Empty;

                             if (allEmailsDate)
                             {
                                 whereClause = string.Format(" WHERE ({0})", calendarFilter);
                             }
                             else
                             {
                                 whereClause = string.Format(" WHERE ({0} AND {1})", calendarFilter, GenerateWhereClauseWithDateRestriction("Start"));
                             }
                             return whereClause;

                         }));
                    break;
                case BradaTro.Web.Services.Base.ArchiveAssistant_ArchivingMode.EmailsOnly:
                    sb.Append(GenerateFilter(disableProperties,
                        () =>
                        {
                            string whereClause = string.Empty;

                            if (allEmailsDate)
                            {
                                whereClause = string.Format(" WHERE ({0})", emailFilter);
                            }
                            else
                            {
                                whereClause = string.Format(" WHERE ({0} AND {1})", emailFilter, GenerateWhereClauseWithDateRestriction("ReceivedTime"));
                            }
                            return whereClause;
                        }));
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The archive-mode lambda supplies the WHERE part. The archived-on clause is then ANDed,
        /// unless disableProperties is set, so items stamped on or after ArchiveAssistantStartDate
        /// (converted to UTC) are excluded.
        /// </summary>
        protected string GenerateFilter(bool disableProperties, Func<string> filterAccordingToArchiveMode)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(filterAccordingToArchiveMode());

            if (!disableProperties)
            {
                sb.Append(string.Format(" AND (\"{0}\" < '{1}' OR \"{0}\" IS NULL)", "LANDETRO Archived On", Properties.Settings.Default.ArchiveAssistantStartDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")));
            }
            return sb.ToString();
        }

        /// <summary>
        /// With Min 2020-01-01 and Max 2021-01-01 on ReceivedTime, this yields " ReceivedTime &gt;
        /// '2020-01-01 00:00:00' AND ReceivedTime &lt; '2021-01-01 00:00:00'". Both bounds are
        /// exclusive, and the dates are formatted exactly as stored.
        /// </summary>
        protected string GenerateWhereClauseWithDateRestriction(string dateTimeFieldName)
        {
            StringBuilder sb = new StringBuilder();

            if (initData.ImportSettings.EmailSettings.MinEmailDate != null &&
                initData.ImportSettings.EmailSettings.MaxEmailDate != null)
            {
                //a start date at or before the minimum date means only the end date is filtered
                if (initData.ImportSettings.EmailSettings.MinEmailDate <= this.minDate)
                {
                    //end date only
                    sb.Append(string.Format(" {0} < '{1}'", dateTimeFieldName, initData.ImportSettings.EmailSettings.MaxEmailDate.Value.ToString("yyyy-MM-dd HH:mm:ss")));
                }
                else
                {
                    sb.Append(string.Format(" {0} > '{1}' AND {0} < '{2}'", dateTimeFieldName, initData.ImportSettings.EmailSettings.MinEmailDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), initData.ImportSettings.EmailSettings.MaxEmailDate.Value.ToString("yyyy-MM-dd HH:mm:ss")));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The callback runs for the root folder and each descendant. Each skip path returns true,
        /// and the final return is false only once CurrentState is Stopped.
        /// </summary>
        protected override void IterateFolders(RDOFolder rootFolder)
        {
            RDOFolder2 folder2 = null;

            //check registry setting for folders to skip
            var skipFolders = Properties.Settings.Default.ArchiveAssistantSkipFolders;
            // Splitting an empty setting yields one empty entry, so the list is never empty.
            // ExcludeFolderPath handles such entries harmlessly.
            string[] toSkipFoldersList = skipFolders.Split(';');

            int delayValue = RegistryReader.Current.DelayValue.Value;

            rootFolder.ForeachDescendantAndSelf(
                folder =>
                {
                    try
                    {
                        // The registry delay throttles the walk, pausing once per folder visited.
                        Thread.Sleep(delayValue);

                        //check if it is to be skipped?
                        if (!string.IsNullOrEmpty(folder.EntryID))
                        {
                            // Subfolders of Drafts are matched through the store's root folders,
                            // so a nested folder under Drafts is skipped as well when the setting
                            // is on.
                            if ((folder.EntryID == CurrentDraftFolderEntryId || folder.IsSubFolderOf(CurrentDraftFolderEntryId, archivingCoordinator.StoreManager.GetRootFolders(folder))) &&
                            (Properties.Settings.Default.ArchiveAssistantSkipDraftsFolder == true))
                            {
                                Trace.WriteLine(string.Format("Skipped folder Draft or sub-folder...with folder name [{0}]", folder.Name), traceCat);
                                return true;
                            }
                        }

                        if (!string.IsNullOrEmpty(folder.EntryID))
                        {
                            if ((folder.EntryID == CurrentDeletedItemsFolderEntryId || folder.IsSubFolderOf(CurrentDeletedItemsFolderEntryId, archivingCoordinator.StoreManager.GetRootFolders(folder))) &&
                            (Properties.Settings.Default.ArchiveAssistantSkipDeletedItemFolder == true))
                            {
                                Trace.WriteLine(string.Format("Skipped folder DeletedItems or sub-folder...with folder name [{0}]", folder.Name), traceCat);
                                return true;
                            }
                        }

                        // This cast yields null when the folder does not implement RDOFolder2,
                        // which sends SetCleanFolderPath to its fallback path builder.
                        folder2 = folder as RDOFolder2;

                        // CurrentFolder must be set before the checks below and before DoAction,
                        // because ValidateEmail re-checks it against the import folder list.
                        SetCleanFolderPath(folder, folder2, folder.Name);

                        Trace.WriteLine(string.Format("Processing folder [{0}] ", CurrentFolder), traceCat);

                        //check if the folder has to be archived
                        if (initData.ImportSettings.Folders != null &&
                            initData.ImportSettings.Folders.Length > 0)
                        {
                            // The comparison is case-insensitive and whole-path, so "inbox\sub"
                            // matches "Inbox\Sub", but a parent listed alone does not admit its
                            // subfolders.
                            if (!initData.ImportSettings.Folders.Contains(CurrentFolder, StringComparer.OrdinalIgnoreCase))
                            {
                                Trace.WriteLine(string.Format("Folder {0} not in import folder list....skipping", CurrentFolder), traceCat);
                                return true;
                            }
                        }

                        if (toSkipFoldersList != null && toSkipFoldersList.Length > 0)
                        {
                            //need to skip processing folders as per skpping list.
                            bool folderToSkip = ExcludeFolderPath(toSkipFoldersList, CurrentFolder);

                            if (folderToSkip == true)
                            {
                                Trace.WriteLine(string.Format("Folder {0} found in excluded list....skipping", CurrentFolder), traceCat);
                                return true;
                            }
                        }
                        // DoAction processes the folder's Items collection, so a folder is only
                        // archived after it passes every skip test above.
                        folder.Items.UsingComObject(DoAction);
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error: Failed with [{0}]", ex.ToString()), traceCat);
                    }
                    // An UnauthorizedAccessException silently skips the folder's items, and any
                    // other exception is traced; both still let the walk continue.
                    return !(CurrentState == ProcessState.Stopped);
                });

            // Only the RDOFolder2 reference from the last visited folder is still held at this
            // point.
            if (folder2 != null) { MarshalHelper.ReleaseComObject(folder2); }
        }

        /// <summary>
        /// An entry such as "Inbox\Others\" is trimmed to "Inbox\Others". It then matches
        /// "Inbox\Others" and "inbox\others\ABC" but not "Inbox\OthersX", because the prefix test
        /// appends a backslash. An empty entry matches only an empty path or one starting with a
        /// backslash.
        /// </summary>
        private bool ExcludeFolderPath(string[] skipFolderList, string folderPathBeingEvaluated)
        {
            bool excluded = false;
            string skipPath = string.Empty;

            for (int i = 0; i < skipFolderList.Length; i++)
            {
                skipPath = skipFolderList[i].Trim();

                //check if path is ending with "\", if ending with then we need to remove
                if (skipPath.EndsWith(@"\"))
                    skipPath = skipPath.TrimEnd('\\');

                //if the passsed path is equal to the skip path then we should exclude
                //or
                //we also need to check if the passed path is sub-folder of skip path.
                //for e.g.if skip path is Inbox\Others then we should exclude Inbox\Others\ABC
                if (folderPathBeingEvaluated.Equals(skipPath, StringComparison.OrdinalIgnoreCase) ||
                    folderPathBeingEvaluated.StartsWith(skipPath + @"\", StringComparison.OrdinalIgnoreCase))
                {
                    excluded = true;
                    break;
                }
            }
            return excluded;
        }

        /// <summary>
        /// The write test creates a test message in the Inbox, saves it, stamps both archived user
        /// properties, and deletes it. Any exception along the way makes the store count as not
        /// updatable.
        /// </summary>
        private bool IsStoreUpdatable(RDOStore store)
        {
            bool isStoreUpdatable = false;

            try
            {
                store.UsingDefaultFolder(rdoDefaultFolders.olFolderInbox,
                    inbox =>
                    {
                        RDOMail item = inbox.Items.Add("IPM.Note");
                        item.Subject = "LANDETRO Mail Archiver Test Message";
                        item.Save();
                        Thread.Sleep(1000);
                        // The message is fetched again by EntryID before each step, so each
                        // property write and the delete work on a fresh copy of the saved item.
                        RDOMail mail = store.GetMessageFromID(item.EntryID);
                        mail.UsingComObject(mailItem => UpdateFlags.SetArchivedUserProperty("LANDETRO Archived", true, mailItem));
                        mail = store.GetMessageFromID(item.EntryID);
                        mail.UsingComObject(mailItem => UpdateFlags.SetDateTimeUserProperty("LANDETRO Archived On", DateTime.Now, mailItem));
                        mail = store.GetMessageFromID(item.EntryID);
                        mail.UsingComObject(mailItem => ProcessDeletion.DeleteMailItem(mailItem));
                        MarshalHelper.ReleaseComObject(item);
                        isStoreUpdatable = true;
                    });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Warning: Failed to update store with [{0}]....appending [{1}] to list of excluded stores ", ex.ToString(), store.Name), traceCat);
            }

            return isStoreUpdatable;
        }

        /// <summary>
        /// A failure other than the unknown-property error is only traced, and the folder's items
        /// are left unprocessed.
        /// </summary>
        protected override void DoAction(RDOItems items)
        {
            try
            {
                // The first attempt filters on the "LANDETRO Archived On" user property; a folder
                // lacking that named property makes the restriction fail, so it is retried without
                // it.
                ArchiveEmails(items, GenerateFilter(), CurrentStoreEntryID);
            }
            catch (Exception ex)
            {
                //sometimes folders passed as being system folders here do not have the 'LANDETRO Archived' property so we ignore the error and try again
                if (ex.Message.Contains("Unknown property name: landetro"))
                {
                    Trace.WriteLine(string.Format("LANDETRO Archiving properties not found in {0} proceeding without user property validation", CurrentFolder), traceCat);
                    try
                    {
                        // The retry drops the archived-on clause, so items already stamped are no
                        // longer excluded by the query itself.
                        ArchiveEmails(items, GenerateFilter(true), CurrentStoreEntryID);
                    }
                    catch (Exception innerex)
                    {
                        Trace.WriteLine(string.Format("Error: failed inside error handling with: {0}", innerex.ToString()), traceCat);
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Error: failed with: {0}", ex.ToString()), traceCat);
                }
            }
        }

        /// <summary>
        /// This method batches matching items by count and total size, using the limits in
        /// BatchLimitReached. A full batch goes to ArchiveBackground immediately with storeEntryID,
        /// and any remainder is sent after enumeration ends.
        /// </summary>
        protected void ArchiveEmails(RDOItems items, string filter, string storeEntryID)
        {
            List<ArchivingEntry> archivingEntries = new List<ArchivingEntry>();

            int size = 0;
            int quantity = 0;

            int delayValue = RegistryReader.Current.DelayValue.Value;
            Trace.WriteLine(string.Format("Delay Value found for email restriction [{0}]", delayValue), traceCat);

            items.FindAll(
                filter,
                (Func<RDOMail, bool>)
                (mailItem =>
                {
                    Thread.Sleep(delayValue);

                    // The settings are refreshed for every item, so the batch handed to
                    // ArchiveBackground carries the settings current at that point.
                    initData = archivingCoordinator.ClientProxyArchiveAssistant.Initialize(null) as ArchiveAssistantInitData;

                    var subject = mailItem.Subject;

                    if (ValidateEmail(mailItem))
                    {
                        // An item whose entry cannot be created is not added, yet the batch limit
                        // is still checked with unchanged counters.
                        var outlookArchivingEntry = FactoryOutlookArchivingEntry.CreateFrom(mailItem, mailItem.GetStoreID(), quantity.ToString());

                        if (outlookArchivingEntry != null)
                        {
                            archivingEntries.Add(outlookArchivingEntry);
                            size += mailItem.Size;
                            quantity++;
                        }

                        // Suppose the limits are 50 items and 10 MB. Adding the 50th item, or an
                        // item that lifts the running size to 10 MB or more, flushes the batch and
                        // resets both counters.
                        if (BatchLimitReached(quantity, size))
                        {
                            Trace.WriteLine(string.Format("  Folder {0} batch {1} ....to be archived ", CurrentFolder, batchNumber), traceCat);
                            archivingCoordinator.ArchiveBackground(archivingEntries, initData, archiveAssistantManager, storeEntryID);
                            size = 0;
                            quantity = 0;
                            archivingEntries = new List<ArchivingEntry>();
                            batchNumber++;
                        }
                        Trace.WriteLine(string.Format("  Folder {0} batch {1} added item {2} to archiving entries ", CurrentFolder, batchNumber, quantity), traceCat);
                    }

                    // Returning false here signals FindAll to stop, as the trace line states, so a
                    // stop request ends the item scan mid-folder.
                    if (CurrentState == ProcessState.Stopped)
                    {
                        Trace.WriteLine("  Stop signal received, stopping enumeration process", traceCat);
                        return false;
                    }
                    return true;
                }));


            // This sends the final partial batch so that items below both limits are not lost when
            // the folder ends.
            if (archivingEntries.Count > 0)
            {
                Trace.WriteLine(string.Format("  Batch {0} ....to be archived ", batchNumber), traceCat);

                archivingCoordinator.ArchiveBackground(archivingEntries, initData, archiveAssistantManager, storeEntryID);
                batchNumber++;
            }
        }

        /// <summary>
        /// This method sets CurrentFolder to the folder's path relative to the store, with a
        /// literal backslash in a name written as "/\" and a forward slash as "//". Both branches
        /// use this form, so the path can be compared with the import and skip lists. On any
        /// exception, the plain folder name is used.
        /// </summary>
        private void SetCleanFolderPath(RDOFolder folder, RDOFolder2 folder2, string folderName)
        {
            RDOFolder parent = null;

            try
            {
                if (folder2 != null && Properties.Settings.Default.ArchiveAssistantFailSafeFolderPath == false)
                {
                    CurrentFolder = folder2.FolderPath;

                    //\\Public Folders\\All Public Folders\PFTest2

                    int startIndex = CurrentFolder.IndexOf(CurrentStore) + CurrentStore.Length + 1;
                    int endIndex = CurrentFolder.Length - 1;

                    // For a path that ends at or just past the store name, no substring is taken,
                    // and the full FolderPath stays in CurrentFolder.
                    if ((startIndex) < endIndex)
                    {
                        CurrentFolder = CurrentFolder.Substring(startIndex, CurrentFolder.Length - startIndex);
                    }

                    //CHECK IF WE HAVE %2 or %5C
                    Dictionary<string, string> escapedCharacters = new Dictionary<string, string>();
                    // Escaped slashes inside folder names are rewritten before unescaping so they
                    // stay distinct from the real backslash separators. Uri.UnescapeDataString
                    // then decodes the other percent escapes.
                    escapedCharacters.Add("%2F", "//");
                    escapedCharacters.Add("%5C", @"/\");

                    foreach (var entry in escapedCharacters)
                    {
                        if (CurrentFolder.Contains(entry.Key))
                        {
                            CurrentFolder = CurrentFolder.Replace(entry.Key, entry.Value);
                        }
                    }

                    CurrentFolder = Uri.UnescapeDataString(CurrentFolder);
                }
                else
                {
                    Trace.WriteLine("SetCleanFolderPath: Using secondary implementation", traceCat);

                    // The markers keep the two replacements from interfering. Replacing "\" with
                    // "/\" directly and then "/" with "//" would turn "A\B" into "A///\B" instead
                    // of "A/\B".
                    CurrentFolder = folderName.Replace(@"\", encodedBackSlash).Replace(@"/", encodedForwardSlash);
                    CurrentFolder = CurrentFolder.Replace(encodedBackSlash, @"/\").Replace(encodedForwardSlash, @"//");

                    if (!archivingCoordinator.StoreManager.IsRootFolder(folder))
                    {
                        //F1\ F2\ F3\ F4\
                        parent = folder.Parent;
                        // Parent names are prepended with a backslash separator, each escaped the
                        // same way, until a root folder is reached.
                        while (parent != null && !archivingCoordinator.StoreManager.IsRootFolder(parent))
                        {
                            if (parent != null)
                            {
                                CurrentFolder = parent.Name.Replace(@"\", @"/\").Replace(@"/", @"//") + @"\" + CurrentFolder;
                                parent = parent.Parent;
                            }
                        }
                    }

                    //remove the subtree root from the path
                    CurrentFolder = CurrentFolder.Replace(@"IPM_SUBTREE\", "");
                    Trace.WriteLine(string.Format("SetCleanFolderPath: Current Folder [{0}]", CurrentFolder), traceCat);
                }
            }
            catch (Exception ex)
            {
                CurrentFolder = folderName;
                Trace.WriteLine(string.Format("Warning: SetCleanFolderPath failed with [{0}]", ex.ToString()), traceCat);
            }
            finally
            {
                if (parent != null) { MarshalHelper.ReleaseComObject(parent); }
            }
        }


        /// <summary>
        /// This method counts the stores that pass the same exclusion, store-kind and public-folder
        /// tests as IterateStores and also pass the write test. The count goes to
        /// userStatus.TotalMbxs, and a store that throws is skipped.
        /// </summary>
        private void EnumerateStores(RDOStores stores, string[] excludedStores)
        {
            totalMbxs = 0;

            string csn = string.Empty;

            foreach (RDOStore s in stores)
            {
                try
                {
                    csn = s.Name;

                    if (excludedStores != null &&
                        excludedStores.Length > 0 &&
                        excludedStores.Contains(csn))
                    {
                        continue;
                    }

                    if (s.StoreKind == TxStoreKind.skUnknown &&
                        !archivingCoordinator.StoreManager.IsAcceptedUnknownStoreType(s))
                    {
                        continue;
                    }

                    if (s.StoreKind == TxStoreKind.skPublicFolders && !IsPublicFolderAllowed)
                    {
                        continue;
                    }

                    // The write test runs for every candidate store, so each counted store has
                    // just had a test message created and deleted in its Inbox.
                    if (IsStoreUpdatable(s))
                    {
                        totalMbxs++;
                    }
                }

                catch (Exception)
                {
                    Trace.WriteLine(string.Format("Warning: Could not enumerate store with name [{0}]....skipping", csn), traceCat);
                }
            }

            userStatus.TotalMbxs = totalMbxs;
        }


        protected override void IterateStores(RDOStores stores)
        {
            //initialize processed mailboxes
            userStatus.ProcessedMbxs = 0;

            string excludedStores = Properties.Settings.Default.ArchiveAssistantStoreExclusions;

            // The exclusion entries are compared exactly and case-sensitively with store names in
            // both EnumerateStores and the loop below.
            string[] excludedStoresList = excludedStores.Split(';');

            EnumerateStores(stores, excludedStoresList);

            //refresh the exclude stores in case the setting has changed
            excludedStoresList = Properties.Settings.Default.ArchiveAssistantStoreExclusions.Split(';');

            Trace.WriteLine(string.Format("Found {0} Stores", totalMbxs), traceCat);

            stores.Foreach(
                (RDOStore store) =>
                {
                    CurrentStore = store.Name;
                    CurrentStoreEntryID = store.EntryID;
                    // The Drafts id is cleared before the exclusion check so a skipped store
                    // leaves no id from the previous store behind.
                    CurrentDraftFolderEntryId = string.Empty;

                    Trace.WriteLine(string.Format("Processing Store [{0}] ", CurrentStore), traceCat);

                    if (excludedStoresList != null &&
                        excludedStoresList.Length > 0 &&
                        excludedStoresList.Contains(CurrentStore))
                    {
                        Trace.WriteLine(string.Format("  Store [{0}] found in exclusion list....skipping", CurrentStore), traceCat);
                        return true;
                    }

                    //skip unknown stores unless they are an accepted type, as they have no mailbox functionality
                    if (store.StoreKind != TxStoreKind.skUnknown ||
                        archivingCoordinator.StoreManager.IsAcceptedUnknownStoreType(store))
                    {
                        if (store.StoreKind != TxStoreKind.skPublicFolders || IsPublicFolderAllowed)
                        {
                            CurrentDraftFolderEntryId = archivingCoordinator.StoreManager.GetEntryIdForDefaultFolder(store, rdoDefaultFolders.olFolderDrafts);
                            CurrentDeletedItemsFolderEntryId = archivingCoordinator.StoreManager.GetEntryIdForDefaultFolder(store, rdoDefaultFolders.olFolderDeletedItems);
                            // The Drafts and Deleted Items ids must be set before IterateFolders
                            // runs, because its skip tests compare each folder against them.
                            store.IPMRootFolder.UsingComObject(IterateFolders);

                            // The status update is sent once after each processed store, keyed by
                            // that store's entry id.
                            StatusCoordinator.Instance.UpdateStatus(userStatus, true, CurrentStoreEntryID);
                        }
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("  Store is unknown skipping"), traceCat);
                    }
                    return !(CurrentState == ProcessState.Stopped);
                }, true);
        }

        /// <summary>
        /// A batch is full when either the item count or the byte total reaches its configured
        /// maximum; reaching the value exactly is enough.
        /// </summary>
        private bool BatchLimitReached(int quantity, int size)
        {
            bool limitReached = false;

            if (quantity >= Properties.Settings.Default.ArchiveAssistantMaxItemsPerBatch ||
                size >= Properties.Settings.Default.ArchiveAssistantMaxSizePerBatchInBytes)
            {
                limitReached = true;
            }

            return limitReached;
        }

        private bool ValidateEmail(RDOMail mailItem)
        {
            bool emailValid = true;

            // The allowed size is MaxEmailSize times a multiplier: 1 for Bytes, otherwise the
            // integer value of the SizeType enum. With Bytes and MaxEmailSize 1000, an item of
            // 1001 bytes is rejected.
            if (mailItem.Size > (initData.ImportSettings.EmailSettings.MaxEmailSize * ((initData.ImportSettings.EmailSettings.SizeType == ArchiveAssistant_SizeType.Bytes) ? 1 : (int)initData.ImportSettings.EmailSettings.SizeType)))
            {
                Trace.WriteLine(string.Format("Skipped email with subject [{0}] not within acceptable size limit", mailItem.Subject), traceCat);
                emailValid = false;
            }

            if (emailValid)
            {
                if (mailItem.MessageClass.IsNote(true) ||
                mailItem.MessageClass.IsDocument(true) ||
                mailItem.MessageClass.IsMeetingRequest(true))
                {
                    // The date test applies only to note, document and meeting-request classes. A
                    // null bound compares false under lifted nullable comparison, so a missing
                    // bound never rejects an item.
                    if (mailItem.ReceivedTime > initData.ImportSettings.EmailSettings.MaxEmailDate ||
                        mailItem.ReceivedTime < initData.ImportSettings.EmailSettings.MinEmailDate)
                    {
                        Trace.WriteLine(string.Format("Skipped email with subject [{0}] not within restricted start and end date", mailItem.Subject), traceCat);
                        emailValid = false;
                    }
                }
            }

            if (emailValid &&
                initData.ImportSettings.Folders != null &&
                initData.ImportSettings.Folders.Length > 0)
            {
                if (!initData.ImportSettings.Folders.Contains(CurrentFolder, StringComparer.OrdinalIgnoreCase))
                {
                    Trace.WriteLine(string.Format("Skipped email with subject [{0}] and folder [{1}] not in list of folders", mailItem.Subject, CurrentFolder), traceCat);
                    emailValid = false;
                }
            }

            if (emailValid && mailItem.MessageClass.IsAppointment(true))
            {
                DateTime? calendarItemDate = null;

                RDOAppointmentItem appointment = mailItem as RDOAppointmentItem;
                if (appointment != null)
                {
                    // Suppose the elapsed-hours setting is 24. An appointment that started 2 hours
                    // ago, or starts in the future, is skipped, while one that started 30 hours
                    // ago passes.
                    if (appointment.Start > DateTime.Now.AddHours(-Properties.Settings.Default.ArchiveAssistantCalendarAfterElapsedHours))
                    {
                        calendarItemDate = appointment.Start;
                    }
                }
                else
                {
                    RDOMeetingItem meeting = mailItem as RDOMeetingItem;
                    if (meeting != null)
                    {
                        if (meeting.Start > DateTime.Now.AddHours(-Properties.Settings.Default.ArchiveAssistantCalendarAfterElapsedHours))
                        {
                            calendarItemDate = meeting.Start;
                        }
                    }

                }

                if (calendarItemDate != null)
                {
                    Trace.WriteLine(string.Format("Skipped futured dated calendar item with subject [{0}], folder [{1}] and start date [{2}]", mailItem.Subject, CurrentFolder, calendarItemDate), traceCat);
                    emailValid = false;
                }
            }
            return emailValid;
        }

        protected abstract void SetServerStartStatus(ArchiveAssistantInitData initData, BradaTro.Web.Services.Base.User userStatus);
        protected abstract void SetServerCompletion(BradaTro.Web.Services.Base.User userStatus);
        protected abstract void SetLocalCompletion();

        /// <summary>
        /// When re-import is enabled, the persisted total and state are reset, a re-import
        /// assistant is run, and this method blocks until it finishes. The settings are then
        /// reloaded so that the caller sees the server's post-re-import values.
        /// </summary>
        protected void CheckReImport(bool forceReinit = false, bool immediate = false)
        {
            if (forceReinit)
            {
                initData = archivingCoordinator.ClientProxyArchiveAssistant.Initialize(forceReinit, null) as ArchiveAssistantInitData;
            }

            if (initData.ImportSettings.ReImportEnabled)
            {
                Trace.WriteLine("CheckReImport: Reimport detected....starting resetting properties process", traceCat);

                Properties.Settings.Default.ArchiveAssistantTotalImported = 0;
                Properties.Settings.Default.ArchiveAssistantState = ArchiveAssistantState.RunningReImport;
                // Saving before the re-import starts means that the RunningReImport state and
                // zeroed total persist even if the process ends mid-run.
                Properties.Settings.Default.Save();

                var base_archive_assistant_emport = ArchiveAssistantReImport.CreateInstance(archivingCoordinator, archiveAssistantManager);

                if (immediate == true)
                {
                    base_archive_assistant_emport.Start();
                }
                else
                {
                    var scheduler = new ArchiveAssistantScheduler(archivingCoordinator, base_archive_assistant_emport);
                    scheduler.Start(true);
                }

                ((ArchiveAssistantReImport)base_archive_assistant_emport).FinishWaitHandle.WaitOne();

                Trace.WriteLine("CheckReImport: Reimport completed", traceCat);

                StatusCoordinator.Instance.ResetReimport();

                initData = archivingCoordinator.ClientProxyArchiveAssistant.Initialize(true, null) as ArchiveAssistantInitData;
            }
        }

        protected void Process()
        {
            // The forced reload ensures that a run started later uses current server settings
            // rather than those captured in the constructor.
            initData = archivingCoordinator.ClientProxyArchiveAssistant.Initialize(true, null) as ArchiveAssistantInitData;

            //need to make sure we are not in the managed status
            if (CurrentState != ProcessState.Stopped)
            {
                Microsoft.Office.Interop.Outlook.Application outlookApplication = null;

                outlookApplication = archivingCoordinator.OutlookApplication;
                outlookApplication.UsingRdoSession(
                    (RDOSession rdoSession) =>
                    {
                        CurrentState = ProcessState.Started;

                        Trace.WriteLine("Process: Iterating Stores >>", traceCat);

                        rdoSession.Stores.UsingComObject(IterateStores);

                        Trace.WriteLine("Process: Finished Iterating Stores <<", traceCat);

                        //Wait for all archiving background to finish
                        archivingCoordinator.WaitArchiveBackground();

                        // A stop skips completion reporting and leaves CurrentState as Stopped,
                        // but it sets both wait handles so that waiters on either one are
                        // released.
                        if (CurrentState == ProcessState.Stopped)
                        {
                            stopWaitHandle.Set();
                            finishedWaitHandle.Set();
                            return;
                        }
                        // Local completion runs before server completion, and finishedWaitHandle
                        // is set before the state returns to Idle.
                        SetLocalCompletion();
                        SetServerCompletion(userStatus);

                        finishedWaitHandle.Set();

                        CurrentState = ProcessState.Idle;
                    });
            }
        }
    }
}
