/*
 * Loads, edits and saves the add-on's archive settings, which are kept in the application settings
 * store with a server address that may come from policy. Load first lets a new installer stamp in
 * the registry overwrite the stored custom address, then reads every value into a new instance,
 * decrypting the forms password. Save writes the editable values back, encrypting the password,
 * and CopyTo and Clone move values between instances. The password is encrypted for the current
 * Windows user with a fixed entropy, so only that user on that machine can read it back.
 */
namespace BradaTro.Outlook.Addon.Core
{
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;

	using BradaTro.Outlook.Addon.Core.Properties;

	/// <summary>
	/// Instances come only from Load or Clone, because the constructor is private.
	/// </summary>
	public class ArchiveSettings : INotifyPropertyChanged
	{
		#region Entropy 

		private const string FormsPasswordEntropyString = "<FORMS_PASSWORD_ENTROPY_HEX>";

		/// <summary>
		/// The hex entropy is converted to bytes on first use and cached; EncryptPassword and
		/// DecryptPassword must use the same bytes or Unprotect fails.
		/// </summary>
		private static readonly Lazy<byte[]> formsPasswordEntropyData = new Lazy<byte[]>(
			() => ConvertHelper.FromHexadecimal(ArchiveSettings.FormsPasswordEntropyString));

		private static byte[] FormsPasswordEntropyData
		{
			get { return ArchiveSettings.formsPasswordEntropyData.Value; }
		}

		#endregion

		private string serverAddressGpo;
		private string serverAddressCustom;
		private bool useServerAddressGpo;
		private bool ignoreSslPolicyErrors;
		private LocalDeletionPolicy localDeletionPolicyCalendar;
		private LocalDeletionPolicy localDeletionPolicyEmails;
		private int localDeleteAfterDaysCalendar;
		private int localDeleteAfterDaysEmail;
		private bool localDeletionApplyRetroactively;
		private bool allowWindowsAuthentication;
		private bool allowFormsAuthentication;
		private string formsUsername;
		private SecureString formsPassword;
		private bool autoRetryArchivingOperationOnError;
		private bool autoCloseProgressDialogOnCompletion;

		#region Public readonly properties

		/// <summary>
		/// Not written by Save: it is read from the registry again on every Load.
		/// </summary>
		public string ServerAddressGpo
		{
			get { return this.serverAddressGpo; }
			private set { this.serverAddressGpo = value; }
		}

		#endregion

		#region Public read-write properties

		public string ServerAddressCustom
		{
			get { return this.serverAddressCustom; }
			// Editable setters pass through ChangePropertyNotify with the PropertyChanged event,
			// so bound views are notified. In Load's object initializer the event has no
			// subscribers yet.
			set { this.ChangePropertyNotify(ref this.serverAddressCustom, value, () => this.ServerAddressCustom, this.PropertyChanged); }
		}

		public bool UseServerAddressGpo
		{
			get { return this.useServerAddressGpo; }
			set { this.ChangePropertyNotify(ref this.useServerAddressGpo, value, () => this.UseServerAddressGpo, this.PropertyChanged); }
		}

		public bool IgnoreSslPolicyErrors
		{
			get { return this.ignoreSslPolicyErrors; }
			set { this.ChangePropertyNotify(ref this.ignoreSslPolicyErrors, value, () => this.IgnoreSslPolicyErrors, this.PropertyChanged); }
		}

		/// <summary>
		/// Picks the policy or custom address by UseServerAddressGpo, and returns "" instead of
		/// null or whitespace, so callers need not check for null.
		/// </summary>
		public string ServerAddress
		{
			get
			{
				string serverAddress = this.UseServerAddressGpo ? this.ServerAddressGpo : this.ServerAddressCustom;
				if (!string.IsNullOrWhiteSpace(serverAddress))
					return serverAddress;
				return "";
			}
		}

