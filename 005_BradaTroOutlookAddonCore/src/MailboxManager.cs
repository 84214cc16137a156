/*
 * Caches and resolves mailboxes and their folder trees, fetching all data through
 * ArchivingCoordinator.ClientProxy. Mailbox lists come from a server search or a full list; each
 * list is filtered by ValidateMailbox, sorted, and recorded in two caches, one keyed by search
 * text and one keyed by MailboxID. Folder trees are fetched per mailbox, given default Inbox and
 * Sent Items entries, turned recursively into FolderViewModel nodes and cached by MailboxID.
 * DetermineTargetFolder turns a typed backslash path into a mailbox and a formal path string,
 * checking the ID cache that GetMailboxes fills before asking the server. Clear empties every
 * cache and resets the current forest and path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using BradaTro.Outlook.Addon.Core.Properties;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public class MailboxManager
    {
        private string currentFriendlyFolderPath;

        internal MailboxManager(ArchivingCoordinator archivingCoordinator)
        {
            this.ArchivingCoordinator = archivingCoordinator;
        }

        #region Local Private Fields
        private const string traceCat = "Outlook.Addon.Mailboxes";
        /// <summary>
        /// Keyed by MailboxID. GetMailboxes and ResolveMailbox fill it, and ResolveMailbox reads it
        /// to match e-mail addresses without a server call.
        /// </summary>
        private readonly ConcurrentDictionary<string, Mailbox> mailboxesGuidDictionary = new ConcurrentDictionary<string, Mailbox>();
        /// <summary>
        /// Keyed by search text, with "" standing for the full list. It holds the filtered and
        /// sorted result, or the shared empty array.
        /// </summary>
        private readonly ConcurrentDictionary<string, IList<Mailbox>> mailboxesSearchDictionary = new ConcurrentDictionary<string, IList<Mailbox>>();
        /// <summary>
        /// Keyed by MailboxID; it holds the root FolderViewModel of each mailbox whose tree has
        /// been built.
        /// </summary>
        private readonly ConcurrentDictionary<string, FolderViewModel> mailboxRootFolders = new ConcurrentDictionary<string, FolderViewModel>();
        #endregion

        public ArchivingCoordinator ArchivingCoordinator { get; private set; }

        public FolderForestViewModel CurrentFolderForest
        {
            get { return currentFolderForest; }
            set { currentFolderForest = value; }
        }

        public string CurrentFriendlyFolderPath
        {
            get { return currentFriendlyFolderPath; }
            set { currentFriendlyFolderPath = value; }
        }

        /// <summary>
        /// Resets every cache, so the next GetMailboxes, GetMailboxFolders or ResolveMailbox call
        /// goes back to the server.
        /// </summary>
        public void Clear()
        {
            mailboxesGuidDictionary.Clear();
            mailboxesSearchDictionary.Clear();
            mailboxRootFolders.Clear();
            currentFolderForest = new FolderForestViewModel();
            currentFriendlyFolderPath = null;
        }

        #region Get the list of mailboxes
        /// <summary>
        /// Gets the current user mailbox.
        /// </summary>
        public Mailbox GetCurrentUserMailbox(IOwnerDialog ownerDialog)
        {
            // Initialize runs on every call; its result supplies both the current user mailbox and
            // the search mode.
            var InitializeResult = ArchivingCoordinator.ClientProxy.Initialize(ownerDialog);
            return InitializeResult.CurrentUserMailbox;
        }

        /// <summary>
        /// Gets the ID of the current user mailbox.
        /// </summary>
        public string GetCurrentUserGuid(IOwnerDialog ownerDialog)
        {
            var mailbox = GetCurrentUserMailbox(ownerDialog);
            return mailbox.MailboxID;
        }

        /// <summary>
        /// Gets the mailbox search mode.
        /// </summary>
        public ADSearchMode GetMailboxSearchMode(IOwnerDialog ownerDialog)
        {
            var InitializeResult = ArchivingCoordinator.ClientProxy.Initialize(ownerDialog);
            return InitializeResult.SearchMode;
        }
        #endregion

        #region The Comparers
        /// <summary>
        /// Use a culture-sensitive comparer for mailbox Display Names because we want to sort them in a culture-sensive way (e.g. automatic sorting of national characters, we need this on Outlook)
        /// </summary>
        public static readonly StringComparer MailboxDisplayNameComparer = StringComparer.CurrentCultureIgnoreCase;

        /// <summary>
        /// Use a culture-sensitive comparer for mailbox email addresses because we want to sort them in a culture-sensive way (e.g. automatic sorting of national characters, we need this on Outlook)
        /// </summary>
        public static readonly StringComparer MailboxEmailAddressComparer = StringComparer.CurrentCultureIgnoreCase;
        #endregion

        #region Get Mailboxes
        private static readonly Mailbox[] mailboxesEmptyArray = new Mailbox[0];

        /// <summary>
        /// Gets the list of allowed mailboxes (no search term is specified).
        /// </summary>
        public IList<Mailbox> GetMailboxes(IOwnerDialog ownerDialog)
        {
            return GetMailboxes(null, ownerDialog);
        }

        /// <summary>
        /// Searches for allowed mailboxes.
        /// </summary>
        public IList<Mailbox> GetMailboxes(string searchText, IOwnerDialog ownerDialog)
        {
            return GetMailboxes(searchText, true, false, ownerDialog);
        }

        /// <summary>
        /// Gets the mailboxes.
        /// </summary>
        /// <param name="searchText">The search text. Specify <see cref="string.Empty"/> to request all mailboxes.</param>
        /// <param name="allowSearch">A value indicating whether the search result may be retrieved from the archiving server (otherwise, only cached results will be returned).</param>
        /// <param name="allowCache">A value indicating whether cached results may be used (otherwise, the request will be forwarded to the archiving server even when cached results are available).</param>
        /// <param name="ownerDialog">The owner dialog.</param>
        /// <returns>A list of mailboxes (possibly empty). <b>Never</b> <see langword="null" />.</returns>
        public IList<Mailbox> GetMailboxes(string searchText, bool allowSearch, bool allowCache, IOwnerDialog ownerDialog)
        {
            // Null is normalized to "" so that "no search" and "all mailboxes" share one cache
            // key.
            if (searchText == null)
            {
                searchText = "";
            }

            IList<Mailbox> mailboxes = null;

            // The two-argument overload passes allowCache false, so it always reaches the server
            // but still refreshes this cache.
            if (allowCache && mailboxesSearchDictionary.TryGetValue(searchText, out mailboxes))
            {
                return mailboxes;
            }

            if (allowSearch)
            {
                // A blank search returns a list only when the server's search mode is list. In any
                // other mode mailboxes stays null and the result is the empty array.
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    var searchMode = GetMailboxSearchMode(ownerDialog);
                    if (searchMode == ADSearchMode.list)
                    {
                        // The bool result is ignored; only the out value counts, and a null there
                        // also leads to the empty array.
                        ArchivingCoordinator.ClientProxy.TryGetAllAllowedMailboxes(out mailboxes, ownerDialog);
                    }
                }
                else
                {
                    mailboxes = ArchivingCoordinator.ClientProxy.SearchAllowedMailboxes(searchText, ownerDialog);
                }
            }

            if (mailboxes != null)
            {
                // Invalid mailboxes are dropped and traced. The rest are sorted by display name,
                // then by e-mail, both with current-culture, case-insensitive comparison.
                mailboxes = mailboxes
                    .Where(CheckMailbox)
                    .OrderBy(mailbox => mailbox.DisplayName, MailboxDisplayNameComparer)
                    .ThenBy(mailbox => mailbox.MailboxEmail, MailboxEmailAddressComparer)
                    .ToList();

                foreach (var mailbox in mailboxes)
                {
                    // Later results replace earlier entries with the same MailboxID, so the ID
                    // cache holds the latest copy.
                    mailboxesGuidDictionary[mailbox.MailboxID] = mailbox;
                }
            }
            else
            {
                // A shared, fixed-size array, so callers get an empty list rather than null but
                // cannot add to it.
                mailboxes = mailboxesEmptyArray;
            }

            // Results are stored only when a server request was allowed, so a cache-only miss,
            // which returns the empty array, leaves no entry behind.
            if (allowSearch)
            {
                mailboxesSearchDictionary[searchText] = mailboxes;
            }

            return mailboxes;
        }

        /// <summary>
        /// Validates the mailbox.
        /// </summary>
        /// <param name="mailbox">The mailbox.</param>
        /// <exception cref="MailboxResultException">Mailbox properties are invalid.</exception>
        public static void ValidateMailbox(Mailbox mailbox)
        {
            // A mailbox passes only when it is non-null, its ID, e-mail, display name and user
            // name are non-empty, and UserHash is neither 0 nor -1.
            if (mailbox == null || string.IsNullOrEmpty(mailbox.MailboxID) || string.IsNullOrEmpty(mailbox.MailboxEmail) || string.IsNullOrEmpty(mailbox.DisplayName) || string.IsNullOrEmpty(mailbox.UserName) || mailbox.UserHash == 0L || mailbox.UserHash == -1L)
            {
                throw new MailboxResultException(mailbox);
            }
        }

        /// <summary>
        /// Determines whether the specified mailbox is valid.
        /// </summary>
        /// <param name="mailbox">The mailbox.</param>
        public static bool CheckMailbox(Mailbox mailbox)
        {
            try
            {
                ValidateMailbox(mailbox);
                return true;
            }
            catch (MailboxResultException mre)
            {
                // The exception is traced rather than rethrown, so one bad mailbox removes only
                // itself from a GetMailboxes result.
                Trace.WriteLine(mre, traceCat);
                return false;
            }
        }
        #endregion

        #region Get Mailbox Folders
        private FolderForestViewModel currentFolderForest = new FolderForestViewModel();

        /// <summary>
        /// Gets the mailbox folders.
        /// </summary>
        /// <param name="mailbox">The mailbox.</param>
        public FolderViewModel GetMailboxFolders(Mailbox mailbox, IOwnerDialog ownerDialog)
        {
            // The short overload never uses the cache, so every call fetches the tree again and
            // replaces the cached root.
            return GetMailboxFolders(mailbox, false, ownerDialog);
        }

        /// <summary>
        /// Gets the mailbox folders.
        /// </summary>
        /// <param name="mailbox">The mailbox.</param>
        /// <param name="useCache">if set to <c>true</c>, uses data from cache.</param>
        public FolderViewModel GetMailboxFolders(Mailbox mailbox, bool useCache, IOwnerDialog ownerDialog)
        {
            FolderViewModel folderViewModel = null;
            if (useCache && mailboxRootFolders.TryGetValue(mailbox.MailboxID, out folderViewModel))
            {
                return folderViewModel;
            }

            // The server result is changed in place by AddDefaultFolders before the view models
            // are built from it.
            var rootFolder = ArchivingCoordinator.ClientProxy.GetFolderStructureForMailbox(mailbox.MailboxID, ownerDialog);

            folderViewModel = ConstructFolderViewModel(rootFolder, mailbox, ownerDialog);

            mailboxRootFolders[mailbox.MailboxID] = folderViewModel;

            return folderViewModel;
        }

        private FolderViewModel ConstructFolderViewModel(MailboxRootFolder rootFolder, Mailbox mailbox, IOwnerDialog ownerDialog)
        {
            AddDefaultFolders(rootFolder, mailbox);

            return ConstructFolderViewModel(rootFolder, mailbox, null, ownerDialog);
        }

        private void AddDefaultFolders(MailboxRootFolder rootFolder, Mailbox mailbox)
        {
            // Default IDs are the mailbox ID prefixed with "I_" or "S_". A folder with that exact
            // ID is added only if the server did not already return one.
            string inboxFolderID = "I_" + mailbox.MailboxID;
            string inboxFolderName = FolderResources.FolderName_Inbox;

            string sentItemsFolderID = "S_" + mailbox.MailboxID;
            string sentItemsFolderName = FolderResources.FolderName_SentItems;

            AddDefaultFolder(rootFolder, inboxFolderID, inboxFolderName);
            AddDefaultFolder(rootFolder, sentItemsFolderID, sentItemsFolderName);
        }

        private void AddDefaultFolder(MailboxRootFolder rootFolder, string defaultFolderID, string defaultFolderName)
        {
            // The match uses case-sensitive string Equals on FolderID, and only the direct
            // subfolders of the root are checked.
            bool defaultFolderExists = rootFolder.SubFolders.Any(subFolder => subFolder.FolderID.Equals(defaultFolderID));
            if (!defaultFolderExists)
            {
                var defaultFolder = new MailboxFolder
                {
                    FolderID = defaultFolderID,
                    FolderName = defaultFolderName
                };

                rootFolder.SubFolders.Add(defaultFolder);
            }
        }

        private FolderViewModel ConstructFolderViewModel(MailboxRootFolder folder, Mailbox mailbox, FolderViewModel parent, IOwnerDialog ownerDialog)
        {
            // This runs for every node in the tree, so each folder triggers its own
            // ClientProxy.Initialize call.
            var isCurrentUser = mailbox.MailboxID == GetCurrentUserGuid(ownerDialog);

            var folderViewModel = new FolderViewModel
            {
                Folder = folder,
                Mailbox = mailbox,
                IsCurrentUser = isCurrentUser,
                Parent = parent,
                Children = new ObservableCollection<FolderViewModel>()
            };

            // PopulateDisplayInfo must run before the children are built, because the parent's
            // DisplayName check in ConstructChildFoldersViewModels reads the node after this call.
            folderViewModel.PopulateDisplayInfo();

            // The iterator is lazy: each child, and its whole subtree, is built only as this
            // foreach pulls it.
            var childrenFolderViewModels = ConstructChildFoldersViewModels(folder.SubFolders, folderViewModel, ownerDialog);
            foreach (var childFolderViewModel in childrenFolderViewModels)
            {
                folderViewModel.AddChild(childFolderViewModel);
            }

            return folderViewModel;
        }

        private IEnumerable<FolderViewModel> ConstructChildFoldersViewModels(IEnumerable<MailboxRootFolder> childFolders, FolderViewModel parentFolderViewModel, IOwnerDialog ownerDialog)
        {
            if (childFolders == null) yield break;

            if (!childFolders.Any()) yield break;

            var mailbox = parentFolderViewModel.Mailbox;

            foreach (var folder in childFolders)
            {
                var childFolderViewModel = ConstructFolderViewModel(folder, mailbox, parentFolderViewModel, ownerDialog);
                // A child whose DisplayName is empty is dropped together with its entire subtree.
                if (string.IsNullOrEmpty(childFolderViewModel.DisplayName)) continue;

                yield return childFolderViewModel;
            }
        }
        #endregion

        #region DetermineTargetFolder
        /// <summary>
        /// Determines the target folder.
        /// </summary>
        /// <param name="friendlyFolderPath">The folder path.</param>
        /// <param name="targetMailbox">Receives the target mailbox.</param>
        /// <param name="targetFolderPath">Receives the target folder path.</param>
        public void DetermineTargetFolder(FolderViewModel selectedFolder, string friendlyFolderPath, out Mailbox targetMailbox, out string targetFolderPath, IOwnerDialog ownerDialog)
        {
            // When the typed path equals the selected folder's own friendly path (ordinal,
            // case-insensitive), the selected folder is used directly, with no parsing or server
            // lookup. Root folders never take this shortcut.
            if (selectedFolder != null && !selectedFolder.IsRoot && !string.IsNullOrWhiteSpace(friendlyFolderPath))
            {
                var selectedFolderPath = selectedFolder.GetFriendlyFolderPath();
                if (friendlyFolderPath.Equals(selectedFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    targetMailbox = selectedFolder.Mailbox;
                    targetFolderPath = selectedFolder.GetFormalFolderPath();
                    return;
                }
            }

            // The friendly folder path starts with either <mailbox e-mail>\ or with two leading backslashes, followed by <mailbox e-mail>\<folder hierarchy separated by backslashes>.

            var parts = SplitFriendlyFolderPath(friendlyFolderPath);

            // SplitFriendlyFolderPath always returns at least one part, and the first part is
            // taken as the mailbox e-mail.
            var emailAddress = parts[0];

            var mailbox = ResolveMailbox(emailAddress, ownerDialog);

            var folderNames = parts.Skip(1).ToList();

            // If only the mailbox was given, as in "user@host", folderNames is empty and
            // targetFolderPath becomes null.
            var formalFolderPath = ConstructFormalFolderPath(folderNames, mailbox.MailboxID);

            targetMailbox = mailbox;
            targetFolderPath = formalFolderPath;
        }

        private static string ConstructFormalFolderPath(IList<string> formalFolderPathParts, string mailboxGuid)
        {
            // The result is the escaped names joined by '|', a tab, then the root folder ID
            // followed by Count - 1 pipes. For example, ["Inbox","Sub"] gives "Inbox|Sub", a tab,
            // and the ID of Inbox plus "|", assuming EscapeFolderPathName leaves these names
            // unchanged.
            if (formalFolderPathParts.Count == 0)
            {
                return null;
            }

            var rootFolderName = formalFolderPathParts[0];
            var rootFolderID = FolderViewModel.GetFormalFolderPathID(rootFolderName, mailboxGuid);

            var displaySb = formalFolderPathParts.Select(FolderPathResolver.EscapeFolderPathName);
            var parameter = string.Join("|", displaySb);

            var pipes = new string('|', formalFolderPathParts.Count() - 1);

            var command = rootFolderID + pipes;

            var result = string.Format("{0}\t{1}", parameter, command);
            return result;
        }

        private static IList<string> SplitFriendlyFolderPath(string friendlyFolderPath)
        {
            try
            {
                // Every FormatException raised below is wrapped in TargetFolderFormatException by
                // the catch at the end.
                if (string.IsNullOrEmpty(friendlyFolderPath))
                {
                    throw new FormatException("The target folder path cannot be specified as blank.");
                }

                if (friendlyFolderPath.Length < 3)
                {
                    throw new FormatException("The target folder path must consist of at least 3 characters.");
                }

                // Check if the friendly folder path starts with more than two backslashes

                var backslashCount = friendlyFolderPath.TakeWhile(c => c == '\\').Count();
                // One or two leading backslashes are stripped; three or more are rejected. Because
                // the length is at least 3, at least one character remains after stripping.
                if (backslashCount > 0)
                {
                    if (backslashCount > 2)
                    {
                        throw new FormatException("The target folder path cannot start with more than two backslashes.");
                    }

                    friendlyFolderPath = friendlyFolderPath.Substring(backslashCount);
                }

                // Remove the last backslash, if present

                if (friendlyFolderPath.Last() == '\\')
                {
                    friendlyFolderPath = friendlyFolderPath.Substring(0, friendlyFolderPath.Length - 1);
                }

                // Split into parts by unescaped backslashes
                var idx = 0;
                var parts = new List<string>();
                for (int i = 0; i <= friendlyFolderPath.Length; i++)
                {
                    // '/' escapes the next character, so "a/\b" stays one part. The raw part,
                    // still escaped, is handed to UnescapeFriendlyFolderPathName.
                    if (i < friendlyFolderPath.Length && friendlyFolderPath[i] == '/')
                    {
                        // Skip over the next character, which is escaped
                        i += 1;
                        continue;
                    }

                    // The i == Length pass closes the last part, which has no backslash after it.
                    if (i == friendlyFolderPath.Length || friendlyFolderPath[i] == '\\')
                    {
                        var part = friendlyFolderPath.Substring(idx, i - idx);
                        // Two backslashes in a row, or a leading one that was not stripped,
                        // produce an empty part and are rejected.
                        if (part == "")
                        {
                            throw new FormatException("The target folder path cannot contain any empty folder names. This is typically caused by the presence of two consecutive backslashes.");
                        }

                        var unescapedPart = FolderViewModel.UnescapeFriendlyFolderPathName(part);

                        parts.Add(unescapedPart);

                        idx = i + 1;
                    }
                }

                if (parts.Count == 0)
                {
                    throw new FormatException("The target folder path could not be split into parts.");
                }

                return parts;
            }
            catch (FormatException ex)
            {
                throw new TargetFolderFormatException(friendlyFolderPath, ex);
            }
        }

        private Mailbox ResolveMailbox(string emailAddress, IOwnerDialog ownerDialog)
        {
            // A snapshot of the cache values is searched with the culture-aware, case-insensitive
            // e-mail comparer, so only mailboxes loaded earlier are found here.
            var existingMailboxes = mailboxesGuidDictionary.Values.ToList();
            var mailbox = existingMailboxes.FirstOrDefault(m => MailboxEmailAddressComparer.Equals(emailAddress, m.MailboxEmail));

            if (mailbox == null)
            {
                // On a cache miss the server is asked. A null result throws
                // TargetMailboxNotResolvedException, and an invalid mailbox throws
                // MailboxResultException before it reaches the cache.
                mailbox = ArchivingCoordinator.ClientProxy.SearchUserMailboxFromEmail(emailAddress, ownerDialog);

                if (mailbox == null)
                {
                    throw new TargetMailboxNotResolvedException(emailAddress);
                }

                ValidateMailbox(mailbox);

                mailboxesGuidDictionary[mailbox.MailboxID] = mailbox;
            }

            return mailbox;
        }
        #endregion
    }
}
