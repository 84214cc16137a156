/*
 * Declares the contracts for reaching the archive server. A factory is initialized with the
 * ArchivingCoordinator, resolves a server base address into a service endpoint address, and
 * creates client wrappers for that address. Most proxy calls take an IOwnerDialog.
 */
using System;
using System.Collections.Generic;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public interface IClientFactory : IDisposable
    {
        void Initialize(ArchivingCoordinator archivingCoordinator);
        /// <summary>
        /// The result is an endpoint address that CreateClient can take.
        /// </summary>
        string ResolveServiceEndpointAddress(string serverBaseAddress, bool useWindowsAuthentication);
        IClientWrapper CreateClient(string serviceEndpointAddress);
    }

    public interface IClientWrapper : IDisposable
    {
        string ServiceEndpointAddress { get; }
        ServiceEndpointOption ServiceEndpointOption { get; }
        bool IsUsable { get; }
        DateTime LastAccessTime { get; }
    }

    public interface IClientProxy
    {
        void Deinitialize();
        /// <summary>
        /// IClientProxy does not derive from IDisposable, so a proxy typed as IClientProxy cannot
        /// be used directly in a using statement. Dispose must be called explicitly.
        /// </summary>
        void Dispose();
        Mailbox[] GetAllAllowedMailboxes(IOwnerDialog ownerDialog);
        MailboxRootFolder GetFolderStructureForMailbox(string mailboxGuid, IOwnerDialog ownerDialog);
        NotUploadedEmail[] HashArchive(ICollection<HashData> hashes, IOwnerDialog ownerDialog);
        InitialisationData Initialize(IOwnerDialog ownerDialog);
        Mailbox[] SearchAllowedMailboxes(string searchText, IOwnerDialog ownerDialog);
        Mailbox SearchUserMailboxFromEmail(string emailAddress, IOwnerDialog ownerDialog);
        string ServiceEndpointAddress { get; }
        void TestConnection(IOwnerDialog ownerDialog);
        /// <summary>
        /// The out parameter carries the mailboxes, and the bool tells whether they can be used.
        /// </summary>
        bool TryGetAllAllowedMailboxes(out IList<Mailbox> mailboxes, IOwnerDialog ownerDialog);
        /// <summary>
        /// chunkSequenceID is passed by ref, so the implementation can replace the caller's value.
        /// Callers should keep the updated value between parts.
        /// </summary>
        ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, IOwnerDialog ownerDialog);
        NotUploadedEmail[] UploadEmails(ICollection<EmailData> emails, IOwnerDialog ownerDialog);
        bool SaveUserStatus(User user, IOwnerDialog ownerDialog);
        void ResetReimport(IOwnerDialog ownerDialog);
    }
}

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// A pooled client of one of the archive server's contracts (implemented by the WCF client).
    /// </summary>
    public interface IClientWrapperCheckVersion : IClientWrapper, ICheckVersion
    {
    }

    /// <summary>
    /// These interfaces only combine a pooled wrapper with one server contract, so each exposes
    /// both the pooling state and that contract's members.
    /// </summary>
    public interface IClientWrapperManualArchiving : IClientWrapper, IManualArchive
    {
    }

    public interface IClientWrapperArchiveAssistant : IClientWrapper, IArchiveAssistant
    {
    }
}
