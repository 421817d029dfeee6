/*
 * Loads the start-bomb award sets from the StartBombConf config into a lazily created singleton
 * dictionary keyed by id. Init must run first; items is null until then and is rebuilt on each
 * call. Only the first top-level config object is read, and each entry gives an id and awards with
 * type, subType and num.
 */
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;
using System.Collections.Generic;

public class StartBombConfigItem
{
	//items
	public int id;
	public List<SystemAwardItem> awards;

	public StartBombConfigItem ()
	{
		
	}
}

public class StartBombConfig
{
	public static StartBombConfig Instance {
		get {
			if (_instance == null) {
				_instance = new StartBombConfig ();				
			}
			return _instance;
		}
	}

	#region 下载的配置处理
	private Dictionary<string, MTJSONObject> _data;
	public Dictionary<int, StartBombConfigItem> items;
	public void Init ()
	{
		_initWithConfig ();
	}
	
	private void _initWithConfig ()
	{
		string confName = ConfEnumsFileEnum.StartBombConf.ToString ();
		Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig (confName).dict;
		if (confDict != null) {
			if (confDict.Count != 1) {
				// A count other than one is only logged, and the first entry in enumeration order
				// is used.
				Debug.LogError ("StartBombConfig::Init: Config should has only one object.");
			}
			foreach (KeyValuePair<string,MTJSONObject> p in confDict) {
				_data = p.Value.dict;
				break;
			}
			items = new Dictionary<int, StartBombConfigItem> ();
			foreach (KeyValuePair<string, MTJSONObject> pair in _data) {
				Dictionary<string, MTJSONObject> data = pair.Value.dict;
				StartBombConfigItem colc = new StartBombConfigItem ();
				colc.id = data ["id"].i;
				colc.awards = new List<SystemAwardItem> ();
				List<MTJSONObject> jAwards = data ["awards"].list;
				for (int j = 0; j < jAwards.Count; j++) {
					Dictionary<string, MTJSONObject> jAward = jAwards [j].dict;
					// A count other than three is only logged; missing keys still fail at the
					// indexers.
					if (jAward.Count != 3) {
						Debug.LogError ("[StartBombConfig] jAward.Count != 3, j = " + j);
					}
					SysteItemType type = (SysteItemType)jAward ["type"].i;
					int subType = jAward ["subType"].i;
					int num = jAward ["num"].i;
					colc.awards.Add (new SystemAwardItem (type, subType, num));
				}
				
				
				// Dictionary.Add throws on a repeated id, so every id in the config has to be
				// unique.
				items.Add (colc.id, colc);
			}
		} else {
			Debug.LogError ("StartBombConfig::Init: Config is null.");
		}
		
	}

	#endregion

	private static StartBombConfig _instance = null;
}
