using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Store.Dal.Elements.Email;

namespace BradaTro.Search.Base
{
    /// <summary>
    /// The store's change feed for the indexer.
    /// </summary>
    [ServiceContract]
    public interface ISync
    {
        /// <summary>
        /// Bulk reading of a database, in change order: the cookie's Number is the change stamp
        /// (TimeStamp) of the last message handed out and its LocalTimestamp the store's stamp when
        /// the bulk read began; only messages changed up to that stamp are handed out. The cookie comes back
        /// unchanged once there are none left. Null message ids or dates give no restriction.
        /// </summary>
        [OperationContract(Name = "GetBulkDetailedMessagesByCookie")]
        ResultSet GetBulkDetailedMessages(Guid dbGuid, int[] messageIds, ref Cookie cookie, DateTime? receivedFrom, DateTime? receivedTo, int batchSize);

        /// <summary>
        /// The changes after the given stamp, oldest first.
        /// </summary>
        [OperationContract]
        ResultSet GetBulkDetailedMessages(Guid dbGuid, int[] messageIds, long timestamp, int batchSize);
    }

    [DataContract]
    public class Cookie
    {
        [DataMember]
        public long Number { get; set; }

        [DataMember]
        public long LocalTimestamp { get; set; }

        public Cookie(long number, long localTimestamp)
        {
            Number = number;
            LocalTimestamp = localTimestamp;
        }

        public override bool Equals(object obj)
        {
            Cookie other = obj as Cookie;
            return other != null && other.Number == Number && other.LocalTimestamp == LocalTimestamp;
        }

        public override int GetHashCode()
        {
            return Number.GetHashCode() ^ LocalTimestamp.GetHashCode();
        }
    }

    [DataContract]
    public class ResultSet
    {
        [DataMember]
        public GenericMessage[] NewMessages { get; set; }

        [DataMember]
        public TagUpdate[] TagUpdates { get; set; }

        [DataMember]
        public DeletedMessage[] DeletedMessages { get; set; }
    }
}
