using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs as a result of not trusting a server certificate.
	/// </summary>
	[Serializable]
	public class ServerCertificateValidationException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The SSL certificate provided by the LANDETRO Archiver server could not be validated.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override String LocalizedMessage
		{
			// The user sees only the resource text; the inner exception carrying the certificate
			// details shows up in logs, not on screen.
			get { return ErrorResources.ServerCertificateValidationException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServerCertificateValidationException"/> class.
		/// </summary>
		public ServerCertificateValidationException()
			: this(messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerCertificateValidationException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public ServerCertificateValidationException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerCertificateValidationException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServerCertificateValidationException(Exception innerException)
			: this(messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerCertificateValidationException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServerCertificateValidationException(String message, Exception innerException)
			: base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerCertificateValidationException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServerCertificateValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
