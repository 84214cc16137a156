using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// This component provides a centralized access point for all the settings the Outlook Addon reads from the Windows Registry.
	/// The main reason for this component is to provide a single point where all registry reads are traced while making it easier
	/// to add mockability in the future.
	/// </summary>
	/// <remarks>
	/// This component also takes care of lazy loading each setting. So a setting will only be actually retrieved from the registry at first use, and
	/// cached afterwards for the entire lifetime of the containing class. Since this component is a singleton, this cache lives for the entire lifetime
	/// of the Outlook process.
	/// </remarks>
	public class RegistryReader
	{
		/// <summary>
		/// Category passed to every Trace.WriteLine in this class, so all registry reads can be
		/// filtered together in a trace listener.
		/// </summary>
		private const string traceCat = "Outlook.Addon.Registry";

		/// <summary>
		/// Registry location of the outlook version
		/// </summary>
		private const string OutlookVersionRegistryKeyName = @"HKEY_CLASSES_ROOT\Outlook.Application\CurVer";

		/// <summary>
		/// Registry value name of the outlook version
		/// </summary>
		private const string OutlookVersionRegistryValueName = null;

		/// <summary>
		/// Registry location of the office language. Contains a placeholder for the Office version.
		/// </summary>
		private static readonly string OfficeLanguageRegistryKeyName = @"HKEY_CURRENT_USER\Software\Microsoft\Office\{0}.0\Common\LanguageResources";

		/// <summary>
		/// Registry value of the value indicating whether the Office UI language should follow the system UI language
		/// </summary>
		private const string OfficeLanguageFollowSystemUIRegistryValueName = "FollowSystemUI";

		/// <summary>
		/// Registry value name of the Office UI language id
		/// </summary>
		private const string OfficeLanguageUILanguageRegistryValueName = "UILanguage";

		/// <summary>
		/// Registry value name of the Office install language id. This value is used as fall-back of the value <see cref="OfficeLanguageUILanguageRegistryValueName"/>.
		/// </summary>
		private const string OfficeLanguageInstallLanguageRegistryValueName = "InstallLanguage";

		/// <summary>
		/// Registry value name of the delay setting for pending item monitoring
		/// </summary>
		private const string Delay = "AADelay";

		/// <summary>
		/// Registry keys in which the Outlook Add-On build number is stored written by the installer
		/// </summary>
		private static readonly string[] AddonRegistryKeyNames = new string[] {
			@"HKEY_CURRENT_USER\Software\LANDETRO\MAROutlookAddon",
			@"HKEY_CURRENT_USER\Software\Wow6432Node\LANDETRO\MAROutlookAddon"
		};


		/// <summary>
		/// Registry value name of the addon build number
		/// </summary>
		private const string AddonBuildNumberRegistryValueName = "Build";

		/// <summary>
		/// Registry key in which the M-Archiver server location is stored written by the installer
		/// </summary>
		private const string ServerAddressInstallerRegistryValueName = "URL";

		/// <summary>
		/// Registry key in which the M-Archiver server id is stored written by the installer
		/// </summary>
		private const string ServerAddressInstallerStampRegistryValueName = "StampURL";

		/// <summary>
		/// Registry keys in which the M-Archiver / M-Connector version is stored written by the connector
		/// </summary>
		private static readonly string[] ConnectorRegistryKeyNames = new string[] {
			@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MAROC",
			@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\LANDETRO\MAROC",
			@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MAR6OC",
			@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\LANDETRO\MAR6OC"
		};

		/// <summary>
		/// Registry value name of the connector version
		/// </summary>
		private const string ConnectorVersionRegistryValueName = "Version";

		/// <summary>
		/// Registry key in which the M-Archiver server location is stored written by a GPO
		/// </summary>
		private const string ServerAddressGpoRegistryKeyName = @"HKEY_CURRENT_USER\Software\Policies\LANDETRO\MailArchiver";

		/// <summary>
		/// Registry value name of the M-Archiver server location is stored written by a GPO
		/// </summary>
		private const string ServerAddressGpoRegistryValueName = "ServerURL";

			/// <summary>
			/// Gets the singleton instance of the <see cref="RegistryReader"/> class.
			/// </summary>
		public static RegistryReader Current {
			get {
				// The first call builds the one instance; Lazy's default mode makes that creation
				// thread-safe, so concurrent callers share a single reader and a single cache.
				return current.Value;
			}
		}

		/// <summary>
		/// The singleton instance
		/// </summary>
		private static readonly Lazy<RegistryReader> current = new Lazy<RegistryReader>(() => new RegistryReader());

		/// <summary>
		/// Value of the registry value name <see cref="Delay"/>
		/// </summary>
		private readonly Lazy<int> delayValue = new Lazy<int>(GetDelayValue);

		/// <summary>
		/// Gets the delay setting
		/// </summary>
		public Lazy<int> DelayValue {
			get {
				return delayValue;
			}
		}

		/// <summary>
		/// Value of the registry key name <see cref="OutlookVersionRegistryKeyName"/>
		/// </summary>
		private readonly Lazy<int?> outlookVersion = new Lazy<int?>(GetOutlookVersion);

		/// <summary>
		/// Gets the Outlook version without the decimal seperator. Eg. 12, 14 or 15.
		/// </summary>
		public int? OutlookVersion {
			get {
				return outlookVersion.Value;
			}
		}


		/// <summary>
		/// Value of the registry values <see cref="OfficeLanguageFollowSystemUIRegistryValueName"/>, <see cref="OfficeLanguageUILanguageRegistryValueName"/> and <see cref="OfficeLanguageInstallLanguageRegistryValueName"/>.
		/// Contains <b>null</b> when <c>OfficeLanguageFollowSystemUIRegistryValueName == "On"</c>.
		/// </summary>
		private readonly Lazy<int?> officeUILanguage = new Lazy<int?>(GetOfficeUILanguage);

		/// <summary>
		/// Gets the Office UI language id. Is <b>null</b> if the Office UI language is following the system language.
		/// </summary>
		/// <seealso cref="OfficeUICulture"/>
		public int? OfficeUILanguage {
			get {
				return officeUILanguage.Value;
			}
		}

		/// <summary>
		/// Value of the registry values <see cref="OfficeLanguageRegistryKeyName"/> and <see cref="OutlookVersion"/>.
		/// Contains <b>null</b> if <see cref="OutlookVersion"/> is <b>null</b>.
		/// </summary>
		private readonly Lazy<CultureInfo> officeUICulture = new Lazy<CultureInfo>(GetOfficeUICulture);

		/// <summary>
		/// Gets the Office UI culture. 
		/// Is <b>null</b> if the culture cannot be determined because e.g. the <see cref="OutlookVersion"/> is not available.
		/// </summary>
		/// <seealso cref="OfficeUILanguage"/>
		public CultureInfo OfficeUICulture {
			get {
				return officeUICulture.Value;
			}
		}

		/// <summary>
		/// Value of the registry values <see cref="AddonBuildNumberRegistryValueName"/>
		/// </summary>
		private readonly Lazy<string> addonBuildNumber = new Lazy<string>(GetAddonBuildNumber);

		/// <summary>
		/// Gets the Outlook Add-On build number.
		/// Is <b>null</b> if the build number is not available.
		/// </summary>
		public string AddonBuildNumber {
			get {
				return addonBuildNumber.Value;
			}
		}

		/// <summary>
		/// Value of the registry values <see cref="ConnectorVersionRegistryValueName"/>
		/// </summary>
		private readonly Lazy<Version> connectorVersion = new Lazy<Version>(GetConnectorVersion);

		/// <summary>
		/// Gets the M-Archiver / M-Connector version in the environment.
		/// Is <b>null</b> if the M-Archiver / M-Connector is not installed.
		/// </summary>
		public Version ConnectorVersion {
			get {
				return connectorVersion.Value;
			}
		}

		/// <summary>
		/// Value of the registry value <see cref="ServerAddressGpoRegistryValueName"/>.
		/// </summary>
		private readonly Lazy<string> serverAddressGpo = new Lazy<string>(GetServerAddressGpo);

		/// <summary>
		/// Gets the M-Archiver / M-Connector server location deployed through a GPO
		/// </summary>
		public string ServerAddressGpo {
			get {
				return serverAddressGpo.Value;
			}
		}

		/// <summary>
		/// Value of the registry value <see cref="ServerAddressInstallerRegistryValueName"/>.
		/// </summary>
		private readonly Lazy<string> serverAddressInstaller = new Lazy<string>(GetServerAddressInstaller);

		/// <summary>
		/// Gets the M-Archiver / M-Connector server location deployed through the installer
		/// </summary>
		public string ServerAddressInstaller {
			get {
				return serverAddressInstaller.Value;
			}
		}

		/// <summary>
		/// Value of the registry value <see cref="ServerAddressInstallerStampRegistryValueName"/>.
		/// </summary>
		private readonly Lazy<string> serverAddressInstallerStamp = new Lazy<string>(GetServerAddressInstallerStamp);

		/// <summary>
		/// Gets the stamp of the M-Archiver / M-Connector server location deployed through the installer
		/// </summary>
		public string ServerAddressInstallerStamp {
			get {
				return serverAddressInstallerStamp.Value;
			}

		}


		/// <summary>
		/// Private so that Current is the only way to obtain an instance and every setting is
		/// cached once per process.
		/// </summary>
		private RegistryReader() { }

		#region Value loaders

		/// <summary>
		/// Tries to retrieve the value of <see cref="Delay"/> and returns it as integer value; otherwise 0.
		/// </summary>
		/// <returns>The delay value or 0</returns>
		private static int GetDelayValue() {
			try {
				// Stays 0 when no key holds a parseable value, so a missing setting means no
				// delay.
				int delay = 0;
				foreach (var keyName in AddonRegistryKeyNames) {
					var delayObj = Registry.GetValue(keyName, Delay, null);
					// Convert.ToString accepts both a DWORD and a string value; a null object
					// becomes an empty string, which fails to parse and leaves delay at 0.
					if (int.TryParse(Convert.ToString(delayObj), out delay)) {
						// A value of 0 does not stop the search, so a nonzero value under the
						// second key wins over an explicit 0 under the first.
						if (delay != 0) {
							break;
						}
					}
				}
				Trace.WriteLine(string.Format("Delay Value: \"{0}\".", delay), traceCat);
				return delay;
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading delay value." + Environment.NewLine + exception, traceCat);
			}
			// Reached only after an exception; the caller gets the same 0 as for a missing value.
			return 0;
		}

		/// <summary>
		/// Tries to retrieve <see cref="OutlookVersionRegistryValueName"/> and retrieves the version from its content.
		/// </summary>
		/// <returns>The outlook version or <b>null</b></returns>
		private static int? GetOutlookVersion() {
			try {
				// A null value name reads the key's default value; the cast throws if that value
				// is not a string, which the catch turns into null.
				string version = (string)Registry.GetValue(OutlookVersionRegistryKeyName, OutlookVersionRegistryValueName, null);
				Trace.WriteLine(string.Format("Outlook version: \"{0}\".", version ?? "<null>"), traceCat);
				string expectedPrefix = "Outlook.Application.";

				// When the key is absent, version is null and StartsWith throws; the catch logs it
				// and the method returns null.
				if (version.StartsWith(expectedPrefix, StringComparison.OrdinalIgnoreCase)) {
					var versionWithoutPrefix = version.Substring(expectedPrefix.Length);
					// For example "Outlook.Application.15" yields 15; a non-numeric suffix makes
					// int.Parse throw and the result is null.
					return int.Parse(versionWithoutPrefix);
				}
			}
			catch (Exception exception) {
				Trace.WriteLine("Error retrieving Outlook version." + Environment.NewLine + exception, traceCat);
			}
			return null;
		}

		/// <summary>
		/// Retrieves the Office UI language from the registry.
		/// </summary>
		/// <returns>The language id or <b>null</b>, if the UI language is following the system</returns>
		private static int? GetOfficeUILanguage() {
			try {
				// Goes through Current so the Outlook version is read once and shared; this loader
				// must not be triggered from within GetOutlookVersion.
				var outlookVersion = Current.OutlookVersion;
				if (outlookVersion == null) {
					return null;
				}

				// Fills the version into the key, so version 15 reads from the Office\15.0 branch.
				string officeLanguageRegistryKeyName = string.Format(OfficeLanguageRegistryKeyName, outlookVersion.Value);

				string followSystemUI = (string)Registry.GetValue(officeLanguageRegistryKeyName, OfficeLanguageFollowSystemUIRegistryValueName, null);
				Trace.WriteLine(string.Format("Office language: {0}: \"{1}\".", OfficeLanguageFollowSystemUIRegistryValueName, followSystemUI ?? "<null>"), traceCat);
				// Only the literal "On" (any case) counts as following the system; any other text
				// or a missing value falls through to the explicit language ids.
				if (followSystemUI != null && followSystemUI.Equals("On", StringComparison.OrdinalIgnoreCase)) {
					// Use the current system language.
					return null;
				}

				var officeUiLanguage = Registry.GetValue(officeLanguageRegistryKeyName, OfficeLanguageUILanguageRegistryValueName, null);
				Trace.WriteLine(string.Format("Office language: {0}: \"{1}\".", OfficeLanguageUILanguageRegistryValueName, officeUiLanguage ?? "<null>"), traceCat);
				// Only a DWORD value arrives as int; a string value is ignored here rather than
				// parsed.
				if ((officeUiLanguage != null) && (officeUiLanguage is int)) {
					int culture = (int)officeUiLanguage;
					// A stored 0 is treated as unset so the install language is tried next.
					if (culture != 0) {
						return culture;
					}
				}

				var officeInstallLanguage = Registry.GetValue(officeLanguageRegistryKeyName, OfficeLanguageInstallLanguageRegistryValueName, null);
				Trace.WriteLine(string.Format("Office language: {0}: \"{1}\".", OfficeLanguageInstallLanguageRegistryValueName, officeInstallLanguage ?? "<null>"), traceCat);
				if ((officeInstallLanguage != null) && (officeInstallLanguage is int)) {
					int culture = (int)officeInstallLanguage;
					if (culture != 0) {
						return culture;
					}
				}
			}
			catch (Exception exception) {
				Trace.WriteLine("Error retrieving Office language." + Environment.NewLine + exception, traceCat);
			}
			// Also returned when neither language value is usable, so null does not always mean
			// the UI follows the system.
			return null;
		}

		/// <summary>
		/// Gets the <see cref="officeUILanguage"/> as <see cref="CultureInfo">language information</see>.
		/// </summary>
		/// <returns>The language information or <b>null</b>, if the UI language cannot be determined</returns>
		private static CultureInfo GetOfficeUICulture() {
			try {
				// Depends on the cached OfficeUILanguage, which in turn depends on OutlookVersion;
				// the three loaders chain in that order.
				var officeUILanguageID = Current.OfficeUILanguage;
				if (officeUILanguageID == null) {
					return null;
				}
				// An id that does not name a known culture throws here; the catch reports it and
				// the culture stays null.
				var culture = new CultureInfo(officeUILanguageID.Value);

				Trace.WriteLine(string.Format("Office UI culture: \"{0}\".", culture.Name), traceCat);
				return culture;
			}
			catch (Exception exception) {
				Trace.WriteLine("Error retrieving Office UI culture." + Environment.NewLine + exception, traceCat);
			}
			return null;
		}

		/// <summary>
		/// Gets the addon build number fom <see cref="AddonBuildNumberRegistryValueName"/>
		/// </summary>
		/// <returns>The build number or null</returns>
		private static string GetAddonBuildNumber() {
			try {
				string addonBuildNumber = null;
				// The first key that has the value wins, even if it holds an empty string.
				foreach (var keyName in AddonRegistryKeyNames) {
					var addonBuildNumberObj = Registry.GetValue(keyName, AddonBuildNumberRegistryValueName, null);
					if (addonBuildNumberObj != null) {
						// ToString keeps a DWORD build number as its decimal text.
						addonBuildNumber = addonBuildNumberObj.ToString();
						break;
					}
				}
				Trace.WriteLine(string.Format("Addon build number: \"{0}\".", addonBuildNumber ?? "<null>"), traceCat);
				return addonBuildNumber;
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading addon build number." + Environment.NewLine + exception, traceCat);
			}
			return null;

		}

		/// <summary>
		/// Gets the connector version from <see cref="ConnectorVersionRegistryValueName"/>
		/// </summary>
		/// <returns>The version number or null</returns>
		private static Version GetConnectorVersion() {
			try {
				string connectorVersion = null;
				// Keys are probed in array order and the first one present decides, so the earlier
				// entries take precedence over the later ones.
				foreach (var keyName in ConnectorRegistryKeyNames) {
					var connectorVersionObj = Registry.GetValue(keyName, ConnectorVersionRegistryValueName, null);
					if (connectorVersionObj != null) {
						connectorVersion = connectorVersionObj.ToString();
						break;
					}
				}
				Trace.WriteLine(string.Format("Connector version number: \"{0}\".", connectorVersion ?? "<null>"), traceCat);
				if (connectorVersion != null) {
					// A text without at least major and minor parts, e.g. "6", makes Version.Parse
					// throw, so the version becomes null.
					return Version.Parse(connectorVersion);
				}
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading connector version number." + Environment.NewLine + exception, traceCat);
			}
			return null;
		}

		/// <summary>
		/// Loads the server location deployed through a GPO from <see cref="ServerAddressGpoRegistryValueName"/>.
		/// </summary>
		/// <returns>The server address or <see cref="String.Empty"/></returns>
		private static string GetServerAddressGpo() {
			try {
				object serverAddressGpoObj = Registry.GetValue(ServerAddressGpoRegistryKeyName, ServerAddressGpoRegistryValueName, null);
				Trace.WriteLine(string.Format("Server address deployed through GPO: \"{0}\".", serverAddressGpoObj ?? "<null>"), traceCat);
				// Only a string value is accepted; a value of another registry type yields the
				// empty string.
				string serverAddressGpo = serverAddressGpoObj as string;
				if (serverAddressGpo != null) {
					return serverAddressGpo;
				}
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading server address deployed through GPO." + Environment.NewLine + exception, traceCat);
			}

			// Callers get an empty string, never null, for a missing or unreadable value.
			return string.Empty;
		}

		/// <summary>
		/// Loads the server location specified in the installer from <see cref="ServerAddressInstallerRegistryValueName"/>.
		/// </summary>
		/// <returns>The server address or <see cref="String.Empty"/></returns>
		private static string GetServerAddressInstaller() {
			try {
				string serverAddressInstaller = null;
				foreach (var keyName in AddonRegistryKeyNames) {
					var serverAddressInstallerObj = Registry.GetValue(keyName, ServerAddressInstallerRegistryValueName, null);
					if (serverAddressInstallerObj != null) {
						serverAddressInstaller = serverAddressInstallerObj.ToString();
						break;
					}
				}
				Trace.WriteLine(string.Format("Server address specified through installer: \"{0}\".", serverAddressInstaller ?? "<null>"), traceCat);
				// Empty string rather than null, matching the GPO loader so callers can test both
				// the same way.
				return serverAddressInstaller ?? string.Empty;
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading server address specified through installer." + Environment.NewLine + exception, traceCat);
			}
			return string.Empty;
		}

		/// <summary>
		/// Loads the server location stamp specified in the installer from <see cref="ServerAddressInstallerStampRegistryValueName"/>.
		/// </summary>
		/// <returns>The server location stamp or <see cref="String.Empty"/></returns>
		private static string GetServerAddressInstallerStamp() {
			try {
				string serverAddressInstallerStamp = null;
				foreach (var keyName in AddonRegistryKeyNames) {
					var serverAddressInstallerStampObj = Registry.GetValue(keyName, ServerAddressInstallerStampRegistryValueName, null);
					if (serverAddressInstallerStampObj != null) {
						serverAddressInstallerStamp = serverAddressInstallerStampObj.ToString();
						break;
					}
				}
				Trace.WriteLine(string.Format("Server address stamp generated through installer: \"{0}\".", serverAddressInstallerStamp ?? "<null>"), traceCat);
				// Empty string rather than null when neither key holds a stamp.
				return serverAddressInstallerStamp ?? string.Empty;
			}
			catch (Exception exception) {
				Trace.WriteLine("Error reading server address stamp generated through installer." + Environment.NewLine + exception, traceCat);
			}
			return string.Empty;
		}

		#endregion
	}
}
