using System;
using System.Linq;
using System.Runtime.Serialization;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Indicates that the response from the service that an email (or chunk) was not archieved successfully.
	/// </summary>
	[Serializable]
	public class ServiceUploadException : ServiceCommunicationException, ILocalizableException
	{
		#region private classes

		/// <summary>
		/// Not referenced; the constructor passes the same text as a literal.
		/// </summary>
		private const string messageDefault = "The service indicated that the email (or chunk) was not archived.";

		#endregion

		#region public properties

		#region ReturnResult



		/// <summary>
		/// Gets the <see cref="BradaTro.Web.Services.Base.ReturnResult" /> value of the server service's upload service operation error.
		/// </summary>
		/// <value>A <see cref="BradaTro.Web.Services.Base.ReturnResult" /> value containing the server service's upload service operation return result supporting the error.</value>
		public ReturnResult ReturnResult { get; private set; }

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
                var result = this.ReturnResult;
                // Return code and message are appended only when a result exists; a null ReturnMsg
                // is shown as "<null>".
                if (result != null)
                {
                    message += string.Format(
                        "{0}ReturnCode: \"{1}\".{0}ReturnMsg: \"{2}\".",
                        Environment.NewLine,
                        result.ReturnCode,
                        result.ReturnMsg ?? "<null>"
                    );
                }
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
				var message = Properties.ErrorResources.ServiceUploadException;

                //if queue is restricting to accept more messages => add this info to the exception message
                var result = this.ReturnResult;
                // A full service queue adds an extra sentence to the localized text; other return
                // codes keep only the generic text.
                if (result != null && result.ReturnCode == ReturnCode.CORE_QueueFull)
                {
                    message += " " + Properties.ErrorResources.ServiceUploadException_QueueFull;
                }

                return message;
			}
		}

		#endregion

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the ServiceUploadException class with serialized data.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
		protected ServiceUploadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The ReturnResult type must be serializable for this round trip to work.
			this.ReturnResult = info.GetValue<ReturnResult>(() => this.ReturnResult);
		}
		/// <summary>
		/// Initializes a new instance of the ServiceUploadException class.
		/// </summary>
		public ServiceUploadException()
			: this(null, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceUploadException class
		/// with a specified server service's upload service operation return result information.
		/// </summary>
		/// <param name="returnResult">The <see cref="BradaTro.Web.Services.Base.ReturnResult" /> supporting the upload service operation error.</param>
		public ServiceUploadException(ReturnResult returnResult)
			: this(returnResult, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceUploadException class
		/// with a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceUploadException(Exception innerException)
			: this(null, innerException)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceUploadException class
		/// with a specified server service's upload service operation return result 
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="returnResult">The <see cref="BradaTro.Web.Services.Base.ReturnResult" /> supporting the upload service operation error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceUploadException(ReturnResult returnResult, Exception innerException)
			:base("The service indicated that the email (or chunk) was not archived.", innerException)
		{
			// May be null, in which case Message and LocalizedMessage give only the generic text.
			this.ReturnResult = returnResult;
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
			// Stored under a key derived from the property name, matching the serialization
			// constructor.
			info.AddValue<ReturnResult>(() => this.ReturnResult);

			base.GetObjectData(info, context);
		}
		#endregion

		#endregion
	}
}
