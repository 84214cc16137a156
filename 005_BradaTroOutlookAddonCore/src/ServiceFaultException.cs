using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Indicates an error returned in a fault from simple enumeration authentication service operation.
	/// </summary>
	[Serializable]
	public class ServiceFaultException : ServiceCommunicationException, ILocalizableException
	{
		#region private classes

		/// <summary>
		/// Not referenced; the constructor passes the same text as a literal.
		/// </summary>
		private const string messageDefault = "A fault was returned from the service operation.";

		#endregion

		#region public properties

		#region FaultCode

		/// <summary>
		/// Gets the fault code value of the server service's maintenance control service operation error.
		/// </summary>
		/// <value>A <see cref="System.String" /> value containing the server service's maintenance control service operation fault code supporting the error.</value>
		public string FaultCode { get; private set; }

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
                // The fault code is appended only when it is set, so a null code leaves the base
                // message unchanged.
                string message = base.Message;
	            var faultCode = FaultCode;
	            if (faultCode != null)
                {
                    message += string.Format(
                        "{0}FaultCode: \"{1}\".",
                        Environment.NewLine,
                        faultCode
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
				string message;
				// Known fault codes map to their own resource text; any other code, including
				// null, gets the generic service-fault text.
				switch (FaultCode)
				{
					case "ManualArchivingDisabled": return Properties.ErrorResources.ManualArchivingDisabledException;
					case "ExcludedUserAuthenticationFailure": return Properties.ErrorResources.ServiceFaultException_ExcludedUserAuthenticationFailure;
					case "WindowsAuthenticationFailure": return Properties.ErrorResources.ServiceFaultException_WindowsAuthenticationFailure;
					case "FormsAuthenticationFailure": return Properties.ErrorResources.ServiceFaultException_FormsAuthenticationFailure;
					default: message = Properties.ErrorResources.ServiceFaultException; break;
				}
				return message;
			}
		}

		#endregion

		#endregion

		#region constructor

		/// <summary>
		/// Initializes a new instance of the ServiceFaultException class with serialized data.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
		protected ServiceFaultException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the fault code stored by GetObjectData; both must use the same
			// property-derived key.
			this.FaultCode = info.GetValue<string>(() => this.FaultCode);
		}
		/// <summary>
		/// Initializes a new instance of the ServiceFaultException class.
		/// </summary>
		public ServiceFaultException()
		   : this(null, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceFaultException class
		/// with a specified server service's maintenance control service operation fault code.
		/// </summary>
		/// <param name="faultCode">The server service's maintenance control service operation fault code indicating the error.</param>
		public ServiceFaultException(string faultCode)
			: this(faultCode, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceFaultException class
		/// with a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceFaultException(Exception innerException)
			: this(null, innerException)
		{
		}
		/// <summary>
		/// Initializes a new instance of the ServiceFaultException class
		/// with a specified server service's maintenance control service operation fault code
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="faultCode">The server service's maintenance control service operation fault code indicating the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ServiceFaultException(string faultCode, Exception innerException)
			: base("A fault was returned from the service operation.", innerException)
		{
			// A null fault code is allowed and means no specific fault.
			this.FaultCode = faultCode;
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
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Adds the fault code before the base data; the key is derived from the property, so
			// renaming the property changes the serialized name.
			info.AddValue<string>(() => this.FaultCode);

			base.GetObjectData(info, context);
		}
		#endregion

		#endregion
	}
}
