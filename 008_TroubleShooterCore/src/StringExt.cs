/*
 * Formats "name = value" text lines and returns the tail of a string. The InfoLine overloads
 * differ only in how their arguments are turned into text.
 */
using System;

namespace TroubleShooter.Core
{
    public static class StringExt
    {
        public const string Separator = "==============================================================================";
        public static string InfoLine(string name, string value)
        {
            return string.Format("{0} = {1}", name, value);
        }
        public static string InfoLine(string name, object value)
        {
            // Convert.ToString turns a null value into an empty string, so the line reads "name =
            // ".
            return string.Format("{0} = {1}", name, Convert.ToString(value));
        }
        public static string InfoLine(object name, object value)
        {
            return string.Format("{0} = {1}", Convert.ToString(name), Convert.ToString(value));
        }

        // omit the arguments check for more performance, as this function is used extensively
        public static string GetLast(string source, int tailLength)
        {
            // The whole string is returned when tailLength reaches its length. For example,
            // "abcdef" with 3 gives "def", and with 10 gives "abcdef". A null source or a negative
            // tailLength throws.
            if(tailLength >= source.Length)
            {
                return source;
            }
            return source.Substring(source.Length - tailLength);
        }
    }
}
