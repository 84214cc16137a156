using System;
using System.Runtime.Serialization;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Indicates an error in getting the mailbox identifier for an email address in the archive.
	/// </summary>
	[Serializable]
	public class TargetMailboxNotResolvedException : ServiceCommunicationException, ILocalizableException
	{
		#region private classes

		/// <summary>
		/// Not referenced; the constructors pass the same text as a literal.
		/// </summary>
		private const string messageDefault = "The specified email address could not be resolved to a Archiver mailbox.";

		#endregion

		#region public properties

		#region EmailAddress

		/// <summary>
		/// Gets the email address that could not be resolved.
		/// </summary>
		/// <value>A <see cref="System.String" /> value containing in the email address that could not be resolved.</value>
		public string EmailAddress { get; private set; }

		#endregion

		#region Message

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		/// <value>A <see cref="System.String" /> value containing the localized message describing the exception.</value>
		public override string Message
		{
			get
			{
				string message = base.Message;
                string emailAddress = this.EmailAddress;
                // The address line is always added; a null address is shown as "<null>".
                message += string.Format(
					"{0}Email address: \"{1}\".",
					Environment.NewLine,
					emailAddress ?? "<null>"
				);
				return message;
			}
		}

		#endregion

		#region LocalizedMessage

		/// <summary>
		/// Gets a localized message that describes the current exception.
		/// </summary>
		/// <value>A <see cref="System.String" /> value containing the localized message describing the exception.</value>
        public override string LocalizedMessage
        {
            get
            {
                return Properties.ErrorResources.TargetMailboxNotResolvedException;
            }
        }

		#endregion

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the TargetMailboxNotResolvedException class with serialized data.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
		protected TargetMailboxNotResolvedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the address written by GetObjectData.
			this.EmailAddress = info.GetValue<string>(() => this.EmailAddress);
		}
		/// <summary>
		/// Private, so callers must supply an address, even if it is null.
		/// </summary>
		private TargetMailboxNotResolvedException()
			: this((string)null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetMailboxNotResolvedException class.
		/// </summary>
		/// <param name="emailAddress">The email address that could not be resolved.</param>
		public TargetMailboxNotResolvedException(string emailAddress)
			: this(emailAddress, "The specified email address could not be resolved to a Archiver mailbox.")
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetMailboxNotResolvedException class
		/// with a specified value message that describes the current exception.
		/// </summary>
		/// <param name="emailAddress">The email address that could not be resolved.</param>
		/// <param name="message">A message that describes the current exception.</param>
		public TargetMailboxNotResolvedException(string emailAddress, string message)
			: this(emailAddress, message, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetMailboxNotResolvedException class
		/// with a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="emailAddress">The email address that could not be resolved.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public TargetMailboxNotResolvedException(string emailAddress, Exception innerException)
			: this(emailAddress, "The specified email address could not be resolved to a Archiver mailbox.", innerException)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetMailboxNotResolvedException class
		/// with a specified message that describes the current exception
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="emailAddress">The email address that could not be resolved.</param>
		/// <param name="message">A message that describes the current exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public TargetMailboxNotResolvedException(string emailAddress, string message, Exception innerException)
			: base(message, innerException)
		{
			this.EmailAddress = emailAddress;
		}

		#endregion

		#region public methods

		#region GetObjectData
		/// <summary>
		/// Sets the System.Runtime.Serialization.SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The property-derived key must match the one read by the serialization constructor.
			info.AddValue<string>(() => this.EmailAddress);

			base.GetObjectData(info, context);
		}
		#endregion

		#endregion
	}
}
