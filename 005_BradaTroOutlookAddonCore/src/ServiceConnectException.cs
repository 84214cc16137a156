using System;
using System.Runtime.Serialization;

using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Represents an error that occurs while attempting to connect to the service.
	/// </summary>
	/// <remarks>
	/// This is typically caused by the service not running or not being reachable.
	/// </remarks>
	[Serializable]
	public class ServiceConnectException : ServiceCommunicationException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "Could not connect to the LANDETRO Archiver server at the configured address.";



		/// <summary>
		/// Gets the service address to which the connection was attempted.
		/// </summary>
		[field: NonSerialized]
		public String ServiceAddress { get; private set; }

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		public override String Message
		{
			get
			{
				String message = base.Message;

				String serviceAddress = ServiceAddress;
				// A null address adds nothing, but an empty string still adds an empty quoted
				// address line.
				if(serviceAddress!=null)
					message += String.Format("{0}Address: \"{1}\".",Environment.NewLine,serviceAddress);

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
				String message = ErrorResources.ServiceConnectException;

				String serviceAddress = ServiceAddress;
				// The address is shown to the user through a resource format string; as in
				// Message, only null suppresses the line.
				if(serviceAddress != null)
					message += Environment.NewLine + String.Format(ErrorResources.ServiceConnectException_Address,serviceAddress);

				return message;
			}
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		public ServiceConnectException()
			: this(null,messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		public ServiceConnectException(String serviceAddress)
			: this(serviceAddress,messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		public ServiceConnectException(String serviceAddress, String message)
			: this(serviceAddress, message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceConnectException(Exception innerException)
			: this(null, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceConnectException(String serviceAddress, Exception innerException)
			: this(serviceAddress, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceConnectException(String serviceAddress, String message, Exception innerException)
			: base(message, innerException)
		{
			ServiceAddress = serviceAddress;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceConnectException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServiceConnectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// ServiceAddress has a NonSerialized backing field, so it is restored from this key,
			// which must match the one in GetObjectData.
			ServiceAddress = info.GetValue(() => ServiceAddress);
		}



		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Written before the base data so that derived types such as
			// ServiceAuthorizationException keep the address across serialization too.
			info.AddValue(() => ServiceAddress);

			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Safely returns an absolute URI representing the <see cref="ServiceAddress"/> value.
		/// </summary>
		/// <returns>
		/// An absolute URI representing the <see cref="ServiceAddress"/> value, if it could be safely determined; otherwise <c>null</c>.
		/// </returns>
		public Uri GetServiceUri()
		{
			String serviceAddress = ServiceAddress;
			// Null or empty addresses return null before parsing, so callers only ever need a null
			// check.
			if (String.IsNullOrEmpty(serviceAddress))
				return null;

			try
			{
				// The Uri constructor throws on relative or malformed text; any failure becomes
				// null so that building a user message never throws.
				return new Uri(serviceAddress);
			}
			catch
			{
				return null;
			}
		}
	}



	/// <summary>
	/// Represents an error that occurs when not authorized to connect to the service.
	/// </summary>
	[Serializable]
	public class ServiceAuthorizationException : ServiceConnectException, ILocalizableException
	{
		/// <summary>
		/// The default message for the exception, to be used when no other is provided.
		/// </summary>
		private const string messageDefault = "Could not connect to the LANDETRO Archiver service due to an HTTP authorization issue.";



		/// <summary>
		/// Gets the message that describes the exception in a client-appropriate way.
		/// </summary>
		public override String LocalizedMessage
		{
			get
			{
				String message = ErrorResources.ServiceAuthorizationException;

				Uri serviceUri = GetServiceUri();
				// The HTTPS hint is added only when the address parses as an absolute URI with the
				// http scheme; an https, unparsable or missing address gives the plain text.
				if(serviceUri != null && serviceUri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
					message += " " + ErrorResources.ServiceAuthorizationException_SuggestHttps;

				return message;
			}
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		public ServiceAuthorizationException()
			: this(null, messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		public ServiceAuthorizationException(String serviceAddress)
			: this(serviceAddress, messageDefault) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		public ServiceAuthorizationException(String serviceAddress, String message)
			: this(serviceAddress, message, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceAuthorizationException(Exception innerException)
			: this(null, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceAuthorizationException(String serviceAddress, Exception innerException)
			: this(serviceAddress, messageDefault, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="serviceAddress">The service address to which the connection was attempted.</param>
		/// <param name="message">A message that adequately describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceAuthorizationException(String serviceAddress, String message, Exception innerException)
			: base(serviceAddress ,message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAuthorizationException"/> class.
		/// </summary>
		/// <param name="info">The serialization information for deserialization.</param>
		/// <param name="context">The context to deserialize in.</param>
		protected ServiceAuthorizationException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
