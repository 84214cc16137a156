/*
 * Data contracts for the store's change feed: new or changed messages, deletions and tag changes,
 * each carrying the store's change stamp, along with the owners, attachments, addresses and bodies
 * a detailed message can hold. Because no DataMember is given a name, the wire names are the
 * property names, so renaming a property changes the contract.
 */
using System;
using System.Runtime.Serialization;

namespace Store.Dal.Elements.Email
{
    /// <summary>
    /// A message as the store's change feed names it: TimeStamp is the store's change stamp.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DetailedMessage))]
    public class GenericMessage
    {
        /// <summary>
        /// MetaStore uses this as the key for where the message's document stands in the index.
        /// </summary>
        [DataMember]
        public int MessageId { get; set; }

        [DataMember]
        public long TimeStamp { get; set; }

        /// <summary>True when the message is sent again because its owners changed.</summary>
        [DataMember]
        public bool ChangeInOwner { get; set; }
    }

    /// <summary>
    /// ResultSet.NewMessages is declared as GenericMessage[], and the KnownType on the base class
    /// is what lets this subclass travel in that array.
    /// </summary>
    [DataContract]
    public class DetailedMessage : GenericMessage
    {
        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public DateTime SentDate { get; set; }

        [DataMember]
        public DateTime ReceivedDate { get; set; }

        /// <summary>Size in bytes.</summary>
        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public string InetMessageId { get; set; }

        [DataMember]
        public string ThreadIndex { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public Owner[] OwnerCollection { get; set; }

        [DataMember]
        public Attachment[] AttachmentCollection { get; set; }

        [DataMember]
        public Address[] AddressCollection { get; set; }
    }

    /// <summary>
    /// This carries only the id and the stamp; MetaStore.DeleteMessages looks the id up to find the
    /// subindex and document, and skips ids it does not hold.
    /// </summary>
    [DataContract]
    public class DeletedMessage
    {
        [DataMember]
        public int MessageId { get; set; }

        [DataMember]
        public long TimeStamp { get; set; }
    }

    [DataContract]
    public class TagUpdate
    {
        [DataMember]
        public int MessageId { get; set; }

        [DataMember]
        public long TimeStamp { get; set; }

        /// <summary>
        /// MetaStore.UpdateTags reads a null array as no tags and stores an empty string for it.
        /// </summary>
        [DataMember]
        public string[] Tags { get; set; }
    }

    [DataContract]
    public class Owner
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsPrimary { get; set; }
    }

    [DataContract]
    public class Attachment
    {
        [DataMember]
        public int AttachmentId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        /// <summary>Size in bytes.</summary>
        [DataMember]
        public int Size { get; set; }
    }

    /// <summary>
    /// DataContractSerializer sends enum members by name, so renaming one, Sent_On_Behalf and
    /// Reply_To included, changes what is exchanged, while reordering changes only the numeric
    /// values.
    /// </summary>
    public enum AddressType
    {
        Sender,
        Sent_On_Behalf,
        Reply_To,
        To,
        CC,
        BCC
    }

    [DataContract]
    public class Address
    {
        [DataMember]
        public AddressType Type { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
    }

    public enum BodyType
    {
        Text,
        Html,
        BodyUnavailable
    }

    [DataContract]
    public class Body
    {
        [DataMember]
        public BodyType Type { get; set; }

        [DataMember]
        public string Charset { get; set; }

        /// <summary>
        /// DataContractSerializer does not run constructors, so a deserialized Body gets Type and
        /// Charset from the data rather than through this constructor.
        /// </summary>
        public Body(BodyType type, string charset)
        {
            Type = type;
            Charset = charset;
        }
    }
}
