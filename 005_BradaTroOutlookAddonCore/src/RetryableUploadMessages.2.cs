namespace BradaTro.Outlook.Addon.Core
{
	internal abstract partial class RetryableUploadMessages<TEmailData>
	{
		/// <summary>
		/// The entry's message content, as built for this kind of upload (by content or by
		/// reference).
		/// </summary>
		protected override TEmailData GetUploadItem(
			ArchivingEntry archivingEntry)
			=>	(TEmailData)archivingEntry.MessageContent;
	}
}