		public LocalDeletionPolicy LocalDeletionPolicyCalendar
		{
			get
			{
				return this.localDeletionPolicyCalendar;
			}

			set
			{
				// Full memory fences before and after the assignment keep this write from being
				// reordered with the memory accesses around it.
				Thread.MemoryBarrier();
				this.ChangePropertyNotify(ref this.localDeletionPolicyCalendar, value, () => this.LocalDeletionPolicyCalendar, this.PropertyChanged);
				Thread.MemoryBarrier();
			}
		}

		public LocalDeletionPolicy LocalDeletionPolicyEmails
		{
			get
			{
				return this.localDeletionPolicyEmails;
			}

			set
			{
				Thread.MemoryBarrier();
				this.ChangePropertyNotify(ref this.localDeletionPolicyEmails, value, () => this.LocalDeletionPolicyEmails, this.PropertyChanged);
				Thread.MemoryBarrier();
			}
		}

		public int LocalDeleteAfterDaysCalendar
		{
			// Write-only; Save and CopyTo take the day count from
			// LocalDeletionPolicyCalendar.DeleteAfter, not from this field.
			set
			{
				Thread.MemoryBarrier();
				this.ChangePropertyNotify(ref this.localDeleteAfterDaysCalendar, value, () => this.LocalDeletionPolicyCalendar.DeleteAfter, this.PropertyChanged);
				Thread.MemoryBarrier();
			}
		}

		public int LocalDeleteAfterDaysEmail
		{
			set
			{
				Thread.MemoryBarrier();
				this.ChangePropertyNotify(ref this.localDeleteAfterDaysEmail, value, () => this.LocalDeletionPolicyEmails.DeleteAfter, this.PropertyChanged);
				Thread.MemoryBarrier();
			}
		}

		public bool LocalDeletionApplyRetroactively
		{
			get { return this.localDeletionApplyRetroactively; }
			set { this.ChangePropertyNotify(ref this.localDeletionApplyRetroactively, value, () => this.LocalDeletionApplyRetroactively, this.PropertyChanged); }
		}

		public bool AllowWindowsAuthentication
		{
			get { return this.allowWindowsAuthentication; }
			set { this.ChangePropertyNotify(ref this.allowWindowsAuthentication, value, () => this.AllowWindowsAuthentication, this.PropertyChanged); }
		}

		public bool AllowFormsAuthentication
		{
			get { return this.allowFormsAuthentication; }
			set { this.ChangePropertyNotify(ref this.allowFormsAuthentication, value, () => this.AllowFormsAuthentication, this.PropertyChanged); }
		}

		public string FormsUsername
		{
			get { return this.formsUsername; }
			set { this.ChangePropertyNotify(ref this.formsUsername, value, () => this.FormsUsername, this.PropertyChanged); }
		}

		public SecureString FormsPassword
		{
			get { return this.formsPassword; }
			set { this.ChangePropertyNotify(ref this.formsPassword, value, () => this.FormsPassword, this.PropertyChanged); }
		}

		public bool AutoRetryArchivingOperationOnError
		{
			get { return this.autoRetryArchivingOperationOnError; }
			set { this.ChangePropertyNotify(ref this.autoRetryArchivingOperationOnError, value, () => this.AutoRetryArchivingOperationOnError, this.PropertyChanged); }
		}

		public bool AutoCloseProgressDialogOnCompletion
		{
			get { return this.autoCloseProgressDialogOnCompletion; }
			set { this.ChangePropertyNotify(ref this.autoCloseProgressDialogOnCompletion, value, () => this.AutoCloseProgressDialogOnCompletion, this.PropertyChanged); }
		}

		#endregion

		#region Constructor

		private ArchiveSettings() {}

		#endregion

		#region Methods

