using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs when the result of an operation returned by the service does not conform to the expected specifications.
	/// </summary>
	[Serializable]
	public class ServiceResultException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The result returned by the service from an operation does not conform to the expected specifications.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override string LocalizedMessage
		{
			// This one resource text also serves MailboxResultException, which overrides only
			// Message, so a mailbox failure and any other malformed result read the same to the
			// user.
			get { return ErrorResources.ServiceResultException; }
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResultException"/> class.
		/// </summary>
		public ServiceResultException()
			: this(ServiceResultException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResultException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public ServiceResultException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResultException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceResultException(Exception innerException)
			: this(ServiceResultException.messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResultException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceResultException(String message, Exception innerException)
			: base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceResultException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServiceResultException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}



	/// <summary>
	/// Represents an error that occurs when the mailbox returned by the service from an operation does not conform to the expected specifications.
	/// </summary>
	[Serializable]
	public class MailboxResultException : ServiceResultException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "The mailbox returned by the service from an operation does not conform to the expected specifications.";



		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				// The mailbox details are appended on every read of Message rather than stored, so
				// the base text stays the plain message and the extra lines follow whatever
				// Mailbox holds at the time.
				String message = base.Message;

				// The property is read once into a local so the null test and the field reads all
				// see the same object.
				Mailbox mailbox = Mailbox;
				// Each string field falls back to "<null>" so a mailbox with missing fields still
				// formats; UserHash is formatted as it stands, with no quotes and no null
				// fallback.
				message +=
					(mailbox == null ?
						String.Format("{0}Mailbox: <null>.", Environment.NewLine) :
						String.Format
						(
							"{0}Mailbox GUID: \"{1}\".{0}Email address: \"{2}\".{0}Display name: \"{3}\".{0}User name: \"{4}\".{0}User hash: {5}.",
							Environment.NewLine,
							mailbox.MailboxID ?? "<null>",
							mailbox.MailboxEmail ?? "<null>",
							mailbox.DisplayName ?? "<null>",
							mailbox.UserName ?? "<null>",
							mailbox.UserHash
						)
					);

				return message;
			}
		}

		/// <summary>
		/// Gets a <see cref="Mailbox"/> object representing the mailbox returned by the service from an operation.
		/// </summary>
		[field: NonSerialized]
		public Mailbox Mailbox { get; private set; }



		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class.
		/// </summary>
		private MailboxResultException()
			: this(null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class.
		/// </summary>
		/// <param name="mailbox">A <see cref="Mailbox"/> object representing the mailbox returned by the service from an operation.</param>
		public MailboxResultException(Mailbox mailbox)
			: this(mailbox, MailboxResultException.messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class.
		/// </summary>
		/// <param name="mailbox">A <see cref="Mailbox"/> object representing the mailbox returned by the service from an operation.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		public MailboxResultException(Mailbox mailbox, String message)
			: this(mailbox, message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class.
		/// </summary>
		/// <param name="mailbox">A <see cref="Mailbox"/> object representing the mailbox returned by the service from an operation.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MailboxResultException(Mailbox mailbox, Exception innerException)
			: this(mailbox, MailboxResultException.messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class.
		/// </summary>
		/// <param name="mailbox">A <see cref="Mailbox"/> object representing the mailbox returned by the service from an operation.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MailboxResultException(Mailbox mailbox, String message, Exception innerException)
			: base(message, innerException)
		{
			// Mailbox has a private setter, so it is set only here and in the deserialization
			// constructor.
			Mailbox = mailbox;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MailboxResultException"/> class, if it is deserialized.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected MailboxResultException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The backing field is marked NonSerialized, so this custom entry is the only way
			// Mailbox survives a round trip; its key must match the one written in GetObjectData.
			Mailbox = info.GetValue(() => Mailbox);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Mailbox is written before the base data; the key has to match the one the
			// deserialization constructor reads, or the value is lost when the exception crosses a
			// serialization boundary.
			info.AddValue(() => Mailbox);

			base.GetObjectData(info, context);
		}
	}
}
