using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can store: its entries are copied into two serialized lists before
/// saving and back after loading.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        keys.Clear();
        values.Clear();
        foreach (KeyValuePair<TKey, TValue> p in this)
        {
            keys.Add(p.Key);
            values.Add(p.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        for (int i = 0; i < Math.Min(keys.Count, values.Count); i++) this[keys[i]] = values[i];
    }
}
