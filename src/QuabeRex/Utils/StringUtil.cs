using System.Collections.Generic;
using System.Text;

namespace QuabeRex.Utils
{
    public static class StringUtil
    {
        /// <summary>The string's int value, or def when it is not one.</summary>
        public static int TryParseString(string s, int def)
        {
            int v;
            return int.TryParse(s, out v) ? v : def;
        }

        /// <summary>"[a, b, c]" for logs.</summary>
        public static string ListToString<T>(List<T> list)
        {
            if (list == null) return "null";
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(list[i]);
            }
            return sb.Append(']').ToString();
        }

        /// <summary>One "key: value" line per entry, for logs.</summary>
        public static string DicToString<TKey, TValue>(Dictionary<TKey, TValue> dict)
        {
            if (dict == null) return "null";
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TKey, TValue> p in dict) sb.Append(p.Key).Append(": ").Append(p.Value).Append('\n');
            return sb.ToString();
        }
    }
}
