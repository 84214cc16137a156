/*
 * Decodes HTML character references in a string back to plain characters: decimal and hexadecimal
 * numeric references, plus the names in a fixed lookup table. HtmlDecode walks the input from one
 * '&' to the following ';', hands the text between them first to DecodeNumericEntity and then to
 * DecodeNamedEntity, and copies any reference that neither recognises exactly as written. Each
 * reference becomes a single char, so only values that fit in one UTF-16 code unit can be
 * produced. Output is built in a StringBuilder, and literal text between references is copied in
 * slices rather than one character at a time.
 */
namespace BradaTro.Hash
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Provides methods for HTML-encoding and decoding strings.
    /// </summary>
    public static class WebUtility
    {
        #region Fields (1)

        /// <summary>
        /// char reference dictionary here
        /// </summary>
        public static readonly Dictionary<string, char> NamedEntityLookup = new Dictionary<string, char>(StringComparer.Ordinal)
        {
            { "aacute", 'á' },
            { "Aacute", 'Á' },
            { "acirc", 'â' },
            { "Acirc", 'Â' },
            { "acute", '´' },
            { "aelig", 'æ' },
            { "AElig", 'Æ' },
            { "agrave", 'à' },
            { "Agrave", 'À' },
            { "alefsym", 'ℵ' },
            { "alpha", 'α' },
            { "Alpha", 'Α' },
            { "amp", '&' },
            { "and", '∧' },
            { "ang", '∠' },
            { "apos", '\'' },
            { "aring", 'å' },
            { "Aring", 'Å' },
            { "asymp", '≈' },
            { "atilde", 'ã' },
            { "Atilde", 'Ã' },
            { "auml", 'ä' },
            { "Auml", 'Ä' },
            { "bdquo", '„' },
            { "beta", 'β' },
            { "Beta", 'Β' },
            { "brvbar", '¦' },
            { "bull", '•' },
            { "cap", '∩' },
            { "ccedil", 'ç' },
            { "Ccedil", 'Ç' },
            { "cedil", '¸' },
            { "cent", '¢' },
            { "chi", 'χ' },
            { "Chi", 'Χ' },
            { "circ", 'ˆ' },
            { "clubs", '♣' },
            { "cong", '≅' },
            { "copy", '©' },
            { "crarr", '↵' },
            { "cup", '∪' },
            { "curren", '¤' },
            { "dagger", '†' },
            { "Dagger", '‡' },
            { "darr", '↓' },
            { "dArr", '⇓' },
            { "deg", '°' },
            { "delta", 'δ' },
            { "Delta", 'Δ' },
            { "diams", '♦' },
            { "divide", '÷' },
            { "eacute", 'é' },
            { "Eacute", 'É' },
            { "ecirc", 'ê' },
            { "Ecirc", 'Ê' },
            { "egrave", 'è' },
            { "Egrave", 'È' },
            { "empty", '∅' },
            { "emsp", '\u2003' },
            { "ensp", '\u2002' },
            { "epsilon", 'ε' },
            { "Epsilon", 'Ε' },
            { "equiv", '≡' },
            { "eta", 'η' },
            { "Eta", 'Η' },
            { "eth", 'ð' },
            { "ETH", 'Ð' },
            { "euml", 'ë' },
            { "Euml", 'Ë' },
            { "euro", '€' },
            { "exist", '∃' },
            { "fnof", 'ƒ' },
            { "forall", '∀' },
            { "frac12", '½' },
            { "frac14", '¼' },
            { "frac34", '¾' },
            { "frasl", '⁄' },
            { "gamma", 'γ' },
            { "Gamma", 'Γ' },
            { "ge", '≥' },
            { "gt", '>' },
            { "harr", '↔' },
            { "hArr", '⇔' },
            { "hearts", '♥' },
            { "hellip", '…' },
            { "iacute", 'í' },
            { "Iacute", 'Í' },
            { "icirc", 'î' },
            { "Icirc", 'Î' },
            { "iexcl", '¡' },
            { "igrave", 'ì' },
            { "Igrave", 'Ì' },
            { "image", 'ℑ' },
            { "infin", '∞' },
            { "int", '∫' },
            { "iota", 'ι' },
            { "Iota", 'Ι' },
            { "iquest", '¿' },
            { "isin", '∈' },
            { "iuml", 'ï' },
            { "Iuml", 'Ï' },
            { "kappa", 'κ' },
            { "Kappa", 'Κ' },
            { "lambda", 'λ' },
            { "Lambda", 'Λ' },
            { "lang", '〈' },
            { "laquo", '«' },
            { "lArr", '⇐' },
            { "larr", '←' },
            { "lceil", '⌈' },
            { "ldquo", '“' },
            { "le", '≤' },
            { "lfloor", '⌊' },
            { "lowast", '∗' },
            { "loz", '◊' },
            { "lrm", '\u200E' },
            { "lsaquo", '‹' },
            { "lsquo", '‘' },
            { "lt", '<' },
            { "macr", '¯' },
            { "mdash", '—' },
            { "micro", 'µ' },
            { "middot", '·' },
            { "minus", '−' },
            { "mu", 'μ' },
            { "Mu", 'Μ' },
            { "nabla", '∇' },
            { "nbsp", '\u00A0' },
            { "ndash", '–' },
            { "ne", '≠' },
            { "ni", '∋' },
            { "not", '¬' },
            { "notin", '∉' },
            { "nsub", '⊄' },
            { "ntilde", 'ñ' },
            { "Ntilde", 'Ñ' },
            { "nu", 'ν' },
            { "Nu", 'Ν' },
            { "oacute", 'ó' },
            { "Oacute", 'Ó' },
            { "ocirc", 'ô' },
            { "Ocirc", 'Ô' },
            { "oelig", 'œ' },
            { "OElig", 'Œ' },
            { "ograve", 'ò' },
            { "Ograve", 'Ò' },
            { "oline", '‾' },
            { "omega", 'ω' },
            { "Omega", 'Ω' },
            { "omicron", 'ο' },
            { "Omicron", 'Ο' },
            { "oplus", '⊕' },
            { "or", '∨' },
            { "ordf", 'ª' },
            { "ordm", 'º' },
            { "oslash", 'ø' },
            { "Oslash", 'Ø' },
            { "otilde", 'õ' },
            { "Otilde", 'Õ' },
            { "otimes", '⊗' },
            { "ouml", 'ö' },
            { "Ouml", 'Ö' },
            { "para", '¶' },
            { "part", '∂' },
            { "permil", '‰' },
            { "perp", '⊥' },
            { "phi", 'φ' },
            { "Phi", 'Φ' },
            { "pi", 'π' },
            { "Pi", 'Π' },
            { "piv", 'ϖ' },
            { "plusmn", '±' },
            { "pound", '£' },
            { "prime", '′' },
            { "Prime", '″' },
            { "prod", '∏' },
            { "prop", '∝' },
            { "psi", 'ψ' },
            { "Psi", 'Ψ' },
            { "quot", '"' },
            { "radic", '√' },
            { "rang", '〉' },
            { "raquo", '»' },
            { "rarr", '→' },
            { "rArr", '⇒' },
            { "rceil", '⌉' },
            { "rdquo", '”' },
            { "real", 'ℜ' },
            { "reg", '®' },
            { "rfloor", '⌋' },
            { "rho", 'ρ' },
            { "Rho", 'Ρ' },
            { "rlm", '\u200F' },
            { "rsaquo", '›' },
            { "rsquo", '’' },
            { "sbquo", '‚' },
            { "scaron", 'š' },
            { "Scaron", 'Š' },
            { "sdot", '⋅' },
            { "sect", '§' },
            { "shy", '\u00AD' },
            { "sigma", 'σ' },
            { "Sigma", 'Σ' },
            { "sigmaf", 'ς' },
            { "sim", '∼' },
            { "spades", '♠' },
            { "sub", '⊂' },
            { "sube", '⊆' },
            { "sum", '∑' },
            { "sup", '⊃' },
            { "sup1", '¹' },
            { "sup2", '²' },
            { "sup3", '³' },
            { "supe", '⊇' },
            { "szlig", 'ß' },
            { "tau", 'τ' },
            { "Tau", 'Τ' },
            { "there4", '∴' },
            { "theta", 'θ' },
            { "Theta", 'Θ' },
            { "thetasym", 'ϑ' },
            { "thinsp", '\u2009' },
            { "thorn", 'þ' },
            { "THORN", 'Þ' },
            { "tilde", '˜' },
            { "times", '×' },
            { "trade", '™' },
            { "uacute", 'ú' },
            { "Uacute", 'Ú' },
            { "uarr", '↑' },
            { "uArr", '⇑' },
            { "ucirc", 'û' },
            { "Ucirc", 'Û' },
            { "ugrave", 'ù' },
            { "Ugrave", 'Ù' },
            { "uml", '¨' },
            { "upsih", 'ϒ' },
            { "upsilon", 'υ' },
            { "Upsilon", 'Υ' },
            { "uuml", 'ü' },
            { "Uuml", 'Ü' },
            { "weierp", '℘' },
            { "xi", 'ξ' },
            { "Xi", 'Ξ' },
            { "yacute", 'ý' },
            { "Yacute", 'Ý' },
            { "yen", '¥' },
            { "yuml", 'ÿ' },
            { "Yuml", 'Ÿ' },
            { "zeta", 'ζ' },
            { "Zeta", 'Ζ' },
            { "zwj", '\u200D' },
            { "zwnj", '\u200C' },
        };

        #endregion Fields (1)

        #region Methods (3)

        // Public Methods (1) 

        /// <summary>
        /// Produces a string whose HTML character references have been decoded back to their simple-text equivalents. 
        /// </summary>
        /// <param name="value">The encoded input string. Can be null or Empty.</param>
        /// <returns>The decoded output string.</returns>
        public static string HtmlDecode(string value)
        {
            // Null, empty, or '&'-free input is returned as the very same string, so the common
            // case of plain text skips all allocation.
            if (string.IsNullOrEmpty(value) || value.IndexOf('&') == -1) return value;
            var output = new StringBuilder();

            // Index of the first character of value not yet copied to output; every literal slice
            // is appended from here.
            int lastPos = 0;
            // Exits only through the breaks below; each pass either consumes one '&' to ';' pair
            // or moves lastPos forward to a later '&', so the loop always advances.
            while (true)
            {
                int ampPos = value.IndexOf('&', lastPos);
                // No further '&': everything from lastPos on is literal and gets copied after the
                // loop.
                if (ampPos == -1) break;

                int semiPos = value.IndexOf(';', ampPos + 1);
                // An '&' with no ';' after it cannot start a reference, so it and the rest of the
                // string are copied verbatim after the loop; "a &b" comes out unchanged.
                if (semiPos == -1) break;

                // A later '&' before the ';' means the first one does not start an entity. Text up
                // to that '&' is copied and the scan restarts there. Example: "a & b &amp;" keeps
                // "a & b " and decodes the last entity.
                int tmpAmpPos = value.IndexOf('&', ampPos + 1, semiPos - ampPos - 1);
                if (tmpAmpPos != -1)
                {
                    output.Append(value, lastPos, tmpAmpPos - lastPos);
                    // The later '&' becomes the new lastPos, so the next pass finds it as ampPos
                    // and tries it as the start of a reference.
                    lastPos = tmpAmpPos;
                    continue;
                }

                // Copies the literal text between the previous reference (or the start) and this
                // '&'; skipped when the '&' sits exactly at lastPos.
                if (ampPos > lastPos)
                {
                    output.Append(value, lastPos, ampPos - lastPos);
                }
                // Moved past the ';' before decoding, so the reference is consumed whether or not
                // it decodes.
                lastPos = semiPos + 1;

                // The text strictly between the delimiters, for example "#x41" from "&#x41;" or
                // "amp" from "&amp;".
                string entity = value.Substring(ampPos + 1, semiPos - ampPos - 1);

                char decodedValue;
                // Numeric decoding is tried first; the short-circuit means the named lookup only
                // runs when the entity is not a parsable numeric reference.
                if (DecodeNumericEntity(entity, out decodedValue) || DecodeNamedEntity(entity, out decodedValue))
                {
                    output.Append(decodedValue);
                }
                else
                {
                    // An unrecognised reference such as "&foo;" is copied whole, including both
                    // the '&' and the ';'.
                    output.Append(value, ampPos, semiPos - ampPos + 1);
                }
            }
            // Copies the tail: text after the last consumed ';', or from an unmatched '&' onward.
            output.Append(value, lastPos, value.Length - lastPos);

            return output.ToString();
        }

        // Private Methods (2) 

        /// <summary>
        /// Decodes the numeric entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="result">The result.</param>
        /// <returns>true if the entity was decoded; otherwise, false.</returns>
        private static bool DecodeNumericEntity(string entity, out char result)
        {
            // Requires at least two characters so that entity[1] can be read; a bare "#" fails and
            // falls through to the named lookup.
            if (entity.Length >= 2 && entity[0] == '#')
            {
                if (entity[1] == 'x' || entity[1] == 'X')
                {
                    // Drops the "#x" prefix; "#x41" leaves "41", which parses as hex 0x41 = 65 and
                    // yields 'A'. A "#x" with no digits fails to parse and returns false.
                    string entityNum = entity.Substring(2);
                    ushort resultTemp;
                    // Parsing into ushort caps values at 65535, so "#x10000" fails and is later
                    // copied verbatim; AllowHexSpecifier takes bare hex digits only, with no "0x"
                    // prefix and no sign.
                    if (ushort.TryParse(entityNum, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out resultTemp))
                    {
                        result = (char)resultTemp;
                        return true;
                    }
                }
                else
                {
                    // Drops only the "#"; "#65" leaves "65", which yields 'A'.
                    string entityNum = entity.Substring(1);
                    ushort resultTemp;
                    // NumberStyles.Integer also allows surrounding whitespace and a leading sign,
                    // so "# 65" decodes too, while negative values and values over 65535 fail.
                    if (ushort.TryParse(entityNum, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out resultTemp))
                    {
                        result = (char)resultTemp;
                        return true;
                    }
                }
            }

            // The out parameter has to be assigned on every path; the '\0' is never used because
            // the caller only reads it after a true return.
            result = default(char);
            return false;
        }

        /// <summary>
        /// Decodes the name entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="result">The result.</param>
        /// <returns>true if the entity was decoded; otherwise, false.</returns>
        private static bool DecodeNamedEntity(string entity, out char result)
        {
            // The table's ordinal comparer makes names case-sensitive: "Alpha" and "alpha" map to
            // different characters, and "AMP" is not a key, so "&AMP;" is left as written.
            return NamedEntityLookup.TryGetValue(entity, out result);
        }

        #endregion Methods (3)
    }
}
