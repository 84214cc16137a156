/*
 * Wraps the manual-archiving web service client with lazy initialization and bounded automatic
 * retry. Each public operation first calls Initialize, which under one lock checks the protocol
 * major version, picks Windows or Forms authentication and performs a handshake that stores the
 * initialisation data and a session token, which later calls send. Every service call goes through
 * UsingClient, which runs it through the ClientRecycler and, when an owner dialog is given, asks
 * ReinitializeBounded whether the exception justifies a fresh initialization before retrying.
 * Per-cause counters cap those retries; they reset at each outermost UsingClient call and are
 * shared by the nested calls made while reinitializing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using BradaTro.Hash;
using BradaTro.Utilities;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// Manual-archiving implementation of IClientProxy; SaveUserStatus and ResetReimport throw
	/// NotImplementedException here, so callers must not route archive-assistant operations through
	/// it.
	/// </summary>
	public class ClientProxyManualArchiving : IClientProxy
	{
		// Reinitialization limits.
		private const int MaxReinitializationsForServiceAuthorizationException = 1;
		/// <summary>
		/// Each limit is compared against a counter that is incremented before the check, so a
		/// limit of 1 allows exactly one reinitialization for that cause per top-level operation.
		/// </summary>
		private const int MaxReinitializationsForWindowsAuthenticationFailure = 1;
		private const int MaxReinitializationsForFormsCredentialsEmpty = 1;
		/// <summary>
		/// Forms authentication failures allow three attempts because each one reopens the
		/// credentials dialog, giving the user several chances to correct a typo.
		/// </summary>
		private const int MaxReinitializationsForFormsAuthenticationFailure = 3;
		private const int MaxReinitializationsForInvalidToken = 3;
		// Finer-grained.
		private const int MaxReinitializationsForServiceConnectException = 1;

		#region Fields
		// Miscellaneous.
		private const string traceCat = "Outlook.Addon.ClientProxy";
		/// <summary>
		/// Volatile because Deinitialize clears it without taking initializationLock; every other
		/// read and write happens under the lock.
		/// </summary>
		private volatile Boolean isInitialized = false;
		/// <summary>
		/// Guards initialization state and the retry counters; Monitor locks are reentrant, so
		/// ReinitializeBounded can call Initialize while already holding it.
		/// </summary>
		private readonly object initializationLock = new object();
		private Boolean isDisposed = false;
		// Setting properties.
		private Boolean forceFormsAuthentication = false;
		/// <summary>
		/// Chosen by DetermineAuthenticationMode; it also decides which endpoint
		/// GetServiceEndpointAddress resolves and which credentials UpdateCredentials fills in.
		/// </summary>
		private Boolean useWindowsAuthentication = false;
		private String serviceEndpointAddress;
		// Optionally acquired from service by PerformHandshaking.
		private InitialisationData initializationData;
		/// <summary>
		/// Null until the first successful handshake; the archiving methods send it with every
		/// call, and each reinitialization replaces it with the newly issued token.
		/// </summary>
		private Tokenized token = null;
		// Mutable fields.
		private Boolean isReinitializing;
		// Reinitialization counts.
		private int reinitializationsForServiceConnectException;
		/// <summary>
		/// One counter per retry cause, matched to the Max constants above; all are cleared
		/// together by ResetReinitializationCounts.
		/// </summary>
		private int reinitializationsForServiceAuthorizationException;
		private int reinitializationsForWindowsAuthenticationFailure;
		private int reinitializationsForFormsCredentialsEmpty;
		private int reinitializationsForFormsAuthenticationFailure;
		private int reinitializationsForInvalidToken;
		#endregion

		#region Protected properties
		/// <summary>
		/// Source of settings, the client factory, the mailbox manager and the dialog factory used
		/// throughout initialization.
		/// </summary>
		private ArchivingCoordinator ArchivingCoordinator
		{ get; set; }
		private IClientFactory ClientFactory
		{ get { return this.ArchivingCoordinator.ClientFactory; } }
		#endregion

		#region Public properties
		public string ServiceEndpointAddress
		{ get { return this.serviceEndpointAddress; } }
		/// <summary>
		/// Runs each service call; it is disposed and set to null by Dispose.
		/// </summary>
		private ClientRecycler ClientRecycler
		{ get; set; }
		#endregion

		#region Constructors

		public ClientProxyManualArchiving(ArchivingCoordinator archivingCoordinator)
		{
			this.ArchivingCoordinator = archivingCoordinator;
			this.ClientRecycler = new ClientRecycler(archivingCoordinator);
		}

		#endregion

		#region Public methods
		#region Initialization

		/// <summary>
		/// Initializes this instance by creating a client, checking the protocol version, and querying the service for its status.
		/// </summary>
		/// <returns>
		/// Initialization information acquired from the service.
		/// </returns>
		public InitialisationData Initialize(IOwnerDialog ownerDialog)
		{
			// Passing false reuses the existing state when already initialized, so repeated public
			// calls cost only a lock and a flag check.
			return this.Initialize(false, ownerDialog);
		}

		#endregion

		#region Archiving methods

		/// <summary>
		/// Tests connection the service.
		/// </summary>
		public void TestConnection(IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine("Testing connection.", traceCat);
			// Upload empty collection of email data in order to test complex type structures passed to and returned by service.
			this.UsingClient(ownerDialog, client => client.UploadEmails(new EmailData[0], this.token));
		}

		/// <summary>
		/// Batch hashes the specified email headers.
		/// </summary>
		public NotUploadedEmail[] HashArchive(ICollection<HashData> hashes, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Checking hashes for {0:N0} messages against archive.", hashes.Count), traceCat);
			// The token field is read inside the lambda when it runs, so a retry after
			// reinitialization sends the new token, not the one current before the failure.
			var result = this.UsingClient(ownerDialog, client => client.HashArchive(hashes.AsArray(), this.token));
			Trace.WriteLine(String.Format("Hashes for {0:N0} messages not matched.", result.Length), traceCat);
			return result;
		}

		public ReturnResult UploadEmailChunk(byte[] chunkData, int partNumber, ref string chunkSequenceID, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			// A ref parameter cannot be captured by a lambda, so the value is copied into a local
			// that the lambda can pass by ref to the service.
			string chunkSequenceIDInner = chunkSequenceID;
			try
			{
				Trace.WriteLine(String.Format("Uploading email chunk part {0:N0} for sequence \"{1}\" having {2:N0} bytes.", partNumber,
					chunkSequenceIDInner ?? "<null>", chunkData.Length), traceCat);
				var result = this.UsingClient(ownerDialog, client =>
					client.UploadEmailChunk(chunkData, partNumber, ref chunkSequenceIDInner, this.token));
				Trace.WriteLine(String.Format("Return code: {0}; return message: \"{1}\"; sequence: \"{2}\".", result.ReturnCode,
					result.ReturnMsg ?? "<null>", chunkSequenceIDInner ?? "<null>"), traceCat);
				return result;
			}
			finally
			{
				// Runs even when the upload throws, so the caller always sees the last sequence ID
				// the service assigned, including one set during a retried attempt.
				chunkSequenceID = chunkSequenceIDInner;
			}
		}

		/// <summary>
		/// Uploads the specified emails.
		/// </summary>
		/// <returns>
		/// List of emails failed to upload.
		/// </returns>
		public NotUploadedEmail[] UploadEmails(ICollection<EmailData> emails, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Uploading content for {0:N0} messages to archive.", emails.Count), traceCat);
			var result = this.UsingClient(ownerDialog, client => client.UploadEmails(emails.AsArray(), this.token));
			Trace.WriteLine(String.Format("Content for {0:N0} messages not uploaded.", result.Length), traceCat);
			return result;
		}

		/// <summary>
		/// Tries to get all allowed mailboxes. May return false if search mode is off; this does not generate a dialog warning.
		/// </summary>
		public bool TryGetAllAllowedMailboxes(out IList<Mailbox> mailboxes, IOwnerDialog ownerDialog)
		{
			try
			{
				mailboxes = this.GetAllAllowedMailboxes(ownerDialog);
				return true;
			}
			catch (ServiceFaultException ex)
			{
				// Only the SearchModeError fault becomes a false return; every other fault and
				// exception type propagates unchanged.
				if (ex.FaultCode == "SearchModeError")
				{
					mailboxes = null;
					return false;
				}
				throw;
			}
		}

		/// <summary>
		/// Get a list of all allowed mailboxes out of the data source.
		/// </summary>
		/// <returns>
		/// List of allowed user mailboxes.
		/// </returns>
		public Mailbox[] GetAllAllowedMailboxes(IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Getting all allowed mailboxes."), traceCat);
			var result = this.UsingClient(ownerDialog, client => client.GetAllAllowedMailboxes(this.token));
			Trace.WriteLine(
				String.Format("Retrieved {0:N0} mailboxes.", result.Length),
				traceCat);
			return result;
		}

		/// <summary>
		/// Searches for allowed mailboxes by specified search text.
		/// </summary>
		public Mailbox[] SearchAllowedMailboxes(String searchText, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Searching allowed mailboxes \"{0}\".", searchText), traceCat);
			var result = this.UsingClient(ownerDialog, client => client.SearchAllowedMailboxes(searchText, this.token));
			Trace.WriteLine(
				String.Format("Retrieved {0:N0} mailboxes.", result.Length),
				traceCat);
			return result;
		}

		/// <summary>
		/// Returns the mailbox referred to by the email address, or null if no such mailbox exists.
		/// </summary>
		public Mailbox SearchUserMailboxFromEmail(String emailAddress, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Searching user mailbox from email \"{0}\".", emailAddress), traceCat);
			var result = this.UsingClient(ownerDialog, client => client.SearchUserMailboxFromEmail(emailAddress, this.token));
			// A null result is a valid answer meaning no mailbox matches the address, not a
			// failure.
			if (result != null)
			{
				Trace.WriteLine(String.Format("Retrieved mailbox having GUID \"{0}\".",
					result.MailboxID ?? "<null>"), traceCat);
			}
			else
			{
				Trace.WriteLine(String.Format("Retrieved no mailbox."), traceCat);
			}
			return result;
		}

		/// <summary>
		/// Return the folder structure for a mailbox.
		/// </summary>
		public MailboxRootFolder GetFolderStructureForMailbox(String mailboxGuid, IOwnerDialog ownerDialog)
		{
			this.Initialize(ownerDialog);
			Trace.WriteLine(String.Format("Getting folder structure for mailbox \"{0}\".", mailboxGuid), traceCat);
			var result = this.UsingClient(ownerDialog, client => client.GetFolderStructureForMailbox(mailboxGuid, this.token));
			Trace.WriteLine(String.Format("Retrieved folder structure."), traceCat);
			return result;
		}

		public bool SaveUserStatus(User user, IOwnerDialog ownerDialog)
		{
			throw new NotImplementedException("Archive assistant SaveUserStatus was tried to be accessed through manual archiving");
		}

		public void ResetReimport(IOwnerDialog ownerDialog)
		{
			throw new NotImplementedException("Archive assistant ResetReimport was tried to be accessed through manual archiving");
		}
		#endregion
		#endregion

		#region Protected methods

		public void Deinitialize()
		{
			// Forces the next public call to run the whole initialization again; the current token
			// and settings are kept until then.
			this.isInitialized = false;
		}
        
		private InitialisationData Initialize(Boolean reinitialize, IOwnerDialog ownerDialog)
		{
			lock (this.initializationLock)
			{
				// Checked under the lock so no initialization can start after Dispose has run.
				if (this.isDisposed)
					throw new ObjectDisposedException(this.GetType().FullName);
				if (reinitialize)
				{
					this.isInitialized = false;
				}
				if (!this.isInitialized)
				{
					Trace.WriteLine(String.Format("Initializing client proxy..."), traceCat);
					// Cached mailboxes are cleared because the new session may belong to another
					// user or server.
					this.ArchivingCoordinator.MailboxManager.Clear();
					// Reset first so the endpoint resolved on the next line is the non-Windows
					// one; DetermineAuthenticationMode resolves it again once the mode is known.
					this.useWindowsAuthentication = false;
					this.serviceEndpointAddress = this.GetServiceEndpointAddress();
					// The order matters: the version check needs only an endpoint, the
					// authentication mode must be known before Handshake builds credentials, and
					// isInitialized is set only after all three succeed, so any exception leaves
					// the proxy uninitialized.
					this.CheckProtocolVersion(ownerDialog);
					this.DetermineAuthenticationMode(ownerDialog);
					this.Handshake(ownerDialog);
					this.isInitialized = true;
					Trace.WriteLine(String.Format("Initialized client proxy."), traceCat);

				}
				// After any (re-)initialization.
				return this.initializationData;
			}
		}

		internal void CheckProtocolVersion(IOwnerDialog ownerDialog)
		{
			// Example: addon 2.3 against service 2.9 passes, while addon 2.3 against service 3.0
			// throws ServiceProtocolVersionException.
			Version addonProtocolVersion = this.GetAddonProtocolVersion();
			Version serviceProtocolVersion = this.GetServiceProtocolVersion(ownerDialog);
			// Check only major version.
			if (addonProtocolVersion.Major != serviceProtocolVersion.Major)
			{
				throw new ServiceProtocolVersionException(addonProtocolVersion, serviceProtocolVersion);
			}
		}

		/// <exception cref="ApplicationException">If retrieved addon protocol version is invalid.</exception>
		private Version GetAddonProtocolVersion()
		{
			String addonProtocolVersionString = Properties.Settings.Default.AddonProtocolVersion;
			Trace.WriteLine(String.Format("Addon protocol version: {0}.", addonProtocolVersionString), traceCat);
			try
			{
				return Version.Parse(addonProtocolVersionString);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Addon protocol version number could not be parsed.", ex);
			}
		}

		/// <exception cref="ServiceResultException">If retrieved service protocol version number is null or invalid.</exception>
		internal Version GetServiceProtocolVersion(IOwnerDialog ownerDialog)
		{
			// Uses the version-check client type, which needs no authentication, so the check
			// works before any credentials exist.
			return this.UsingClient(ownerDialog, (ICheckVersion client) =>
			{
				String serviceProtocolVersionString = client.GetVersionNumber();
				if (serviceProtocolVersionString == null)
				{
					throw new ServiceResultException("Protocol version number was returned as null by the service.");
				}
				Trace.WriteLine(String.Format("Service protocol version: {0}.",
					serviceProtocolVersionString), traceCat);
				try
				{
					return Version.Parse(serviceProtocolVersionString);
				}
				catch (Exception ex)
				{
					throw new ServiceResultException("Service protocol version number could not be parsed.", ex);
				}
			});
		}

		internal void CheckManualArchivingEnabled(IOwnerDialog ownerDialog)
		{
			// Throws ManualArchivingDisabledException when the service reports manual archiving as
			// switched off.
			this.UsingClient(ownerDialog, (IManualArchive client) =>
			{
				if (!client.IsManualArchivingEnabled())
				{
					throw new ManualArchivingDisabledException();
				}
			});
		}

		/// <exception cref="AuthenticationModeNoneAllowedException">If no authentication mode is allowed by configuration.</exception>
		/// <exception cref="AuthenticationModeException">If no valid authentication mode could be determined</exception>
		internal void DetermineAuthenticationMode(IOwnerDialog ownerDialog)
		{
			var archiveSettings = this.ArchivingCoordinator.ArchiveSettings;
			// Copied into a local before the lambda runs, so the decision uses the value set by
			// ReinitializeBounded even if the field is restored afterwards.
			Boolean forceFormsAuthentication = this.forceFormsAuthentication;
			if (!archiveSettings.AllowWindowsAuthentication && !archiveSettings.AllowFormsAuthentication)
			{
				throw new AuthenticationModeNoneAllowedException();
			}
			this.UsingClient(ownerDialog, (IManualArchive client) =>
				{
					Boolean authenticationTypeWindows = client.IsAuthenticationTypeWindows();
					String authenticationType = authenticationTypeWindows ? "Windows" : "Forms";
					Trace.WriteLine(String.Format("Service authentication mode: {0}.",
						authenticationType), traceCat);
					// Windows authentication is used only when both the settings and the service
					// allow it and Forms is not being forced; otherwise Forms is used if the
					// settings permit it, and with neither available AuthenticationModeException
					// is thrown.
					if (archiveSettings.AllowWindowsAuthentication && authenticationTypeWindows && !forceFormsAuthentication)
					{
						this.useWindowsAuthentication = true;
					}
					else if (archiveSettings.AllowFormsAuthentication)
					{
						this.useWindowsAuthentication = false;
					}
					else
					{
						throw new AuthenticationModeException();
					}
					// The endpoint is resolved again because it depends on the authentication mode
					// just chosen.
					this.serviceEndpointAddress = this.GetServiceEndpointAddress();
				});
		}

		/// <exception cref="ServiceResultException">If initialisation data returned by the service is null.</exception>
		/// <exception cref="LicenseExpiredException">If the license has expired.</exception>
		internal void Handshake(IOwnerDialog ownerDialog)
		{
			this.UsingClient(ownerDialog, (IManualArchive client) =>
				{
					Credentials serviceCredentials = new Credentials();
					// Throws FormsCredentialsEmptyException in Forms mode when either value is
					// blank, which ShouldReinitialize answers by opening the credentials dialog.
					this.UpdateCredentials(serviceCredentials);
					var result = client.PerformHandShaking(serviceCredentials);
					if (result == null)
					{
						throw new ServiceResultException("Initialisation data was returned as null by the service.");
					}
					if (result.LicensingExpired)
					{
						throw new LicenseExpiredException();
					}
					Mailbox currentUserMailbox = result.CurrentUserMailbox;
					// A mailbox with no email address is rejected, but a null mailbox passes this
					// check and is handed straight to ValidateMailbox.
					if (currentUserMailbox != null && String.IsNullOrEmpty(currentUserMailbox.MailboxEmail))
					{
						throw new CurrentUserNoMailboxException(currentUserMailbox);
					}
					MailboxManager.ValidateMailbox(currentUserMailbox);
					// The token is also a Credentials object, so the same credentials are sent
					// along with the token on later calls.
					var newToken = new Tokenized { TokenID = result.TokenID };
					this.UpdateCredentials(newToken);
					// Both fields are assigned only after every check has passed, so a failed
					// handshake leaves the earlier data and token in place.
					this.initializationData = result;
					this.token = newToken;
				});
		}

		/// <exception cref="FormsCredentialsEmptyException">If the forms username or password is empty.</exception>
		private void UpdateCredentials(Credentials credentials)
		{
			if (this.useWindowsAuthentication)
			{
				// In Windows mode no username or password is sent; the service is expected to
				// identify the user from the Windows identity.
				credentials.Username = null;
				credentials.Password = null;
				credentials.ForceForms = false;
			}
			else
			{
				String username = this.ArchivingCoordinator.ArchiveSettings.FormsUsername;
				// The password is kept as a secure string in the settings and is converted to
				// plain text only here, just before it is sent.
				String password = this.ArchivingCoordinator.ArchiveSettings.FormsPassword.ToUnsecureString();
				if (String.IsNullOrWhiteSpace(username) || String.IsNullOrWhiteSpace(password))
				{
					throw new FormsCredentialsEmptyException();
				}
				credentials.Username = username;
				credentials.Password = password;
				credentials.ForceForms = true;
			}
		}

		/// <exception cref="ArgumentException">
		/// If resolved url has an invalid format.
		/// </exception>
		/// <exception cref="ArgumentNullException">If server address not configured, or if a valid endpoint configuration could not be found.</exception>
		/// <exception cref="ConfigurationErrorsException">
		/// If invalid endpoint configuration found.
		/// </exception>
		private String GetServiceEndpointAddress()
		{
			String serverAddress = this.ArchivingCoordinator.ArchiveSettings.ServerAddress;
			Boolean useWindowsAuthentication = this.useWindowsAuthentication;
			// The factory resolves a different address for Windows and for Forms authentication,
			// so this result depends on useWindowsAuthentication at the time of the call.
			String result = this.ClientFactory.ResolveServiceEndpointAddress(serverAddress, useWindowsAuthentication);
			return result;
		}

		private void UsingClient(IOwnerDialog ownerDialog, Action<IManualArchive> action)
		{
			// Turns the action into a function returning true so that void calls share the typed
			// retry loop.
			this.UsingClient(ownerDialog, action.ReturnTrue());
		}

		private void UsingClient(IOwnerDialog ownerDialog, Action<ICheckVersion> action)
		{
			this.UsingClient(ownerDialog, action.ReturnTrue());
		}

		private TResult UsingClient<TResult>(IOwnerDialog ownerDialog, Func<IManualArchive, TResult> function)
		{
			lock (this.initializationLock)
			{
				// Only an outermost call resets the counters; calls made inside
				// ReinitializeBounded find isReinitializing set and keep the running counts.
				if (!this.isReinitializing)
					this.ResetReinitializationCounts();
			}
			// Loops until the call succeeds or ReinitializeBounded declines; the per-cause limits
			// guarantee the loop ends.
			for (; ;)
			{
				try
				{
					return this.ClientRecycler.UsingClient(function);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: " + ex, traceCat);
					// With a null owner dialog no reinitialization is attempted and the first
					// exception propagates.
					if (ownerDialog != null && this.ReinitializeBounded(ex, ownerDialog))
					{
						continue;
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Same retry loop as the IManualArchive overload, here for the version-check client used
		/// by GetServiceProtocolVersion.
		/// </summary>
		private TResult UsingClient<TResult>(IOwnerDialog ownerDialog, Func<ICheckVersion, TResult> function)
		{
			lock (this.initializationLock)
			{
				if (!this.isReinitializing)
					this.ResetReinitializationCounts();
			}
			for (; ; )
			{
				try
				{
					return this.ClientRecycler.UsingClient(function);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: " + ex, traceCat);
					if (ownerDialog != null && this.ReinitializeBounded(ex, ownerDialog))
					{
						continue;
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Reinitialises following the specified exception, if allowed to do so and the limit has not been hit, returning true; otherwise silently returns false.
		/// </summary>
		private Boolean ReinitializeBounded(Exception exception, IOwnerDialog ownerDialog)
		{
			lock (this.initializationLock)
			{
				Boolean wasInitialized = this.isInitialized;
				// Cleared before deciding, so even a declined retry makes the next public call
				// initialize from scratch.
				this.isInitialized = false;

				Boolean isReinitializingOriginal = this.isReinitializing;
				Boolean forceFormsAuthenticationOriginal = this.forceFormsAuthentication;
				try
				{
					Boolean refreshFormsAuthentication;
					if (this.ShouldReinitialize(exception, wasInitialized, out refreshFormsAuthentication, ownerDialog))
					{
						// While this flag is set, nested calls to UsingClient skip
						// resetting the counters. The per-cause limits therefore hold across a
						// whole chain of nested retries and are not restarted at each level.
						this.isReinitializing = true;
						// The OR keeps Forms forced if an outer reinitialization already set it;
						// the finally block undoes this after the attempt, but the Forms mode
						// chosen by that initialization stays in effect until the next one.
						this.forceFormsAuthentication |= refreshFormsAuthentication;
						// Runs the full initialization sequence, whose own UsingClient calls may
						// fail and recurse back into this method under the shared counters.
						this.Initialize(true, ownerDialog);
						return true;
					}
					else
					{
						return false;
					}
				}
				finally
				{
					// Restored even when Initialize throws, so an outer level sees its own flag
					// values again and the exception can continue up the stack.
					this.isReinitializing = isReinitializingOriginal;
					this.forceFormsAuthentication = forceFormsAuthenticationOriginal;
				}
			}
		}

		private Boolean ShouldReinitialize(Exception exception, Boolean wasInitialized, out Boolean forceFormsAuthentication, IOwnerDialog ownerDialog)
		{
			Trace.WriteLine("Determining whether to reinitialize client proxy following exception...", traceCat);
			// Counters restart only when an outermost UsingClient call begins. Each new top-level
			// operation gets the full retry allowance again, and its own retries share it.
			forceFormsAuthentication = false;

			// ServiceAuthorizationException: Try force falling back to Forms Authentication.
			// Note: ServiceConnectException is base of ServiceAuthorizationException.
			if (exception is ServiceAuthorizationException
				&& this.ArchivingCoordinator.ArchiveSettings.AllowFormsAuthentication)
			{
				// Applies only when Forms authentication is allowed; otherwise this exception
				// matches no later rule, since the connect rule excludes it, and retrying is
				// declined.
				if (++this.reinitializationsForServiceAuthorizationException <= MaxReinitializationsForServiceAuthorizationException)
				{
					Trace.WriteLine(
						String.Format("Reinitializing following {0}, forcing Forms Authentication.",
							typeof (ServiceAuthorizationException).Name),
						traceCat);
					forceFormsAuthentication = true;
					return true;
				}
			}

			// ServiceConnectException. Service may be down temporarily.
			if (exception is ServiceConnectException && !(exception is ServiceAuthorizationException) && wasInitialized)
			{
				if (++this.reinitializationsForServiceConnectException <= MaxReinitializationsForServiceConnectException)
				{
					Trace.WriteLine(
					String.Format("Reinitializing following {0}.", typeof(ServiceConnectException).Name), traceCat);
					return true;
				}
			}

			// Windows Authentication failure.
			var faultException = exception as ServiceFaultException;
			if (faultException != null && faultException.FaultCode == "WindowsAuthenticationFailure")
			{
				if (++this.reinitializationsForWindowsAuthenticationFailure <= MaxReinitializationsForWindowsAuthenticationFailure)
				{
					Trace.WriteLine(String.Format("Reinitializing following {0}.", "WindowsAuthenticationFailure"), traceCat);
					return true;
				}
			}

			// Forms empty credentials: Try launch Forms Credentials dialog to prompt user.
			if (exception is FormsCredentialsEmptyException)
			{
				// Returns whatever the dialog returns, so a cancelled dialog declines the retry,
				// while the counter has already been spent.
				if (++this.reinitializationsForFormsCredentialsEmpty <= MaxReinitializationsForFormsCredentialsEmpty)
				{
					Trace.WriteLine(
					String.Format("Reinitializing following {0} if user affirms Forms Credentials dialog.",
						typeof(FormsCredentialsEmptyException).Name), traceCat);
					return this.LaunchFormsCredentialsDialog(ownerDialog);
				}
			}

			// Forms Authentication failure: Try launch Forms Credentials dialog to prompt user.
			if (faultException != null && faultException.FaultCode == "FormsAuthenticationFailure")
			{
				// Example: the fourth failed Forms login in one operation raises the counter to 4,
				// which exceeds 3, so no dialog opens and control falls through to the decline
				// below.
				if (++this.reinitializationsForFormsAuthenticationFailure <= MaxReinitializationsForFormsAuthenticationFailure)
				{
					Trace.WriteLine(String.Format("Reinitializing following {0} if user affirms Forms Credentials dialog.", "FormsAuthenticationFailure"), traceCat);
					return this.LaunchFormsCredentialsDialog(ownerDialog);
				}
			}
			// An expired or rejected token gets a new handshake and therefore a new token, up to
			// three times.
			if (faultException != null && faultException.FaultCode == "InvalidToken")
			{
				if (++this.reinitializationsForInvalidToken <= MaxReinitializationsForInvalidToken)
				{
					Trace.WriteLine(String.Format("Reinitializing following {0}.", "InvalidToken"), traceCat);
					return true;
				}
			}
			// Also reached when a matching counter is already over its limit, because the
			// increment happens before each comparison.
			Trace.WriteLine("Reinitialization declined.", traceCat);
			return false;
		}

		/// <summary>
		/// Called only at the start of an outermost UsingClient call, so a whole operation,
		/// including its nested retries, shares one allowance per cause.
		/// </summary>
		private void ResetReinitializationCounts()
		{
			this.reinitializationsForServiceConnectException = 0;
			this.reinitializationsForServiceAuthorizationException = 0;
			this.reinitializationsForWindowsAuthenticationFailure = 0;
			this.reinitializationsForFormsCredentialsEmpty = 0;
			this.reinitializationsForFormsAuthenticationFailure = 0;
			this.reinitializationsForInvalidToken = 0;
		}

		/// <summary>
		/// Launches the forms credentials dialog modally.
		/// </summary>
		/// <returns>True iff user has affirmed the dialog's OK button.</returns>
		private Boolean LaunchFormsCredentialsDialog(IOwnerDialog ownerDialog)
		{
			// The dialog is expected to store the entered credentials in ArchiveSettings, where
			// UpdateCredentials reads them during the reinitialization that follows.
			IFormsCredentialsDialog dialog = this.ArchivingCoordinator.DialogFactory.CreateFormsCredentialsDialog(ownerDialog);
			Boolean result = dialog.LaunchDialog();
			return result;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Suppressing finalization is correct here because the recycler has already been
			// released.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			if (!this.isDisposed)
			{
				if (disposing)
				{
					// Managed cleanup runs only from Dispose; during finalization the recycler may
					// already have been finalized, so it is only dropped.
					if (this.ClientRecycler != null)
					{
						this.ClientRecycler.Dispose();
					}
				}
				this.ClientRecycler = null;
				// Once set, any later Initialize throws ObjectDisposedException.
				this.isDisposed = true;
			}
		}

		~ClientProxyManualArchiving()
		{
			// The finalizer passes false, so only the recycler reference is cleared.
			this.Dispose(false);
		}
		#endregion
	}
}
