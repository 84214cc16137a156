/*
 * Builds and parses folder path strings that identify Outlook folders: escaped display names
 * joined by '|', then a tab, then the matching escaped folder IDs joined by '|'. A store folder's
 * path is resolved by walking up its parents until it reaches the store root or an ancestor whose
 * path is already cached. The path is then built from the top down, and each ancestor's path is
 * cached along the way; file system paths are built from directory names with empty IDs. Inbox,
 * Sent Items and Deleted Items IDs are a prefix plus the current user's mailbox ID, calendar IDs
 * are a prefix plus a source key or entry ID, and other folders use a source key or entry ID, or
 * nothing, depending on a setting. Paths can be made relative to a base folder, concatenated, or
 * translated for another mailbox, and every result is cached per instance until Clear empties the
 * caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BradaTro.Web.Services.Base;
using Redemption;
using BradaTro.Outlook.Addon.Core.Properties;
using System.Resources;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides methods for resolving and constructing folder paths.
    /// </summary>
    public class FolderPathResolver
    {
        #region Fields
        /// <summary>
        /// Category passed to Trace.WriteLine for this class's warnings.
        /// </summary>
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// Characters that a preceding backslash escapes inside a path part. Tab is not here
        /// because escaping turns a tab into a space, which cannot be undone.
        /// </summary>
        private static readonly char[] escapedChars = new char[] { '\\', '|' };
        /// <summary>
        /// Prefix for calendar folder IDs; unlike the other prefixes it is followed by the folder's
        /// source key or entry ID, not a mailbox ID.
        /// </summary>
        private static string calendarFolderPrefix = "C_";

        /// <summary>
        /// Prefixes for the only three default folder kinds this class handles. The keys form
        /// DefaultFoldersKinds, and GetDefaultFoldersPathIDs builds one ID per value, so the
        /// prefixes must stay distinct or ToDictionary would throw.
        /// </summary>
        private static readonly IDictionary<rdoDefaultFolders, string> defaultFoldersPrefixes = new Dictionary<rdoDefaultFolders, string>
        {
            { rdoDefaultFolders.olFolderInbox, "I_" },
            { rdoDefaultFolders.olFolderSentMail, "S_" },
            { rdoDefaultFolders.olFolderDeletedItems, "D_" },
        };

        /// <summary>
        /// Lazy, so the resource strings are read once, on first use, and keep the culture that was
        /// active at that moment.
        /// </summary>
        private static readonly Lazy<IDictionary<rdoDefaultFolders, string>> defaultFoldersDisplayNames = new Lazy<IDictionary<rdoDefaultFolders, string>>(GenerateDefaultFoldersDisplayNames);
        private static readonly Lazy<IDictionary<rdoDefaultFolders, string>> defaultFoldersResourceNames = new Lazy<IDictionary<rdoDefaultFolders, string>>(GenerateDefaultFoldersResourceNames);
        /// <summary>
        /// Case-insensitive current-culture comparison used when matching a folder's name against
        /// localized default folder names.
        /// </summary>
        public static readonly StringComparer DefaultFolderNameComparer = StringComparer.CurrentCultureIgnoreCase;

        /// <summary>
        /// Caches the default folder path IDs of each mailbox.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDictionary<string, string>> defaultFoldersPathIDs = new ConcurrentDictionary<string, IDictionary<string, string>>();

        /// <summary>
        /// Caches the full folder paths.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> folderPaths = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Caches relative folder paths.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, string>, string> relativeFolderPaths = new ConcurrentDictionary<Tuple<string, string>, string>();

        /// <summary>
        /// Caches the translated folder paths.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, string, bool>, string> translatedFolderPaths = new ConcurrentDictionary<Tuple<string, string, bool>, string>();
        #endregion Fields

        #region Properties

        /// <summary>
        /// Set once by the constructor; supplies the StoreManager and the client proxy used to look
        /// up the current user's mailbox.
        /// </summary>
        public ArchivingCoordinator ArchivingCoordinator
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the three kinds that have a prefix.
        /// </summary>
        public static ICollection<rdoDefaultFolders> DefaultFoldersKinds
        {
            get { return defaultFoldersPrefixes.Keys; }
        }

        public static IDictionary<rdoDefaultFolders, string> DefaultFoldersDisplayNames
        {
            get { return defaultFoldersDisplayNames.Value; }
        }

        /// <summary>
        /// Maps each kind to the resource property name, not to localized text, so the name can be
        /// looked up in any culture.
        /// </summary>
        public static IDictionary<rdoDefaultFolders, string> DefaultFoldersResourceNames
        {
            get { return defaultFoldersResourceNames.Value; }
        }

        public StoreManager StoreManager
        {
            get { return ArchivingCoordinator.StoreManager; }
        }
        #endregion Properties

        #region Constructors

        internal FolderPathResolver(ArchivingCoordinator archivingCoordinator)
        {
            this.ArchivingCoordinator = archivingCoordinator;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reads the localized names once for the DefaultFoldersDisplayNames lazy value.
        /// </summary>
        private static IDictionary<rdoDefaultFolders, string> GenerateDefaultFoldersDisplayNames()
        {
            return new Dictionary<rdoDefaultFolders, string>
            {
                { rdoDefaultFolders.olFolderInbox, FolderResources.FolderName_Inbox },
                { rdoDefaultFolders.olFolderSentMail, FolderResources.FolderName_SentItems },
                { rdoDefaultFolders.olFolderDeletedItems, FolderResources.FolderName_DeletedItems },

            };
        }

        /// <summary>
        /// Extracts the property names from the lambdas, giving resource keys that stay valid
        /// whatever the culture.
        /// </summary>
        private static IDictionary<rdoDefaultFolders, string> GenerateDefaultFoldersResourceNames()
        {
            return new Dictionary<rdoDefaultFolders, string>
            {
                { rdoDefaultFolders.olFolderInbox, ReflectionHelper.ExtractPropertyName(() => FolderResources.FolderName_Inbox) },
                { rdoDefaultFolders.olFolderSentMail, ReflectionHelper.ExtractPropertyName(() => FolderResources.FolderName_SentItems) },
                { rdoDefaultFolders.olFolderDeletedItems, ReflectionHelper.ExtractPropertyName(() => FolderResources.FolderName_DeletedItems) },
            };
        }

        /// <summary>
        /// Returns a prefix for default folders, calendars and top-level folders named like a
        /// default folder, or null for ordinary folders. The store's known default folders are
        /// checked first by entry ID. A kind that has no prefix, such as one outside the three
        /// listed, falls through to the later checks.
        /// </summary>
        internal string GetDefaultFolderPrefix(RDOFolder folder)
        {
            // If the current folder is a default folder, the its default folder kind is found in the defaultFolders dictionary.
            // Otherwise, the default folder kind remains undefined.
            var defaultFolders = StoreManager.GetDefaultFolders(folder);
            rdoDefaultFolders defaultFolderKind;
            string defaultFolderPrefix;
            if (defaultFolders.TryGetValue(folder.EntryID, out defaultFolderKind) && defaultFoldersPrefixes.TryGetValue(defaultFolderKind, out defaultFolderPrefix))
            {
                return defaultFolderPrefix;
            }
            // UsingComObject scopes the parent COM object to the root check, so only a bool leaves
            // the lambda.
            var folderParent = MarshalHelper.UsingComObject(folder.Parent, parent => StoreManager.IsRootFolder(parent));

            // The calendar check comes before the name match, so a top-level calendar named like a
            // default folder still gets the calendar prefix.
            if (IsCalendarFolder(folder))
                return calendarFolderPrefix;

            // Name matching applies only directly under the root. For example, a folder named
            // "Inbox" nested two levels deep returns null.
            if (folderParent)
                return GetDefaultFolderPrefix(folder.Name);

            return null;
        }

        /// <summary>
        /// Treats any failure to read PR_CONTAINER_CLASS as "not a calendar" and only traces the
        /// error.
        /// </summary>
        private bool IsCalendarFolder(RDOFolder folder)
        {
            bool isCalFolder = false;
            try
            {
                // Read as dynamic; a missing or non-string value ends up in the catch or fails the
                // comparison.
                dynamic folderType = folder[MAPITags.PR_CONTAINER_CLASS];
                if (!string.IsNullOrEmpty(folderType) && folderType.Equals("IPF.Appointment"))
                {
                    isCalFolder = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Failed while checking if current folder is a calendar folder with [{0}]", ex.ToString(), traceCat));
            }

            return isCalFolder;
        }

        /// <summary>
        /// Maps a display name to a default folder prefix using the resource names, returning the
        /// first kind whose name matches or null.
        /// </summary>
        public static string GetDefaultFolderPrefix(string folderDisplayName)
        {
            var folderResourcesAssembly = typeof(FolderResources).Assembly;
            var folderResourceManager = FolderResources.ResourceManager;

            foreach (var defaultFolderDisplayNameKVP in DefaultFoldersResourceNames)
            {
                var defaultFolderKind = defaultFolderDisplayNameKVP.Key;
                var defaultFolderDisplayName = defaultFolderDisplayNameKVP.Value;

                // When enabled, a name localized in any culture the resources provide is accepted,
                // for example a mailbox created under another language.
                if (Settings.Default.ResolveDefaultFolderNamesAgainstAllCultures)
                {
                    var defaultFolderDisplayNames = ResourceStringGlobalizer.Current.GetStrings(folderResourcesAssembly, folderResourceManager, defaultFolderDisplayName);
                    if (!defaultFolderDisplayNames.Contains(folderDisplayName, DefaultFolderNameComparer))
                        continue;
                    var defaultFolderPrefix = defaultFoldersPrefixes[defaultFolderKind];
                    return defaultFolderPrefix;
                }
                else
                {
                    // GetString without a culture uses the current UI culture, so only that
                    // culture's name matches.
                    var localDefaultFolderDisplayName = folderResourceManager.GetString(defaultFolderDisplayName);
                    if (!DefaultFolderNameComparer.Equals(localDefaultFolderDisplayName, folderDisplayName))
                        continue;
                    var defaultFolderPrefix = defaultFoldersPrefixes[defaultFolderKind];
                    return defaultFolderPrefix;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the path of the folder holding the mail item. It throws ArgumentException when
        /// the parent is not a folder.
        /// </summary>
        public string GetLocalFolderPath(RDOMail mailItem, IOwnerDialog ownerDialog)
        {
            return mailItem.UsingParent<string>(parent =>
            {
                RDOFolder parentFolder = parent as RDOFolder;
                if (parentFolder == null)
                    throw new ArgumentException("Parent of mail item is not a folder.", "mailItem");

                return GetLocalFolderPath(parentFolder, ownerDialog);
            });
        }

        /// <summary>
        /// Returns the full path of a store folder, from the cache if possible. On a miss,
        /// ResolveFolderPathParts collects the uncached folders and ConstructFolderPath caches each
        /// one's path.
        /// </summary>
        public string GetLocalFolderPath(RDOFolder folder, IOwnerDialog ownerDialog)
        {
            // Attempt to get the folder path from the cache first.
            string folderKey = GetFolderKey(folder);
            string localFolderPath;
            if (folderPaths.TryGetValue(folderKey, out localFolderPath))
                return localFolderPath;

            // Cache initial fields.
            string initialFolderPath;
            IList<string> folderKeys, folderPathNames, folderPathIDs;
            // The lists come back ordered from the outermost uncached folder down to this folder,
            // along with the path of the nearest cached ancestor, if there is one.
            ResolveFolderPathParts(folder, out initialFolderPath, out folderKeys, out folderPathNames, out folderPathIDs, ownerDialog);

            // Construct folder path.
            localFolderPath = ConstructFolderPath(initialFolderPath, folderKeys, folderPathNames, folderPathIDs);
            return localFolderPath;
        }

        /// <summary>
        /// Walks from the folder up through its parents, gathering key, escaped name and escaped ID
        /// for each, leaf first.
        /// </summary>
        private void ResolveFolderPathParts(RDOFolder folder, out string initialFolderPath, out IList<string> folderKeys, out IList<string> folderPathNames, out IList<string> folderPathIDs, IOwnerDialog ownerDialog)
        {
            string initialFolderPathInner = null;
            IList<string> folderKeysInner = new List<string>();
            IList<string> folderPathNamesInner = new List<string>();
            IList<string> folderPathIDsInner = new List<string>();
            try
            {
                // initialFolderPathInner is reset on each callback, so afterwards it holds only
                // what the last visited folder found.
                MarshalHelper.IterateComObjects(folder, parentFolder => parentFolder.Parent, parentFolder => ResolveFolderPathPart(parentFolder, folderKeysInner, folderPathNamesInner, folderPathIDsInner, out initialFolderPathInner, ownerDialog), false);
            }
            finally
            {
                // Assigned in finally so the out values are set from whatever was gathered, even
                // if the walk throws partway.
                initialFolderPath = initialFolderPathInner;
                // Reversing turns leaf-first order into top-down order, which ConstructFolderPath
                // expects.
                folderKeys = folderKeysInner.Reverse().ToList();
                folderPathNames = folderPathNamesInner.Reverse().ToList();
                folderPathIDs = folderPathIDsInner.Reverse().ToList();
            }
        }

        /// <summary>
        /// Adds one folder's parts to the lists. It returns true only when the walk should move on
        /// to the parent; false marks the end of the path.
        /// </summary>
        private bool ResolveFolderPathPart(RDOFolder folder, IList<string> folderKeys, IList<string> folderPathNames, IList<string> folderPathIDs, out string initialFolderPath, IOwnerDialog ownerDialog)
        {
            initialFolderPath = null;

            // Determine if a file path was loaded.
            bool isRootFolder = StoreManager.IsRootFolder(folder);
            // The store root is left out of a non-root folder's path. When the starting folder is
            // itself the root, it is recorded as the only part.
            if (isRootFolder && folderKeys.Any())
                return false;

            // Detect infinite recursion loops.
            string folderKey = GetFolderKey(folder);
            // Repeated keys mean the parent chain is cyclic; throwing stops the walk from going on
            // forever.
            if (folderKeys.Contains(folderKey))
                throw new ApplicationException("Infinite recursion loop detected when resolving parent folders.");

            // Determine if the current folder's path was loaded.
            if (folderPaths.TryGetValue(folderKey, out initialFolderPath))
                return false;

            // Initialize fields.
            string folderPathName = GetFolderPathName(folder);
            string folderPathID = GetFolderPathID(folder, ownerDialog);

            // Cache fields.
            folderKeys.Add(folderKey);
            folderPathNames.Add(folderPathName);
            folderPathIDs.Add(folderPathID);

            if (isRootFolder)
                return false;

            return true;
        }

        /// <summary>
        /// Appends each part to the initial path, with '|' before every part except the first of a
        /// path that has no initial prefix. After each step it caches the partial path under that
        /// folder's key, so every ancestor gets cached too. It returns null when no parts are
        /// given.
        /// </summary>
        private string ConstructFolderPath(string initialFolderPath, IList<string> folderKeys, IList<string> folderPathNames, IList<string> folderPathIDs)
        {
            string folderKey = null;
            string folderPath = null;
            StringBuilder folderPathNames0 = new StringBuilder(), folderPathIDs0 = new StringBuilder();

            // Initial folder path.
            if (initialFolderPath != null)
            {
                string folderPathNamesCombined, folderPathIDsCombined;
                // The cached prefix is split back into its name and ID halves so new parts can be
                // appended to each half separately.
                SplitFolderPath(initialFolderPath, out folderPathNamesCombined, out folderPathIDsCombined);
                folderPathNames0.Append(folderPathNamesCombined);
                folderPathIDs0.Append(folderPathIDsCombined);
            }

            // Total all fields.
            for (int i = 0; i < folderKeys.Count; i++)
            {
                // Cache fields.
                if (i > 0 || initialFolderPath != null)
                    folderPathNames0.Append('|');
                folderPathNames0.Append(folderPathNames[i]);
                if (i > 0 || initialFolderPath != null)
                    folderPathIDs0.Append('|');
                folderPathIDs0.Append(folderPathIDs[i]);

                // Cache the current folder path.
                folderKey = folderKeys[i];
                // For example, with no initial path and the parts ("Inbox","I_42") then ("A",""),
                // the first step caches "Inbox\tI_42" and the second caches and returns
                // "Inbox|A\tI_42|".
                folderPath = CombineFolderPath(folderPathNames0, folderPathIDs0);
                // Null keys come from the key-less overloads and mean the path is not cached.
                if (folderKey != null)
                    folderPaths.TryAdd(folderKey, folderPath);
            }

            // Return the current folder path.
            return folderPath;
        }

        /// <summary>
        /// Builds a path from ready-made parts, supplying null keys.
        /// </summary>
        private string ConstructFolderPath(IList<string> folderPathNames, IList<string> folderPathIDs)
        {
            // Folder paths built from parts alone are not cached.
            IList<string> folderKeys = Enumerable.Repeat<string>(null, folderPathNames.Count).ToList();
            return ConstructFolderPath(null, folderKeys, folderPathNames, folderPathIDs);
        }

        /// <summary>
        /// Builds a path whose IDs are all empty, one per name.
        /// </summary>
        private string ConstructFolderPath(IList<string> folderPathNames)
        {
            IList<string> folderPathIDs = folderPathNames.Select(folderPathName => "").ToList();
            return ConstructFolderPath(folderPathNames, folderPathIDs);
        }

        /// <summary>
        /// Builds a path from a file's directory chain, with empty IDs and no caching.
        /// </summary>
        public string GetLocalFolderPath(FileInfo sourceFileInfo)
        {
            List<string> folderPathNames = new List<string>();
            for (DirectoryInfo directory = sourceFileInfo.Directory; directory != null; directory = directory.Parent)
            {
                string directoryName = directory.Name;
                folderPathNames.Add(directoryName);
                // At the top directory, any leading text of its full path that comes before its
                // name is kept as an extra outermost part.
                if (directory.Parent == null)
                {
                    // Clone the source path if the path was not root.
                    var sourcePath = directory.FullName;

                    // Determine if the source path is not root.
                    if (!sourcePath.Equals(directoryName) && sourcePath.EndsWith(directoryName))
                    {
                        // For example, if the top directory reports the name "B" and the full path
                        // "A\B", offset is 3-1-1=1, the character at 1 is a separator, and "A" is
                        // added.
                        int offset = sourcePath.Length - directoryName.Length - 1;
                        if (sourcePath[offset] == Path.DirectorySeparatorChar || sourcePath[offset] == Path.AltDirectorySeparatorChar)
                        {
                            var sourcePathPrefix = sourcePath.Substring(0, offset);
                            folderPathNames.Add(sourcePathPrefix);
                        }
                    }
                }
            }
            // Names were gathered leaf first, so they are escaped and then reversed into top-down
            // order.
            folderPathNames = folderPathNames.Select(EscapeFolderPathName).Reverse().ToList();
            return ConstructFolderPath(folderPathNames);
        }

        public static string CombineFolderPath(StringBuilder folderPathNames, StringBuilder folderPathIDs)
        {
            return CombineFolderPath(folderPathNames.ToString(), folderPathIDs.ToString());
        }

        /// <summary>
        /// The tab is the only separator between the name and ID halves; escaped parts never
        /// contain one, because escaping turns tabs into spaces.
        /// </summary>
        public static string CombineFolderPath(string folderPathNames, string folderPathIDs)
        {
            return string.Format("{0}\t{1}", folderPathNames, folderPathIDs);
        }

        /// <summary>
        /// Splits at the first tab and throws if there is none.
        /// </summary>
        public static void SplitFolderPath(string folderPath, out string folderPathNames, out string folderPathIDs)
        {
            int index = folderPath.IndexOf('\t');
            if (index == -1)
                throw new ArgumentException("The specified folder path does not contain a tab character ('\t').", "folderPath");
            folderPathNames = folderPath.Substring(0, index);
            folderPathIDs = folderPath.Substring(index + 1);
        }

        /// <summary>
        /// Splits both halves into parts, optionally unescaping them, and throws if the counts
        /// differ. For example, "A|B\tx" has 2 names but 1 ID.
        /// </summary>
        public static void SplitFolderPath(string folderPath, out string[] folderPathNames, out string[] folderPathIDs, bool unescape)
        {
            string folderPathNamesCombined, folderPathIDsCombined;
            SplitFolderPath(folderPath, out folderPathNamesCombined, out folderPathIDsCombined);
            folderPathNames = SplitFolderPathNames(folderPathNamesCombined, unescape);
            folderPathIDs = SplitFolderPathIDs(folderPathIDsCombined, unescape);
            if (folderPathNames.Length != folderPathIDs.Length)
                throw new ArgumentException("The specified folder path does not contain an equal number of folder path names and folder path IDs.", "folderPath");
        }

        private static string[] SplitFolderPathNames(string folderPathNamesCombined, bool unescape)
        {
            var folderPathNames = SplitFolderPathParts(folderPathNamesCombined);
            if (unescape)
                folderPathNames = folderPathNames.Select(UnescapeFolderPathName).ToArray();
            return folderPathNames;
        }

        private static string[] SplitFolderPathIDs(string folderPathIDsCombined, bool unescape)
        {
            var folderPathIDs = SplitFolderPathParts(folderPathIDsCombined);
            if (unescape)
                folderPathIDs = folderPathIDs.Select(UnescapeFolderPathID).ToArray();
            return folderPathIDs;
        }

        /// <summary>
        /// Splits at every '|' that is not escaped. For example, "x\|y|z" gives ["x\|y","z"], and
        /// "a\\|b" gives ["a\\","b"] because the doubled backslash is one escape pair. Parts are
        /// returned still escaped.
        /// </summary>
        private static string[] SplitFolderPathParts(string folderPathPartsCombined)
        {
            IList<string> folderPathParts = new List<string>();

            int lastIndex = 0;
            int index;
            for (index = 0; index < folderPathPartsCombined.Length; index++)
            {
                // Skips the escaped character so an escaped '|' is not taken as a separator.
                if (IsEscapeSequence(folderPathPartsCombined, index))
                {
                    index++;
                }
                else if (folderPathPartsCombined[index] == '|')
                {
                    string folderPathPart = folderPathPartsCombined.Substring(lastIndex, index - lastIndex);
                    folderPathParts.Add(folderPathPart);
                    lastIndex = index + 1;
                }
            }

            // Add last part if the loop processed any characters that were not parsed.
            string folderPathPart1 = folderPathPartsCombined.Substring(lastIndex, folderPathPartsCombined.Length - lastIndex);
            // The trailing part is always added, so an empty string yields one empty part and "a|"
            // yields ["a",""].
            folderPathParts.Add(folderPathPart1);

            return folderPathParts.AsArray();
        }

        /// <summary>
        /// Builds a cache key from folder path, entry ID and store ID. The folder path is empty
        /// when the object is not an RDOFolder2.
        /// </summary>
        private string GetFolderKey(RDOFolder folder)
        {
            // Initialize fields.
            string folderEntryID = folder.EntryID;
            string folderStoreID = folder.StoreID;
            string folderPath = "";

            RDOFolder2 folder2 = folder as RDOFolder2;
            if (folder2 != null)
            {
                // Use a replacement for the Redemption object id as the folder path in combination with the entry id should always be unique (much less processing than looking up an object id).
                folderPath = folder2.FolderPath;
            }

            // Return folder key.
            string folderKey = string.Format("{0}:{1}:{2}", folderPath, folderEntryID, folderStoreID);
            return folderKey;
        }

        private string GetFolderPathName(RDOFolder folder)
        {
            string folderPathName = folder.Name;
            return EscapeFolderPathName(folderPathName);
        }

        public static string EscapeFolderPathName(string folderPathName)
        {
            return EscapeFolderPathPart(folderPathName);
        }

        public static string EscapeFolderPathID(string folderPathID)
        {
            return EscapeFolderPathPart(folderPathID);
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added for pipes are not doubled again.
        /// For example, "a\b|c" becomes "a\\b\|c", and a tab becomes a space.
        /// </summary>
        private static string EscapeFolderPathPart(string folderPathPart)
        {
            string folderPathPartEscaped = folderPathPart.Replace(@"\", @"\\").Replace("|", @"\|").Replace("\t", " ");
            return folderPathPartEscaped;
        }

        public static string UnescapeFolderPathName(string folderPathName)
        {
            return UnescapeFolderPathPart(folderPathName);
        }

        public static string UnescapeFolderPathID(string folderPathID)
        {
            return UnescapeFolderPathPart(folderPathID);
        }

        /// <summary>
        /// Reverses EscapeFolderPathPart except for tabs: "\\" becomes "\" and "\|" becomes "|".
        /// Any other backslash is kept as is.
        /// </summary>
        private static string UnescapeFolderPathPart(string folderPathPart)
        {
            var sb = new StringBuilder(folderPathPart.Length);
            for (int i = 0; i < folderPathPart.Length; i++)
            {
                if (IsEscapeSequence(folderPathPart, i))
                {
                    sb.Append(folderPathPart[i + 1]);
                    i++; // skip character
                }
                else
                {
                    sb.Append(folderPathPart[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// True only for a backslash that has a following character which is '\' or '|'. A trailing
        /// backslash, or one before another character, is literal.
        /// </summary>
        private static bool IsEscapeSequence(string folderPathPart, int index)
        {
            return folderPathPart[index] == '\\' && index < folderPathPart.Length - 1 && escapedChars.Contains(folderPathPart[index + 1]);
        }

        /// <summary>
        /// Chooses the ID form for one folder and escapes it. A COMException while finding the
        /// prefix makes the folder count as an ordinary folder.
        /// </summary>
        private string GetFolderPathID(RDOFolder folder, IOwnerDialog ownerDialog)
        {
            string folderPathID = null;
            string defaultFolderPrefix = null;
            try
            {
                defaultFolderPrefix = GetDefaultFolderPrefix(folder);
            }
            catch (COMException)
            {
                // Treat the folder as a regular folder.
            }

            // Default folders and calendars get a prefixed ID. Otherwise the
            // UploadOutlookFoldersEntryIDs setting decides between an entry-based ID and an empty
            // one.
            if (defaultFolderPrefix != null)
            {
                // Use the default folders ids.
                folderPathID = GetDefaultFolderPathID(folder, defaultFolderPrefix, false, ownerDialog);
            }
            else if (Settings.Default.UploadOutlookFoldersEntryIDs)
            {
                // Use the folder entryids.
                folderPathID = GetFolderPathEntryID(folder);
            }
            else
            {
                // Use no folder id.
                folderPathID = "";
            }

            // The only escaping step for this ID, since GetDefaultFolderPathID is called here with
            // escape set to false.
            folderPathID = EscapeFolderPathID(folderPathID);
            return folderPathID;
        }

        /// <summary>
        /// Calendar IDs use the folder's own source key or entry ID. Other default folders use the
        /// current user's mailbox ID from ClientProxy.Initialize.
        /// </summary>
        private string GetDefaultFolderPathID(RDOFolder folder, string defaultFolderPrefix, bool escape, IOwnerDialog ownerDialog)
        {
            // Initialize required fields.
            string folderPathID = string.Empty;

            if (defaultFolderPrefix.Equals(calendarFolderPrefix))
            {
                // Calendar folders always use the entryids.
                folderPathID = defaultFolderPrefix + GetFolderPathEntryID(folder);
            }
            else
            {
                var initializationData = ArchivingCoordinator.ClientProxy.Initialize(ownerDialog);
                var targetMailbox = initializationData.CurrentUserMailbox;
                folderPathID = GetDefaultFolderPathID(defaultFolderPrefix, targetMailbox, escape);
            }
            return folderPathID;
        }

        /// <summary>
        /// For example, prefix "I_" and mailbox ID "42" give "I_42", escaped only when escape is
        /// true.
        /// </summary>
        private string GetDefaultFolderPathID(string defaultFolderPrefix, Mailbox targetMailbox, bool escape = false)
        {
            // Construct the default folder path id.
            string folderPathID = defaultFolderPrefix + targetMailbox.MailboxID;
            if (escape)
                folderPathID = EscapeFolderPathID(folderPathID);
            return folderPathID;
        }

        /// <summary>
        /// Builds a one-level path for a default folder of the given mailbox, such as
        /// "Inbox\tI_42". Kinds without both a prefix and a display name throw ArgumentException.
        /// </summary>
        public string GetDefaultFolderPath(rdoDefaultFolders defaultFolderKind, Mailbox targetMailbox)
        {
            string defaultFolderPrefix;
            string defaultFolderDisplayName;
            if (!defaultFoldersPrefixes.TryGetValue(defaultFolderKind, out defaultFolderPrefix) || !DefaultFoldersDisplayNames.TryGetValue(defaultFolderKind, out defaultFolderDisplayName))
            {
                throw new ArgumentException("The specified default folder kind is not supported.", "defaultFolderKind");
            }

            string escapedFolderPathName = EscapeFolderPathName(defaultFolderDisplayName);
            string defaultFolderPathID = GetDefaultFolderPathID(defaultFolderPrefix, targetMailbox, true);
            string relativeFolderPath = CombineFolderPath(escapedFolderPathName, defaultFolderPathID);
            return relativeFolderPath;
        }

        /// <summary>
        /// Prefers the PR_SOURCE_KEY property. Any failure reading or converting it falls back to
        /// the tail of the entry ID.
        /// </summary>
        private static string GetFolderPathEntryID(RDOFolder folder)
        {
            string folderPathEntryID = null;
            try
            {
                dynamic folderKindDynamic = folder[MAPITags.PR_SOURCE_KEY];
                folderPathEntryID = folderKindDynamic;
            }
            catch
            {
                // Fall through to alternate solution.
            }

            if (folderPathEntryID == null)
            {
                string folderEntryID = folder.EntryID ?? "";
                // Keeps the last 44 characters. For example, a 70-character entry ID yields the
                // substring from index 26, while shorter or empty IDs are used whole.
                folderPathEntryID = folderEntryID.Length > 44 ? folderEntryID.Substring(folderEntryID.Length - 44) : folderEntryID;
            }
            return folderPathEntryID;
        }

        /// <summary>
        /// Returns the actual folder's path relative to the base folder, or null when both are the
        /// same folder. Results are cached per key pair, and a non-descendant yields the actual
        /// folder's full path.
        /// </summary>
        public string GetRelativeFolderPath(RDOFolder actualFolder, RDOFolder baseFolder, IOwnerDialog ownerDialog)
        {
            if (actualFolder == null)
                throw new ArgumentNullException("actualFolder");
            if (baseFolder == null)
                throw new ArgumentNullException("baseFolder");

            // Return the relative path from the cache if it exists.
            string actualFolderKey = GetFolderKey(actualFolder);
            string baseFolderKey = GetFolderKey(baseFolder);
            if (actualFolderKey == baseFolderKey)
                return null;
            var relativeFolderPathKey = Tuple.Create(actualFolderKey, baseFolderKey);

            // GetOrAdd may run the factory more than once under concurrency, but only one result
            // is stored.
            string relativeFolderPath = relativeFolderPaths.GetOrAdd(relativeFolderPathKey, relativeFolderPathKeyInner => GetRelativeFolderPathInner(actualFolder, baseFolder, ownerDialog));
            return relativeFolderPath;
        }

        /// <summary>
        /// A store mismatch is only traced; resolution goes on and will normally fail the
        /// descendant check later.
        /// </summary>
        private string GetRelativeFolderPathInner(RDOFolder actualFolder, RDOFolder baseFolder, IOwnerDialog ownerDialog)
        {
            // Ensure the base folder and the actual folder are from the same store.
            if (actualFolder.StoreID != baseFolder.StoreID)
            {
                Trace.WriteLine("Warning: Attempted to resolve relative path of a folder that does not belong to the same store as the specified base folder.", traceCat);
            }

            string actualFolderPath = GetLocalFolderPath(actualFolder, ownerDialog);
            // Paths never include the store root, so relative to the root the full path is already
            // the answer.
            if (StoreManager.IsRootFolder(baseFolder))
                return actualFolderPath;
            string baseFolderPath = GetLocalFolderPath(baseFolder, ownerDialog);

            // Get the relative folder path based on the actual and base folder paths.
            string relativeFolderPath = GetRelativeFolderPathInner(actualFolderPath, baseFolderPath);
            return relativeFolderPath;
        }

        /// <summary>
        /// Strips the base path's name and ID halves from the front of the actual path's halves.
        /// </summary>
        private string GetRelativeFolderPathInner(string actualFolderPath, string baseFolderPath)
        {
            // Determine if the relative path is empty.
            if (actualFolderPath == baseFolderPath)
                return null;

            // Split folder paths.
            string actualFolderPathNames, actualFolderPathIDs;
            SplitFolderPath(actualFolderPath, out actualFolderPathNames, out actualFolderPathIDs);
            string baseFolderPathNames, baseFolderPathIDs;
            SplitFolderPath(baseFolderPath, out baseFolderPathNames, out baseFolderPathIDs);

            // Determine if the folder path names and ids are relative path candidates.
            bool flag1 = actualFolderPathNames.Length > baseFolderPathNames.Length && actualFolderPathNames.StartsWith(baseFolderPathNames) && actualFolderPathNames[baseFolderPathNames.Length] == '|';
            bool flag2 = actualFolderPathIDs.Length > baseFolderPathIDs.Length && actualFolderPathIDs.StartsWith(baseFolderPathIDs) && actualFolderPathIDs[baseFolderPathIDs.Length] == '|';
            bool isRelativePathCandidate = flag1 && flag2;

            // Provide a warning if the relative path is not a true descendant of the source.
            if (!isRelativePathCandidate)
            {
                Trace.WriteLine("Warning: Attempted to resolve relative path of a folder that is not a descendant of the specified base folder. " + Environment.NewLine + "Actual folder path: \"" + actualFolderPath + "\". " + Environment.NewLine + "Base folder path: \"" + baseFolderPath + "\".", traceCat);
                // On a mismatch the whole actual path is returned, so callers still get a usable
                // absolute path.
                return actualFolderPath;
            }

            // Return the relative path.
            string relativeFolderPathNames = actualFolderPathNames.Substring(baseFolderPathNames.Length + 1);
            string relativeFolderPathIDs = actualFolderPathIDs.Substring(baseFolderPathIDs.Length + 1);
            string relativeFolderPath = CombineFolderPath(relativeFolderPathNames, relativeFolderPathIDs);
            return relativeFolderPath;
        }

        /// <summary>
        /// Joins two paths half by half, returning the other argument when one is null. For
        /// example, "Inbox\tI_42" and "B\t" give "Inbox|B\tI_42|".
        /// </summary>
        public static string ConcatFolderPaths(string baseFolderPath, string relativeFolderPath)
        {
            // Handle invalid or trivial inputs.
            if (baseFolderPath == null)
                return relativeFolderPath;
            if (relativeFolderPath == null)
                return baseFolderPath;

            // Split folder paths.
            string baseFolderPathNames, baseFolderPathIDs;
            SplitFolderPath(baseFolderPath, out baseFolderPathNames, out baseFolderPathIDs);
            string relativeFolderPathNames, relativeFolderPathIDs;
            SplitFolderPath(relativeFolderPath, out relativeFolderPathNames, out relativeFolderPathIDs);

            // Return concatenated folder path.
            string resultFolderPath = string.Format("{0}|{1}\t{2}|{3}", baseFolderPathNames, relativeFolderPathNames, baseFolderPathIDs, relativeFolderPathIDs);
            return resultFolderPath;
        }

        /// <summary>
        /// Caches, per mailbox ID, a map from each escaped default folder ID, such as "I_42", back
        /// to its prefix "I_". Calendar IDs are not included.
        /// </summary>
        private IDictionary<string, string> GetDefaultFoldersPathIDs(Mailbox targetMailbox)
        {
            var defaultFoldersPathIDs0 = defaultFoldersPathIDs.GetOrAdd(targetMailbox.MailboxID, targetMailboxID => defaultFoldersPrefixes.Values.ToDictionary(defaultFolderPrefix => GetDefaultFolderPathID(defaultFolderPrefix, targetMailbox, true)));
            return defaultFoldersPathIDs0;
        }

        /// <summary>
        /// Adapts a local path for the target mailbox. An absolute path is returned unchanged when
        /// the target is the current user's own mailbox; otherwise the result is cached by mailbox,
        /// path and relative flag.
        /// </summary>
        public string TranslateFolderPath(string localFolderPath, bool isRelativePath, Mailbox targetMailbox, IOwnerDialog ownerDialog)
        {
            // Translate the folder path if the target mailbox is not the source mailbox.
            var initializationData = ArchivingCoordinator.ClientProxy.Initialize(ownerDialog);
            Mailbox currentUserMailbox = initializationData.CurrentUserMailbox;
            string currentUserMailboxID = currentUserMailbox.MailboxID;
            // Relative paths always go through translation, which clears all their IDs even for
            // the user's own mailbox.
            if (!isRelativePath && currentUserMailboxID.Equals(targetMailbox.MailboxID))
                return localFolderPath;

            // Return a translated folder path from the cache if it exists.
            var translatedFolderPathKey = Tuple.Create(targetMailbox.MailboxID, localFolderPath, isRelativePath);
            string translatedFolderPath = translatedFolderPaths.GetOrAdd(translatedFolderPathKey, (translatedFolderPathKeyInner) => TranslateFolderPathInner(localFolderPath, isRelativePath, currentUserMailbox, targetMailbox));
            return translatedFolderPath;
        }

        /// <summary>
        /// Rewrites the IDs of a path while keeping its names.
        /// </summary>
        private string TranslateFolderPathInner(string localFolderPath, bool isRelativePath, Mailbox currentUserMailbox, Mailbox targetMailbox)
        {
            // Process the specified folder path.
            string[] folderPathNames, folderPathIDs;
            // Parts stay escaped, so ConstructFolderPath can rejoin them without escaping them
            // again.
            SplitFolderPath(localFolderPath, out folderPathNames, out folderPathIDs, false);
            IDictionary<string, string> currentMailboxDefaultFoldersPathIDs = null;
            if (!isRelativePath)
            {
                // Determine if the translated path requires relative paths that include the current user's mailbox information.
                currentMailboxDefaultFoldersPathIDs = GetDefaultFoldersPathIDs(currentUserMailbox);
            }
            for (int i = 0; i < folderPathIDs.Length; i++)
            {
                string defaultFolderPrefix;
                // For example, with current mailbox "42" and target "7", "Inbox|A\tI_42|x" becomes
                // "Inbox|A\tI_7|". Every ID that does not match, and every ID in a relative path,
                // is cleared.
                if (!isRelativePath && currentMailboxDefaultFoldersPathIDs.TryGetValue(folderPathIDs[i], out defaultFolderPrefix))
                {
                    // Replace the folder handle id with an id that refers to the corresponding default folder id of the target mailbox.
                    folderPathIDs[i] = GetDefaultFolderPathID(defaultFolderPrefix, targetMailbox, true);
                }
                else
                {
                    // Remove the folder handle id.
                    folderPathIDs[i] = "";
                }
            }

            // Construct a translated form of the folder path.
            string translatedFolderPath = ConstructFolderPath(folderPathNames, folderPathIDs);
            return translatedFolderPath;
        }

        /// <summary>
        /// Empties all four per-instance caches. Nothing else removes entries, so renamed or moved
        /// folders keep their old paths until this is called.
        /// </summary>
        public void Clear()
        {
            this.defaultFoldersPathIDs.Clear();
            this.folderPaths.Clear();
            this.relativeFolderPaths.Clear();
            this.translatedFolderPaths.Clear();
        }
        #endregion Methods
    }
}
