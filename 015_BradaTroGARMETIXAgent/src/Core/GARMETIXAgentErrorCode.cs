namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Specifies GARMETIX Agent specific error codes.
    /// </summary>
    public enum GARMETIXAgentErrorCode
    {
        /// <summary>
        /// GARMETIX Agent has thrown an exception during the startup.
        /// This could be caused when trying to read user's settings
        /// (i.e. inaccessible configuration file).
        /// </summary>
        InitializationException = 4400, // Use 4400+ to not colide with LocalCache error codes

        /// <summary>
        /// Retrieved host configuration settings are invalid (i.e. server
        /// authentication mode is unknown (returned as null)).
        /// </summary>
        InvalidConfigurationFileException = 4480,

        /// <summary>
        /// Agent is executing not in context of user that was registered in GARMETIX,
        /// and thus cannot authenticate in GARMETIX.
        /// </summary>
        UnableToPrepareHandshake = 4499,

        /// <summary>
        /// Agent has received invalid configuration from the server.
        /// </summary>
        ServerConfigurationException = 4500,

        /// <summary>
        /// Indicates that specified authentication method is unknown (null).
        /// </summary>
        AuthenticationModeException = 4501,

        /// <summary>
        /// Indicates that authentication mode is forms and windows authentication is not allowed by the server.
        /// </summary>
        AuthenticationModeNoneAllowedException = 4502,

        /// <summary>
        /// Indicates that forms authentication was selected, however, the credentials for the user are empty.
        /// </summary>
        FormsCredentialsEmptyException = 4503,

        /// <summary>
        /// Invalid server address specified in the configuration file (wrong URI scheme etc...)
        /// </summary>
        ServerAddressInvalidException = 4504,

        /// <summary>
        /// Code 4505 sits in the 4500+ block of handshake and server errors, between the server
        /// address and service communication codes.
        /// </summary>
        CustomAuthUserMismatchesWindowAuthUser = 4505,

        /// <summary>
        /// Failure to communicate with the GARMETIX Service.
        /// </summary>
        ServiceCommunicationException = 4506,

        /// <summary>
        /// Indicates that current user does not have mailbox in BradaTro.
        /// </summary>
        CurrentUserNoMailboxException = 4507,

        /// <summary>
        /// Indicates that license has expired.
        /// </summary>
        LicenseExpiredException = 4508,

        /// <summary>
        /// Indicates that server SSL certificate is invalid.
        /// </summary>
        ServerCertificateValidationException = 4509,

        /// <summary>
        /// Indicates that unexpected internal error has occured on the GARMETIX Server.
        /// </summary>
        ServerInternalException = 4510,

        /// <summary>
        /// Indicates that there's a connectivity issue with the BradaTro Server.
        /// </summary>
        ServerUnavailableException = 4511,

        /// <summary>
        /// Indicates that timeout has appeared during connect to the FAAS.
        /// </summary>
        ServiceTimeoutException = 4512,
        /// <summary>
        /// Codes 4506 to 4518 cover failures talking to the GARMETIX Service; every number must stay
        /// unique and above the 4400 floor that keeps clear of LocalCache error codes.
        /// </summary>
        ServiceConnectException = 4513,
        ServiceAuthorizationException = 4514,
        ServiceResultException = 4515,
        /// <summary>
        /// Indicates that unknown FaultException occured.
        /// </summary>
        ServiceFaultException = 4516,
        /// <summary>
        /// Indicates that a FaultException occured - authentication failed (forms authentication)
        /// </summary>
        ServiceFaultException_FormsAuthenticationFailure = 4517,
        /// <summary>
        /// Indicates that a FaultException occured - authentication failed (Windows authentication)
        /// </summary>
        ServiceFaultException_WindowsAuthenticationFailure = 4518,

        /// <summary>
        /// Indicates that the GARMETIX Agent - BradaTro Server handshake process failed because the agent didn't
        /// have permissions to read one of the needed files.
        /// </summary>
        FileArchivingPermissionsException = 4519,
        /// <summary>
        /// Authentication for an '@' user. FAAS returned a fault exception.
        /// </summary>
        ServiceFaultException_ExcludedUserAuthenticationFailure = 4520,
        /// <summary>
        /// Indicates that the GARMETIX Agent - BradaTro Server handshake process failed because the mailbox of the user being authenticated
        /// does not have the GARMETIX enabled (PermissionDenied on the Server)
        /// </summary>
        ServiceFaultException_PermissionDenied = 4521,
        /// <summary>
        /// Indicates that the GARMETIX Agent - BradaTro Server handshake process failed because the GARMETIX Agent has a wrong versions of the protocol.
        /// </summary>
        ServiceProtocolVersionException = 4522,
        /// <summary>
        /// Indicates that the GARMETIX Agent - BradaTro Server handshake process failed because the GARMETIX Agent has  a wrong minor version of the protocol.
        /// </summary>
        ServiceProtocolVersionWarning = 4523,
        /// <summary>
        /// A local path holds characters the archive does not accept.
        /// </summary>
        PathInvalidCharacterException = 4524,
        /// <summary>
        /// A folder name holds characters the archive does not accept.
        /// </summary>
        FolderNameInvalidCharacterException = 4525,
    }
}
