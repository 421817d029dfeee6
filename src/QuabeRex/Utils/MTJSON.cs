/*
 * Converts between JSON text and MTJSONObject trees. Deserialize runs a recursive-descent reader:
 * ParseValue dispatches on the first non-space character and recurses for dict members and list
 * items, while ParseString decodes quoted text. A single position passed by ref is advanced by
 * every helper, so each one resumes where the last one stopped. Serialize walks any value with
 * WriteValue and hands MTJSONObject to its own Write, which calls back into WriteNumber and
 * WriteString, so both writers share one escaping and number format. Reading is lenient: trailing
 * commas, any escaped character and a leading byte order mark are accepted.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>
    /// Reads JSON text into MTJSONObject values and writes values (MTJSONObject, dictionaries,
    /// lists, strings, numbers, bools, enums as their names) back as JSON text.
    /// </summary>
    public static class MTJSON
    {
        /// <summary>
        /// Parses JSON text; no text (null) gives null. With quiet set, empty or bad text gives
        /// null (with a warning in the log) instead of an exception.
        /// </summary>
        public static MTJSONObject Deserialize(string json, bool quiet = false)
        {
            // A null input returns before the try, so it gives null whether or not quiet is set;
            // an empty string goes on to ParseValue and fails with "unexpected end".
            if (json == null) return null;
            try
            {
                int pos = 0;
                MTJSONObject result = ParseValue(json, ref pos);
                SkipSpace(json, ref pos);
                // ParseValue stops after one complete value, so anything left after trailing
                // space, as in "{} x" or two values back to back, is rejected here rather than
                // ignored.
                if (pos != json.Length) throw new FormatException("extra text at " + pos);
                return result;
            }
            catch (Exception e)
            {
                if (!quiet) throw;
                Debug.LogWarning("MTJSON.Deserialize: " + e.Message);
                return null;
            }
        }

        public static string Serialize(object value)
        {
            StringBuilder sb = new StringBuilder();
            WriteValue(sb, value);
            return sb.ToString();
        }

        /// <summary>
        /// The checks run in a set order because the categories overlap: string is both
        /// IConvertible and IEnumerable, enums and chars are IConvertible and would otherwise print
        /// unquoted, and dictionaries are also enumerable, so each broader test comes after the
        /// narrower ones.
        /// </summary>
        private static void WriteValue(StringBuilder sb, object value)
        {
            if (value == null) { sb.Append("null"); return; }
            MTJSONObject json = value as MTJSONObject;
            if (json != null) { json.Write(sb); return; }
            if (value is string) { WriteString(sb, (string)value); return; }
            if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
            if (value is Enum || value is char) { WriteString(sb, value.ToString()); return; }
            // Floating types are caught before the IConvertible branch so they get round-trip
            // formatting and WriteNumber's handling of NaN and infinity.
            if (value is float || value is double || value is decimal)
            {
                WriteNumber(sb, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return;
            }
            // Mainly integral types reach this point; invariant culture keeps locale separators
            // out, so 1234 is written as 1234.
            if (value is IConvertible)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            IDictionary map = value as IDictionary;
            if (map != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry p in map)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    // Keys of any type become quoted text, so a dictionary keyed by 7 writes "7".
                    WriteString(sb, Convert.ToString(p.Key, CultureInfo.InvariantCulture));
                    sb.Append(':');
                    WriteValue(sb, p.Value);
                }
                sb.Append('}');
                return;
            }
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in items)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteValue(sb, item);
                }
                sb.Append(']');
                return;
            }
            // Anything not recognized above is written as its ToString text in quotes.
            WriteString(sb, value.ToString());
        }

        internal static void WriteNumber(StringBuilder sb, double v)
        {
            // JSON has no literal for NaN or infinity, so they are written as 0; otherwise "R"
            // gives text that parses back to the same double.
            if (double.IsNaN(v) || double.IsInfinity(v)) sb.Append('0');
            else sb.Append(v.ToString("R", CultureInfo.InvariantCulture));
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        private static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            // char.IsWhiteSpace does not treat U+FEFF as space, so a byte order mark is skipped
            // only at the very start of the text, after which whitespace skipping resumes.
            if (pos == 0 && s.Length > 0 && s[0] == '\uFEFF') { pos++; SkipSpace(s, ref pos); }
        }

        private static FormatException Bad(string s, int pos)
        {
            // The message names the unexpected character and its offset, or reports end of text
            // when pos has run past the end.
            return new FormatException(pos < s.Length ? "unexpected '" + s[pos] + "' at " + pos : "unexpected end");
        }

        private static MTJSONObject ParseValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) throw Bad(s, pos);
            char c = s[pos];
            if (c == '{')
            {
                MTJSONObject o = MTJSONObject.CreateDict();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == '}') { pos++; return o; }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    // A comma before the closing brace is allowed, as the level templates have it.
                    if (pos < s.Length && s[pos] == '}') { pos++; return o; }
                    if (pos >= s.Length || s[pos] != '"') throw Bad(s, pos);
                    string key = ParseString(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (pos >= s.Length || s[pos] != ':') throw Bad(s, pos);
                    pos++;
                    // A repeated key overwrites through Set, so its last occurrence wins.
                    o.Set(key, ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    if (pos < s.Length && s[pos] == '}') { pos++; return o; }
                    throw Bad(s, pos);
                }
            }
            if (c == '[')
            {
                MTJSONObject o = MTJSONObject.CreateList();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ']') { pos++; return o; }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    // As with objects, a comma before the closing bracket is accepted, so "[1,]"
                    // parses as a one-item list.
                    if (pos < s.Length && s[pos] == ']') { pos++; return o; }
                    o.Add(ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    if (pos < s.Length && s[pos] == ']') { pos++; return o; }
                    throw Bad(s, pos);
                }
            }
            if (c == '"') return new MTJSONObject(ParseString(s, ref pos));
            // CompareOrdinal with a length compares only the characters that remain, so a cut-off
            // literal such as "tru" at end of text does not match; it falls to the number reader,
            // which throws.
            if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0) { pos += 4; return new MTJSONObject(true); }
            if (string.CompareOrdinal(s, pos, "false", 0, 5) == 0) { pos += 5; return new MTJSONObject(false); }
            // JSON null becomes a Null-kind object, not a C# null, so parsed list items and dict
            // values are never C# null.
            if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0) { pos += 4; return new MTJSONObject(); }

            int start = pos;
            bool isInt = true;
            // Collects every character that may appear in a number without checking their order; a
            // malformed run such as "1-2" fails both TryParse calls below and is reported at its
            // start.
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
            {
                if (s[pos] == '.' || s[pos] == 'e' || s[pos] == 'E') isInt = false;
                pos++;
            }
            string num = s.Substring(start, pos - start);
            long lv;
            // An integer that overflows long, such as one with 20 digits, falls through to the
            // double parse; "1e3" also takes the double path but becomes integral 1000 in the
            // constructor.
            if (isInt && long.TryParse(num, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out lv)) return new MTJSONObject(lv);
            double dv;
            // An empty run means the current character starts no value at all, as with a stray
            // comma.
            if (num.Length > 0 && double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out dv)) return new MTJSONObject(dv);
            throw Bad(s, start);
        }

        private static string ParseString(string s, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            // Skips the opening quote; on return pos sits just past the closing quote.
            pos++;
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) break;
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    // Exactly four hex digits are read; a surrogate pair arrives as two escapes
                    // that each append one char, so the pair comes back together.
                    case 'u':
                        if (pos + 4 > s.Length) throw Bad(s, pos);
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    // Any other escaped character stands for itself, which covers \", \\ and \/.
                    default: sb.Append(e); break;
                }
            }
            // Reached when the text ends inside a string or right after a backslash.
            throw Bad(s, pos);
        }
    }
}
