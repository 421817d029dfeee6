/*
 * Keeps counts of collectibles per type and span key, such as Type_2_1, from two sources.
 * ParseJson reads the collR entry of a level's JSON into collNumConf and confList, and reads
 * presetCollR as grid positions. ParseConfig tallies placed CollectionConfig entries into
 * collSceneConf. GetJsonData writes only collNumConf back, always in list form.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class CollectRandomConfig
{

	/// <summary>
	/// Count per key exactly as read from JSON, including Rabbit entries that confList leaves out.
	/// </summary>
	public Dictionary<string, int> collNumConf;
	public Dictionary<string, int> collSceneConf;
	public List<CollectRandomConfigUnit> confList;
	public HashSet<GridPosition> presetCollR;
    public CollectRandomConfig()
    {
        confList = new List<CollectRandomConfigUnit>();
    }

	public CollectRandomConfig (Dictionary<string, MTJSONObject> jo)
	{
		confList = new List<CollectRandomConfigUnit>();
		ParseJson(jo);
	}

	/// <summary>
	/// A null list returns early and leaves collSceneConf as it was; otherwise it is rebuilt. Spans
	/// are ordered in the key, so a 1x2 and a 2x1 piece of one type both count under Type_2_1,
	/// giving 2.
	/// </summary>
	public void ParseConfig(List<CollectionConfig> collList)
	{
		if (collList == null)
		{
			return;
		}

		collSceneConf = new Dictionary<string, int>();

		for (int i = 0; i < collList.Count; i++) 
		{
			CollectionConfig conf = collList[i];
			if(conf.type == CollectionType.Rabbit)
				continue;
			
			string key = CollectionConfig.GetKeyByTypeAndSpan(conf);
			int num;
			// When the key is absent num stays 0, so the first occurrence stores 1.
			collSceneConf.TryGetValue(key, out num);

			if(collSceneConf.ContainsKey(key))
				collSceneConf[key] = num + 1;
			else
				collSceneConf.Add (key, num + 1);
		}
	}

	public void ParseJson(Dictionary<string, MTJSONObject> json)
	{
		collNumConf = new Dictionary<string, int>();

		if(json.ContainsKey("collR") == true)
		{
			// In list form each element is a one-entry dict; only its first key is read, and a
			// Rabbit key is recorded in collNumConf but not added to confList.
			if(json["collR"].isList)
			{
				List<MTJSONObject> jlist = json["collR"].list;
				for(int i = 0; i < jlist.Count; i++)
				{
					Dictionary<string, MTJSONObject> jo = jlist[i].dict;
					foreach(var iter in jo)
					{
						// Dictionary.Add throws if the same key appears in two elements.
						collNumConf.Add(iter.Key, iter.Value.i);
						CollectRandomConfigUnit conf = new CollectRandomConfigUnit();
                        conf.ParseConf(iter.Key, iter.Value.i);
						if(conf.type == CollectionType.Rabbit)
						{
							break;
						}

                        confList.Add(conf);
						break;
					}
				}
			}
			else if(json["collR"].isDict)
			{
				// In dict form every key is added to confList, with no Rabbit check.
				foreach(var iter in json["collR"].dict)
				{
					collNumConf.Add(iter.Key, iter.Value.i);
					CollectRandomConfigUnit conf = new CollectRandomConfigUnit();
					conf.ParseConf(iter.Key, iter.Value.i);
					confList.Add(conf);
				}
			}
		}

        if (json.ContainsKey("presetCollR") && json["presetCollR"] != null)
        {
            List<MTJSONObject> jList = json["presetCollR"].list;
            presetCollR = new HashSet<GridPosition>();
            // Values come as flat row, col pairs; an odd trailing value is dropped, so 5 values
            // give positions from indices 0-1 and 2-3.
            int len = (jList.Count / 2) * 2;
            for (int i = 0; i < len; i += 2)
            {
                presetCollR.Add(new GridPosition(jList[i].i, jList[i + 1].i));
            }
        }
        else
        {
            // Absence gives null, not an empty set.
            presetCollR = null;
        }
    }

	public MTJSONObject GetJsonData()
	{
		// Null until ParseJson has run.
		if(collNumConf == null)
		{
			return null;
		}

		MTJSONObject jo = MTJSONObject.CreateDict();
		MTJSONObject jlist = MTJSONObject.CreateList();
		jo.Add("collR", jlist);

		foreach(var iter in collNumConf)
		{
			string key = iter.Key;
			int num = iter.Value;

			MTJSONObject newConfJo = MTJSONObject.CreateDict();
			newConfJo.Add(key, num);
			jlist.Add(newConfJo);
		}

		return jo;
	}

}
