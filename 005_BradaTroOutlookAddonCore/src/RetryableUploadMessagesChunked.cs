/*
 * Provides the concrete message uploaders. RetryableUploadMessages sends EmailData items directly.
 * RetryableUploadMessagesChunked first sends each reference-based message's stream through
 * ArchivingOperation.UploadMessageChunks, then uploads the messages whose chunks succeeded. Chunk
 * failures are collected each round, remove the failed item from that round's upload, and are
 * sorted before the service's not-uploaded reports: non-service errors and recoverable service
 * results are retried, while others go to ArchivingOperation. The constructor requires every
 * entry's content to be reference-based and to have a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	internal class RetryableUploadMessages
		: RetryableUploadMessages<EmailData>
	{
		public RetryableUploadMessages(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries)
			:	base(archivingOperation, archivingEntries) { }

		public static void ExecuteNew(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries,
			ref double uploadProgress)
		{
			var archivingAction = new RetryableUploadMessages(archivingOperation, archivingEntries);
			archivingAction.Execute(ref uploadProgress);
		}
	}

	internal class RetryableUploadMessagesChunked
		:	RetryableUploadMessages<EmailDataByRefernce>
	{
		/// <summary>
		/// Keyed by the entries' MessageContent objects; the constructor checks that every entry
		/// has one.
		/// </summary>
		protected IDictionary<EmailDataByRefernce, Stream> MessageContentStreams { get; private set; }

		protected ICollection<MessageChunkUploadFailure> ChunkUploadFailures { get; set; }

		public RetryableUploadMessagesChunked(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries,
			IDictionary<EmailDataByRefernce, Stream> messageContentStreams)
			:	base(archivingOperation, archivingEntries)
		{
			// This query is lazy and is enumerated separately by each check below.
			var messageContents = archivingEntries.Select(archivingEntry => archivingEntry.MessageContent);

			ArgumentValidator.CheckThat(
				messageContents.All(messageContent => messageContent is EmailDataByRefernce),
				$"The message content of all archiving entries must be of type {typeof(EmailDataByRefernce).Name}.",
				() => archivingEntries);

			// Each content object must be found as a key under the stream dictionary's own
			// comparer.
			ArgumentValidator.CheckThat(
				messageContents.Cast<EmailDataByRefernce>().All(messageContentStreams.ContainsKey),
				"A message content stream must be provided for all archiving entries.",
				() => messageContentStreams);

			MessageContentStreams = messageContentStreams;
		}

		protected override void UploadItemsRetryable()
		{
			// Reset before each round's upload so HandleChunkUploadFailures sees only this round's
			// chunk errors.
			ChunkUploadFailures = new List<MessageChunkUploadFailure>();
			base.UploadItemsRetryable();
		}

		protected override void UploadItems()
		{
			// Chunks go first because a failing item is removed from CurrentUploadItems, so
			// base.UploadItems then sends only the remaining items.
			UploadMessagesChunks();
			base.UploadItems();
		}

		protected virtual void UploadMessagesChunks()
		{
			// Iterates a copy because failed items are removed from CurrentUploadItems inside the
			// loop.
			var uploadEmails = CurrentUploadItems.ToList();
			var uploadProgress = UploadProgress;

			foreach (var uploadEmail in uploadEmails)
			{
				try
				{
					UploadMessageChunks(uploadEmail, ref uploadProgress);
				}
				catch (DialogClosedException) { throw; }
				catch (Exception error)
				{
					ChunkUploadFailures.Add(new MessageChunkUploadFailure(uploadEmail, error));
					CurrentUploadItems.Remove(uploadEmail);
				}
			}
		}

		protected virtual void UploadMessageChunks(
			EmailData uploadEmail,
			ref double uploadProgress)
		{
			var messageContent = (EmailDataByRefernce) uploadEmail;
			var messageContentStream = MessageContentStreams[messageContent];

			ArchivingOperation.UploadMessageChunks(
				messageContent,
				messageContentStream,
				ref uploadProgress);
		}

		protected override void HandleUploadFailures()
		{
			HandleChunkUploadFailures();
			base.HandleUploadFailures();
		}

		protected virtual void HandleChunkUploadFailures()
		{
			foreach (var chunkUploadFailure in ChunkUploadFailures)
			{
				var messageContent = chunkUploadFailure.MessageContent;
				// Failures map back to entries through the content's ID; an ID missing from the
				// dictionary throws KeyNotFoundException.
				var archivingEntry = ArchivingEntriesDictionary[messageContent.ID];

				SuccessfulEntries.Remove(archivingEntry);
				RecordChunkUploadFailure(archivingEntry, chunkUploadFailure);

				if (CheckRecoverableChunkUploadFailure(archivingEntry, chunkUploadFailure))
					PendingEntries.Add(archivingEntry);
				else
				{
					ArchivingOperation.HandleChunkUploadFailure(archivingEntry, chunkUploadFailure);
					ConcludedEntries.Add(archivingEntry);
				}
			}
		}

		protected virtual void RecordChunkUploadFailure(
			ArchivingEntry	archivingEntry,
			MessageChunkUploadFailure	chunkUploadFailure)
			=>	archivingEntry.MessageChunkUploadFailure = chunkUploadFailure;

		protected virtual bool CheckRecoverableChunkUploadFailure(
			ArchivingEntry	archivingEntry,
			MessageChunkUploadFailure	chunkUploadFailure)
		{
			var serviceUploadException = chunkUploadFailure.UploadError as ServiceUploadException;

			// Any exception other than ServiceUploadException counts as recoverable; service
			// errors follow CheckRecoverableReturnResult.
			return serviceUploadException == null
				|| CheckRecoverableReturnResult(serviceUploadException.ReturnResult);
		}

		protected override Exception GetFirstUploadError()
		{
			var firstEntryWithChunkUploadFailure =
				PendingEntries.Select(pendingEntry => pendingEntry.MessageChunkUploadFailure)
					.FirstOrDefault(chunkUploadFailure => chunkUploadFailure != null);

			// Chunk errors take priority in the report, and the content not-uploaded report
			// decides only when no pending entry has a chunk failure.
			return firstEntryWithChunkUploadFailure != null
				? firstEntryWithChunkUploadFailure.UploadError
				: base.GetFirstUploadError();
		}

		public new static void ExecuteNew(
			ArchivingOperation archivingOperation,
			ArchivingEntry archivingEntry,
			Stream messageContentStream,
			ref double uploadProgress)
		{
			// If the content is not EmailDataByRefernce, the cast yields null and the dictionary
			// initializer throws ArgumentNullException before the constructor's type check runs.
			var messageContent = archivingEntry.MessageContent as EmailDataByRefernce;
			ICollection<ArchivingEntry>	archivingEntries = new[] { archivingEntry };
			IDictionary<EmailDataByRefernce, Stream> messageContentStreams = new Dictionary<EmailDataByRefernce, Stream>
			{
				[messageContent] = messageContentStream
			};

			ExecuteNew(archivingOperation, archivingEntries, messageContentStreams, ref uploadProgress);
		}

		public static new void ExecuteNew(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries,
			IDictionary<EmailDataByRefernce, Stream> messageContentStreams,
			ref double uploadProgress)
		{
			var archivingAction = new RetryableUploadMessagesChunked(archivingOperation, archivingEntries, messageContentStreams);
			archivingAction.Execute(ref uploadProgress);
		}
	}
}
