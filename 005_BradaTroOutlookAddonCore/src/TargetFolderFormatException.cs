using System;
using System.Runtime.Serialization;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Indicates an error in that the specified outlook folder is not formatted correctly and considered a target folder.
	/// </summary>
	[Serializable]
	public class TargetFolderFormatException : AddinException, ILocalizableException
	{
		#region private classes

		/// <summary>
		/// Not referenced; the constructors pass the same text as a literal.
		/// </summary>
		private const string messageDefault = "The specified target folder is not valid.";

		#endregion

		#region public properties

		#region FriendlyFolderPath

		/// <summary>
		/// Gets the friendly path to the target folder whose format is invalid.
		/// </summary>
		/// <value>A <see cref="System.String" /> value containing the friendly path to the target folder.</value>
		public string FriendlyFolderPath { get; private set; }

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
                string friendlyFolderPath = this.FriendlyFolderPath;
                // The path line is always added; a null path is shown as "<null>".
                message += string.Format(
					"{0}Friendly folder path: \"{1}\".",
					Environment.NewLine,
					friendlyFolderPath ?? "<null>"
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
        public virtual string LocalizedMessage
        {
            // Declared virtual rather than override, so it hides any base member of the same name
            // instead of overriding it.
            get
            {
				return Properties.ErrorResources.TargetFolderFormatException;
            }
        }

		#endregion

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the TargetFolderFormatException class with serialized data.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
		protected TargetFolderFormatException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the path written by GetObjectData.
			this.FriendlyFolderPath = info.GetValue<string>(() => this.FriendlyFolderPath);
		}
		/// <summary>
		/// Private, so callers must supply a folder path, even if it is null.
		/// </summary>
		private TargetFolderFormatException()
			: this((string)null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetFolderFormatException class.
		/// </summary>
		/// <param name="friendlyFolderPath">The friendly path to the target folder whose format is invalid.</param>
		public TargetFolderFormatException(string friendlyFolderPath)
			: this(friendlyFolderPath, "The specified target folder is not valid.")
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetFolderFormatException class
		/// with a specified value message that describes the current exception.
		/// </summary>
		/// <param name="friendlyFolderPath">The friendly path to the target folder whose format is invalid.</param>
		/// <param name="message">A message that describes the current exception.</param>
		public TargetFolderFormatException(string friendlyFolderPath, string message)
			: this(friendlyFolderPath, message, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetFolderFormatException class
		/// with a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="friendlyFolderPath">The friendly path to the target folder whose format is invalid.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public TargetFolderFormatException(string friendlyFolderPath, Exception innerException)
			: this(friendlyFolderPath, "The specified target folder is not valid.", innerException)
		{
		}
		/// <summary>
		/// Initializes a new instance of the TargetFolderFormatException class
		/// with a specified message that describes the current exception
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="friendlyFolderPath">The friendly path to the target folder whose format is invalid.</param>
		/// <param name="message">A message that describes the current exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public TargetFolderFormatException(string friendlyFolderPath, string message, Exception innerException)
			: base(message, innerException)
		{
			this.FriendlyFolderPath = friendlyFolderPath;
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
			info.AddValue<string>(() => this.FriendlyFolderPath);

			base.GetObjectData(info, context);
		}
		#endregion

		#endregion
	}
}
