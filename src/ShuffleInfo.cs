/*
 * Tracks one cell during a shuffle: its old element, the new element once assigned, and the keys
 * it may still take.
 */
using System.Collections.Generic;

public class ShuffleInfo
{
    public ElementModel oldElement;
    public ElementModel newElement;
    public List<string> availyableKey = new List<string>();

    public ShuffleInfo(ElementModel oldElement_)
    {
        oldElement = oldElement_;
    }

	/// <summary>
	/// Adds a key only if it is absent and reports whether it was added, so each key appears at
	/// most once.
	/// </summary>
	public bool AddAvailyableKey(string key)
    {
        //check available not exist
        if (availyableKey.Exists(x => x.CompareTo(key) == 0))
        {
            return false;
        }
        
        availyableKey.Add(key);
        return true;
    }

    public bool RemoveAvailyableKey(string key)
    {
        for(int i=0; i<availyableKey.Count; i++)
        {
            if(availyableKey[i].CompareTo(key) == 0)
            {
                availyableKey.RemoveAt(i);
                return true;
            }
        }

        return false;
    }
}
