using System.ServiceModel;


namespace BradaTro.Web.Services.Base
{
    /// <summary>
    /// Service contract  that have to be implement for Manual Archiving
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(Tokenized))]
    [ServiceKnownType(typeof(Owner))]
    [ServiceKnownType(typeof(MailboxFolder))]
    [ServiceKnownType(typeof(EmailDataByContent))]
    [ServiceKnownType(typeof(EmailDataByRefernce))]
    public interface ICheckVersion
    {
        /// <summary>
        /// Contract with only a version query, which agents can call before the handshake to check
        /// compatibility.
        /// </summary>
        [OperationContract]
        string GetVersionNumber();
    }
}
