using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs because of an invalid server address.
	/// </summary>
	[Serializable]
	public class ServerAddressInvalidException : ServiceRelatedException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The address of the LANDETRO Archiver server is not configured correctly.";



		/// <summary>
		/// Gets the value for the server address that is either incorrectly configured, or could not be determined.
		/// </summary>
		[field: NonSerialized]
		public String ServerAddress { get; private set; }

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				String message = base.Message;

				String serverAddress = ServerAddress;
				// The address line is left out only for null; the user-facing text never includes
				// the address.
				if(serverAddress != null)
					message += String.Format("{0}Server address: \"{1}\".",Environment.NewLine,serverAddress);

				return message;
			}
		}

		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public virtual String LocalizedMessage
		{
			get { return ErrorResources.ServerAddressInvalidException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		public ServerAddressInvalidException()
			: this(null,messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="serverAddress">
		/// The value for the server address that is either incorrectly configured, or could not be determined.
		/// </param>
		public ServerAddressInvalidException(String serverAddress)
			: this(serverAddress,messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="serverAddress">
		/// The value for the server address that is either incorrectly configured, or could not be determined.
		/// </param>
		/// <param name="message">A message that adequately describes the error.</param>
		public ServerAddressInvalidException(String serverAddress, String message)
			: this(serverAddress, message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServerAddressInvalidException(Exception innerException)
			: this(null, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="serverAddress">
		/// The value for the server address that is either incorrectly configured, or could not be determined.
		/// </param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServerAddressInvalidException(String serverAddress, Exception innerException)
			: this(serverAddress, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="serverAddress">
		/// The value for the server address that is either incorrectly configured, or could not be determined.
		/// </param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServerAddressInvalidException(String serverAddress, String message, Exception innerException)
			: base(message, innerException)
		{
			// ServerAddress may be null when the address could not be determined; Message then
			// leaves the address line out.
			ServerAddress = serverAddress;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerAddressInvalidException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServerAddressInvalidException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The backing field is NonSerialized, so the address comes back only through this key,
			// which must match the one in GetObjectData.
			ServerAddress = info.GetValue(() => ServerAddress);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Written before the base data; without this entry a deserialized copy would lose the
			// address in its log text.
			info.AddValue(() => ServerAddress);

			base.GetObjectData(info, context);
		}
	}



	/// <summary>
	/// Represents an error that occurs because of incorrectly empty credentials for Forms authentication.
	/// </summary>
	[Serializable]
	public class FormsCredentialsEmptyException : ServiceRelatedException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The username and/or password credentials supplied for Forms authentication are empty.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public virtual String LocalizedMessage
		{
			// The user text comes only from the resource; a message passed to a constructor does
			// not change it.
			get { return ErrorResources.FormsCredentialsEmptyException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="FormsCredentialsEmptyException"/> class.
		/// </summary>
		public FormsCredentialsEmptyException()
			: this(messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsCredentialsEmptyException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public FormsCredentialsEmptyException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsCredentialsEmptyException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public FormsCredentialsEmptyException(Exception innerException)
			: this(messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsCredentialsEmptyException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public FormsCredentialsEmptyException(String message, Exception innerException)
			: base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsCredentialsEmptyException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected FormsCredentialsEmptyException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
