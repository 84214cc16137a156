using System;
using System.Runtime.Serialization;

using BradaTro.Web.Services.Base;

using DeletionPolicies = BradaTro.Outlook.Addon.Core.DeletionPolicies;
using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs when the local state of an archived message is to be updated.
	/// </summary>
	[Serializable]
	public class LocalStateUpdateException : AddinException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const String messageDefault = "The local state of an archived message could not be updated.";



		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				// The policy line is always appended, even for an enum's default value, because
				// LocalDeletionPolicy cannot be null.
				String message = base.Message;

				DeletionPolicies localDeletionPolicy = LocalDeletionPolicy;
				message += String.Format("{0}Local deletion policy: {1}.",Environment.NewLine,localDeletionPolicy);

				return message;
			}
		}

		/// <summary>
		/// Gets a value indicating the current deletion policy for the message, as set either locally or by the service.
		/// </summary>
		[field: NonSerialized]
		public DeletionPolicies LocalDeletionPolicy { get; private set; }



		/// <summary>
		/// Initializes a new instance of the <see cref="LocalStateUpdateException"/> class.
		/// </summary>
		/// <param name="localDeletionPolicy">
		/// A value indicating the current deletion policy for the message, as set either locally or by the service.
		/// </param>
		public LocalStateUpdateException(DeletionPolicies localDeletionPolicy)
			: this(localDeletionPolicy, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalStateUpdateException"/> class.
		/// </summary>
		/// <param name="localDeletionPolicy">
		/// A value indicating the current deletion policy for the message, as set either locally or by the service.
		/// </param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public LocalStateUpdateException(DeletionPolicies localDeletionPolicy, Exception innerException)
			: this(localDeletionPolicy, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalStateUpdateException"/> class.
		/// </summary>
		/// <param name="localDeletionPolicy">
		/// A value indicating the current deletion policy for the message, as set either locally or by the service.
		/// </param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		protected LocalStateUpdateException(DeletionPolicies localDeletionPolicy, String message, Exception innerException)
			: base(message, innerException)
		{
			// The message-taking constructor is protected, so outside callers always get the
			// default message and only derived types can supply their own.
			LocalDeletionPolicy = localDeletionPolicy;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalStateUpdateException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected LocalStateUpdateException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// LocalDeletionPolicy is stored by hand because its backing field is NonSerialized;
			// the key must stay in step with GetObjectData.
			LocalDeletionPolicy = info.GetValue(() => LocalDeletionPolicy);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Without this entry a serialized copy would come back with the enum's default value
			// in place of the real policy.
			info.AddValue(() => LocalDeletionPolicy);

			base.GetObjectData(info, context);
		}
	}



	/// <summary>
	/// Represents an error that occurs because of the current logged-in user not having a mailbox on the service.
	/// </summary>
	[Serializable]
	public class CurrentUserNoMailboxException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The current logged-in user does not have a valid mailbox associated with their account on the " +
			"LANDETRO Archiver server.";



		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				String message = base.Message;

				String userGuid = UserGuid, emailAddress = EmailAddress;
				// Both values are quoted and fall back to "<null>", so a partly known user still
				// yields a readable log line.
				message += String.Format("{0}User GUID: \"{1}\".{0}Email address: \"{2}\".",Environment.NewLine,userGuid ?? "<null>",emailAddress ?? "<null>");

				return message;
			}
		}

		/// <summary>
		/// Gets the user GUID to which no mailbox is associated.
		/// </summary>
		[field: NonSerialized]
		public String UserGuid { get; private set; }

		/// <summary>
		/// Gets the email address to which no mailbox is associated.
		/// </summary>
		[field: NonSerialized]
		public String EmailAddress { get; private set; }

		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override String LocalizedMessage
		{
			// The GUID and email address are kept out of the user-facing text; they appear only in
			// the diagnostic Message.
			get { return ErrorResources.CurrentUserNoMailboxException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="mailbox">The <see cref="Mailbox"/> object for which no valid mailbox is associated.</param>
		public CurrentUserNoMailboxException(Mailbox mailbox)
			: this(mailbox.MailboxID, mailbox.MailboxEmail) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="userGuid">The user GUID to which no mailbox is associated.</param>
		/// <param name="emailAddress">The email address to which no mailbox is associated.</param>
		public CurrentUserNoMailboxException(String userGuid, String emailAddress)
			: this(userGuid, emailAddress, messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="mailbox">The <see cref="Mailbox"/> object for which no valid mailbox is associated.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		public CurrentUserNoMailboxException(Mailbox mailbox, String message)
			: this(mailbox.MailboxID, mailbox.MailboxEmail, message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="userGuid">The user GUID to which no mailbox is associated.</param>
		/// <param name="emailAddress">The email address to which no mailbox is associated.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		public CurrentUserNoMailboxException(String userGuid, String emailAddress, String message)
			: this(userGuid, emailAddress, message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="mailbox">The <see cref="Mailbox"/> object for which no valid mailbox is associated.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CurrentUserNoMailboxException(Mailbox mailbox, Exception innerException)
			: this(mailbox.MailboxID, mailbox.MailboxEmail, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="userGuid">The user GUID to which no mailbox is associated.</param>
		/// <param name="emailAddress">The email address to which no mailbox is associated.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CurrentUserNoMailboxException(String userGuid, String emailAddress, Exception innerException)
			: this(userGuid, emailAddress, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="mailbox">The <see cref="Mailbox"/> object for which no valid mailbox is associated.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CurrentUserNoMailboxException(Mailbox mailbox, String message, Exception innerException)
			: this(mailbox.MailboxID, mailbox.MailboxEmail, message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class.
		/// </summary>
		/// <param name="userGuid">The user GUID to which no mailbox is associated.</param>
		/// <param name="emailAddress">The email address to which no mailbox is associated.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public CurrentUserNoMailboxException(String userGuid, String emailAddress, String message, Exception innerException)
			: base(message, innerException)
		{
			// Either value may be null; Message substitutes "<null>" for it when formatting.
			UserGuid = userGuid;
			EmailAddress = emailAddress;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentUserNoMailboxException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected CurrentUserNoMailboxException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Both fields are NonSerialized, so they come back only through these keys, which must
			// match those written in GetObjectData.
			UserGuid = info.GetValue(() => UserGuid);
			EmailAddress = info.GetValue(() => EmailAddress);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These keys are written before the base data and must match the ones read in the
			// deserialization constructor.
			info.AddValue(() => UserGuid);
			info.AddValue(() => EmailAddress);

			base.GetObjectData(info, context);
		}
	}
}
