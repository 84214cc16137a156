using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs while attempting to connect to the service using the authentication mode configured 
	/// where both Windows and Forms authentication are disabled in the local settings.
	/// </summary>
	/// <remarks>
	/// This will indicate a misconfiguration in the authentication settings.
	/// </remarks>
	[Serializable]
	public class AuthenticationModeNoneAllowedException : AuthenticationModeException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "Neither Windows nor Forms authentication is allowed in the local settings for authenticating with the " +
			"LANDETRO Archiver server.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override string LocalizedMessage
		{
			// The localized text comes only from the resource entry, so a custom message passed to
			// a constructor appears in logs through Message but never reaches the user.
			get { return ErrorResources.AuthenticationModeNoneAllowedException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationModeNoneAllowedException"/> class.
		/// </summary>
		public AuthenticationModeNoneAllowedException()
			: this(AuthenticationModeNoneAllowedException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationModeNoneAllowedException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public AuthenticationModeNoneAllowedException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationModeNoneAllowedException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public AuthenticationModeNoneAllowedException(Exception innerException)
			: this(AuthenticationModeNoneAllowedException.messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationModeNoneAllowedException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public AuthenticationModeNoneAllowedException(String message, Exception innerException)
			: base(message, innerException) {	}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationModeNoneAllowedException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected AuthenticationModeNoneAllowedException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
