/*
 * Holds one player's game state and moves it to and from MTJSONObject. That state covers levels,
 * props, cash, timers, one-way flags and many activity sub-models. Create builds the model and
 * calls Reset to fill defaults. DeserializeFromJson then either replaces the collections it finds
 * (a local load) or merges a server payload into them (a sync). Cash, props and several counters
 * are kept as a base plus a local variation. CacheServerVariation snapshots the variation before a
 * sync, and ClearLocalVariationValues moves that snapshot into the base. When the model belongs to
 * the local player (currUser), setters mark game data dirty through GameManager, and many also
 * raise ModelBinder change events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Marked Serializable, but the save format used by this class is the MTJSONObject built by
/// SerializeToJson and read by DeserializeFromJson.
/// </summary>
[Serializable]
public class UserModel
{
    #region private members
    /// <summary>
    /// Seconds from TimeUtil.GetUTCTimestamp. Create writes the current time when this is still 0
    /// after loading, so a nonzero value after load means earlier saved data existed.
    /// </summary>
    private int _installTime = 0;
    /// <summary>
    /// Stays None until a login sets a platform; GetActionRecordCount treats any other value as one
    /// completed login action.
    /// </summary>
    private PlatformType _loginPlatform = PlatformType.None;
    /// <summary>
    /// Created by the first Reset and reset in place on later calls. DeserializeFromJson and
    /// SerializeToJson dereference it directly, so Reset must run before either; Create guarantees
    /// that order.
    /// </summary>
    private EnergyStatus energyStatus;
    /// <summary>
    /// Unsynced local cash delta added on top of the base in Cash. Unlike the base it is not
    /// clamped, so it may be negative after spending.
    /// </summary>
    private int _cashVariation = 0;
    /// <summary>
    /// Snapshot of the cash variation taken by CacheServerVariation. ClearLocalVariationValues
    /// moves it into the base and sets it back to 0.
    /// </summary>
    private int _cashServerVariation = 0;
    private int _playTimesServerDiff, _buyTimesServerDiff; // the week race diffs a sync sent
    private int _gold = 0;
    private double _lastLogoutTime = 0;
    private double _todayOnlineTime = 0;
    private double _lastLoginTime = 0;
    private bool _musicEnabled;
    private bool _soundEnabled;
    /// <summary>
    /// Reset sets this to 1, not 0.
    /// </summary>
    private int _tutorIndex = 0;
    private double _lastDailyRewardTime = 0;
    private double _lastAutoShowFacebookConnnectBoxTime = 0;
    private double _lastAutoShowSendFriendEnergyBoxTime = 0;
    private int _receivedNotificationRequest = 0;
    /// <summary>
    /// Level log captured by OnUserLogout when a level was still running. OnUserLogin reports it on
    /// launch and then sets it to null.
    /// </summary>
    private LevelLog _offlinelevelLog = null;
    /// <summary>
    /// DeserializeFromJson merges this with Mathf.Max, so loading never lowers it; only the setter
    /// can.
    /// </summary>
    private int _friendCountAwardLimit = 0;
    private LTSStatus _ltsStatus;
    private QuestModel _quest;
    private LevelsPlayActivityStatus _lpaStatus;
    /// <summary>
    /// Week race counters stored as base plus diff. The base is filled from the top-level
    /// "playTimes" and "buyTimes" keys and from the "weekRaceData" object.
    /// </summary>
    private WeekRaceData _weekRaceData;
    private WeekRaceStatusModel _weekRaceStatus;
    private FreeGiftModel _freeGiftModel;
    private LuckWheelModel _luckWhellModel;
    private TimeManagerModel _timeManagerModel;
    private MonopolyDataModel _monopolyModel;
    private AdDataModel _adData;
    private MagicLampModel _magicLampModel;
    private TastyCircusModel _tastyCircusModel;
    private HalloweenModel _halloweenModel;
    private UpdateRewardModel _updateRewardModel;
    private BalloonModel _balloonModel;
    private HalloweenHatDataModel _halloweenHatDataModel;
    /// <summary>
    /// This flag and the next one are one-way: their setters ignore false, so only Reset (which
    /// writes the fields directly) turns them off.
    /// </summary>
    private bool _isFacebookLiked = false;
    private bool _isAutoShownFacebookLikeBox = false;
    private int _levelPassAdCount = 0;
    /// <summary>
    /// Timestamps stored as long; the level-fail stamp and pass-ad stamp are saved and restored as
    /// long values, unlike the double login times.
    /// </summary>
    private long _levelPassAdTime = 0;
    private int _interstitialPlayTimes = 0;
    private int _rewardVideoPlayTimes = 0;
    private int _levelFailAdPlayTimes = 0;
    private long _levelFailAdPlayStamp = 0;
    private int _addEquipmentAdPlayTimes = 0;
    /// <summary>
    /// Count of plays on the day given by _lastAddPlayCountTime. The PlayCountToday getter and
    /// AddTodayPlayCount zero it when that stamp is not today.
    /// </summary>
    private int _playCountToday = 0;
    private long _lastAddPlayCountTime = 0;
    private string _productLinkUrl;
    private bool _isAutoShownFirstPayBox = false;
    /// <summary>
    /// Public, so a direct write here skips the HasPaid setter's one-way rule and its dirty
    /// marking.
    /// </summary>
    public bool _hasPaid = false;
    private bool _hasFirstPayExpired = false;
    /// <summary>
    /// The SubscribeExTime setter only accepts larger values; ClearSubTime and Reset are the ways
    /// back to 0.
    /// </summary>
    private long _subscribeExTime = 0;
    private int _autoShownSubTime = 0;//自动弹出限时礼包次数记录,存队列
    /// <summary>
    /// Saved only in full saves under "subScribeCD"; the setter accepts any value, unlike the
    /// expiry time above.
    /// </summary>
    private long _subScribeCD = 0;
    /// <summary>
    /// One-way like the Facebook flags: the property setter only turns it on, and Reset does not
    /// touch this field.
    /// </summary>
    bool got1stFbConnGift = false;
    /// <summary>
    /// Static, so it is shared by every UserModel instance. Create sets it to true whenever loaded
    /// data already carries an install time, and nothing in this class sets it back to false.
    /// </summary>
    private static bool _isUpdateApp = false;
    /// <summary>
    /// Instance wrapper around the static flag; setting it through any instance changes it for all
    /// of them.
    /// </summary>
    public bool IsUpdateApp
    {
        get { return _isUpdateApp; }
        set { _isUpdateApp = value; }
    }
    /// <summary>
    /// Both ids start as the tracker id after Reset and are then replaced by "uid" and "devId" from
    /// loaded JSON when present.
    /// </summary>
    private string _uid = string.Empty;
    private string _devId = string.Empty;

    /// <summary>
    /// Level number to status. Entries are created lazily by GetLevelStatus or by loading, so a
    /// missing key means the level has never been touched.
    /// </summary>
    private Dictionary<int, LevelStatus> _levels = new Dictionary<int, LevelStatus>();
    /// <summary>
    /// Highest passed level. It is rebuilt from the level entries on every load, and its setter
    /// ignores values of 9000 or more and caps the rest at GameConfig maxLevel.
    /// </summary>
    private SecurityInt _currMaxLevel = new SecurityInt(0);

    /// <summary>
    /// Prop counts keyed by system id (type times 10000 plus subtype). The value in _props is the
    /// synced base, and _propsVariation holds local unsynced changes; GetProp adds the two.
    /// </summary>
    private Dictionary<int, SecurityInt> _props = new Dictionary<int, SecurityInt>();
    private Dictionary<int, SecurityInt> _propsVariation = new Dictionary<int, SecurityInt>();

	//同步数据前保存的与服务器的差异
	private Dictionary<int, int> _propsServerVariation = new Dictionary<int, int>();

    /// <summary>
    /// Cash base. The CashBase setter and both cash methods clamp it at zero.
    /// </summary>
    private SecurityInt _cash = new SecurityInt(0);

    /// <summary>
    /// Friend id to model. GetFriendModel adds entries, a local load rebuilds the dictionary, and
    /// FriendCount reports its size.
    /// </summary>
    private Dictionary<string, FriendModel> _friendModels = new Dictionary<string, FriendModel>();

    /// <summary>
    /// Tutorial indices already passed. Being a set, repeated SetTutorPassed calls keep one copy.
    /// </summary>
    private HashSet<int> _passedTutorIndexSet = new HashSet<int>();

    /// <summary>
    /// Achievement key to star count. Loading merges with Mathf.Max and SetAchievementStar only
    /// raises, so stars never drop except through Reset.
    /// </summary>
    private Dictionary<string, int> _achievements = new Dictionary<string, int>();

    /// <summary>
    /// Action records keyed by the string "type_subtype" built in GetRecord and in the sync branch
    /// of DeserializeFromJson.
    /// </summary>
    private Dictionary<string, ActionRecord> _records = new Dictionary<string, ActionRecord>();

    /// <summary>
    /// Daily bonus entries in slot order. SerializeToJson stops at the first null slot, so a null
    /// in the middle truncates the saved list.
    /// </summary>
    private List<DailyBonusConfigSubItem> _dailyBonusItemList = new List<DailyBonusConfigSubItem>();
    private List<int> _cakeMonopolyIds;
    private FunctionStatusInfo _functionStatus = new FunctionStatusInfo();
    /// <summary>
    /// Levels whose friend scores have already been refreshed. The set is not saved; it is cleared
    /// by Reset and whenever a new friend model is created for the local player.
    /// </summary>
    private HashSet<int> _updateScorelevels = new HashSet<int>();

    private ActivityResult _actResult = ActivityResult.None;
    #endregion

    #region public members
    /// <summary>
    /// Incoming friend messages grouped by action type. Not saved; UpdateFriendsByType replaces a
    /// whole group and Reset clears it.
    /// </summary>
    public Dictionary<FriendActionType, List<MessageInfo>> _friendsActionInfo = new Dictionary<FriendActionType, List<MessageInfo>>();

    public int levelAwardDiamonds = 0;
    /// <summary>
    /// Seconds compared against Unity's Time.time in ClickActionAble. With 7200 a free energy gift
    /// to the same friend through ClickHead is allowed at most once per two hours of the running
    /// session.
    /// </summary>
    public int clickActionLimitTime = 7200;
    public int ActivityTutorIndex = -1;

    #endregion

    #region new choose activityData
    /// <summary>
    /// Created on first access, so callers never see null. DeserializeFromJson appends loaded ids
    /// to what the list already holds; Reset clears it.
    /// </summary>
    public List<int> cakeMonopolyIds
    {
        get
        {
            if(null == _cakeMonopolyIds)
            {
                _cakeMonopolyIds = new List<int>();
            }
            return _cakeMonopolyIds;
        }
    }
    /// <summary>
    /// 是否本地玩家数据
    /// </summary>
    private bool _currUser;

    /// <summary>
    /// 猜颜色活动结果
    /// </summary>
    public ActivityResult actResult
    {
        // Saved only in full saves, and read back only on a local load (sync false), so server
        // merges keep the local result.
        get { return _actResult; }
        set 
        {
            _actResult = value;
            // Only the local player's model marks data dirty; other models change silently.
            if(_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Fixed at construction and passed to every child model, so child models created here follow
    /// the same dirty-marking rule.
    /// </summary>
    public bool currUser
    {
        get
        {
            return _currUser;
        }
    }
    #endregion

    #region json serialization & deserialization
    /// <summary>
    /// Current save format version. DeserializeFromJson runs UpdateJson once for each version from
    /// the saved one up to dataVersion - 1. Example: saved data with no "dataVersion" key reads as
    /// 0, so UpdateJson(0) and then UpdateJson(1) both run.
    /// </summary>
    static int dataVersion = 2;

    /// <summary>
    /// Private, so instances come from Create, which also runs Reset before any JSON is read.
    /// </summary>
    private UserModel(bool currUser)
    {
        _currUser = currUser;
    }
    //update: reload all local info
    public static UserModel Create(bool currUser, MTJSONObject curJson = null, bool updateJson = true) {
        // Reset comes before deserialization because it creates the sub-models DeserializeFromJson
        // writes into and supplies the defaults used for every key the JSON lacks.
        var user = new UserModel(currUser);
        user.Reset();
		// With no JSON the model keeps Reset's defaults, which is the fresh-install path.
		if (curJson != null) {
			// sync is false here, so this is a full local load that replaces each collection
			// present in the JSON.
			user.DeserializeFromJson(curJson, updateJson, false);
		}

        //初始化安装日期
        if (user.InstallTime == 0)
        {
            // A new install gets the current UTC timestamp; the InstallTime setter marks data
            // dirty for the local player so it gets saved.
            user.InstallTime = (int)TimeUtil.GetUTCTimestamp();
        }
        else
        {
            // Loaded data with an install time marks the app as updated for every instance through
            // the static flag.
            _isUpdateApp = true;
        }
        return user;
    }

    /// <summary>
    /// Loads state in one of two modes. With sync false (a local load) each collection present in
    /// the JSON is cleared and refilled. With sync true (a server merge) existing entries are kept
    /// and updated, and sync is passed on to child models. Scalar fields pass their current value
    /// as the default to GetInt, GetBool and the like, so a missing key leaves the field as it is.
    /// </summary>
    public void DeserializeFromJson (MTJSONObject curJson, bool updateJson, bool sync) {
        if (updateJson) {
            // Only migrates when updateJson is true. Migration edits curJson in place (it is
            // passed by ref), so the steps below see the current key names.
            var curDataVersion = curJson.GetInt("dataVersion", 0);
            for (int i = curDataVersion; i < dataVersion; i++) {
                UpdateJson(ref curJson, i);
            }
        }

        // Remembers the max level from before the reload. The quest block near the end receives
        // both this old value and the rebuilt one.
        int currMaxLevel = _currMaxLevel.Value; //用于本地用户数据与服务器同步，服务器数据比较大的情况下
        //important: _currMaxLevel will be updated when levels are updated

        _installTime = curJson.GetInt("installTime", _installTime);

        #region levels
        MTJSONObject jsonLevels = curJson.Get("levels");
        if (jsonLevels != null) {
            // A local load starts the max level and level table from empty. A sync keeps local
            // levels and lets the loop below raise the max.
            if (!sync) {
                _currMaxLevel.Value = 0; //update: it might change back
                _levels.Clear();
            }
            if (jsonLevels.count > 0) {
                var iter = jsonLevels.dict.GetEnumerator();
                while (iter.MoveNext()) {
                    string currentLevel = iter.Current.Key;
                    MTJSONObject jsonLevelInfo = iter.Current.Value;
                    // Level keys are numeric strings; Convert.ToInt32 throws FormatException on
                    // any other key, which aborts the whole load.
                    int cLv = Convert.ToInt32(currentLevel);
                    LevelStatus levelStatus = null;
                    if (_levels.ContainsKey(cLv)) {
                        levelStatus = _levels[cLv];
                    } else {
                        //NOTE: a new one will be created only if it has ever been used
                        levelStatus = new LevelStatus(_currUser, cLv);
                        _levels.Add(cLv, levelStatus);
                    }
                    // Existing entries are updated in place, so references held elsewhere to a
                    // LevelStatus stay valid across a sync.
                    levelStatus.DeserializeFromJson(jsonLevelInfo, sync);
                    if(levelStatus.HasPassed())
                    {
                        // Only passed levels raise the max. The CurrMaxLevel setter then applies
                        // its 9000 guard and maxLevel cap, and it raises UserLevel for the local
                        // player on each passed level.
                        CurrMaxLevel = Mathf.Max(CurrMaxLevel, cLv);
                    }
                }
            }
        }
        #endregion

        #region passedTutorIndexSet
        MTJSONObject jsonPassedTutorIndexSet = curJson.Get("passedTutorIndex");
        if (jsonPassedTutorIndexSet != null) {
            if (!sync) {
                _passedTutorIndexSet.Clear();
            }
            // A value that is not a list is ignored after the clear, which leaves the set empty on
            // a local load.
            if (jsonPassedTutorIndexSet.isList) {
                List<MTJSONObject> list = jsonPassedTutorIndexSet.list;
                for (int i = 0; i < list.Count; ++i) {
                    int passedTutorIndex = list[i].i;
                    if (!_passedTutorIndexSet.Contains(passedTutorIndex)) {
                        _passedTutorIndexSet.Add(passedTutorIndex);
                    }
                }
            }
        }
        #endregion

        #region achievements
        MTJSONObject jsonAchievements = curJson.Get("achievements");
        if (jsonAchievements != null) {
            if (!sync) {
                _achievements.Clear();
            }
            if (jsonAchievements.count > 0) {
                var iter = jsonAchievements.dict.GetEnumerator();
                while (iter.MoveNext()) {
                    string key = iter.Current.Key;
                    int val = iter.Current.Value.i;
                    if (!_achievements.ContainsKey(key)) {
                        _achievements.Add(key, val);
                    } else {
                        // A duplicate key keeps the higher star count, so a server copy with fewer
                        // stars cannot lower a local achievement.
                        _achievements [key] = Mathf.Max(_achievements [key], val);
                    }
                }
            }
        }
        #endregion

        #region records
        MTJSONObject jsonRecord = curJson.Get("records");
        if (jsonRecord != null) {
            if (!sync) {
                _records.Clear();
            }
            if (jsonRecord.count > 0) {
                // Sync payloads carry records as a list of objects with "type" and "subtype"
                // fields. The key is rebuilt from them; type 3 with subtype 0 becomes "3_0", the
                // same form GetRecord uses.
                if (sync) {
                    for (int i = 0; i < jsonRecord.list.Count; i++) {
                        var recordJson = jsonRecord.Get(i);
                        var key = string.Format("{0}_{1}", recordJson ["type"].i, recordJson ["subtype"].i);
                        ActionRecord ar = null;
                        if (_records.ContainsKey(key)) {
                            ar = _records [key];
                        } else {
                            ar = new ActionRecord(_currUser, key);
                            _records.Add(key, ar);
                        }
                        ar.DeserializeFromJson(recordJson, sync);
                    }
                } else {
                    // Local saves store records as a dictionary already keyed by the
                    // "type_subtype" string.
                    var iter = jsonRecord.dict.GetEnumerator();
                    while (iter.MoveNext()) {
                        string key = iter.Current.Key;
                        MTJSONObject record = iter.Current.Value;
                        ActionRecord ar = null;
                        if (_records.ContainsKey(key)) {
                            ar = _records [key];
                        } else {
                            //NOTE: a new one will be created only if it has ever been used
                            ar = new ActionRecord(_currUser, key);
                            _records.Add(key, ar);
                        }
                        ar.DeserializeFromJson(record, sync);
                    }
                }
            }
        }
        #endregion

        #region energy
        MTJSONObject jsonEnergy = curJson.Get("energyStatus");
        if (jsonEnergy != null) {
            // Only applied when present; energyStatus exists because Reset created it.
            energyStatus.DeserializeFromJson(jsonEnergy, sync);
        }
        // The ad watch count base comes from a top-level key. Full saves write the base there, and
        // sync payloads write the total (base plus diff).
        energyStatus.AdWatchedTimeBase = curJson.GetInt("watchedTimes", energyStatus.AdWatchedTimeBase);
        // AutoShownSubTime only accepts larger values, so loading can raise it but never lower it.
        AutoShownSubTime = curJson.GetInt("autoShownSubTime", AutoShownSubTime);
        #endregion

        #region weekRaceData
        // These top-level bases are set before the "weekRaceData" object is applied below, so
        // values from that object are applied last.
        _weekRaceData.PlayTimesBase = curJson.GetInt("playTimes", _weekRaceData.PlayTimesBase);
        _weekRaceData.BuyTimesBase = curJson.GetInt("buyTimes", _weekRaceData.BuyTimesBase);
        #endregion

        #region LTSStatus
        MTJSONObject jsonLTS = curJson.Get("ltsStatus");
        if (jsonLTS != null) {
            _ltsStatus.DeserializeFromJson(jsonLTS, sync);
        }
        #endregion
        
        #region LPAStatus
        MTJSONObject jsonLPA = curJson.Get("lpaStatus");
        if (jsonLPA != null) {
            _lpaStatus.DeserializeFromJson(jsonLPA, sync);
        }
        #endregion

        #region WeekRaceData
        MTJSONObject jsonWeekRace = curJson.Get("weekRaceData");
        if (jsonWeekRace != null) {
            _weekRaceData.DeserializeFromJson(jsonWeekRace, sync);
        }
        #endregion

        #region WeekRaceStatus
        MTJSONObject jsonWeekRaceStatus = curJson.Get("weekRaceStatus");
        if (jsonWeekRaceStatus != null)
        {
            _weekRaceStatus.DeserializeFromJson(jsonWeekRaceStatus, sync);
        }
        #endregion

        #region LuckWheel
        MTJSONObject jsonLuckWheel = curJson.Get("luckWheel");
        if (null != jsonLuckWheel)
        {
            // The luck wheel model is reached through its lazy getter and receives no sync flag,
            // so it reads the same way in both modes.
            luckWheelModelData.DeserializeFromJson(jsonLuckWheel);
        }
        #endregion

        #region TimeManagerModel
        MTJSONObject jsonTimeManagerModel = curJson.Get("timeManagerModel");
        if (jsonTimeManagerModel != null)
        {
            // The time manager model was created by Reset; a missing key leaves its reset state.
            _timeManagerModel.DeserializeFromJson(jsonTimeManagerModel,sync);
        }

        #endregion

        #region monopollyModel
        MTJSONObject jsonmonopolyModel = curJson.Get("monopolyModel");
        if (null != jsonmonopolyModel)
        {
            // monopolyModel is the lazily created property, so it exists even if Reset had not
            // run.
            monopolyModel.DeserializeFromJson(jsonmonopolyModel, sync);
        }
        #endregion

        #region ADData
        MTJSONObject jsonADData = curJson.Get("adData");
        if (jsonADData != null)
        {
            _adData.DeserializeFromJson(jsonADData, sync);
        }
        #endregion

        #region MagicLampData
        MTJSONObject jsonMagicLampData = curJson.Get("magicLamp");
        if (jsonMagicLampData != null)
        {
            _magicLampModel.DeserializeFromJson(jsonMagicLampData, sync);
        }
        #endregion

        #region TastyCircusModel
        MTJSONObject jsonTastyCircusData = curJson.Get("circusData");
        if (jsonTastyCircusData != null)
        {
            _tastyCircusModel.DeserializeFromJson(jsonTastyCircusData, sync);
        }
        #endregion

        #region HalloweenModel
        MTJSONObject jsonHalloweenData = curJson.Get("halloweenData");
        if (jsonHalloweenData != null)
        {
            _halloweenModel.DeserializeFromJson(jsonHalloweenData,sync);
        }
        #endregion

        #region UpdateReward
        MTJSONObject jsonUpdateRewardData = curJson.Get("UpdateRewardData");
        if(jsonUpdateRewardData != null)
        {
            _updateRewardModel.DeserializeFromJson(jsonUpdateRewardData, sync);
        }
        #endregion

        #region Balloon skin DATA
        MTJSONObject jsonBalloonSkinData = curJson.Get("balloonSkin");
        if (jsonBalloonSkinData != null)
        {
            _balloonModel.DeserializeFromJson(jsonBalloonSkinData, sync);
        }
        #endregion

        #region HalloweenHat data
        MTJSONObject jsonHalloweenHatData = curJson.Get("halloweenHat");
        if (jsonHalloweenHatData != null)
        {
            _halloweenHatDataModel.DeserializeFromJson(jsonHalloweenHatData, sync);
        }
        #endregion

        #region 序列ID存储的活动数据
        MTJSONObject jsonIdDataModels = curJson.Get("DataModels");
        if (null != jsonIdDataModels)
        {
            // Only data models already registered by Init are filled. DeserializeDataModels throws
            // if this value is not a JSON dictionary.
            DeserializeDataModels(jsonIdDataModels, sync);
        }
        #endregion

        #region Common
        // Gold is clamped at zero by its setter.
        Gold = curJson.GetInt("gold", Gold);
        //Cash are updated in a special way，because it might need deal with unsynchronized data
        CashBase = curJson.GetInt("cash", CashBase);
        // A missing key keeps the current local variation, so a payload without it cannot wipe
        // unsynced cash.
        CashVariation = curJson.GetInt("cashVariation", CashVariation);
        // Times were saved as strings; the default is the current value's string, so a missing key
        // round-trips to the same number.
        LastLogoutTime = Convert.ToDouble(curJson.GetString("lastLogoutTime", LastLogoutTime.ToString()));
        TodayOnlineTime = Convert.ToDouble(curJson.GetString("todayOnlineTime", TodayOnlineTime.ToString()));
        LastLoginTime = Convert.ToDouble(curJson.GetString("lastLoginTime", LastLoginTime.ToString()));
        MusicEnabled = curJson.GetBool("musicEnabled", MusicEnabled);
        SoundEnabled = curJson.GetBool("soundEnabled", SoundEnabled);
        TutorIndex = curJson.GetInt("tutorIndex", TutorIndex);
        ReceivedNotificationRequest = curJson.GetInt("receivedNotificationRequest", ReceivedNotificationRequest);
        uid = curJson.GetString("uid", uid);
        // Stored as the enum's int value.
        LoginPlatform = (PlatformType)curJson.GetInt("loginPlatform", (int)LoginPlatform);
        devId = curJson.GetString("devId", devId);
        LastDailyRewardTime = Convert.ToDouble(curJson.GetString("lastDailyRewardTime", LastDailyRewardTime.ToString()));
        LastAutoShowFacebookConnnectBoxTime = Convert.ToDouble(curJson.GetString("lastAutoShowFacebookConnnectBoxTime", LastAutoShowFacebookConnnectBoxTime.ToString()));
        LastAutoShowSendFriendEnergyBoxTime = Convert.ToDouble(curJson.GetString("lastAutoShowSendFriendEnergyBoxTime", LastAutoShowSendFriendEnergyBoxTime.ToString()));
        IsAutoShownFacebookLikeBox = curJson.GetBool("isAutoShownFacebookLikeBox", IsAutoShownFacebookLikeBox);
        LevelPassAdPlayCount = curJson.GetInt("levelPassAdPlayCount",LevelPassAdPlayCount);
        LevelPassAdTimeStamp = curJson.GetLong("levelPassAdTimeStamp", LevelPassAdTimeStamp);
        // The play-count pair is written straight to the fields, bypassing dirty marking.
        _lastAddPlayCountTime = curJson.GetLong("LastAddPlayCountTime", _lastAddPlayCountTime);
        // The default reads PlayCountToday, whose getter may zero the count and restamp the day
        // before the loaded value replaces it.
        _playCountToday = curJson.GetInt("PlayCountToday", PlayCountToday);
        InterstitialPlayTimes = curJson.GetInt("interstitialPlayTimes",InterstitialPlayTimes);
        RewardVideoPlayTimes = curJson.GetInt("rewardVideoPlayTimes",RewardVideoPlayTimes);
        LevelFailAdPlayTimes = curJson.GetInt("levelFailAdPlayTimes",LevelFailAdPlayTimes);
        LevelFailAdPlayStamp = curJson.GetLong("levelFailAdPlayStamp", LevelFailAdPlayStamp);
        AddEquipmentAdPlayTimes = curJson.GetInt("addEquipmentAdPlayTimes",AddEquipmentAdPlayTimes);
        ProductLinkUrl = curJson.GetString("productLinkUrl",ProductLinkUrl);
        IsAutoShownFirstPayBox = curJson.GetBool("isAutoShownFirstPayBox", IsAutoShownFirstPayBox);
        // HasPaid, HasFirstPayExpired and Got1stFbConnGift have one-way setters, and
        // SubscribeExTime only grows. Loading can therefore turn these on or extend them, but
        // never undo them.
        HasPaid = curJson.GetBool("hasPaid",HasPaid);
        HasFirstPayExpired = curJson.GetBool("hasFirstPayExpired",HasFirstPayExpired);
        SubscribeExTime = curJson.GetLong("subscriptExTime", SubscribeExTime);
        SubScribeCD = curJson.GetLong("subScribeCD", SubScribeCD);
        Got1stFbConnGift = curJson.GetBool("got1stFbConnGift", Got1stFbConnGift);
        
        MTJSONObject jsonCakeMonopolyIds = curJson.Get("cakeMonopolyIds");
        // Ids are appended to whatever the list holds. Only a list value is read; anything else is
        // skipped.
        if (null != jsonCakeMonopolyIds && jsonCakeMonopolyIds.isList)
        {
            List<MTJSONObject> ids = jsonCakeMonopolyIds.list;
            for (int i = 0; i < ids.Count; i++)
            {
                cakeMonopolyIds.Add(ids[i].i);
            }
        }

        // IsFacebookLiked ignores false, so a loaded false does not clear a local true.
        IsFacebookLiked = curJson.GetBool("isFacebookLiked", IsFacebookLiked);
        // Takes the larger of the local and loaded limits, then the setter raises
        // UserFriendCountAwardLimit for the local player.
        FriendCountAwardLimit = Mathf.Max(FriendCountAwardLimit, curJson.GetInt("friendCountAwardLimit", FriendCountAwardLimit));
        #endregion

        #region offlinelevelLog
        MTJSONObject jsonLogInfo = curJson.Get("offlinelevelLog");
        if (jsonLogInfo != null) {
            // A fresh log object replaces any existing one and is filled by its DeserializeToJson
            // method; a missing key keeps the current log.
            _offlinelevelLog = new LevelLog();
            _offlinelevelLog.DeserializeToJson(jsonLogInfo);
        }
        #endregion

        #region friendModels
        MTJSONObject jsonFriendModels = curJson.Get("friendModels");
        if (jsonFriendModels != null) {
            if (!sync) {
                _friendModels.Clear();
            }
            if (jsonFriendModels.count > 0) {
                var iter = jsonFriendModels.dict.GetEnumerator();
                while (iter.MoveNext()) {
                    string _id = iter.Current.Key;
                    MTJSONObject jsonFriendInfo = iter.Current.Value;
                    FriendModel friendModel = null;
                    if (_friendModels.ContainsKey(_id)) {
                        friendModel = _friendModels [_id];
                    } else {
                        // New friends are created for the same currUser flag. The id is only the
                        // dictionary key here; Id is not set on the model in this path.
                        friendModel = new FriendModel(_currUser);
                        _friendModels.Add(_id, friendModel);
                    }
                    friendModel.DeserializeFromJson(jsonFriendInfo, sync);
                }
            }
        }
        #endregion

        #region props
        MTJSONObject jsonProps = curJson.Get("props");
        if (jsonProps != null) {
            // On a sync, prop bases are overwritten per id, and ids missing from the payload keep
            // their local base.
            if (!sync) {
                _props.Clear();
            }
            if (jsonProps.count > 0) {
                var iter = jsonProps.dict.GetEnumerator();
                while (iter.MoveNext()) {
                    string systemId = iter.Current.Key;
                    int num = iter.Current.Value.i;
                    int id = Convert.ToInt32(systemId);
                    if (!_props.ContainsKey(id)) {
                        _props.Add(id, new SecurityInt(num));
                    } else {
                        // The server or saved value replaces the base outright rather than adding
                        // to it.
                        _props [id].Value = num;
                    }
                }
            }
        }
        #endregion

        #region propsVariation
        MTJSONObject jsonPropsVariation = curJson.Get("propsVariation");
        if (jsonPropsVariation != null) {
            // Unlike the other collections, the variation table is cleared whenever the key is
            // present, even during a sync.
            _propsVariation.Clear();
            if (jsonPropsVariation.count > 0) {
                var iter = jsonPropsVariation.dict.GetEnumerator();
                while (iter.MoveNext()) {
                    string systemId = iter.Current.Key;
                    int num = iter.Current.Value.i;
                    // Uses Add after clearing. Two keys that convert to the same int (such as "5"
                    // and "05") would throw ArgumentException.
                    _propsVariation.Add(Convert.ToInt32(systemId), new SecurityInt(num));
                }
            }
        }
        #endregion

        #region quest
        MTJSONObject jsonQuest = curJson.Get("quest");
        if (jsonQuest != null) {
            // The quest model gets the max level from before this load and after it.
            _quest.DeserializeFromJson(currMaxLevel, CurrMaxLevel, jsonQuest, sync);
        }
        #endregion

        #region dailyBonus
        MTJSONObject jsonList = curJson.Get("dailyBonus");
        if (jsonList != null)
        {
            // Replaced whenever the key is present in either mode; each entry is built by
            // DailyBonusConfigSubItem's JSON constructor.
            _dailyBonusItemList.Clear();
            List<MTJSONObject> list = jsonList.list;
            for (int i = 0; i < list.Count; i++)
            {
                DailyBonusConfigSubItem item = new DailyBonusConfigSubItem(list[i]);
                _dailyBonusItemList.Add(item);
            }
        }
        #endregion

        #region FunctionStatus
        MTJSONObject jsonFunctionStatus = curJson.Get("functionStatus");
        if (jsonFunctionStatus != null)
        {
            _functionStatus.DeserializeFromJson(jsonFunctionStatus, sync);
        }
        #endregion

        // The activity, energy and limited-prop managers are shared singletons, so only the local
        // player's data is fed into them.
        if (currUser) {
            ActivityMgr.DeserializeFromJson(curJson, updateJson, sync);
            EnergyMgr.DeserializeFromJson(curJson, updateJson, sync);
            LimitedPropMgr.DeserializeFromJson(curJson, updateJson, sync);
        }

        if (!sync) {
            // Restored only on a local load; a server merge keeps the local activity result.
            actResult = (ActivityResult)curJson.GetInt("actResult",(int)actResult);
        }

        AdjustValue();
        // Raised after every field is loaded, so listeners see the complete merged state; the bool
        // argument tells them whether this was a sync.
        EventManager.ExecuteEvent(TTEvent.OnSyncUserData.ToString(), sync);
        Tracker.Instance.Track("syncCash",CurrMaxLevel,CashBase.ToString(), CashVariation.ToString(), sync.ToString());
    }

    //在服务器数据与本地数据合并后
    private void AdjustValue()
    {
    }

    /// <summary>
    /// Does not mark data dirty, so the change is saved with the next save that something else
    /// triggers.
    /// </summary>
    public void SetTutorPassed(int index)
    {
        _passedTutorIndexSet.Add(index);
    }

    public bool IsTutorPassed(int index)
    {
        if (_passedTutorIndexSet.Contains(index))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds either a full local save (justSyncData false) or a sync payload (true). Full saves
    /// keep bases and variations apart and include dataVersion so the loader can migrate. Sync
    /// payloads carry totals for cash, props and ad watches, plus only the subset of keys shared by
    /// both modes. Child models also receive justSyncData and decide their own contents.
    /// </summary>
    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject jsonInfo = MTJSONObject.CreateDict();
        jsonInfo.Set("uid", _uid);
        jsonInfo.Set("devId", _devId);
        // Written for readers of the payload. DeserializeFromJson does not read it back; the max
        // level is rebuilt from the "levels" entries instead.
        jsonInfo.Set("highestLevel", _currMaxLevel.Value);

        //levels
        MTJSONObject levels = MTJSONObject.CreateDict();

        var iterLevels = _levels.GetEnumerator();
        while (iterLevels.MoveNext())
        {
            KeyValuePair<int, LevelStatus> pair = iterLevels.Current;
            // Level numbers become string keys, matching the Convert.ToInt32 parse on load.
            levels.Set(pair.Key.ToString(), pair.Value.SerializeToJson(justSyncData));
        }
        jsonInfo.Set("levels", levels);

        //passedTutorIndexSet
        MTJSONObject jsonPassedTutorIndexSet = MTJSONObject.CreateList();
        // Set order is not defined, so the saved list order can vary between saves.
        var iterSet = _passedTutorIndexSet.GetEnumerator();
        while (iterSet.MoveNext())
        {
            jsonPassedTutorIndexSet.Add(iterSet.Current);
        }
        jsonInfo.Set("passedTutorIndex", jsonPassedTutorIndexSet);
        jsonInfo.Set("friendCountAwardLimit", _friendCountAwardLimit);
        jsonInfo.Set("isFacebookLiked", IsFacebookLiked);

        //achievements
        MTJSONObject jsonAchievements = MTJSONObject.CreateDict();
        var iterAchi = _achievements.GetEnumerator();
        while (iterAchi.MoveNext())
        {
            KeyValuePair<string, int> pair = iterAchi.Current;
            jsonAchievements.Set(pair.Key.ToString(), pair.Value);
        }
        jsonInfo.Set("achievements", jsonAchievements);
        jsonInfo.Set("quest", _quest.SerializeToJson(justSyncData));
        jsonInfo.Set("functionStatus", _functionStatus.SerializeToJson(justSyncData));
        // Full saves hold the bases (the diffs go in weekRaceData); sync payloads the totals, as cash.
        jsonInfo.Set("playTimes", justSyncData ? _weekRaceData.PlayTimes : _weekRaceData.PlayTimesBase);
        jsonInfo.Set("buyTimes", justSyncData ? _weekRaceData.BuyTimes : _weekRaceData.BuyTimesBase);
        jsonInfo.Set("isAutoShownFirstPayBox", IsAutoShownFirstPayBox);
        jsonInfo.Set("hasPaid", HasPaid);
        jsonInfo.Set("hasFirstPayExpired", HasFirstPayExpired);
        jsonInfo.Set("subscriptExTime", _subscribeExTime);
        jsonInfo.Set("got1stFbConnGift", this.got1stFbConnGift);
        jsonInfo.Set("magicLamp",_magicLampModel.SerializeToJson(justSyncData));
        jsonInfo.Set("circusData", _tastyCircusModel.SerializeToJson(justSyncData));
        jsonInfo.Set("halloweenData", _halloweenModel.SerializeToJson(justSyncData));
        jsonInfo.Set("UpdateRewardData", _updateRewardModel.SerializeToJson(justSyncData));
        jsonInfo.Set("balloonSkin", _balloonModel.SerializeToJson(justSyncData));
        jsonInfo.Set("halloweenHat", _halloweenHatDataModel.SerializeToJson(justSyncData));
        // Each registered data model is saved under its type-name key; see SerializeDataModels.
        jsonInfo.Set("DataModels", SerializeDataModels(justSyncData));
        MTJSONObject jsonCakeIds = MTJSONObject.CreateList();
        // Reading cakeMonopolyIds creates the list if needed, so this loop never sees null.
        for (int i = 0; i < cakeMonopolyIds.Count; i++)
        {
            jsonCakeIds.Add(cakeMonopolyIds[i]);
        }
        jsonInfo.Set("cakeMonopolyIds", jsonCakeIds);

        // Written in both modes from the device; nothing in DeserializeFromJson reads it back.
        jsonInfo.Set("timezone", TimeUtil.GetLocalTimeZone());

        // Only full saves include the keys below. A sync payload therefore lacks dataVersion,
        // install time, separate cash variation, friends and the other local-only data.
        if (!justSyncData)
        {
            jsonInfo.Set("installTime", _installTime);
            // The base only; the unsynced part is saved separately under "cashVariation" a few
            // lines down.
            jsonInfo.Set("cash",CashBase);
            jsonInfo.Set("loginPlatform", (int)_loginPlatform);
            jsonInfo.Set("dataVersion", dataVersion);
            jsonInfo.Set("energyStatus", energyStatus.SerializeToJson(justSyncData));
            jsonInfo.Set("gold", _gold);
            jsonInfo.Set("lastLogoutTime", _lastLogoutTime.ToString());
            jsonInfo.Set("todayOnlineTime", _todayOnlineTime.ToString());
            jsonInfo.Set("lastLoginTime", _lastLoginTime.ToString());
            jsonInfo.Set("musicEnabled", _musicEnabled);
            jsonInfo.Set("soundEnabled", _soundEnabled);
            jsonInfo.Set("tutorIndex", _tutorIndex);
            jsonInfo.Set("lastDailyRewardTime", _lastDailyRewardTime.ToString());
            jsonInfo.Set("cashVariation", _cashVariation);
            jsonInfo.Set("lastAutoShowFacebookConnnectBoxTime", _lastAutoShowFacebookConnnectBoxTime.ToString());
            jsonInfo.Set("lastAutoShowSendFriendEnergyBoxTime", _lastAutoShowSendFriendEnergyBoxTime.ToString());
            jsonInfo.Set("receivedNotificationRequest", _receivedNotificationRequest);
            jsonInfo.Set("ltsStatus", _ltsStatus.SerializeToJson(justSyncData));
            jsonInfo.Set("lpaStatus", _lpaStatus.SerializeToJson(justSyncData));
            jsonInfo.Set("isAutoShownFacebookLikeBox", IsAutoShownFacebookLikeBox);
            jsonInfo.Set("levelPassAdPlayCount",LevelPassAdPlayCount);
            jsonInfo.Set("levelPassAdTimeStamp", LevelPassAdTimeStamp);
            jsonInfo.Set("LastAddPlayCountTime", _lastAddPlayCountTime);
            jsonInfo.Set("PlayCountToday", PlayCountToday);
            jsonInfo.Set("interstitialPlayTimes", InterstitialPlayTimes);
            jsonInfo.Set("rewardVideoPlayTimes", RewardVideoPlayTimes);
            jsonInfo.Set("levelFailAdPlayTimes", LevelFailAdPlayTimes);
            jsonInfo.Set("levelFailAdPlayStamp", LevelFailAdPlayStamp);
            jsonInfo.Set("addEquipmentAdPlayTimes", AddEquipmentAdPlayTimes);
            jsonInfo.Set("productLinkUrl", ProductLinkUrl);
            jsonInfo.Set("weekRaceStatus", _weekRaceStatus.SerializeToJson(justSyncData));
            jsonInfo.Set("luckWheel",luckWheelModelData.SerializeToJson(justSyncData));
            jsonInfo.Set("timeManagerModel", _timeManagerModel.SerializeToJson(justSyncData));
            jsonInfo.Set("monopolyModel",monopolyModel.SerializeToJson());
            jsonInfo.Set("adData",_adData.SerializeToJson(justSyncData));
            // A null log leaves the key out of the new object, and the loader then keeps its
            // current log.
            if (_offlinelevelLog == null) {
                jsonInfo.Remove("offlinelevelLog");
            } else {
                jsonInfo.Set("offlinelevelLog", _offlinelevelLog.SerializeToJson());
            }

            //friendModels
            MTJSONObject jsonFriendModels = MTJSONObject.CreateDict();
            var iterFriend = _friendModels.GetEnumerator();
            while (iterFriend.MoveNext())
            {
                KeyValuePair<string, FriendModel> pair = iterFriend.Current;
                jsonFriendModels.Set(pair.Key, pair.Value.SerializeToJson(justSyncData));
            }
            jsonInfo.Set("friendModels", jsonFriendModels);

            //props
            MTJSONObject jsonProps = MTJSONObject.CreateDict();
            var iterProp = _props.GetEnumerator();
            while (iterProp.MoveNext())
            {
                KeyValuePair<int, SecurityInt> pair = iterProp.Current;
                jsonProps.Set(pair.Key.ToString(), pair.Value.Value);
            }
            jsonInfo.Set("props", jsonProps);

            //propsVariation
            MTJSONObject jsonPropsVariation = MTJSONObject.CreateDict();
            var iterPropV = _propsVariation.GetEnumerator();
            while (iterPropV.MoveNext())
            {
                KeyValuePair<int, SecurityInt> pair = iterPropV.Current;
                jsonPropsVariation.Set(pair.Key.ToString(), pair.Value.Value);
            }
            jsonInfo.Set("propsVariation", jsonPropsVariation);

            //dailyBonus
            MTJSONObject jsonItemList = MTJSONObject.CreateList();
            // Stops at the first null slot, so entries after a null are not saved.
            for (int i = 0; i < _dailyBonusItemList.Count; i++)
            {
                if (_dailyBonusItemList [i] == null)
                {
                    break;
                }
                jsonItemList.Add(_dailyBonusItemList[i].SerializeToJson());
            }
            jsonInfo.Set("dailyBonus", jsonItemList);
            //weekRaceData
            jsonInfo.Set("weekRaceData", _weekRaceData.SerializeToJson(justSyncData));
            // Full saves store the ad watch base; the sync branch stores the running total
            // (AdWatchedTimes).
            jsonInfo.Set("watchedTimes", energyStatus.AdWatchedTimeBase);
            jsonInfo.Set("autoShownSubTime", AutoShownSubTime);

            //save Time
            jsonInfo.Set("subScribeCD", SubScribeCD);

            // The shared managers write their own keys directly into this same object.
            ActivityMgr.SerializeToJson(jsonInfo, justSyncData);
            EnergyMgr.SerializeToJson(jsonInfo, justSyncData);
            LimitedPropMgr.SerializeToJson(jsonInfo, justSyncData);

            // The enum is stored as its int value, matching the cast on load.
            jsonInfo.Set("actResult", (int)actResult);
        }
        else
        {
            // Sync payloads send total cash (base plus variation), not the two parts.
            jsonInfo.Set("cash",Cash);
            MTJSONObject jsonProps = MTJSONObject.CreateDict();
            // Collects every id found in either the base or the variation table, so a prop that
            // exists only as a local gain is still sent.
            HashSet<int> propSet = new HashSet<int>();
            var iterP = _props.GetEnumerator();
            while (iterP.MoveNext())
            {
                int systemId = iterP.Current.Key;
                if (!propSet.Contains(systemId))
                {
                    propSet.Add(systemId);
                }
            }
            var iterPV = _propsVariation.GetEnumerator();
            while (iterPV.MoveNext())
            {
                int systemId = iterPV.Current.Key;
                if (!propSet.Contains(systemId))
                {
                    propSet.Add(systemId);
                }
            }
            var iter = propSet.GetEnumerator();
            while (iter.MoveNext())
            {
                int systemId = iter.Current;
                // Each id is sent as its corrected total. Example: base 3 and variation -1 send 2;
                // no base and variation -2 send 0, because correct clamps at zero.
                jsonProps.Set(systemId.ToString(), GetProp(systemId, true));
            }
            jsonInfo.Set("props", jsonProps);
            // Sync payloads carry the ad watch total, while full saves carry the base.
            jsonInfo.Set("watchedTimes", energyStatus.AdWatchedTimes);
        }

        return jsonInfo;
    }

    /// <summary>
    /// Restores new-player defaults and creates any sub-model that does not exist yet. Create calls
    /// this before loading, so every default here applies to any key missing from the JSON.
    /// </summary>
    public void Reset()
    {
        _passedTutorIndexSet.Clear();
        _friendsActionInfo.Clear();
        // This dictionary is declared further down, but field initializers run before any
        // constructor body, so it already exists here.
        _lastClickActionTime.Clear();
        _updateScorelevels.Clear();
        // Both ids start as the tracker id; the uid setter also marks data dirty and raises UserId
        // for the local player.
        _devId = Tracker.Instance.TrackId.id;
        uid = _devId;
		_loginPlatform = PlatformType.None;

		_levels.Clear();
        _currMaxLevel.Value = 0;

		// energyStatus is created on the first reset and reused afterwards, so existing references
		// stay valid.
		if (energyStatus == null)
        {
            energyStatus = new EnergyStatus(_currUser);
        }
        else
        {
            energyStatus.Reset();
        }
        _friendModels.Clear();

        if (_ltsStatus == null)
        {
            _ltsStatus = new LTSStatus(_currUser);
        }
        _ltsStatus.Reset();

        if (_lpaStatus == null)
        {
            _lpaStatus = new LevelsPlayActivityStatus(_currUser);
        }
        _lpaStatus.Reset();

        if (_weekRaceData == null)
        {
            _weekRaceData = new WeekRaceData(_currUser);
        }
        _weekRaceData.Reset();

        if (_weekRaceStatus == null)
        {
            _weekRaceStatus = new WeekRaceStatusModel(_currUser);
        }
        _weekRaceStatus.Reset();

        // The lazy getters for the luck wheel and monopoly models create them on first use, so no
        // null check is needed here.
        luckWheelModelData.ReSet();

        monopolyModel.Reset();

        if (_timeManagerModel == null)
        {
            _timeManagerModel = new TimeManagerModel(_currUser);
        }
        _timeManagerModel.Reset();


        if (_adData == null)
        {
            _adData = new AdDataModel(_currUser);
        }
        _adData.Reset();

        if (_magicLampModel == null)
        {
            _magicLampModel = new MagicLampModel(_currUser);
        }
        _magicLampModel.Reset();

        if (_tastyCircusModel == null)
        {
            _tastyCircusModel = new TastyCircusModel(_currUser);
        }
        _tastyCircusModel.Reset();

        if (_halloweenModel == null)
        {
            _halloweenModel = new HalloweenModel(_currUser);
        }
        _halloweenModel.Reset();

        //UpdateDescription
        if(_updateRewardModel == null)
        {
            _updateRewardModel = new UpdateRewardModel(_currUser);
        }
        _updateRewardModel.Reset();

        if (_balloonModel == null)
        {
            _balloonModel = new BalloonModel(_currUser);
        }
        _balloonModel.Reset();

        if (_halloweenHatDataModel == null)
        {
            // Unlike the other sub-models this one is created without the currUser flag.
            _halloweenHatDataModel = new HalloweenHatDataModel();
        }
        _halloweenHatDataModel.Reset();

        if (_quest == null)
        {
            _quest = new QuestModel(_currUser);
        }
        _quest.Reset();

        if (_functionStatus == null)
        {
            _functionStatus = new FunctionStatusInfo();
        }
        _functionStatus.ReSet();

        // Runs Init first, so the data model table is built before each registered model is reset.
        ResetDataModels();
        
        // 同时置收到的活动数据服务端同步标记为false
        ChristmasManager.Instance.HadSyncActivityDataFromServer = false;

        // Gold and cash go through their setters, which clamp at zero and raise events for the
        // local player.
        Gold = CommonConfig.initGold;
        CashBase = CommonConfig.initCash;
        CashVariation = 0;
        LastLogoutTime = 0;
        TodayOnlineTime = 0;
        LastLoginTime = 0;
        MusicEnabled = true;
        SoundEnabled = true;
        TutorIndex = 1;
        ReceivedNotificationRequest = 0;
        LastDailyRewardTime = 0;
        LastAutoShowFacebookConnnectBoxTime = 0;
        LastAutoShowSendFriendEnergyBoxTime = 0;
        FriendCountAwardLimit = 0;
        // The one-way flags and the subscription expiry are written directly because their setters
        // refuse false or smaller values.
        _isFacebookLiked = false;
        _isAutoShownFacebookLikeBox = false;
        _hasPaid = false;
        _hasFirstPayExpired = false;
        _isAutoShownFirstPayBox = false;
        _subscribeExTime = 0;
        _subScribeCD = 0;
        
        // clear cakes ids
        cakeMonopolyIds.Clear();

        InterstitialPlayTimes = 0;
        LevelPassAdTimeStamp = 0;
        RewardVideoPlayTimes = 0;
        LevelFailAdPlayTimes = 0;
        LevelFailAdPlayStamp = 0;
        AddEquipmentAdPlayTimes = 0;
        LevelPassAdPlayCount = 0;

        // Resets the shared level-fail ad manager along with this model.
        LevelFailAdMgr.Reset();

        _playCountToday = 0;
        _lastAddPlayCountTime = 0;
        _records.Clear();
        _achievements.Clear();
        
		ActivityMgr.Reset();
		EnergyMgr.Reset();
        // Props restart from empty, and only the starting stock below is written as base.
        _props.Clear();
        _propsVariation.Clear();
        // Starting stock goes into the base, not the variation, so it is not counted as an
        // unsynced gain.
        SetPropBase(GetSystemId(SysteItemType.StartProp, (int)StartPropType.Stripe), CommonConfig.InitStartStripNum);
        SetPropBase(GetSystemId(SysteItemType.StartProp, (int)StartPropType.Square), CommonConfig.InitStartSquareNum);
        SetPropBase(GetSystemId(SysteItemType.StartProp, (int)StartPropType.ColorBomb), CommonConfig.InitStartColorNum);
        
        SetPropBase(GetSystemId(SysteItemType.Prop, (int)PropsType.Spoon), CommonConfig.Instance.GetPropInitNum(PropsType.Spoon));
        SetPropBase(GetSystemId(SysteItemType.Prop, (int)PropsType.Cross), CommonConfig.Instance.GetPropInitNum(PropsType.Cross));
        SetPropBase(GetSystemId(SysteItemType.Prop, (int)PropsType.ColorBomb), CommonConfig.Instance.GetPropInitNum(PropsType.ColorBomb));

        // For the local player, the game's current level and last zone are reset too.
        if (_currUser)
        {
            GameManager.Instance.currLevel = -1;
            GameManager.Instance.lastZone = new ZoneIdentifier(1,string.Empty);
        }

        // Through the setter, so clearing the offline log marks data dirty for the local player.
        OfflinelevelLog = null;
    }

    /// <summary>
    /// Moves a value from one key to another. Nothing happens when the old key is absent.
    /// </summary>
    public void UpdateJsonKeyName(MTJSONObject json, string beforeName, string newName)
    {
        MTJSONObject tempJson = json.Get(beforeName);
        if (tempJson != null)
        {
            json.Remove(beforeName);
            json.Add(newName, tempJson);
        }
    }

    /// <summary>
    /// Upgrades saved JSON by exactly one version step, from the version given. The parameter
    /// shadows the static dataVersion field. DeserializeFromJson calls it once per step in
    /// ascending order, so each branch can rely on the previous step's output.
    /// </summary>
    public void UpdateJson(ref MTJSONObject curJson, int dataVersion)
    {
        if (dataVersion == 0) //initial version, data has no version
        {
            MTJSONObject passedZones = curJson.Get("passedZones");
            if (passedZones != null)
            {
                // Version 0 kept levels inside a "passedZones" list. They are flattened into one
                // "levels" dictionary, and each level's JSON is upgraded by
                // LevelStatus.UpdateJson.
                MTJSONObject newLevels = MTJSONObject.CreateDict();
                var passedZonesList = passedZones.list;
                for (int i = 0; i < passedZonesList.Count; i++)
                {
                    var pZoneInfo = passedZonesList[i];
                    MTJSONObject levels = pZoneInfo.Get("levels");
                    if (levels != null && levels.count > 0)
                    {
                        var iterLevels = levels.dict.GetEnumerator();  
                        while (iterLevels.MoveNext())
                        {
                            string currentLevel = iterLevels.Current.Key;
                            MTJSONObject jsonLevelInfo = iterLevels.Current.Value;
                            LevelStatus.UpdateJson(ref jsonLevelInfo, dataVersion);
                            newLevels.Add(currentLevel, jsonLevelInfo);
                        }
                    }
                }
                curJson.Add("levels", newLevels);
                curJson.Remove("passedZones");
            }
            MTJSONObject energyStatus = curJson.Get("energyStatus");
            if (energyStatus != null)
            {
                // The nested energy JSON is upgraded in place through its own migration.
                EnergyStatus.UpdateJson(ref energyStatus, dataVersion);
            }
            curJson.Remove("_groupId");
            curJson.Remove("_uid");
            // Old saves kept props in two dictionaries keyed by enum names. Both are merged into
            // one "props" dictionary keyed by system id.
            MTJSONObject newProps = MTJSONObject.CreateDict();
            MTJSONObject propDict = curJson.Get("propDict");
            if (propDict != null)
            {
                if (propDict.count > 0)
                {
                    var iter = propDict.dict.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        string type = iter.Current.Key;
                        int num = iter.Current.Value.i;
                        // Enum.Parse throws ArgumentException on a name PropsType lacks, which
                        // aborts the load.
                        PropsType _type = (PropsType)Enum.Parse(typeof(PropsType), type);
                        // The key becomes GetSystemId(Prop, value) as a string. A prop whose enum
                        // value is 2 is stored under the Prop type's value times 10000, plus 2.
                        newProps.Add(UserModel.GetSystemId(SysteItemType.Prop, (int)_type).ToString(), num);
                    }
                }
                curJson.Remove("propDict");
            }
            MTJSONObject startPropDict = curJson.Get("startPropDict");
            if (startPropDict != null)
            {
                if (startPropDict.count > 0)
                {
                    var iter = startPropDict.dict.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        string type = iter.Current.Key;
                        int num = iter.Current.Value.i;
                        StartPropType _type = (StartPropType)Enum.Parse(typeof(StartPropType), type);
                        newProps.Add(UserModel.GetSystemId(SysteItemType.StartProp, (int)_type).ToString(), num);
                    }
                }
                curJson.Remove("startPropDict");
            }
            // A "props" object is added even when neither old dictionary existed, so migrated data
            // always has the key, possibly empty.
            curJson.Add("props", newProps);
        }
        else if (dataVersion == 1) {
            curJson.Remove("_ShowCheat");
            curJson.Remove("attributes");
            // Version 1 stored these fields under underscored names; they are renamed to the names
            // DeserializeFromJson reads.
            UpdateJsonKeyName(curJson, "_gold", "gold");
            UpdateJsonKeyName(curJson, "_cash", "cash");
            UpdateJsonKeyName(curJson, "_lastLogoutTime", "lastLogoutTime");
            UpdateJsonKeyName(curJson, "_todayOnlineTime", "todayOnlineTime");
            UpdateJsonKeyName(curJson, "_lastLoginTime", "lastLoginTime");
            UpdateJsonKeyName(curJson, "_musicEnabled", "musicEnabled");
            UpdateJsonKeyName(curJson, "_soundEnabled", "soundEnabled");
            UpdateJsonKeyName(curJson, "_tutorIndex", "tutorIndex");
            UpdateJsonKeyName(curJson, "_uid", "uid");
            UpdateJsonKeyName(curJson, "_lastDailyRewardTime", "lastDailyRewardTime");
            MTJSONObject levels = curJson.Get("levels");
            if (levels != null && levels.count > 0) {
                var iterLevels = levels.dict.GetEnumerator();  
                // Keys are collected first and removed after the loop, because the dictionary
                // cannot be changed while it is being enumerated.
                List<string> removeKeys = new List<string>();
                while (iterLevels.MoveNext()) {
                    string currentLevel = iterLevels.Current.Key;
                    int lvl = Convert.ToInt32(currentLevel);
                    if (lvl > 1000) { //388: invalid version may save data which two more 0, ie. 11500 > 1000
                        removeKeys.Add(currentLevel);
                    }
                }
                for (int i = 0; i < removeKeys.Count; i++) {
                    levels.Remove(removeKeys [i]);
                }
            }
        }
    }
    #endregion

	/// <summary>
	/// Records the unsynced local deltas: the cash variation, every prop variation and the week race diffs.
	/// ClearLocalVariationValues later moves exactly this recorded part into the base. Each call
	/// replaces the previous snapshot. ClearLocalVariationValues applies the snapshot and then
	/// empties it.
	/// </summary>
	public void CacheServerVariation() {
		_cashServerVariation = CashVariation;
		_playTimesServerDiff = _weekRaceData.PlayTimesDiff;
		_buyTimesServerDiff = _weekRaceData.BuyTimesDiff;
        DebugEx.Log("同步用户数据", "同步前 Cash 基本量 = " + CashBase, ColorEx.Blue5151255);
        DebugEx.Log("同步用户数据", "同步前 Cash 变化量 = " + CashVariation, ColorEx.Blue5151255);

		// The snapshot copies plain ints, so changes to the variations after this call do not
		// alter it.
		_propsServerVariation.Clear();
		var iter = _propsVariation.GetEnumerator();
		while (iter.MoveNext()) {
			int systemId = iter.Current.Key;
			int num = iter.Current.Value.Value;
			if (!_propsServerVariation.ContainsKey(systemId)) {
				_propsServerVariation.Add (systemId, num);
			} else {
				_propsServerVariation[systemId] = num;
			}
		}
	}

	/// <summary>
	/// Applies the snapshot taken by CacheServerVariation. For props, each snapshotted amount moves
	/// from the variation into the base, so anything gained or used after the snapshot stays in the
	/// variation. Example: base 3, variation 2, snapshot 2, and one used during the request leaves
	/// variation 1. Afterwards base is 5 and variation is -1, so the total is still 4. Cash works
	/// the same way: base 100, variation 20 and snapshot 20, with 7 gained during the request,
	/// become base 120 and variation 7.
	/// </summary>
	public void ClearLocalVariationValues() {
        // Moves the snapshotted cash into the base and takes it out of the variation. The CashBase
        // setter clamps the new base at zero.
        CashBase += _cashServerVariation;
		CashVariation -= _cashServerVariation;
		_cashServerVariation = 0;
        DebugEx.Log("同步用户数据", "同步后 Cash 基本量 = " + Cash, ColorEx.Blue5151255);
        DebugEx.Log("同步用户数据", "同步后 Cash 变化量 = " + CashVariation, ColorEx.Blue5151255);
        
		var iter = _propsServerVariation.GetEnumerator();
		while (iter.MoveNext()) {
			int systemId = iter.Current.Key;
			// The base is read before the variation is changed; SetPropBase then clamps the sum at
			// zero and raises prop events for the local player.
			int basePropsNum = GetPropBase (systemId);
			int val = iter.Current.Value;
			if (_propsVariation.ContainsKey(systemId)) {
				_propsVariation[systemId].Value -= val;
			}
            SetPropBase(systemId, basePropsNum + val);
		}
		// Emptied so that a second call without a new snapshot adds nothing.
		_propsServerVariation.Clear();
        
		var iterLevel = _levels.GetEnumerator();
		while (iterLevel.MoveNext()) {
			// Levels and records fold their own variations; they do not use the snapshot taken
			// above.
			iterLevel.Current.Value.ClearLocalVariationValues();
		}

		var iterRecord = _records.GetEnumerator();
		while (iterRecord.MoveNext()) {
			iterRecord.Current.Value.ClearLocalVariationValues ();
		}

        // The ad watch count is folded from its current diff, not from a snapshot. Increments made
        // after CacheServerVariation therefore also move into the base here.
        energyStatus.AdWatchedTimeBase = energyStatus.AdWatchedTimes;
        energyStatus.AdWatchedTimesDiff = 0;
        // The week race counts move the diffs sent into the base, as props do; later changes stay diffs.
        _weekRaceData.PlayTimesBase += _playTimesServerDiff;
        _weekRaceData.PlayTimesDiff -= _playTimesServerDiff;
        _weekRaceData.BuyTimesBase += _buyTimesServerDiff;
        _weekRaceData.BuyTimesDiff -= _buyTimesServerDiff;
    }

    #region levelStatus
    //获取关卡状态，包括关卡变化量
    public LevelStatus GetLevelStatus (int level, bool addNew = true) {
        // Creates a missing entry when addNew is true and marks data dirty for the local player.
        // Returns null only when addNew is false and the level has no entry.
        if (!_levels.ContainsKey(level)) {
            if (addNew) {
                _levels.Add(level, new LevelStatus(_currUser, level));
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            } else {
                return null;
            }
        }

        return _levels [level];
    }
    #endregion

    #region security int
    /// <summary>
    /// Marks data dirty only when the value actually changes.
    /// </summary>
    public int InstallTime {
        get {
            return _installTime;
        }
        set {
            if (_installTime != value) {
                _installTime = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    /// <summary>
    /// Values of 9000 or more are ignored. Other values are capped at GameConfig maxLevel; with a
    /// cap of 500, setting 620 stores 500. The setter can lower the max, and it raises UserLevel
    /// for the local player even when the value is unchanged.
    /// </summary>
    public int CurrMaxLevel {
        get {
            return _currMaxLevel.Value;
        }
        set {
            if(value < 9000)
            {
                _currMaxLevel.Value = value;
                _currMaxLevel.Value = Mathf.Min(_currMaxLevel.Value, GameConfig.Instance.maxLevel);
                if (_currUser) {
                    ModelBinder.OnPropChanged(ModelPropKey.UserLevel.ToString(), null);
                }
            }
        }
    }

    /// <summary>
    /// Total is base plus variation. With correct true it is clamped at zero: base 2 and variation
    /// -3 give -1 raw, 0 corrected.
    /// </summary>
    public int GetProp(int systemId, bool correct)
    {
        int originVal = GetPropBase(systemId) + GetPropVariation(systemId);
        int returnVal = originVal;
        if (correct)
        {
            returnVal = Mathf.Max(0, returnVal);
        }
        return returnVal;
    }

    /// <summary>
    /// Returns 0 for an id that has no base entry.
    /// </summary>
    public int GetPropBase(int systemId)
    {
        if (_props.ContainsKey(systemId))
        {
            return _props[systemId].Value;
        }
        return 0;
    }

    // NOTE: do not use this method to change props except in their getting/using method.
    private void SetPropBase(int systemId, int num, bool notification = true)
    {
        // Bases are never stored negative.
        if(num < 0){ num = 0; }
        if (!_props.ContainsKey(systemId))
        {
            _props.Add(systemId, new SecurityInt(num));
        }
        else
        {
            _props[systemId].Value = num;
        }

        // The system id is split back into type and subtype to choose the UI event. Start props
        // raise UserStartProps, ordinary props raise UserProps, and other types raise neither.
        if (_currUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
            SysteItemType systemType;
            int subType;
            GetTypeBySystemId(systemId, out systemType, out subType);
            if(systemType == SysteItemType.StartProp && notification)
            {
                ModelBinder.OnPropChanged(ModelPropKey.UserStartProps.ToString(), null);
            }
            else if (systemType == SysteItemType.Prop && notification)
            {
                ModelBinder.OnPropChanged(ModelPropKey.UserProps.ToString(), null);
            }
        }
    }

    /// <summary>
    /// Returns 0 for an id with no local change.
    /// </summary>
    public int GetPropVariation(int systemId)
    {
        if (_propsVariation.ContainsKey(systemId))
        {
            return _propsVariation[systemId].Value;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Lists only ids that have a base entry, each with its corrected total, in the "id.count" form
    /// built by GetPropsInfo.
    /// </summary>
    public string PropsInfo()
    {
        Dictionary<int, int> props = new Dictionary<int, int>();
        var iter = _props.GetEnumerator();
        while (iter.MoveNext())
        {
            KeyValuePair<int, SecurityInt> pair = iter.Current;
            props.Add(pair.Key, GetProp(pair.Key, true));
        }
        return GetPropsInfo(props);
    }

    /// <summary>
    /// Adds a signed amount to a prop's unsynced variation. A new entry starts at num. For the
    /// local player it marks data dirty. Gains are tracked, and trackInfo is unboxed to int for
    /// that, so it must then be a boxed int or int-based enum. Losses raise OnPropsUsed with the
    /// negative amount, so callers that only reduce may pass null trackInfo.
    /// </summary>
    private void IncPropVariation(int systemId, int num, object trackInfo, bool notification = true)
    {
        if (!_propsVariation.ContainsKey(systemId))
        {
            _propsVariation.Add(systemId, new SecurityInt(num));
        }
        else
        {
            _propsVariation[systemId].Value += num;
            // The debug log only runs in cheat mode.
            if (QuabeRex.Singleton<GameManager>.Instance.IsCheat)
            {
                Debug.Log("Dailybonus  _propsVariation[systemId].Value  "+  _propsVariation[systemId].Value + "   num  +" + num);
            }
        }

        if (_currUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
            if (QuabeRex.Singleton<GameManager>.Instance.IsCheat)
            {
                Debug.Log("Dailybonus  GameManager.Instance.MarkUserDataIsDirty();  ");
            }

            if (num > 0)
            {
                Tracker.Instance.TrackGotProp(GetProp(systemId, false), systemId, num, ((int)trackInfo).ToString());
            }
            else if (num < 0)
            {
                ModelBinder.OnPropChanged(ModelPropKey.OnPropsUsed.ToString(), num);
            }

            // notification false skips only the UserProps and UserStartProps events; tracking and
            // OnPropsUsed still fire.
            if (notification)
            {
                SysteItemType systemType;
                int subType;
                GetTypeBySystemId(systemId, out systemType, out subType);
                if(SysteItemType.StartProp == systemType)
                {
                    ModelBinder.OnPropChanged(ModelPropKey.UserStartProps.ToString(), null);
                }
                else if(SysteItemType.Prop == systemType)
                {
                    ModelBinder.OnPropChanged(ModelPropKey.UserProps.ToString(), null);
                }
            }
        }
    }

    public int GetProp(PropsType type, bool correct = true)
    {
        return GetProp(GetSystemId(SysteItemType.Prop, (int)type), correct);
    }

    /// <summary>
    /// num must be positive; zero or less logs an error and changes nothing. isVariation true
    /// records an unsynced gain, and false writes straight to the base.
    /// </summary>
    public void AddProp(PropsType type, int num, bool isVariation, object trackInfo, bool notification = true)
    {
        if (num > 0)
        {
            int systemId = GetSystemId(SysteItemType.Prop, (int)type);
            if (isVariation)
            {
                IncPropVariation(systemId, num, trackInfo, notification);
            }
            else
            {
                SetPropBase(systemId, GetPropBase(systemId) + num, notification);
            }
        }
        else
        {
            Debug.LogError("Shouldn't be negtive");
        }
    }

    /// <summary>
    /// num is the positive amount to remove; it is negated before reaching the variation. The base
    /// path clamps at zero through SetPropBase. The variation may go negative, and GetProp's
    /// correction hides that.
    /// </summary>
    public void ReduceProp(PropsType type, int num, bool isVariation = true, object trackInfo = null, bool notification = true)
    {
        if (num > 0)
        {
            int systemId = GetSystemId(SysteItemType.Prop, (int)type);
            if (isVariation)
            {
                IncPropVariation(systemId, -num, trackInfo, notification);
            }
            else
            {
                SetPropBase(systemId, GetPropBase(systemId) - num, notification);
            }
        }
        else
        {
            Debug.LogError("Shouldn't be positive");
        }
    }

    public int GetStartProp(StartPropType type, bool correct = true)
    {
        return GetProp(GetSystemId(SysteItemType.StartProp, (int)type), correct);
    }

    /// <summary>
    /// Same rules as AddProp, but for start props. The base path calls SetPropBase without the
    /// notification argument, so its default of true applies.
    /// </summary>
    public void AddStartProp(StartPropType type, int num, bool isVariation, object trackInfo, bool notification = true)
    {
        if (num > 0)
        {
            int systemId = GetSystemId(SysteItemType.StartProp, (int)type);
            if (isVariation)
            {
                IncPropVariation(systemId, num, trackInfo, notification);
            }
            else
            {
                SetPropBase(systemId, GetPropBase(systemId) + num);
            }
        }
        else
        {
            Debug.LogError("Shouldn't be negtive");
        }
    }

    /// <summary>
    /// num is the positive amount to remove. Zero logs a warning; a negative num changes nothing
    /// and logs nothing.
    /// </summary>
    public void ReduceStartProp(StartPropType type, int num, bool isVariation = true, object trackInfo = null, bool notification = true)
    {
        if (num > 0)
        {
            int systemId = GetSystemId(SysteItemType.StartProp, (int)type);
            if (isVariation)
            {
                IncPropVariation(systemId, -num, trackInfo, notification);
            }
            else
            {
                SetPropBase(systemId, GetPropBase(systemId) - num, notification);
            }
        }
        else if (num == 0)
        {
            Debug.LogWarning("Shouldn't be positive");
        }
    }

    /// <summary>
    /// Clamped at zero; the private setter is used by loading and Reset.
    /// </summary>
    public int Gold {
        get {
            return _gold;
        }
        private set {
            _gold = value;
            _gold = Math.Max(_gold, 0);
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Spendable cash is the synced base plus the unsynced local variation.
    /// </summary>
    public int Cash {
        get {
            return CashBase + CashVariation;
        }
    }

    /// <summary>
    /// Adds num to the variation or to the base. notification true goes through the property
    /// setters, which raise UserCash. notification false writes the fields directly and only marks
    /// data dirty. The base path clamps at zero in both cases. For the local player the gain is
    /// tracked by unboxing trackInfo to int, so trackInfo must then not be null.
    /// </summary>
    public void AddCash(int num, bool isVariation, object trackInfo, bool notification = true)
    {
        if (isVariation)
        {
            if (notification)
            {
                CashVariation += num;
            }
            else
            {
                _cashVariation += num;
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
        else
        {
            if (notification)
            {
                CashBase += num;
            }
            else
            {
                _cash.Value += num;
                _cash.Value = Math.Max(_cash.Value, 0);
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
        
        if (_currUser)
        {
            Tracker.Instance.TrackGotCash(Cash, num, ((int)trackInfo).ToString());
        }
    }

    /// <summary>
    /// Subtracts num from the variation or the base, using the same notification split as AddCash.
    /// Only the base is clamped at zero. For the local player it tracks the use with the new total
    /// and raises OnCashReduced with num.
    /// </summary>
    public void ReduceCash(int num, bool isVariation, UseCashType type, int propId = -1, bool notification = true)
    {
        if (isVariation)
        {
            if (notification)
            {
                CashVariation -= num;
            }
            else
            {
                _cashVariation -= num;
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
        else
        {
            if (notification)
            {
                CashBase -= num;
            }
            else
            {
                _cash.Value -= num;
                _cash.Value = Math.Max(_cash.Value, 0);
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }

        if (_currUser) {
            Tracker.Instance.TrackUseCash(Cash, num, type, propId);
            ModelBinder.OnPropChanged(ModelPropKey.OnCashReduced.ToString(), num);
        }
    }

    /// <summary>
    /// Every write clamps at zero. For the local player it marks data dirty and raises UserCash
    /// with the base value.
    /// </summary>
    public int CashBase {
        get {
            return _cash.Value;
        }
        private set {
            _cash.Value = value;
            _cash.Value = Math.Max(_cash.Value, 0);
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), _cash.Value);
            }
        }
    }

    /// <summary>
    /// Not clamped. The UserCash event it raises carries the base (_cash.Value), not the new total.
    /// </summary>
    public int CashVariation {
        get {
            return _cashVariation;
        }
        private set {
            _cashVariation = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), _cash.Value);
            }
        }
    }

    public double LastLogoutTime {
        get {
            return _lastLogoutTime;
    }
    private set {
        _lastLogoutTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public double TodayOnlineTime {
        get {
            return _todayOnlineTime;
        }
        private set {
            _todayOnlineTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public double LastLoginTime {
        get {
            return _lastLoginTime;
        }
        private set { 
            _lastLoginTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Returns early when unchanged, so repeated sets raise no events and do not dirty the data.
    /// </summary>
    public bool MusicEnabled {
        get {
            return _musicEnabled;
        }
        set {
            if (_musicEnabled == value) {
                return;
            }
            _musicEnabled = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserMusic.ToString(), _musicEnabled);
            }
        }
    }

    public bool SoundEnabled {
        get {
            return _soundEnabled;
        }
        set {
            if (_soundEnabled == value) {
                return;
            }
            _soundEnabled = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserSound.ToString(), _soundEnabled);
            }
        }
    }

    /// <summary>
    /// Marks data dirty on every set, even when the value is the same.
    /// </summary>
    public int TutorIndex {
        get {
            return _tutorIndex;
        }
        set {
            _tutorIndex = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public int ReceivedNotificationRequest {
        get {
            return _receivedNotificationRequest;
        }
        set {
            _receivedNotificationRequest = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }
    
    public LevelLog OfflinelevelLog {
        get {
            return _offlinelevelLog;
        }
        set {
            _offlinelevelLog = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public PlatformType LoginPlatform {
        get {
            return _loginPlatform;
        }
        set {
            _loginPlatform = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Raises UserId for the local player on every set, including the default assignment in Reset.
    /// </summary>
    public string uid {
        get {
            return _uid;
        }
        set {
            _uid = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserId.ToString(), _uid);
            }
        }
    }

    public string devId {
        get {
            return _devId;
        }
        set {
            _devId = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public EnergyStatus EnergyStatus {
        get {
            return energyStatus;
        }
    }

    public LTSStatus LtsStatus {
        get {
            return _ltsStatus;
        }
    }

    public LevelsPlayActivityStatus LpaStatus {
        get {
            return _lpaStatus;
        }
    }

    public WeekRaceData WeekRaceData
    {
        get
        {
            return _weekRaceData;
        }
    }

    public WeekRaceStatusModel WeekRaceStatus {
        get {
            return _weekRaceStatus;
        }
        set {
            _weekRaceStatus = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Created on first access; the setter does not mark data dirty.
    /// </summary>
    public FreeGiftModel freeGiftDataStatus {
        get {
            if (_freeGiftModel == null) {
                _freeGiftModel = new FreeGiftModel();
            }
            return _freeGiftModel;
        }
        set {
            _freeGiftModel = value;
        }
    }
    /// <summary>
    /// Lazily created like the free gift model. It is reset by Reset and loaded without a sync
    /// flag.
    /// </summary>
    public LuckWheelModel luckWheelModelData {
        get {
            if (_luckWhellModel == null) {
                _luckWhellModel = new LuckWheelModel();
            }
            return _luckWhellModel;
        }
        set {
            _luckWhellModel = value;
        }
    }

    public TimeManagerModel TimeManagerModel
    {
        get { return _timeManagerModel; }
        set
        {
            _timeManagerModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Lazily created; its setter does not mark data dirty, unlike the time manager and ad data
    /// setters around it.
    /// </summary>
    public MonopolyDataModel monopolyModel
    {
        get
        {
            if (_monopolyModel == null)
            {
                _monopolyModel = new MonopolyDataModel();
            }
            return _monopolyModel;
        }
        set { _monopolyModel = value; }

    }

    public AdDataModel AdData
    {
        get { return _adData;}
        set
        {
            _adData = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public MagicLampModel MagicLamp
    {
        get { return _magicLampModel; }
        set
        {
            _magicLampModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }

        }
    }

    //TastyCircus
    public TastyCircusModel TastyCircus
    {
        get { return _tastyCircusModel; }
        set
        {
            _tastyCircusModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    //HalloweenModel
    public HalloweenModel Halloween
    {
        get { return _halloweenModel; }
        set
        {
            _halloweenModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    //UpdateReward
    public UpdateRewardModel UpdateReward
    {
        get { return _updateRewardModel; }
        set
        {
            _updateRewardModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    //BalloonSkin
    public BalloonModel Balloon
    {
        get { return _balloonModel; }
        set
        {
            _balloonModel = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }
    //HalloweenHat
    public HalloweenHatDataModel HalloweenHat
    {
        // Unlike the neighbouring activity models, setting this does not mark data dirty.
        get { return _halloweenHatDataModel; }
        set { _halloweenHatDataModel = value; }
    }

    public QuestModel Quest
    {
        get
        {
            return _quest;
        }
    }

    public FunctionStatusInfo FunctionStatus
    {
        get
        {
            return _functionStatus;
        }
    }

    //广告
    public int LevelPassAdPlayCount
    {
        get
        {
            return _levelPassAdCount;
        }
        set
        {
            _levelPassAdCount = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  long LevelPassAdTimeStamp
    {
        get
        {
            return _levelPassAdTime;
        }
        set
        {
            _levelPassAdTime = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  int InterstitialPlayTimes
    {
        get
        {
            return _interstitialPlayTimes;
        }
        set
        {
            _interstitialPlayTimes = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  int RewardVideoPlayTimes
    {
        get
        {
            return _rewardVideoPlayTimes;
        }
        set
        {
            _rewardVideoPlayTimes = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  int LevelFailAdPlayTimes
    {
        get
        {
            return _levelFailAdPlayTimes;
        }
        set
        {
            _levelFailAdPlayTimes = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  long LevelFailAdPlayStamp
    {
        get
        {
            return _levelFailAdPlayStamp;
        }
        set
        {
            _levelFailAdPlayStamp = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public  int AddEquipmentAdPlayTimes
    {
        get
        {
            return _addEquipmentAdPlayTimes;
        }
        set
        {
            _addEquipmentAdPlayTimes = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public string ProductLinkUrl
    {
        get
        {
            return _productLinkUrl;
        }
        set
        {
            _productLinkUrl = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public double LastDailyRewardTime {
        get {
            return _lastDailyRewardTime;
        }
        set {
            _lastDailyRewardTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Reading can change state: when the stored stamp is not today, the count is zeroed and the
    /// stamp set to now, without marking data dirty. Example: a count of 4 stamped yesterday reads
    /// as 0 today.
    /// </summary>
    public int PlayCountToday {
        get {
            if (!TimeUtil.IsToday(_lastAddPlayCountTime))
            {
                _lastAddPlayCountTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
                _playCountToday = 0;
            }
            return _playCountToday;
        }
        
    }

    public double LastAutoShowFacebookConnnectBoxTime {
        get {
            return _lastAutoShowFacebookConnnectBoxTime;
        }
        set {
            _lastAutoShowFacebookConnnectBoxTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public double LastAutoShowSendFriendEnergyBoxTime {
        get {
            return _lastAutoShowSendFriendEnergyBoxTime;
        }
        set {
            _lastAutoShowSendFriendEnergyBoxTime = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public bool IsFacebookLiked {
        get {
            return _isFacebookLiked;
        }
        // One-way: false is ignored, so the flag can only be cleared by Reset writing the field.
        set {
            if(value){
                   _isFacebookLiked = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public bool IsAutoShownFacebookLikeBox {
        get {
            return _isAutoShownFacebookLikeBox;
        }
        set {
            if (value) {
                _isAutoShownFacebookLikeBox = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public bool IsAutoShownFirstPayBox {
        get {
            return _isAutoShownFirstPayBox;
        }
        // One-way, and marks data dirty only on the first switch to true.
        set {
            if (value && !_isAutoShownFirstPayBox) {
                _isAutoShownFirstPayBox = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public bool HasPaid {
        get {
            return _hasPaid;
        }
        // Same one-way rule as above; direct writes to the public field bypass it.
        set {
            if(value && !_hasPaid){
                _hasPaid = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public bool HasFirstPayExpired {
        get {
            return _hasFirstPayExpired;
        }
        set {
            if (value && !_hasFirstPayExpired) {
                _hasFirstPayExpired = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public long SubscribeExTime {
        get {
            return _subscribeExTime;
        }
        // Only extends. A smaller value, such as an older expiry from a payload, is ignored, and
        // ClearSubTime is the way to end it early.
        set {
            if (value > _subscribeExTime) {
                _subscribeExTime = value;
                if (_currUser) {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    /// <summary>
    /// 清除限量礼包有效期
    /// </summary>
    public void ClearSubTime()
    {
        // Writes the field directly because the SubscribeExTime setter refuses to go backwards.
        _subscribeExTime = 0;
        if (_currUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public int AutoShownSubTime//自动弹出限时礼包次数记录
    {
        get
        {
            return _autoShownSubTime;
        } 
        set
        {
            // Only increases; a smaller loaded count does not lower it.
            if (value > _autoShownSubTime)
            {
                _autoShownSubTime = value;
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public long SubScribeCD
    {
        get
        {
            return _subScribeCD;
        }
        set
        {
            _subScribeCD = value;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public bool Got1stFbConnGift
    {
        get
        {
            return got1stFbConnGift;
        }
        set
        {
            // One-way; false is ignored.
            if(value)
            {
                got1stFbConnGift = true;
                if (_currUser)
                {
                    GameManager.Instance.MarkUserDataIsDirty();
                }
            }
        }
    }

    public int FriendCountAwardLimit {
        get {
            return _friendCountAwardLimit;
        }
        // Marks data dirty and raises UserFriendCountAwardLimit for the local player on every set.
        set {
            _friendCountAwardLimit = value;
            if (_currUser) {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserFriendCountAwardLimit.ToString(), null);
            }
        }
    }

    public int FriendCount {
        get {
            return _friendModels.Count;
        }
    }

    //不保存对于start的状态，而是通过对应几个subId的最高Star的和来知道该类型应有的Star
    public int GetAchievementStar(string key)
    {
        // Reading a missing key inserts 0 into the table without marking data dirty, so a read can
        // add keys that a later save will include.
        if (!_achievements.ContainsKey(key))
        {
            _achievements.Add(key, 0);
        }
        return  _achievements[key];
    }

    /// <summary>
    /// Only raises the star count. It returns true and notifies the local player only when star is
    /// higher than the stored value.
    /// </summary>
    public bool SetAchievementStar(string key, int star)
    {
        int oldStar = GetAchievementStar(key);
        if (star > oldStar)
        {
            _achievements[key] = star;
            if (_currUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserAchievement.ToString(), null);
            }
            return true;
        }
        return false;
    }
    #endregion

    #region records
    public ActionRecord GetRecord(ActionType type, int subType = 0)
    {
        // The subtype only matters for ElimJelly; every other type is stored under subtype 0, so
        // (GotEnergy, 5) and (GotEnergy, 0) share one record.
        if (type != ActionType.ElimJelly)
        {
            subType = 0;
        }
        // Key format matches the sync branch of DeserializeFromJson, for example "3_0". Missing
        // records are created on demand.
        string key = string.Format("{0}_{1}", (int)type, subType);
        if (!_records.ContainsKey(key))
        {
            _records.Add(key, new ActionRecord(_currUser, key));
        }
        return _records[key];
    }

    /// <summary>
    /// Counts progress toward an action goal. None counts 1 once any login platform is set.
    /// PassLevel is the max passed level. Stars sums level stars over a range packed into subType.
    /// Every other type uses the record's total count.
    /// </summary>
    public int GetActionRecordCount(ActionType type, int subType)
    {
        if (type == ActionType.None)
        {
            return LoginPlatform != PlatformType.None ? 1 : 0;
        }
        else if (type == ActionType.PassLevel)
        {
            return CurrMaxLevel;
        }
        else if (type == ActionType.Stars)
        {
            // subType packs the range as min times 10000 plus max, and the loop includes max.
            // Example: 10020 gives levels 1 through 20. GetLevelStatus creates any missing level
            // in that range and marks data dirty.
            int min = subType / 10000;
            int max = subType % 10000 + 1;
            int count = 0;
            for (int i = min; i < max; i++)
            {
                count += GetLevelStatus(i).Stars;
            }
            return count;
        }
        else
        {
            return GetRecord(type, subType).CountTotal();
        }
    }
    #endregion

    #region friends
    /// <summary>
    /// Returns null when not logged in to Facebook. Otherwise it groups friends by their max level,
    /// keeping levels from minLevel to maxLevel inclusive; an empty dictionary means no friend is
    /// in range.
    /// </summary>
    public Dictionary<int, List<FriendModel>> GetFriendsMaxLevelInRange(int minLevel, int maxLevel)
    {
        if (!FacebookHelper.Instance.IsLoggedIn)
        {
            return null;
        }

        Dictionary<int, List<FriendModel>> friends = new Dictionary<int, List<FriendModel>>();
        var iter = _friendModels.GetEnumerator();
        while (iter.MoveNext())
        {
            FriendModel fInfo = iter.Current.Value;
            if (fInfo.MaxLevel > maxLevel || fInfo.MaxLevel < minLevel)
            {
                continue;
            }
            if (!friends.ContainsKey(fInfo.MaxLevel))
            {
                friends.Add(fInfo.MaxLevel, new List<FriendModel>());
            }
            friends[fInfo.MaxLevel].Add(fInfo);
        }
        return friends;
    }


    /// <summary>
    /// Like the range method, but keeps every friend whose max level is at least level.
    /// </summary>
    public Dictionary<int, List<FriendModel>> GetFriendsMaxLevelAboveLevel(int level)
    {
        if (!FacebookHelper.Instance.IsLoggedIn)
        {
            return null;
        }

        Dictionary<int, List<FriendModel>> friends = new Dictionary<int, List<FriendModel>>();
        var iter = _friendModels.GetEnumerator();
        while (iter.MoveNext())
        {
            FriendModel fInfo = iter.Current.Value;
            if (fInfo.MaxLevel < level)
            {
                continue;
            }
            if (!friends.ContainsKey(fInfo.MaxLevel))
            {
                friends.Add(fInfo.MaxLevel, new List<FriendModel>());
            }
            friends[fInfo.MaxLevel].Add(fInfo);
        }
        return friends;
    }

    /// <summary>
    /// Returns null for an unknown id unless create is true. A new friend gets the id and the
    /// currUser flag; for the local player it also clears the refreshed-score levels and marks data
    /// dirty.
    /// </summary>
    public FriendModel GetFriendModel(string id, bool create) {
        FriendModel f = null;
        if (_friendModels.ContainsKey(id)) {
            f = _friendModels [id];
        } else if (create) {
            f = new FriendModel(_currUser);
            f.Id = id;
            _friendModels.Add(id, f);
            if (_currUser) {
                _updateScorelevels.Clear();
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }

        return f;
    }

    /// <summary>
    /// Only the friend ids are listed, in dictionary order.
    /// </summary>
    public MTJSONObject GetFriendModelsJson() {
        MTJSONObject jsonFriends = MTJSONObject.CreateList();
        var iterFriend = _friendModels.GetEnumerator();
        while (iterFriend.MoveNext()) {
            jsonFriends.Add(iterFriend.Current.Key);
        }

        return jsonFriends;
    }

    public bool HasUpdateScoresByLevel(int level) {
        return _updateScorelevels.Contains(level);
    }

    public void AddUpdateScoresLevel(int level) {
        if (!_updateScorelevels.Contains(level)) {
            _updateScorelevels.Add(level);
        }
    }

    /// <summary>
    /// The local player is always listed first before sorting, even with a score of 0. Friends
    /// appear only with a positive score for the level. Sorting is descending by score; List.Sort
    /// is not stable, so tied scores may come out in any order.
    /// </summary>
    public List<RankItemInfo> GetRankItemsByLevel(int level) {
        List<RankItemInfo> items = new List<RankItemInfo>();
        // GetLevelStatus with its default addNew creates the level entry if the player has none.
        items.Add(new RankItemInfo(uid, LangConfig.Current.GetLangByKey("common.me"), GetLevelStatus(level).Score));
        var iter = _friendModels.GetEnumerator();
        while (iter.MoveNext()) {
            FriendModel f = iter.Current.Value;
            int score = f.GetLevelScore(level);
            if (score > 0) {
                items.Add(new RankItemInfo(f.Id, f.Name, score));
            }
        }

        items.Sort(delegate(RankItemInfo x, RankItemInfo y) {
            return y.score.CompareTo(x.score);
        });

        return items;
    }

    /// <summary>
    /// Replaces the whole group for that action type and notifies FriendsAction listeners.
    /// </summary>
    public void UpdateFriendsByType(FriendActionType actionType, List<MessageInfo> infos) {
        if (_friendsActionInfo.ContainsKey(actionType)) {
            _friendsActionInfo.Remove(actionType);
        }
        _friendsActionInfo.Add(actionType, infos);
        ModelBinder.OnPropChanged(ModelPropKey.FriendsAction.ToString(), null);
    }

    /// <summary>
    /// Removes the first entry that is the same object (reference equality) and notifies only when
    /// something was removed.
    /// </summary>
    public void RemoveMessageInfo(MessageInfo info) {
        if (_friendsActionInfo.ContainsKey(info.actionType)) {
            List<MessageInfo> messageInfos = _friendsActionInfo [info.actionType];
            for (int i = 0; i < messageInfos.Count; i++) {
                if (messageInfos[i] == info) {
                    messageInfos.RemoveAt(i);
                    ModelBinder.OnPropChanged(ModelPropKey.FriendsAction.ToString(), null);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For Accept, returns the stored list itself when type is -1 (callers then share it), or
    /// otherwise a filtered copy. For Send, builds one message per friend on each call. For other
    /// action types, or when no Accept group exists, it returns null.
    /// </summary>
    public List<MessageInfo> GetFriendsByType(FriendActionType actionType, int type = -1) {

        if (FriendActionType.Accept == actionType) {
            if (_friendsActionInfo.ContainsKey(actionType)) {
                if (-1 == type) {
                    return _friendsActionInfo [actionType];
                }
                List<MessageInfo> infos = new List<MessageInfo>();
                List<MessageInfo> messages = _friendsActionInfo [actionType];
                for (int i = 0; i < messages.Count; i++) {
                    MessageInfo info = messages [i];
                    if (type == info.type) {
                        infos.Add(info);
                    }
                }

                return infos;
            }
        } else if (FriendActionType.Send == actionType) {
            List<MessageInfo> infos = new List<MessageInfo>();
            var iter = _friendModels.GetEnumerator();
            while (iter.MoveNext()) {
                FriendModel fm = iter.Current.Value;
                infos.Add(new MessageInfo(fm.Id, actionType, type, 0));
            }
            return infos;
        }

        return null;
    }

    public bool HaveFriendsByType(FriendActionType actionType, int type = -1) {
        // Reads through the GameManager's current User rather than this instance, so the answer
        // always describes the local player.
        List<MessageInfo> messageInfo = QuabeRex.Singleton<GameManager>.Instance.User.GetFriendsByType(actionType, type);
        if (null == messageInfo || messageInfo.Count == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens the invite box only when logged in to Facebook; otherwise nothing happens.
    /// </summary>
    public void InviteFriends(bool award, string source, SendMessageBoxInfo.OnExitEvent onExit = null) {
        if (FacebookHelper.Instance.IsLoggedIn) {
            PopupPanelManager.Current.ShowSendMessageBox(new SendMessageBoxInfo(null, null, FriendActionType.Invite, -1, onExit));
        }
    }

    /// <summary>
    /// The player's own id and unknown ids return null; only the Accept group is searched.
    /// </summary>
    public MessageInfo GetFriendMessage(string id) {
        if (id == uid) {
            return null;
        }

        if (_friendsActionInfo.ContainsKey(FriendActionType.Accept)) {
            List<MessageInfo> messageInfos = _friendsActionInfo [FriendActionType.Accept];
            for (int i = 0; i < messageInfos.Count; i++) {
                MessageInfo info = messageInfos [i];
                if (info.id == id) {
                    return info;
                }
            }
        }

        return null;
    }

    //click actions
    private Dictionary<string, float> _lastClickActionTime = new Dictionary<string, float>();

    /// <summary>
    /// True when this id was never clicked, or when at least clickActionLimitTime seconds of
    /// Time.time have passed. Time.time starts again each app run and this table is not saved, so
    /// the limit only applies within a session.
    /// </summary>
    private bool ClickActionAble(string id) {
        if (_lastClickActionTime.ContainsKey(id) && (Time.time - _lastClickActionTime [id] < clickActionLimitTime)) {
            return false;
        }
        return true;
    }

    private void UpdateClickAction(string id) {
        if (_lastClickActionTime.ContainsKey(id)) {
            _lastClickActionTime [id] = Time.time;
        } else {
            _lastClickActionTime.Add(id, Time.time);
        }
    }

    /// <summary>
    /// The player's own head does nothing. With no message, a free energy gift is sent, limited by
    /// ClickActionAble unless check is false, and the click time is recorded only after a
    /// successful send. With an Accept message the gift is accepted instead.
    /// </summary>
    public void ClickHead(string id, MessageInfo info, string source, bool check = true) {
        if (id == uid) {
            return;
        }

        if (null == info) {
            if (!check || ClickActionAble(id)) {
                int type = GetSystemId(SysteItemType.Energy, 0);
                SendGift(id, type, source, delegate(bool res) {
                    if (res) {
                        UpdateClickAction(id);
                    }
                });
            }
        } else {
            if (info.actionType == FriendActionType.Accept) {
                AcceptGift(info, source);
            }
        }
    }

    //Group化起来以便以后调用
    public bool AcceptGift(MessageInfo info, string source) {
        // The message type is a system id; splitting it gives the item type and subtype that
        // decide the checks and the award below.
        SysteItemType systemType;
        int subType;
        GetTypeBySystemId(info.type, out systemType, out subType);
        if (systemType == SysteItemType.Energy) {
            // Energy gifts are refused when energy is full, or when today's accept count has
            // reached maxAccepted from the MessageCenter function config. With no config,
            // maxAccepted stays 0 and every energy accept is refused.
            if (EnergyStatus.IsFull) {
                PromptInfo.Current.ShowPrompt(LangConfig.Current.GetLangByKey("accept.failed.condition." + info.type));
                return false;
            } else {
                int maxAccepted = 0;
                var cfg = QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.GetFunctionConfig(FunctionType.MessageCenter);
                if (cfg != null)
                {
                    maxAccepted = cfg.GetInt("maxAccepted", 0);
                }
                if (EnergyStatus.AcceptCount >= maxAccepted) {
                    PromptInfo.Current.ShowPrompt(LangConfig.Current.GetLangByKey("accept.failed.condition.upperLimit"));
                    return false;
                }
            }
        }

        string key = FriendActionType.Accept.ToString() + info.type;
        // The award, removal and server calls only happen when logged in. The method still returns
        // true otherwise, because true only means the energy checks passed.
        if (FacebookHelper.Instance.IsLoggedIn) {
            List<string> ids = new List<string>();
            ids.Add(info.id);
            Tracker.Instance.FacebookAcceptGift(FacebookHelper.Instance.CurrFacebookId, source, info.id, info.type);
            GameServerHelper.Instance.CurrUserSendGift(info.type, uid, ids);
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp) {
                // Each award is one unit of the gifted item, with a gain source matching its type;
                // energy also counts a GotEnergy record, plays the fly effect and raises the
                // accept count.
                GetAward(new SystemAwardItem(systemType, subType, 1), GotPropSourceType.FacebookAccept, true);
            } else if (systemType == SysteItemType.Energy) {
                GetAward(new SystemAwardItem(systemType, subType, 1), EnergyGainType.FacebookAccept, true);
				GetRecord(ActionType.GotEnergy, 0).IncCountVariation(1, true);
                FlyPropsManager.current.FlyProps(SysteItemType.Energy, 0, Vector2.zero, 1, 3);
                EnergyStatus.AcceptCount++;
            } else if (systemType == SysteItemType.Diamond) {
                GetAward(new SystemAwardItem(systemType, subType, 1), GotCashSourceType.FacebookAccept, true);
            } else {
                GetAward(new SystemAwardItem(systemType, subType, 1), null, true);
            }
            // The message is removed locally before the server is told, so the list updates even
            // if the later Facebook call fails.
            RemoveMessageInfo(info);
            GameServerHelper.Instance.CurrUserAcceptGift(info);
            // After a successful call, a return gift request goes to the sender under the Accept
            // key; an error is shown as a prompt.
            FacebookHelper.Instance.API(info.id, delegate(string err) {
                if (string.IsNullOrEmpty(err)) {
                    FacebookHelper.Instance.RequestFriends(ids, key);
                } else {
                    PromptInfo.Current.ShowPrompt(err);
                }
            });
        }

        return true;
    }

    //FacebookHelper.Instance.RequestFriends用到了Friend的深拷贝
    public void SendGift(string friend, int type, string source, System.Action<bool> resultCallBack) {
        FacebookHelper.Instance.API(friend, delegate(string err) {
            if (string.IsNullOrEmpty(err)) {
                List<string> ids = new List<string>();
                ids.Add(friend);
                SendGift(ids, type, source, resultCallBack);
            } else {
                PromptInfo.Current.ShowPrompt(err);
            }
        });
    }

    /// <summary>
    /// Sends only when logged in; otherwise nothing happens and resultCallBack is never invoked.
    /// The callback runs before tracking and the server notice, and those two run only on success.
    /// </summary>
    public void SendGift(List<string> friends, int type, string source, System.Action<bool> resultCallBack, FriendType friendType = FriendType.Game) {
        string key = FriendActionType.Send.ToString() + type;
        if (FacebookHelper.Instance.IsLoggedIn) {
            FacebookHelper.Instance.RequestFriends(friends, key, delegate(bool res) {
                if (null != resultCallBack) {
                    resultCallBack(res);
                }
                //NOTE:返回大于0时表示成功。注意：content_id即使没有输入Dialog的data对象里也会存在，且其值是generate xxx。所以判断是否发送成功得用id是否大于0
                if (res) {
                    Tracker.Instance.FacebookSendGift(FacebookHelper.Instance.CurrFacebookId, source, (int)friendType, friends.Count, type);
                    GameServerHelper.Instance.CurrUserSendGift(type, uid, friends);
                }
            });
        }
    }
    #endregion

    #region login & logout
    public void OnUserLogin(bool launch) {
        // On launch, a level log saved at the last logout is reported as ended, then the log is
        // cleared in every case.
        if (launch && OfflinelevelLog != null) {
            Tracker.Instance.TrackLevelEnd(OfflinelevelLog);
        }
        OfflinelevelLog = null;
        var cTime = DateTime.Now;

        //NOTE: 不能使用DateTime.UtcNow，因为Date.Day会加上时差
        DateTime today_begin = TimeUtil.GetDayStart(cTime);
        // A new day has begun if today's local midnight is later than the last login in local
        // time. Example: last login at 23:50 yesterday and now 00:10 gives a reset of today's
        // online time.
        if (today_begin.CompareTo(TimeUtil.FromUTCTimestamp(LastLoginTime).ToLocalTime()) > 0) {
            TodayOnlineTime = 0;
            // A resume into a new day starts the day for the daily counters.
            if (!launch) EventManager.ExecuteEvent(TTEvent.OnNewDayStart.ToString());
        }
        // The new login time is stamped only after the day check, which needed the old value.
        LastLoginTime = TimeUtil.GetUTCTimestamp();
        // The true argument is passed to RecoverLife so energy regenerated while away is recovered
        // at login.
        energyStatus.RecoverLife(true);

        if (_currUser) {
            Tracker.Instance.TrackLogin(launch ? 1 : 0);
            //因为目前Notification只会被取消，所以只需要检查状态，不需要再用不同类型的instance重新ShowNotification
            NotificationManager.Instance.CheckAndSetDailyReward();
        }
    }

    /// <summary>
    /// Adds the session length to today's online time and stamps the logout. A running level's log
    /// is saved first so the next launch can report it.
    /// </summary>
    public void OnUserLogout(bool throughDay) {
        var levelController = LevelController.Current;
        if (levelController != null && levelController.levelLog != null && !levelController.levelLog.HasSendEndTrack) {
            levelController.UpdateLevelLogInfo(LevelLogResult.QuiteApp);
            OfflinelevelLog = levelController.levelLog;
        }
        var cTime = DateTime.Now;
        //NOTE：零点登出的需求
        if (throughDay) {
            // throughDay treats the logout as happening at the next local midnight, so the whole
            // session counts toward the day that is ending.
            cTime = TimeUtil.GetDayStart(cTime.AddDays(1));
        }

        //NOTE: 不能使用DateTime.UtcNow，因为UTC时区会变化
        var curTimeStamp = cTime.ToUniversalTime().Subtract(QuabeRex.Utils.TimeUtil.UTC_BASE).TotalSeconds;
        //NOTE: 在非联网状态下退出时刚结束退出的Time仍然有效，只是需要注意差时的计算

        var duration = curTimeStamp - LastLoginTime;
        // A session of zero or negative length (for example after the clock moved back) is
        // dropped. Nothing is updated, including LastLogoutTime.
        if (duration <= 0) {
            //NOTE: 发生前进时间改变，会出现此时间差，对于这种情况不统计时间差
            return;
        }


        TodayOnlineTime += duration;
        LastLogoutTime = curTimeStamp;

        if (_currUser) {
            GameManager.Instance.EvtelorHelper.Duration((int)duration);
            GameManager.Instance.EvtelorHelper.ExitGame(this.EnergyStatus.Energy, this.Cash);
            Tracker.Instance.TrackBackground(duration, TodayOnlineTime);
        }
        
        //NOTE：零点登出只保存当前时间，重置其它数据
        if (throughDay) {
            //day begin
            TodayOnlineTime = 0;
            LastLoginTime = curTimeStamp;
            EventManager.ExecuteEvent(TTEvent.OnNewDayStart.ToString());
        }
    }
    #endregion

    #region level
    public void OnLevelFailed(int level) {
        var levelStatus = GetLevelStatus(level, true);
        // Counts an unsynced consecutive failure on the level, creating its entry if needed.
        // Failures above the current max level also count toward the limited-time status.
        levelStatus.ContinuityFailedCountVariation++;
        if (level > CurrMaxLevel)
        {
            _ltsStatus.CurrMaxLevelFailCount++;
        }
    }
    #endregion

    #region device info
    /// <summary>
    /// Returns an id saved in PlayerPrefs under "PlayUID". The first call stores the built id, and
    /// later calls return that stored id. The id joins system language, platform, seconds since a
    /// 1970-01-01 08:00 base, Time.time in microseconds and a random number, the last three in hex.
    /// </summary>
    public static string GetUniqueID() {
        string tagName = "PlayUID";
        System.Random randomGen = new System.Random(); 
        DateTime _UTCBaseTime = new DateTime(1970, 1, 1, 8, 0, 0);
        double _UTCTimestamp = (DateTime.UtcNow - _UTCBaseTime).TotalSeconds;
            
        string uniqueId = Application.systemLanguage + "-" + Application.platform + "-" + string.Format("{0:X}", Convert.ToInt32(_UTCTimestamp)) + "-" + string.Format("{0:X}", Convert.ToInt32(Time.time * 1000000)) + "-" + string.Format("{0:X}", randomGen.Next(1000000000));

        if (PlayerPrefs.HasKey(tagName)) {
            uniqueId = PlayerPrefs.GetString(tagName);  
        } else {
            PlayerPrefs.SetString(tagName, uniqueId);
            PlayerPrefs.Save(); 
        }
        return uniqueId;
    }
    #endregion

    #region common
    /// <summary>
    /// Formats "id.count" pairs joined by commas, skipping negative counts and dropping the
    /// trailing comma. Example: {10001: 3, 10002: 0} gives "10001.3,10002.0". Null or empty input
    /// gives an empty string.
    /// </summary>
    public static string GetPropsInfo(Dictionary<int, int> props) {
        string info = string.Empty;
        if (props != null) {
            var iter = props.GetEnumerator();
            while (iter.MoveNext()) {
                KeyValuePair<int, int> pair = iter.Current;
                if(pair.Value >= 0)
                    info += string.Format("{0}.{1},", pair.Key, pair.Value);
            }
            if (info.Length > 0) {
                info = info.Substring(0, info.Length - 1);
            }
        }
        return info;
    }

    /// <summary>
    /// Packs item type and subtype into one int. A type value of 2 with subtype 3 gives 20003.
    /// subType must stay between 0 and 9999 for GetTypeBySystemId to split it back correctly.
    /// </summary>
    public static int GetSystemId(SysteItemType systemType, int subType = 0) {
        return (int)systemType * 10000 + subType;
    }

    /// <summary>
    /// Reverses GetSystemId by integer division and remainder: 20003 gives type 2 and subtype 3.
    /// </summary>
    public static void GetTypeBySystemId(int systemId, out SysteItemType systemType, out int subType) {
        systemType = (SysteItemType)(systemId / 10000);
        subType = systemId % 10000;
    }

    /// <summary>
    /// Grants each award through GetAwardNew with the same gain type.
    /// </summary>
    public void GainAwards(List<SystemAwardItem> awards, AwardGainType gainType, bool notification = true)
    {
        var iter = awards.GetEnumerator();
        for (int i = 0; i < awards.Count; i++)
        {
            GetAwardNew(awards[i], gainType, notification);
        }
    }

    /// <summary>
    /// Routes one award by item type. rate multiplies props, start props, energy subtypes 0 and 1,
    /// unlimited energy and cash subtypes 0 and 1. The circus and Halloween currencies use item.num
    /// without rate, and trackInfo is cast to their gain enums, so it must hold that enum type. A
    /// null item and unlisted types or subtypes do nothing.
    /// </summary>
    public void GetAward(SystemAwardItem item, object trackInfo = null, bool notification = true, int rate = 1)
    {
        if(item == null){ return; }

        switch(item.type)
        {
            case SysteItemType.Prop:
                AddProp((PropsType)item.subType, item.num * rate, true, trackInfo, notification);
                break;
            case SysteItemType.StartProp:
                AddStartProp((StartPropType)item.subType, item.num * rate, true, trackInfo, notification);
                break;
            case SysteItemType.Energy:
                switch (item.subType)
                {
                    case 0:
                    case 1:
                        EnergyStatus.AddEnergy(item.num * rate, trackInfo);
                        break;
                    case 2:
                        TastyCircus.ChangeTicket(item.num, (TastyCircusTicketGainType)trackInfo, notification);
                        break;
                    case 3:
                        Halloween.ChangeTicket(item.num, (HalloweenTicketGainType)trackInfo, notification);
                        break;
                }
                break;
            case SysteItemType.UnlimitEnergy:
                EnergyStatus.AddUnLimitTime(item.num * rate, trackInfo, notification);
                break;
            case SysteItemType.Diamond:
                switch (item.subType)
                {
                    case 0:
                    case 1:
                        AddCash(item.num * rate, true, trackInfo, notification);
                        break;
                    case 2:
                        TastyCircus.ChangeCoin(item.num, notification, (TastyCircusCoinGainType)trackInfo);
                        break;
                    case 3:
                        Halloween.ChangeCoin(item.num, notification, (HalloweenCoinGainType)trackInfo);
                        break;
                }
                break;
        }
    }
    /// <summary>
    /// 奖励物品统一接口
    /// 现用于圣诞节活动：铃铛类型
    /// </summary>
    /// <param name="item"></param>
    /// <param name="trackInfo"></param>
    /// <param name="notification"></param>
    /// <param name="rate"></param>
    public void GetAwardNew(SystemAwardItem item, AwardGainType trackInfo, bool notification = true, int rate = 1)
    {
        // Same routing as GetAward, with a typed AwardGainType source for every branch and one
        // more case: energy subtype 4 goes to the Christmas manager.
        if (item == null) { return; }

        switch (item.type)
        {
            case SysteItemType.Prop:
                AddProp((PropsType)item.subType, item.num * rate, true, trackInfo, notification);
                break;
            case SysteItemType.StartProp:
                AddStartProp((StartPropType)item.subType, item.num * rate, true, trackInfo, notification);
                break;
            case SysteItemType.Energy:
                switch (item.subType)
                {
                    case 0:
                    case 1:
                        EnergyStatus.AddEnergy(item.num * rate, trackInfo);
                        break;
                    case 2:
                        TastyCircus.ChangeTicket(item.num, trackInfo, notification);
                        break;
                    case 3:
                        Halloween.ChangeTicket(item.num, trackInfo, notification);
                        break;
                    case 4:
                        ChristmasManager.Instance.AddEnergy(item.num, trackInfo, notification);
                        break;
                }
                break;
            case SysteItemType.UnlimitEnergy:
                EnergyStatus.AddUnLimitTime(item.num * rate, trackInfo, notification);
                break;
            case SysteItemType.Diamond:
                switch (item.subType)
                {
                    case 0:
                    case 1:
                        AddCash(item.num * rate, true, trackInfo, notification);
                        break;
                    case 2:
                        TastyCircus.ChangeCoin(item.num, notification, trackInfo);
                        break;
                    case 3:
                        Halloween.ChangeCoin(item.num, notification, trackInfo);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Grants each entry of a deep link reward. The system id is split to pick the gain source, and
    /// any source other than DeepLink is tracked as the not-installed variant.
    /// </summary>
    public void GainDeepLinkAward(DeepLinkReward reward)
    {
        var iter = reward.rewardDic.GetEnumerator();
        while (iter.MoveNext())
        {
            int type = iter.Current.Key;
            SysteItemType systemType = 0;
            int subType = 0;
            GetTypeBySystemId(type, out systemType, out subType);
            int num = iter.Current.Value;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                // Goes through the GameManager's current User rather than this instance, as do the
                // other award helpers below.
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), (reward.sourceType == GotPropSourceType.DeepLink) ? GotPropSourceType.DeepLink : GotPropSourceType.DeepLinkGetNotInstall);
            }
            else if (systemType == SysteItemType.Energy)

            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), (reward.sourceType == GotPropSourceType.DeepLink) ? EnergyGainType.DeepLink : EnergyGainType.DeepLinkGetNotInstall);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), (reward.sourceType == GotPropSourceType.DeepLink) ? GotCashSourceType.DeepLink : GotCashSourceType.DeepLinkGetNotInstall);
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), (reward.sourceType == GotPropSourceType.DeepLink) ? UnLimitEnergyGainType.DeepLink : UnLimitEnergyGainType.DeepLinkGetNotInstall);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    /// <summary>
    /// Picks a gain source per item type. Doubled rewards always use the Double source; otherwise
    /// Gift and Video choose their own source, and any other gift type keeps the plain FreeGift
    /// default.
    /// </summary>
    public void GainFreeGiftAward(List<SystemAwardItem> awards, FreeGiftType type, bool isDouble)
    {
        var iter = awards.GetEnumerator();
        while(iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if(systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                GotPropSourceType rewardtype = GotPropSourceType.FreeGift;
                if(isDouble)
                {
                    rewardtype = GotPropSourceType.FreeGiftDouble;
                }
                else
                {
                    if(type == FreeGiftType.Gift)
                    {
                        rewardtype = GotPropSourceType.FreeGift;
                    }
                    else if(type == FreeGiftType.Video)
                    {
                        rewardtype = GotPropSourceType.FreeGiftWatchAds;
                    }
                }
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), rewardtype);
            }
            else if(systemType == SysteItemType.Diamond)
            {
                GotCashSourceType rewardtype = GotCashSourceType.FreeGift;
                if (isDouble)
                {
                    rewardtype = GotCashSourceType.FreeGiftDouble;
                }
                else
                {
                    if (type == FreeGiftType.Gift)
                    {
                        rewardtype = GotCashSourceType.FreeGift;
                    }
                    else if(type == FreeGiftType.Video)
                    {
                        rewardtype = GotCashSourceType.FreeGiftWatchAds;
                    }
                }
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), rewardtype);
            }
            else if(systemType == SysteItemType.UnlimitEnergy)
            {
                UnLimitEnergyGainType rewardtype = UnLimitEnergyGainType.FreeGift;
                if (isDouble)
                {
                    rewardtype = UnLimitEnergyGainType.FreeGiftDouble;
                }
                else
                {
                    if (type == FreeGiftType.Gift)
                    {
                        rewardtype = UnLimitEnergyGainType.FreeGift;
                    }
                    else if(type == FreeGiftType.Video)
                    {
                        rewardtype = UnLimitEnergyGainType.FreeGiftWatchAds;
                    }
                }
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), rewardtype);
            }
            else
            {
                // Item types without a free-gift source go through GetAward with null tracking.
                // For cash or prop gains, which unbox trackInfo, that null fails for the local
                // player.
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }

        }
    }

    //转盘转出来的物品
    public void GainLuckWheelAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();

        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.LuckWheel);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.LuckWheel);
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.LuckWheel);
            }
            else if (systemType == SysteItemType.Energy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.LuckWheel);
            }
            else if (systemType == SysteItemType.AddMove)
            {
                // Extra-move prizes are skipped here, so they are granted elsewhere or not at all
                // by this method.
                continue;
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    /// <summary>
    /// 活动格子获得物品奖励
    /// </summary>
    /// <param name="awards"></param>
    public void GainMonopolyActivityAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();

        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            // Same routing as the luck wheel, with monopoly-cell sources; extra-move items reach
            // the generic null-source branch.
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.MonopolyActivity);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.MonopolyActivity);
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.MonopolyActivity);
            }
            else if (systemType == SysteItemType.Energy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.MonopolyActivity);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    /// <summary>
    /// 活动蛋糕获得物品奖励
    /// </summary>
    /// <param name="awards"></param>
    public void GainMonopolyCakeAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();

        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            // Same routing, tagged with the monopoly cake sources.
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.MonopolyCake);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.MonopolyCake);
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.MonopolyCake);
            }
            else if (systemType == SysteItemType.Energy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.MonopolyCake);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    public void GainMonopolyGiftAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();

        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            // Same routing, tagged with the monopoly gift sources.
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.MonopolyGift);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.MonopolyGift);
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.MonopolyGift);
            }
            else if (systemType == SysteItemType.Energy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.MonopolyGift);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }
    public void GainTastyCircusLotteryAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();
        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.TastyCircusLottery);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                // For the circus lottery, cash subtype 1 is ordinary cash and subtype 2 is the
                // circus coin; other cash subtypes are dropped.
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.TastyCircusLottery);
                }
                else if (subType == 2)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.ChangeCoin(num, true, TastyCircusCoinGainType.TastyCircusLottery);
                }
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.TastyCircusLottery);
            }
            else if (systemType == SysteItemType.Energy)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.TastyCircusLottery);
                }
                else if (subType == 2)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.ChangeTicket(num, TastyCircusTicketGainType.TastyCircusLottery, true);
                }
            }
            else if (systemType == SysteItemType.StartBomb)
            {
                // Timed start props receive num times 60 as their duration value.
                LimitedPropMgr.AddLimitedStartProp(num * 60, subType);
            }
            else if (systemType == SysteItemType.Airship)
            {
                // Airship and balloon prizes unlock by subtype only; num is not used.
                QuabeRex.Singleton<GameManager>.Instance.User.Balloon.AddHouse(subType);
            }
            else if (systemType == SysteItemType.Balloon)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.Balloon.AddBalloon(subType);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    public void GainTastyCircusActivityAward(int diamond)
    {
        // Converts a diamond count into a subtype 1 cash award tagged as the circus activity
        // reward.
        QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(SysteItemType.Diamond, 1, diamond), GotCashSourceType.TastyCircusActivityAward);
    }

    public void GainTastyCircusPassAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();
        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.TastyCircusPassAward);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.TastyCircusPassAward);
                }
                else if (subType == 2)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.ChangeCoin(num, true, TastyCircusCoinGainType.TastyCircusPassAward);
                }
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.TastyCircusPassAward);
            }
            else if (systemType == SysteItemType.Energy)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.TastyCircusPassAward);
                }
                else if (subType == 2)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.ChangeTicket(num, TastyCircusTicketGainType.TastyCircusPassAward, true);
                }
            }
            else if (systemType == SysteItemType.StartBomb)
            {
                LimitedPropMgr.AddLimitedStartProp(num * 60, subType);
            }
            else if (systemType == SysteItemType.Airship)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.Balloon.AddHouse(subType);
            }
            else if (systemType == SysteItemType.Balloon)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.Balloon.AddBalloon(subType);
            }
            else
            {
                 QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
        // Every circus pass grants one extra ticket after the listed awards, even when the list is
        // empty.
        QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.ChangeTicket(1, TastyCircusTicketGainType.TastyCircusPassAward, true);
    }

    public void GainHalloweenPassAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();
        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.HalloweenPassAward);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                // In Halloween rewards the event's coins and tickets use subtype 3, while subtype
                // 1 is ordinary cash or energy.
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.HalloweenPassAward);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeCoin(num, true, HalloweenCoinGainType.PassAward);
                }
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.HalloweenPassAward);
            }
            else if (systemType == SysteItemType.Energy)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.HalloweenPassAward);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeTicket(num, HalloweenTicketGainType.PassAward, true);
                }
            }
            else if (systemType == SysteItemType.StartBomb)
            {
                LimitedPropMgr.AddLimitedStartProp(num * 60, subType);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
        // Every Halloween pass grants one extra ticket after the listed awards.
        QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeTicket(1, HalloweenTicketGainType.PassAward, true);
    }

    public void GainHalloweenActivityAward(int diamond)
    {
        // Passes notification false, so the cash setter's UserCash event is skipped and only dirty
        // marking and tracking happen.
        QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(SysteItemType.Diamond, 1, diamond), GotCashSourceType.HalloweenActivityAward,false);
    }

    /// <summary>
    /// Same routing as the Halloween pass award, tagged as lottery gains, with no bonus ticket at
    /// the end.
    /// </summary>
    public void GainHalloweenLotteryAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();
        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.HalloweenLottery);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.HalloweenLottery);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeCoin(num, true, HalloweenCoinGainType.Lottery);
                }
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.HalloweenLottery);
            }
            else if (systemType == SysteItemType.Energy)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.HalloweenLottery);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeTicket(num, HalloweenTicketGainType.Lottery, true);
                }
            }
            else if (systemType == SysteItemType.StartBomb)
            {
                LimitedPropMgr.AddLimitedStartProp(num * 60, subType);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }
    /// <summary>
    /// Like the Halloween lottery, plus energy subtype 4, which adds energy to the Christmas
    /// manager.
    /// </summary>
    public void GainHatLotteryAward(List<SystemAwardItem> awards)
    {
        var iter = awards.GetEnumerator();
        while (iter.MoveNext())
        {
            SysteItemType systemType = iter.Current.type;
            int subType = iter.Current.subType;
            int num = iter.Current.num;
            if (systemType == SysteItemType.Prop || systemType == SysteItemType.StartProp)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotPropSourceType.HatLottery);
            }
            else if (systemType == SysteItemType.Diamond)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), GotCashSourceType.HatLottery);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeCoin(num, true, HalloweenCoinGainType.HatLottery);
                }
            }
            else if (systemType == SysteItemType.UnlimitEnergy)
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), UnLimitEnergyGainType.HatLottery);
            }
            else if (systemType == SysteItemType.Energy)
            {
                if (subType == 1)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), EnergyGainType.HatLottery);
                }
                else if (subType == 3)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.Halloween.ChangeTicket(num, HalloweenTicketGainType.HatLottery, true);
                }
                else if(subType == 4)
                {
                    QuabeRex.Singleton<ChristmasManager>.Instance.AddEnergy(num, TrackChristmasBellGainSource.HatLevelLottery, true);
                }
            }
            else if (systemType == SysteItemType.StartBomb)
            {
                LimitedPropMgr.AddLimitedStartProp(num * 60, subType);
            }
            else
            {
                QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(systemType, subType, num), null);
            }
        }
    }

    /// <summary>
    /// Empty ids return null; a null id would throw on Length. The Facebook picture is used when
    /// logged in. Otherwise a local head prefab is loaded: head0 for the player's own id, a
    /// randomly chosen head for others. The result is cached by id through SetPictureById, even
    /// when it is null.
    /// </summary>
    public Sprite GetPicture(string id) {
        if (0 == id.Length) {
            return null;
        }
        Sprite headIcon = null;
        if (FacebookHelper.Instance.IsLoggedIn) {
            headIcon = FacebookHelper.Instance.GetPictureById(id);
        }
        if (null == headIcon) {
            int num = 0;
            if (id != uid) {
                // A random head is drawn only on a cache miss; once cached, later calls for the
                // same id return the same picture.
                num = QuabeRex.Actions.MTRandom.GetRandomInt(1, 3);
            }
            GameObject tempHat = ResourceUtils.Load<GameObject>("HeadIcon/head" + num);
            if (null != tempHat) {
                headIcon = tempHat.GetComponent<UnityEngine.SpriteRenderer>().sprite;
            }
            FacebookHelper.Instance.SetPictureById(id, headIcon);
        }
        return headIcon;
    }

    /// <summary>
    /// Like GetPicture, but the fallback resource name is the id itself, with head0 for the
    /// player's uid or device id, so friend ids must match prefab names to find an icon.
    /// </summary>
    public Sprite GetHeadPicture(string id) {
        if (0 == id.Length) {
            return null;
        }
        Sprite headIcon = null;
        if (FacebookHelper.Instance.IsLoggedIn) {
            headIcon = FacebookHelper.Instance.GetPictureById(id);
        }
        if (null == headIcon) {
            string head = id;
            if (id == uid || id == _devId) {
                head = "head0";
            }
            GameObject tempHat = ResourceUtils.Load<GameObject>("HeadIcon/" + head);
            if (null != tempHat) {
                headIcon = tempHat.GetComponent<UnityEngine.SpriteRenderer>().sprite;
            }
            FacebookHelper.Instance.SetPictureById(id, headIcon);
        }
        return headIcon;
    }
    #endregion

    /// <summary>
    /// Returns null past the end. A negative index passes the check and makes the list indexer
    /// throw.
    /// </summary>
    public DailyBonusConfigSubItem GetDailyBonusSubItem(int index)
    {
        if (index < _dailyBonusItemList.Count)
        {
            return _dailyBonusItemList[index];
        }
        return null;
    }

    /// <summary>
    /// isClear empties the list and ignores the other arguments. An index past the end appends at
    /// the end, so on a two-item list, index 5 stores the item at index 2.
    /// </summary>
    public void SetDailyBonusSubItem(int index, DailyBonusConfigSubItem subItem, bool isClear = false)
    {
        if (isClear)
        {
            _dailyBonusItemList.Clear();
            return;
        }

        if (index < _dailyBonusItemList.Count)
        {
            _dailyBonusItemList[index] = subItem;
        }
        else
        {
            _dailyBonusItemList.Add(subItem);
        }
    }

    /// <summary>
    /// Zeroes the count when the last play was not today, then counts this play and stamps now. It
    /// does not mark data dirty.
    /// </summary>
    public void AddTodayPlayCount()
    {
        if (!TimeUtil.IsToday(_lastAddPlayCountTime))
        {
            _playCountToday = 0;
        }
        _playCountToday++;
        _lastAddPlayCountTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
        Debug.Log("<color=green>Current Today PlayCount is " + _playCountToday + "</color>");
    }

    #region 序列化ID存储的活动数据
    /// <summary>
    /// True once any data model is registered. If no implementing types are found, Init scans again
    /// on every call.
    /// </summary>
    private bool _hasInit { get { return _dataModelDict.Count > 0 ? true : false; } }
    /// <summary>
    /// Data models keyed by their type's full name, the same key used in the "DataModels" JSON.
    /// </summary>
    private Dictionary<string, IDataModel> _dataModelDict = new Dictionary<string, IDataModel>();
    /// <summary>
    /// Builds the table on first use, then looks up by type name; an unregistered type returns
    /// default(T), which is null for classes.
    /// </summary>
    public T GetDataModel<T>() where T : IDataModel
    {
        Init();

        string key = typeof (T).ToString();

        if (_dataModelDict.ContainsKey(key))
        {
            return (T) _dataModelDict[key];
        }
        else
        {
            DebugEx.Log("chl", string.Format("[UserModel] {0} is not exist, return default value.", key));
            return default(T);
        }
    }

    /// <summary>
    /// Writes each registered model under its type-name key; models decide their own contents from
    /// the sync flag.
    /// </summary>
    MTJSONObject SerializeDataModels(bool syncToServer)
    {
        MTJSONObject jsonData = MTJSONObject.CreateDict();
        var iter = _dataModelDict.GetEnumerator();
        while (iter.MoveNext())
        {
            jsonData.Add(iter.Current.Key, iter.Current.Value.SerializeToJson(syncToServer));
        }
        return jsonData;
    }

    /// <summary>
    /// Fills only models already registered, so JSON keys for unknown types are ignored. It does
    /// not call Init itself and relies on Reset having built the table first, as Create does. Input
    /// that is not a dictionary throws.
    /// </summary>
    void DeserializeDataModels(MTJSONObject jsonData, bool syncFromServer)
    {
        if (jsonData.isDict)
        {
            var iter = _dataModelDict.GetEnumerator();
            while (iter.MoveNext())
            {
                MTJSONObject itemJson = jsonData.Get(iter.Current.Key);  //取出Json中Key为dataModelType.FullName对应的数据
                if (itemJson != null)
                {
                    iter.Current.Value.DeserializeFromJson(itemJson, syncFromServer);
                }
            }
        }
        else
        {
            throw new Exception("chl  [UserModel] JsonData is not a dictionary.");
        }
    }

    /// <summary>
    /// Builds the table if needed, then resets every registered model in place.
    /// </summary>
    void ResetDataModels()
    {
        Init();
        var iter = _dataModelDict.GetEnumerator();
        while (iter.MoveNext())
        {
            iter.Current.Value.Reset();
        }
    }

    /// <summary>
    /// 初始化(无自动加载)
    /// 添加活动数据时使用
    /// </summary>
    void Init()
    {
        // Registers one instance of each IDataModel type returned by
        // MiscUtils.GetTypesByInterface. Activator.CreateInstance needs a public parameterless
        // constructor on each type. Two types with the same full name throw, since both would
        // share a key.
        if (_hasInit == false)
        {
            List<Type> types = MiscUtils.GetTypesByInterface(typeof(IDataModel));
            int typesCount = types.Count;
            for (int j = 0; j < typesCount; ++j)
            {
                Type type = types[j];

                if (!_dataModelDict.ContainsKey(type.ToString()))
                {
                    IDataModel property = Activator.CreateInstance(type) as IDataModel;
                    _dataModelDict.Add(type.ToString(), property);
                }
                else
                {
                    throw new Exception(string.Format("chl  [UserModel] DataModelDict has included the key of {0}.", type));
                }
            }
        }
    }
    #endregion
}
