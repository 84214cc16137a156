using System;
using BradaTro.Web.Services.Base;
using Redemption;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace BradaTro.Outlook.Addon.Core
{
  /// <summary>
  /// Contains details about the Outlook calendar item to be archived.
  /// </summary>
  [Serializable]
  public class CalendarArchivingEntry : OutlookArchivingEntry
  {
    /// <summary>
    /// Calendar item's start date, if one is being exported.
    /// </summary>
    public DateTime? CalendarStartDate { get; set; }

    /// <summary>
    /// Generates the MIME for this email.
    /// </summary>
    /// <param name="mimeTempFilePath">Temporary archive path for the opened file.</param>
    public override void GenerateMessageMime(string mimeTempFilePath)
    {
      UsingMailItem(mailItem =>
        {
          // Handle save types explicitly as they are different RDO types. 
          EntryKind entryKind = ItemEntryKind();
          // A non-calendar kind writes nothing here, but the path is still stored below.
          if (entryKind != EntryKind.Calendar)
          {
            return;
          }

          if (mailItem is RDOMeetingItem)
          {
            // Saving with Outlook-supported RFC822 type. Redemption supports RFC822 (olRFC2822).
            RDOMeetingItem calendarItem = mailItem as RDOMeetingItem;
            calendarItem.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);

            return;
          }

          if (mailItem is RDOAppointmentItem)
          {
            // Saving with Outlook-supported RFC822 type. Redemption supports RFC822 (olRFC2822).
            RDOAppointmentItem meetingItem = mailItem as RDOAppointmentItem;

            // Update the unique identifier.
            if (string.IsNullOrEmpty(meetingItem.GlobalAppointmentID))
            {
              // An appointment without a global ID gets one before export, so the saved MIME
              // carries an identifier.
              meetingItem.UpdateCalendarUID();
            }

            meetingItem.SaveAs(mimeTempFilePath, rdoSaveAsType.olRFC822_Redemption);
          }
        });

      // Store just the file path as multiple file-system operations are involved;
      // GenerateMessageContent will open a stream to the path.
      StoreMimeTempFilePath(mimeTempFilePath);
    }

    /// <summary>
    /// Generates the hash for this email.
    /// </summary>
    public override void GenerateMessageHash()
    {
      // If the MIME temporary file exists already then assume to use that for calendar-based archiving (instead of the MSG message).

      if (string.IsNullOrEmpty(MimeTempFilePath))
      {
        // With no MIME file yet, the hash comes from the mail item as in the base class. Calling
        // GenerateMessageMime first switches to a hash of the file content.
        base.GenerateMessageHash();
        return;
      }

      string fileContent;

      // The whole file is read into memory as one string.
      using (StreamReader fileReader = new StreamReader(StreamHelper.CreateMessageContentStream(MimeTempFilePath, new byte[0], false, false, MimeTempFilePath, true)))
      {
        fileContent = fileReader.ReadToEnd();

        // The hash covers the exported file text rather than the stored item.
        string messageHash = ArchivingCoordinator.MessageHashGenerator.Compute(fileContent, ArchivingOperation.ProgressDialog);

        UsingMailItem(mailItem =>
          {
            string folderPath = GetTargetFolderPath(() => GetLocalFolderPath(mailItem));
            bool isPrimaryOwner = DeterminePrimaryOwnership(mailItem);
            // The date always comes from mailItem.SentOn here, whether or not the item was sent.
            DateTime messageDate = mailItem.SentOn;

            ConstructMessageHash(folderPath, messageHash, isPrimaryOwner, messageDate);
          });
      }
    }

    /// <summary>
    /// Verifies, by throwing an InvalidProperties quasi-silent exception, whether the item entry's data is valid.
    /// </summary>
    /// <param name="isThorough">Whether to commit the full thorough check data.</param>
    public override void VerifyEntryValidity(bool isThorough = true)
    {
      base.VerifyEntryValidity(isThorough);

      // The future check runs in both thorough and non-thorough modes.
      VerifyCalendarNotFuture();
    }

    /// <summary>
    /// Verifies that if the calendar entry has a start date, that it is not in the future.
    /// </summary>
    protected virtual void VerifyCalendarNotFuture()
    {
      // Ensure that the calendar entry doesn't start in the future.

      if (CalendarStartDate != null)
      {
        // The start must be at least the configured number of hours in the past. With 24 hours and
        // a current time of 12:00, any start after 12:00 the previous day throws. A null start
        // date is never rejected.
        if (CalendarStartDate.Value >
            DateTime.Now.AddHours(-Properties.Settings.Default.ArchiveAssistantCalendarAfterElapsedHours))
        {
          throw new CalendarInvalidException(CalendarStartDate.Value);
        }
      }
    }
  }
}
