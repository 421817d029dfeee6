/*
 * Lazily created singleton that loads the add5Roulette config into a list of roulette entries,
 * each with an ID, a weight list and a list of awards. Init must run before items is read, and
 * entries keep the config's enumeration order.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

[System.Serializable]
public class Add5RouletteConfigItem
{
	public string ID;
	public List<int> Weights = new List<int>();
	public List<SystemAwardItem> awardItems = new List<SystemAwardItem>();
	/// <summary>
	/// index is 1-based: with weights [5, 3], index 1 gives 5, index 2 gives 3, and any larger
	/// index repeats the last weight, 3.
	/// </summary>
	public int GetWeight(int index)
	{
		if (index <= Weights.Count)
		{
			return Weights[index - 1];
		}
		else
		{
			return Weights[Weights.Count - 1];
		}
	}

}

public class Add5RouletteConfig
{
	public const int MaxWeights = 99;
	private static Add5RouletteConfig _instance;

	public List<Add5RouletteConfigItem> items;
	public int maxNum;

	protected Add5RouletteConfig()
	{
	}

	public static Add5RouletteConfig Current { 
		get {
			if (_instance == null) {
				_instance = new Add5RouletteConfig();
			}
			return _instance;
		} 
	}

	public void Init()
	{
		var data = Singleton<GameConfig>.Instance.GetConfig(ConfEnumsFileEnum.add5Roulette.ToString()).dict;
		if (data != null) {
			if (data.Count != 1) {
				Debug.LogError("Add5RouletteConfig::Init: Config should has only one object.");
			}

			var root = data.GetEnumerator();
			root.MoveNext();
			var json = root.Current.Value.dict;

			if (json.Count > 0) {
				items = new List<Add5RouletteConfigItem>(json.Count);

				var enumerator = json.GetEnumerator();
				while (enumerator.MoveNext()) {
					var v = enumerator.Current.Value.dict;

					var Rule = new Add5RouletteConfigItem();
					Rule.ID = v["key"].s;
					Rule.Weights = new List<int>();

					// Weights1 through Weights99 are probed and missing keys are skipped, so gaps
					// close up; for example Weights1 and Weights3 land at positions 0 and 1.
					for (var i = 0; i < MaxWeights; i++)
					{
						if (v.ContainsKey("Weights"+(i+1)))
						{
							Rule.Weights.Add(v["Weights"+(i+1)].i);
						}
					}

					var awards = v["awards"].list;
					for (var j = 0; j < awards.Count; ++j) {
						var jAward = awards[j].dict;
						// The count check only logs; type, subType and num are all read
						// regardless.
						if(jAward.Count != 3) {
							Debug.LogError("[FreeGiftConfig] jAward.Count != 3, j = " + j);
						}
						var type = (SysteItemType)jAward["type"].i;
						var subType = jAward["subType"].i;
						var num = jAward["num"].i;

						Rule.awardItems.Add(new SystemAwardItem(type, subType, num));
					}
					items.Add(Rule);
				}
			}
			else {
				Debug.LogError("Add5RouletteConfig::Init: Config has no items.");
			}
		}
		else {
			Debug.LogError("Add5RouletteConfig::Init: Config is null.");
		}
	}
}
