/*
 * Loads game tuning values from four config tables (CommonConf, ElimConf, StartPropConf and
 * PropConf), obtained through GameConfig, into mostly static fields that the rest of the game
 * reads directly. Init must be called on the singleton before those fields hold configured values.
 * Until then every field keeps its initializer, and any key missing from a table leaves its field
 * at that default. Each table is expected to hold one wrapper object whose children are walked key
 * by key and matched against enum member names. Prop data is kept per PropsType for unlock and
 * starting-count queries, and GetItemScore maps board item types to the score fields read from
 * CommonConf.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class CommonConfig
{
    /// <summary>
    /// Created lazily by Instance; the constructor is private, so no other instance is made here.
    /// </summary>
    private static CommonConfig _instance;
    /// <summary>
    /// Children of the single CommonConf wrapper object, stored when Init walks them.
    /// </summary>
    private Dictionary<string, MTJSONObject> _data;
    /// <summary>
    /// Children of the PropConf wrapper object, from which _propDict is filled.
    /// </summary>
    private Dictionary<string, MTJSONObject> _propJson;
    /// <summary>
    /// Children of the StartPropConf wrapper object; GetStartPropValue reads from it and returns 0
    /// while it is still null.
    /// </summary>
    private Dictionary<string, MTJSONObject> _startPropJson;
    /// <summary>
    /// Per-prop config entries for the three props InitPropConf recognises; GetPropInitNum,
    /// IsPropUnlock and IsAnyPropUnlock query it.
    /// </summary>
    private Dictionary<PropsType, Dictionary<string, MTJSONObject>> _propDict = new Dictionary<PropsType, Dictionary<string, MTJSONObject>>();
    
    /// <summary>
    /// Starting counts that InitStartPropPay copies from StartPropConf through GetStartPropValue,
    /// using the initNum sub key.
    /// </summary>
    public static int InitStartStripNum = 0;
    public static int InitStartSquareNum = 0;
    public static int InitStartColorNum = 0;

    /// <summary>
    /// Flags set from ElimConf entries of the same name. A flag becomes true only when its value is
    /// exactly 1, so 0 and 2 both give false.
    /// </summary>
    public static bool h3 = true;
    public static bool h4 = true;
    public static bool h5 = true;
    public static bool h6 = false;

    public static bool v3 = true;
    public static bool v4 = true;
    public static bool v5 = true;
    public static bool v6 = false;

    /// <summary>
    /// Also set from ElimConf. S22 and D51 additionally copy their value into
    /// GameConfig.MATCH_FOURSQUARE and GameConfig.MATCH_DYE_BOMB.
    /// </summary>
    public static bool L33 = true;
    public static bool L34 = true;
    public static bool T33 = true;
    public static bool C33 = true;
    public static bool S22 = false;
    public static bool D51 = false;

    /// <summary>
    /// Score values read from CommonConf; several of them are returned by GetItemScore for the
    /// matching board item.
    /// </summary>
    public static int baseElim3 = 0;
    public static int baseElim4 = 0;
    public static int baseElim5 = 0;
    public static int baseElim6 = 0;
    public static int baseElim7 = 0;
    /// <summary>
    /// GetItemScore returns these per item. IceElim serves the IceLayer addition, CloudElim the
    /// Cloud addition and Toy every Collection item.
    /// </summary>
    public static int Jelly = 0;
    public static int IceElim = 0;
    public static int Honey = 0;
    public static int HoneyJar = 0;
    public static int Cake = 0;
    public static int Pretzel = 0;
    public static int Note = 0;
    public static int Toy = 0;
    public static int Bonus = 0;
    public static int CottonCandy = 0;
    public static int Waffle = 0;
    public static int FireWork = 0;
    public static int Flower = 0;
    public static int CloudElim = 0;


    /// <summary>
    /// Defaults used until CommonConf supplies the energyMax and recoverInterval keys.
    /// </summary>
    public static int energyMax = 5;
    public static int recoverInterval = 1800;

    public static int initCash = 0;

    public static int initGold = 0;

    public static int AddFiveDiamond = 0;

    /// <summary>
    /// Set to true for any non-zero config value and to false only for 0.
    /// </summary>
    public static bool IsColorBombTirggerByBomb = false;

    public static int ConfVersion = 0;

    /// <summary>
    /// Copied as a string from the ConfVersions key.
    /// </summary>
    public static string ConfVersions = string.Empty;

    /// <summary>
    /// Null until the NotiLv key is seen; it then holds one int per list entry, in config order.
    /// </summary>
    public static int[] NotiArray;

    /// <summary>
    /// Filled from the emailUnlocklevel key in the same way as NotiArray.
    /// </summary>
    public static int[] MailAskArray;

    public static int MailRewardDamiondsCount = 0;

    /// <summary>
    /// Read as a float from the GenExtraColorInterval key.
    /// </summary>
    public static float AddColorInterval = 0;

    public static int diamondPriceOfFullEnergy = 0;

    /// <summary>
    /// Config can only switch this off; InitCommonValue never sets it back to true.
    /// </summary>
    public static bool OpenTutor = true;

    public static int facebookConnectBoxDiamondAward = 90;

    /// <summary>
    /// Equals 7200; the facebookConnectBoxAutoInterval key replaces it.
    /// </summary>
    public static int facebookConnectBoxAutoInterval = 2 * 3600;

    /// <summary>
    /// Smallest level in the facebookConnectBoxAutoLevel list, or -1 when that key is missing or
    /// its list is empty.
    /// </summary>
    public static int facebookConnectBoxAutoShowLevelLimit = -1;

    /// <summary>
    /// Holds every level from the facebookConnectBoxAutoLevel list; repeated levels collapse into
    /// one because this is a set.
    /// </summary>
    public static HashSet<int> facebookConnectBoxAutoLevels;

    public static List<int> mapAutoBoxesOrder;

    /// <summary>
    /// Stored after scaling the configured integer by 0.001.
    /// </summary>
    public static float cameraWaitTime = 0;

    public static int dailyBonuesEnableLevel = 0;

    /// <summary>
    /// Loaded from the MaxOpenLevel and MaxOpenMap keys, whose names differ in case from these
    /// fields.
    /// </summary>
    public static int maxOpenLevel = 0;

    public static int maxOpenMap = 0;

    public static int questEnableLevel = 0;

    public static int friendCountAwardEnableLevel = 0;

    public static int facebookLikeAward = 50;
    public static int facebookLikeEnableLevel = 15;

    public static int activityEnableLevel = 1;

    public static int activityDelayTime = 5;

    /// <summary>
    /// Read with the JSON boolean accessor, not through an integer comparison.
    /// </summary>
    public static bool socialAble = false;
    public static bool adAble = false;

    public static int incetiveAdEnableLevel = 35;

    public static int interstitialAdEnableLevel = 40;

    public static int lemonBoosterEnableCount = 100;

    public static int lemonStandFreeChanceCount = 3;
    public static int lemonStandLevelEarnChanceCount = 2;
    public static int lemonStandLevelEarnChanceLimit = 2;
    public static int lemonStandAdEarnChanceLimit = 5;
    /// <summary>
    /// Rebuilt from the lemonStandChancePrice list each time that key is seen; null before then.
    /// </summary>
    public static List<int> lemonStandChancePrice;
    public static int lemonStandEnableLevel = 36;
    public static int lemonStandDailyFreeChanceCount = 2;
    public static int lemonStandGoalCount = 100;
    /// <summary>
    /// Loaded from the lemonStandAddFiveDiamond key and clamped to 0 to 100.
    /// </summary>
    public static int lemonStandAdd5StepDiscount = 30;
    public static int lemonStandWatchAdGetAdd5StepLimitPerLevel = 1;
    public static int lemonStandWatchAdGetAdd5StepLimitPerDay = 1;
    public static int lemonStandFreeChanceLimit = 3;

    public static int freeGiftsChanceLimit = 10;
    public static int freeGiftsEnableLevel = 16;
    /// <summary>
    /// These are loaded in pairs from two-element lists. They have no initializer, so they stay 0
    /// when the list is missing or is not exactly two long.
    /// </summary>
    public static int freeGiftsLevelEarnChanceMinCount;
    public static int freeGiftsLevelEarnChanceMaxCount;
    public static int freeGiftsLevelHappenMinMove;
    public static int freeGiftsLevelHappenMaxMove;
    public static int freeGiftsMapHappenInterval;
    /// <summary>
    /// First and second strings of the freeGiftsNewAward pair; null unless that pair is valid.
    /// </summary>
    public static string freeGiftsFirstAwardID;
    public static string freeGiftsSecondAwardID;
    public static int adLoseType;
    /// <summary>
    /// Loaded from the freeGiftsLevelChanceLimit key.
    /// </summary>
    public static int freeGiftsLevelChangeLimit;

    public static int monopolyEnableLevel = -1;

    public static int add5RouletteEnableLevel = 25;
    public static int add5RouletteFreeChanceInterval = 300;
    public static int add5RouletteOneLevelChanceLimit = 2;
    public static int add5RouletteAdEarnOneLevelChanceLimit = 1;
    public static int add5RouletteDiamond = 90;
    /// <summary>
    /// add5RouletteNewAward starts null while add5RoulettePaySpin starts empty; both are copied as
    /// plain strings.
    /// </summary>
    public static string add5RouletteNewAward;
    public static string add5RoulettePaySpin = string.Empty;

    /// <summary>
    /// InitCommonValue loads only interstitialAdEnable, interstitialAdWinType,
    /// interstitialAdWinTime and interstitialAdInLevelTime from this group. It does not touch
    /// interstitialAdMinLevel or any of the isInterstitialAd flags.
    /// </summary>
    public static bool interstitialAdEnable = true;
    public static int interstitialAdMinLevel = 0;
    public static int interstitialAdWinType = 0;
    public static float interstitialAdWinTime = 1200;
    public static float interstitialAdInLevelTime = 1200;
    public static bool isInterstitialAdOpen_game_pass = false;
    public static bool isInterstitialAdOpen_levelStop = false;
    public static bool isInterstitialAdOpen_gameAwake = false;
    public static bool isInterstitialAdOpen_interstitialLevelFail = false;
    public static bool isInterstitialAdOpne_interstitialInLevel = false;
    public static bool isInterstitialAdOpen_activity = false;
    public static bool isInterstitialAd_checkHasPaid = false;

    /// <summary>
    /// Loaded from the subscribeBoxAutoDays and subscribeBoxAutoInterval keys, whose names differ
    /// from these fields.
    /// </summary>
    public static int subscribeAutoShowDay = 2;
    public static int subscribeAutoShowInterval = 20;

    /// <summary>
    /// Loaded from noUseAdBoxAutoChanceLimit and noUseAdBoxAutoPayUserChanceLimit respectively.
    /// </summary>
    public static int banAdTimesCloseAdEntryNotPay = 10;
    public static int banAdTimesCloseAdEntryHasPaid = 2;

    /// <summary>
    /// Loaded from the wonderfulLamp keys. Min and max cash come together from one two-element list
    /// and stay unchanged when that list is malformed.
    /// </summary>
    public static int magicLampUnlockLevel = 27;
    public static int magicLampOpenMinCash = 10;
    public static int magicLampOpenMaxCash = 50;
    public static int magicLampDuration = 12;
    /// <summary>
    /// Each entry is built as (wishValue, wishTimes, timeMin, timeMax). The whole list is replaced
    /// only when wonderfulLampWish yields at least one well-formed entry.
    /// </summary>
    public static List<MagicLampWishItem> magicLampWishList = new List<MagicLampWishItem>
    {
        new MagicLampWishItem(10,20,10,30),
        new MagicLampWishItem(25,50,25,75),
        new MagicLampWishItem(75,150,145,155),
        new MagicLampWishItem(600,1200,600,1800),
        new MagicLampWishItem(1500,3000,1500,4500),
    };
    /// <summary>
    /// Loaded from the wonderfulLampAutoDiamond key.
    /// </summary>
    public static int magicLampGetCashRandomVariation = 5;

    public static int starterPackTimeLimit = 7;
    /// <summary>
    /// Both come from the first two entries of the starterPack list: a string key first, then an
    /// integer discount.
    /// </summary>
    public static string starterPackKey = null;
    public static int starterPackDiscount = 50;
    
    public static int tastyCircusUnlockLevel = 34;

    public static int halloweenUnlockLevel = 34;

    /// <summary>
    /// Rebuilt when the witchPitchLevel key is seen. It is left empty rather than null when that
    /// value is not a non-empty list.
    /// </summary>
    public static List<int> WitchPitchLevelList;

    /// <summary>
    /// Loaded from the newVersionmail key.
    /// </summary>
    public static int newVersionMail = 0;

    // 增加mail列表
    public static List<MTJSONObject> newVersionMailAwards = null;

    // 新版本mail开启条件
    public static int newVersionMailEnableLevel = 30;
    /// <summary>
    /// Loaded from diamondSpiderInterval. spiderComeAgainTime takes only the first two entries of
    /// its list and keeps this default when the value is not a list.
    /// </summary>
    public static int spiderInterval = 3;
    public static int[] spiderComeAgainTime = new int[]{2, 5};

    /// <summary>
    /// Kept as raw strings and replaced verbatim by diamondSpiderOpen and diamondSpiderClose;
    /// nothing here parses them.
    /// </summary>
    public static string spiderOpen = "2017/11/29/00/00/00";
    public static string spiderClose = "2017/12/03/00/00/00";
    public static int spiderMaxDiamond = 40;

    public static int fiveLevelsZoneUnlockLevel = 20;
    /// <summary>
    /// Like spiderComeAgainTime, replaced by the first two entries of diamondBoxPerLevelGet when
    /// that value is a list.
    /// </summary>
    public static int[] diamondBoxPerLevelGet = new int[]{5, 15};

    /// <summary>
    /// Loaded from christmasEnableLevel, eightLevelsZoneEnableLevel and onLineSaleEnableLevel
    /// respectively.
    /// </summary>
    public static int christmasUnlockLevel = 27;
    public static int eightLevelsZoneEnableLevel = 21;
    public static int onlineSaleEnableLevel = 15;
    /// <summary>
    /// Private, so instances come only from Instance.
    /// </summary>
    private CommonConfig()
    {
        
    }

    /// <summary>
    /// Creates the instance on first access and returns the same one afterwards; it does not call
    /// Init, so callers must do that themselves.
    /// </summary>
    public static CommonConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CommonConfig();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Loads CommonConf first, then ElimConf, StartPropConf and PropConf. A step whose table
    /// dictionary is null logs an error and skips that table, and the later steps still run.
    /// </summary>
    public void Init()
    {
        string tabName = ConfEnumsFileEnum.CommonConf.ToString();
        Dictionary<string, MTJSONObject> datas = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(tabName, false).dict;
        if (datas != null)
        {
            // More than one top-level object is only logged; the code below still takes whichever
            // object the enumerator yields first.
            if (datas.Count != 1)
            {
                Debug.LogError("CommonConfig::Init: Config should has only one object.");
            }

            // The table's top level is one wrapper object, and its children are the actual
            // settings.
            var enumerator = datas.GetEnumerator();
            enumerator.MoveNext();
            _data = enumerator.Current.Value.dict;
            // Reusing the same enumerator variable works because both dictionaries share the same
            // key and value types.
            enumerator = _data.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string key = enumerator.Current.Key;
                // Each setting is an object whose "value" member holds the data. The key is
                // trimmed so that stray spaces in the table still match enum names.
                Dictionary<string, MTJSONObject> val = enumerator.Current.Value.dict;
                InitCommonValue(key.Trim(), val["value"]);
            }
        }
        else
        {
            Debug.LogError("CommonConfig::Init: Config is null.");
        }

        // These run even when CommonConf failed to load.
        InitElimConf();

        InitStartPropPay();
        
        InitPropConf();
    }

    /// <summary>
    /// Clearing first lets Init run again without Add throwing on PropsType keys that are already
    /// present.
    /// </summary>
    private void InitPropConf()
    {
        _propDict.Clear();
        string tabName = ConfEnumsFileEnum.PropConf.ToString();
        Dictionary<string, MTJSONObject> datas = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(tabName, false).dict;
        if (datas != null)
        {
            if (datas.Count != 1)
            {
                Debug.LogError("CommonConfig::InitPropConf: Config should has only one object.");
            }

            var enumerator = datas.GetEnumerator();
            enumerator.MoveNext();
            _propJson = enumerator.Current.Value.dict;
            enumerator = _propJson.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string keyStr = enumerator.Current.Key;
                Dictionary<string, MTJSONObject> valueDict = enumerator.Current.Value.dict;
                switch (keyStr)
                {
                    case "spoon":
                        _propDict.Add(PropsType.Spoon, valueDict);
                        break;
                    case "cross":
                        _propDict.Add(PropsType.Cross, valueDict);
                        break;
                    case "color":
                        _propDict.Add(PropsType.ColorBomb, valueDict);
                        break;
                    default:
                        break;
                }
            }
        }
        else
        {
            Debug.LogError("CommonConfig::InitPropConf: Config is null.");
        }
    }

    /// <summary>
    /// Returns 0 when the prop has no entry or its entry has no initNum member.
    /// </summary>
    public int GetPropInitNum(PropsType curType)
    {
        int initNum = 0;
        if (_propDict.ContainsKey(curType))
        {
            var data = _propDict[curType];
            // The member name comes from KeyPropConfEnum, so renaming that enum member changes
            // which config key is read.
            string keyStr = KeyPropConfEnum.initNum.ToString();
            if (data.ContainsKey(keyStr))
            { 
                initNum = data[keyStr].i;
            }
        }

        return initNum;
    }

    /// <summary>
    /// Returns true as soon as any loaded prop reaches its threshold. With no props loaded it
    /// returns false.
    /// </summary>
    public bool IsAnyPropUnlock(int lv)
    {
        var enumerator = _propDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var valueDict = enumerator.Current.Value;
            // A prop without an unlockLv member uses 99 as its threshold.
            int unlockLv = 99;
            string keyStr = KeyPropConfEnum.unlockLv.ToString();
            if (valueDict.ContainsKey(keyStr))
            {
                // The threshold is one less than the configured value. With unlockLv 10 the
                // threshold is 9, so lv 9 returns true and lv 8 does not.
                unlockLv = valueDict[keyStr].i - 1;
            }

            if (lv >= unlockLv)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same threshold rule as IsAnyPropUnlock for one prop; a prop with no entry is never
    /// unlocked.
    /// </summary>
    public bool IsPropUnlock(PropsType curType, int lv)
    {
        if (_propDict.ContainsKey(curType))
        {
            var valueDict = _propDict[curType];
            string keyStr = KeyPropConfEnum.unlockLv.ToString();
            int unlockLv = 99;
            if (valueDict.ContainsKey(keyStr))
            {
                unlockLv = valueDict[keyStr].i - 1;
            }

            return lv >= unlockLv;
        }

        return false;
    }

    /// <summary>
    /// Stores the StartPropConf object, then copies the initNum of the three start props into the
    /// static starting counts.
    /// </summary>
    private void InitStartPropPay()
    {
        string tabName = ConfEnumsFileEnum.StartPropConf.ToString();
        Dictionary<string, MTJSONObject> datas = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(tabName, false).dict;
        if (datas != null)
        {
            if (datas.Count != 1)
            {
                Debug.LogError("CommonConfig::InitStartPropPay: Config should has only one object.");
            }

            var enumerator = datas.GetEnumerator();
            enumerator.MoveNext();
            _startPropJson = enumerator.Current.Value.dict;
            // _startPropJson must be assigned before these calls, because GetStartPropValue
            // returns 0 while it is null.
            InitStartStripNum = GetStartPropValue(StartPropConfEnum.startStrip.ToString(), KeyStartPropConfEnum.initNum.ToString());
            InitStartSquareNum = GetStartPropValue(StartPropConfEnum.startSquare.ToString(), KeyStartPropConfEnum.initNum.ToString());
            InitStartColorNum = GetStartPropValue(StartPropConfEnum.startColor.ToString(), KeyStartPropConfEnum.initNum.ToString());
        }
        else
        {
            Debug.LogError("CommonConfig::InitStartPropPay: Config is null.");
        }
    }

    /// <summary>
    /// Looks up keyStr in the StartPropConf object and then subKeyStr inside that entry; both keys
    /// are expected to be present. Returns 0 when the table is not loaded or the entry is not an
    /// object.
    /// </summary>
    public int GetStartPropValue(string keyStr, string subKeyStr)
    {
        if (_startPropJson == null)
        {
            return 0;
        }
        Dictionary<string, MTJSONObject> valueDict = _startPropJson[keyStr].dict;
        int retValue = 0;
        if (valueDict != null)
        {
            retValue = valueDict[subKeyStr].i;
        }

        return retValue;
    }
    
    /// <summary>
    /// Walks ElimConf the same way Init walks CommonConf, but passes the integer from each "value"
    /// member and does not trim keys. Keys must therefore match ElimConfEnum names exactly.
    /// </summary>
    private void InitElimConf()
    {
        string tabName = ConfEnumsFileEnum.ElimConf.ToString();
        Dictionary<string, MTJSONObject> datas = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(tabName, false).dict;
        if (datas != null)
        {
            if (datas.Count != 1)
            {
                Debug.LogError("CommonConfig::InitElimConf: Config should has only one object.");
            }

            var enumerator = datas.GetEnumerator();
            enumerator.MoveNext();
            Dictionary<string, MTJSONObject> children = enumerator.Current.Value.dict;
            enumerator = children.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string key = enumerator.Current.Key;
                Dictionary<string, MTJSONObject> val = enumerator.Current.Value.dict;
                InitElimValue(key, val["value"].i);
            }
        }
        else
        {
            Debug.LogError("CommonConfig::InitElimConf: Config is null.");
        }
    }

    /// <summary>
    /// Keys that match no ElimConfEnum member are ignored, and each match sets its flag to value ==
    /// 1.
    /// </summary>
    private void InitElimValue(string keyStr, int value)
    {
        if (keyStr == ElimConfEnum.h3.ToString())
        {
            h3 = value == 1;
        }
        else if (keyStr == ElimConfEnum.h4.ToString())
        {
            h4 = value == 1;
        }
        else if (keyStr == ElimConfEnum.h5.ToString())
        {
            h5 = value == 1;
        }
        else if (keyStr == ElimConfEnum.h6.ToString())
        {
            h6 = value == 1;
        }
        else if (keyStr == ElimConfEnum.v3.ToString())
        {
            v3 = value == 1;
        }
        else if (keyStr == ElimConfEnum.v4.ToString())
        {
            v4 = value == 1;
        }
        else if (keyStr == ElimConfEnum.v5.ToString())
        {
            v5 = value == 1;
        }
        else if (keyStr == ElimConfEnum.v6.ToString())
        {
            v6 = value == 1;
        }
        else if (keyStr == ElimConfEnum.L33.ToString())
        {
            L33 = value == 1;
        }
        else if (keyStr == ElimConfEnum.L34.ToString())
        {
            L34 = value == 1;
        }
        else if (keyStr == ElimConfEnum.T33.ToString())
        {
            T33 = value == 1;
        }
        else if (keyStr == ElimConfEnum.C33.ToString())
        {
            C33 = value == 1;
        }
        else if (keyStr == ElimConfEnum.S22.ToString())
        {
            S22 = value == 1;
            // Mirrored into GameConfig so that code reading that class sees the same setting.
            GameConfig.MATCH_FOURSQUARE = value == 1;
        }
        else if (keyStr == ElimConfEnum.D51.ToString())
        {
            D51 = value == 1;
            GameConfig.MATCH_DYE_BOMB = value == 1;
        }
    }

    /// <summary>
    /// 初始化其他配置信息
    /// </summary>
    private void InitCommonValue(string keystr, MTJSONObject jsObj)
    {
        // Each branch compares the key with one enum member name and writes one or two fields.
        // Unknown keys fall through every branch and change nothing. Several branches write to
        // fields whose names differ from their keys, and the first few write straight into
        // GameConfig.
        if (keystr == CommonConfEnum.hintInterval.ToString())
        {
            GameConfig.HINT_INTERVAL   = jsObj.i;
        }
        else if (keystr == CommonConfEnum.diamondPriceOfFullEnergy.ToString())
        {
            diamondPriceOfFullEnergy = jsObj.i;
        }
        else if (keystr == CommonConfEnum.DirInterval.ToString())
        {
            GameConfig.DIR_INTERVAL = jsObj.i;
        }
        else if ( keystr == CommonConfEnum.timeChange.ToString())
        {
            GameConfig.TIME_CHANGE  = jsObj.i;
        }
        else if (keystr == CommonConfEnum.baseElim3.ToString())
        {
            baseElim3 = jsObj.i;
        }
        else if (keystr == CommonConfEnum.baseElim4.ToString())
        {
            baseElim4 = jsObj.i;
        }
        else if (keystr == CommonConfEnum.baseElim5.ToString())
        {
            baseElim5 = jsObj.i;
        }
        else if (keystr == CommonConfEnum.baseElim6.ToString())
        {
            baseElim6 = jsObj.i;
        }
        else if (keystr == CommonConfEnum.baseElim7.ToString())
        {
            baseElim7 = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Jelly.ToString())
        {
            Jelly = jsObj.i;
        }
        else if (keystr == CommonConfEnum.IceElim.ToString())
        {
            IceElim = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Honey.ToString())
        {
            Honey = jsObj.i;
        }
        else if (keystr == CommonConfEnum.HoneyJar.ToString())
        {
            HoneyJar = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Cake.ToString())
        {
            Cake = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Pretzel.ToString())
        {
            Pretzel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Note.ToString())
        {
            Note = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Toy.ToString())
        {
            Toy = jsObj.i;
        }
        else if (keystr == CommonConfEnum.Bonus.ToString())
        {
            Bonus = jsObj.i;
        }
        else if (keystr == CommonConfEnum.initCash.ToString())
        {
            initCash = jsObj.i;
        }
        else if (keystr == CommonConfEnum.initGold.ToString())
        {
            initGold = jsObj.i;
        }
        else if (keystr == CommonConfEnum.AddFiveDiamond.ToString())
        {
            AddFiveDiamond = jsObj.i;
        }
        else if (keystr == CommonConfEnum.CottonCandy.ToString())
        {
            CottonCandy = jsObj.i;
        }
        else if (keystr == CommonConfEnum.IsColorBombTirggerByBomb.ToString())
        {
            if (jsObj.i == 0)
            {
                IsColorBombTirggerByBomb = false;
            }
            else
            {
                IsColorBombTirggerByBomb = true;
            }
        }
        else if (keystr == CommonConfEnum.Waffle.ToString())
        {
            Waffle = jsObj.i;
        }
        else if (keystr == CommonConfEnum.FireWork.ToString())
        {
            FireWork = jsObj.i;
        }
        else if (keystr == CommonConfEnum.ConfVersions.ToString())
        {
            ConfVersions = jsObj.s;
        }
        else if (keystr == CommonConfEnum.NotiLv.ToString())
        {
            // Replaces the whole array, so a shorter list leaves no old values behind.
            List<MTJSONObject> unlocklv = jsObj.list;
            NotiArray = new int[unlocklv.Count];
            for (int i = 0; i < unlocklv.Count; i++)
            {
                NotiArray[i] = unlocklv[i].i;
            }
           
        }
        else if (keystr == CommonConfEnum.GenExtraColorInterval.ToString())
        {
            AddColorInterval = jsObj.f;
        }
        else if (keystr == CommonConfEnum.OpenTutor.ToString())
        {
            // The value is read as a float and truncated, so 0.5 becomes 0 and turns the tutor
            // off, while 1 or 2 leave it unchanged.
            int bValue = (int)jsObj.f;
            if (bValue == 0)
            {
                OpenTutor = false;
            }
        }
        else if (keystr == CommonConfEnum.energyMax.ToString())
        {
            energyMax = jsObj.i;
        }
        else if (keystr == CommonConfEnum.recoverInterval.ToString())
        {
            recoverInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.facebookConnectBoxDiamondAward.ToString())
        {
            facebookConnectBoxDiamondAward = jsObj.i;
        }
        else if (keystr == CommonConfEnum.facebookConnectBoxAutoInterval.ToString())
        {
            facebookConnectBoxAutoInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.facebookConnectBoxAutoLevel.ToString())
        {
            List<MTJSONObject> levelArray = jsObj.list;
            // The set and the limit are reset before the list is read, so a repeated load starts
            // fresh.
            facebookConnectBoxAutoLevels = new HashSet<int>();
            facebookConnectBoxAutoShowLevelLimit = -1;
            for (int i = 0; i < levelArray.Count; i++)
            {
                int level = levelArray[i].i;
                facebookConnectBoxAutoLevels.Add(level);

                // The first level seeds the limit and each later level keeps the minimum; for
                // levels [12, 5, 30] the limit ends at 5.
                if (facebookConnectBoxAutoShowLevelLimit == -1)
                {
                    facebookConnectBoxAutoShowLevelLimit = level;
                }
                else
                {
                    facebookConnectBoxAutoShowLevelLimit = Mathf.Min(facebookConnectBoxAutoShowLevelLimit, level);
                }
            }
        }
        else if (keystr == CommonConfEnum.mapAutoBoxesOrder.ToString())
        {
            List<MTJSONObject> mapOrders = jsObj.list;
            mapAutoBoxesOrder = new List<int>();
            for (int i = 0; i < mapOrders.Count; i++)
            {
                mapAutoBoxesOrder.Add(mapOrders[i].i);
            }
        }
        else if (keystr == CommonConfEnum.cameraWaitTime.ToString())
        {
            // Scales by 0.001, so a configured 1500 is stored as 1.5.
            cameraWaitTime = jsObj.i * 0.001f;
        }
        else if (keystr == CommonConfEnum.dailyBonuesEnableLevel.ToString())
        {
            dailyBonuesEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.MaxOpenLevel.ToString())
        {
            maxOpenLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.MaxOpenMap.ToString())
        {
            maxOpenMap = jsObj.i;
        }
        else if (keystr == CommonConfEnum.emailUnlocklevel.ToString())
        {
            List<MTJSONObject> mailArray = jsObj.list;
            MailAskArray = new int[mailArray.Count];
            for (int i = 0; i < mailArray.Count; i++)
            {
                MailAskArray[i] = mailArray[i].i;
            }
        }
        else if (keystr == CommonConfEnum.emailRewardDiamonds.ToString())
        {
            MailRewardDamiondsCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.flower.ToString())
        {
            Flower = jsObj.i;
        }
        else if (keystr == CommonConfEnum.CloudElim.ToString())
        {
            CloudElim = jsObj.i;
        }
        else if (keystr == CommonConfEnum.questEnableLevel.ToString())
        {
            questEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.friendCountAwardEnableLevel.ToString())
        {
            friendCountAwardEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.facebookLikeAward.ToString())
        {
            facebookLikeAward = jsObj.i;
        }
        else if (keystr == CommonConfEnum.facebookLikeEnableLevel.ToString())
        {
            facebookLikeEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.socialAble.ToString())
        {
            socialAble = jsObj.b;
        }
        else if (keystr == CommonConfEnum.adAble.ToString())
        {
            adAble = jsObj.b;
        }
        else if (keystr == CommonConfEnum.activityDelayTime.ToString())
        {
            activityDelayTime = jsObj.i;
        }
        else if (keystr == CommonConfEnum.activityEnableLevel.ToString())
        {
            activityEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.incetiveAdEnableLevel.ToString())
        {
            incetiveAdEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.interstitialAdEnableLevel.ToString())
        {
            interstitialAdEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonBoosterEnableCount.ToString())
        {
            lemonBoosterEnableCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandFreeChanceCount.ToString())
        {
            lemonStandFreeChanceCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandLevelEarnChanceCount.ToString())
        {
            lemonStandLevelEarnChanceCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandLevelEarnChanceLimit.ToString())
        {
            lemonStandLevelEarnChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandAdEarnChanceLimit.ToString())
        {
            lemonStandAdEarnChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandChancePrice.ToString())
        {
            lemonStandChancePrice = new List<int>();
            List<MTJSONObject> array = jsObj.list;
            for (int i = 0; i < array.Count; ++i)
            {
                lemonStandChancePrice.Add(array[i].i);
            }
        }
        else if (keystr == CommonConfEnum.lemonStandEnableLevel.ToString())
        {
            lemonStandEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandDailyFreeChanceCount.ToString())
        {
            lemonStandDailyFreeChanceCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandGoalCount.ToString())
        {
            lemonStandGoalCount = jsObj.i;
        }
        else if (keystr == CommonConfEnum.freeGiftsChanceLimit.ToString())
        {
            freeGiftsChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.freeGiftsEnableLevel.ToString())
        {
            freeGiftsEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.freeGiftsLevelEarnChanceCount.ToString())
        {
            List<MTJSONObject> array = jsObj.list;
            // The pair must have exactly two entries; otherwise the error is logged and the
            // previous min and max stay in place.
            if (array == null || array.Count != 2)
            {
                Debug.LogError("CommonConfig freeGiftsLevelEarnChanceCount is error!");
            }
            else
            {
                freeGiftsLevelEarnChanceMinCount = array[0].i;
                freeGiftsLevelEarnChanceMaxCount = array[1].i;
            }
        }
        else if (keystr == CommonConfEnum.freeGiftsLevelHappenMove.ToString())
        {
            List<MTJSONObject> array = jsObj.list;
            if (array == null || array.Count != 2)
            {
                Debug.LogError("CommonConfig freeGiftsLevelHappenMove is error!");
            }
            else
            {
                freeGiftsLevelHappenMinMove = array[0].i;
                freeGiftsLevelHappenMaxMove = array[1].i;
            }
        }
        else if (keystr == CommonConfEnum.freeGiftsMapHappenInterval.ToString())
        {
            freeGiftsMapHappenInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.freeGiftsNewAward.ToString())
        {
            List<MTJSONObject> array = jsObj.list;
            if (array == null || array.Count != 2)
            {
                Debug.LogError("CommonConfig freeGiftsNewAward is error!");
            }
            else
            {
                freeGiftsFirstAwardID = array[0].s;
                freeGiftsSecondAwardID = array[1].s;
            }
        }
        else if (keystr == CommonConfEnum.freeGiftsLevelChanceLimit.ToString())
        {
            freeGiftsLevelChangeLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.monopolyEnableLevel.ToString())
        {
            monopolyEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteEnableLevel.ToString())
        {
            add5RouletteEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteFreeChanceInterval.ToString())
        {
            add5RouletteFreeChanceInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteOneLevelChanceLimit.ToString())
        {
            add5RouletteOneLevelChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteAdEarnOneLevelChanceLimit.ToString())
        {
            add5RouletteAdEarnOneLevelChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteDiamond.ToString())
        {
            add5RouletteDiamond = jsObj.i;
        }
        else if (keystr == CommonConfEnum.add5RouletteNewAward.ToString())
        {
            add5RouletteNewAward = jsObj.s;
        }
        else if (keystr == CommonConfEnum.add5RoulettePaySpin.ToString())
        {
            add5RoulettePaySpin = jsObj.s;
        }
        else if (keystr == CommonConfEnum.AdloseType.ToString())
        {
            adLoseType = jsObj.i;
        }
        else if (keystr == CommonConfEnum.interstitialAdEnable.ToString())
        {
            interstitialAdEnable = jsObj.b;
        }
        else if (keystr == CommonConfEnum.interstitialAdInLevelTime.ToString())
        {
            interstitialAdInLevelTime = jsObj.f;
        }
        else if (keystr == CommonConfEnum.interstitialAdWinTime.ToString())
        {
            interstitialAdWinTime = jsObj.f;
        }
        else if (keystr == CommonConfEnum.interstitialAdWinType.ToString())
        {
            interstitialAdWinType = jsObj.i;
        }
        else if (keystr == CommonConfEnum.subscribeBoxAutoDays.ToString())
        {
            subscribeAutoShowDay = jsObj.i;
        }
        else if (keystr == CommonConfEnum.subscribeBoxAutoInterval.ToString())
        {
            subscribeAutoShowInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.noUseAdBoxAutoChanceLimit.ToString())
        {
            banAdTimesCloseAdEntryNotPay = jsObj.i;
        }
        else if (keystr == CommonConfEnum.noUseAdBoxAutoPayUserChanceLimit.ToString())
        {
            banAdTimesCloseAdEntryHasPaid = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandAdAddFiveChanceLimit.ToString())
        {
            lemonStandWatchAdGetAdd5StepLimitPerDay = jsObj.i;
        }
        else if (keystr == CommonConfEnum.lemonStandAddFiveDiamond.ToString())
        {
            // Clamp keeps the value between 0 and 100, so 150 becomes 100 and -5 becomes 0.
            lemonStandAdd5StepDiscount = Mathf.Clamp(jsObj.i, 0, 100);
        }
        else if (keystr == CommonConfEnum.lemonStandFreeChanceLimit.ToString())
        {
            lemonStandFreeChanceLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.wonderfulLampEnableLevel.ToString())
        {
            magicLampUnlockLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.wonderfulLampEnableDiamonds.ToString())
        {
            List<MTJSONObject> array = jsObj.list;
            if (array != null && array.Count == 2)
            {
                magicLampOpenMinCash = array[0].i;
                magicLampOpenMaxCash = array[1].i;
            }
            else
            {
                Debug.LogError("wonderfulLampEnableDiamonds config error !");
            }
        }
        else if (keystr == CommonConfEnum.wonderfulLampTimeLimit.ToString())
        {
            magicLampDuration = jsObj.i;
        }
        else if (keystr == CommonConfEnum.wonderfulLampWish.ToString())
        {
            List<MTJSONObject> array = jsObj.list;
            if (array != null && array.Count > 0)
            {
                List<MagicLampWishItem> items = new List<MagicLampWishItem>();
                foreach (var json in array)
                {
                    string str = json.s;
                    // Each entry is a colon-separated string of four integers in the order
                    // timeMin, timeMax, wishValue, wishTimes, which is not the order the
                    // constructor takes.
                    string[] strs = str.Split(new char[] {':'});
                    const int kCount = 4;
                    // Entries without exactly four parts are skipped. For "145:155:75:150" the
                    // item is built as (75, 150, 145, 155), which matches the third default entry.
                    if (strs.Length == kCount)
                    {
                        int wishValue = int.Parse(strs[kCount - 2]);
                        int wishTimes = int.Parse(strs[kCount - 1]);
                        int timeMin = int.Parse(strs[0]);
                        int timeMax = int.Parse(strs[1]);

                        MagicLampWishItem item = new MagicLampWishItem(wishValue, wishTimes, timeMin, timeMax);
                        items.Add(item);
                    }
                }

                // When no entry is well formed the existing list stays, so the defaults survive a
                // bad config.
                if (items.Count > 0)
                {
                    magicLampWishList = items;
                }
            }
            else
            {
                Debug.LogError("wonderfulLampWish config error !");
            }
        }
        else if (keystr == CommonConfEnum.wonderfulLampAutoDiamond.ToString())
        {
            magicLampGetCashRandomVariation = jsObj.i;
        }
        else if (keystr == CommonConfEnum.starterPackTimeLimit.ToString())
        {
            starterPackTimeLimit = jsObj.i;
        }
        else if (keystr == CommonConfEnum.starterPack.ToString())
        {
            // Expects a list with at least two entries: the key string first and the discount
            // integer second.
            List<MTJSONObject> array = jsObj.list;
            starterPackKey = array[0].s;
            starterPackDiscount = array[1].i;
        }
        else if (keystr == CommonConfEnum.tastyCircusEnableLevel.ToString())
        {
            tastyCircusUnlockLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.halloweenEnableLevel.ToString())
        {
            halloweenUnlockLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.witchPitchLevel.ToString())
        {
            // The list is replaced before the value is checked, so a bad value leaves it empty and
            // logs an error.
            WitchPitchLevelList = new List<int>();
            if (jsObj.isList && jsObj.count != 0)
            {
                for (int i = 0; i < jsObj.list.Count; ++i)
                {
                    WitchPitchLevelList.Add(jsObj.list[i].i);
                }
            }
            else
            {
                Debug.LogError("witchPitchLEvel config error!");
            }
        }
        else if (keystr == CommonConfEnum.newVersionmail.ToString())
        {
            newVersionMail = jsObj.i;
        }
        else if (keystr == CommonConfEnum.newVersionmailAwards.ToString())
        {
            // Keeps the parsed JSON list itself rather than converting its entries.
            newVersionMailAwards = jsObj.list;
        }
        else if (keystr == CommonConfEnum.newVersionmailEnableLevel.ToString())
        {
            newVersionMailEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.diamondSpiderInterval.ToString())
        {
            spiderInterval = jsObj.i;
        }
        else if (keystr == CommonConfEnum.diamondSpiderComeAgainTime.ToString())
        {
            // Only the first two list entries are used, and a non-list value keeps the current
            // pair.
            if (jsObj.isList)
            {
                spiderComeAgainTime = new int[] {jsObj.list[0].i, jsObj.list[1].i};
            }
        }
        else if (keystr == CommonConfEnum.diamondSpiderOpen.ToString())
        {
            spiderOpen = jsObj.s;
        }
        else if (keystr == CommonConfEnum.diamondSpiderClose.ToString())
        {
            spiderClose = jsObj.s;
        }
        else if (keystr == CommonConfEnum.diamondSpiderMaxDiamond.ToString())
        {
            spiderMaxDiamond = jsObj.i;
        }
        else if (keystr == CommonConfEnum.fiveLevelsZoneEnableLevel.ToString())
        {
            fiveLevelsZoneUnlockLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.diamondBoxPerLevelGet.ToString())
        {
            // Same handling as diamondSpiderComeAgainTime.
            if (jsObj.isList)
            {
                diamondBoxPerLevelGet = new int[] {jsObj.list[0].i, jsObj.list[1].i};
            }
        }
        else if (keystr == CommonConfEnum.christmasEnableLevel.ToString())
        {
            christmasUnlockLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.eightLevelsZoneEnableLevel.ToString())
        {
            eightLevelsZoneEnableLevel = jsObj.i;
        }
        else if (keystr == CommonConfEnum.onLineSaleEnableLevel.ToString())
        {
            onlineSaleEnableLevel = jsObj.i;
        }
    }

    //分数表
    public static int GetItemScore(ItemType type, int subtype = -1)
    {
        // Returns the configured score for a board item, or 0 when the type or subtype has no
        // score field. subtype is cast to the enum of the item's family, so it must come from that
        // matching enum.
        switch (type)
        {
            case ItemType.Collection:
                // Collection ignores subtype, so the default of -1 is enough here.
                return Toy;
            case ItemType.Addition:
                switch ((AdditionType) subtype)
                {
                    case AdditionType.IceLayer:
                        return IceElim;
                    case AdditionType.Honey:
                        return Honey;
                    case AdditionType.Cloud:
                        return CloudElim;
                }

                // Unmatched subtypes break out of the switch and reach the final return of 0.
                break;
            case ItemType.Element:
                switch ((ElementType) subtype)
                {
                    case ElementType.Jelly:
                        return Jelly;
                    case ElementType.HoneyJar:
                        return HoneyJar;
                    case ElementType.CupCake:
                        return Cake;
                    case ElementType.MusicNote:
                        return Note;
                    case ElementType.CottonCandy:
                        return CottonCandy;
                    case ElementType.Waffle:
                        return Waffle;
                    case ElementType.FireWork:
                        return FireWork;
                    // ElementType.Button scores with Flower, which is read from the flower key.
                    case ElementType.Button:
                        return Flower;
                }

                break;
            case ItemType.Obstacle:
                switch ((ObstacleType) subtype)
                {
                    case ObstacleType.Pretzel:
                        return Pretzel;
                }

                break;
        }

        return 0;
    }

    /// <summary>
    /// Passes the enum value as the subtype to GetItemScore; for example,
    /// GetObstacleScore(ObstacleType.Pretzel) returns Pretzel and any other obstacle returns 0.
    /// </summary>
    public static int GetAdditionScore(AdditionType type)
    {
        return GetItemScore(ItemType.Addition, (int) type);
    }

    public static int GetElementScore(ElementType type)
    {
        return GetItemScore(ItemType.Element, (int) type);
    }

    public static int GetObstacleScore(ObstacleType type)
    {
        return GetItemScore(ItemType.Obstacle, (int) type);
    }
}
