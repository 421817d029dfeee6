/*
 * Position and direction of a nozzle, read from an optional JSON dict and written back with both
 * keys, each 0 when absent.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public struct NozzleConfig
{
    public int position;
    public int direction;
    /// <summary>
    /// True when the dict has either key; a null dict or one with neither key leaves it false.
    /// </summary>
    public bool notNull;

    public NozzleConfig(Dictionary<string, MTJSONObject> jo)
    {
        notNull = false;
        position = 0;
        direction = 0;

        if (jo != null)
        {
            if (jo.ContainsKey("position"))
            {
                position = jo["position"].i;
                notNull = true;
            }

            if (jo.ContainsKey("direction"))
            {
                direction = jo["direction"].i;
                notNull = true;
            }
        }
    }

    /// <summary>
    /// Writes both keys even when notNull is false, so a read back after writing always sets
    /// notNull.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        var jo = MTJSONObject.CreateDict();
        jo.Add("position", position);
        jo.Add("direction", direction);
        return jo;
    }
}
