/*
 * Wraps the Archive Assistant web service behind IClientProxy, so that each public operation first
 * makes sure the proxy is initialized and then runs its service call through a retry loop.
 * Initialization runs in a fixed order under a lock: it clears the mailbox manager, resolves the
 * endpoint, compares protocol major versions, picks Windows or Forms authentication, and
 * handshakes to get the init data and a token. Every later call passes that token. When a call
 * fails, ReinitializeBounded decides, from per-cause counters, whether to rebuild the session and
 * retry or to rethrow. A token that changed during a handshake restarts the Archive Assistant
 * manager unless the init data asks for a pause.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public class ClientProxyArchiveAssistant : IClientProxy
    {
        #region Constants

        /// <summary>
        /// Category passed to every Trace.WriteLine here, so all output from this proxy can be
        /// filtered together.
        /// </summary>
        private const string traceCat = "Outlook.Addon.ClientProxy.ArchiveAssistant";
        /// <summary>
        /// Caps that ShouldReinitialize checks against its counters. One chain of nested
        /// reinitializations may run at most this many times per cause before the exception is
        /// rethrown.
        /// </summary>
        private const int MaxReinitializationsForServiceConnectException = 1;
        private const int MaxReinitializationsForServiceAuthorizationException = 1;
        private const int MaxReinitializationsForWindowsAuthenticationFailure = 1;
        private const int MaxReinitializationsForFormsCredentialsEmpty = 1;
        /// <summary>
        /// Three retries are allowed here, against one for the connection and authorization causes.
        /// </summary>
        private const int MaxReinitializationsForFormsAuthenticationFailure = 3;
        private const int MaxReinitializationsForInvalidToken = 3;
        #endregion

        #region Fields

        /// <summary>
        /// Set by Handshake when the server hands out a token different from the previous one.
        /// Initialize reads it to decide whether to restart the manager.
        /// </summary>
        private bool newSettingsFound;
        
        private bool isDisposed;

        /// <summary>
        /// Only ReinitializeBounded sets this, and its finally block puts back the old value.
        /// DetermineAuthenticationMode therefore sees it forced only during that one
        /// reinitialization.
        /// </summary>
        private bool forceFormsAuthentication;
        private bool useWindowsAuthentication;
        private string serviceEndpointAddress;

        /// <summary>
        /// Result of the last good handshake, downcast from the service's init data. Initialize
        /// returns it, and CheckPause reads its import settings.
        /// </summary>
        private ArchiveAssistantInitData initializationData;
        /// <summary>
        /// Token sent with every archive call. Handshake replaces it, and compares the old TokenID
        /// with the new one to set newSettingsFound.
        /// </summary>
        private Tokenized token;

        /// <summary>
        /// Volatile because Initialize reads it outside the lock for its fast path. All writes
        /// happen under initializationLock, apart from Deinitialize.
        /// </summary>
        private volatile bool isInitialized;
        /// <summary>
        /// True while a reinitialization runs inside ReinitializeBounded. ShouldReinitialize then
        /// keeps the counters, so nested failures add up instead of starting again from zero.
        /// </summary>
        private bool isReinitializing;
        /// <summary>
        /// Monitor locks are reentrant, so Initialize can take this lock again when
        /// ReinitializeBounded calls it while already holding the lock.
        /// </summary>
        private readonly object initializationLock = new object();

        /// <summary>
        /// Per-cause counters, compared with the Max constants. ResetReinitializationCounts sets
        /// them to zero at the start of each new failure chain.
        /// </summary>
        private int reinitializationsForServiceConnectException;
        private int reinitializationsForServiceAuthorizationException;
        private int reinitializationsForWindowsAuthenticationFailure;
        private int reinitializationsForFormsCredentialsEmpty;
        private int reinitializationsForFormsAuthenticationFailure;
        private int reinitializationsForInvalidToken;

        #endregion

        #region Properties

        public ArchiveAssistantManager AAManager
        {
            // Fetches the shared manager instance on each access instead of caching it.
            get { return ArchiveAssistantManager.GetInstance(); }
        }


        private ArchivingCoordinator ArchivingCoordinator { get; set; }

        /// <summary>
        /// Reads the factory through the coordinator each time, so the coordinator must be set
        /// before any endpoint is resolved.
        /// </summary>
        private IClientFactory ClientFactory { get { return ArchivingCoordinator.ClientFactory; } }

        public string ServiceEndpointAddress { get { return serviceEndpointAddress; } }

        private ClientRecycler ClientRecycler { get; set; }

        #endregion

        #region Construction

        public ClientProxyArchiveAssistant(ArchivingCoordinator archivingCoordinator)
        {
            this.ArchivingCoordinator = archivingCoordinator;
            // The recycler is built from the same coordinator. Every service call in the
            // UsingClient helpers goes through it.
            this.ClientRecycler = new ClientRecycler(archivingCoordinator);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes only if needed. Once initialized, this returns the cached init data without
        /// taking the lock.
        /// </summary>
        public InitialisationData Initialize(IOwnerDialog ownerDialog)
        {
            return Initialize(false, ownerDialog);
        }

        public void TestConnection(IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine("Testing connection.", traceCat);

            // Sending an empty batch of emails makes a full round trip with the current token, so
            // bad credentials or an unreachable endpoint come to light here.
            UsingClient(ownerDialog, client => client.UploadEmails(new EmailData[0], token));
        }

        public NotUploadedEmail[] HashArchive(ICollection<HashData> hashes, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Checking hashes for {0:N0} messages against archive.", hashes.Count), traceCat);

            // The hashes are sent as one array. The reply lists the messages whose hashes the
            // archive did not match, which are the ones still to upload.
            NotUploadedEmail[] notUploadedEmails = UsingClient(ownerDialog, client => client.HashArchive(hashes.AsArray(), token));

            Trace.WriteLine(string.Format("Hashes for {0:N0} messages not matched.", notUploadedEmails.Length), traceCat);

            return notUploadedEmails;
        }

        public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            // A lambda cannot capture a ref parameter, so the ID is copied to a local that the
            // lambda can update by ref.
            string chunkSequenceIDInner = chunkSequenceID;
            try
            {
                Trace.WriteLine(string.Format("Uploading email chunk part {0:N0} for sequence \"{1}\" having {2:N0} bytes.", partNumber, chunkSequenceIDInner ?? "<null>", chunkData.Length), traceCat); 
                
                ReturnResult result = UsingClient(ownerDialog, client => client.UploadEmailChunk(chunkData, partNumber, ref chunkSequenceIDInner, token));

                Trace.WriteLine(string.Format("Return code: {0}; return message: \"{1}\"; sequence: \"{2}\".", result.ReturnCode, result.ReturnMsg ?? "<null>", chunkSequenceIDInner ?? "<null>"), traceCat);

                return result;
            }
            finally
            {
                // Runs even when the upload throws, so the caller always gets the last sequence ID
                // the service assigned, including one set on a retry that then failed.
                chunkSequenceID = chunkSequenceIDInner;
            }
        }

        public NotUploadedEmail[] UploadEmails(ICollection<EmailData> emails, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Uploading content for {0:N0} messages to archive.", emails.Count), traceCat);

            NotUploadedEmail[] notUploadedEmails = UsingClient(ownerDialog, client => client.UploadEmails(emails.AsArray(), token));

            Trace.WriteLine(string.Format("Content for {0:N0} messages not uploaded.", notUploadedEmails.Length), traceCat);

            return notUploadedEmails;
        }

        public Mailbox[] GetAllAllowedMailboxes(IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Getting all allowed mailboxes."), traceCat);

            Mailbox[] mailboxes = UsingClient(ownerDialog, client => client.GetAllAllowedMailboxes(token));

            Trace.WriteLine(string.Format("Retrieved {0:N0} mailboxes.", mailboxes.Length), traceCat);

            return mailboxes;
        }

        /// <summary>
        /// Turns one known fault into a false result instead of an exception. Every other failure
        /// still propagates.
        /// </summary>
        public bool TryGetAllAllowedMailboxes(out IList<Mailbox> mailboxes, IOwnerDialog ownerDialog)
        {
            try
            {
                mailboxes = GetAllAllowedMailboxes(ownerDialog);
                return true;

            }
            catch (ServiceFaultException sfe)
            {
                // A SearchModeError fault gives false with mailboxes set to null. Any other fault
                // code is rethrown unchanged.
                if (sfe.FaultCode == "SearchModeError")
                {
                    mailboxes = null;
                    return false;
                }
                throw;
            }
        }

        public Mailbox[] SearchAllowedMailboxes(string searchText, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Searching allowed mailboxes \"{0}\".", searchText), traceCat);

            Mailbox[] mailboxes = UsingClient(ownerDialog, client => client.SearchAllowedMailboxes(searchText, token));

            Trace.WriteLine(string.Format("Retrieved {0:N0} mailboxes.", mailboxes.Length), traceCat);

            return mailboxes;
        }

        public Mailbox SearchUserMailboxFromEmail(string emailAddress, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Searching user mailbox from email \"{0}\".", emailAddress), traceCat);

            Mailbox mailbox = UsingClient(ownerDialog, client => client.SearchUserMailboxFromEmail(emailAddress, token));

            // A null mailbox from the service is passed on to the caller as it is. Only the trace
            // message differs.
            Trace.WriteLine(mailbox != null
                ? string.Format("Retrieved mailbox having GUID \"{0}\".", mailbox.MailboxID ?? "<null>")
                : string.Format("Retrieved no mailbox."), traceCat);

            return mailbox;
        }

        public MailboxRootFolder GetFolderStructureForMailbox(string mailboxGuid, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine(string.Format("Getting folder structure for mailbox \"{0}\".", mailboxGuid), traceCat);

            MailboxRootFolder folderStructure = UsingClient(ownerDialog, client => client.GetFolderStructureForMailbox(mailboxGuid, token));

            Trace.WriteLine(string.Format("Retrieved folder structure."), traceCat);

            return folderStructure;
        }

        public bool SaveUserStatus(User user, IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine("Saving user status.", traceCat);

            // The service's boolean is passed back to the caller as it is. A false result is not
            // turned into an exception here.
            bool success = UsingClient(ownerDialog, client => client.SaveUserStatus(user, token));

            Trace.WriteLine(string.Format("Saved success {0}.", success), traceCat);

            return success;
        }

        public void ResetReimport(IOwnerDialog ownerDialog)
        {
            Initialize(ownerDialog);

            Trace.WriteLine("Resetting reimport.", traceCat);

            // The service call returns nothing, so an exception is the only way a failure shows.
            UsingClient(ownerDialog, client => client.ResetReImportState(token));

            Trace.WriteLine("Reimport resetted.", traceCat);
        }

        public void Deinitialize()
        {
            // Only clears the flag, without taking the lock. The next call runs the full sequence
            // again, and the old token is kept so a new one can still be detected as a settings
            // change.
            isInitialized = false;
        }



        public InitialisationData Initialize(bool reinitialize, IOwnerDialog ownerDialog)
        {
            // Work out whether there have been any new settings found
            bool returnValue = false;
            // Filled in under the lock but acted on after it is released, so the manager calls
            // below never run while initializationLock is held.
            bool pauseFound = false;
            ArchiveAssistantInitData settingsData = null;



            // Double-checked fast path: the volatile read avoids the lock once initialized. A
            // forced reinitialize always goes on to the locked section.
            if (!reinitialize && isInitialized)
            {
                return initializationData;
            }

            lock (initializationLock)
            {
                if (isDisposed)
                {
                    // Checked under the lock, so no initialization can start once Dispose has
                    // marked the proxy.
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (reinitialize)
                {
                    isInitialized = false;
                }

                if (!isInitialized)
                {
                    Trace.WriteLine("Initializing client proxy for Archive Assistant...", traceCat);

                    
                    // Mailboxes cached under the old session are dropped before the new handshake
                    // runs.
                    ArchivingCoordinator.MailboxManager.Clear();

                    // Reset to false so the first endpoint, used for the version check and the
                    // mode query, is resolved for non-Windows. DetermineAuthenticationMode may
                    // resolve it again.
                    useWindowsAuthentication = false;
                    serviceEndpointAddress = GetServiceEndpointAddress();

                    // The order matters. The version check needs only the endpoint. The handshake
                    // needs the authentication mode, because UpdateCredentials builds its
                    // credentials from it.
                    CheckProtocolVersion(ownerDialog);
                    DetermineAuthenticationMode(ownerDialog);
                    Handshake(ownerDialog);

                    returnValue = newSettingsFound;
                    // Set only after every step succeeded. An exception in any step leaves the
                    // proxy uninitialized, so the next call tries again.
                    isInitialized = true;

                    // Runs inside the lock because it reads initializationData, which a concurrent
                    // reinitialization could replace.
                    pauseFound = CheckPause();

                    Trace.WriteLine("Initialized client proxy for Archive Assistant.", traceCat);
                }


                // Taken under the lock, so the value returned matches this pass even if another
                // thread reinitializes just after.
                settingsData = initializationData;
            }

            // Running this inside the lock might cause a deadlock, run it outside
            if (returnValue && !pauseFound)
            {
                // Restart runs only when the handshake saw a new token and no pause is configured.
                // If a pause was found, CheckPause has already paused the manager instead.
                AAManager.Restart();
            }

            return settingsData;
        }

        /// <summary>
        /// Only the major numbers are compared. For example, addon 2.3 with service 2.7 passes,
        /// while addon 2.3 with service 3.0 throws ServiceProtocolVersionException.
        /// </summary>
        internal void CheckProtocolVersion(IOwnerDialog ownerDialog)
        {
            Version addonProtocolVersion = GetAddonProtocolVersion();
            Version serviceProtocolVersion = GetServiceProtocolVersion(ownerDialog);

            if (addonProtocolVersion.Major != serviceProtocolVersion.Major)
            {
                throw new ServiceProtocolVersionException(addonProtocolVersion, serviceProtocolVersion);
            }
        }

        private Version GetAddonProtocolVersion()
        {
            string addonProtocolVersionText = Settings.Default.AddonProtocolVersion;

            Trace.WriteLine(string.Format("Addon protocol version: {0}.", addonProtocolVersionText), traceCat);

            try
            {
                // Version.Parse needs at least major.minor. A single number or an empty setting
                // fails and is wrapped as an ApplicationException.
                return Version.Parse(addonProtocolVersionText);
            }
            catch (Exception exception)
            {
                throw new ApplicationException("Addon protocol version number could not be parsed.", exception);
            }
        }

        internal Version GetServiceProtocolVersion(IOwnerDialog ownerDialog)
        {
            // Goes through the retry loop, so a fault while reading the version can also lead to a
            // bounded reinitialization.
            return UsingClient(ownerDialog, client =>
            {
                string serviceProtocolVersionText = client.GetVersionNumber();
                if (serviceProtocolVersionText == null)
                {
                    // A null is reported as a service result error rather than being passed to
                    // Version.Parse.
                    throw new ServiceResultException("Protocol version number was returned as null by the service.");
                }

                Trace.WriteLine(string.Format("Service protocol version: {0}.", serviceProtocolVersionText), traceCat);

                try
                {
                    return Version.Parse(serviceProtocolVersionText);
                }
                catch (Exception exception)
                {
                    throw new ServiceResultException("Service protocol version number could not be parsed.", exception);
                }
            });
        }

        internal void DetermineAuthenticationMode(IOwnerDialog ownerDialog)
        {
            var settings = ArchivingCoordinator.ArchiveSettings;
            // Copied to a local before the lambda, so the decision uses the flag's value at the
            // time of the call even if a retry changes the field.
            bool forceFormsAuthentication = this.forceFormsAuthentication;

            if (!settings.AllowWindowsAuthentication && !settings.AllowFormsAuthentication)
            {
                // Fails before any service call when the settings allow neither mode.
                throw new AuthenticationModeNoneAllowedException();
            }

            UsingClient(ownerDialog, client =>
            {
                bool isServiceInWindowsAuthenticationMode = client.IsAuthenticationTypeWindows();
                string serviceAuthenticationModeText = isServiceInWindowsAuthenticationMode ? "Windows" : "Forms";

                Trace.WriteLine(string.Format("Service authentication mode: {0}.", serviceAuthenticationModeText), traceCat);

                // Windows is used only when the settings allow it, the service reports Windows
                // mode, and Forms is not being forced. Otherwise Forms is used if allowed. For
                // example, a Windows-mode service with Forms forced after an authorization failure
                // falls to Forms.
                if (settings.AllowWindowsAuthentication && isServiceInWindowsAuthenticationMode && !forceFormsAuthentication)
                {
                    useWindowsAuthentication = true; // Everything is fine.
                }
                else if (settings.AllowFormsAuthentication)
                {
                    useWindowsAuthentication = false; // Use plain Forms authentication.
                }
                else
                {
                    throw new AuthenticationModeException();
                }

                // Possibly re-resolve endpoint address if Windows / non-Windows client and server configurations are different.
                serviceEndpointAddress = GetServiceEndpointAddress();
            });
        }

        internal void Handshake(IOwnerDialog ownerDialog)
        {
            // Set inside the lambda once the token is stored. It is what lets the loop end
            // normally.
            bool isHandshaked = false;

            // Only the ArchiveAssistantDisabled fault keeps this loop going. It waits the
            // configured interval and tries again with no upper limit, which blocks the calling
            // thread. Any other exception, an expired licence among them, is rethrown.
            while (true)
            {
                Trace.WriteLine("Handshaking ...",traceCat);
                try
                {
                    UsingClient(ownerDialog, client =>
                    {
                        // Fresh credentials for each attempt, so a change to the Forms username or
                        // password in the settings is picked up on the next retry.
                        var credentials = new Credentials();
                        UpdateCredentials(credentials);
                        var initialisationData = client.PerformHandShaking(credentials);

                        // Checked before the licence flag and the cast, so a missing reply gives a
                        // clear service error.
                        if (initialisationData == null)
                        {
                            throw new ServiceResultException("Initialization data was returned as null by the service.");
                        }

                        if (initialisationData.LicensingExpired)
                        {
                            throw new LicenseExpiredException();
                        }

                        // The cast throws if the service returns init data of another type. That
                        // exception is not the disabled fault, so Handshake rethrows it.
                        initializationData = (ArchiveAssistantInitData)initialisationData;

                        Trace.WriteLine(" Initializing status coordinator....", traceCat);
                        StatusCoordinator.Instance.Init(ArchivingCoordinator, initializationData.CurrentUserMailbox.MailboxID, initializationData.CurrentUserMailbox.DisplayName);
                        Trace.WriteLine(" Initialized status coordinator....", traceCat);

                        Mailbox currentUserMailbox = initialisationData.CurrentUserMailbox;
                        // A mailbox that exists but has no email address is rejected before it is
                        // validated or used.
                        if (currentUserMailbox != null && string.IsNullOrEmpty(currentUserMailbox.MailboxEmail))
                        {
                            throw new CurrentUserNoMailboxException(currentUserMailbox);
                        }
                        MailboxManager.ValidateMailbox(currentUserMailbox);

                        // The new token carries the same credentials as the handshake.
                        // UpdateCredentials accepts it, so Tokenized derives from Credentials.
                        var newToken = new Tokenized { TokenID = initializationData.TokenID };
                        UpdateCredentials(newToken);

                        // The first handshake, with no previous token, never counts as new
                        // settings. For example, an old TokenID of "A" followed by "B" sets
                        // newSettingsFound to true, while "A" again sets it to false.
                        if (token != null && token.TokenID != newToken.TokenID)
                        {
                            newSettingsFound = true;
                        }
                        else
                        {
                            newSettingsFound = false;
                        }

                        token = newToken;
                        isHandshaked = true;
                    });
                }
                catch (Exception sfe)
                {
                    // Only the disabled fault is retried here. UsingClient has already logged it
                    // as a warning and passed it to ReinitializeBounded, which declines that fault
                    // code, so it arrives here.
                    if (sfe is ServiceFaultException && ((ServiceFaultException)sfe).FaultCode == "ArchiveAssistantDisabled")
                    {
                        Trace.WriteLine("Handshaking :there is no valid profile ... try again" + sfe.ToString(),traceCat);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (isHandshaked)
                {
                    Trace.WriteLine("Handshaking ... OK",traceCat);
                    return;
                }

                // A TimeSpan from the settings, which Thread.Sleep accepts directly. The trace
                // shows it in minutes.
                var retriesIntervalMiliSec = Settings.Default.ArchiveAssistantHandshakeRetiesInterval;
                Trace.WriteLine(string.Format("Handshaking ... try agaian after {0} minute(s) ", retriesIntervalMiliSec.TotalMinutes), traceCat);

                System.Threading.Thread.Sleep(retriesIntervalMiliSec);
            }
        }

        private bool CheckPause()
        {
            var pauseFound = false;

            // A pause in the import settings pauses the manager and reports the Paused status.
            // Without one, the pause timer is stopped so an earlier pause does not resume work
            // later.
            if (initializationData.ImportSettings.PauseEnabled)
            {
                AAManager.Pause();

                StatusCoordinator.Instance.UpdateStatus(User.ArchiveStatus.Paused);
                pauseFound = true;

            }
            else
            {
                AAManager.StopPauseTimer();
            }
            return pauseFound;
        }

        /// <summary>
        /// Fills the shared credential fields for the chosen mode. Windows mode sends no username
        /// or password, while Forms mode requires both and sets ForceForms.
        /// </summary>
        private void UpdateCredentials(Credentials credentials)
        {
            if (useWindowsAuthentication)
            {
                credentials.Username = null;
                credentials.Password = null;
                credentials.ForceForms = false;
            }
            else
            {
                string username = ArchivingCoordinator.ArchiveSettings.FormsUsername;
                // The stored secure password is turned into a plain string with ToUnsecureString
                // so it can be assigned to the credentials.
                string password = ArchivingCoordinator.ArchiveSettings.FormsPassword.ToUnsecureString();
                // Whitespace-only values count as empty. The exception comes out of the handshake
                // lambda and reaches the retry loop like any service error.
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    throw new FormsCredentialsEmptyException();
                }

                credentials.Username = username;
                credentials.Password = password;
                credentials.ForceForms = true;
            }
        }

        private string GetServiceEndpointAddress()
        {
            var serverAddress = ArchivingCoordinator.ArchiveSettings.ServerAddress;
            // Reads the current field, so the result depends on whether
            // DetermineAuthenticationMode has already chosen Windows.
            var useWindowsAuthentication = this.useWindowsAuthentication;
            string serviceEndpointAddress = ClientFactory.ResolveServiceEndpointAddress(serverAddress, useWindowsAuthentication);
            return serviceEndpointAddress;
        }

        private void UsingClient(IOwnerDialog ownerDialog, Action<IArchiveAssistant> action)
        {
            // ReturnTrue adapts the action into a function, so void calls share the generic retry
            // loop and its result is thrown away.
            UsingClient<bool>(ownerDialog, action.ReturnTrue());
        }

        /// <summary>
        /// Same adapter for calls that need only the version-check interface.
        /// </summary>
        private void UsingClient(IOwnerDialog ownerDialog, Action<ICheckVersion> action)
        {
            UsingClient<bool>(ownerDialog, action.ReturnTrue());
        }

        private TResult UsingClient<TResult>(IOwnerDialog ownerDialog, Func<IArchiveAssistant, TResult> function)
        {
            // Loops only while ReinitializeBounded agrees to retry. Each retry runs the whole
            // function again on a freshly initialized session.
            while (true)
            {
                try
                {
                    // The recycler supplies the client and runs the function. Its exceptions fall
                    // into the handler below.
                    return ClientRecycler.UsingClient(function);
                }
                catch (Exception exception)
                {
                    // Show no error when exception is ArchiveAssistantDisabled
                    if (exception is ServiceFaultException && ((ServiceFaultException)exception).FaultCode == "ArchiveAssistantDisabled")
                    {
                        Trace.WriteLine("Warning: " + exception, traceCat);
                    }
                    else
                    {
                        Trace.WriteLine("Error: " + exception, traceCat);
                    }
                    

                    // A true result means the session was rebuilt, so the call is repeated. If the
                    // reinitialization itself throws, that exception leaves here in place of the
                    // original one.
                    if (ReinitializeBounded(exception))
                    {
                        continue;
                    }

                    // A bare throw keeps the original stack trace when no retry is allowed.
                    throw;
                }
            }
        }

        /// <summary>
        /// Same retry loop as above, for calls that take the version-check interface.
        /// </summary>
        private TResult UsingClient<TResult>(IOwnerDialog ownerDialog, Func<ICheckVersion, TResult> function)
        {
            while (true)
            {
                try
                {
                    // Failures here go through the same reinitialization decision as archive
                    // calls.
                    return ClientRecycler.UsingClient(function);
                }
                catch (Exception exception)
                {
                    // Show no error when exception is ArchiveAssistantDisabled
                    if (exception is ServiceFaultException && ((ServiceFaultException)exception).FaultCode == "ArchiveAssistantDisabled")
                    {
                        Trace.WriteLine("Warning: " + exception, traceCat);
                    }
                    else
                    {
                        Trace.WriteLine("Error: " + exception, traceCat);
                    }

                    if (ReinitializeBounded(exception))
                    {
                        continue;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Decides under the lock whether to retry and, if so, reinitializes synchronously. The
        /// lock is held from the decision through the rebuild, so concurrent failures rebuild one
        /// after another.
        /// </summary>
        private bool ReinitializeBounded(Exception exception)
        {
            lock (initializationLock)
            {
                // Cleared first so other threads cannot take the fast path while re-initialization
                // is pending; whether it was set still decides on a connection failure.
                bool wasInitialized = isInitialized;
                isInitialized = false;

                // Saved so that nested calls, when Initialize fails again inside this one, restore
                // the outer state instead of clearing it too early.
                bool former_isReinitializing = isReinitializing;
                bool former_forceFormsAuthentication = forceFormsAuthentication;

                try
                {
                    bool forceFormsAuthentication;
                    if (ShouldReinitialize(exception, wasInitialized, out forceFormsAuthentication))
                    {
                        isReinitializing = true;
                        // OR keeps Forms forced if an outer level already forced it. The finally
                        // block then puts back the prior value, so the forcing lasts only as long
                        // as this reinitialization.
                        this.forceFormsAuthentication |= forceFormsAuthentication;
                        // The call is nested: a failure inside it comes back through UsingClient
                        // into this method. There isReinitializing is true, so the counters keep
                        // growing until a cap declines.
                        Initialize(true, null); // Cannot pass ownerDialog because this may run during UsingClient which is on a worker thread.
                        return true;
                    }
                }
                finally
                {
                    isReinitializing = former_isReinitializing;
                    this.forceFormsAuthentication = former_forceFormsAuthentication;
                }
            }

            // Reached only when the retry is declined. isInitialized stays false, so the next
            // public call runs a full initialization.
            return false;
        }

        private bool ShouldReinitialize(Exception exception, bool wasInitialized, out bool forceFormsAuthentication)
        {
            Trace.WriteLine("Determining whether to reinitialize client proxy following exception...", traceCat);

            // A top-level failure starts a new chain from zero. Failures during a nested
            // reinitialization keep counting.
            if (!isReinitializing)
            {
                Trace.WriteLine("Resetting reinitilization count...", traceCat);
                ResetReinitializationCounts();
            }

            forceFormsAuthentication = false;

            // Applies only when Forms is allowed. The first such failure in a chain retries with
            // Forms forced, and the second, at a count of 2 against a cap of 1, declines.
            if (exception is ServiceAuthorizationException && ArchivingCoordinator.ArchiveSettings.AllowFormsAuthentication)
            {
                if (++reinitializationsForServiceAuthorizationException <= MaxReinitializationsForServiceAuthorizationException)
                {
                    Trace.WriteLine(string.Format("Reinitializing following {0}, forcing Forms Authentication.", typeof(ServiceAuthorizationException).Name), traceCat);
                    forceFormsAuthentication = true;
                    return true;
                }
            }

            // Retried only if the proxy had been initialized before the failure. A connection
            // error during first initialization or inside a reinitialization is rethrown, and
            // authorization exceptions are kept out of this branch.
            if (exception is ServiceConnectException && !(exception is ServiceAuthorizationException) && wasInitialized)
            {
                if (++reinitializationsForServiceConnectException <= MaxReinitializationsForServiceConnectException)
                {
                    Trace.WriteLine(string.Format("Reinitializing following {0}.", typeof(ServiceConnectException).Name), traceCat);
                    return true;
                }
            }

            // One retry without changing the mode. DetermineAuthenticationMode then asks the
            // service again which mode to use.
            if (exception is ServiceFaultException && ((ServiceFaultException)exception).FaultCode == "WindowsAuthenticationFailure")
            {
                if (++reinitializationsForWindowsAuthenticationFailure <= MaxReinitializationsForWindowsAuthenticationFailure)
                {
                    Trace.WriteLine(string.Format("Reinitializing following {0}.", "WindowsAuthenticationFailure"), traceCat);
                    return true;
                }
            }

            // Allow reinitialization when token is invalid
            if (exception is ServiceFaultException && ((ServiceFaultException)exception).FaultCode == "InvalidToken")
            {
                // Up to three token refreshes per chain. The fourth InvalidToken in a row brings
                // the count to 4, which is over the cap of 3, so it is declined.
                if (++reinitializationsForInvalidToken <= MaxReinitializationsForInvalidToken)
                {
                    Trace.WriteLine(string.Format("Reinitializing following {0}.", "InvalidToken"), traceCat);
                    return true;
                }
            }

            // Allow reinitialization when settings id mismatch exception is thrown
            if (exception is ServiceFaultException && ((ServiceFaultException)exception).FaultCode == "ArchiveAssistantSettingsIdMismatch")
            {
                // Shares the InvalidToken counter, so InvalidToken and settings-mismatch faults
                // together get at most three retries in one chain.
                if (++reinitializationsForInvalidToken <= MaxReinitializationsForInvalidToken)
                {
                    Trace.WriteLine(string.Format("Reinitializing following a change in settings {0}.", "InvalidToken"), traceCat);
                    return true;
                }
            }

            // Any other exception type or fault code, ArchiveAssistantDisabled among them, ends up
            // here and is rethrown by the caller.
            Trace.WriteLine("Reinitialization declined.", traceCat);
            return false;
        }

        /// <summary>
        /// Resets every counter at once, including ones that ShouldReinitialize does not consult.
        /// </summary>
        private void ResetReinitializationCounts()
        {
            reinitializationsForServiceConnectException = 0;
            reinitializationsForServiceAuthorizationException = 0;
            reinitializationsForWindowsAuthenticationFailure = 0;
            reinitializationsForFormsCredentialsEmpty = 0;
            reinitializationsForFormsAuthenticationFailure = 0;
            reinitializationsForInvalidToken = 0;
        }

        /// <summary>
        /// Opens the Forms credentials dialog over the given owner and returns whatever the
        /// dialog's launch reports.
        /// </summary>
        private bool LaunchFormsCredentialsDialog(IOwnerDialog ownerDialog)
        {
            IFormsCredentialsDialog formsCredentialsDialog = ArchivingCoordinator.DialogFactory.CreateFormsCredentialsDialog(ownerDialog);
            return formsCredentialsDialog.LaunchDialog();
        }

        #endregion

        #region Disposal

        public void Dispose()
        {
            Dispose(disposing: true);
            // The managed cleanup has already run, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, or a Dispose followed by the finalizer,
            // harmless.
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The recycler is disposed only on the explicit path. From the finalizer it
                    // may already have been finalized, so it is only set to null.
                    if (ClientRecycler != null)
                    {
                        ClientRecycler.Dispose();
                    }
                }
                
                ClientRecycler = null;

                isDisposed = true;
            }
        }

        ~ClientProxyArchiveAssistant()
        {
            // The finalizer runs with disposing set to false, so only the flag and the reference
            // are cleared.
            Dispose(disposing: false);
        }

        #endregion
    }
}
