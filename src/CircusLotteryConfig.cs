/*
 * Loads the lottery config into a list of items, each with an id, a weight, a type and a list of
 * awards. The lazily created singleton does nothing on construction, so Init must run before items
 * is read, and each Init call builds a new list. The config is expected to hold exactly one
 * top-level object whose entries are the items. Another count is logged as an error, and with
 * several objects only the first enumerated one is read.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class CircusLotteryConfigItem
{
	public string id;
	public int weights;
	public int type;
	public List<SystemAwardItem> awards;
}

public class CircusLotteryConfig
{
	private static CircusLotteryConfig _instance = null;

	public static CircusLotteryConfig Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CircusLotteryConfig();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Entries of that single top-level object, one per lottery item, kept after Init.
	/// </summary>
	Dictionary<string, MTJSONObject> _data;

	public List<CircusLotteryConfigItem> items;

	public void Init()
	{
		string confKey = TastyCircusConfEnumsFileEnum.lottery.ToString();

		var jobj = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(confKey, false).dict;
		if (jobj != null)
		{
			if (jobj.Count != 1)
				Debug.LogError("CircusLotteryConfig::Init: Config should has only one object.");

			var enumLv = jobj.GetEnumerator();
			enumLv.MoveNext();
			_data = enumLv.Current.Value.dict;

			items = new List<CircusLotteryConfigItem>();
			foreach (var i in _data)
			{
				var jItem = i.Value.dict;

				var cfg = new CircusLotteryConfigItem();
				cfg.id = jItem["id"].s;
				cfg.weights = jItem["weights"].i;
				cfg.type = jItem["type"].i;
				cfg.awards = new List<SystemAwardItem>();

				var jAwards = jItem["awards"].list;
				for (int j = 0; j < jAwards.Count; ++j)
				{
					var jAward = jAwards[j].dict;
					// An award is expected to have exactly the keys type, subType and num; a
					// different count is only logged, and extra keys are not read.
					if (jAward.Count != 3)
						Debug.LogError("[CircusLotteryConfig] jAward.Count != 3, j = " + j);

					// The stored int is cast straight to the enum, so the numbers in the config
					// must match its values.
					var type = (SysteItemType)jAward["type"].i;
					var subType = jAward["subType"].i;
					var num = jAward["num"].i;

					cfg.awards.Add(new SystemAwardItem(type, subType, num));
				}

				items.Add(cfg);
			}
		}
		else
		{
			Debug.LogError("CircusLotteryConfig::Init: Config is null.");
		}
	}

}
