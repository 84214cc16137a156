using System;
using System.Linq;
using Redemption;
using BradaTro.Web.Services.Base;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace BradaTro.Outlook.Addon.Core
{
  /// <summary>
  /// Contains details about the Outlook mail item to be archived.
  /// </summary>
  [Serializable]
  public abstract class ArchivingEntry
  {
    /// <summary>
    /// The parent archiving operation.
    /// </summary>
    [NonSerialized]
    private ArchivingOperation archivingOperation;

    /// <summary>
    /// An identifier for this Archiving Entry.
    /// </summary>
    public string ID { get; set; }

    /// <summary>
    /// The parent archiving operation.
    /// </summary>
    [XmlIgnore]
    public ArchivingOperation ArchivingOperation
    {
      // The field is not serialised, so a deserialised entry has no operation until this is set
      // again. ArchivingCoordinator, the size check, folder resolution and hashing all dereference
      // it.
      get { return archivingOperation; }
      set { archivingOperation = value; }
    }

    /// <summary>
    /// The archiving coordinator, taken from the archiving operation.
    /// </summary>
    public ArchivingCoordinator ArchivingCoordinator
    {
      // Requires ArchivingOperation to be set; otherwise this throws NullReferenceException.
      get { return ArchivingOperation.ArchivingCoordinator; }
    }

    /// <summary>
    /// The Size of the MSG.
    /// </summary>
    public long MessageSize { get; set; }

    /// <summary>
    /// The determined relative sub-path of the archiving folder.
    /// </summary>
    public string RelativeFolderPath { get; set; }

    /// <summary>
    /// Subject (limit 256 chars) string formatted for display to the end user.
    /// </summary>
    public string Subject { get; set; }

    /// <summary>
    /// Date and time on which mail was sent.
    /// </summary>
    public DateTime? SentOn { get; set; }

    /// <summary>
    /// Outlook address (alias) of the sender of the mail. From Outlook property Sender, 1SMTP = PidTagSenderEmailAddress, 2 EX = PidTagSenderAddressType, 3 = PidTagSenderAccount
    /// </summary>
    public string SenderName { get; set; }

    /// <summary>
    /// Outlook address (alias) of the sender of the mail. From Outlook property Sender, 1SMTP = PidTagSenderEmailAddress, 2 EX = PidTagSenderAddressType, 3 = PidTagSenderAccount
    /// </summary>
    public string SenderAddress { get; set; }

    /// <summary>
    /// Hash to upload for this mail item.
    /// </summary>
    public HashData MessageHash { get; set; }

    /// <summary>
    /// Indicates if this message hash failed to be uploaded.
    /// </summary>
    public NotUploadedEmail MessageHashNotUploaded { get; set; }

    /// <summary>
    /// MIME content of the message item.
    /// </summary>
    public string MimeTempFilePath { get; set; }

    /// <summary>
    /// Size in bytes of the message mime temporary file.
    /// </summary>
    public long MimeTempFileSize { get; set; }

    /// <summary>
    /// Email data to be uploaded for this mail item.
    /// </summary>
    public EmailData MessageContent { get; set; }

    /// <summary>
    /// At which point, if any, did this message content fail to upload to the Service.
    /// </summary>
    public MessageChunkUploadFailure MessageChunkUploadFailure { get; set; }

    /// <summary>
    /// If uploading failed for this particular mail item, detailed information about its upload.
    /// </summary>
    public NotUploadedEmail MessageContentNotUploaded { get; set; }

    /// <summary>
    /// Exception that occurred during the application of the corresponding Archiving Step.
    /// </summary>
    public Exception ProcessingError { get; set; }

    /// <summary>
    /// Derived classes ovverride this method to determine if the ArchivingEntry is a File Archiving operation.
    /// </summary>
    /// <returns>The file archiving indication boolean value.</returns>
    public abstract bool IsFileArchiving();

    /// <summary>
    /// Derived classes ovverride this method to determine if the ArchivingEntry is a Calendatr Archiving operation.
    /// </summary>
    /// <returns>The calendar archiving indication boolean value.</returns>
    public abstract bool IsCalendarArchiving();

    /// <summary>
    /// Generates the hash for this item.
    /// </summary>
    public abstract void GenerateMessageHash();

    /// <summary>
    /// Generates the MIME for this item.
    /// </summary>
    /// <param name="mimeTempFilePath">Temporary archive path for the opened file.</param>
    public abstract void GenerateMessageMime(string mimeTempFilePath);
      
    /// <summary>
    /// Construct with nothing extra.
    /// </summary>
    protected ArchivingEntry()
      : base()
    { }

    /// <summary>
    /// Checks, but does not throw, whether the item entry's data is valid.
    /// </summary>
    /// <param name="isThorough">Whether to commit the full thorough check data.</param>
    /// <returns>Whether valid or not.</returns>
    public virtual bool CheckEntryValidity(bool isThorough = true)
    {
      // Every exception counts as invalid, including a failure of the service call made by the
      // size check.
      try
      {
        VerifyEntryValidity(isThorough);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Verifies, by throwing an InvalidProperties quasi-silent exception, whether the item entry's data is valid.
    /// </summary>
    /// <param name="isThorough">Whether to commit the full thorough check data.</param>
    public virtual void VerifyEntryValidity(bool isThorough = true)
    {
      // The size check asks the service for its limit, so a non-thorough check makes no service
      // call from this class.
      if (isThorough)
      {
        VerifyMessageSize();
      }
    }

    /// <summary>
    /// Verifies, by throwing an InvalidProperties quasi-silent exception, whether the item entry's data is valid in terms of message size.
    /// </summary>
    public virtual void VerifyMessageSize()
    {
      long messageSize = MessageSize;
      long sizeLimit = GetMessageSizeLimit();
      // The comparison is strict. With a limit of 10,485,760 bytes, a message of exactly
      // 10,485,760 bytes passes and one of 10,485,761 bytes throws.
      if (messageSize > sizeLimit)
      {
        throw new MessageTooLargeException(sizeLimit, messageSize);
      }
    }

    /// <summary>
    /// Gets the client-side message size limit, queried from the Service, or, if that is inavailable, from settings.
    /// </summary>
    /// <returns>Message size limit, in bytes.</returns>
    private long GetMessageSizeLimit()
    {
      // Each size check goes through ClientProxy.Initialize with the operation's progress dialog
      // as owner.
      InitialisationData initialisationData = ArchivingCoordinator.ClientProxy.Initialize(ArchivingOperation.ProgressDialog);
      long messageSizeLimit = initialisationData.MessageSizeLimit;
      // A zero or negative limit from the service means the settings value is used instead. For
      // example, a service limit of 0 falls back to MessageSizeLimit.
      if (messageSizeLimit <= 0)
      {
        messageSizeLimit = Properties.Settings.Default.MessageSizeLimit;
      }

      return messageSizeLimit;
    }

    /// <summary>
    /// Returns the EntryKind of this ArhciingEntry specification: Email Message, Calendar Item or Document.
    /// </summary>
    /// <returns>An EntryKind for this entry.</returns>
    public EntryKind ItemEntryKind()
    {
      // Calendar is tested before file, so an entry that matches both is Calendar. An entry that
      // matches neither is Message.
      EntryKind entryKind = EntryKind.Message;
      if (IsCalendarArchiving())
      {
        entryKind = EntryKind.Calendar;
      }
      else if (IsFileArchiving())
      {
        entryKind = EntryKind.File;
      }
      return entryKind;
    }

    /// <summary>
    /// Gets the Service mailbox folder path to archive the mail into.
    /// </summary>
    /// <returns>The service mailbox folder path to use.</returns>
    protected string GetTargetFolderPath()
    {
      // Passed as a delegate, so the local folder path is only looked up when no explicit target
      // folder is set.
      return GetTargetFolderPath(GetLocalFolderPath);
    }

    /// <summary>
    /// Gets the Service mailbox folder path to archive the mail into.
    /// </summary>
    /// <param name="getLocalFolderPath">The function used to obtain the local folder path.</param>
    /// <returns>The service mailbox folder path to use.</returns>
    protected string GetTargetFolderPath(Func<string> getLocalFolderPath)
    {
      Mailbox targetMailbox = ArchivingOperation.TargetMailbox;
      string targetFolderPath = ArchivingOperation.TargetFolderPath;
      // With an explicit target folder, the relative sub-path is translated and appended, or the
      // target is used as it stands when there is no relative path. Without one, the path is
      // derived from the item's local folder.
      if (targetFolderPath != null)
          {
      if (RelativeFolderPath != null)
      {
            string relativeFolderPath = RelativeFolderPath;

            relativeFolderPath = ArchivingCoordinator.FolderPathResolver.TranslateFolderPath(relativeFolderPath, true, targetMailbox, ArchivingOperation.ProgressDialog);
            targetFolderPath = FolderPathResolver.ConcatFolderPaths(targetFolderPath, relativeFolderPath);
      }
          }
          else
          {
        targetFolderPath = GetImplicitFolderPath(targetMailbox, getLocalFolderPath);
      }

      return targetFolderPath;
    }

    /// <summary>
    /// Gets the implict Service mailbox folder path to archive the mail into when not set by a selection.
    /// </summary>
    /// <param name="targetMailbox">The target mailbox.</param>
    /// <param name="getLocalFolderPath">The function used to obtain the local folder path.</param>
    /// <returns>The service mailbox folder path to use.</returns>
    public virtual string GetImplicitFolderPath(Mailbox targetMailbox, Func<string> getLocalFolderPath)
    {
      // Invoked only here, so callers can defer opening the item until it is needed.
      string localFolderPath = getLocalFolderPath();
      string implicitFolderPath = ArchivingCoordinator.FolderPathResolver.TranslateFolderPath(localFolderPath, false, targetMailbox, ArchivingOperation.ProgressDialog);
      return implicitFolderPath;
    }

    /// <summary>
    /// Gets the local Outlook Inbox folder path in which the item is filed while also
    /// removing the root folder name.
    /// </summary>
    /// <returns>The wholesome path of the local Outlook folder in which the item is filed.</returns>
    public abstract string GetLocalFolderPath();

    /// <summary>
    /// Intialises the MessageHash property by constructing it accordingly.
    /// </summary>
    /// <param name="folderPath">Folder path used in the archive.</param>
    /// <param name="messageHash">Hash code of the message.</param>
    /// <param name="isPrimaryOwner">Whether the current user is the primary owner of the message (i.e. sender or recipient).</param>
    /// <param name="messageDate">Date of the message.</param>
    protected virtual void ConstructMessageHash(string folderPath, string messageHash, bool isPrimaryOwner,
                                        DateTime messageDate)
    {
      // TargetMailbox must be set. Its ID, user name and user hash are copied into the hash at
      // this moment.
      Mailbox targetMailbox = ArchivingOperation.TargetMailbox;

      // The owner recorded is the target mailbox, not necessarily the current user.
      HashData hashData = new HashData
      {
        MsgId = ID,
        EmailOwner = new Owner
        {
          Guid = targetMailbox.MailboxID,
          UserName = targetMailbox.UserName,
          IsPrimary = isPrimaryOwner
        },
        FolderData = folderPath,
        MsgHash = messageHash,
        EmailDate = messageDate,
        UserHash = targetMailbox.UserHash
      };

      MessageHash = hashData;
    }

    /// <summary>
    /// Stores a given temporary MIME file for message contents.
    /// </summary>
    /// <param name="mimeTempFilePath">The path of the temporary file.</param>
    protected void StoreMimeTempFilePath(string mimeTempFilePath)
    {
      MimeTempFilePath = mimeTempFilePath;
      // The file must already exist at this point, because its length is read right away.
      MimeTempFileSize = FileHelper.GetFileLength(mimeTempFilePath);
    }

    /// <summary>
    /// Gets the current user mailbox.
    /// </summary>
    /// <returns>The current user's mailbox.</returns>
    protected Mailbox GetCurrentUserMailbox()
    {
      return ArchivingCoordinator.MailboxManager.GetCurrentUserMailbox(ArchivingOperation.ProgressDialog);
    }

    /// <summary>
    /// Determines from a given mail item whether it is owned by the owner of the target mailbox,
    /// assuming ownership if none of the senders or recipients match.
    /// </summary>
    /// <param name="mailItem">The mail item.</param>
    /// <returns>Whether owned by the target mailbox owner or not.</returns>
    protected bool DeterminePrimaryOwnership(RDOMail mailItem)
    {
      // Abstract the component parts.
      string targetMailboxEmail = ArchivingOperation.TargetMailbox.MailboxEmail;
      string[] senders = mailItem.GetSendersAddresses();
      string[] recipients = mailItem.GetRecipientsAddresses();

      // Primary ownership is determined by whether the target mailbox owner was the originator of this mail item.
      bool isPrimary =

        // It is primary, if... 
        // ...the target mailbox owner was one of the senders...
        senders.Contains(targetMailboxEmail, StringComparer.OrdinalIgnoreCase) ||

        // ...or...
        // ...the target mailbox owner was not one of the recipients...
        !recipients.Contains(targetMailboxEmail, StringComparer.OrdinalIgnoreCase);
        // ...i.e. it is just another Inbox, being ours by default.

      return isPrimary;
    }
  }
}
