using System.Configuration;

namespace BradaTro.Common.Utilities
{
    /// <summary>
    /// One appSettings key of the host's configuration.
    /// </summary>
    public class ConfigKey
    {
        private readonly string name;

        public ConfigKey(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The configured value, or defaultValue when the key is absent or empty.
        /// </summary>
        public string GetAsString(string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
