using System;
using System.ServiceModel;
using Store.Dal.Elements.Email;

namespace Store.Core
{
    /// <summary>
    /// Reads a message's body and attachments in pieces. Each call returns at most the size asked
    /// for in the ref size argument, starting at the given offset, and sets that argument to the
    /// whole length.
    /// </summary>
    [ServiceContract]
    public interface IEmailRetrieval
    {
        [OperationContract]
        byte[] GetBodyStream(Guid dbGuid, int messageId, int offset, ref int bufferSize, ref Body body);

        /// <summary>tempFilename names the store's copy of the attachment.</summary>
        [OperationContract]
        byte[] GetAttachmentStream(Guid dbGuid, int messageId, int attachmentId, int start, ref int remainingBytes, ref string tempFilename);
    }

    [ServiceContract]
    public interface IEmailMessageRetrieval
    {
        /// <summary>The messages of those ids that the database holds.</summary>
        [OperationContract]
        DetailedMessage[] GetBulkDetailedMessages(Guid dbGuid, int[] messageIds);
    }
}

namespace Store.Cache
{
    [ServiceContract]
    public interface IUpdates
    {
        /// <summary>The database's latest change stamp; -1 for an unknown database.</summary>
        [OperationContract]
        long GetDatabaseTimestamp(Guid dbGuid);
    }
}
