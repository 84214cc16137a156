/*
 * Exception type for agent errors that carries an error code plus format arguments. The
 * constructors that take a code build Message from the resource named after the code, looked up
 * with the invariant culture. LocalizedMessage repeats that lookup in the current UI culture on
 * every read, so both texts use the same stored args. IsClientConfigurationRelated sorts codes so
 * callers can decide whether to suggest changing connection settings.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Agent Exceptions
    /// </summary>
    [Serializable]
    public class GARMETIXAgentException : ApplicationException, ILocalizableException
    {
        private GARMETIXAgentErrorCode code;
        private string[] args;

        /// <summary>
        /// Resolves the invariant-culture text for the code. If the text has placeholders that args
        /// cannot fill, string.Format throws FormatException, which is swallowed so the unformatted
        /// resource text is kept.
        /// </summary>
        private static string GetDefaultMessage(GARMETIXAgentErrorCode code, params string[] args)
        {
            string message = Properties.ErrorResources.ResourceManager.GetString(code.ToString(), CultureInfo.InvariantCulture);
            if (args != null)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                }
            }
            return message;
        }

        /// <summary>
        /// Same steps as GetDefaultMessage but without a culture argument, so ResourceManager uses
        /// the current UI culture and the result can differ per thread.
        /// </summary>
        private static string GetLocalizedMessage(GARMETIXAgentErrorCode code, params string[] args)
        {
            string message = Properties.ErrorResources.ResourceManager.GetString(code.ToString());
            if (args != null)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                }
            }
            return message;
        }

        public GARMETIXAgentException(GARMETIXAgentErrorCode code, params string[] args) : this(code, null, args) { }
        /// <summary>
        /// Uses the given text as Message, but args stays null, so LocalizedMessage returns the
        /// unformatted resource text for the code rather than defaultMessage.
        /// </summary>
        public GARMETIXAgentException(string defaultMessage, GARMETIXAgentErrorCode code) : base(defaultMessage) { this.code = code; }
        public GARMETIXAgentException(GARMETIXAgentErrorCode code, System.Exception innerException, params string[] args)
            : base(GARMETIXAgentException.GetDefaultMessage(code, args), innerException)
        {
            this.code = code;               // repetition, but for making Code accessable without method call
            this.args = args;
        }
        protected GARMETIXAgentException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        /// <summary>
        /// The error's code
        /// </summary>
        public GARMETIXAgentErrorCode Code { get { return code; } }

        /// <summary>
        /// The localized message of the error
        /// </summary>
        public string LocalizedMessage { get { return GetLocalizedMessage(code, args); } }

        /// <summary>
        /// Check whether an exception is due to the connection or configuration discrepancies.
        /// Solution: change connection settings.
        /// </summary>
        /// <returns>true, if the exception is something that agent should suggest to retry connection</returns>
        public bool IsClientConfigurationRelated()
        {
            switch (code)
            {
                case GARMETIXAgentErrorCode.ServerCertificateValidationException:
                case GARMETIXAgentErrorCode.ServiceConnectException:
                case GARMETIXAgentErrorCode.ServiceAuthorizationException:
                case GARMETIXAgentErrorCode.ServiceFaultException_FormsAuthenticationFailure:
                case GARMETIXAgentErrorCode.ServiceFaultException_WindowsAuthenticationFailure:
                    return true;
                default:
                    // Relies on enum order: every code whose value lies between
                    // PathInvalidCharacterException and FolderNameInvalidCharacterException
                    // counts, so inserting or reordering members in that span changes the result.
                    return code >= GARMETIXAgentErrorCode.PathInvalidCharacterException && code <= GARMETIXAgentErrorCode.FolderNameInvalidCharacterException;
            }
        }
    }
}
