/*
 * Declares the calls the agent makes to the archive server: mailbox search and folder trees, email
 * hashing and upload (whole or in chunks), file and folder deletion, database lists, updates and
 * attachments, version checks, initialization, settings tests and uninstall. The underlying client
 * is reachable through InnerClient, next to the ServiceEndpointAddress string.
 */
using System;
using System.Collections.Generic;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Wraps the GARMETIX service client; every call to the archive server goes through these members.
    /// </summary>
    public interface IClientWrapper
    {
        Web.Services.Base.FileArchiveAssistantInitData InitialisationData { get; }

        Web.Services.Base.Mailbox[] GetAllAllowedMailboxes();

        MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID);

        Web.Services.Base.NotUploadedEmail[] HashArchive(Web.Services.Base.HashData[] hashList);

        bool IsAuthenticationTypeWindows();

        Web.Services.Base.Mailbox[] SearchAllowedMailboxes(string strUserSearch);

        Web.Services.Base.Mailbox SearchUserMailboxFromEmail(string emailAddress);

        /// <summary>
        /// chunkSequenceID is passed by ref, so the call can replace it and the caller sees the new
        /// value when sending the next part.
        /// </summary>
        Web.Services.Base.ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID);

        Web.Services.Base.NotUploadedEmail[] UploadEmails(Web.Services.Base.EmailData[] lstEmails);

        void DeleteFile(Guid databaseId, Int32 msgId, String userId, String path);

        void DeleteFolder(string pathToFolder, string userId);

        DBInfo[] GetDBList(DateTime? startRange, DateTime? endRange);

        /// <summary>
        /// GetUpdates starts from a numeric timestamp while GetUpdatesBulk takes a Cookie; both
        /// take optional date bounds and a maxCount limit.
        /// </summary>
        FileUpdates GetUpdates(Guid databaseId, string userId, Int64 startTS, DateTime? startDate, DateTime? endDate, int maxCount);

        FileUpdates GetUpdatesBulk(Guid databaseId, string userId, Cookie cookie, DateTime? startDate, DateTime? endDate, int maxCount);

        Dictionary<Guid, Int64> GetUserTimestamps(string userId);

        /// <summary>
        /// size goes in by ref and can come back changed, and filename is always set by the call
        /// through its out parameter.
        /// </summary>
        Byte[] GetAttachment(Guid databaseId, Int32 messageId, Int32 attachmentId, Int32 offset, ref Int32 size, out String filename);

        void UpdateSyncCount(int countOfFiles, int totalSyncedFolders);

        String GetServerVersion();

        Version CheckServerVersion();

        bool Uninstall();
        
        Web.Services.Base.FileArchiveAssistantInitData Initialize();

        Web.Services.Base.Mailbox TestSettings(Settings settings);

        IFileArchiveAssistant InnerClient { get; set; }

        string ServiceEndpointAddress { get; set; }
    }
}
