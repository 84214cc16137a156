using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs while uploading a message or attachment, but not for a known reason.
	/// </summary>
	[Serializable]
	public class MessageChunkUploadException : ServiceCommunicationException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "A message chunk could not be uploaded to the service.";



		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		public MessageChunkUploadException()
			: this(MessageChunkUploadException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		/// <param name="chunkUploadFailure">
		/// A <see cref="MessageChunkUploadFailure"/> object carrying details about the file chunk that could not be uploaded.
		/// </param>
		public MessageChunkUploadException(MessageChunkUploadFailure chunkUploadFailure)
			: this(chunkUploadFailure, MessageChunkUploadException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public MessageChunkUploadException(String message)
			: this(null, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		/// <param name="chunkUploadFailure">
		/// A <see cref="MessageChunkUploadFailure"/> object carrying details about the file chunk that could not be uploaded.
		/// </param>
		/// <param name="message">A message that adequately describes the error.</param>
		public MessageChunkUploadException(MessageChunkUploadFailure chunkUploadFailure, String message)
			: this(message, (chunkUploadFailure == null ? null : chunkUploadFailure.UploadError)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageChunkUploadException(Exception innerException)
			: this(MessageChunkUploadException.messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageChunkUploadException(String message, Exception innerException)
			: base(message, innerException) {	}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageChunkUploadException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected MessageChunkUploadException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}



	/// <summary>
	/// Represents an error that occurs while uploading a message or attachment due to a license issue.
	/// </summary>
	/// <remarks>
	/// This is typically caused when the server has an expired or missing license.
	/// </remarks>
	[Serializable]
	public class LicenseExpiredException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The LANDETRO Archiver license on the server has expired.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override string LocalizedMessage
		{
			// The text shown to the user comes from the resource alone; a message or inner
			// exception passed in stays in the diagnostic Message and never changes what the user
			// reads.
			get { return ErrorResources.LicenseExpiredException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
		/// </summary>
		public LicenseExpiredException()
			: this(LicenseExpiredException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public LicenseExpiredException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public LicenseExpiredException(Exception innerException)
			: this(LicenseExpiredException.messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseExpiredException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public LicenseExpiredException(String message, Exception innerException)
			: base(message, innerException) {	}

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseExpiredException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected LicenseExpiredException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
