/*
 * Supplies the shared message-content upload for the round loop. Items are the entries' EmailData,
 * identified by ID and sent through UploadMessageData, and failures are recorded in
 * MessageContentNotUploaded. Once an entry concludes, content held in memory by value is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	internal abstract partial class RetryableUploadMessages<TEmailData> : RetryableUpload<TEmailData>
		where TEmailData: EmailData
	{
		protected RetryableUploadMessages(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries)
			:	base(archivingOperation, archivingEntries) { }

		protected override string GetUploadItemID(
			TEmailData uploadEmail)
			=>	uploadEmail.ID;

		protected override void UploadItems()
		{
			var uploadEmails = CurrentUploadItems;

			// An empty item list skips the service call and reports no failures; this happens in
			// the chunked subclass when every chunk upload of a round failed.
			if (CurrentUploadItems.Any())
				NotUploadedEmails = ArchivingOperation.UploadMessageData(uploadEmails);
			else
				NotUploadedEmails = new NotUploadedEmail[0];
		}

		protected override void RecordNotUploaded(
			ArchivingEntry archivingEntry,
			NotUploadedEmail notUploadedEmail)
			=>	archivingEntry.MessageContentNotUploaded = notUploadedEmail;

		protected override Exception GetFirstUploadError()
		{
			var firstEntryNotUploaded =
				PendingEntries.Select(pendingEntry => pendingEntry.MessageContentNotUploaded)
					.FirstOrDefault(notUploadedEmail => notUploadedEmail != null);

			return new ServiceUploadException(firstEntryNotUploaded);
		}

		protected override void ClearUploadItem(
			ArchivingEntry archivingEntry)
		{
			// Only content carried by value holds data here; other EmailData kinds are left
			// untouched.
			var messageContent = archivingEntry.MessageContent as EmailDataByContent;
			if (messageContent != null)
				messageContent.Data = null;
		}
	}
}
