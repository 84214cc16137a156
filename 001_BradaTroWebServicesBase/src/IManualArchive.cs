using System;
using System.ServiceModel;

namespace BradaTro.Web.Services.Base
{
    /// <summary>
    /// Service contract that is a must for Manual Archiving
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MailboxFolder))]
    [ServiceKnownType(typeof(EmailDataByContent))]
    [ServiceKnownType(typeof(EmailDataByRefernce))]
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceKnownType(typeof(Owner))]
    public interface ICommonArchiving
    {
        /// <summary>
        /// Lets the agent decide which kind of credentials to send before calling
        /// PerformHandShaking.
        /// </summary>
        [OperationContract]
        bool IsAuthenticationTypeWindows();

        /// <param name="token">token that is given to the agent after authentication.</param>
        /// <returns> returns the Guids of EMails passed, that are not archived</returns>
        [OperationContract]
        NotUploadedEmail[] HashArchive(HashData[] hashList, Tokenized token);

        /// <summary>
        /// This method is used for uploading EMails in chunks, for Manual Archiving.
        /// expectation is that Client will make only the first call with chunkSequenceID as string.empty
        /// </summary>
        /// <param name="chunkData">Byte array of EMail content </param>
        /// <param name="partNumber">The Part Number of the Chunk of EMail that will be passed to Archive</param>
        /// <param name="chunkSequenceID">Expected to be emptystring in the first call and  this method will return the ChunkSequenceID in this parameter.</param>
        ///  <param name="token">token that is given to the agent after authentication.</param>
        [OperationContract]
        ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, Tokenized token);

        /// <summary>
        /// This method takes a list of EMails including the EMailContent. 
        /// An Email is only arcived when its Body or an attachment wasn't archived already.
        /// </summary>
        /// <param name="lstEmails"></param>
        /// <param name="token">token that is given to the agent after authentication.</param>
        /// <returns> returns the list of guids of EMails that failed to Upload</returns>
        [OperationContract]
        NotUploadedEmail[] UploadEmails(EmailData[] lstEmails, Tokenized token);

        /// <summary>
        /// This method returns the mailbox that belongs to the given e-mail address.
        /// </summary>
        /// <returns> returns the mailbox</returns>
        [OperationContract]
        Mailbox SearchUserMailboxFromEmail(string emailAddress, Tokenized token);

        /// <summary>
        /// This method returns the Allowed mailboxes for the user.
        /// </summary>
        /// <returns> returns allowed mailboxes</returns>
        [OperationContract]
        Mailbox[] GetAllAllowedMailboxes(Tokenized token);

        /// <summary>
        /// This method returns the mailboxes that satisfy the search criteria.
        /// </summary>
        /// <returns> returns searched results</returns>
        [OperationContract]
        Mailbox[] SearchAllowedMailboxes(string strUserSearch, Tokenized token);

        /// <summary>
        /// Gets the folder structure for mailbox.
        /// </summary>
        /// <param name="mailboxGUID">The mailbox key.</param>
        /// <returns>The root folder</returns>
        [OperationContract]
        MailboxRootFolder GetFolderStructureForMailbox(string mailboxGUID, Tokenized token);
    }

    /// <summary>
    /// Service contract for Common methods Available for Manual Archiving and Archive Assistant.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MailboxFolder))]
    [ServiceKnownType(typeof(Owner))]
    [ServiceKnownType(typeof(EmailDataByRefernce))]
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceKnownType(typeof(EmailDataByContent))]
    public interface IManualArchive : ICommonArchiving
    {
        /// <summary>
        /// It is expected that the Client does handshaking the First Call, this gives a session handle to the caller.
        ///  MilArcCore validates the credentials passed during this call
        /// </summary>
        [OperationContract]        
        InitialisationData PerformHandShaking(Credentials c);

        /// <summary>
        /// Checked separately from handshaking so an agent can find out whether manual archiving is
        /// turned off.
        /// </summary>
        [OperationContract]
        bool IsManualArchivingEnabled();
    }

    /// <summary>
    /// Service contract for Archive Assistant
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MailboxFolder))]
    [ServiceKnownType(typeof(EmailDataByContent))]
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceKnownType(typeof(Owner))]
    [ServiceKnownType(typeof(EmailDataByRefernce))]
    public interface IArchiveAssistant : ICommonArchiving
    {
        /// <summary>
        /// Same operation name as in IManualArchive, but returns the Archive Assistant's own
        /// initialization data; each contract is hosted on its own endpoint.
        /// </summary>
        [OperationContract]
        ArchiveAssistantInitData PerformHandShaking(Credentials c);

        /// <summary>
        /// The token from PerformHandShaking must accompany every call after the handshake.
        /// </summary>
        [OperationContract]
        bool SaveUserStatus(User usr,Tokenized token);

        /// <summary>
        /// Takes only the token, so the reset applies to the agent identified by that token.
        /// </summary>
        [OperationContract]
        void ResetReImportState(Tokenized token);
    }


    /// <summary>
    /// Stands alone rather than inheriting ICommonArchiving, so fax agents get only handshaking,
    /// the authentication check and the two upload operations.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(Owner))]
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceKnownType(typeof(MailboxFolder))]
    [ServiceKnownType(typeof(EmailDataByContent))]
    [ServiceKnownType(typeof(EmailDataByRefernce))]
    public interface IFaxArchiveAssistant
    {
        /// <summary>
        /// Must be called first; the returned data carries the token passed to the upload
        /// operations.
        /// </summary>
        [OperationContract]
        FaxArchiveAssistantInitData PerformHandShaking(Credentials c);

        /// <summary>
        /// Repeated here because this contract does not inherit ICommonArchiving.
        /// </summary>
        [OperationContract]
        bool IsAuthenticationTypeWindows();

        /// <summary>
        /// This method is used for uploading EMails in chunks, for Manual Archiving.
        /// Expectation is that Client will make only the first call with chunkSequenceID as string.empty
        /// </summary>
        /// <param name="chunkData">Byte array of EMail content </param>
        /// <param name="partNumber">The Part Number of the Chunk of EMail that will be passed to Archive</param>
        /// <param name="chunkSequenceID">Expected to be emptystring in the first call and  this method will return the ChunkSequenceID in this parameter.</param>
        ///  <param name="token">token that is given to the agent after authentication.</param>
        [OperationContract]
        ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, Tokenized token);

        /// <summary>
        /// This method takes a list of EMails including the EMailContent. 
        /// An Email is only arcived when its Body or an attachment wasn't archived already.
        /// </summary>
        /// <param name="lstEmails"></param>
        /// <param name="token">token that is given to the agent after authentication.</param>
        /// <returns> returns the list of guids of EMails that failed to Upload</returns>
        [OperationContract]
        NotUploadedEmail[] UploadEmails(EmailData[] lstEmails, Tokenized token);
    }
}
