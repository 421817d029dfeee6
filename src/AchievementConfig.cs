/*
 * Lazily created singleton that reads the Achievement config from GameConfig into per-key
 * AchievementConfigItem rules, keeping orderKeys in the order the config enumerates them. Init
 * must run before items or orderKeys are read; until then both stay null. The config is expected
 * to hold one root object whose children are keyed rules, each with parallel arrays (limit,
 * itemTitle, itemDes, itemIcon, awardImage, awardDes, award) that are indexed per stage.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

public class AchievementConfig
{
	private static AchievementConfig _instance;
	public List<string> orderKeys;
	/// <summary>
	/// Filled by Init; keys come from one dictionary, so each key is added once.
	/// </summary>
	public Dictionary<string, AchievementConfigItem> items;

	private AchievementConfig()
	{
	}

	public static AchievementConfig Current { 
		get {
			if (_instance == null) {
				_instance = new AchievementConfig();
			}
			return _instance;
		} 
	}

	public void Init()
	{
		var data = Singleton<GameConfig>.Instance.GetConfig(ConfEnumsFileEnum.Achievement.ToString()).dict;
		if (data != null) {
			// A count other than one is only logged; the first entry is still used below, so any
			// extra root objects are ignored.
			if (data.Count != 1) {
				Debug.LogError("AchievementConfig::Init: Config should has only one object.");
			}

			var root = data.GetEnumerator();
			root.MoveNext();
			var json = root.Current.Value.dict;

			if (json.Count > 0) {
				orderKeys = new List<string>(json.Count);
				items = new Dictionary<string, AchievementConfigItem>();

				var enumerator = json.GetEnumerator();
				while (enumerator.MoveNext()) {
					var key = enumerator.Current.Key;
					var v = enumerator.Current.Value.dict;
					var count = v["limit"].count;
					// Mismatched lengths are only logged; the loop below still takes the limit
					// array's length as the number of stages.
					if (count != v["itemTitle"].count || count != v["itemDes"].count || count != v["itemIcon"].count || count != v["awardImage"].count || count != v["awardDes"].count || count != v["award"].count)
					{
						Debug.LogError(string.Format("[AchievementConfig] limit.Count = {0}, itemTitle.Count = {1}, itemDes.Count = {2}, itemIcon.Count = {3}, awardImage.Count = {4}, awardDes.Count = {5}, award.Count = {6}! key = {7}", v["limit"].count, v["itemTitle"].count, v["itemDes"].count, v["itemIcon"].count, v["awardImage"].count, v["awardDes"].count, v["award"].count, key));
					}

					var rule = new AchievementConfigItem();
					rule.key = key;
					rule.unlockLevel = v["unlockLevel"].i;

					// 解析成list格式
					for (var i = 0; i < count; ++i) {
						var item = new AchievementConfigItemBase();
						item.itemTitle = v["itemTitle"].Get(i).s;
						item.itemDes = v["itemDes"].Get(i).s;
						item.itemIcon = v["itemIcon"].Get(i).s;
						item.awardImage = v["awardImage"].Get(i).s;
						item.awardDes = v["awardDes"].Get(i).s;
						item.award = new SystemAwardItem(v["award"].Get(i));

						// 添加限制列表
						for (var j = 0; j < v["limit"].Get(i).count; ++j)
						{
							item.actions.Add(new AchievementActionItem(v["limit"].Get(i).Get(j)));
						}

						// 添加到list集合中
						rule.items.Add(item);
					}

					items.Add(key, rule);
					orderKeys.Add(key);
				}
			}
			else {
				Debug.LogError("AchievementConfig::Init: Config has no items.");
			}
		}
		else {
			Debug.LogError("AchievementConfig::Init: Config is null.");
		}
	}
}
