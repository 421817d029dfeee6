/*
 * Turns a named config from GameConfig into row dictionaries and then into typed values. Rows
 * unwraps the sheet's top-level object, and Values builds a trimmed key-to-value map from those
 * rows. Int and Float read that map with defaults. Ints, Strings and Awards turn a JSON list into
 * a C# list, which is empty when the input is null or not a list.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

/// <summary>
/// Reads one sheet of the config pack the way the configs beside it do: the sheet holds one
/// top-level object whose entries are the rows (or, for key/value sheets, the keys).
/// </summary>
public static class ConfigSheet
{
    public static Dictionary<string, MTJSONObject> Rows(string name)
    {
        MTJSONObject json = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(name, false);
        Dictionary<string, MTJSONObject> dict = json == null ? null : json.dict;
        // A missing config and one whose top level is empty both log and return null, which Values
        // turns into an empty map.
        if (dict == null || dict.Count == 0)
        {
            Debug.LogError(name + " :: Init :: Config is null.");
            return null;
        }
        // More than one top-level object is only logged; the code goes on with whichever entry the
        // enumerator yields first.
        if (dict.Count != 1)
        {
            Debug.LogError(name + " :: Init :: Config should has only one object.");
        }
        var e = dict.GetEnumerator();
        e.MoveNext();
        return e.Current.Value.dict;
    }

    /// <summary>Key/value sheets: each key maps to an entry whose "value" field holds the value.</summary>
    public static Dictionary<string, MTJSONObject> Values(string name)
    {
        Dictionary<string, MTJSONObject> res = new Dictionary<string, MTJSONObject>();
        Dictionary<string, MTJSONObject> rows = Rows(name);
        if (rows != null)
        {
            foreach (var p in rows)
            {
                // Entries that are not objects or lack "value" are skipped. Keys are trimmed, so "
                // speed" and "speed" land on the same key, and the one enumerated later wins.
                if (p.Value.isDict && p.Value.dict.ContainsKey("value")) res[p.Key.Trim()] = p.Value["value"];
            }
        }
        return res;
    }

    public static int Int(Dictionary<string, MTJSONObject> values, string key, int def)
    {
        MTJSONObject v;
        return values.TryGetValue(key, out v) ? v.i : def;
    }

    public static float Float(Dictionary<string, MTJSONObject> values, string key, float def)
    {
        MTJSONObject v;
        return values.TryGetValue(key, out v) ? v.f : def;
    }

    public static List<int> Ints(MTJSONObject json)
    {
        List<int> res = new List<int>();
        if (json != null && json.isList)
        {
            for (int i = 0; i < json.list.Count; i++) res.Add(json.list[i].i);
        }
        return res;
    }

    public static List<string> Strings(MTJSONObject json)
    {
        List<string> res = new List<string>();
        if (json != null && json.isList)
        {
            for (int i = 0; i < json.list.Count; i++) res.Add(json.list[i].s);
        }
        return res;
    }

    public static List<SystemAwardItem> Awards(MTJSONObject json)
    {
        List<SystemAwardItem> res = new List<SystemAwardItem>();
        if (json != null && json.isList)
        {
            for (int i = 0; i < json.list.Count; i++) res.Add(new SystemAwardItem(json.list[i]));
        }
        return res;
    }
}
