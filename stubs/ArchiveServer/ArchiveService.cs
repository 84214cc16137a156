// Stand-in for the archive server's service implementation (part of stubs/ArchiveServer, see Program.cs): the operations
// the add-in and the agent call, working on the data folder (ArchiveData).
// Its licence state stays "expired" (LicensingExpired, LicenseExpiredOrNotValid faults) unless a test's own call sets
// Licensed: nothing in the program's start or data folder does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using BradaTro.Web.Services.Base;

namespace ArchiveServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ArchiveService : ICheckVersion, IManualArchive, IArchiveAssistant, IFileArchiveAssistant
    {
        private readonly ArchiveData data;
        private readonly string version;
        private readonly bool windows;
        private readonly Dictionary<string, MailboxAccount> sessions = new Dictionary<string, MailboxAccount>();
        private readonly Dictionary<string, List<HashData>> hashesChecked = new Dictionary<string, List<HashData>>();

        public ArchiveService(ArchiveData data, string version, bool windows)
        {
            this.data = data;
            this.version = version;
            this.windows = windows;
        }

        public bool Licensed { get; set; }

        private static FaultException Fault(string code, string message = null)
        {
            return new FaultException(new FaultReason(message ?? code), new FaultCode(code));
        }

        #region Version, authentication and handshakes

        public string GetVersionNumber()
        {
            return version;
        }

        public bool IsAuthenticationTypeWindows()
        {
            return windows;
        }

        public bool IsManualArchivingEnabled()
        {
            string enabled;
            return !data.ReadServerSettings().TryGetValue("ManualArchivingEnabled", out enabled) || bool.Parse(enabled);
        }

        InitialisationData IManualArchive.PerformHandShaking(Credentials c)
        {
            var account = Authenticate(c);
            return SetSession(ReadInitialisationData(), account);
        }

        /// <summary>
        /// The token stays the same while the user's assistant settings do: the add-in takes a new token for new
        /// settings and restarts its assistant (which is how a pause or a changed setting reaches it).
        /// </summary>
        ArchiveAssistantInitData IArchiveAssistant.PerformHandShaking(Credentials c)
        {
            var account = Authenticate(c);
            var path = AssistantSettingsPath(account.Mailbox.MailboxID);
            var settings = data.ReadXml<ArchiveAssistant_ImportSettings>(path) ?? throw Fault(Error_Constants.ArchiveAssistantDisabled);
            var initData = new ArchiveAssistantInitData(ReadInitialisationData()) { ImportSettings = settings };
            var settingsHash = BitConverter.ToString(ArchiveData.Sha1(File.ReadAllBytes(data.Combine(path)))).Replace("-", "");
            return SetSession(initData, account, account.Mailbox.MailboxID + "-" + settingsHash);
        }

        public FileArchiveAssistantInitData Handshake(FileSettings c)
        {
            var account = Authenticate(c);
            var settings = data.ReadXml<FileArchiveAssistant_Settings>("files.xml") ?? throw Fault(Error_Constants.GARMETIXConfigNotSet);
            return SetSession(new FileArchiveAssistantInitData(ReadInitialisationData()) { FileSettings = settings }, account);
        }

        private string[] AssistantSettingsPath(string mailboxId)
        {
            var own = new[] { mailboxId, "assistant.xml" };
            return File.Exists(data.Combine(own)) ? own : new[] { "assistant.xml" };
        }

        /// <summary>
        /// The handshake's data as server.txt sets it.
        /// </summary>
        private InitialisationData ReadInitialisationData()
        {
            var initData = new InitialisationData();
            foreach (var setting in data.ReadServerSettings())
            {
                var property = typeof(InitialisationData).GetProperty(setting.Key);
                if (property == null || property.Name == "LicensingExpired")
                    continue;
                property.SetValue(initData, property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, setting.Value)
                    : Convert.ChangeType(setting.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return initData;
        }

        /// <summary>
        /// Gives the handshake's data its token (a new one unless given), the user's mailbox and the licence state.
        /// </summary>
        private T SetSession<T>(T initData, MailboxAccount account, string tokenId = null) where T : InitialisationData
        {
            initData.TokenID = tokenId ?? Guid.NewGuid().ToString("N");
            initData.CurrentUserMailbox = account.Mailbox;
            initData.LicensingExpired = !Licensed;
            sessions[initData.TokenID] = account;
            return initData;
        }

        private MailboxAccount Authenticate(Credentials c)
        {
            var accounts = data.ReadMailboxes();
            if (windows && !c.ForceForms)
            {
                return accounts.FirstOrDefault(a => a.Mailbox.UserName.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase))
                    ?? throw Fault(Error_Constants.WindowsAuthenticationFailure);
            }
            if (string.IsNullOrEmpty(c.Username) || string.IsNullOrEmpty(c.Password))
                throw Fault(Error_Constants.CredentialsNull);
            return accounts.FirstOrDefault(a => a.Mailbox.UserName.Equals(c.Username, StringComparison.OrdinalIgnoreCase)
                    && a.Password == c.Password)
                ?? throw Fault(Error_Constants.FormsAuthenticationFailure);
        }

        private MailboxAccount Session(Tokenized token)
        {
            MailboxAccount account;
            if (token == null || token.TokenID == null || !sessions.TryGetValue(token.TokenID, out account))
                throw Fault(Error_Constants.InvalidToken);
            if (!Licensed)
                throw Fault(Error_Constants.LicenseExpiredOrNotValid);
            return account;
        }

        #endregion

        #region Mailboxes and folders

        private List<Mailbox> Allowed(MailboxAccount account)
        {
            return data.ReadMailboxes().Select(a => a.Mailbox)
                .Where(m => m.MailboxID == account.Mailbox.MailboxID || account.OtherMailboxes.Contains(m.MailboxID)).ToList();
        }

        private Mailbox AllowedMailbox(MailboxAccount account, string mailboxId)
        {
            return Allowed(account).FirstOrDefault(m => m.MailboxID == mailboxId) ?? throw Fault(Error_Constants.GeneralError, "PermissionDenied");
        }

        public Mailbox[] GetAllAllowedMailboxes(Tokenized token)
        {
            var account = Session(token);
            string searchMode;
            if (data.ReadServerSettings().TryGetValue("SearchMode", out searchMode) && searchMode == ADSearchMode.search.ToString())
                throw Fault(Error_Constants.SearchModeError);
            return Allowed(account).ToArray();
        }

        public Mailbox[] SearchAllowedMailboxes(string strUserSearch, Tokenized token)
        {
            return Allowed(Session(token)).Where(m => new[] { m.DisplayName, m.UserName, m.MailboxEmail }
                .Any(text => text.IndexOf(strUserSearch ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)).ToArray();
        }

        public Mailbox SearchUserMailboxFromEmail(string emailAddress, Tokenized token)
        {
            return Allowed(Session(token)).FirstOrDefault(m => m.MailboxEmail.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));
        }

        public MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), mailboxGUID);
            var root = new MailboxRootFolder { FolderID = mailbox.MailboxID, FolderName = mailbox.DisplayName };
            foreach (var folder in data.ReadFolders(mailbox.MailboxID))
                root.AddFolderDefinition(folder, folder);
            return root;
        }

        /// <summary>
        /// Removes the folder and its subfolders from the mailbox unless they hold messages.
        /// </summary>
        public void DeleteFolder(string pathToFolder, string userId, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), userId);
            Func<string, bool> isUnder = folder => folder == pathToFolder || folder.StartsWith(pathToFolder + "|");
            if (!data.Messages.Any(m => m.DeletedTimeStamp == 0 && m.MailboxID == mailbox.MailboxID && isUnder(m.Folder)))
                data.WriteFolders(mailbox.MailboxID, data.ReadFolders(mailbox.MailboxID).Where(f => !isUnder(f)).ToList());
        }

        #endregion

        #region Hashes and uploads

        private List<HashData> HashesChecked(Tokenized token)
        {
            List<HashData> hashes;
            if (!hashesChecked.TryGetValue(token.TokenID, out hashes))
                hashesChecked[token.TokenID] = hashes = new List<HashData>();
            return hashes;
        }

        /// <summary>
        /// Takes the checked hash of an uploaded message. Batches sent at once may number their messages alike, so of the
        /// hashes checked under its ID the one of the folder its content names (X-LANDETRO-Folder) goes first, else the oldest.
        /// </summary>
        private HashData TakeCheckedHash(Tokenized token, string id, byte[] content)
        {
            var folder = ArchiveData.Read(content).Headers["X-LANDETRO-Folder"];
            var hashes = HashesChecked(token).Where(h => h.MsgId == id).ToList();
            var hash = hashes.FirstOrDefault(h => h.FolderData == folder) ?? hashes.FirstOrDefault();
            HashesChecked(token).Remove(hash);
            return hash;
        }

        /// <summary>
        /// The folder path of a message: the agent appends a tab and the file's local path.
        /// </summary>
        private static string FolderOf(HashData hash)
        {
            return (hash.FolderData ?? string.Empty).Split('\t')[0];
        }

        /// <summary>
        /// Answers the messages whose hash the owner's mailbox folder does not hold, and remembers them for the upload of their
        /// content, which comes under the same ID.
        /// </summary>
        public NotUploadedEmail[] HashArchive(HashData[] hashList, Tokenized token)
        {
            var account = Session(token);
            var notHeld = new List<NotUploadedEmail>();
            foreach (var hash in hashList)
            {
                var mailbox = AllowedMailbox(account, hash.EmailOwner == null ? account.Mailbox.MailboxID : hash.EmailOwner.Guid);
                if (data.Holds(mailbox.MailboxID, FolderOf(hash), hash.MsgHash))
                    continue;
                HashesChecked(token).Add(hash);
                notHeld.Add(new NotUploadedEmail
                {
                    MsgId = hash.MsgId, Hash = hash.MsgHash, ReturnCode = ReturnCode.QueryTaskFailed, ReturnMsg = "Not archived"
                });
            }
            return notHeld.ToArray();
        }

        public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, Tokenized token)
        {
            Session(token);
            Guid sequence;
            if (string.IsNullOrEmpty(chunkSequenceID))
                chunkSequenceID = Guid.NewGuid().ToString("N");
            else if (!Guid.TryParse(chunkSequenceID, out sequence))
                return new ReturnResult { ReturnCode = ReturnCode.CORE_ChunkSequenceViolation, ReturnMsg = "Unknown sequence" };
            Directory.CreateDirectory(data.Combine("chunks", chunkSequenceID));
            File.WriteAllBytes(data.Combine("chunks", chunkSequenceID, partNumber.ToString()), chunkData);
            return new ReturnResult { ReturnCode = ReturnCode.OK };
        }

        /// <summary>
        /// Stores each message whose hash was checked under its ID; answers the others.
        /// </summary>
        public NotUploadedEmail[] UploadEmails(EmailData[] lstEmails, Tokenized token)
        {
            var account = Session(token);
            var notUploaded = new List<NotUploadedEmail>();
            foreach (var email in lstEmails)
            {
                var content = Decode(ReadContent(email));
                var hash = content == null ? null : TakeCheckedHash(token, email.ID, content);
                if (hash == null)
                {
                    notUploaded.Add(new NotUploadedEmail
                    {
                        MsgId = email.ID, ReturnCode = content == null ? ReturnCode.CORE_ChunkSequenceViolation : ReturnCode.CORE_MessageNotFound,
                        ReturnMsg = content == null ? "Chunks missing" : "No hash was checked for this message"
                    });
                    continue;
                }
                var mailboxId = hash.EmailOwner == null ? account.Mailbox.MailboxID : hash.EmailOwner.Guid;
                if (!data.Holds(mailboxId, FolderOf(hash), hash.MsgHash))
                    data.Store(mailboxId, hash.MsgHash, FolderOf(hash), content);
            }
            return notUploaded.ToArray();
        }

        /// <summary>
        /// The message as the client wrote it: Base64 when the handshake asks for encoded messages, holding gzip when the
        /// client compressed it.
        /// </summary>
        private byte[] Decode(byte[] content)
        {
            if (content != null && ReadInitialisationData().EncodeMessages)
                content = Convert.FromBase64String(Encoding.ASCII.GetString(content));
            if (content == null || content.Length < 2 || content[0] != 0x1F || content[1] != 0x8B)
                return content;
            using (var unzipped = new MemoryStream())
            using (var zip = new GZipStream(new MemoryStream(content), CompressionMode.Decompress))
            {
                zip.CopyTo(unzipped);
                return unzipped.ToArray();
            }
        }

        /// <summary>
        /// The content sent inline, or the chunks of its sequence joined in part order (null if one is missing).
        /// </summary>
        private byte[] ReadContent(EmailData email)
        {
            var byContent = email as EmailDataByContent;
            if (byContent != null)
                return byContent.Data ?? new byte[0];
            var byReference = (EmailDataByRefernce)email;
            Guid sequence;
            if (!Guid.TryParse(byReference.Guid, out sequence))
                return null;
            var parts = Enumerable.Range(0, byReference.TotalParts).Select(i => data.Combine("chunks", byReference.Guid, i.ToString())).ToList();
            if (byReference.TotalParts <= 0 || !parts.All(File.Exists))
                return null;
            var content = parts.SelectMany(File.ReadAllBytes).ToArray();
            Directory.Delete(data.Combine("chunks", byReference.Guid), true);
            return content;
        }

        #endregion

        #region Archive assistant

        /// <summary>
        /// Merges the report into the user's stored status as the archive assistant's status service does: a member the
        /// report leaves null, or a status of None, keeps the stored value (reports come in parts from parallel tasks).
        /// </summary>
        public bool SaveUserStatus(User usr, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), usr.Guid);
            var status = data.ReadXml<User>(mailbox.MailboxID, "status.xml") ?? new User(usr.Guid, null);
            status.DisplayName = usr.DisplayName ?? status.DisplayName;
            status.Message = usr.Message ?? status.Message;
            status.Settings = usr.Settings ?? status.Settings;
            status.ProcessedMbxs = usr.ProcessedMbxs ?? status.ProcessedMbxs;
            status.TotalMbxs = usr.TotalMbxs ?? status.TotalMbxs;
            status.TotalImported = usr.TotalImported ?? status.TotalImported;
            status.CurrentStatus = usr.CurrentStatus == User.ArchiveStatus.None ? status.CurrentStatus : usr.CurrentStatus;
            status.LastClientAccess = DateTime.Now;
            data.WriteXml(status, mailbox.MailboxID, "status.xml");
            return true;
        }

        public void ResetReImportState(Tokenized token)
        {
            var mailboxId = Session(token).Mailbox.MailboxID;
            var settings = data.ReadXml<ArchiveAssistant_ImportSettings>(AssistantSettingsPath(mailboxId))
                ?? throw Fault(Error_Constants.ArchiveAssistantDisabled);
            settings.ReImportEnabled = false;
            data.WriteXml(settings, mailboxId, "assistant.xml");
        }

        #endregion

        #region File-sync agent

        public FileUpdates GetUpdates(Guid databaseId, string userId, long startTS, DateTime? startDate, DateTime? endDate, int maxCount, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), userId);
            var events = data.Messages.Where(m => m.MailboxID == mailbox.MailboxID && databaseId == data.DatabaseId
                    && (startDate == null || m.ArchiveDate >= startDate) && (endDate == null || m.ArchiveDate <= endDate))
                .SelectMany(m => new[] { Tuple.Create(m.TimeStamp, m), Tuple.Create(m.DeletedTimeStamp, m) })
                .Where(e => e.Item1 > startTS && e.Item1 != 0).OrderBy(e => e.Item1).Take(maxCount).ToList();
            Func<GenericFile, ArchivedMessage, long, GenericFile> fill = (file, m, ts) =>
            {
                file.MsgId = m.MsgId; file.Path = m.Folder; file.Filename = m.FileName; file.TimeStamp = ts;
                return file;
            };
            return new FileUpdates
            {
                NewFiles = events.Where(e => e.Item1 == e.Item2.TimeStamp)
                    .Select(e => (NewFile)fill(new NewFile { ArchiveDate = e.Item2.ArchiveDate, Hash = e.Item2.Hash }, e.Item2, e.Item1)).ToArray(),
                DeletedFiles = events.Where(e => e.Item1 == e.Item2.DeletedTimeStamp)
                    .Select(e => (DeletedFile)fill(new DeletedFile(), e.Item2, e.Item1)).ToArray(),
                TagUpdateFiles = new TagUpdateFile[0],
                TimeStamps = new Cookie { IsTimestamp = true, LocalTimestamp = events.Any() ? events.Last().Item1 : startTS }
            };
        }

        public FileUpdates GetUpdatesBulk(Guid databaseId, string userId, Cookie cookie, DateTime? startDate, DateTime? endDate, int maxCount, Tokenized token)
        {
            var start = cookie == null ? 0 : cookie.IsTimestamp ? cookie.LocalTimestamp : cookie.Number;
            return GetUpdates(databaseId, userId, start, startDate, endDate, maxCount, token);
        }

        public Dictionary<Guid, long> GetUserTimestamps(string userId, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), userId);
            var stamps = data.Messages.Where(m => m.MailboxID == mailbox.MailboxID).Select(m => Math.Max(m.TimeStamp, m.DeletedTimeStamp));
            return new Dictionary<Guid, long> { { data.DatabaseId, stamps.DefaultIfEmpty(0).Max() } };
        }

        public DBInfo[] GetDBList(DateTime? startRange, DateTime? endRange, Tokenized token)
        {
            Session(token);
            return new[] { new DBInfo { DBName = Path.GetFileName(data.Combine()), DBGuid = data.DatabaseId.ToString(), ReadOnly = false } };
        }

        public void DeleteFile(Guid databaseId, int msgId, string userId, string path, Tokenized token)
        {
            var mailbox = AllowedMailbox(Session(token), userId);
            var message = data.Messages.FirstOrDefault(m => databaseId == data.DatabaseId && m.MailboxID == mailbox.MailboxID
                && m.MsgId == msgId && m.DeletedTimeStamp == 0) ?? throw Fault(Error_Constants.GeneralError, "Message not found");
            data.Delete(message);
        }

        public void UpdateSyncCount(int countOfFiles, int totalSyncedFolders, Tokenized token)
        {
            var mailboxId = Session(token).Mailbox.MailboxID;
            Directory.CreateDirectory(data.Combine(mailboxId));
            File.WriteAllText(data.Combine(mailboxId, "synccount.txt"), countOfFiles + "\t" + totalSyncedFolders);
        }

        public void Uninstall(Tokenized token, string ipAddress, string macAddress)
        {
            Session(token);
            sessions.Remove(token.TokenID);
        }

        /// <summary>
        /// The decoded bytes of the stored message's attachment, from offset, at most size of them (size says how many).
        /// </summary>
        public byte[] GetAttachment(Guid databaseId, int messageId, int attachmentId, int offset, ref int size, out string filename, Tokenized token)
        {
            var account = Session(token);
            var message = data.Messages.FirstOrDefault(m => databaseId == data.DatabaseId && m.MsgId == messageId && m.DeletedTimeStamp == 0)
                ?? throw Fault(Error_Constants.GeneralError, "Message not found");
            AllowedMailbox(account, message.MailboxID);
            var attachment = ArchiveData.Read(File.ReadAllBytes(data.Combine(message.MailboxID, "messages", messageId + ".eml")))
                .Attachments.OfType<MimeKit.MimePart>().ElementAt(attachmentId);
            var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            var bytes = content.ToArray().Skip(offset).Take(size).ToArray();
            size = bytes.Length;
            filename = attachment.FileName;
            return bytes;
        }

        #endregion
    }
}
