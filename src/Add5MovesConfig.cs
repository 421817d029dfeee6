/*
 * Lazily created singleton that loads the Add5Moves config into a list of purchase tiers, one for
 * each child of the first root object, in enumeration order. Each tier has a price, a times value
 * and a list of awards, and the num of an AddMove award is also kept as step. GetConfigItem maps a
 * 1-based purchase count to a tier and clamps to the last one.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

public class Add5MovesConfigItem
{
	public int times;
	public int price;
	public List<SystemAwardItem> awards;
	public int step;
}

public class Add5MovesConfig
{
    private static Add5MovesConfig _instance = null;
    private Dictionary<string, MTJSONObject> _data;
	public List<Add5MovesConfigItem> items;

    public static Add5MovesConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Add5MovesConfig();
            }
            return _instance;
        }
    }

	public void Init()
	{
		var confName = ConfEnumsFileEnum.Add5Moves.ToString();
		var data = Singleton<GameConfig>.Instance.GetConfig(confName).dict;

		if (data != null) {
			if (data.Count != 1) {
				Debug.LogError("Add5MovesConfig::Init: Config should has only one object.");
			}

			var root = data.GetEnumerator();
			root.MoveNext();
			_data = root.Current.Value.dict;
			items = new List<Add5MovesConfigItem>();
			root = _data.GetEnumerator();
			while (root.MoveNext())
			{
				var json = root.Current.Value.dict;
				var item = new Add5MovesConfigItem();
				item.times = json["times"].i;
				item.price = json["price"].i;
				item.awards = new List<SystemAwardItem>();
				var awards = json["awards"].list;
				for (var i = 0; i < awards.Count; ++i) {
					var jAward = awards[i].dict;
					if(jAward.Count != 3 && jAward.Count != 2) {
						Debug.LogError("[Add5MovesConfig] jAward.Count != 3, and jAward.Count != 2j = " + i);
					}
					var type = (SysteItemType)jAward["type"].i;
					var subType = jAward["subType"].i;
					// StartBomb awards carry no num, so it stays 0 for them; this is why award
					// objects with only two entries are accepted above.
					var num = 0;
					if(type != SysteItemType.StartBomb)
					{
						num = jAward["num"].i;
					}
					item.awards.Add(new SystemAwardItem(type, subType, num));
					if(type == SysteItemType.AddMove){
						item.step = num;
					}
				}
				items.Add(item);
			}
		}
		else {
			Debug.LogError("Add5MovesConfig::Init: Config is null.");
		}
	}

	/// <summary>
	/// Example: with 3 tiers, times 2 returns items[1] and times 5 returns items[2]; times of 0 or
	/// less logs and returns null. Init must have run first.
	/// </summary>
	public Add5MovesConfigItem GetConfigItem(int times)
	{
		if(times <= 0){
			Debug.LogError("The times is less or equl 0!!");
			return null;
		}
		if (times <= items.Count) {
			return items[times-1];
		}
		else {
			return items[items.Count - 1];
		}
	}
}
