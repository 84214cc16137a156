using System;
using System.Runtime.Serialization;

using DeletionPolicies = BradaTro.Outlook.Addon.Core.DeletionPolicies;
using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents the error that occurs when the size of the message or file exceeds the allowed limit.
	/// </summary>
	[Serializable]
	public class MessageTooLargeException : AddinException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const String messageDefault = "The size of the message or file exceeds the allowed limit.";

		/// <summary>
		/// A value indicating whether to always include the actual size of the message or file in the localized message.
		/// </summary>
		private static readonly Boolean includeActualSizeInLocalizedMessage = false;



		/// <summary>
		/// Gets a value indicating the size limit for the message or file for which this exception is being thrown.
		/// </summary>
		[field: NonSerialized]
		public Int64? SizeLimit { get; private set; }

		/// <summary>
		/// Gets a value indicating the actual size of the message or file.
		/// </summary>
		[field: NonSerialized]
		public Int64? ActualSize { get; private set; }

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				String message = base.Message;

				// Each property is read once into a local so the test and the formatting see the
				// same values.
				Int64? sizeLimit = SizeLimit, actualSize = ActualSize;
				// The size line is added when either value is known; a missing one formats as
				// empty text, so a limit with no actual size reads "Actual size: ."
				if (sizeLimit.HasValue || actualSize.HasValue)
					message += String.Format("{0}Size limit: {1}. Actual size: {2}.",Environment.NewLine,sizeLimit,actualSize);

				return message;
			}
		}

		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public virtual String LocalizedMessage
		{
			get
			{
				String message = ErrorResources.MessageTooLargeException;

				//	Format the sizes in MB, if they're present
				Int64? sizeLimit = SizeLimit, actualSize = ActualSize;
				// Unlike Message, the localized text needs both sizes; with only one known the
				// user sees just the base resource text.
				if (sizeLimit.HasValue && actualSize.HasValue)
				{
					// Integer division truncates toward zero: a limit of 10,485,760 bytes shows as
					// 10, and 15,000,000 bytes shows as 14, so anything under 1,048,576 bytes
					// shows as 0.
					sizeLimit /= (1024 * 1024);
					actualSize /= (1024 * 1024);

					//	Add an extra part to the original message
					message +=
						Environment.NewLine +
						String.Format(ErrorResources.MessageTooLargeException_SizeLimitMB,sizeLimit);

					//	Add an extra part to include the actual size of the message
					if (includeActualSizeInLocalizedMessage)
					{
						// The flag is a static readonly false, so this branch never runs as
						// written and the actual size is left out of the user's message.
						message +=
							Environment.NewLine +
							String.Format(ErrorResources.MessageTooLargeException_ActualSizeMB,actualSize);
					}
				}

				return message;
			}
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		public MessageTooLargeException()
			: this(null,null,null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		/// <param name="sizeLimit">A value indicating the size limit for the message or file.</param>
		/// <param name="actualSize">A value indicating the actual size of the message or file.</param>
		public MessageTooLargeException(Int64 sizeLimit, Int64 actualSize)
			: this(sizeLimit, actualSize, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageTooLargeException(Exception innerException)
			: this(null,null,innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		/// <param name="sizeLimit">A value indicating the size limit for the message or file.</param>
		/// <param name="actualSize">A value indicating the actual size of the message or file.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageTooLargeException(Int64 sizeLimit, Int64 actualSize, Exception innerException)
			: this(new Int64?(sizeLimit), new Int64?(actualSize), innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		/// <param name="sizeLimit">A value indicating the size limit for the message or file.</param>
		/// <param name="actualSize">A value indicating the actual size of the message or file.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		private MessageTooLargeException(Int64? sizeLimit, Int64? actualSize, Exception innerException)
			: base(messageDefault, innerException)
		{
			// Both values are null when the exception is built without sizes, which leaves the
			// size lines out of both messages.
			SizeLimit = sizeLimit;
			ActualSize = actualSize;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageTooLargeException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected MessageTooLargeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The nullable sizes are kept by hand because their backing fields are NonSerialized;
			// the keys must match GetObjectData.
			SizeLimit = info.GetValue(() => SizeLimit);
			ActualSize = info.GetValue(() => ActualSize);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Written before the base data; without these entries a deserialized copy would lose
			// both sizes and fall back to the plain messages.
			info.AddValue(() => SizeLimit);
			info.AddValue(() => ActualSize);

			base.GetObjectData(info, context);
		}
	}



	/// <summary>
	/// Represents the error that occurs when the generation of a message's content exceeds the allowed timeout.
	/// </summary>
	[Serializable]
	public class MessageContentGenerationTimeoutException : AddinException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const String messageDefault = "The time allotted for generating the message content has expired. " +
			"This is typically caused by excessively large messages.";



		/// <summary>
		/// Initializes a new instance of the <see cref="MessageContentGenerationTimeoutException"/> class.
		/// </summary>
		public MessageContentGenerationTimeoutException()
			: this(messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageContentGenerationTimeoutException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		public MessageContentGenerationTimeoutException(String message)
			: this(message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageContentGenerationTimeoutException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageContentGenerationTimeoutException(Exception innerException)
			: this(messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageContentGenerationTimeoutException"/> class.
		/// </summary>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public MessageContentGenerationTimeoutException(String message, Exception innerException)
			: base(message, innerException) {	}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageContentGenerationTimeoutException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected MessageContentGenerationTimeoutException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
