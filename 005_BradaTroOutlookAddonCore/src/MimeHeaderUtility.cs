using System.Linq;
using System.Text;

namespace BradaTro.Outlook.Addon.Core
{
    public static class MimeHeaderUtility
    {
        private const int maxEncodedWordTextLength = 60;

        /// <summary>
        /// Returns "Name: value" and CRLF. A value that is not plain printable ASCII is written as
        /// RFC 2047 UTF-8 Q encoded words (folded onto continuation lines), so the field is ASCII.
        /// </summary>
        public static string QEncodeField(string name, string value)
        {
            value = value ?? "";
            if (value.All(c => c >= ' ' && c <= '~') && !value.Contains("=?"))
                return name + ": " + value + "\r\n";

            var words = new StringBuilder();
            var text = new StringBuilder();
            // Each character is encoded whole, so no encoded word splits a UTF-8 sequence.
            for (int i = 0; i < value.Length; i++)
            {
                int length = char.IsHighSurrogate(value[i]) && i + 1 < value.Length ? 2 : 1;
                string encoded = QEncode(value.Substring(i, length));
                i += length - 1;
                if (text.Length + encoded.Length > maxEncodedWordTextLength)
                    AppendEncodedWord(words, text);
                text.Append(encoded);
            }
            AppendEncodedWord(words, text);
            return name + ": " + words + "\r\n";
        }

        private static void AppendEncodedWord(StringBuilder words, StringBuilder text)
        {
            if (text.Length == 0)
                return;
            if (words.Length > 0)
                words.Append("\r\n ");
            words.Append("=?utf-8?Q?").Append(text).Append("?=");
            text.Clear();
        }

        private static string QEncode(string character)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(character))
            {
                if (b == ' ')
                    result.Append('_');
                else if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || "!*+-/".IndexOf((char)b) >= 0)
                    result.Append((char)b);
                else
                    result.Append('=').Append(b.ToString("X2"));
            }
            return result.ToString();
        }
    }
}
