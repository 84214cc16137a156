namespace BradaTro.Hash
{
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Extensions for strings
    /// </summary>
    public static class StringExtensions
    {
        #region Methods (1)

        // Public Methods (1) 

        /// <summary>
        /// Removes tabs, line feeds, carriage returns and spaces from the string passed in
        /// </summary>
        /// <param name="str">The input.</param>
        /// <returns>A new string after removing whitespace</returns>
        public static string RemoveWhitespaces(string str)
        {
            // Only tab, LF, CR and space are removed; other characters such as non-breaking space
            // are kept. A null argument throws.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                switch (c)
                {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    continue;
                default:
                    sb.Append(c);
                    break;
                }
            }
            return sb.ToString();
        }

        #endregion Methods (1)
    }
}