		/// <summary>
		/// The installer check must run before the reads below, so that an address it has just
		/// stored is the one loaded. The delete-after days are set twice: once in each policy
		/// object and once through the separate int setters.
		/// </summary>
		public static ArchiveSettings Load()
		{
			ArchiveSettings.HandleServerAddressInstallerUpdates();

			var result = new ArchiveSettings
			{
				ServerAddressGpo = RegistryReader.Current.ServerAddressGpo,
				ServerAddressCustom = Settings.Default.ServerAddressCustom,
				UseServerAddressGpo = Settings.Default.UseServerAddressGpo,
				IgnoreSslPolicyErrors = Settings.Default.IgnoreSslPolicyErrors,
				
				LocalDeletionPolicyEmails = new LocalDeletionPolicy
				{
					DeletionPolicy = Settings.Default.LocalDeletionPolicyEmail,
					DeleteAfter = Settings.Default.LocalDeleteAfterDaysEmail
				},

				LocalDeletionPolicyCalendar = new LocalDeletionPolicy
				{
					DeletionPolicy = Settings.Default.LocalDeletionPolicyCalendar,
					DeleteAfter = Settings.Default.LocalDeleteAfterDaysCalendar
				},

				LocalDeleteAfterDaysEmail = Settings.Default.LocalDeleteAfterDaysEmail,
				LocalDeleteAfterDaysCalendar = Settings.Default.LocalDeleteAfterDaysCalendar,
				LocalDeletionApplyRetroactively = Settings.Default.LocalDeletionApplyRetroactively,
				AllowWindowsAuthentication = Settings.Default.AllowWindowsAuthentication,
				AllowFormsAuthentication = Settings.Default.AllowFormsAuthentication,
				FormsUsername = Settings.Default.FormsUsername,
				FormsPassword = ArchiveSettings.DecryptPassword(Settings.Default.FormsPassword),
				AutoRetryArchivingOperationOnError = Settings.Default.AutoRetryArchivingOperationOnError,
				AutoCloseProgressDialogOnCompletion = Settings.Default.AutoCloseProgressDialogOnCompletion
			};

			return result;
		}

		/// <summary>
		/// Persists only to the current user's settings; ServerAddressGpo is skipped. The day
		/// counts are taken from the policy objects, so editing DeleteAfter on them is what gets
		/// saved.
		/// </summary>
		public void Save()
		{
			Settings.Default.ServerAddressCustom = this.ServerAddressCustom;
			Settings.Default.UseServerAddressGpo = this.UseServerAddressGpo;
			Settings.Default.IgnoreSslPolicyErrors = this.IgnoreSslPolicyErrors;
			Settings.Default.LocalDeleteAfterDaysCalendar = this.LocalDeletionPolicyCalendar.DeleteAfter;
			Settings.Default.LocalDeleteAfterDaysEmail = this.LocalDeletionPolicyEmails.DeleteAfter;
			Settings.Default.LocalDeletionPolicyCalendar = this.LocalDeletionPolicyCalendar.DeletionPolicy;
			Settings.Default.LocalDeletionPolicyEmail = this.LocalDeletionPolicyEmails.DeletionPolicy;
			Settings.Default.LocalDeletionApplyRetroactively = this.LocalDeletionApplyRetroactively;
			Settings.Default.AllowWindowsAuthentication = this.AllowWindowsAuthentication;
			Settings.Default.AllowFormsAuthentication = this.AllowFormsAuthentication;
			Settings.Default.FormsUsername = this.FormsUsername;
			Settings.Default.FormsPassword = ArchiveSettings.EncryptPassword(this.FormsPassword);
			Settings.Default.AutoRetryArchivingOperationOnError = this.AutoRetryArchivingOperationOnError;
			Settings.Default.AutoCloseProgressDialogOnCompletion = this.AutoCloseProgressDialogOnCompletion;
			Settings.Default.Save();
		}

