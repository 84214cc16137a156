/*
 * Declares the data contracts for e-mail payloads, hashes, mailboxes, results, databases and
 * users, plus a folder tree built from escaped path strings. EmailData is a polymorphic base, so a
 * member can carry either subclass: one with a Guid and part count, the other with raw bytes.
 * MailboxRootFolder.AddFolderDefinition splits a '|'-separated path in which '\' escapes '|' and
 * '\'. It finds or creates the first segment among SubFolders, then hands the rest to
 * MailboxFolder's list overload, which repeats the step one level down until the last segment
 * receives the id. User carries per-user import progress and orders users by Guid.
 */
namespace BradaTro.Web.Services.Base
{
    using System.Runtime.Serialization;
    using System;

    /// <summary>
    /// The known types stand on the data contract too, as Mono's WCF formatter reads no ServiceKnownType.
    /// </summary>
    [DataContract()]
    [KnownType(typeof(EmailDataByRefernce))]
    [KnownType(typeof(EmailDataByContent))]
    public class EmailData
    {
        string _id = string.Empty;
        [DataMember()]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }
    }

    [DataContract()]
    public class EmailDataByRefernce : EmailData
    {
        string _guid = string.Empty;
        [DataMember()]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        int _totalParts = -1;
        [DataMember()]
        public int TotalParts
        {
            get { return _totalParts; }
            set { _totalParts = value; }
        }
    }

    [DataContract()]
    public class EmailDataByContent : EmailData
    {
        byte[] _data;
        [DataMember()]
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    /// <summary>
    /// The initial values (empty strings, UserHash at long.MinValue as in Mailbox, EmailDate at
    /// DateTime.MinValue) hold only for instances built with new. EmailOwner stays null until it is
    /// set.
    /// </summary>
    [DataContract()]
    public class HashData
    {
        string _msgId = string.Empty;
        [DataMember()]
        public string MsgId
        {
            get { return _msgId; }
            set { _msgId = value; }
        }

        string _msgHash = string.Empty;
        [DataMember()]
        public string MsgHash
        {
            get { return _msgHash; }
            set { _msgHash = value; }
        }

        private Owner _emailOwner;
        [DataMember()]
        public Owner EmailOwner
        {
            get { return _emailOwner; }
            set { _emailOwner = value; }
        }

        long _userHash = long.MinValue;
        [DataMember()]
        public long UserHash
        {
            get { return _userHash; }
            set { _userHash = value; }
        }

        DateTime _emailDate = DateTime.MinValue;
        [DataMember()]
        public DateTime EmailDate
        {
            get { return _emailDate; }
            set { _emailDate = value; }
        }

        string _folderData = string.Empty;
        [DataMember()]
        public string FolderData
        {
            get { return _folderData; }
            set { _folderData = value; }
        }
    }

    [DataContract()]
    public class Owner
    {
        string _guid = string.Empty;
        [DataMember()]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        string _username = string.Empty;
        [DataMember()]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }
        bool isPrimary;
        [DataMember()]
        public bool IsPrimary
        {
            get { return isPrimary; }
            set { isPrimary = value; }
        }
    }

    /// <summary>
    /// AddFolderDefinition never changes the root's own FolderID or FolderName; it only adds or
    /// updates nodes beneath it. SubFolders is an empty list in a new instance. A deserialized root
    /// whose message lacks that member has it null, and AddFolderDefinition then throws on
    /// SubFolders.Count.
    /// </summary>
    [DataContract()]
    public class MailboxRootFolder
    {
        string _folderID = string.Empty;
        [DataMember()]
        public string FolderID
        {
            get { return _folderID; }
            set { _folderID = value; }
        }

        string _folderName = string.Empty;
        [DataMember()]
        public string FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }

        System.Collections.Generic.List<MailboxFolder> _subFolders =
            new System.Collections.Generic.List<MailboxFolder>();
        [DataMember()]
        public System.Collections.Generic.List<MailboxFolder> SubFolders
        {
            get { return _subFolders; }
            set { _subFolders = value; }
        }

        /// <summary>
        /// Example on an empty tree: "Mail|Archive" creates Mail with an empty FolderID and Archive
        /// under it holding folderId. A later call with "mail" alone matches Mail
        /// case-insensitively, keeps the first spelling and sets Mail's id. Repeating a path
        /// overwrites its id. A blank first segment, as in "|Mail", adds nothing. "A||B" creates
        /// only A, without an id, because the empty middle segment stops the walk.
        /// </summary>
        public void AddFolderDefinition(string folderPath, string folderId)
        {
            if (!string.IsNullOrWhiteSpace(folderPath))
            {
                //while "Inbox|Sub\|Fo|lder" is one folder,
                //it's composed of three sub-folders
                System.Collections.Generic.List<string> folderList =
                    SplitFolderPath(folderPath);

                MailboxFolder currFolder = null;

                // The list is never empty here. Text after the last unescaped separator, or the
                // whole path when there is none, is always added, and any earlier separator has
                // already added a part, so index 0 exists.
                if (!string.IsNullOrWhiteSpace(folderList[0]))
                {
                    for (int i = 0; i < SubFolders.Count; i++)
                    {
                        if (folderList[0].Equals(SubFolders[i].FolderName,
                            StringComparison.InvariantCultureIgnoreCase))
                        {
                            currFolder = SubFolders[i];
                            break;
                        }
                    }

                    if (currFolder == null)
                    {
                        currFolder = new MailboxFolder
                        {
                            FolderID = string.Empty,
                            FolderName = folderList[0]
                        };
                        SubFolders.Add(currFolder);
                    }

                    // Only the last segment receives folderId. Nodes created on the way keep an
                    // empty FolderID until a path ending at them is added.
                    if (folderList.Count == 1)
                    {
                        currFolder.FolderID = folderId;
                    }

                    // The list is consumed from the front and passed down, so each level finds its
                    // own segment at index 0.
                    folderList.RemoveAt(0);

                    if (folderList.Count > 0)
                    {
                        currFolder.AddFolderDefinition(folderList, folderId);
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes so that escaped separators are not split on. The first pass cuts at
        /// each unescaped '|' and leaves escapes in place; the second unescapes each part. Trace:
        /// "Inbox|Sub\|Fo|lder" cuts into "Inbox", "Sub\|Fo" and "lder", and the second pass turns
        /// the middle part into "Sub|Fo". A trailing '|' adds no empty part, but a leading or
        /// doubled one does.
        /// </summary>
        private static System.Collections.Generic.List<string> SplitFolderPath(string folderPath)
        {
            const char SEPARATOR_ESCAPE_CHAR = '\\';
            const char FOLDER_SEPARATOR = '|';


            var splitFolders = new System.Collections.Generic.List<string>();
            int lastIndex = 0;
            for (int i = 0; i < folderPath.Length; i++)
            {
                if (IsEscapeSequence(folderPath, i))
                {
                    // Skipping the escaped character stops "\\|" from being read as an escaped
                    // '|'. The "\\" pair is consumed whole, and the following '|' still splits.
                    i++; //skip the next character
                }
                else if (folderPath[i] == FOLDER_SEPARATOR)
                {
                    string folder = folderPath.Substring(lastIndex, i - lastIndex);
                    splitFolders.Add(folder);
                    lastIndex = i + 1; //skip the separator on next iteration
                }
            }

            //add the remaining characters if any
            if (lastIndex < folderPath.Length)
            {
                string folder =
                    folderPath.Substring(lastIndex, folderPath.Length - lastIndex);
                splitFolders.Add(folder);
            }

            //as the last step, unescape the escape characters
            for (int i = 0; i < splitFolders.Count; i++)
            {
                // Only parts that contain '\' need the unescape pass.
                if (splitFolders[i].IndexOf(SEPARATOR_ESCAPE_CHAR) >= 0)
                {
                    splitFolders[i] = UnescapeFolderPathPart(splitFolders[i]);
                }
            }

            return splitFolders;
        }

        /// <summary>
        /// Returns true only for a '\' followed by '\' or '|'. A '\' before any other character, or
        /// at the very end, is an ordinary character, so "a\b" and "A\" keep their backslashes.
        /// </summary>
        private static bool IsEscapeSequence(string folderPath, int currentIndex)
        {
            const char SEPARATOR_ESCAPE_CHAR = '\\';
            const char FOLDER_SEPARATOR = '|';
            return folderPath[currentIndex] == SEPARATOR_ESCAPE_CHAR &&
                   currentIndex < folderPath.Length - 1 &&
                   (folderPath[currentIndex + 1] == SEPARATOR_ESCAPE_CHAR ||
                   folderPath[currentIndex + 1] == FOLDER_SEPARATOR);
        }

        /// <summary>
        /// Each valid escape pair contributes only its second character, so "\\" becomes a single
        /// backslash and "\|" becomes '|'. A lone backslash is copied unchanged.
        /// </summary>
        private static string UnescapeFolderPathPart(string folderPathPart)
        {
            var separatorConvertedCharacters = new System.Text.StringBuilder(folderPathPart.Length);

            for (int i = 0; i < folderPathPart.Length; i++)
            {
                if (IsEscapeSequence(folderPathPart, i))
                {
                    //append only next character across escape sequence
                    separatorConvertedCharacters.Append(folderPathPart[i + 1]);
                    i++;
                }
                else
                {
                    separatorConvertedCharacters.Append(folderPathPart[i]);
                }
            }

            return separatorConvertedCharacters.ToString();
        }
    }

    /// <summary>
    /// Nodes below the root use the list overload for the per-level step. They also inherit the
    /// string overload, which parses a path relative to the node it is called on.
    /// </summary>
    [DataContract()]
    public class MailboxFolder : MailboxRootFolder
    {
        /// <summary>
        /// Mutates the caller's list: it removes entries from the front and passes the same list
        /// down. A full walk leaves the list empty. A walk stopped by a blank segment leaves that
        /// segment and the rest in the list. A null or empty list, or a blank first entry, returns
        /// without any change.
        /// </summary>
        public void AddFolderDefinition(System.Collections.Generic.List<string> folderList,
            string folderId)
        {
            MailboxFolder currFolder = null;

            if ((folderList != null) && (folderList.Count > 0) &&
                (!string.IsNullOrWhiteSpace(folderList[0])))
            {
                for (int i = 0; i < SubFolders.Count; i++)
                {
                    // Names compare case-insensitively under the invariant culture, so "INBOX" and
                    // "Inbox" share one node, and the spelling that created it is kept.
                    if (folderList[0].Equals(SubFolders[i].FolderName,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        currFolder = SubFolders[i];
                        break;
                    }
                }

                if (currFolder == null)
                {
                    currFolder = new MailboxFolder
                    {
                        FolderID = string.Empty,
                        FolderName = folderList[0]
                    };
                    SubFolders.Add(currFolder);
                }

                if (folderList.Count == 1)
                {
                    currFolder.FolderID = folderId;
                }

                folderList.RemoveAt(0);

                if (folderList.Count > 0)
                {
                    currFolder.AddFolderDefinition(folderList, folderId);
                }
            }
        }
    }

    [DataContract()]
    public class Mailbox
    {
        string _mailboxID = string.Empty;
        [DataMember()]
        public string MailboxID
        {
            get { return _mailboxID; }
            set { _mailboxID = value; }
        }

        string _userName = string.Empty;
        [DataMember()]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        string _displayName = string.Empty;
        [DataMember()]
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        long _userHash = long.MinValue;
        [DataMember()]
        public long UserHash
        {
            get { return _userHash; }
            set { _userHash = value; }
        }

        string _mailboxEmail = string.Empty;
        [DataMember()]
        public string MailboxEmail
        {
            get { return _mailboxEmail; }
            set { _mailboxEmail = value; }
        }

        bool _deleted = false;
        [DataMember()]
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }
    }

    /// <summary>
    /// An instance built with new reports GeneralError until a caller assigns another code, so a
    /// forgotten assignment surfaces as an error.
    /// </summary>
    [DataContract()]
    public class ReturnResult
    {
        ReturnCode _returnCode = ReturnCode.GeneralError;
        [DataMember()]
        public ReturnCode ReturnCode
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }

        string _returnMsg = string.Empty;
        [DataMember()]
        public string ReturnMsg
        {
            get { return _returnMsg; }
            set { _returnMsg = value; }
        }
    }

    [DataContract()]
    public class NotUploadedEmail : ReturnResult
    {
        string _msgId = string.Empty;
        [DataMember()]
        public string MsgId
        {
            get { return _msgId; }
            set { _msgId = value; }
        }
        string _hash = string.Empty;
        [DataMember()]
        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }
    }

    /// <summary>
    /// The date range is nullable, and both ends stay null unless set.
    /// </summary>
    [DataContract()]
    public class DBInfo
    {
        [DataMember()]
        public string DBName { get; set; }

        [DataMember()]
        public string DBGuid { get; set; }

        [DataMember()]
        public DateTime? StartDate { get; set; }

        [DataMember()]
        public DateTime? EndDate { get; set; }

        [DataMember()]
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// The explicit contract namespace replaces the one derived from the CLR namespace. Both ends
    /// must use the same namespace, or the serializer does not match the members.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BradaTro.ArchiveAssistant.Elements")]
    public class User : IComparable<User>
    {
        #region data contract props
        [DataMember()]
        public User.ArchiveStatus CurrentStatus { get; set; }

        [DataMember()]
        public string Settings { get; set; }

        [DataMember()]
        public string DisplayName { get; set; }

        [DataMember()]
        public string Guid { get; set; }

        [DataMember()]
        public string Message { get; set; }

        [DataMember()]
        public DateTime LastClientAccess { get; set; }

        /// <summary>
        /// The three counters are nullable, so each constructor leaves null the ones it does not
        /// take.
        /// </summary>
        [DataMember()]
        public long? TotalImported { get; set; }

        [DataMember()]
        public int? ProcessedMbxs { get; set; }

        [DataMember()]
        public int? TotalMbxs { get; set; }
        #endregion

        /// <summary>
        /// Implemented explicitly, so it is reached only through IComparable&lt;User&gt;, as
        /// List&lt;User&gt;.Sort does through the default comparer. If other's Guid is null it
        /// returns -1, placing this user first. Otherwise it uses string.CompareTo on Guid, which
        /// is culture-sensitive and needs this.Guid and other to be non-null.
        /// </summary>
        int IComparable<User>.CompareTo(User other)
        {
            if (other.Guid == null)
            {
                return -1;
            }
            return this.Guid.CompareTo(other.Guid);
        }

        public User() { }

        public User(string guid, string displayName)
        {
            this.Guid = guid;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// The processed count comes before the total here, which is the reverse of the
        /// nine-argument constructor.
        /// </summary>
        public User(string guid, string displayName, int processedMbxs, int totalMbxs)
            : this(guid, displayName)
        {
            this.TotalMbxs = totalMbxs;
            this.ProcessedMbxs = processedMbxs;
        }

        public User(string guid, string displayName, string settings, string message)
            : this(guid, displayName)
        {
            this.Settings = settings;
            this.Message = message;
        }

        public User(string guid, string displayName, long totalImported)
            : this(guid, displayName)
        {
            this.TotalImported = totalImported;
        }

        /// <summary>
        /// With an int argument this overload wins over the long one, so new User(g, n, 5) sets
        /// ProcessedMbxs. Pass 5L to set TotalImported instead.
        /// </summary>
        public User(string guid, string displayName, int processedMbxs)
            : this(guid, displayName)
        {
            this.ProcessedMbxs = processedMbxs;
        }

        public User(string guid, string displayName, int processedMbxs, long totalImported)
            : this(guid, displayName)
        {
            this.TotalImported = totalImported;
            this.ProcessedMbxs = processedMbxs;
        }

        public User(string guid, string displayName, User.ArchiveStatus userStatus)
            : this(guid, displayName)
        {
            this.CurrentStatus = userStatus;
        }

        /// <summary>
        /// Sets every member directly without chaining; note that totalMbxs precedes processedMbxs
        /// here.
        /// </summary>
        public User(String guid, String displayName, String settings, String message, int totalMbxs, int processedMbxs, long totalImported, User.ArchiveStatus userStatus, DateTime lastClientAccess)
        {
            this.Guid = guid;
            this.DisplayName = displayName;
            this.Settings = settings;
            this.Message = message;
            this.TotalMbxs = totalMbxs;
            this.ProcessedMbxs = processedMbxs;
            this.TotalImported = totalImported;
            this.CurrentStatus = userStatus;
            this.LastClientAccess = lastClientAccess;
        }

        /// <summary>
        /// DataContractSerializer writes enum values by member name, so renaming a member changes
        /// the wire format. The explicit numbers keep the integer values stable.
        /// </summary>
        public enum ArchiveStatus
        {
            None = 0,
            DetectedNoProfile = 1,
            ErrorGeneral = 2,
            InProgressOnGoing = 3,
            InProgressOneTime = 4,
            InProgressReImport = 5,
            CompletedOneTime = 6,
            CompletedOnGoing = 7,
            CompletedReImport = 8,
            Paused = 9,
            Pausing = 10,
            ReImporting = 11,
            Resuming = 12
        }
    }

    /// <summary>
    /// These lower-case member names are what the serializer writes, so both ends must use the same
    /// spelling.
    /// </summary>
    public enum ADSearchMode
    {
        search = 0,
        list = 1
    }

    /// <summary>
    /// None is 2, not 0, so an unset field of this type reads as OneTime. The
    /// ArchiveAssistant_ImportSettings constructor assigns None explicitly.
    /// </summary>
    public enum ArchiveAssistant_ArchivalType
    {
        OneTime = 0,
        OnGoing = 1,
        None = 2
    }
}
