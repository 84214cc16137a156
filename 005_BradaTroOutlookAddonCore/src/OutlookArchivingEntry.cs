using System;
using BradaTro.Web.Services.Base;
using System.Diagnostics.CodeAnalysis;
using Redemption;
using System.Linq;

namespace BradaTro.Outlook.Addon.Core
{
  /// <summary>
  /// Contains details about the Outlook mail item to be archived.
  /// </summary>
  [Serializable]
  public class OutlookArchivingEntry : ArchivingEntry
  {
    /// <summary>
    /// EntryID of the spontaneous item to archive
    /// </summary>
    public string EntryID { get; set; }

    /// <summary>
    /// StoreID of the spontaneous item to archive
    /// </summary>
    public string StoreID { get; set; }

    /// <summary>
    /// Type of spontaneous item to archive.
    /// </summary>
    public string MessageClass { get; set; }

    /// <summary>
    /// The Redemption session, taken from the archiving operation.
    /// </summary>
    public RDOSession RDOSession
    {
      // Requires ArchivingOperation to be set.
      get { return ArchivingOperation.RDOSession; }
    }

    /// <summary>
    /// Context used within which to work with the item entry's mail item.
    /// </summary>
    /// <param name="action">Action to work on the associated mail item.</param>
    public void UsingMailItem(Action<RDOMail> action)
    {
      // The item is always located by EntryID and StoreID, so both must be set;
      // CheckOutlookEntryIDStoreID tests this.
      RDOSession.UsingMailItem(EntryID, StoreID, action);
    }

    /// <summary>
    /// Context used within which to work with the item entry's mail item.
    /// </summary>
    /// <typeparam name="TResult">The return type of the supplied function.</typeparam>
    /// <param name="function">Function to work on the associated mail item.</param>
    /// <returns>The return value of the supplied function.</returns>
    public TResult UsingMailItem<TResult>(Func<RDOMail, TResult> function)
    {
      return RDOSession.UsingMailItem(EntryID, StoreID, function);
    }

    /// <summary>
    /// Verifies, by throwing an InvalidProperties quasi-silent exception, whether the item entry's data is valid.
    /// </summary>
    /// <param name="isThorough">Whether to commit the full thorough check data.</param>
    public override void VerifyEntryValidity(bool isThorough = true)
    {
      // The base size check runs first. In thorough mode, an entry with empty IDs still causes the
      // service limit query before it is rejected.
      base.VerifyEntryValidity(isThorough);

      if (!CheckOutlookEntryIDStoreID())
      {
        throw new OutlookEntryInvalidException(this);
      }

      if (isThorough)
      {
        // The store check runs only in thorough mode.
        ArchivingCoordinator.StoreManager.VerifyStoreNotUnknown(StoreID, RDOSession);
      }
    }

    /// <summary>
    /// Derived classes ovverride this method to determine if the ArchivingEntry is a File Archiving operation.
    /// </summary>
    /// <returns>The file archiving indication boolean value.</returns>
    public override bool IsFileArchiving()
    {
      return MessageClassHelper.IsDocument(MessageClass, true);
    }

    /// <summary>
    /// Derived classes ovverride this method to determine if the ArchivingEntry is a Calendatr Archiving operation.
    /// </summary>
    /// <returns>The calendar archiving indication boolean value.</returns>
    public override bool IsCalendarArchiving()
    {
      return MessageClassHelper.IsAppointment(MessageClass, true);
    }

    /// <summary>
    /// Checks that the Outlook item is valid by its Entry ID and Store ID property values.
    /// </summary>
    /// <returns>Whether the entry ID is not null or empty and/or whether the store ID is not null or empty.</returns>
    public virtual bool CheckOutlookEntryIDStoreID()
    {
      // Both must be non-empty; if either is empty, the check fails.
      return (!string.IsNullOrEmpty(EntryID) && !string.IsNullOrEmpty(StoreID));
    }

