/*
 * Holds the purchasable items read from the IAP game config, keyed by each entry's config name,
 * and looks them up by that name, by store key or by platform item type. Init fills the shared
 * dictionary from the first top-level config object, building each item's fields and award list.
 * Lookups find nothing until Init has run. A miss logs a warning and returns null.
 */
using System.Collections.Generic;

public class IAPConfig
{
	private static IAPConfig _instance;

	public Dictionary<string, IAPItem> items = new Dictionary<string, IAPItem>();

	private IAPConfig()
	{
	}

	/// <summary>
	/// Creates the single instance lazily on first access, without locking.
	/// </summary>
	public static IAPConfig Current
	{
		get
		{
			if (_instance == null)
			{
				_instance = new IAPConfig();
			}
			return _instance;
		}
	}

	public IAPItem GetIAPItemByKey(string key)
	{
		if (items.ContainsKey(key))
		{
			return items[key];
		}
		UnityEngine.Debug.LogWarning("[IAPConfig] GetIAPItemByKey not found key = " + key);
		return null;
	}

	/// <summary>
	/// Linear scan; if several items share an iapKey, the first in dictionary enumeration order
	/// wins.
	/// </summary>
	public IAPItem GetIAPItemByIAPKey(string key)
	{
		foreach (KeyValuePair<string, IAPItem> item in items)
		{
			if (item.Value.iapKey == key)
			{
				return item.Value;
			}
		}
		UnityEngine.Debug.LogWarning("[IAPConfig] GetIAPItemByIAPKey not found key = " + key);
		return null;
	}

	/// <summary>
	/// Same scan as above, so with duplicate types only the first match is returned.
	/// </summary>
	public IAPItem GetIAPItemByType(QuabeRex.Purchase.MTIPurchasePlatformItemType type)
	{
		foreach (KeyValuePair<string, IAPItem> item in items)
		{
			if (item.Value.type == type)
			{
				return item.Value;
			}
		}
		UnityEngine.Debug.LogWarning("[IAPConfig] GetIAPItemByType not found type = " + type);
		return null;
	}

	/// <summary>
	/// Items is never cleared, so a second call throws from items.Add on the first repeated key.
	/// </summary>
	public void Init()
	{
		string name = ConfEnumsFileEnum.IAP.ToString();
		Dictionary<string, QuabeRex.Utils.MTJSONObject> dict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(name, false).dict;
		if (dict != null)
		{
			// Logs only; any later top-level objects are ignored.
			if (dict.Count != 1)
			{
				UnityEngine.Debug.LogError("IAPConfig::Init: Config should has only one object.");
			}
			Dictionary<string, QuabeRex.Utils.MTJSONObject>.Enumerator enumerator = dict.GetEnumerator();
			enumerator.MoveNext();
			Dictionary<string, QuabeRex.Utils.MTJSONObject> dict2 = enumerator.Current.Value.dict;
			if (dict2.Count > 0)
			{
				enumerator = dict2.GetEnumerator();
				while (enumerator.MoveNext())
				{
					string key = enumerator.Current.Key;
					Dictionary<string, QuabeRex.Utils.MTJSONObject> dict3 = enumerator.Current.Value.dict;
					IAPItem iAPItem = new IAPItem();
					// Every field read here except subscribeDays is required; a missing one throws
					// KeyNotFoundException.
					iAPItem.iapKey = dict3["googlePlayKey"].s;
					iAPItem.defaultPrice = dict3["value"].f;
					iAPItem.icon = dict3["icon"].s;
					iAPItem.desKey = dict3["desKey"].s;
					int i = dict3["infiniteEnergy"].i;
					iAPItem.hasBuyDiamondGet = false;
					// Only exactly 1 sets the flag; 0 or 2 leave it false.
					if (i == 1)
					{
						iAPItem.hasBuyDiamondGet = true;
					}
					List<QuabeRex.Utils.MTJSONObject> list = dict3["awards"].list;
					for (int j = 0; j < list.Count; j++)
					{
						Dictionary<string, QuabeRex.Utils.MTJSONObject> dict4 = list[j].dict;
						// A wrong field count is only logged; a missing type, subType or num still
						// throws below.
						if (dict4.Count != 3)
						{
							UnityEngine.Debug.LogError("[IAPConfig] jAward.Count != 3, k = " + key + ", j = " + j);
						}
						SysteItemType type = (SysteItemType)dict4["type"].i;
						int subType = dict4["subType"].i;
						int num = dict4["num"].i;
						iAPItem.awardItems.Add(new SystemAwardItem(type, subType, num));
					}
					iAPItem.type = (QuabeRex.Purchase.MTIPurchasePlatformItemType)dict3["type"].i;
					if (dict3.ContainsKey("subscribeDays")) iAPItem.subscribeDays = dict3["subscribeDays"].i;
					items.Add(key, iAPItem);
				}
			}
			else
			{
				UnityEngine.Debug.LogError("IAPConfig::Init: Config has no items.");
			}
		}
		else
		{
			UnityEngine.Debug.LogError("IAPConfig::Init: Config is null");
		}
	}
}
