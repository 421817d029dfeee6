/*
 * Loads tutorial rows from the tutoConf and scene-switch configs and indexes them by tutorial
 * index, by trigger pair and by scene level; it then decides when a tutorial layer is created.
 * Init must run first: it builds every lookup, creates the hidden tutor canvas and subscribes to
 * grid-stable, level-start, round-start and trigger events. Event handlers store a pending
 * trigger, which CheckActive consumes while it picks an index, filters it and builds a TutorLayer
 * over a registered TutorObj. TutoDone finishes layers in list order, and CtrlList limits which
 * cells may move meanwhile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using QuabeRex;

public class TutorManager : Singleton<TutorManager>
{
	/// <summary>
	/// Static tutorial index for the current scene. CheckActive looks it up in the scene tables
	/// only while it is 0; otherwise it reuses the stored value.
	/// </summary>
	public static int CurrentSceneTutor = 0;

	/// <summary>
	/// When false, CheckActive and TutoDone return at once.
	/// </summary>
	public bool active = true;

	private Dictionary<TutorTriggerType, HashSet<TutorTriggerSubType>> _triggeredDic = new Dictionary<TutorTriggerType, HashSet<TutorTriggerSubType>>();

	/// <summary>
	/// Cells allowed to move during a tutorial; an empty list lets any cell move (see IsAllwoMove).
	/// TutoDone clears it.
	/// </summary>
	public List<CellModel> CtrlList = new List<CellModel>();

	public GameObject GetTutoCanvas()
	{
		return _tutoCanvas;
	}

	/// <summary>
	/// Needs Init first. Tries to create the img asset of every loaded row; each non-empty name
	/// that yields null adds an "Index = …, imageName = …" line. Returns true with a fixed message
	/// when none fail, false with the list otherwise.
	/// </summary>
	public bool CheckTutorImage(out string content)
	{
		content = string.Empty;
		var iter = _tutoDict.GetEnumerator();
		while (iter.MoveNext())
		{
			string imageName = iter.Current.Value[KeytutoConfEnum.img.ToString()].s;
			if (imageName != string.Empty)
			{
				if (AssetUtility.CreateTutorImage(imageName) == null)
				{
					content = content + "Index = " + iter.Current.Key + ", imageName = " + imageName + "\n";
				}
			}
		}

		if ( content.Length == 0 )
		{
			content = "Happy, All ImageName have resouce~";
			return true;
		}

		return false;
	}

	/// <summary>
	/// Every lookup, the list and the canvas are created here, so this must precede any other
	/// member; a repeat call replaces them and destroys the old canvas.
	/// </summary>
	public void Init()
	{
		_tutoLayerList = new List<TutorLayer>(1);

		_triggerTypeDic = new Dictionary<TutorTriggerType, Dictionary<TutorTriggerSubType, int>> ();

		_tutoDict = new Dictionary<int,Dictionary<string, MTJSONObject> >();
		_mapSceneTutoDict = new Dictionary<int, MTJSONObject>();
		_levelSceneTutoDict = new Dictionary<int, MTJSONObject>();

		_startPropDic = new Dictionary<string, int>();
		_startPropDic.Add("startStrip", 1);
		_startPropDic.Add("startSquare", 2);
		_startPropDic.Add("startColor", 3);

		_propDic = new Dictionary<string, int>();
		_propDic.Add("propSpoon", 1);
		_propDic.Add("propCross", 2);
		_propDic.Add("propColor", 3);

		_activeDict = new Dictionary<string, TutorObj>();

		tutoLvList = new List<Dictionary<string, MTJSONObject>>();

		string confName = TutorConfEnumsFileEnum.tutoConf.ToString();
		Dictionary<string, MTJSONObject> config = GameConfig.Instance.GetConfig(confName, false).dict;
		if (config != null)
		{
			if (config.Count != 1)
			{
			}

			// Only the first top-level entry of the config is read; its dict holds one row per
			// tutorial.
			var iter = config.GetEnumerator();
			iter.MoveNext();
			_data = iter.Current.Value.dict;

			iter = _data.GetEnumerator();
			while(iter.MoveNext())
			{
				Dictionary<string, MTJSONObject> _dict = iter.Current.Value.dict;
				int tutoIndex = _dict[TUTO_KEY].i;
				// Rows with tutoIndex 0 or below stay out of _tutoDict and the trigger lookup, but
				// they still reach the scene tables below.
				if (tutoIndex > 0)
				{
					_tutoDict.Add(tutoIndex, _dict);

					TutorTriggerType triggerType = (TutorTriggerType)_dict["triggerType"].i;
					// Trigger type 0 means the row is driven by scene and level, not by an event.
					if (triggerType > 0)
					{
						Dictionary<TutorTriggerSubType, int> subDict = null;
						if (_triggerTypeDic.TryGetValue(triggerType, out subDict) == false)
						{
							_triggerTypeDic.Add(triggerType, new Dictionary<TutorTriggerSubType, int>());
							subDict = _triggerTypeDic[triggerType];
						}

						int subType = _dict["triggerSubType"].i;
						// Dictionary.Add requires each trigger type and sub-type pair to map to
						// one tutorial only.
						subDict.Add((TutorTriggerSubType)subType, tutoIndex);
					}
				}

				// Per scene and actLv only the smallest tutoIndex is kept, e.g. level rows 7 then
				// 4 at actLv 3 leave 4. Any actScene other than "level" goes to the map table.
				string actScene = _dict["actScene"].s;
				if ( actScene == "level" )
				{
					int actLv = _dict["actLv"].i;
					MTJSONObject data;
					if ( _levelSceneTutoDict.TryGetValue(actLv, out data ))
					{
						if ( data.i > _dict[TUTO_KEY].i )
						{
							_levelSceneTutoDict[actLv] = _dict[TUTO_KEY];
						}
					}
					else
					{
						_levelSceneTutoDict[actLv] = _dict[TUTO_KEY];
					}
				}
				else
				{
					int actLv = _dict["actLv"].i;
					MTJSONObject data;
					if ( _mapSceneTutoDict.TryGetValue(actLv, out data ))
					{
						if ( data.i > _dict[TUTO_KEY].i )
						{
							_mapSceneTutoDict[actLv] = _dict[TUTO_KEY];
						}
					}
					else
					{
						_mapSceneTutoDict[actLv] = _dict[TUTO_KEY];
					}
				}
			}
		}
		else
		{
		}

		// Runs after the lists exist because it fills tutoLvList.
		loadSceneSwitchData();

		if ( _tutoCanvas != null)
		{
			GameObject.Destroy(_tutoCanvas);
		}
		// The canvas is parented to this manager and stays hidden until ResetCam shows it. Its
		// collider takes the canvas rect size.
		_tutoCanvas = AssetUtility.InstantiatePrefab("Tutor/TutorCanvas");
		_tutoCanvas.transform.SetParent(transform);
		Rect rect = (_tutoCanvas.transform as RectTransform).rect;

		_collider = _tutoCanvas.gameObject.GetComponent<BoxCollider2D>();
		if (_collider == null)
		{
			_collider = _tutoCanvas.gameObject.AddComponent<BoxCollider2D>();
		}

		_collider.size = new Vector2(rect.width, rect.height);

		_tutoCanvas.SetActive(false);

		ModelBinder.BindProp("OnGridStable", OnGridStable);
		EventManager.RegisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);
		EventManager.RegisterEvent(TTEvent.OnRoundStart.ToString(), OnRoundStart);
		EventManager.RegisterEvent<TutorTriggerType, TutorTriggerSubType>(TTEvent.OnSetTutorTriggerData.ToString(), OnSetTutorTriggerData);
	}

	/// <summary>
	/// Records pending triggers for weekly-launched levels, for red-green power levels and, once
	/// per level, for a DiamondBox cell. A later call that passes OnSetTutorTriggerData's check
	/// overwrites an earlier one, so DiamondBox wins when all apply. It then asks CheckActive for a
	/// level-scene tutorial with the level id and costMoves.
	/// </summary>
	private void OnGridStable(object obj)
	{
		if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks)
		{
			OnSetTutorTriggerData(TutorTriggerType.OnLevelStart, TutorTriggerSubType.Weeks);
		}
		
		if(LevelController.Current.level.redGreenPowerEnable)
		{
			OnSetTutorTriggerData(TutorTriggerType.OnLevelStart, TutorTriggerSubType.RedGreenPower);
		}

		// OnLevelStart resets this flag, so the cell scan runs once per level.
		if (!firstDisplayChecked) {
			firstDisplayChecked = true;

			LevelModel level = LevelController.Current.level;
			for(int r=0; r<level.grids.Count; r++) {
				GridModel gridModel = level.grids[r];
				for(int c=0; c<gridModel.cells.Count; c++) {
					List<CellModel> cellList = gridModel.cells[c];
					if(cellList == null || cellList.Count == 0) continue;
					for(int cc=0; cc<cellList.Count; cc++) {
						CellModel cellModel = cellList[cc];
						if(cellModel != null && cellModel.enable) {
							if(cellModel.HasElement(ElementType.None) && cellModel.element.type == ElementType.DiamondBox) {
								OnSetTutorTriggerData(TutorTriggerType.OnLevelStart, TutorTriggerSubType.DiamondBox);
								break;
							}
						}
					}
				}
			}
		}


		LevelModel levelModel = LevelController.Current.level;
		// In the level scene CheckActive refuses until OnRoundStart has set _roundStarted.
		CheckActive(LEVEL_SCENE, 0f, levelModel.id, levelModel.costMoves);
	}

	private void OnLevelStart()
	{
		// A new level blocks tutorials until its round starts and rescans for DiamondBox cells.
		_roundStarted = false;
		firstDisplayChecked = false;
	}

	private void OnRoundStart()
	{
		_roundStarted = true;
	}

	/// <summary>
	/// Stores the pair as pending only when config maps it to a tutorial the user has not passed;
	/// otherwise any earlier pending pair stays. CheckActive reads and clears it.
	/// </summary>
	private void OnSetTutorTriggerData(TutorTriggerType type, TutorTriggerSubType subType)
	{
		Dictionary<TutorTriggerSubType, int> subDict = null;
		int tutorIndex;
		if (_triggerTypeDic.TryGetValue(type, out subDict) && subDict.TryGetValue(subType, out tutorIndex))
		{
			bool isTutored = GameManager.Instance.User.IsTutorPassed(tutorIndex);
			if (false == isTutored)
			{
				_triggerType = type;
				_triggerSubType = subType;
			}
		}
	}

	private void loadSceneSwitchData()
	{
		// Collects every row of the scene-switch config into tutoLvList; like Init, it reads only
		// the first top-level entry.
		string confName = TutorConfEnumsFileEnum.tutoinswitchscenconf.ToString();
		Dictionary<string, MTJSONObject> config = GameConfig.Instance.GetConfig(confName, false).dict;
		if (config != null)
		{
			if (config.Count != 1) {
			}
			var iter = config.GetEnumerator();
			iter.MoveNext();
			Dictionary<string, MTJSONObject> data = iter.Current.Value.dict;

			iter = data.GetEnumerator ();
			while (iter.MoveNext ()) {
				Dictionary<string, MTJSONObject> _dict3 = iter.Current.Value.dict;
				tutoLvList.Add (_dict3);
			}

			// Orders rows by ascending actLv; rows with equal levels come out in no fixed order.
			tutoLvList.Sort((x, y) => x ["actLv"].i.CompareTo(y ["actLv"].i));
		} else {
		}
	}

	public void ResetCam()
	{
		// Points the canvas at the current main camera and shows it; isTutorActive reports this
		// shown state.
		Canvas canvas = _tutoCanvas.GetComponent < Canvas > ();
		canvas.worldCamera = Camera.main;
		_tutoCanvas.SetActive ( true );
	}

	/// <summary>
	/// 静态函数
	/// </summary>
	/// <returns></returns>
	public static bool isTutorAct()
	{
		// Returns false when no manager instance exists, otherwise whether the tutor canvas is
		// itself active.
		if ( TutorManager.Instance != null )
		{
			return TutorManager.Instance.isTutorActive();
		}
		return false;
	}

	private GameObject _tutoCanvas;

	private Dictionary<string, TutorObj> _activeDict;
	private Dictionary<int, Dictionary<string, MTJSONObject> > _tutoDict;

	private bool isTutorActive()
	{
		if(  _tutoCanvas != null )
		{
			return _tutoCanvas.activeSelf;
		}
		return false;
	}

	private Dictionary<string, MTJSONObject > _data;

	/// <summary>
	/// CheckActive sets this when it creates a layer.
	/// </summary>
	private bool _inTutor;

	public bool InTutor
	{
		get
		{
			return _inTutor;
		}
		set
		{
			_inTutor = value;
		}
	}

	#region Trigger types

	/// <summary>
	/// Maps trigger type, then sub-type, to a tutorial index.
	/// </summary>
	private Dictionary<TutorTriggerType, Dictionary<TutorTriggerSubType, int>> _triggerTypeDic;
	/// <summary>
	/// Pending trigger pair set by OnSetTutorTriggerData and cleared by CheckActive.
	/// </summary>
	private TutorTriggerType _triggerType;
	private TutorTriggerSubType _triggerSubType;
	private bool _roundStarted = false;

	#endregion

	#region Trigger when scene switches

	/// <summary>
	/// Per actLv, the smallest tutoIndex value found for that scene.
	/// </summary>
	private Dictionary<int, MTJSONObject> _mapSceneTutoDict;
	private Dictionary<int, MTJSONObject> _levelSceneTutoDict;

	#endregion

	#region prop
	/// <summary>
	/// Keys are gameObjNames that stand for start props and props; the value is the item id given
	/// to UserModel.GetSystemId.
	/// </summary>
	private Dictionary<string, int> _startPropDic;
	private Dictionary<string, int> _propDic;
	#endregion

	public List<Dictionary< string, MTJSONObject >> tutoLvList;

	#region Trigger 6: 场景切换
	/// <summary>
	/// Layers appended by CheckActive and ActiveNext; TutoDone works on them in list order.
	/// </summary>
	private List<TutorLayer> _tutoLayerList;

	private bool firstDisplayChecked = false;

	#endregion

	#region active/delay tutor
	private const string TUTO_KEY = "tutoIndex";
	private const string ACTIVITY_TUTO_KEY = "activeTutoIndex";
	#endregion

	#region 点击区域限制
	private BoxCollider2D _collider;
	#endregion

	private const int SWAP_TYPE = 0;
	private const int SHOW_TYPE = 1;
	private const int BTN_TYPE = 2;
	private const int HIT_TYPE = 3;
	/// <summary>
	/// Trigger value for a tutorial that waits until moves equals the row's tiggermove.
	/// </summary>
	private const int TRIGGER_TURN_END = 5;

	/// <summary>
	/// Values of CheckActive's currentScene argument.
	/// </summary>
	private const int MAP_SCENE = 0;
	private const int LEVEL_SCENE = 1;

	/// <summary>
	/// Returns true only when it creates a TutorLayer. It passes gates, picks an index from
	/// CurrentSceneTutor or the pending trigger, applies the show-once, reset, move and prop rules,
	/// then matches the level and checks the registered TutorObj.
	/// </summary>
	public bool CheckActive( int currentScene, float delay = 0f,
		int currentSceneLv = 0,
		int moves = -1 )
	{
		if (GameManager.Instance.CurrSceneType == SceneType.LevelScene && _roundStarted == false) {
			return false;
		}
		if ( !active ) {
			return false;
		}
		//先阻断Tutor的显示，需要的时候再将此关闭。
		if ( !CommonConfig.OpenTutor )
		{
			return false;
		}

		int currentTutoIndex = 0;
		// The map uses the row keyed by the level; a level uses level minus one, e.g.
		// currentSceneLv 5 looks up actLv 4. With no row, CurrentSceneTutor stays 0.
		if ( CurrentSceneTutor == 0 )
		{
			if ( currentScene == MAP_SCENE ) //map
			{
				//关卡中退出回地图不修改index
				if (GameManager.Instance.isLevelScene())
				{
					return false;
				}
				if ( _mapSceneTutoDict.ContainsKey(currentSceneLv) == false)
				{
					//如果从地图进入关卡，发送不到SceneType，
					//那么调用lvsceneinit，发送LevelScene，
					//指引新手不能再弹
					return false;
				}
				CurrentSceneTutor = _mapSceneTutoDict[currentSceneLv].i; 
			}
			else //level
			{
				MTJSONObject db = null;
				if ( _levelSceneTutoDict.TryGetValue(currentSceneLv-1, out db) )
				{
					CurrentSceneTutor = db.i;
				}
			}
		}
		currentTutoIndex = CurrentSceneTutor;

		// Every call reaching here clears the pending trigger, even when it returns false. A
		// trigger replaces the scene index with the one mapped to its pair.
		TutorTriggerType triggerType = _triggerType;
		_triggerType = TutorTriggerType.None;
		if ( triggerType != TutorTriggerType.None )
		{
			Dictionary<TutorTriggerSubType, int> subDict = null;
			if (_triggerTypeDic.TryGetValue(triggerType, out subDict) == false || subDict.TryGetValue(_triggerSubType, out currentTutoIndex) == false)
			{
				return false;
			}
		}

		Dictionary<string, MTJSONObject> tutoDict = null;
		if ( _tutoDict.TryGetValue(currentTutoIndex, out tutoDict) == false )
		{
			return false;
		}

		bool isShowOnce = tutoDict[KeytutoConfEnum.isShowOnce.ToString()].i == 1;
		// With debugTutor set, show-once rows are never skipped. Otherwise they are skipped once
		// passed, or when the user's max level exceeds currentSceneLv.
		if( isShowOnce && !GameConfig.Instance.debugTutor )
		{
			//当只显示一次的玩法，已经播放之后，就不再显示
			//或者，tutoIndex比当前最大关卡数还大了（是不是有点苛刻了）
			if (GameManager.Instance.User.IsTutorPassed(currentTutoIndex))
			{
				return false;
			} else if (GameManager.Instance.User.CurrMaxLevel > currentSceneLv)
			{
				return false;
			}

		}

		// A positive resetIndex swaps in that row's config when CurrentSceneTutor differs from it
		// and from LevelController._inLvTutorIndex. resetIndex must name a loaded row.
		int resetIndex = tutoDict[KeytutoConfEnum.resetIndex.ToString()].i;
		if (resetIndex > 0 && CurrentSceneTutor != resetIndex && LevelController._inLvTutorIndex != CurrentSceneTutor )
		{
			tutoDict = _tutoDict[ resetIndex ];
		}

		// Only scene-driven tutorials check moves. A TRIGGER_TURN_END row needs moves to equal
		// tiggermove, e.g. tiggermove 3 shows only at moves 3. Any other row is refused once moves
		// is positive, while the default -1 and 0 pass.
		if ( triggerType == TutorTriggerType.None )
		{
			int trigger = tutoDict[ KeytutoConfEnum.trigger.ToString() ].i;
			if (trigger == TRIGGER_TURN_END) {
				int trigger_move = tutoDict [KeytutoConfEnum.tiggermove.ToString()].i;
				if (moves != trigger_move) {
					return false;
				}
			} else if ( moves > 0 )
			{
				return false;
			}
		}

		Canvas canvas = _tutoCanvas.GetComponent < Canvas >( );
		canvas.worldCamera = Camera.main;
		//1、验证 act_lv, act_scene 和当前场景的情况
		int currMaxLevel = GameManager.Instance.User.CurrMaxLevel;
		int act_lv = tutoDict["actLv"].i;
		string actScene = tutoDict["actScene"].s;

		int tutoType = tutoDict[KeytutoConfEnum.tutoType.ToString()].i;
		List<MTJSONObject> gameObjNames = tutoDict [KeytutoConfEnum.gameObjNames.ToString ()].list;
		UserModel user = GameManager.Instance.User;

		//4/16：Canvas中不拥有startStrip之类的数据，此数据变成共用数据
		for (int i = 0, imax = gameObjNames.Count; i < imax; i++) {
			string gameObjName = gameObjNames [i].s;
			if (_startPropDic.ContainsKey (gameObjName)) {
				int count = user.GetProp (UserModel.GetSystemId (SysteItemType.StartProp, _startPropDic [gameObjName]), true);
				if ( count <= 0 )
				{//如果此教程没有运行过，则不进行显示
					user.SetTutorPassed(tutoDict [KeytutoConfEnum.tutoIndex.ToString ()].i);
					return false;
				}
			}

			if (_propDic.ContainsKey (gameObjName)) {
				int count = user.GetProp (UserModel.GetSystemId (SysteItemType.Prop, _propDic [gameObjName]), true);
				if ( count <= 0 )
				{
					user.SetTutorPassed(tutoDict [KeytutoConfEnum.tutoIndex.ToString ()].i);
					return false;
				}
			}
		}

		// Accepts actLv equal to the max level, actLv one below it in the level scene, actLv one
		// below currentSceneLv in debug mode, or any trigger-chosen index. E.g. a max level of 6
		// in the level scene accepts actLv 6 or 5.
		if (act_lv == currMaxLevel
		    || ( currentScene == LEVEL_SCENE &&  act_lv + 1 == currMaxLevel )
			|| ( GameConfig.Instance.debugTutor && act_lv+1 == currentSceneLv ) || triggerType != TutorTriggerType.None
			)
		{
			//2、验证tutoIndex，此类tutoObj是否存在，包不包含gameObjNames是否也响应生成
			TutorObj tutoObj;
			// A TutorObj must be registered under the row's actScene name.
			if ( _activeDict.TryGetValue(actScene, out tutoObj) )
			{
				//3、根据不同的显示条件来决定
				//  显示条件1：直接跳转；显示条件2：delay后自动跳转；显示条件3：点击后跳转
				bool needShow = false;
				// Type 0 shows only when actLv is currentSceneLv minus one. Other types need the
				// TutorObj's objects to exist, unless the row lists no gameObjNames.
				if (tutoType == 0)//delay
				{
					if ( act_lv != currentSceneLv-1 )
					{
						needShow = false;//如果当前已经开始玩游戏，则不显示了
					}
					else
					{
						needShow = true;
					}
				}
				else
				{
					if (!tutoObj.isObjectExist())
					{//表现组件有缺失的不显示
						if ( gameObjNames.Count == 0 ) 
						{// 不依赖于组件的Tutor时
							needShow = true;
						}				
					}
					else
					{//表现组件完好的情况
						needShow = true;
					}
				}

				// Map objects never show in the level scene or when actLv differs from
				// currentSceneLv.
				if ( tutoObj.SceneName == "map")
				{
					if ( currentScene == 1 || act_lv != currentSceneLv ) 
					{// 行为跟地图相关时
						needShow = false;
					}
				}


				//4、生成tutolayer
				if ( needShow )
				{
					TutorLayer layer = TutorLayer.Create( tutoObj, tutoDict, delay );
					_tutoLayerList.Add( layer );
					InTutor = true;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 后一步教程的触发方式
	/// </summary>
	/// <param name="tutoIndex">Tutor index.</param>
	/// <param name="delay">Delay.</param>
	public void ActiveNext(int tutoIndex, float delay)
	{
		// Bypasses every CheckActive rule: a known index whose actScene has a registered TutorObj
		// gets a layer appended. Unknown indexes or scenes do nothing.
		Dictionary<string, MTJSONObject> tutoDict = null;
		if (_tutoDict.TryGetValue (tutoIndex, out tutoDict) == false)
		{
			return;
		}

		string actScene = tutoDict ["actScene"].s;
		TutorObj tutoObj;
		if ( _activeDict.TryGetValue(actScene, out tutoObj) )
		{
			TutorLayer layer = TutorLayer.Create( tutoObj, tutoDict, delay );
			_tutoLayerList.Add( layer );
		}
	}

	/// <summary>
	/// Each call finishes only the first non-null layer and clears CtrlList. AllTutoDone runs only
	/// when that layer is last in the list, and the list itself is left unchanged here.
	/// </summary>
	public void TutoDone()
	{
		if ( !active )
			return;
		
		if ( _tutoLayerList == null )
		{
			return;
		}
	
		//取得第一个未结束教程，然后通知其结束
		for ( int i = 0, imax = _tutoLayerList.Count; i < imax; i++ )
		{
			TutorLayer layer = _tutoLayerList[ i ];
			
			if ( layer != null )
			{
				int lastTutoType = layer.TutoDone();
				CtrlList.Clear ();
				
				if( i == _tutoLayerList.Count - 1 )
				{
					AllTutoDone( lastTutoType );
				}
				
				return;
			}
		}
	}

	private void AllTutoDone( int lastTutoType )
	{
		// Types 1 and 2 pass true to OnTutorFinished; any other type passes false. Nothing is sent
		// without a current level controller.
		if ( LevelController.Current != null )
		{
			bool canDone = lastTutoType == 2 || lastTutoType == 1; 
			LevelController.Current.OnTutorFinished( canDone );
		}
	}

	public TutorObj GetTutorObj( string keyStr )
	{
		if ( _activeDict.ContainsKey( keyStr ) )
		{
			return _activeDict[ keyStr ];
		}

		return null;
	}


	/// <summary>
	/// A later object under the same key replaces the earlier one; null objects are ignored.
	/// </summary>
	public void Register( string keyStr, TutorObj obj )
	{
		if ( obj == null )
		{
			return;
		}

		if ( _activeDict.ContainsKey( keyStr ) )
		{
			_activeDict.Remove( keyStr );
		}
		_activeDict.Add( keyStr, obj );
	}

	public static void UnRegist( string keyStr )
	{
		// Does nothing when no manager instance exists.
		if ( TutorManager.Instance != null )
		{
			TutorManager.Instance.UnRegister( keyStr );
		}
	}
	private void UnRegister( string keyStr )
	{
		_activeDict.Remove(keyStr);
	}

	//当tutuObj绑定数据后，相应的类便不为null，即修改状态不能再挪动
	public bool IsAllwoMove( CellModel curModel )
	{
		if( curModel == null )
		{
			//当InBomb操作时，对应的CurrModel==null
			return true;
		}

		if( CtrlList.Count == 0 )
		{
			//这样代表没有其他的操作
			return true;
		}
	
		// Otherwise only cells in CtrlList, compared by reference, may move.
		for ( int i = 0; i < CtrlList.Count; i++ )
		{
			if ( curModel == CtrlList[ i ] )
			{
				return true;
			}
		}

		return false;
	}

	private bool NeedDone
	{
		get
		{
			// True only when the last layer has TutoType 3 and exactly one controlled cell is
			// listed.
			int count = _tutoLayerList.Count;

            if (this._tutoLayerList.Count == 0)
                return false;

			if ( count > 0 && _tutoLayerList[count-1].TutoType== 3 && CtrlList.Count == 1 )
			{
				return true;
			}

			return false;
		}
	}

	public void TryDone()
	{
		// Finishes a layer through TutoDone only under NeedDone's condition.
		if ( NeedDone )
		{
			TutoDone();
		}
	}
}
