// Stand-in for the dtSearch Engine's FileConverter: converts text, HTML and XML input to plain
// text (whatever OutputFormat asks for). Other formats are not converted.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace dtSearch.Engine
{
    public enum OutputFormats
    {
        HtmlFragment
    }

    [Flags]
    public enum ConvertFlags
    {
        None = 0,
        TimeLimit = 1,
        InetRaw = 2
    }

    public class FileConverter : IDisposable
    {
        public int InputTypeId { get; set; }
        public string InputFile { get; set; }
        public byte[] InputBytes { get; set; }
        public string OutputFile { get; set; }
        public bool OutputToString { get; set; }
        public string OutputString { get; private set; }
        public OutputFormats OutputFormat { get; set; }
        public ConvertFlags Flags { get; set; }
        public int TimeoutSeconds { get; set; }
        public JobErrorInfo Errors { get; } = new JobErrorInfo();

        public void Execute()
        {
            try
            {
                string text = ToText(InputBytes ?? ReadInputFile());
                if (OutputToString)
                {
                    OutputString = text;
                }
                else
                {
                    File.WriteAllText(OutputFile, text);
                }
            }
            catch (Exception ex)
            {
                Errors.Add(ex);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The input file may still be open for writing by whoever filled it.
        /// </summary>
        private byte[] ReadInputFile()
        {
            using (FileStream input = new FileStream(InputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (MemoryStream bytes = new MemoryStream())
            {
                input.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Decodes the bytes (UTF-8 unless a byte order mark says otherwise); markup gives the text
        /// of its elements and CDATA sections, with HTML entities decoded.
        /// </summary>
        internal static string ToText(byte[] bytes)
        {
            string text;
            using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
            {
                text = reader.ReadToEnd();
            }

            if (!text.TrimStart().StartsWith("<"))
            {
                return text;
            }

            try
            {
                return string.Join(" ", XDocument.Parse(text).DescendantNodes().OfType<XText>().Select(node => node.Value));
            }
            catch (System.Xml.XmlException)
            {
                return WebUtility.HtmlDecode(Regex.Replace(text, @"<!\[CDATA\[|\]\]>|<[^>]*>", " "));
            }
        }
    }
}
