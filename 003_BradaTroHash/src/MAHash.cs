namespace BradaTro.Hash
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Class to compute ISIS native hash
    /// </summary>
    public class MAHash
    {
        #region Constants (4)

        /// <summary>
        /// The date format
        /// </summary>
        private const string _DATEFORMAT = "yyyy'-'MM'-'dd' 'HH':'mm':'ss";
        /// <summary>
        /// The log event category
        /// </summary>
        private const string _CAT = "BradaTro.Hash";
        /// <summary>
        /// multiplier
        /// </summary>
        private const int primeMultiplier = 43;
        /// <summary>
        /// The HTML tag pattern
        /// </summary>
        private const string _HTML_TAG_PATTERN = @"<.*?>";

        #endregion Constants (4)

        #region Fields (3)

        /// <summary>
        /// vCalendar start tag (case-senstive)
        /// </summary>
        private string calendarStartTag = "BEGIN:VCALENDAR";

        /// <summary>
        /// The calendar ignore fields
        /// </summary>
        private string[] calendarIgnoreFields = new[] { "LAST-MODIFIED", "DTSTAMP" };

        /// <summary>
        /// The hash settings
        /// </summary>
        protected HashSettings hashSettings;

        #endregion Fields (3)

        #region Constructors (3)

        /// <summary>
        /// Initializes a new instance of the <see cref="MAHash" /> class.
        /// </summary>
        public MAHash()
        {
            // The default combines all six criteria with StripBody, giving 127. CaseSensitive is
            // not set, so the hashed text is lower-cased.
            int hashSettingsValue =
                   (int)HashSettings.SettingValues.Subject |
                   (int)HashSettings.SettingValues.Recipients |
                   (int)HashSettings.SettingValues.Body |
                   (int)HashSettings.SettingValues.AttachmentsCount |
                   (int)HashSettings.SettingValues.AttachmentsSize |
                   (int)HashSettings.SettingValues.SentDate |
                   (int)HashSettings.SettingValues.StripBody;


            this.Init(hashSettingsValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MAHash" /> class.
        /// </summary>
        /// <param name="settingsIntValue">The settings int value.</param>
        public MAHash(int settingsIntValue)
        {
            this.Init(settingsIntValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MAHash" /> class.
        /// Please make sure that atleast 3 options are selected to compute a hash.
        /// Having lesser than 3 results in an <see cref="ApplicationException"/>.
        /// </summary>
        /// <param name="settingValues">The setting values.</param>
        public MAHash(HashSettings.SettingValues settingValues)
        {
            this.Init((int)settingValues);
        }

        #endregion Constructors (3)

        #region Methods (11)

        // Internal Methods (3) 

        /// <summary>
        /// Initializes the specified hash settings value.
        /// </summary>
        /// <param name="hashSettingsValue">The hash settings value.</param>
        internal void Init(int hashSettingsValue)
        {
            this.hashSettings = new HashSettings(hashSettingsValue);
            // Runs first, so invalid settings throw before any configuration is read.
            this.hashSettings.Check();

            // A non-empty setting replaces the default list entirely. Items are split on commas
            // without trimming, so surrounding spaces become part of a field name.
            string appSettingFields = ConfigurationManager.AppSettings["CalendarIgnoreFields"];
            if (!string.IsNullOrEmpty(appSettingFields))
            {
                try
                {
                    this.calendarIgnoreFields = appSettingFields.Split(',');
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Error: Could not retrieve user set fields. Failed with [{0}]", e.ToString()), _CAT);
                }
            }

            // Built only for the trace line below; it has no effect on hashing.
            StringBuilder calendarFieldsInLine = new StringBuilder();
            if (calendarIgnoreFields != null && calendarIgnoreFields.Length > 0)
            {
                calendarIgnoreFields.ToList()
                    .ForEach(field => 
                        { 
                            calendarFieldsInLine.Append(field);
                            calendarFieldsInLine.Append(";"); 
                        } );    
            }

            Trace.WriteLine(string.Format("Init: Calendar Ignore Fields [{0}]",  calendarFieldsInLine.ToString()), _CAT);
        }

        /// <summary>
        /// Truncates the milli seconds.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <returns>DateTime truncated user requested sent date to compute the hash</returns>
        internal static DateTime truncateMilliSeconds(DateTime dt)
        {
            long ticks = dt.Ticks;
            // Drops the sub-second part. Example: a time ending in .750 seconds loses those
            // 7,500,000 ticks. The result has DateTimeKind.Unspecified.
            ticks -= (ticks % TimeSpan.TicksPerSecond);

            return new DateTime(ticks);
        }

        /// <summary>
        /// Strips the body of UI adornments.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// User requested body strip for hash computation
        /// </returns>
        internal static string stripBody(string input)
        {
            // Decoding runs first, so entity-encoded tags become real tags and are removed below.
            // Removing whitespace also turns "< style" into "<style", which the search below then
            // finds.
            input = WebUtility.HtmlDecode(input);
            input = StringExtensions.RemoveWhitespaces(input);

            int startStylePos = 0;
            while (startStylePos >= 0)
            {
                // The match is ordinal and case-sensitive; an upper-case "<STYLE" is not handled
                // by this loop.
                int styleStart = input.IndexOf("<style", startStylePos, StringComparison.Ordinal);
                if (styleStart == -1) break;

                // 8 is the length of "</style>", so the closing tag is removed along with the
                // block.
                int styleEnd = input.IndexOf("</style>", styleStart + 5, StringComparison.Ordinal);
                if (styleEnd >= 0)
                {
                    input = input.Remove(styleStart, styleEnd - styleStart + 8);
                    // The search restarts at the same index because the text after it has shifted
                    // left.
                    startStylePos = styleStart;
                }
                else
                {
                    // An unclosed "<style" is left in place, and the search moves past it.
                    startStylePos = styleStart + 5;
                }
            }

            // Same removal for title blocks; "</title>" is also 8 characters.
            startStylePos = 0;
            while (startStylePos >= 0)
            {
                int styleStart = input.IndexOf("<title", startStylePos, StringComparison.Ordinal);
                if (styleStart == -1) break;

                int styleEnd = input.IndexOf("</title>", styleStart + 5, StringComparison.Ordinal);
                if (styleEnd >= 0)
                {
                    input = input.Remove(styleStart, styleEnd - styleStart + 8);
                    startStylePos = styleStart;
                }
                else
                {
                    startStylePos = styleStart + 5;
                }
            }

            // The lazy pattern removes each tag up to its first '>', keeping the text between
            // tags.
            return regxHtmlTag.Replace(input, string.Empty);
        }

        // Public Methods (6) 

        /// <summary>
        /// Computes the ISIS Native HASH
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="recipients">The recipients.</param>
        /// <param name="attachmentsSize">The attachments size.</param>
        /// <param name="attachmentsCount">The attachments count.</param>
        /// <param name="dateSent">The date sent.</param>
        /// <param name="body">The body.</param>
        /// <returns>Byte array of the computed hash</returns>
        public byte[] ComputeSISHashB(
            string subject,
            string[] recipients,
            int attachmentsSize,
            int attachmentsCount,
            DateTime dateSent,
            string body)
        {
            // The switch level comes from the "Global" entry in configuration and gates only the
            // verbose traces.
            TraceSwitch traceSwitch = new TraceSwitch("Global", "All purpose switch");

            byte[] hash;
            // Null subject and body are hashed as empty. Recipients has no such default and must
            // be non-null when the Recipients flag is set.
            subject = subject ?? string.Empty;
            body = body ?? string.Empty;

            var tempRecips = new StringBuilder(100);

            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.Subject) == (int)HashSettings.SettingValues.Subject)
            {
                Trace.WriteLine(string.Format("Adding subject [{0}]", subject), _CAT);
                // Fields are appended with no separator in a fixed order. Reordering these blocks
                // changes every hash already stored.
                tempRecips.Append(subject.Trim());
            }


            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.Recipients) 
                    == (int)HashSettings.SettingValues.Recipients)
            {
                for (int i = 0; i < recipients.Length; i++)
                {
                    // Writes back into the caller's array, so the caller sees recipients with
                    // whitespace removed.
                    recipients[i] = StringExtensions.RemoveWhitespaces(recipients[i]);
                    if (traceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine(string.Format(">>Adding recipients unsorted [{0}]", recipients[i]), _CAT);
                    }
                }

                // Sort recipients before adding
                var recips = new List<string>(recipients);
                // Sorting makes the hash independent of recipient order. The comparison ignores
                // case, and the next step lower-cases each entry.
                recips.Sort(StringComparer.OrdinalIgnoreCase);
                
                for (int i = 0; i < recips.Count; i++)
                {
                    tempRecips.Append(recips[i].ToLowerInvariant());
                    if (traceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine(string.Format(">>Adding recipients sorted [{0}]", recips[i]), _CAT);
                    }
                }
            }

            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.AttachmentsSize)
                    == (int)HashSettings.SettingValues.AttachmentsSize)
            {
                if (traceSwitch.TraceVerbose)
                {
                    Trace.WriteLine(string.Format("Adding attachments size [{0}]", attachmentsSize.ToString()), _CAT);
                }

                tempRecips.Append(attachmentsSize.ToString());
            }

            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.AttachmentsCount)
                    == (int)HashSettings.SettingValues.AttachmentsCount)
            {
                if (traceSwitch.TraceVerbose)
                {
                    Trace.WriteLine(string.Format("Adding attachments count [{0}]", attachmentsCount.ToString()), _CAT);
                }

                tempRecips.Append(attachmentsCount.ToString());
            }

            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.SentDate)
                    == (int)HashSettings.SettingValues.SentDate)
            {
                if (traceSwitch.TraceVerbose)
                {
                    Trace.WriteLine(string.Format("Adding date sent count [{0}]", truncateMilliSeconds(dateSent.ToUniversalTime()).ToString(_DATEFORMAT)), _CAT);
                }

                // Uses UTC at whole-second resolution with a fixed 19-character pattern, so the
                // same instant hashes alike across time zones.
                tempRecips.Append(truncateMilliSeconds(dateSent.ToUniversalTime()).ToString(_DATEFORMAT));
            }

            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.Body)
                    == (int)HashSettings.SettingValues.Body)
            {

                if (traceSwitch.TraceVerbose)
                {
                    Trace.WriteLine(string.Format("Adding body with length before stripping {0}", body.Length), _CAT);
                }

                if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.StripBody)
                        == (int)HashSettings.SettingValues.StripBody)
                {
                    string strippedBody = stripBody(body);
                    tempRecips.Append(strippedBody);

                    if (traceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine(string.Format("Adding body with length after stripping {0}", strippedBody.Length), _CAT);
                    }
                }
                else
                {
                    tempRecips.Append(body);
                }
            }

            string strData = null;
            if ((this.hashSettings.SettingValue & (int)HashSettings.SettingValues.CaseSensitive)
                    == (int)HashSettings.SettingValues.CaseSensitive)
            {
                if (traceSwitch.TraceVerbose)
                {
                    Trace.WriteLine("Adding case sensitive", _CAT);
                }

                strData = tempRecips.ToString();
            }
            else
            {
                // Without CaseSensitive, the whole combined string is lower-cased, including the
                // body.
                strData = tempRecips.ToString().ToLowerInvariant();
            }

            byte[] arrData = Encoding.UTF8.GetBytes(strData);

            // GetHashAlgorithm returns SHA-256, so the result is 32 bytes despite the variable
            // name.
            using (HashAlgorithm cryptoMD5 = GetHashAlgorithm())
            {
                hash = cryptoMD5.ComputeHash(arrData);
            }

            return hash;
        }

        /// <summary>
        /// Computes the ISIS Native HASH
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="recipients">The recipients.</param>
        /// <param name="attachmentsSize">The attachments size.</param>
        /// <param name="attachmentsCount">The attachments count.</param>
        /// <param name="dateSent">The date sent.</param>
        /// <param name="body">The body.</param>
        /// <returns>hex string of the hash computed</returns>
        public string ComputeSISHashS(
            string subject,
            string[] recipients,
            int attachmentsSize,
            int attachmentsCount,
            DateTime dateSent,
            string body)
        {
            byte[] hash = ComputeSISHashB(
                subject,
                recipients,
                attachmentsSize,
                attachmentsCount,
                dateSent,
                body);

            return ConvertHashToString(hash);
        }

        /// <summary>
        /// Computes the ISIS Native HASH For a Calendar Entry
        /// </summary>
        /// <param name="vCalContent">Content of the v cal.</param>
        /// <returns>Byte array of a computed has</returns>
        public byte[] ComputeSISHashCalendarB(string vCalContent)
        {
            TraceSwitch traceSwitch = new TraceSwitch("Global", "All purpose switch");
            Trace.WriteLine("ComputeSISHashCalendarB: >>", _CAT);

            byte[] hash;
            int index = -1;

            if (traceSwitch.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "VCal Original [{0}]", vCalContent), _CAT);
            }

            //Remove anything preceeding the vCalendar header
            int headerStart = vCalContent.IndexOf(calendarStartTag);
            if (headerStart > 1)
            {
                vCalContent = vCalContent.Remove(0, headerStart);
            }

            if (traceSwitch.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "VCal Header Stripped Prior to Sorting [{0}]", vCalContent), _CAT);
            }

            for (int i = 0; i < calendarIgnoreFields.Length; i++)
            {

                // Removes every line that contains the field name anywhere, together with its line
                // ending. The match is ordinal, and the loop repeats until no occurrence remains.
                while ((index = vCalContent.IndexOf(calendarIgnoreFields[i], StringComparison.Ordinal)) != -1)
                {
                    Trace.WriteLine(string.Format("ComputeSISHashCalendarB: Found [{0}] at index [{1}]", calendarIgnoreFields[i], index), _CAT);
                    int endIndex = vCalContent.IndexOf(Environment.NewLine, index);

                    vCalContent = endIndex == -1
                        ? vCalContent.Remove(index)
                        : vCalContent.Remove(index, endIndex - index + 2);
                    Trace.WriteLine("ComputeSISHashCalendarB: Removed", _CAT);
                }
            }

            // Sorting makes the hash independent of property order. Splitting on '\n' leaves '\r'
            // on each line; it is removed below.
            string[] splitLines = vCalContent.Split(new[] { '\n' });
            Array.Sort(splitLines);
            vCalContent = string.Join(string.Empty, splitLines);

            // Remove extra chars which are not needed after we sort
            vCalContent = vCalContent.Replace("\r", string.Empty).Replace("\n", string.Empty);
            if (traceSwitch.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "VCal Sorted and Stripped [{0}]", vCalContent), _CAT);
            }

            byte[] arrData = Encoding.UTF8.GetBytes(vCalContent);

            using (HashAlgorithm cryptoMD5 = GetHashAlgorithm())
            {
                hash = cryptoMD5.ComputeHash(arrData);
            }

            Trace.WriteLine("ComputeSISHashCalendarB: <<", _CAT);
            return hash;
        }

        /// <summary>
        /// Computes the SIS hash calendar s.
        /// </summary>
        /// <param name="vCalContent">Content of the v cal.</param>
        /// <returns>Hex string of a computed has</returns>
        public string ComputeSISHashCalendarS(string vCalContent)
        {
            byte[] hash = ComputeSISHashCalendarB(vCalContent);

            return ConvertHashToString(hash);
        }

        /// <summary>
        /// Computes the ISIS native hash for a file
        /// </summary>
        /// <param name="fileContents">The file contents.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Byte array of a computed has</returns>
        public byte[] ComputeSISHashFileB(Stream fileContents, string fileName)
        {
            Trace.WriteLine(string.Format("ComputeSISHashFileB: For [{0}]>>", fileName), _CAT);
            byte[] hash = null;

            // The file name is appended after the contents, so identical bytes stored under
            // different names hash differently.
            var mFileName = new MemoryStream(Encoding.UTF8.GetBytes(fileName));
            // fileContents must be readable and seekable, or the constructor throws. Reading
            // starts at the beginning of the contents whatever its current position.
            var concatBufferStream = new ConcatStream(new[] { fileContents, mFileName });

            using (HashAlgorithm cryptoMd5 = GetHashAlgorithm())
            {
                hash = cryptoMd5.ComputeHash(concatBufferStream);
            }

            Trace.WriteLine("ComputeSISHashFileB: <<", _CAT);
            return hash;
        }

        /// <summary>
        /// Computes the ISIS native hash for a file
        /// </summary>
        /// <param name="fileContents">The file contents.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Hex string of a computed has</returns>
        public string ComputeSISHashFileS(Stream fileContents, string fileName)
        {
            byte[] hash = this.ComputeSISHashFileB(fileContents, fileName);

            return ConvertHashToString(hash);
        }

        // Private Methods (2) 

        /// <summary>
        /// Converts the hash to string.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <returns>
        /// String representation of a hash
        /// </returns>
        private string ConvertHashToString(byte[] hash)
        {
            // A 32-byte digest gives 64 upper-case hex characters.
            var hashString = new StringBuilder(64);

            foreach (byte b in hash)
            {
                hashString.Append(b.ToString("X2"));
            }

            string retString = hashString.ToString();
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Hash value {0}", retString), _CAT);

            return retString;
        }

        /// <summary>
        /// Gets the hash algorithm.
        /// </summary>
        /// <returns>
        /// Hash Algorithm
        /// </returns>
        private static HashAlgorithm GetHashAlgorithm()
        {
            // A new instance is returned on each call, and every caller disposes it.
            return new SHA256Managed();
        }

        // Fields (1) 

        /// <summary>
        /// The regx HTML tag
        /// </summary>
        private static Regex regxHtmlTag = new Regex(_HTML_TAG_PATTERN, RegexOptions.Compiled);

        #endregion Methods (11)
    }
}
