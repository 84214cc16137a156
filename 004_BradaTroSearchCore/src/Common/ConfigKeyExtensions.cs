using BradaTro.Common.Utilities;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// ConfigKey (linked from 015) reads strings; the search core also reads numbers.
    /// </summary>
    public static class ConfigKeyExtensions
    {
        /// <summary>
        /// The configured value as a number, or defaultValue when the key is absent or empty.
        /// </summary>
        public static int GetAsInt32(this ConfigKey key, int defaultValue)
        {
            return int.Parse(key.GetAsString(defaultValue.ToString()));
        }
    }
}
