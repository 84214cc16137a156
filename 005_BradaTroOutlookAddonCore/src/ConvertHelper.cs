using System;
using System.Linq;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides helper methods for type conversion.
    /// </summary>
    public static class ConvertHelper
    {

        /// <summary>
        /// Converts a string containing hexadecimal values to an equivalent array of 8-bit unsigned integers.
        /// </summary>
        /// <param name="s">A string containing hexadecimal values.</param>
        /// <returns>An array of 8-bit unsigned integers.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="s" /> is <c>null</c>.</exception>
        /// <exception cref="FormatException">The length of the hexadecimal string is not a multiple of 2 -or- it contains an invalid character.</exception>
        public static byte[] FromHexadecimal(string s)
        {

            // validate inputs
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            // Every byte needs exactly two characters. Example: "0aFF" gives two bytes, 0x0A and
            // 0xFF.
            if (s.Length % 2 != 0)
            {
                throw new FormatException("The length of the hexadecimal string is not a multiple of 2.");
            }
            // Checked up front so Convert.ToByte only ever sees hex digits, which makes signs and
            // prefixes such as "0x" impossible in a pair. An empty string passes and yields an
            // empty array.
            if (!s.All(IsHexadecimal))
            {
                throw new FormatException("The hexadecimal string contains an invalid character.");
            }

            // convert pairs of characters to bytes
            int bytesCount = s.Length / 2;
            byte[] bytes = new byte[bytesCount];
            for (int i = 0; i < bytes.Length; i++)
            {
                string hex = s.Substring(i * 2, 2); // send hex to parser
                bytes[i] = Convert.ToByte(hex, 16); // from base 16
            }

            return bytes;
        }

        private static bool IsHexadecimal(char c)
        {
            // Only ASCII hex digits in either case are accepted; other Unicode digits fail.
            return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
        }
    }
}
