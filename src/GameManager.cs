/*
 * Boots and runs the game session. Awake attaches the server, tracking, purchase and cheat
 * components and gives them the app id and sign key. Launch starts crash reporting and an
 * asynchronous config load, whose callback initializes every config table before InitGame builds
 * the user, helpers and managers and raises LaunchComplete. The user model is read from the
 * encrypted user.db at startup and written back from Update once MarkUserDataIsDirty sets the
 * dirty flag, and again on quit. Scene switches go through ChangeScene, which records the
 * SceneType that the isXScene checks read.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using MTXxtea;
using System;
using System.IO;
using QuabeRex.Purchase;

public class GameManager : Singleton<GameManager>,MTCheatListener
{
	public delegate void OnLaunchComplete();

  public static bool isJellyAnim = true;
  /// <summary>
  /// Set once in Awake: true only when SystemInfo reports more than 1023 MB, so a 1024 MB device
  /// gets it and a 1023 MB one does not.
  /// </summary>
  public static bool isFadeAnim;

	public event OnLaunchComplete LaunchComplete;
	/// <summary>
	/// Set only at the end of InitGame, after configs load asynchronously, so isLaunched stays
	/// false for the whole launch chain.
	/// </summary>
	private   bool 			_isLaunched;
	
	private  UserModel 		_user;
	
	private bool			_newInstallUser;

    private AppsFlyerHelper _appsFlyerHelper;
	private HolaverseHelper _holaverseHelper;
  private DeepLinkHelper _deepLinkHelper;

  public int RandomBorder{ get; set; }
	
	public bool isLaunched
	{
		get
		{
			return _isLaunched;
		}
	}

	public UserModel User
	{
		get
		{
			return _user;
		}
	}

	public bool NewInstallUser{
		get{
			return _newInstallUser;
		}
	}

	public AppsFlyerHelper AppsFlyerHelper{
		get{
			return _appsFlyerHelper;
		}
	}

	/// <summary>
	/// This property and EvtelorHelper both return the shared HolaverseHelper.Instance, not a
	/// component added to this object.
	/// </summary>
	public HolaverseHelper HolaverseHelper
	{
		get{
			return HolaverseHelper.Instance;
		}
	}

	public HolaverseHelper EvtelorHelper { get { return HolaverseHelper.Instance; } }

  public DeepLinkHelper DLHelper{
    get{
      return _deepLinkHelper;
    }
  }

  public void InitAppsFlyerHelper ()
	{
		if (_appsFlyerHelper == null) {
			_appsFlyerHelper = gameObject.AddComponent<AppsFlyerHelper> ();
		}
	}

  public void InitDeepLinkHelper ()
  {
    if (_deepLinkHelper == null) {
      _deepLinkHelper = gameObject.AddComponent<DeepLinkHelper> ();
    }
  }

	public void InitHolaverseHelper ()
	{
		HolaverseHelper.Instance.Init ();
	}

	public void InitFacebookHelper ()
	{
		FacebookHelper helper = gameObject.AddComponent<FacebookHelper> ();
	}
	
	/// <summary>
	/// Runs before Launch, so the cheat, server, tracker and purchase components and LevelRobot
	/// already hold the app id, sign key and base URLs when InitGame uses them; only the cheat id
	/// gets the "app" prefix.
	/// </summary>
	private void Awake()
	{
		string appID = "YOUR_APP_ID";
		string signKey = "YOUR_SIGN_KEY";
		
		MTCheat cheat = gameObject.AddComponent<MTCheat>();
		cheat.appId = "app" + appID;
		
		GameServerHelper gameServerHelper = gameObject.AddComponent<GameServerHelper>();
		gameServerHelper.signKey = signKey;
		
		Tracker tracker = gameObject.AddComponent<Tracker>();
		tracker.appId = appID;
		tracker.signKey = signKey;
		tracker.baseUrl = ServerSettings.TrackUrl;
		
		PurchaseBillingHelper purchaseHelper = gameObject.AddComponent<PurchaseBillingHelper>();
		purchaseHelper.appId = appID;
		purchaseHelper.signKey = signKey;
		purchaseHelper.baseUrl = ServerSettings.PurchaseCheckUrl;
		
		LevelRobot.appId = appID;
		LevelRobot.signKey = signKey;
		LevelRobot.baseUrl = ServerSettings.RobotUrl;
		isFadeAnim = SystemInfo.systemMemorySize > 1023;
	}
	
	public void Launch()
	{
		// Returns early once InitGame has finished; otherwise the work continues asynchronously
		// through LoadConfigs, OnConfigsLoaded and InitGame.
		if (_isLaunched)
		{
			return ;
		}
		
		// 设置随机概率边界
		RandomBorder = 0;
		
		BuglyAgent.ConfigDebugMode(false);
		BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler();

		Singleton<AssetBundleLogger>.Instance.Init();
		
		LoadConfigs();
		
		Singleton<PathHolder>.Instance.Init();

		Tracker.Instance.UpdateConfVersion(Singleton<GameConfig>.Instance.confVersion);
	}
	
	private void LoadConfigs()
	{
		GameConfig gameConfig = Singleton<GameConfig>.Instance;
		// Subscribing before Load means a completion raised during Load itself still reaches
		// OnConfigsLoaded.
		gameConfig.LoadComplete += OnConfigsLoaded;
		gameConfig.Load();
	}

	private void OnConfigsLoaded()
	{
		GameConfig gameConfig = Singleton<GameConfig>.Instance;
		// Unsubscribing first stops a later GameConfig load from rerunning this whole
		// initialization chain.
		gameConfig.LoadComplete -= OnConfigsLoaded;

		// Every config table is initialized before InitGame, so InitUser can read CommonConfig
		// starting counts and InitPurchaseManager can read IAPConfig items.
		gameConfig.ParseLevels(gameConfig.GetConfig("levels"));
		CommonConfig.Instance.Init();
		DiamondPayConfig.Current.Init();

		IAPConfig.Current.Init();
    FriendCountAwardConfig.Current.Init();
    LangConfig.Current.Init();
    PropPayConfig.Current.Init();
    DailyBonusConfig.Current.Init();
    OldDailyBonusConfig.Current.Init();
    LimitedTimeSaleConfig.Current.Init();
    QuestIllustrationConfig.current.Init();
    QuestConfig.Current.Init();
    AchievementConfig.Current.Init();
		LevelPlayActivityConfig.Current.Init();
		FreeGiftConfig.Current.Init();
		Add5RouletteConfig.Current.Init();
		MonopolyCommonConfig.Instance.Init();
		MonoPolyFigConfig.Instance.Init();
        MonopolyCakeConfig.Instance.Init();
        MonopolyDicesGroupConfig.Instance.Init();
        MonopolyRewardConfig.Instance.Init();

        TastyCircusConfig.Current.Init();
        TastyCircusLevelGroupConfig.Current.Init();
		CircusLevelLoseGetConfig.Init();
        CircusLotteryConfig.Instance.Init();

		OpenWheelConfig.Instance.Init();
		StartBombConfig.Instance.Init();
		WitchPitchConfig.Instance.Init();
		
		HalloweenLotteryConfig.Instance.Init();
		HalloweenConfig.Current.Init();
		HalloweenLevelGroupConfig.Current.Init();
		HalloweenLevelLoseGetConfig.Init();
		HardLevelConfig.Current.Init();
		WeekRaceConfig.Instance.Init();
		LevelFailAdConfig.Current.Init();
		Add5MovesConfig.Instance.Init();

		ChristmasConfig.Instance.Init();
		ChristmasLevelConfig.Instance.Init();
		ChristmasLevelLoseGetConfig.Instance.Init();
		OnlineSaleConfig.Instance.Init();

        InitGame();

    }
    
    private void InitGame()
    {		
		InitHolaverseHelper ();
		InitAdManager();
		InitAppsFlyerHelper ();
		InitFacebookHelper ();
		// Order matters here: InitCheat runs before InitUser and reads the devId that PlayerPrefs
		// kept from an earlier launch. The current user's devId is written to MTCheat and
		// PlayerPrefs only afterwards, so on a first install InitCheat sees it only on the next
		// launch.
		InitCheat();

		InitUser();
		Tracker.Instance.TrackChangeId ();

		MTCheat.Instance.UserId = User.devId;
        PlayerPrefs.SetString("User.devId",User.devId);
        PlayerPrefs.Save();

		// Needs the IAPConfig items from OnConfigsLoaded, and the cheat state from InitCheat that
		// sets the purchase debug flag.
		InitPurchaseManager();

    InitDeepLinkHelper ();

    UpdateTipsManager.Init();
    AddFiveStepHelper.Init();
		SubscribeMgr.Init();
		// Created here, so the start-prop selection methods throw NullReferenceException if called
		// before launch reaches this point.
		_selectedStartPropDict = new Dictionary<StartPropType, int>();
        // Must follow InitUser, because it reads User.OfflinelevelLog and the user's activity
        // result.
        InitActivityLevel();
        _user.OnUserLogin (true);
		Singleton<TutorManager>.Instance.Init();

		Singleton<InstanceZoneActivityHelper>.Instance.Init();
		Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.Init();
		Singleton<InstanceWeekRaceActivityHelper>.Instance.Init();
		Singleton<OnlineSaleManager>.Instance.Init();

		AssetBundleDownloader.Init();
		
		// LaunchComplete listeners run after the user and the managers above exist, but before
		// TimeManager is initialized and OnGameLaunched is raised.
		_isLaunched = true;
		if (LaunchComplete != null)
		{
			LaunchComplete();
		}
		Input.multiTouchEnabled = false;

		Singleton<TimeManager>.Instance.Init();

        EventManager.ExecuteEvent(TTEvent.OnGameLaunched.ToString());
    }

	private void InitActivityLevel()
	{
        LevelLog log = User.OfflinelevelLog;
        // Something is reset only when the level record ends in QuiteApp and no activity result is
        // pending, and only for Circus or Halloween sources; every other source is left as is.
        if(log != null && log.result == LevelLogResult.QuiteApp && Singleton<GameManager>.Instance.User.actResult == ActivityResult.None)
        {
            switch(log.source)
            {
                case LevelLaunchSource.Circus:
                    User.TastyCircus.ResetLevel();
                    break;
                case LevelLaunchSource.Halloween:
                    User.Halloween.ResetLevel();
                    break;
            }
        }
		
	}

    /// <summary>
    /// 初始化玩家数据
    /// </summary>
    private void InitUser()
    {		
		string path = Application.persistentDataPath + "/user.db";
		byte[] data = FileUtil.ReadAllBytes(path);
		
		// Null data means there is no save file, which is the new-install branch. Otherwise the
		// bytes are decrypted with mtcryKey, matching what SaveData writes, and parsed into the
		// user model.
		if (data != null)
		{
			string str = MTXxtea.MTXXTea.DecryptToString(data, mtcryKey);
			_user = UserModel.Create(true, (MTJSONObject)MTJSON.Deserialize(str,true));
		}
		else
		{
			// 创建新用户
			_newInstallUser = true;
			_user = UserModel.Create(true);
			Tracker.Instance.TrackInstall();
			Tracker.Instance.TrackDeviceInfo();
			
			// Builds three start props and three in-game props with their configured starting
			// counts, only to report each one to the tracker as a new-user grant; the dictionary
			// is not kept.
			Dictionary<int,int> dict = new Dictionary<int, int>();
			dict.Add(UserModel.GetSystemId(SysteItemType.StartProp, 1),
					 CommonConfig.InitStartStripNum);
			dict.Add(UserModel.GetSystemId(SysteItemType.StartProp, 2), 
					 CommonConfig.InitStartSquareNum);
			dict.Add(UserModel.GetSystemId(SysteItemType.StartProp, 3), 
					 CommonConfig.InitStartColorNum);
			
			dict.Add(UserModel.GetSystemId(SysteItemType.Prop, 1), 
					 CommonConfig.Instance.GetPropInitNum(PropsType.Spoon));
			dict.Add(UserModel.GetSystemId(SysteItemType.Prop, 2), 
					 CommonConfig.Instance.GetPropInitNum(PropsType.Cross));
			dict.Add(UserModel.GetSystemId(SysteItemType.Prop, 3), 
					 CommonConfig.Instance.GetPropInitNum(PropsType.ColorBomb));
			
			foreach(var v in dict)
			{
				int id = v.Key;
				int curNum = v.Value;
				Tracker.Instance.TrackGotProp(_user.GetProp(id,false), id, curNum, 
									  ((int)GainPropsResource.NEW_USER_INIT_GIVE).ToString());
			}
			
			Tracker.Instance.TrackGotCash(_user.Cash, CommonConfig.initCash, 
							  ((int)GainCashResource.NEW_USER_INIT_GIVE).ToString());
		}

		// 立即拉取远程用户数据
		GameServerHelper.Instance.SyncCurrUserData();
		// Both remote requests run for new and returning users alike, after the local model
		// exists.
		GameServerHelper.Instance.GetFunctionInfo();
	}
	
	private Dictionary<StartPropType, int> _selectedStartPropDict;
	public Dictionary<StartPropType, int> SelectedStartPropDict
	{
		get
		{
			return _selectedStartPropDict;
		}
	}
	
	public FacebookConnectAwardStatus       connectFacebookAwardStatus;
	public FacebookLikeAwardStatus          likeFacebookAwardStatus;
	
	/// <summary>
	/// Adds num to the buffered count and starts a missing type at num, so two default calls for
	/// the same type give 2. The user's stock is not touched until UseSelectedStartProp.
	/// </summary>
	public void AddSelectedStatrProp(StartPropType curType,int num = 1)
	{
		if (_selectedStartPropDict.ContainsKey(curType))
		{
			_selectedStartPropDict[curType] += num;
		}
		else
		{
			_selectedStartPropDict[curType] = num;
		}
	}
	
	public void ReduceSelectedStartProp(StartPropType curType,int num = 1)
	{
		// Unknown types are ignored and counts are not clamped, so reducing 1 from a count of 0
		// leaves -1.
		if (_selectedStartPropDict.ContainsKey(curType))
		{
			_selectedStartPropDict[curType] -= num;
		}
	}
	
	public void ClearSelectedStartProp()
	{
		_selectedStartPropDict.Clear();
	}
	
	/// <summary>
	/// 确认进入关卡
	///    1.使用的道具扣除数量
	/// </summary>
	public void UseSelectedStartProp()
	{
		// The free start prop marked by LevelFailAdMgr is not deducted, but it is still reported
		// to HolaverseHelper and the tracker. The free marker and the selection are cleared
		// afterwards, so a second call charges nothing.
		var enumerator = _selectedStartPropDict.GetEnumerator();
		while (enumerator.MoveNext())
		{
			StartPropType curType = enumerator.Current.Key;
			int count = enumerator.Current.Value;
			// No.151474 【第一局使用免费道具后仍消耗免费道具】详见倒数第二条备注
			if(curType != LevelFailAdMgr.freeStartProp)
				_user.ReduceStartProp(curType, count, isVariation:true);
			

			int id = UserModel.GetSystemId(SysteItemType.StartProp, (int)curType);

			// 上报开始道具
			Singleton<GameManager>.Instance.HolaverseHelper.UseItem(id);

			// Needs LevelController.Current with a loaded level, because the level's move count
			// goes into the report.
			Tracker.Instance.TrackUseProp(_user.GetStartProp(curType, false), id, LevelController.Current.level.moves);
		}
		LevelFailAdMgr.freeStartProp = StartPropType.None;
		ClearSelectedStartProp();
	}
	
	public ulong intoMapCount;
	
	public LevelResult		lastLevelResult;
	public LevelLog			lastLevelLog;
	public ShareType		shareType;

	public bool             readyGoNextLevel;
	public bool             lastLevelIsClosed;
	public LevelLaunchSource levelPlaySource;
	
	public ZoneIdentifier lastZone = new ZoneIdentifier(1, string.Empty);
	public int currLevel = -1;
	
	private SceneType _currSceneType;
	
	public SceneType CurrSceneType
	{
		get
		{
			return _currSceneType;
		}
	}
	
	public static string GetScenePath(SceneType type)
	{
		// The enum name becomes the path, so SceneType.MapScene gives "Scenes/MapScene".
		return "Scenes/" + type;
	}

	public void GotoLevelEditorScene(int level = 0)
	{
		Singleton<TutorManager>.Instance.active = true;
		GamePlayTracker.Instance.active = true;
		LevelEditor.LevelEditorController.editLevel = level;
		ChangeScene(SceneType.LevelEditorScene, true);
	}

	/// <summary>
	/// Setting testLevelConf also makes GotoMapScene send the player back to the editor instead of
	/// the map, and play tracking is switched off for the test.
	/// </summary>
	public void TestLevelSeed (int level, int seed, MTJSONObject levelData, LevelLaunchSource source = LevelLaunchSource.Normal)
	{
		LevelEditor.LevelEditorController.testLevelConf = new LevelConfig (levelData.dict);
		LevelEditor.LevelEditorController.testLevelSeed = seed;
		GamePlayTracker.Instance.active = false;
		GotoLevelScene (level, source);
	}

	public void GotoMapScene ()
	{
		// 判断编辑器测试关卡
		if (LevelEditor.LevelEditorController.testLevelConf != null)
		{
			GotoLevelEditorScene (0);
			return;
		}
		ChangeScene (SceneType.MapScene, true);
	}
	public void GotoLauncherScene()
    {
       // The only switch that loads directly without LoadingTips; it clears the level source and
       // the result first.
       Singleton<GameManager>.Instance.levelPlaySource = LevelLaunchSource.None;
        lastLevelResult = LevelResult.None;
        ChangeScene(SceneType.LauncherScene, false);
	}
	
	public void GotoLevelScene (int level, LevelLaunchSource source = LevelLaunchSource.Normal)
	{
		currLevel = level;
		lastLevelResult = LevelResult.None;
		levelPlaySource = source;
		ChangeScene (SceneType.LevelScene, true);
	}
	
	public bool isLaunchScene()
	{
		return _currSceneType == SceneType.LauncherScene;
	}
	
	public bool isLevelScene()
	{
		return _currSceneType == SceneType.LevelScene;
	}
	
	public bool isMapScene()
	{
		return _currSceneType == SceneType.MapScene;
	}
	
	/// <summary>
	/// Removes the tutorial registration of the scene being left, judged from _currSceneType before
	/// it is overwritten. With loading true this method only shows LoadingTips; with false it
	/// resets the UI hierarchy and loads the scene through AssetBundleManager at once.
	/// </summary>
	private void ChangeScene(SceneType type, bool loading)
	{
		if (isLevelScene())
		{
			TutorManager.UnRegist("level");
		}
		else if (isMapScene())
		{
			TutorManager.UnRegist("map");
		}
		_currSceneType = type;
		if (loading)
		{
			LoadingTips.Instance.Show();
		}
		else
		{
			LoadLevelBefore();
			Singleton<AssetBundleManager>.Instance.LoadScene(GetScenePath(type), null);
		}
	}
	
	public void LoadLevelBefore()
	{
		Singleton<UIManager>.Instance.ResetUIHierarchy();
	}
    
    private float _optPassTime = 0;
	
	void Update()
	{
        if (_user != null)
        {
            // Life recovery is throttled: frame time accumulates, and recovery runs once the sum
            // passes 0.5 seconds, roughly every 30 frames at 60 fps.
            _optPassTime += Time.deltaTime;
            if (_optPassTime > 0.5f)
            {
				_optPassTime = 0f;
                _user.EnergyStatus.RecoverLife(false);
            }
            //过了0:00自己主动的登出
            if (TimeUtil.IsDayEnd (DateTime.Now)) {
				_user.OnUserLogout (true);
			}
        }
        // Saving waits for the next Update after MarkUserDataIsDirty, so many changes in one frame
        // produce one write.
        if (_userDataIsDirty)
        {
            SaveData();
        }
	}
	
	public void MarkUserDataIsDirty()
	{
		// Only the current user's model marks data dirty; a UserModel with currUser false never
		// triggers a save.
		if (User != null && User.currUser)
			_userDataIsDirty = true;
	}
	
	private bool _userDataIsDirty;
	private bool _currUserModelTaskChanged;
    private bool _canDownloadAtCarrierData;

    private const string mtcryKey = "YOUR_ENCRYPTION_KEY";
    /// <summary>
    /// Nothing in this class changes isEncry, so saves take the encrypted branch that InitUser
    /// expects, and userDBFileName matches the path InitUser reads.
    /// </summary>
    private bool isEncry = true;
    private string userDBFileName = "user.db";

	//立即保存玩家的进度
	private void SaveData()
	{
		if (_user == null)
		{
			return ;
		}
		
		string path = Application.persistentDataPath + "/" + userDBFileName;
		string str = _user.SerializeToJson(false).ToString();
		if (isEncry)
		{
			byte[] encryStr = MTXXTea.Encrypt(str, mtcryKey);
			try
			{
				File.WriteAllBytes(path, encryStr);	
			}
			catch (Exception e)
			{
				Debug.Log("[SaveData] Try save data failed");
			}
		}
		else
		{
			try
			{
				File.WriteAllText(path, str);	
			}
			catch (Exception e)
			{
				Debug.Log("[SaveData] Try save data failed");
			}
		}

		// Cleared even when the write threw, because the exception is caught and only logged; that
		// data is then written at the next MarkUserDataIsDirty or quit.
		_userDataIsDirty = false;
	}
	
	private void OnApplicationPause (bool pause)
	{
		// Pausing logs the user out. Resuming logs them back in and reports the login with 0 and
		// the uid when FacebookHelper is logged in, otherwise with 1 and uid "0".
		if(pause)
		{
            if(_user != null)
			    _user.OnUserLogout (false);
		}
		else
		{
            if (_user != null)
            {
                _user.OnUserLogin(false);

				if(FacebookHelper.Instance.IsLoggedIn){
					HolaverseHelper.Instance.LoginSuccess (0, GameManager.Instance.User.uid, GameManager.Instance.User.devId);
				}else{
					HolaverseHelper.Instance.LoginSuccess (1, "0", GameManager.Instance.User.devId);
				}
            }

            // Function info is refreshed on every resume, even when no user exists yet.
            GameServerHelper.Instance.GetFunctionInfo();
		}
	}
		
	private void OnApplicationQuit()
	{
		if(_user != null)
			_user.OnUserLogout (false);

        // The event fires before SaveData, so listeners can still change user data that then gets
        // written.
        EventManager.ExecuteEvent(TTEvent.OnApplicationQuitBeforeSave.ToString());
        SaveData();
    }
    
    private void InitAdManager()
    {
	    AdManager.Instance.Init();
    }
	
	void InitPurchaseManager ()
	{
		var manager = gameObject.AddComponent<SolreTraManager> ();
		manager.debugInfo = Singleton<GameManager>.Instance.IsCheat;
	
		var platformInfo = new MTIPurchasePlatformInfo ();
		// The version is the first CONF_VERSIONS entry, and each IAPConfig item is registered
		// under its iapKey with its default price and type.
		platformInfo.version = GameConfig.CONF_VERSIONS [0];
		
		var conf = IAPConfig.Current;
		foreach (var item in conf.items) {
			var iapItem = item.Value;
			platformInfo.items.Add (
				iapItem.iapKey,
				new MTIPurchasePlatformItem (iapItem.iapKey, iapItem.defaultPrice, iapItem.type));
		}
		manager.Init (platformInfo);
	}
    
	public bool IsCheat{
		get{
			return MTCheat.Instance != null && MTCheat.Instance.Authorized;
		}
	}

	void InitCheat ()
	{
		if (MTCheat.Instance != null) {
			// Reads the devId saved by an earlier launch, since InitUser has not run yet.
			MTCheat.Instance.UserId = PlayerPrefs.GetString ("User.devId");
			MTCheat.Instance.TryLocalGetAuth ();
			MTCheat.Instance.AddListener (this);

			// The cheat panel, log output, the Reporter view, FacebookHelper and tracker debug
			// output and the cheat server choice all follow this one authorization result.
			Cheat.Current.gameObject.SetActive (IsCheat);
			
            Debug.logger.logEnabled = IsCheat;
            Reporter reporter = FindObjectOfType<Reporter>();
            if (reporter != null)
            {
                reporter.gameObject.SetActive(IsCheat);
            }
			
			FacebookHelper.Instance.debugInfo = IsCheat;
			GameConfig.useCheatServer = IsCheat;
			
			Tracker.Instance.debug = IsCheat;
		}
		// The key defaults to 1, and only a stored 0 turns particles off; this code never turns
		// them back on.
		int on = PlayerPrefs.GetInt("ParticleSystemOn",1);
		if(on == 0)
		{
			Singleton<GameConfig>.Instance.ParticleSystemOn = false;
		}
	}

	void MTCheatListener.OnAuthorChanged (bool beforeAuthorized, bool newAuthorized)
	{
		// Reacts only to a real change: enabling also tracks the cheat open, and every way of
		// closing the alert quits the application.
		if (newAuthorized != beforeAuthorized) {
			if (newAuthorized) {
				Tracker.Instance.TrackCheatOpen ();
			}
			AlertInfo alertInfo = new AlertInfo ();
			alertInfo.content = "Cheat Changed!";
			alertInfo.escapeEvent = alertInfo.onCancel = alertInfo.onClose = alertInfo.onEnsure = QuitGame;
			PopupPanelManager.Current.ShowAlert (PopupPanelType.Alert_CheatAuthChanged, alertInfo);
		}
	}

	public void QuitGame ()
	{
		Application.Quit ();
	}

	/// <summary>
	/// 读取本地保存的掉落组id。
	/// </summary>
	/// <returns>The local group identifier.</returns>
	public int ReadLocalGroupId ()
	{
		string str = FileUtil.ReadAllText (
			             Application.persistentDataPath + "/group.db");
		// Returns -1 when the file could not be read; content that is not an integer makes
		// Convert.ToInt32 throw FormatException.
		if (str != null) {
			return Convert.ToInt32 (str);
		}
		return -1;
	}

	/// <summary>
	/// 将最新的掉落组id写进本地。
	/// nb.没考虑中间丢包的情况
	/// </summary>
	/// <returns><c>true</c>, if local group identifier was written, <c>false</c> otherwise.</returns>
	/// <param name="newGroupId">New group identifier.</param>
	public bool WriteLocalGroupId (int newGroupId)
	{
		// Writes the id as decimal text, the form ReadLocalGroupId parses, and returns FileUtil's
		// success flag.
		return FileUtil.WriteAllText (
			Application.persistentDataPath + "/group.db", 
			newGroupId.ToString ());
	}

	public bool CanDownloadAtCarrierData
	{
		get
		{
			return _canDownloadAtCarrierData;
		}
		set
		{
			_canDownloadAtCarrierData = value;
			UpdateDownloadResourceStatus ();
		}
	}

	public void OnAssetDownloadFailed (string assetName, int result)
	{
	}

	public void OnAssetDownloadComplete (string assetName)
	{
	}

	public void	MarkUpdateMapResouceAssetsDownloaderByCurrUser ()
	{
		_currUserModelTaskChanged = true;
	}

	public void UpdateABResouceAssetsOrder ()
	{
		AssetBundleConfig config = AssetBundleConfig.Current;
		// Iterates from the last item to the first, so the first config item is the last one
		// raised to highest priority.
		for (int i = config.items.Count - 1; i > -1; --i)
		{
			DebugEx.Log ("GameManager", "UpdateABResouceAssetsOrder: " + config.items[i].name, Color.red);
			Singleton<AssetBundleManager>.Instance.SetMissingAssetsHighestPriority (
				true,
				new string[]{
						config.items[i].name,
					}
				);
		}
	}

	public void UpdateMapResouceAssetsDownloader ()
	{
		
		AssetBundleConfig config = AssetBundleConfig.Current;
		foreach (AssetBundleItem item in config.items)
		{
			Singleton<AssetBundleManager>.Instance.DownloadMissingAssets (
				true, 
				new string[]{
					item.name, 
				}
					);
		}
	}

	void UpdateDownloadResourceStatus ()
	{
	}

}
