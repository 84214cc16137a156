// Stand-in for the SQL-like restriction that Redemption's RDOItems.Find takes:
// "[SELECT ... FROM Folder] [WHERE] <condition>" with AND, OR, NOT, parentheses, =, <>, <, >,
// <=, >=, LIKE ('%' and '_'), IS [NOT] NULL. Names are MessageClass, ReceivedTime and Start, or
// (quoted or not) a user property. Dates in the restriction are UTC; a missing value matches
// only IS NULL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Redemption
{
    internal class RDOFilter
    {
        private static readonly Regex TokenPattern = new Regex(@"\s*('(?:[^']|'')*'|""[^""]*""|<>|!=|<=|>=|[=<>(),]|[^\s=<>!(),'""]+)");
        private readonly List<string> tokens = new List<string>();
        private int next;
        private readonly Func<RDOMail, bool> condition;

        public RDOFilter(string restriction)
        {
            for (var match = TokenPattern.Match(restriction); match.Success && match.Length > 0; match = match.NextMatch())
                tokens.Add(match.Groups[1].Value);
            var where = tokens.FindIndex(t => Is(t, "WHERE"));
            if (tokens.Count > 0 && Is(tokens[0], "SELECT"))
                next = where < 0 ? tokens.Count : where;
            if (next < tokens.Count && Is(tokens[next], "WHERE"))
                next++;
            condition = next < tokens.Count ? Or() : (mail => true);
            if (next < tokens.Count)
                throw new ArgumentException("Unexpected \"" + tokens[next] + "\" in restriction: " + restriction);
        }

        public bool Matches(RDOMail mail)
        {
            return condition(mail);
        }

        /// <summary>The property id of a MAPI tag given as a number or a DASL name, -1 when neither.</summary>
        internal static int PropertyId(object propTag)
        {
            var dasl = Regex.Match(propTag as string ?? "", @"proptag/0x([0-9A-Fa-f]{4})");
            if (dasl.Success)
                return int.Parse(dasl.Groups[1].Value, NumberStyles.HexNumber);
            return propTag is int || propTag is long || propTag is uint ? (int)((Convert.ToInt64(propTag) >> 16) & 0xFFFF) : -1;
        }

        private static bool Is(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private string Take()
        {
            if (next >= tokens.Count)
                throw new ArgumentException("Restriction ends too early.");
            return tokens[next++];
        }

        private bool Accept(string keyword)
        {
            if (next < tokens.Count && Is(tokens[next], keyword))
            {
                next++;
                return true;
            }
            return false;
        }

        private Func<RDOMail, bool> Or()
        {
            var left = And();
            while (Accept("OR"))
            {
                var l = left;
                var right = And();
                left = mail => l(mail) || right(mail);
            }
            return left;
        }

        private Func<RDOMail, bool> And()
        {
            var left = Not();
            while (Accept("AND"))
            {
                var l = left;
                var right = Not();
                left = mail => l(mail) && right(mail);
            }
            return left;
        }

        private Func<RDOMail, bool> Not()
        {
            if (Accept("NOT"))
            {
                var inner = Not();
                return mail => !inner(mail);
            }
            if (Accept("("))
            {
                var inner = Or();
                if (!Accept(")"))
                    throw new ArgumentException("Missing \")\" in restriction.");
                return inner;
            }
            return Comparison();
        }

        private Func<RDOMail, bool> Comparison()
        {
            var name = Take().Trim('"');
            if (Accept("IS"))
            {
                var negate = Accept("NOT");
                if (!Is(Take(), "NULL"))
                    throw new ArgumentException("Expected NULL after IS in restriction.");
                return mail => (ValueOf(mail, name) == null) != negate;
            }
            var op = Accept("NOT") ? "NOT LIKE" : Take().ToUpperInvariant();
            if (op == "NOT LIKE" && !Accept("LIKE"))
                throw new ArgumentException("Expected LIKE after NOT in restriction.");
            var literal = Take();
            literal = literal.StartsWith("'") ? literal.Substring(1, literal.Length - 2).Replace("''", "'") : literal;
            if (op == "LIKE" || op == "NOT LIKE")
            {
                var pattern = new Regex("^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return mail => ValueOf(mail, name) is object value && pattern.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture)) == (op == "LIKE");
            }
            return mail => ValueOf(mail, name) is object value && Holds(op, Compare(value, literal));
        }

        private static object ValueOf(RDOMail mail, string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "MESSAGECLASS": return mail.MessageClass;
                case "RECEIVEDTIME": return mail.ReceivedTime == default(DateTime) ? (object)null : mail.ReceivedTime;
                case "START": return mail.Calendar == null ? (object)null : mail.CalendarStart;
                // Any other name, Subject among them, is looked up as a user property in this
                // stub, whereas Redemption's Find matches such a name against the message's own
                // property.
                default: return RDOUserProperty.StoredValue(mail, name);
            }
        }

        private static int Compare(object value, string literal)
        {
            if (value is DateTime date)
                return date.ToUniversalTime().CompareTo(DateTime.Parse(literal, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
            if (value is bool flag)
                return flag.CompareTo(literal == "1" || Is(literal, "true"));
            if (value is int number)
                return ((double)number).CompareTo(double.Parse(literal, CultureInfo.InvariantCulture));
            return string.Compare((string)value, literal, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Holds(string op, int comparison)
        {
            switch (op)
            {
                case "=": return comparison == 0;
                case "<>":
                case "!=": return comparison != 0;
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                case "<=": return comparison <= 0;
                case ">=": return comparison >= 0;
                default: throw new ArgumentException("Unknown operator \"" + op + "\" in restriction.");
            }
        }
    }
}
