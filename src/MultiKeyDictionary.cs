/*
 * Maps a first key to an inner dictionary of second keys to values, and creates an empty inner
 * dictionary whenever a missing first key is read through the indexer.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public MultiKeyDictionary()
        : base() { }

    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
                Add(key, new Dictionary<T2, T3>());
            Dictionary<T2, T3> res;
            TryGetValue(key, out res);
            return res;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> dicRes;
        // TryGetValue is used instead of the indexer so that checking a missing first key does not
        // add an empty inner dictionary.
        TryGetValue(key1, out dicRes);
        if (null == dicRes)
            return false;
        return dicRes.ContainsKey(key2);
    }
}
