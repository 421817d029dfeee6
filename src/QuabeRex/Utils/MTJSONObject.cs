/*
 * Holds one JSON value as a tagged union, in which the kind field decides which of the number,
 * string, list or dict fields is meaningful. A number keeps a double and, when integral, a long,
 * along with flags, so integers are written without a decimal point and floats at single
 * precision. Readers convert between kinds and give zero, false, null or a caller default instead
 * of throwing, while Set and Add turn a Null-kind value into a dict or list on first use. MTJSON's
 * parser builds trees through CreateDict, CreateList, Set and Add, and Write calls back into
 * MTJSON for number and string text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuabeRex.Utils
{
    /// <summary>
    /// A JSON value: null, bool, number, string, list or dict. Readers are lenient: a missing key
    /// gives null (or the default of the Get* helpers), and i/f/b/s convert between kinds.
    /// ToString() writes the value as JSON.
    /// </summary>
    public class MTJSONObject
    {
        private enum Kind { Null, Bool, Number, String, List, Dict }

        /// <summary>
        /// The kind decides which fields below hold data; _num is set for numbers and bools, and
        /// _long is meaningful only when _isInt is set.
        /// </summary>
        private Kind type;
        private double _num;
        private long _long;
        /// <summary>
        /// Marks a number whose exact value fits in _long, so Write prints it without a decimal
        /// point and l returns it without truncation.
        /// </summary>
        private bool _isInt;
        /// <summary>
        /// Marks a non-integral value that came from a float, so Write formats it at float
        /// precision.
        /// </summary>
        private bool _isSingle;
        private string _str;
        private List<MTJSONObject> _list;
        private Dictionary<string, MTJSONObject> _dict;

        public MTJSONObject() { type = Kind.Null; }
        /// <summary>
        /// A bool reuses the number fields as 1 or 0, so d, l and b read it with no special case.
        /// </summary>
        public MTJSONObject(bool value) { type = Kind.Bool; _isInt = true; _long = value ? 1 : 0; _num = _long; }
        public MTJSONObject(int value) : this((long)value) { }
        public MTJSONObject(long value) { type = Kind.Number; _isInt = true; _long = value; _num = value; }
        /// <summary>
        /// The flag is set after the double constructor has run, so only non-integral floats get
        /// it; 0.1f then writes as 0.1 instead of the double text 0.10000000149011612.
        /// </summary>
        public MTJSONObject(float value) : this((double)value) { _isSingle = !_isInt; }
        public MTJSONObject(double value)
        {
            type = Kind.Number;
            _num = value;
            // An integral value under 9e15 in magnitude is also kept as long, so 3.0 writes "3";
            // the bound stays inside the range where every integer is exact in a double.
            _isInt = value == Math.Floor(value) && Math.Abs(value) < 9e15;
            _long = _isInt ? (long)value : 0;
        }
        public MTJSONObject(string value)
        {
            // A null string makes a JSON null rather than a string.
            type = value == null ? Kind.Null : Kind.String;
            _str = value;
        }

        /// <summary>A string value (null gives a JSON null).</summary>
        public static implicit operator MTJSONObject(string value)
        {
            return new MTJSONObject(value);
        }

        public static MTJSONObject CreateDict()
        {
            MTJSONObject o = new MTJSONObject();
            o.type = Kind.Dict;
            o._dict = new Dictionary<string, MTJSONObject>();
            return o;
        }

        public static MTJSONObject CreateList()
        {
            MTJSONObject o = new MTJSONObject();
            o.type = Kind.List;
            o._list = new List<MTJSONObject>();
            return o;
        }

        public bool isNull { get { return type == Kind.Null; } }
        public bool isDict { get { return type == Kind.Dict; } }
        public bool isList { get { return type == Kind.List; } }
        /// <summary>
        /// Both return the live containers (null for other kinds), so edits made through them
        /// change this object and bypass the null handling of Set and Add; this is why Write and
        /// Clone allow for null entries.
        /// </summary>
        public Dictionary<string, MTJSONObject> dict { get { return _dict; } }
        public List<MTJSONObject> list { get { return _list; } }
        /// <summary>
        /// Scalars and null count as 0.
        /// </summary>
        public int count { get { return isList ? _list.Count : isDict ? _dict.Count : 0; } }

        public long l
        {
            get
            {
                switch (type)
                {
                    // A non-integral number is truncated toward zero, so 2.7 gives 2 and -2.7
                    // gives -2.
                    case Kind.Number: case Kind.Bool: return _isInt ? _long : (long)_num;
                    case Kind.String:
                        double v;
                        // A string is parsed as a double and then truncated, so "12.9" gives 12;
                        // text that is not a number gives 0.
                        return double.TryParse(_str, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (long)v : 0;
                }
                return 0;
            }
        }

        public double d
        {
            get
            {
                switch (type)
                {
                    case Kind.Number: case Kind.Bool: return _num;
                    case Kind.String:
                        double v;
                        return double.TryParse(_str, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
                }
                return 0;
            }
        }

        public int i { get { return (int)l; } }
        public float f { get { return (float)d; } }

        public bool b
        {
            get
            {
                if (type == Kind.String)
                {
                    // "true" in any letter case is true; any other string is true only when it
                    // parses to a nonzero number, so "false", "0" and "abc" are all false.
                    return string.Equals(_str, "true", StringComparison.OrdinalIgnoreCase) || d != 0;
                }
                // Lists and dicts count as true even when empty; of the other kinds, only null is
                // false.
                return type == Kind.Number || type == Kind.Bool ? _num != 0 : type != Kind.Null;
            }
        }

        /// <summary>The string value; a number or bool gives its JSON text, null and containers give null.</summary>
        public string s
        {
            get
            {
                switch (type)
                {
                    case Kind.String: return _str;
                    // Numbers and bools go through the JSON writer, so 3.0 gives "3" and true
                    // gives "true".
                    case Kind.Number: case Kind.Bool: return ToString();
                }
                return null;
            }
        }

        public MTJSONObject this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        public MTJSONObject this[int index]
        {
            get { return Get(index); }
            // Writes only to lists and only at existing indexes, since List throws outside its
            // range; a null value is stored as a JSON null object.
            set { if (isList) _list[index] = value ?? new MTJSONObject(); }
        }

        public MTJSONObject Get(string key)
        {
            MTJSONObject v;
            // Gives C# null for a missing key, a null key or a non-dict, whereas a JSON null that
            // is present comes back as a Null-kind object.
            return isDict && key != null && _dict.TryGetValue(key, out v) ? v : null;
        }

        public MTJSONObject Get(int index)
        {
            return isList && index >= 0 && index < _list.Count ? _list[index] : null;
        }

        public bool ContainsKey(string key) { return isDict && key != null && _dict.ContainsKey(key); }

        /// <summary>
        /// A missing key and a JSON null both give def; a present value of any other kind is
        /// converted, so a list under the key gives 0 rather than def, and GetString on it gives
        /// null.
        /// </summary>
        public int GetInt(string key, int def = 0) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.i; }
        public long GetLong(string key, long def = 0) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.l; }
        public float GetFloat(string key, float def = 0) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.f; }
        public double GetDouble(string key, double def = 0) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.d; }
        public bool GetBool(string key, bool def = false) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.b; }
        public string GetString(string key, string def = null) { MTJSONObject v = Get(key); return v == null || v.isNull ? def : v.s; }

        /// <summary>Puts a value under a key (replacing any); a list or null value becomes a dict first.
        /// A null value leaves the key out, so Get answers null as the savers' readers check.</summary>
        public void Set(string key, MTJSONObject value)
        {
            // Only a Null-kind value is turned into an empty dict; for a list or a scalar, the
            // next line does nothing.
            if (type == Kind.Null) { type = Kind.Dict; _dict = new Dictionary<string, MTJSONObject>(); }
            // A null value removes the key instead of storing null.
            if (isDict) { if (value == null) _dict.Remove(key); else _dict[key] = value; }
        }
        public void Set(string key, long value) { Set(key, new MTJSONObject(value)); }
        public void Set(string key, double value) { Set(key, new MTJSONObject(value)); }
        public void Set(string key, float value) { Set(key, new MTJSONObject(value)); }
        public void Set(string key, bool value) { Set(key, new MTJSONObject(value)); }

        public void Add(string key, MTJSONObject value) { Set(key, value); }
        public void Add(string key, long value) { Set(key, value); }
        public void Add(string key, double value) { Set(key, value); }
        public void Add(string key, float value) { Set(key, value); }
        public void Add(string key, bool value) { Set(key, value); }
        /// <summary>Puts a list of the numbers under a key.</summary>
        public void Add<T>(string key, T[] values) where T : struct, IConvertible
        {
            MTJSONObject o = CreateList();
            foreach (T v in values) o.Add(v.ToDouble(CultureInfo.InvariantCulture));
            Set(key, o);
        }

        /// <summary>Appends to a list; a null value becomes a list first.</summary>
        public void Add(MTJSONObject value)
        {
            // Only a Null-kind value becomes a list, and other kinds that are not lists ignore the
            // call; a null item is stored as a JSON null object, so items added here are never C#
            // null.
            if (type == Kind.Null) { type = Kind.List; _list = new List<MTJSONObject>(); }
            if (isList) _list.Add(value ?? new MTJSONObject());
        }
        public void Add(long value) { Add(new MTJSONObject(value)); }
        public void Add(double value) { Add(new MTJSONObject(value)); }
        public void Add(float value) { Add(new MTJSONObject(value)); }
        public void Add(bool value) { Add(new MTJSONObject(value)); }

        public void Remove(string key) { if (isDict && key != null) _dict.Remove(key); }

        /// <summary>A deep copy.</summary>
        public MTJSONObject Clone()
        {
            // MemberwiseClone copies the scalar fields and the string reference; strings are
            // immutable, so only the containers need new copies.
            MTJSONObject o = (MTJSONObject)MemberwiseClone();
            if (isList)
            {
                o._list = new List<MTJSONObject>(_list.Count);
                // Children are cloned recursively, so edits to the copy never reach the original's
                // nested values.
                foreach (MTJSONObject v in _list) o._list.Add(v == null ? null : v.Clone());
            }
            else if (isDict)
            {
                o._dict = new Dictionary<string, MTJSONObject>(_dict.Count);
                foreach (KeyValuePair<string, MTJSONObject> p in _dict) o._dict.Add(p.Key, p.Value == null ? null : p.Value.Clone());
            }
            return o;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            switch (type)
            {
                case Kind.Null: sb.Append("null"); break;
                case Kind.Bool: sb.Append(_long != 0 ? "true" : "false"); break;
                case Kind.Number:
                    // Integral values print from the long, with no exponent or decimal point;
                    // other doubles go through WriteNumber, which writes NaN and infinity as 0.
                    if (_isInt) sb.Append(_long.ToString(CultureInfo.InvariantCulture));
                    else if (_isSingle) sb.Append(((float)_num).ToString("R", CultureInfo.InvariantCulture));
                    else MTJSON.WriteNumber(sb, _num);
                    break;
                case Kind.String: MTJSON.WriteString(sb, _str); break;
                case Kind.List:
                    sb.Append('[');
                    for (int n = 0; n < _list.Count; n++)
                    {
                        if (n > 0) sb.Append(',');
                        // Null entries, which the live list and dict properties allow, are written
                        // as null.
                        if (_list[n] == null) sb.Append("null"); else _list[n].Write(sb);
                    }
                    sb.Append(']');
                    break;
                case Kind.Dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (KeyValuePair<string, MTJSONObject> p in _dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        MTJSON.WriteString(sb, p.Key);
                        sb.Append(':');
                        if (p.Value == null) sb.Append("null"); else p.Value.Write(sb);
                    }
                    sb.Append('}');
                    break;
            }
        }
    }
}
