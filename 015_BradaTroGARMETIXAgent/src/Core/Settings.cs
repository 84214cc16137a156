/*
 * Holds the agent's server and authentication options, which are loaded from and saved to an XML
 * settings file through the nested Configuration data contract. Load reads that file, or uses the
 * Configuration defaults when it is absent. It decrypts the stored forms password with Windows
 * DPAPI for the current user and takes the GPO server address from RegistryReader rather than from
 * the file. Save writes every value except that GPO address, encrypts the password first, and then
 * raises the static SettingsSaved event. Each property setter raises PropertyChanged, and CopyTo
 * and Clone copy values between instances.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Reflection;
using System.Security;
using System.Xml;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.GARMETIX.Agent.Core
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Relative path that GetSettingsPath appends to a caller-supplied base directory.
        /// </summary>
        private const string fileRelativePath = @"Data\Settings.xml";
        /// <summary>
        /// Used when no base directory is given: the same relative path under the folder that holds
        /// the executing assembly.
        /// </summary>
        private static string defaultFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Data\Settings.xml");
        /// <summary>
        /// Hex text that is turned into the DPAPI entropy bytes; Protect and Unprotect must receive
        /// the same bytes, so changing it leaves previously saved passwords unreadable.
        /// </summary>
        private const string FormsPasswordEntropyString = "00000000000000000000000000000000";

        /// <summary>
        /// Converted once, on first access, and shared by all instances.
        /// </summary>
        private static readonly Lazy<byte[]> formsPasswordEntropyData = new Lazy<byte[]>(() => { return ConvertHelper.FromHexadecimal(FormsPasswordEntropyString); });
        private static byte[] FormsPasswordEntropyData { get { return formsPasswordEntropyData.Value; } }

        #region nested Configuration
        /// <summary>
        /// Serialized shape of the settings file, with root element Configuration and no XML
        /// namespace. The field initializers are the defaults Load uses when no file exists;
        /// DataContractSerializer does not run them when reading, so an element missing from an
        /// existing file yields false or null instead.
        /// </summary>
        [DataContract(Name = "Configuration", Namespace = "")]
        public class Configuration
        {
            [DataMember]
            public bool AllowFormsAuthentication = false;
            [DataMember]
            public bool UseServerAddressGpo = true;
            [DataMember]
            public string ServerAddressCustom = "http://localhost/Archiver";
            [DataMember]
            public bool IgnoreSslPolicyErrors = false;
            [DataMember]
            public bool AllowWindowsAuthentication = true;
            [DataMember]
            public string FormsUsername = String.Empty;
            /// <summary>
            /// Holds the DPAPI-protected password as Base64 text, or an empty string when no
            /// password is set.
            /// </summary>
            [DataMember]
            public string FormsPassword = String.Empty;
        }
        #endregion nested Configuration

        #region Event Handler
        /// <summary>
        /// Static, so subscribers hear saves from any Settings instance; it is raised with null
        /// event args.
        /// </summary>
        public static event EventHandler SettingsSaved;
        #endregion

        /// <summary>
        /// Set only from RegistryReader in Load or copied from another instance, and never written
        /// to the file by Save.
        /// </summary>
        private string serverAddressGpo;
        private string serverAddressCustom;
        private bool useServerAddressGpo;
        private bool ignoreSslPolicyErrors;
        private bool allowWindowsAuthentication;
        private bool allowFormsAuthentication;
        private string formsUsername;
        private SecureString formsPassword;

        #region Properties
        public string ServerAddressGpo
        {
            get { return serverAddressGpo; }
            // Private setter, so only Load, the copy constructor and CopyTo assign it.
            private set { serverAddressGpo = value; OnPropertyChanged("ServerAddressGpo"); }
        }
        public string ServerAddressCustom
        {
            get { return serverAddressCustom; }
            set { serverAddressCustom = value; OnPropertyChanged("ServerAddressCustom"); }
        }
        public bool UseServerAddressGpo
        {
            get { return useServerAddressGpo; }
            set { useServerAddressGpo = value; OnPropertyChanged("UseServerAddressGpo"); }
        }
        public bool IgnoreSslPolicyErrors
        {
            get { return ignoreSslPolicyErrors; }
            set { ignoreSslPolicyErrors = value; OnPropertyChanged("IgnoreSslPolicyErrors"); }
        }
        public string ServerAddress
        {
            get
            {
                // Example: when UseServerAddressGpo is true but ServerAddressGpo is null or
                // whitespace, the custom address is returned; if that is also null, the result is
                // an empty string, never null.
                if (UseServerAddressGpo && !string.IsNullOrWhiteSpace(ServerAddressGpo))
                {
                    return ServerAddressGpo;
                }

                return this.ServerAddressCustom ?? String.Empty;
            }
        }

        public bool AllowWindowsAuthentication
        {
            get { return allowWindowsAuthentication; }
            set { allowWindowsAuthentication = value; OnPropertyChanged("AllowWindowsAuthentication"); }
        }

        public bool AllowFormsAuthentication
        {
            get { return allowFormsAuthentication; }
            set { allowFormsAuthentication = value; OnPropertyChanged("AllowFormsAuthentication"); }
        }

        public string FormsUsername
        {
            get { return formsUsername; }
            set { formsUsername = value; OnPropertyChanged("FormsUsername"); }
        }

        public SecureString FormsPassword
        {
            get { return formsPassword; }
            set { formsPassword = value; OnPropertyChanged("FormsPassword"); }
        }

        #endregion Properties


        /// <summary>
        /// Private, so instances are created only by Load, Clone or the copy constructor.
        /// </summary>
        private Settings()
        {

        }

        /// <summary>
        /// Copies every value, raising PropertyChanged for each one; the SecureString is shared by
        /// reference, so both objects hold the same password instance.
        /// </summary>
        public Settings(Settings obj)
        {
            ServerAddressGpo = obj.ServerAddressGpo;
            ServerAddressCustom = obj.ServerAddressCustom;
            UseServerAddressGpo = obj.UseServerAddressGpo;
            IgnoreSslPolicyErrors = obj.IgnoreSslPolicyErrors;
            AllowWindowsAuthentication = obj.AllowWindowsAuthentication;
            AllowFormsAuthentication = obj.AllowFormsAuthentication;
            FormsUsername = obj.FormsUsername;
            FormsPassword = obj.FormsPassword;
        }

        public static Settings Load(string path = null)
        {
            // A null path selects the file beside the assembly; otherwise Data\Settings.xml under
            // the given directory is used.
            string filepath = GetSettingsPath(path);

            DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));
            Configuration configObj = null;
            SecureString formsPassword = null;

            if (File.Exists(filepath))
            {
                try
                {
                    using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        configObj = (Configuration)serializer.ReadObject(stream);
                        // Decrypted inside the try, so a corrupt Base64 value or data protected
                        // for another Windows user is reported the same way as a malformed file.
                        formsPassword = DecryptPassword(configObj.FormsPassword);
                    }
                }
                catch (Exception)
                {
                    // Any read, parse or decrypt failure becomes a configuration-file error that
                    // names the path.
                    throw new GARMETIXAgentException(GARMETIXAgentErrorCode.InvalidConfigurationFileException, filepath);
                }

            }
            else
            {
                // Missing file: defaults come from the Configuration initializers together with an
                // empty password, and nothing is written to disk here.
                configObj = new Configuration();
                formsPassword = new SecureString();
            }
            // The GPO address is always read fresh from the registry reader, never from the file.
            Settings settings = new Settings
            {
                ServerAddressGpo = RegistryReader.Current.ServerAddressGpo,
                ServerAddressCustom = configObj.ServerAddressCustom,
                UseServerAddressGpo = configObj.UseServerAddressGpo,
                IgnoreSslPolicyErrors = configObj.IgnoreSslPolicyErrors,
                AllowWindowsAuthentication = configObj.AllowWindowsAuthentication,
                AllowFormsAuthentication = configObj.AllowFormsAuthentication,
                FormsUsername = configObj.FormsUsername,
                FormsPassword = formsPassword
            };
            return settings;
        }

        private static string GetSettingsPath(string path)
        {
            if (path != null)
            {
                return Path.Combine(path, fileRelativePath);
            }
            else
            {
                return defaultFilePath;
            }
        }

        public bool Save(string path = null)
        {
            string filepath = GetSettingsPath(path);

            DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));

            try
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings() { Indent = true, IndentChars = "\t" };
                // Encrypted before the writer opens, so a failure here returns false without
                // creating or truncating the file.
                string encryptedFormsPassword = EncryptPassword(FormsPassword);
                // XmlWriter.Create creates or overwrites the file; disposing the writer at the end
                // of the using block flushes it before the event fires.
                using (var writer = System.Xml.XmlWriter.Create(filepath, xmlSettings))
                {
                    // Reads the backing fields directly and leaves out ServerAddressGpo.
                    serializer.WriteObject(writer, new Configuration()
                    {
                        UseServerAddressGpo = useServerAddressGpo,
                        ServerAddressCustom = serverAddressCustom,
                        AllowFormsAuthentication = allowFormsAuthentication,
                        AllowWindowsAuthentication = allowWindowsAuthentication,
                        FormsPassword = encryptedFormsPassword,
                        FormsUsername = formsUsername,
                        IgnoreSslPolicyErrors = ignoreSslPolicyErrors
                    });
                }

                if (SettingsSaved != null)
                {
                    // Reached only after a successful write; an exception thrown by a handler is
                    // caught below and makes Save return false even though the file was written.
                    SettingsSaved(this, null);
                }

                return true;
            }
            catch (Exception)
            {
                // All failures, such as a missing Data directory or denied access, are reported
                // only through the false result.
                return false;
            }
        }

        /// <summary>
        /// Assigns through the property setters, so other raises PropertyChanged once per property,
        /// even for unchanged values; the SecureString instance is shared, not duplicated.
        /// </summary>
        public void CopyTo(Settings other)
        {
            other.ServerAddressGpo = this.ServerAddressGpo;
            other.ServerAddressCustom = this.ServerAddressCustom;
            other.UseServerAddressGpo = this.UseServerAddressGpo;
            other.IgnoreSslPolicyErrors = this.IgnoreSslPolicyErrors;
            other.AllowWindowsAuthentication = this.AllowWindowsAuthentication;
            other.AllowFormsAuthentication = this.AllowFormsAuthentication;
            other.FormsUsername = this.FormsUsername;
            other.FormsPassword = this.FormsPassword;
        }
        public Settings Clone()
        {
            // Built with the private constructor, so the new object has no PropertyChanged
            // subscribers while CopyTo fills it.
            Settings settings = new Settings();
            CopyTo(settings);
            return settings;
        }

        private static string EncryptPassword(SecureString securePassword)
        {
            // Null and empty passwords both become an empty string, which DecryptPassword turns
            // back into an empty SecureString.
            if (securePassword == null)
            {
                return String.Empty;
            }

            string unsecurePassword = securePassword.ToUnsecureString();
            if (String.IsNullOrEmpty(unsecurePassword))
            {
                return String.Empty;
            }

            // UTF-16 bytes; DecryptPassword decodes with the same encoding, so the two must stay
            // matched.
            var data = System.Text.Encoding.Unicode.GetBytes(unsecurePassword);

            // CurrentUser scope means only the same Windows user account can unprotect the data.
            var encryptedData = ProtectedData.Protect(data, FormsPasswordEntropyData, DataProtectionScope.CurrentUser);

            // Base64 lets the binary result be stored in the XML string element.
            return Convert.ToBase64String(encryptedData);
        }

        private static SecureString DecryptPassword(string encryptedPassword)
        {
            SecureString securePassword = new SecureString();

            if (String.IsNullOrEmpty(encryptedPassword))
            {
                return securePassword;
            }

            // Throws on text that is not valid Base64; Load catches this and reports it as an
            // invalid configuration file.
            byte[] data2 = Convert.FromBase64String(encryptedPassword);
            // Throws a CryptographicException when the data was protected by another user or with
            // different entropy bytes.
            var decryptedData = ProtectedData.Unprotect(data2, FormsPasswordEntropyData, DataProtectionScope.CurrentUser);

            string unsecurePassword = System.Text.Encoding.Unicode.GetString(decryptedData);
            securePassword.SetString(unsecurePassword);
            return securePassword;
        }

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
