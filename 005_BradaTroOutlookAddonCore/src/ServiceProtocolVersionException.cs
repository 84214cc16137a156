using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs while attempting to connect to the service, because the service is using an incompatible protocol version.
	/// </summary>
	/// <remarks>
	/// This is typically caused by the version of the add-on being too old (or too new) for the version of the service.
	/// </remarks>
	[Serializable]
	public class ServiceProtocolVersionException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const String messageDefault = "The current version of the LANDETRO Archiver Archive Assistant is not compatible with the LANDETRO Archiver server at the " +
			"configured address.";



		/// <summary>
		/// Gets the protocol version of the connecting add-on.
		/// </summary>
		[field: NonSerialized]
		public Version AddonProtocolVersion { get; private set; }

		/// <summary>
		/// Gets the protocol version of the service that the add-on is connecting to.
		/// </summary>
		[field: NonSerialized]
		public Version ServiceProtocolVersion { get; private set; }

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				String message = base.Message;

				Version addonProtocolVersion = AddonProtocolVersion, serviceProtocolVersion = ServiceProtocolVersion;
				// The version line is added when either version is known; a null one formats as
				// empty text.
				if(addonProtocolVersion!=null || serviceProtocolVersion != null)
					message += String.Format("{0}Addon protocol version: {1}. Service protocol version: {2}.",Environment.NewLine,addonProtocolVersion,serviceProtocolVersion);

				return message;
			}
		}

		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override String LocalizedMessage
		{
			get
			{
				String message = ErrorResources.ServiceProtocolVersionException;

				Version addonVersion = AddonProtocolVersion, serviceVersion = ServiceProtocolVersion;
				// The localized message needs both versions before it shows either, so a
				// half-known pair gives only the base resource text.
				if (addonVersion != null && serviceVersion != null)
				{
					message +=
						Environment.NewLine +
						String.Format(ErrorResources.ServiceProtocolVersionException_AddonProtocolVersion,addonVersion) +
						Environment.NewLine +
						String.Format(ErrorResources.ServiceProtocolVersionException_ServiceProtocolVersion,serviceVersion);
				}

				return message;
			}
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProtocolVersionException"/> class.
		/// </summary>
		public ServiceProtocolVersionException()
			: this(null,null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProtocolVersionException"/> class.
		/// </summary>
		/// <param name="addonProtocolVersion">The protocol version of the connecting add-on.</param>
		/// <param name="serviceProtocolVersion">The protocol version of the service that the add-on is connecting to.</param>
		public ServiceProtocolVersionException(Version addonProtocolVersion, Version serviceProtocolVersion)
			: this(addonProtocolVersion,serviceProtocolVersion, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProtocolVersionException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceProtocolVersionException(Exception innerException)
			: this(null, null, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProtocolVersionException"/> class.
		/// </summary>
		/// <param name="addonProtocolVersion">The protocol version of the connecting add-on.</param>
		/// <param name="serviceProtocolVersion">The protocol version of the service that the add-on is connecting to.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceProtocolVersionException(Version addonProtocolVersion, Version serviceProtocolVersion, Exception innerException)
			: base(messageDefault, innerException)
		{
			// Every constructor passes the default message, so the log text can differ only by
			// these versions and the inner exception.
			AddonProtocolVersion = addonProtocolVersion;
			ServiceProtocolVersion = serviceProtocolVersion;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProtocolVersionException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServiceProtocolVersionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Both versions have NonSerialized backing fields and come back only through these
			// keys, which must match GetObjectData.
			AddonProtocolVersion = info.GetValue(() => AddonProtocolVersion);
			ServiceProtocolVersion = info.GetValue(() => ServiceProtocolVersion);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Written before the base data; without these entries a deserialized copy would drop
			// the version details from both messages.
			info.AddValue(() => AddonProtocolVersion);
			info.AddValue(() => ServiceProtocolVersion);

			base.GetObjectData(info, context);
		}
	}
}
