using System;
using System.Collections.Generic;

/// <summary>A dictionary the engine may store in a component field (through a concrete subclass).</summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
