using System;
using System.Globalization;

namespace BradaTro.Search.Base.Fields
{
    /// <summary>
    /// One field of an indexed message, in the form dtSearch reads from DocFields: the name, a tab,
    /// the value (tabs in it become spaces) and a tab.
    /// </summary>
    public abstract class IndexableField
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string Name { get; private set; }
        public string Value { get; private set; }

        protected IndexableField(string name, string value)
        {
            Name = name;
            Value = value ?? string.Empty;
        }

        public string AsDtSearchFormattedString
        {
            get { return Name + "\t" + Value.Replace('\t', ' ') + "\t"; }
        }

        protected static string Date(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        protected static string Days(DateTime date)
        {
            return ((long)(date.ToUniversalTime() - Epoch).TotalDays).ToString(CultureInfo.InvariantCulture);
        }

        protected static string Seconds(DateTime date)
        {
            return ((long)(date.ToUniversalTime() - Epoch).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
