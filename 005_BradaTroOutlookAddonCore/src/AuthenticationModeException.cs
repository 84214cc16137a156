#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Linq.Expressions;

using BradaTro.Web.Services.Base;

#endregion

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents the exception that is thrown when the allowed authentication mode is not compatible for authenticating with the server.
    /// </summary>
    [Serializable]
    public class AuthenticationModeException : ServiceRelatedException, ILocalizableException
    {
        /// <summary>
        /// Default exception message.
        /// </summary>
        private const string messageDefault = "The allowed authentication mode is not compatible for authenticating with the LANDETRO Archiver server.";

        #region Properties

        /// <summary>
        /// Gets a localized message for the exception.
        /// </summary>
        public virtual string LocalizedMessage
        {
            // The localized text comes from the resource file and is separate from Message, which
            // holds the fixed default text or the one passed in.
            get { return Properties.ErrorResources.AuthenticationModeException; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeException"/> class.
        /// </summary>
        public AuthenticationModeException()
            : this(AuthenticationModeException.messageDefault)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public AuthenticationModeException(string message) 
            : this(message, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeException"/> class.
        /// </summary>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not a null reference,
        /// the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public AuthenticationModeException(Exception innerException) 
            : this(AuthenticationModeException.messageDefault, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not a null reference,
        /// the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public AuthenticationModeException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">
        /// The System.Runtime.Serialization.StreamingContext that contains contextual information about the source
        /// or destination.
        /// </param>
        protected AuthenticationModeException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }

        #endregion
    }
}
