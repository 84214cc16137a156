/*
 * WCF service contract for a file archive assistant; it extends ICommonArchiving, so callers also
 * get the shared hashing, upload and mailbox operations. Handshake takes FileSettings and returns
 * init data, while every other operation here takes a Tokenized token. Updates come in two forms:
 * GetUpdates resumes from a 64-bit timestamp and GetUpdatesBulk from a Cookie. Both are bounded by
 * optional start and end dates and by maxCount.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace BradaTro.Web.Services.Base
{
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceContract]
    public interface IFileArchiveAssistant : ICommonArchiving
    {
        [OperationContract]
        FileArchiveAssistantInitData Handshake(FileSettings c);

        [OperationContract]
        void DeleteFolder(string pathToFolder, string userId, Tokenized token);

        /// <summary>
        /// Because size is ref, whatever the service assigns to it is sent back to the caller, and
        /// filename arrives as an out value.
        /// </summary>
        [OperationContract]
        byte[] GetAttachment(Guid databaseId, int messageId, int attachmentId, int offset, ref int size, out string filename, Tokenized token);

        [OperationContract]
        FileUpdates GetUpdates(Guid databaseId, string userId, Int64 startTS, DateTime? startDate, DateTime? endDate, int maxCount, Tokenized token);

        [OperationContract]
        FileUpdates GetUpdatesBulk(Guid databaseId, string userId, Cookie cookie, DateTime? startDate, DateTime? endDate, int maxCount, Tokenized token);

        [OperationContract]
        void DeleteFile(Guid databaseId, int msgId, String userId, String path, Tokenized token);

        [OperationContract]
        void Uninstall(Tokenized token, string ipAddress, string macAddress);

        [OperationContract]
        void UpdateSyncCount(int countOfFiles, int totalSyncedFolders, Tokenized token);

        [OperationContract]
        BradaTro.Web.Services.Base.DBInfo[] GetDBList(DateTime? startRange, DateTime? endRange, Tokenized token);

        [OperationContract]
        Dictionary<Guid, long> GetUserTimestamps(String userId, Tokenized token);
    }
}
