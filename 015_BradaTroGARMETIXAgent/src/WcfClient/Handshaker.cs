using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using BradaTro.Common.Utilities.Logging;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Utilities;
using Network = System.Net.NetworkInformation;
using WebService = BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.WcfClient {

    /// <summary>
    /// Holds one handshake token and the initialisation data for all client wrappers, and rebuilds
    /// them when saved settings change. Shared state is changed under lock(this).
    /// </summary>
    public class Handshaker : IHandshaker {
        /// <summary>
        /// Registered on the static ServicePointManager, so it decides for every HTTPS connection
        /// in the AppDomain, using whichever settings this instance holds at that moment.
        /// </summary>
        private bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors) {
            // There are no errors, no exception
            if(sslPolicyErrors == SslPolicyErrors.None) {
                return true;
            }

            // There is some error but configuration allow it, ignore
            // error regarding SSL Certificate
            return settings.IgnoreSslPolicyErrors;
        }
        /// <summary>
        /// Constructs a new long-lived Handshaker for use by client wrappers. Adds a handler to ServicePointManager.ServerCertificateValidationCallback
        /// that accepts a server certificate with policy errors only when the settings allow ignoring them.
        /// </summary>
        /// <param name="settings"></param>
        public Handshaker(Settings settings, IClientFactory<WebService.IFileArchiveAssistant> clientFactory, IClientFactory<WebService.ICheckVersion> checkVersionclientFactory) {
            // Takes a clone, so later edits to the caller's object do not reach the handshake.
            // Saved changes arrive through SettingsSaved instead.
            this.settings = settings.Clone();
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            this.clientFactory = clientFactory;
            this.checkVersionClientFactory = checkVersionclientFactory;
            // This is a static event. Changes are only staged in newSettings and are applied on
            // the next Initialize.
            Settings.SettingsSaved += Settings_SettingsSaved;
            
        }

        /// <summary>
        /// Acquires a handshake and InitialisationData from the FFA File Agent Service, if needed, and publishes it to the client.
        /// </summary>
        public void Initialize(IClientWrapper client, bool forceHandshake = false) {
            var settingsChanged = false;
            // Checked without the lock first so the common case takes no lock. It is checked again
            // inside, because another thread may have applied the settings meanwhile.
            if(newSettings != null) {
                lock(this) {
                    if(newSettings != null) {
                        settingsChanged = settings.ServerAddress != newSettings.ServerAddress;
                        // Only a change in address, authentication options, forms user name or the
                        // SSL option forces a new handshake. Other changes are adopted with the
                        // current token.
                        if(settingsChanged
                            || settings.AllowWindowsAuthentication != newSettings.AllowWindowsAuthentication
                            || settings.AllowFormsAuthentication != newSettings.AllowFormsAuthentication
                            || settings.FormsUsername != newSettings.FormsUsername
                            || settings.IgnoreSslPolicyErrors != newSettings.IgnoreSslPolicyErrors) {
                            forceHandshake = true;
                        }
                        settings = newSettings;
                        newSettings = null;
                        // New settings give Windows authentication another try before any fallback
                        // to forms.
                        lastWindowsAuthenticationFailed = false;
                        if(settingsChanged) {
                            // Non-strict check: a connection failure returns null and is ignored
                            // here, but a major protocol mismatch throws out of Initialize.
                            CheckServerVersion(false, false);
                        }
                    }
                }
            }
            // Captured before the handshake so listeners get both the old and the new data.
            var oldInitData = initializationData;
            var handshaked = InitializeInternal(client, forceHandshake, true);
            // Not raised for the first handshake, when there is no earlier data, nor when the
            // existing token was reused.
            if(handshaked && ServerSettingsChanged != null && oldInitData != null) {
                ServerSettingsChanged(this, new ServerSettingsChangedEventArgs(oldInitData, initializationData));
            }
        }

        /// <summary>
        /// Recreates the inner client only when there is none or the endpoint changed. The endpoint
        /// depends on the server address and the authentication mode.
        /// </summary>
        private void InitializeClientWrapper(IClientWrapper client) {
            var innerClient = client.InnerClient;
            // Must run before UpdateCredentials, because it sets useWindowsAuthentication.
            var serviceEndpointAddress = GetServiceEndpointAddress();
            if(innerClient == null
              || !client.ServiceEndpointAddress.Equals(serviceEndpointAddress)) {
                innerClient = this.clientFactory.CreateClient(serviceEndpointAddress);
                client.ServiceEndpointAddress = serviceEndpointAddress;
                client.InnerClient = innerClient;
                var authmode = useWindowsAuthentication ? "Windows" : "Forms";
                logger.Info(string.Format("Service authentication mode: {0}.", authmode));
            }
        }

        /// <summary>
        /// Builds credentials and address details for a caller without handshaking. The stored
        /// token and initialisation data are left untouched.
        /// </summary>
        public WebService.FileSettings InitializeTemporaryToken(IClientWrapper client) {
            InitializeClientWrapper(client);
            var fileSettings = new WebService.FileSettings();

            UpdateCredentials(fileSettings);

            if (!SetIpAndMacAddress(fileSettings)) {
                throw new GARMETIXAgentException("Impossible to detect the Network Interface used.", GARMETIXAgentErrorCode.UnableToPrepareHandshake);
            }
            return fileSettings;
        }

        private bool InitializeInternal(IClientWrapper client, bool forceHandshake, bool setInitializationData = false) {
            var handshaked = false;
            InitializeClientWrapper(client);

            // New wrapper or initialization data invalidated
            if(forceHandshake) {
                // Dropping the token makes the check below perform a new handshake.
                token = null;
            }
            // Enters the lock either to handshake, or only to publish data already cached in
            // intInitData.
            if(token == null || (initializationDataInvalidated && setInitializationData)) {
                lock(this) {
                    WebService.FileArchiveAssistantInitData tempInitData = null;
                    // Checked again inside the lock so two threads do not both handshake.
                    if(token == null) {
                        var fileSettings = new WebService.FileSettings();

                        UpdateCredentials(fileSettings);

                        if(!SetIpAndMacAddress(fileSettings)) {
                            throw new GARMETIXAgentException("Impossible to detect the Network Interface used.", GARMETIXAgentErrorCode.UnableToPrepareHandshake);
                        }
                        try {
                            tempInitData = client.InnerClient.Handshake(fileSettings);
                        }
                        catch(Exception ex) {
                            // Records the failure so that GetServiceEndpointAddress picks forms
                            // authentication next time, if it is allowed. The Data entry tells the
                            // caller whether such a fallback exists. The exception still
                            // propagates.
                            if(useWindowsAuthentication) {
                                // This field will be use for fall back to Forms authentication mode.                                
                                lastWindowsAuthenticationFailed = true;
                                ex.Data["BradaTro.GARMETIX.Agent.Fallback"] = settings.AllowFormsAuthentication;
                            }
                            throw;
                        }
                        if(tempInitData == null) {
                            throw new GARMETIXAgentException(
                                "Initialisation data was returned as null by the service.",
                                GARMETIXAgentErrorCode.ServiceResultException);
                        }
                        var mailbox = tempInitData.CurrentUserMailbox;
                        // A missing mailbox passes this check but is rejected by ValidateMailbox.
                        // This check only gives a missing email address its own error code.
                        if(mailbox != null) {
                            if(string.IsNullOrEmpty(mailbox.MailboxEmail)) {
                                throw new GARMETIXAgentException(
                                    string.Format("The current logged-in user does not have a valid mailbox associated with their account on the LANDETRO Archiver server.(User GUID: \"{0}\").",
                                    mailbox.MailboxID),
                                    GARMETIXAgentErrorCode.CurrentUserNoMailboxException);
                            }
                        }
                        ValidateMailbox(mailbox);
                        var newToken = new WebService.Tokenized {
                            TokenID = tempInitData.TokenID,

                        };
                        // token is assigned only after its ID and credentials are filled in.
                        UpdateCredentials(newToken);
                        intInitData = tempInitData;
                        handshaked = true;
                        token = newToken;
                    }


                    // With setInitializationData true, data cached by an earlier unpublished
                    // handshake is published here even when no handshake ran now, and the method
                    // then returns true.
                    if(handshaked || initializationDataInvalidated) {
                        if(setInitializationData) {
                            handshaked = true;
                            initializationData = intInitData;
                            initializationDataInvalidated = false;

                        }
                    }
                    // A handshake that is not published, as in TestSettings, marks the data stale.
                    // The next publishing call then copies intInitData into initializationData.
                    if(!setInitializationData) {
                        // Second part: Initialization data must be initialized on first call from Client service (setIniatializationData == true).
                        // Otherwise, if initalization data has expired, then the contacts would be downloaded to the bad
                        // wrapper object.
                        if(handshaked) {
                            initializationDataInvalidated = true;
                        }
                    }
                }
            }
            return handshaked;
        }

        /// <summary>
        /// Handshakes with the candidate settings without publishing the result, and returns the
        /// mailbox they resolve to. A failed handshake throws.
        /// </summary>
        public WebService.Mailbox TestSettings(IClientWrapper client, Settings settings) {
            WebService.Mailbox initMailbox = null;

            lock(this) {
                // Kept so the finally block can stage these settings for restoration on the next
                // Initialize. This replaces any settings staged by SettingsSaved before the test.
                var workingSettings = this.settings;
                lastWindowsAuthenticationFailed = false;
                this.settings = new Settings(settings);
                // Only a protocol version mismatch is reported here; other version check errors
                // are ignored and any connection problem surfaces in the handshake below.
                if(workingSettings.ServerAddress != settings.ServerAddress) {
                    // This perform the checking for compatible protocol
                    try {
                        CheckServerVersion(false, false);
                    }
                    catch(GARMETIXAgentException ex) {
                        // Will ignore all exception excepte the case where it's matter
                        if(ex.Code == GARMETIXAgentErrorCode.ServiceProtocolVersionException) {
                            throw;
                        }
                    }
                }
                // forceHandshake is true, so a handshake always runs and intInitData holds its
                // result. lastWindowsAuthenticationFailed was just reset, so Windows is tried
                // first when it is allowed.
                try {
                    // Connect using any allowed mode
                    InitializeInternal(client, true, false);

                    initMailbox = intInitData.CurrentUserMailbox;
                    // If both mode was allowed
                    if(this.settings.AllowWindowsAuthentication && this.settings.AllowFormsAuthentication) {
                        // Then connect using forms authentication
                        this.settings.AllowWindowsAuthentication = false;

                        // Try connect using forms authentication mode only
                        InitializeInternal(client, true, false);

                        // When both modes are allowed, the forms-only handshake must resolve to
                        // the same mailbox as the first one, or the test fails.
                        var mailFromFormAuth = intInitData.CurrentUserMailbox;
                        if(initMailbox.MailboxID != mailFromFormAuth.MailboxID) {
                            throw new GARMETIXAgentException(GARMETIXAgentErrorCode.CustomAuthUserMismatchesWindowAuthUser);
                        }
                        this.settings.AllowWindowsAuthentication = true;
                    }
                }
                finally {
                    // Make sure it will restore back settings
                    newSettings = workingSettings;
                }
            }
            return initMailbox;
        }


        /// <summary>
        /// Rejects a null mailbox, an empty ID, email, display name or user name, and a user hash
        /// of 0 or -1. The details are logged before throwing.
        /// </summary>
        private void ValidateMailbox(WebService.Mailbox mailbox) {
            if(mailbox == null || string.IsNullOrEmpty(mailbox.MailboxID)
              || string.IsNullOrEmpty(mailbox.MailboxEmail)
              || string.IsNullOrEmpty(mailbox.DisplayName)
              || string.IsNullOrEmpty(mailbox.UserName)
              || mailbox.UserHash == 0 || mailbox.UserHash == -1) {
                logger.Error("The mailbox returned by the service from an operation does not conform to the expected specifications." + (mailbox == null
                  ? string.Format("{0}Mailbox: <null>.", Environment.NewLine)
                  : string.Format("{0}Mailbox GUID: \"{1}\".{0}Email address: \"{2}\".{0}Display name: \"{3}\".{0}User name: \"{4}\".{0}User hash: {5}.",
                        Environment.NewLine,
                        mailbox.MailboxID ?? "<null>",
                        mailbox.MailboxEmail ?? "<null>",
                        mailbox.DisplayName ?? "<null>",
                        mailbox.UserName ?? "<null>",
                        mailbox.UserHash)));
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceResultException);

            }
        }

        private string GetServiceEndpointAddress() {
            // At least one mode must be allowed. Windows is then chosen when allowed, unless forms
            // is also allowed and the last Windows handshake failed. For example, both allowed
            // plus a failed Windows attempt gives forms, while Windows-only stays on Windows. This
            // also sets useWindowsAuthentication, which UpdateCredentials reads.
            if(!settings.AllowWindowsAuthentication && !settings.AllowFormsAuthentication) {
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.AuthenticationModeNoneAllowedException);
            }
            // Using windows authentication only
            // Error occurs with previous authentication
            // Both authentication are allowed but windows authentication failed
            useWindowsAuthentication = settings.AllowWindowsAuthentication && (!settings.AllowFormsAuthentication || !lastWindowsAuthenticationFailed);
            return clientFactory.ResolveServiceEndpointAddress(settings.ServerAddress, useWindowsAuthentication);
        }

        /// <summary>
        /// This method find the first IP Address in a network interface, then populate its related IPAddress and MAC Address information into the FileSettings object that will be used for the LANDETRO Archiver Service Client
        /// </summary>
        /// <param name="fileSettings"></param>
        /// <param name="nic"></param>
        private bool SetIpAndMacAddress(WebService.FileSettings fileSettings, Network.NetworkInterface nic) {
            if(nic == null) return false;

            // Takes the first IPv4 or IPv6 unicast address in the order the interface reports
            // them, paired with that interface's MAC address.
            foreach(var ip in nic.GetIPProperties().UnicastAddresses) {
                if(ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
                    fileSettings.IPAddress = ip.Address.ToString();
                    fileSettings.MACAddress = nic.GetPhysicalAddress().ToString();
                    // An interface with no physical address yields an empty string. A fixed
                    // twelve-digit placeholder is sent instead, so the field is never empty.
                    if(fileSettings.MACAddress.Length == 0) {
                        fileSettings.MACAddress = "000000000000";
                    }
                    return true;
                }
            }

            return false;
        }

        private bool SetIpAndMacAddress(WebService.FileSettings fileSettings) {
            // A server address that is not a valid absolute URI throws here, before any lookup.
            var uri = new Uri(settings.ServerAddress);
            logger.Debug("SetIpAndMacAddress - parsing '{0}'", uri.DnsSafeHost);

            IPAddress serverIpAddress = null;
            try {
                // DnsSafeHost removes IPv6 brackets, so literal addresses parse here and skip DNS.
                serverIpAddress = IPAddress.Parse(uri.DnsSafeHost);
            }
            catch(FormatException) {
                // Not valid
                // Will resolve
                try {
                    logger.Debug("SetIpAndMacAddress - trying to resolve '{0}'", uri.DnsSafeHost);
                    IPHostEntry serverIp = Dns.GetHostEntry(uri.DnsSafeHost);
                    // A single resolved address is used whatever its family. With several, the
                    // first IPv4 or IPv6 one is chosen.
                    if(serverIp.AddressList.Length == 1) {
                        serverIpAddress = serverIp.AddressList[0];
                    }
                    else {
                        serverIpAddress = serverIp.AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);
                    }
                }
                catch {
                    // Any resolution error is only logged, leaving serverIpAddress null for the
                    // fallback below.
                    logger.Warning("SetIpAndMacAddress - Cannot resolve " + uri.DnsSafeHost);
                }
            }
            if(serverIpAddress == null) {
                // Without a server address, uses the first interface that is up, in the order the
                // system lists them. If none is up, the result is false.
                logger.Info("SetIpAndMacAddress - using any active interface");
                // Try to get any IP better
                return SetIpAndMacAddress(fileSettings, NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.OperationalStatus == OperationalStatus.Up));
            }
            // Try to find an IP family match
            NetworkInterface serverNetwork = null;
            try
            {
                // Picks the interface for reaching the server. A failure returns false, which
                // callers turn into UnableToPrepareHandshake.
                serverNetwork = BradaTro.Utilities.Network.GetBestInterface(serverIpAddress);
            }
            catch (Exception exc)
            {
                logger.Error("SetIpAndMacAddress - GetBestInterface({0}) failed: {1}", serverIpAddress.ToString(), exc);
                return false;
            }
            return SetIpAndMacAddress(fileSettings, serverNetwork);

        }

        /// <summary>
        /// Reads useWindowsAuthentication, so GetServiceEndpointAddress must have run first.
        /// Windows mode clears any forms credentials left on the object.
        /// </summary>
        private void UpdateCredentials(WebService.Credentials credentials) {
            if(useWindowsAuthentication) {
                // Clear-up Credentials
                credentials.Username = null;
                credentials.Password = null;
                credentials.ForceForms = false;
                return;
            }
            var username = settings.FormsUsername;
            var password = settings.FormsPassword.ToUnsecureString();
            // Forms mode needs a non-blank user name and password.
            if(string.IsNullOrWhiteSpace(username)
              || string.IsNullOrWhiteSpace(password)) {
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.FormsCredentialsEmptyException);
            }
            credentials.Username = username;
            credentials.Password = password;
            credentials.ForceForms = true;
        }

        private void Settings_SettingsSaved(object sender, EventArgs e) {
            lock(this) {
                // Each save replaces any staged settings not yet applied, so the last save wins.
                newSettings = ((Settings)sender).Clone();
            }
        }

        public WebService.Tokenized Token {
            get {
                return token;
            }
        }

        public WebService.FileArchiveAssistantInitData InitialisationData {
            get {
                return initializationData;
            }
        }

        /// <summary>
        /// An event that is raised when new initialisation data is acquired from the server, and the new data is different to that previously acquired.
        /// </summary>
        public event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged;

        /// <summary>
        /// Returns the version number of the FFA File Agent Service
        /// </summary>
        /// <param name="checkMinorVersionNum">If true, will throw an exception if the minor component of the service version is greater than the client's</param>
        /// <param name="strictMode">If true, retries once after a failure to get the service version instead of returning null</param>
        /// <returns></returns>
        public Version CheckServerVersion(bool checkMinorVersionNum, bool strictMode) {
            string serverProtocol = null;
            // Otherwise this will try again (if the error was due to a connection error)
            try {
                // Agent exceptions are rethrown at once without a retry. Only other failures, such
                // as connection errors, are retried.
                serverProtocol = GetServerVersion();
            }
            catch(GARMETIXAgentException) {
                throw;
            }
            catch(Exception) {
                // Strict mode retries once and lets a second failure propagate. Otherwise null
                // tells the caller that the version is unknown.
                if(strictMode) {
                    serverProtocol = GetServerVersion();
                }
                else {
                    return null;
                }
            }


            Version serverVersion = null;
            try {
                // Version.Parse needs at least major.minor, so a bare "2" fails and is reported as
                // a bad server result.
                serverVersion = Version.Parse(serverProtocol);
            }
            catch(Exception ex) {
                logger.Error("CheckServerVersion: " + ex);
                throw new GARMETIXAgentException("Server protocol version number could not be parsed.", GARMETIXAgentErrorCode.ServiceResultException);
            }

            Version clientProtocol = null;
            try {
                clientProtocol = Version.Parse(Properties.Settings.Default.ProtocolVersion);
            }
            catch(Exception ex) {
                logger.Error("CheckServerVersion: " + ex);
                throw new GARMETIXAgentException("Client protocol version number could not be parsed.", GARMETIXAgentErrorCode.InitializationException);
            }
            // Major component differs
            if(serverVersion.Major != clientProtocol.Major) {
                // A different major version always fails. For example, client 2.1 against server
                // 3.0 throws; against 2.3 it throws the warning only when checkMinorVersionNum is
                // set; against 2.0 it passes.
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceProtocolVersionException, Properties.Settings.Default.ProtocolVersion, serverProtocol);
            }
            // If server is more recent and we've been told we need to know (and ignore)
            else if(checkMinorVersionNum && serverVersion.Minor > clientProtocol.Minor) {
                throw new GARMETIXAgentException(GARMETIXAgentErrorCode.ServiceProtocolVersionWarning, Properties.Settings.Default.ProtocolVersion, serverProtocol);
            }
            return serverVersion;
        }

        public string GetServerVersion() {
            if(this.checkVersionClientFactory == null) {
                throw new GARMETIXAgentException("CheckVersion ClientFactory not initialized", GARMETIXAgentErrorCode.InitializationException);
            }
            // Always resolves the endpoint with the Windows flag false, whatever mode the
            // handshake uses. A new client is created on every call.
            var endpoint = this.checkVersionClientFactory.ResolveServiceEndpointAddress(settings.ServerAddress, false);
            var checkVersionClient = this.checkVersionClientFactory.CreateClient(endpoint);
            return checkVersionClient.GetVersionNumber();

        }

        /// <summary>
        /// Set by GetServiceEndpointAddress; read by UpdateCredentials and by the log line in
        /// InitializeClientWrapper.
        /// </summary>
        private bool useWindowsAuthentication;
        private WebService.Tokenized token;

        /// <summary>
        /// This is an intermediate cache of initialization data. It ensures we have some
        /// initialization data we can provide when a new wrapper calls the handshake.        
        /// </summary>
        private bool initializationDataInvalidated;
        /// <summary>
        /// Overwritten by every handshake, including test ones, while initializationData changes
        /// only when a handshake is published.
        /// </summary>
        private WebService.FileArchiveAssistantInitData intInitData;
        /// <summary>
        /// This is the actual cached initialization data that gets provided to the wrappers
        /// via the event.
        /// </summary>
        private WebService.FileArchiveAssistantInitData initializationData;
        private Settings settings;
        private Settings newSettings;
        private IClientFactory<WebService.IFileArchiveAssistant> clientFactory;
        private IClientFactory<WebService.ICheckVersion> checkVersionClientFactory;
        private bool lastWindowsAuthenticationFailed;

        private ILogger logger = new DebugLogger("Handshaker");
    }
}