		/// <summary>
		/// Copies every value, including the read-only policy address, into an existing instance.
		/// The password is assigned as the same SecureString instance, so both objects refer to one
		/// password.
		/// </summary>
		public void CopyTo(ArchiveSettings other)
		{
			other.ServerAddressGpo = this.ServerAddressGpo;
			other.ServerAddressCustom = this.ServerAddressCustom;
			other.UseServerAddressGpo = this.UseServerAddressGpo;
			other.IgnoreSslPolicyErrors = this.IgnoreSslPolicyErrors;
			other.LocalDeletionPolicyEmails = this.LocalDeletionPolicyEmails;
			other.LocalDeletionPolicyCalendar = this.LocalDeletionPolicyCalendar;
			other.LocalDeleteAfterDaysEmail = this.LocalDeletionPolicyEmails.DeleteAfter;
			other.LocalDeleteAfterDaysCalendar = this.LocalDeletionPolicyCalendar.DeleteAfter;
			other.LocalDeletionApplyRetroactively = this.LocalDeletionApplyRetroactively;
			other.AllowWindowsAuthentication = this.AllowWindowsAuthentication;
			other.AllowFormsAuthentication = this.AllowFormsAuthentication;
			other.FormsUsername = this.FormsUsername;
			other.FormsPassword = this.FormsPassword;
			other.AutoRetryArchivingOperationOnError = this.AutoRetryArchivingOperationOnError;
			other.AutoCloseProgressDialogOnCompletion = this.AutoCloseProgressDialogOnCompletion;
		}

		/// <summary>
		/// Used to get a working copy that can be edited and then copied back or thrown away.
		/// </summary>
		public ArchiveSettings Clone()
		{
			var clone = new ArchiveSettings();
			this.CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Runs only when the registry holds a non-empty installer stamp that differs from the
		/// stored one. It adopts the installer's address as the custom address, turns off the
		/// policy address and saves at once, so a given stamp is applied a single time. A user's
		/// later edit survives until the installer writes a new stamp.
		/// </summary>
		internal static void HandleServerAddressInstallerUpdates()
		{
			if ( !string.IsNullOrEmpty(RegistryReader.Current.ServerAddressInstallerStamp)
				 && Settings.Default.ServerAddressInstallerStamp != RegistryReader.Current.ServerAddressInstallerStamp )
			{
				Settings.Default.ServerAddressInstallerStamp = RegistryReader.Current.ServerAddressInstallerStamp;
				Settings.Default.ServerAddressCustom = RegistryReader.Current.ServerAddressInstaller;
				Settings.Default.UseServerAddressGpo = false;
				Settings.Default.Save();
			}
		}

		/// <summary>
		/// A null or empty password is stored as "", which DecryptPassword turns back into an empty
		/// SecureString.
		/// </summary>
		private static string EncryptPassword(SecureString securePassword)
		{
			if (securePassword == null)
				return "";

			string rawPassword = securePassword.ToUnsecureString();
			if (string.IsNullOrEmpty(rawPassword))
				return "";

			// UTF-16 bytes here must match the Encoding.Unicode decoding in DecryptPassword.
			byte[] passwordData = Encoding.Unicode.GetBytes(rawPassword);

			// DPAPI with CurrentUser scope ties the ciphertext to this Windows user; Base64 then
			// makes it storable as a string setting.
			byte[] encryptedData = ProtectedData.Protect(
				passwordData,
				ArchiveSettings.FormsPasswordEntropyData,
				DataProtectionScope.CurrentUser);

			string encryptedPassword = Convert.ToBase64String(encryptedData);
			return encryptedPassword;
		}

		/// <summary>
		/// Always returns a SecureString, never null, so FormsPassword is non-null after Load. Text
		/// that is not valid Base64, or data protected for another user or with other entropy,
		/// makes this throw, and Load fails with it.
		/// </summary>
		private static SecureString DecryptPassword(string encryptedPassword)
		{
			var securePassword = new SecureString();

			if (string.IsNullOrEmpty(encryptedPassword))
				return securePassword;
			
			byte[] encryptedData = Convert.FromBase64String(encryptedPassword);

			byte[] passwordData = ProtectedData.Unprotect(
				encryptedData,
				ArchiveSettings.FormsPasswordEntropyData,
				DataProtectionScope.CurrentUser);

			string rawPassword = Encoding.Unicode.GetString(passwordData);
			securePassword.SetString(rawPassword);
			return securePassword;
		}

		#endregion

		#region PropertyChanged event

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
