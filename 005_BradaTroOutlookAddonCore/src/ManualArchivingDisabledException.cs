using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs while attempting to archive a message, because manual archiving is not enabled on the service.
	/// </summary>
	/// <remarks>
	/// This is typically caused by attempting to manually archive without the service being configured correctly.
	/// </remarks>
	[Serializable]
	public class ManualArchivingDisabledException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "Manual archiving is not enabled on the LANDETRO Archiver server.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override String LocalizedMessage
		{
			// The user text comes only from the resource entry; a message passed to a constructor
			// appears only in the diagnostic Message.
			get { return ErrorResources.ManualArchivingDisabledException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ManualArchivingDisabledException"/> class.
		/// </summary>
		public ManualArchivingDisabledException()
			: this(messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ManualArchivingDisabledException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public ManualArchivingDisabledException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ManualArchivingDisabledException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ManualArchivingDisabledException(Exception innerException)
			: this(messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ManualArchivingDisabledException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ManualArchivingDisabledException(String message, Exception innerException)
			: base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ManualArchivingDisabledException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ManualArchivingDisabledException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
