// Stand-in for Redemption's user properties of a message. Each one is an
// "X-Mapi-UserProperty: <type>|<name>|<value>" header field of the message's .eml file (dates
// kept in UTC), written with the message on Save.
using System;
using System.Globalization;
using System.Linq;
using MimeKit;

namespace Redemption
{
    public enum rdoUserPropertyType
    {
        olText,
        olDateTime,
        olYesNo
    }

    public interface IRDOUserProperties
    {
        RDOUserProperty Find(string name);
    }

    public class RDOUserProperties : IRDOUserProperties
    {
        private readonly RDOMail mail;

        internal RDOUserProperties(RDOMail mail)
        {
            this.mail = mail;
        }

        /// <summary>The property of that name (case ignored), or null.</summary>
        public RDOUserProperty Find(string name)
        {
            var header = RDOUserProperty.FieldOf(mail, name);
            return header == null ? null : new RDOUserProperty(mail, name);
        }

        /// <summary>Adds the property without a value, or gives the one already there.</summary>
        public RDOUserProperty Add(string name, rdoUserPropertyType type, object addToFolder = null, object displayFormat = null)
        {
            if (RDOUserProperty.FieldOf(mail, name) == null)
                mail.Message.Headers.Add(RDOMail.UserPropertyField, type + "|" + name + "|");
            return new RDOUserProperty(mail, name);
        }
    }

    public class RDOUserProperty
    {
        private readonly RDOMail mail;
        private readonly string name;

        internal RDOUserProperty(RDOMail mail, string name)
        {
            this.mail = mail;
            this.name = name;
        }

        internal static Header FieldOf(RDOMail mail, string name)
        {
            return mail.Message.Headers.FirstOrDefault(h => h.Field.Equals(RDOMail.UserPropertyField, StringComparison.OrdinalIgnoreCase)
                && h.Value.Split('|').Length == 3 && h.Value.Split('|')[1].Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The stored value as kept in the field: dates in UTC, null when empty or absent.</summary>
        internal static object StoredValue(RDOMail mail, string name)
        {
            var parts = FieldOf(mail, name)?.Value.Split('|');
            if (parts == null || parts[2].Length == 0)
                return null;
            switch ((rdoUserPropertyType)Enum.Parse(typeof(rdoUserPropertyType), parts[0]))
            {
                case rdoUserPropertyType.olDateTime: return DateTime.Parse(parts[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case rdoUserPropertyType.olYesNo: return bool.Parse(parts[2]);
                default: return parts[2];
            }
        }

        /// <summary>Not kept: only whether Outlook would print the property.</summary>
        public bool Printable { get; set; }

        public dynamic Value
        {
            get
            {
                var value = StoredValue(mail, name);
                return value is DateTime date ? date.ToLocalTime() : value;
            }
            set
            {
                var header = FieldOf(mail, name);
                var text = value is DateTime date ? date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString((object)value, CultureInfo.InvariantCulture);
                header.Value = header.Value.Split('|')[0] + "|" + name + "|" + text;
            }
        }
    }
}