    /// <summary>
    /// Generates the hash for this email.
    /// </summary>
    public override void GenerateMessageHash()
    {
      UsingMailItem(mailItem =>
      {
        Subject = mailItem.Subject;

        // Commit to the special file archiving of messages with attachments.

        if (IsFileArchiving() && (mailItem.Attachments.Count > 0))
        {
          // Redemption collections are 1-based, so index 1 is the first attachment.
          SentOn = mailItem.Attachments[1].LastModificationTime;
        }
        else
        {
          // An unsent item gets a null SentOn.
          SentOn = mailItem.Sent ? (DateTime?)mailItem.SentOn : null;
        }

        // Commit to singular specialist providers to invoke in the next steps.

        string folderPath = GetTargetFolderPath(() => GetLocalFolderPath(mailItem));
        // Computed from the item itself, not from a MIME file.
        string messageHash = ArchivingCoordinator.MessageHashGenerator.Compute(mailItem, ArchivingOperation.ProgressDialog);
        bool isPrimaryOwner = DeterminePrimaryOwnership(mailItem);

        // For a sent item this is SentOn as set above, which for file archiving with attachments
        // is the first attachment's modification time. When SentOn was left null above, this
        // falls back to mailItem.SentOn.
        DateTime messageDate = SentOn.HasValue ? SentOn.Value : mailItem.SentOn;

        ConstructMessageHash(folderPath, messageHash, isPrimaryOwner, messageDate);
      });
    }

    /// <summary>
    /// Gets the local Outlook folder path in which the item is filed and return it
    /// without the root information store name.
    /// </summary>
    /// <returns>The wholesome path of the local Outlook folder in which the item is filed.</returns>
    public override string GetLocalFolderPath()
    {
      return UsingMailItem(mailItem => GetLocalFolderPath(mailItem));
    }

    /// <summary>
    /// Gets the local Outlook folder path in which the item is filed and return it
    /// without the root information store name.
    /// </summary>
    /// <param name="mailItem">The mail item.</param>
    /// <returns>The wholesome path of the local Outlook folder in which the item is filed.</returns>
    public virtual string GetLocalFolderPath(RDOMail mailItem)
    {
      string localFolderPath =
        ArchivingCoordinator.FolderPathResolver.GetLocalFolderPath(mailItem, ArchivingOperation.ProgressDialog);
      return localFolderPath;
    }

    /// <summary>
    /// Generates the MIME for this email.
    /// </summary>
    /// <param name="mimeTempFilePath">Temporary archive path for the opened file.</param>
    public override void GenerateMessageMime(string mimeTempFilePath)
    {
      UsingMailItem(mailItem =>
      {
        // Handle save types explicitly as they are different RDO types. 
        switch (ItemEntryKind())
        {
          case EntryKind.File:
            // Both COM objects are released in finally even if copying or saving throws.
            RDOFolder draftsFolder = null;
            RDOMail attachmentParent = null;
            try
            {
              draftsFolder = RDOSession.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);
              // The document is copied into a new Drafts item so that its SentOn can be set before
              // saving.
              attachmentParent = draftsFolder.Items.Add("IPM.Document");
              mailItem.CopyTo(attachmentParent);
              // The cast throws if SentOn is null, so GenerateMessageHash must have run first to
              // set it.
              attachmentParent.SentOn = (DateTime)SentOn;
              attachmentParent.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);
            }
            finally
            {
              if (draftsFolder != null) MarshalHelper.ReleaseComObject(draftsFolder);
              if (attachmentParent != null) MarshalHelper.ReleaseComObject(attachmentParent);
            }

            break;

          // Meeting items are tested before appointment items. An item of neither type leaves the
          // switch without writing the file.
          case EntryKind.Calendar:
            {
              if (mailItem is RDOMeetingItem)
              {
                // Saving with Outlook-supported RFC822 type. Redemption supports RFC822 (olRFC2822).
                RDOMeetingItem calendarItem = mailItem as RDOMeetingItem;
                calendarItem.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);

                // This return leaves only the lambda; StoreMimeTempFilePath below still runs.
                return;
              }
              else if (mailItem is RDOAppointmentItem)
              {
                // Saving with Outlook-supported RFC822 type. Redemption supports RFC822 (olRFC2822).
                RDOAppointmentItem meetingItem = mailItem as RDOAppointmentItem;
                meetingItem.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);

                return;
              }

              break;   
            }

          case EntryKind.Message:
          // Any other kind is saved directly as a message.
          default:
            // Saving with Outlook-supported RFC822 type. Redemption supports RFC822 (olRFC2822).
            mailItem.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);

            break;
        }
      });

      // Store just the file path as multiple file-system operations are involved;
      // GenerateMessageContent will open a stream to the path.
      StoreMimeTempFilePath(mimeTempFilePath);
    }
  }
}
