/*
 * Loads the level open-wheel table from GameConfig into a lazily created singleton list of
 * weighted award sets. Init must be called first: items stays null until then and is rebuilt on
 * each call. Only the first top-level config object is read. Each entry gives a string key, a
 * weight and a list of awards.
 */
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;
using System.Collections.Generic;

public class OpenWheelConfigItem
{
	//items
	public string key;
	public List<SystemAwardItem> awards;
	public int Weights;
	public OpenWheelConfigItem ()
	{
		
	}
}

public class OpenWheelConfig
{
	public static OpenWheelConfig Instance {
		get {
			if (_instance == null) {
				_instance = new OpenWheelConfig ();				
			}
			return _instance;
		}
	}
	#region 下载的配置处理
	private Dictionary<string, MTJSONObject> _data;
	public List<OpenWheelConfigItem> items;

	public void Init ()
	{
		_initWithConfig ();
	}
	
	private void _initWithConfig ()
	{
		string confName = ConfEnumsFileEnum.levelOpenWheel.ToString ();
		Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig (confName).dict;
		if (confDict != null) {
			if (confDict.Count != 1) {
				// A count other than one is only logged, and the first entry in enumeration order
				// is used.
				Debug.LogError ("OpenWheelConfig::Init: Config should has only one object.");
			}
			foreach (KeyValuePair<string,MTJSONObject> p in confDict) {
				_data = p.Value.dict;
				break;
			}
			items = new List<OpenWheelConfigItem> ();
			foreach (KeyValuePair<string, MTJSONObject> pair in _data) {
				Dictionary<string, MTJSONObject> data = pair.Value.dict;
				OpenWheelConfigItem colc = new OpenWheelConfigItem ();
				colc.key = data ["key"].s;
				colc.Weights = data ["Weights"].i;
				colc.awards = new List<SystemAwardItem> ();
				List<MTJSONObject> jAwards = data ["awards"].list;
				for (int j = 0; j < jAwards.Count; j++) {
					Dictionary<string, MTJSONObject> jAward = jAwards [j].dict;
					// Entries are expected to carry only type and subType; other counts are
					// logged, but parsing goes on.
					if (jAward.Count != 2) {
						Debug.LogError ("[OpenWheelConfig] jAward.Count != 2, j = " + j);
					}
					SysteItemType type = (SysteItemType)jAward ["type"].i;
					int subType = jAward ["subType"].i;
					// The quantity is not read from the config, so every award built here is worth
					// exactly one unit.
					int num = 1;
					colc.awards.Add (new SystemAwardItem (type, subType, num));
				}
				
				
				items.Add (colc);
			}
		} else {
			Debug.LogError ("OpenWheelConfig::Init: Config is null.");
		}
		
	}

	#endregion

	private static OpenWheelConfig _instance = null;
}
