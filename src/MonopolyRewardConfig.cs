/*
 * Loads the monopoly reward table from GameConfig into a lazily created singleton and indexes it
 * by reward index. Init must run before items or itemDic are read, since both stay null until
 * then. Only the first top-level object of the config is used. Each of its entries becomes one
 * item with a weight and a reward list, and items sharing an index are grouped into one list in
 * itemDic.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;

public class MonopolyRewardConfig
{
	public static MonopolyRewardConfig Instance {
		get {
			// Created lazily on first access with no locking; a fresh instance holds no items
			// until Init is called.
			if (_instance == null) {
				_instance = new MonopolyRewardConfig ();				
			}
			return _instance;
		}
	}
	#region 下载的配置处理
	private Dictionary<string, MTJSONObject> _data;
	public List<MonopolyRewardConfigItem> items;

	/// <summary>
	/// Two entries that both have index 3 end up together in itemDic[3], in config order, and also
	/// appear in items.
	/// </summary>
	public Dictionary<int, List<MonopolyRewardConfigItem>> itemDic;
	public void Init ()
	{
		_initWithConfig ();
	}
	
	private void _initWithConfig ()
	{
		string confName = MonopolyConfEnumsFileEnum.monopolyReward.ToString ();
		Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig (confName).dict;
		if (confDict != null) {
			// A count other than one is only logged; parsing goes on with whichever entry the
			// enumeration yields first.
			if (confDict.Count != 1) {
				Debug.LogError ("MonopolyRewardConfig::Init: Config should has only one object.");
			}
			foreach (KeyValuePair<string,MTJSONObject> p in confDict) {
				_data = p.Value.dict;
				break;
			}
			items = new List<MonopolyRewardConfigItem> ();
			// Both collections are replaced, so calling Init again rebuilds them from scratch
			// instead of appending.
			itemDic = new Dictionary<int, List<MonopolyRewardConfigItem>> ();
			foreach (KeyValuePair<string, MTJSONObject> pair in _data) {
				Dictionary<string, MTJSONObject> data = pair.Value.dict;
				MonopolyRewardConfigItem colc = new MonopolyRewardConfigItem ();
				colc.index = data ["Index"].i;
				colc.weight = data ["Weight"].i;
				colc.rewards = new List<SystemAwardItem> ();
				List<MTJSONObject> jAwards = data ["Reward"].list;
				for (int j = 0; j < jAwards.Count; j++) {
					Dictionary<string, MTJSONObject> jAward = jAwards [j].dict;
					// A count other than three is only logged; a missing key still fails at the
					// dictionary indexers below.
					if (jAward.Count != 3) {
						Debug.LogError ("[FreeGiftConfig] jAward.Count != 3, j = " + j);
					}
					SysteItemType type = (SysteItemType)jAward ["type"].i;
					int subType = jAward ["subType"].i;
					int num = jAward ["num"].i;
					colc.rewards.Add (new SystemAwardItem (type, subType, num));
				}
				
				
				items.Add (colc);
				if (!itemDic.ContainsKey (colc.index)) {
					itemDic.Add (colc.index, new List<MonopolyRewardConfigItem> ());
				}
				itemDic [colc.index].Add (colc);
			}
		} else {
			Debug.LogError ("MonopolyRewardConfig::Init: Config is null.");
		}
		
	}
	#endregion

	private static MonopolyRewardConfig _instance = null;
}

/// <summary>
/// One weighted reward of a reward index.
/// </summary>
public class MonopolyRewardConfigItem
{
	public int index;
	public int weight;
	public List<SystemAwardItem> rewards;
}
