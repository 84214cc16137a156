/*
 * Drives a batched upload of archiving entries, repeating rounds until no entry is pending. Each
 * round builds upload items from the pending entries and sends them through UploadItemsRetryable.
 * It then sorts the reported failures into expected outcomes, recoverable retries or handled
 * errors, and counts everything else as a success. Subclasses choose the item type, the upload
 * call and where failures are recorded. The shared collections are rebuilt each round and are
 * meaningful only during Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	internal abstract class RetryableUpload<TUploadItem> : Retryable
	{
		protected ICollection<ArchivingEntry> ArchivingEntries { get; private set; }

		protected IDictionary<string, ArchivingEntry> ArchivingEntriesDictionary { get; private set; }

		protected double UploadProgress { get; set; }

		/// <summary>
		/// Execute starts this as a copy of ArchivingEntries, and each round refills it with the
		/// entries whose failure was judged recoverable.
		/// </summary>
		protected ICollection<ArchivingEntry> PendingEntries { get; set; }

		protected ICollection<TUploadItem> CurrentUploadItems { get; private set; }

		/// <summary>
		/// UploadItems must assign this every round, even to an empty collection, because
		/// HandleNotUploadedEmails enumerates it.
		/// </summary>
		protected ICollection<NotUploadedEmail> NotUploadedEmails { get; set; }

		protected ICollection<ArchivingEntry> SuccessfulEntries { get; set; }

		protected ICollection<ArchivingEntry> ConcludedEntries { get; set; }

		protected RetryableUpload(
			ArchivingOperation archivingOperation,
			ICollection<ArchivingEntry> archivingEntries)
			: base(archivingOperation)
		{
			ArchivingEntries = archivingEntries;
			ArchivingEntriesDictionary = ArchivingOperation.ConstructArchivingEntriesDictionary(archivingEntries);
		}

		protected virtual void UploadItemsRetryable()
			=>	RetryableFunction.ExecuteNew(ArchivingOperation, () => UploadItems());

		protected abstract TUploadItem GetUploadItem(ArchivingEntry archivingEntry);

		protected abstract string GetUploadItemID(TUploadItem uploadItem);

		protected abstract void UploadItems();

		protected abstract void RecordNotUploaded(ArchivingEntry archivingEntry, NotUploadedEmail notUploadedEmail);

		protected virtual bool HandleExpectedNotUploaded(
			ArchivingEntry archivingEntry,
			NotUploadedEmail notUploadedEmail)
			=>	false;

		/// <summary>
		/// A service exception is recoverable, and QueryFailed is recoverable only when its message
		/// is "QueryFailed" in any letter case. For example, QueryFailed with "queryfailed" is
		/// retried, while QueryFailed with a null or different message is not.
		/// </summary>
		protected virtual bool CheckRecoverableReturnResult(
			ReturnResult returnResult)
			=>		returnResult.ReturnCode == ReturnCode.ServiceThrewException
				||	(returnResult.ReturnCode == ReturnCode.QueryFailed
						&& returnResult.ReturnMsg != null
						&& returnResult.ReturnMsg.Equals("QueryFailed", StringComparison.OrdinalIgnoreCase));

		protected virtual bool CheckRecoverableNotUploaded(
			ArchivingEntry archivingEntry,
			NotUploadedEmail notUploadedEmail)
			=>	CheckRecoverableReturnResult(notUploadedEmail);

		protected abstract Exception GetFirstUploadError();

		protected virtual void ClearUploadItem(ArchivingEntry archivingEntry) { }


		public virtual void Execute(ref double uploadProgress)
		{
			// Progress is copied back in finally so the caller sees the entries concluded so far
			// even when Execute throws.
			this.UploadProgress = uploadProgress;
			try
			{
				Execute();
			}
			finally
			{
				uploadProgress = this.UploadProgress;
			}
		}

		protected virtual void Execute()
		{
			PendingEntries = ArchivingEntries.ToList();

			while (PendingEntries.Any())
			{
				CurrentUploadItems = PendingEntries.Select(GetUploadItem).ToList();
				UploadItemsRetryable();

				// Every entry of the round starts as successful and must be copied before
				// PendingEntries is cleared; failure handlers then remove failed entries and may
				// re-add retries to PendingEntries.
				SuccessfulEntries = new HashSet<ArchivingEntry>(PendingEntries);
				PendingEntries.Clear();
				ConcludedEntries = new List<ArchivingEntry>();

				// Failures are handled first so that local state and the successful list receive
				// only entries that really uploaded. Example: 5 entries with 1 recoverable and 1
				// non-recoverable failure give 3 successes, 4 concluded entries, progress up by 4,
				// and a next round with 1 pending entry.
				HandleUploadFailures();
				HandleUploadSuccesses();
				HandleUploadConcludes();

				// ReportError runs only when entries remain to retry; SuppressError follows once a
				// round leaves nothing pending.
				if (PendingEntries.Any())
					ReportError();
			}

			SuppressError();
		}

		protected virtual void HandleUploadFailures()
			=>	HandleNotUploadedEmails();

		protected virtual void HandleNotUploadedEmails()
		{
			foreach (var notUploadedEmail in NotUploadedEmails)
			{
				var archivingEntry =
					ArchivingOperation.FindNotUploadedArchivingEntry(
						ArchivingEntriesDictionary,
						notUploadedEmail,
						CurrentUploadItems.Select(GetUploadItemID));

				SuccessfulEntries.Remove(archivingEntry);
				RecordNotUploaded(archivingEntry, notUploadedEmail);

				// An expected outcome concludes the entry without error handling; otherwise the
				// entry is either retried next round or handed to ArchivingOperation and
				// concluded.
				if (HandleExpectedNotUploaded(archivingEntry, notUploadedEmail))
					ConcludedEntries.Add(archivingEntry);
				else
				{
					if (CheckRecoverableNotUploaded(archivingEntry, notUploadedEmail))
						PendingEntries.Add(archivingEntry);
					else
					{
						ArchivingOperation.HandleNotUploadedError(archivingEntry, notUploadedEmail);
						ConcludedEntries.Add(archivingEntry);
					}
				}
			}
		}

		protected virtual void HandleUploadSuccesses()
		{
			ArchivingOperation.UpdateLocalState(SuccessfulEntries);

			ArchivingOperation.ArchivingEntriesSuccessful.AddRange(SuccessfulEntries);
			ConcludedEntries.AddRange(SuccessfulEntries);
		}

		protected virtual void HandleUploadConcludes()
		{
			foreach (var archivingEntry in ConcludedEntries)
				ClearUploadItem(archivingEntry);

			// Progress grows by one per concluded entry, whether it succeeded, was expected or
			// failed, so a retried entry counts only in the round that concludes it.
			UploadProgress += ConcludedEntries.Count;

			if (ProgressDialog != null)
				ProgressDialog.UpdateProgress(UploadProgress);
		}

		protected override void ReportError()
		{
			var firstUploadException = GetFirstUploadError();
			ReportError(firstUploadException);
		}
	}
}
