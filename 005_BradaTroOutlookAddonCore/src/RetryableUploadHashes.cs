/*
 * Uploads the message hashes of archiving entries through the RetryableUpload round loop. A
 * QueryTaskFailed report is treated as expected: the entry is queued in
 * ArchivingEntriesForMessageContentGeneration and concluded instead of failing. Other reports are
 * stored in MessageHashNotUploaded, which GetFirstUploadError reads when retries remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	internal class RetryableUploadHashes
		: RetryableUpload<HashData>
	{
		public RetryableUploadHashes(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries)
			: base(archivingOperation, archivingEntries) { }

		protected override HashData GetUploadItem(
			ArchivingEntry archivingEntry)
			=>	archivingEntry.MessageHash;

		protected override string GetUploadItemID(
			HashData messageHash)
			=>	messageHash.MsgId;

		protected override void UploadItems()
		{
			var uploadEmail = CurrentUploadItems;
			NotUploadedEmails = ArchivingOperation.UploadMessageHashes(uploadEmail);
		}

		protected override void RecordNotUploaded(
			ArchivingEntry archivingEntry,
			NotUploadedEmail notUploadedEmail)
			=>	archivingEntry.MessageHashNotUploaded = notUploadedEmail;

		protected override bool HandleExpectedNotUploaded(
			ArchivingEntry archivingEntry,
			NotUploadedEmail notUploadedEmail)
		{
			if (notUploadedEmail.ReturnCode == ReturnCode.QueryTaskFailed)
			{
				ArchivingOperation.ArchivingEntriesForMessageContentGeneration.Add(archivingEntry);
				return true;
			}
			return false;
		}

		protected override Exception GetFirstUploadError()
		{
			// Takes the first pending entry that has a recorded hash failure; if none has one, the
			// exception is built with null.
			var firstEntryNotUploaded =
				PendingEntries.Select(pendingEntry =>pendingEntry.MessageHashNotUploaded)
					.FirstOrDefault(notUploadedHash => notUploadedHash != null);

			return new ServiceUploadException(firstEntryNotUploaded);
		}

		public static void ExecuteNew(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries,
			ref double uploadProgress)
		{
			var archivingAction = new RetryableUploadHashes(archivingOperation, archivingEntries);
			archivingAction.Execute(ref uploadProgress);
		}
	}
}
