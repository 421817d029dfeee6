/*
 * Decides whether an ad may be shown at a given game entry point and, if so, asks the ad SDK to
 * show it, then keeps the per-player counters that later decisions read. A caller's AdEntry is
 * mapped to an AdSlot. CanPlay then checks SDK readiness, the global level and count limits and
 * the slot's own AdConfig, and ShowAd passes the slot name to the SDK as the placement id. Slot
 * configs start as per-type defaults and are replaced by a JSON reply from the config server,
 * fetched by a coroutine that retries every five seconds until a success reply is parsed, while a
 * separate game-server reply writes interstitial switches into CommonConfig. SDK close and reward
 * callbacks turn the placement id back into an AdSlot and update User.AdData, and the backFromAd
 * and isPaying flags let the resume handler tell a return from an ad or a purchase apart from a
 * plain return to the game, which raises the game-awake interstitial event.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using QuabeRex;
using QuabeRex.Purchase;
using QuabeRex.Utils;

/// <summary>
/// Init sets up the SDK and attaches the AdSDK component; Start, which Unity runs later, wires the
/// event handlers and starts both config requests, and OnDestroy removes every subscription Start
/// made.
/// </summary>
public class AdManager : QuabeRex.Singleton<AdManager>
{
    /// <summary>
    /// Tag and colour passed with every DebugEx.Log call in this class.
    /// </summary>
    public static readonly string TAG = "AdManager";
    public static readonly Color COLOR = new Color(0.5f, 0, 0.5f);

    /// <summary>
    /// Config endpoint, built from ServerSettings.ConfigUrl when the instance is created; the
    /// config coroutine posts its form here.
    /// </summary>
    private string URL = ServerSettings.ConfigUrl + "games/api/adConfig";

    /// <summary>
    /// When false, CanPlay stops after the config lookup and SDK readiness check and allows the ad,
    /// skipping the global and per-slot level, count, cooldown and interval limits.
    /// </summary>
    public bool NeedCheck
    {
        get
        {
            return needCheck;
        }
        set
        {
            needCheck = value;
        }
    }

    private bool needCheck = true;

    /// <summary>
    /// True only after a reply with status 200, message success and a data object has been parsed;
    /// the config coroutine keeps rescheduling itself while this is false.
    /// </summary>
    public bool HasGetConfig
    {
        get
        {
            return hasGetConfig;
        }
    }

    public int GlobalRewardVideoMinLevel
    {
        get
        {
            return globalRewardVideoMinLevel;
        }
    }

    public int GlobalRewardVideoMaxTimes
    {
        get
        {
            return globalRewardVideoMaxTimes;
        }
    }

    public int GlobalInterstitialMinLevel
    {
        get
        {
            return globalInterstitialMinLevel;
        }
    }

    public int GlobalInterstitialMaxTimes
    {
        get
        {
            return globalInterstitialMaxTimes;
        }
    }

    /// <summary>
    /// Can drop below zero when the server lowers maxTimes under the count already played, e.g.
    /// maxTimes 5 with 7 plays gives -2; with the default cap of 9999 and 3 plays it gives 9996.
    /// </summary>
    public int GlobalRewardVideoRemainTimes
    {
        get
        {
            return GlobalRewardVideoMaxTimes - User.RewardVideoPlayTimes;
        }
    }

    public int GlobalInterstitialRemainTimes
    {
        get
        {
            return GlobalInterstitialMaxTimes - User.InterstitialPlayTimes;
        }
    }

    /// <summary>
    /// Read through GameManager on every access, so all counters used here belong to whichever
    /// UserModel GameManager currently holds.
    /// </summary>
    public UserModel User
    {
        get
        {
            return GameManager.Instance.User;
        }
    }



    /// <summary>
    /// Set just before an ad is handed to the SDK and cleared by the next resume, so that resume
    /// does not raise the game-awake interstitial.
    /// </summary>
    public bool BackFromAd
    {
        get
        {
            return backFromAd;
        }
    }

    /// <summary>
    /// True between a purchase-start event and the purchase-finished event; a resume during that
    /// time raises no interstitial.
    /// </summary>
    public bool IsPaying
    {
        get
        {
            return isPaying;
        }
    }

    /// <summary>
    /// Set when an interstitial is handed to the SDK and cleared in the interstitial close
    /// callback; while set, ShowAd refuses to start a second interstitial.
    /// </summary>
    public bool InterstitialAdIsShowing
    {
        get
        {
            return interstitialAdIsShowing;
        }
    }

    public static bool IsAdDataDebug = false;



    private bool hasGetConfig;

    /// <summary>
    /// Slot settings keyed by AdSlot. Start fills this with per-type defaults, and each successful
    /// server reply clears and rebuilds it, so slots absent from the reply get no entry and CanPlay
    /// then refuses them.
    /// </summary>
    private Dictionary<AdSlot, AdConfig> adConfigDic = new Dictionary<AdSlot, AdConfig>();

    /// <summary>
    /// 全局总次数控制
    /// </summary>
    private int globalRewardVideoMinLevel;
    /// <summary>
    /// Global caps used before any reply arrives: unlock level 0 and 9999 plays for each ad type,
    /// counted against totals that OnNewDayStart resets. A reply's global section overwrites them
    /// and keeps the current value for any missing key.
    /// </summary>
    private int globalRewardVideoMaxTimes = 9999;
    private int globalInterstitialMinLevel;
    private int globalInterstitialMaxTimes = 9999;

    private bool backFromAd = false;
    private bool isPaying = false;
    private bool interstitialAdIsShowing = false;

    /// <summary>
    /// Process-wide guard, so the SDK init calls run once even if InitADSDK is reached from several
    /// places or instances.
    /// </summary>
    private static bool _ADInited = false;

    /// <summary>
    /// Initialises the SDK before adding the AdSDK component to this GameObject.
    /// </summary>
    public void Init()
    {
        InitADSDK();

        gameObject.AddComponent<AdSDK>();
    }

    /// <summary>
    /// Static so it can run without an instance; the flag is set before the SDK calls, so any later
    /// call returns at once.
    /// </summary>
    public static void InitADSDK()
    {
        if (!_ADInited)
        {
            // 多方广告平台接入
            _ADInited = true;
            AdSDK.initPolyAdSDK();
            AdSDK.setManifestPackageName("com.tastytreats.fruitmatch.casual");
        }
    }

    /// <summary>
    /// Defaults are installed before the requests start, so CanPlay has a config for each slot
    /// while the replies are pending. Two configs are fetched: the coroutine fills adConfigDic and
    /// the global caps, and the game-server request fills the CommonConfig interstitial settings.
    /// </summary>
    private void Start()
    {
        // Event names are the enum member names; OnDestroy unregisters the same name and handler
        // pairs.
        EventManager.RegisterEvent<AdEntry>(TTEvent.OnAdShow.ToString(), OnAdShow);
        EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.RegisterEvent(TTEvent.OnPurchaseStart.ToString(), OnPurchaseStart);
        EventManager.RegisterEvent<SolreTraResult>(SolreTraEvent.OnSolreTraFinishedWithoutVerify.ToString(), OnPurchaseFinished);
        EventManager.RegisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), OnEnterMap);
        EventManager.RegisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);

        // The SDK callbacks are static events, so these handlers stay attached after this object
        // is destroyed unless OnDestroy removes them.
        AdSDK.AvidlyInterstitialDidClickCallback += InterstitialDidClickCallback;
        AdSDK.AvidlyInterstitialDidShowCallback += InterstitialDidShowCallback;
        AdSDK.AvidlyInterstitialDidCloseCallback += InterstitialDidCloseCallback;

        AdSDK.AvidlyRewardDidClickCallback += RewardDidClickCallback;
        AdSDK.AvidlyRewardDidOpenCallback += RewardDidOpenCallback;
        AdSDK.AvidlyRewardDidGivenCallback += RewardDidGivenCallback;
        AdSDK.AvidlyRewardDidAbandonCallback += RewardDidAbandonCallback;
        AdSDK.AvidlyRewardDidCloseCallback += RewardDidCloseCallback;

        InitAvidlyAdConfig();

        StartCoroutine(RequestAvidlyAdConfig());
        GameServerHelper.Instance.RequestAdConfig(RequestAdConfigCallback);
    }

    private void OnDestroy()
    {
        EventManager.UnregisterEvent<AdEntry>(TTEvent.OnAdShow.ToString(), OnAdShow);
        EventManager.UnregisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.UnregisterEvent(TTEvent.OnPurchaseStart.ToString(), OnPurchaseStart);
        EventManager.UnregisterEvent<SolreTraResult>(SolreTraEvent.OnSolreTraFinishedWithoutVerify.ToString(), OnPurchaseFinished);
        EventManager.UnregisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), OnEnterMap);
        EventManager.UnregisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);

        AdSDK.AvidlyInterstitialDidClickCallback -= InterstitialDidClickCallback;
        AdSDK.AvidlyInterstitialDidShowCallback -= InterstitialDidShowCallback;
        AdSDK.AvidlyInterstitialDidCloseCallback -= InterstitialDidCloseCallback;

        AdSDK.AvidlyRewardDidClickCallback -= RewardDidClickCallback;
        AdSDK.AvidlyRewardDidOpenCallback -= RewardDidOpenCallback;
        AdSDK.AvidlyRewardDidGivenCallback -= RewardDidGivenCallback;
        AdSDK.AvidlyRewardDidAbandonCallback -= RewardDidAbandonCallback;
        AdSDK.AvidlyRewardDidCloseCallback -= RewardDidCloseCallback;
    }

    /// <summary>
    /// Forwards each level start to AdData.AddLevelInterval, which maintains the per-slot counter
    /// that the level-interval rule in CanPlay reads.
    /// </summary>
    private void OnLevelStart()
    {
        User.AdData.AddLevelInterval();
    }

    private void InitAvidlyAdConfig()
    {
        // Gives every slot a default AdConfig of the slot's own ad type before the remote config
        // arrives, so CanPlay finds an entry and applies the defaults instead of refusing with NoMTConfig.
        adConfigDic.Clear();

        string[] slotArr = Enum.GetNames(typeof(AdSlot));
        for (int i = 0; i < slotArr.Length; i++)
        {
            string slotStr = slotArr[i];
            if (slotStr == "game_pass")  slotStr = "pass";   // 局内过关插屏广告的配置字段用的pass

            AdConfig adConfig = new AdConfig();

            // The slot is added only when DataUtil.GetEnum resolves the name. Its AdType comes
            // from GetAdType, the same fixed mapping ShowAd uses.
            object adSlotObj = DataUtil.GetEnum(typeof(AdSlot), slotArr[i], true);
            if (adSlotObj != null)
            {
                AdSlot adSlot = (AdSlot)adSlotObj;
                adConfig.AdType = GetAdType(adSlot);
                adConfigDic.Add(adSlot, adConfig);
            }
        }
    }

    /// <summary>
    /// 请求后台广告配置
    /// </summary>
    /// <returns></returns>
    private IEnumerator RequestAvidlyAdConfig()
    {
        // Cleared first, so a reply that fails to parse leads to another attempt even after an
        // earlier success.
        hasGetConfig = false;

        WWWForm form = new WWWForm();

        // The request identifies the app and device: bundle id, a fixed android platform, the
        // Android bundle version and the tracking user id, with null sent as an empty string.
        string bundleID = Application.bundleIdentifier;
        form.AddField("packageName", bundleID);

        string platform = "android";
        form.AddField("platform", platform);

        string appVersion = PlayerSettingsConfig.BundleVersion_Android;
        form.AddField("gameVersion", appVersion);

        string deviceNumber = Evtelor.GetUserId();
        if (deviceNumber == null) deviceNumber = string.Empty;
        form.AddField("staToken", deviceNumber);

        // User fields are sent only when GameManager already holds a user; completeTask is 1 when
        // the user's current tutorial step has been passed.
        if (User != null)
        {
            form.AddField("deviceNumber", User.devId);
            form.AddField("gameAccountId", User.uid);
            form.AddField("completeTask", User.IsTutorPassed(User.TutorIndex) ? 1 : 0);
        }

        // A WWW built with a form sends a POST, and yielding it suspends the coroutine until the
        // reply or an error arrives.
        WWW www = new WWW(URL, form);
        yield return www;

        // Only a reply with no transport error and a non-empty body is parsed; anything else
        // leaves HasGetConfig false.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            DebugEx.Log(TAG, "原始参数\n" + www.text, COLOR);
            DeserializeAvidlyAdConfig(www.text);
        }

        // A failed transfer, a bad status or a missing data object all lead here. The retry starts
        // a fresh coroutine after five seconds, so this one ends instead of looping.
        if (!HasGetConfig)
        {
            yield return new WaitForSeconds(5);
            StartCoroutine(RequestAvidlyAdConfig());
        }
    }

    /// <summary>
    /// 后台响应参数解析 格式：JSON
    /// </summary>
    private void DeserializeAvidlyAdConfig(string jsonString)
    {
        // Parses in three levels. The envelope must have status 200, message success and a data
        // object; the optional global section updates the caps; each slot section becomes an
        // AdConfig. A missing global section keeps the caps as they were.
        MTJSONObject json = MTJSON.Deserialize(jsonString, true);
        if (json != null)
        {
            int status = json.GetInt("status");
            string message = json.GetString("message");
            MTJSONObject data = json["data"];
            if (status == 200 && message == "success"/*请求成功*/ && data != null)
            {
                // Set as soon as the envelope is valid, before the global and slot sections are
                // read.
                hasGetConfig = true;

                MTJSONObject globalJson = data["global"];
                if (globalJson != null)
                {
                    MTJSONObject globalInterstitialJson = globalJson["interstitial"];
                    if (globalInterstitialJson != null)
                    {
                        // The current cap is the fallback, so a reply without minLevel or maxTimes
                        // keeps the earlier value, e.g. 9999 before any reply.
                        globalInterstitialMinLevel = globalInterstitialJson.GetInt("minLevel", GlobalInterstitialMinLevel);
                        globalInterstitialMaxTimes = globalInterstitialJson.GetInt("maxTimes", GlobalInterstitialMaxTimes);
                        DebugEx.Log(TAG, string.Format("总控：插屏广告解锁关卡 {0} ,插屏广告最大次数 {1}", GlobalInterstitialMinLevel, GlobalInterstitialMaxTimes), COLOR, true);
                    }
                    MTJSONObject globalRewardVideoJson = globalJson["rewardVideo"];
                    if (globalRewardVideoJson != null)
                    {
                        globalRewardVideoMinLevel = globalRewardVideoJson.GetInt("minLevel", GlobalRewardVideoMinLevel);
                        globalRewardVideoMaxTimes = globalRewardVideoJson.GetInt("maxTimes", GlobalRewardVideoMaxTimes);
                        DebugEx.Log(TAG, string.Format("总控：激励视频解锁关卡 {0} ,激励视频最大次数 {1}", GlobalRewardVideoMinLevel, GlobalRewardVideoMaxTimes), COLOR, true);
                    }
                }
                else
                {
                    DebugEx.Log(TAG, "global config == null", COLOR, true);
                }

                // From here the start-up defaults are gone, and only slots whose section exists in
                // data get an entry.
                adConfigDic.Clear();

                string[] slotArr = Enum.GetNames(typeof(AdSlot));
                for (int i = 0; i < slotArr.Length; i++)
                {
                    string slotStr = slotArr[i];
                    // Only the JSON key changes; slotArr[i] is still used for the enum lookup
                    // below, so game_pass resolves to its own slot.
                    if (slotStr == "game_pass")   // 局内过关插屏广告的配置字段用的pass
                    {
                        slotStr = "pass";
                    }

                    MTJSONObject slotJson = data[slotStr];
                    if (slotJson != null)
                    {
                        // Every field falls back to the fresh AdConfig's own default when its key
                        // is missing. open is read as an int and only 1 counts as open, e.g. 2
                        // gives false. type is parsed by Enum.Parse, which is case-sensitive here
                        // and throws for a name that is not an AdType member.
                        AdConfig adConfig = new AdConfig();
                        adConfig.Open = slotJson.GetInt("open", adConfig.Open ? 1 : 0) == 1 ? true : false;
                        adConfig.AdType = (AdType)Enum.Parse(typeof(AdType), slotJson.GetString("type", adConfig.AdType.ToString()));
                        adConfig.Ttl = slotJson.GetLong("ttl", adConfig.Ttl);
                        adConfig.Desc = slotJson.GetString("desc", adConfig.Desc);
                        adConfig.MinLevel = slotJson.GetInt("minLevel", adConfig.MinLevel);
                        adConfig.MaxTimes = slotJson.GetInt("maxTimes", adConfig.MaxTimes);
                        adConfig.LevelInterval = slotJson.GetInt("levelInterval", adConfig.LevelInterval);
                        adConfig.Diamonds = slotJson.GetInt("diamonds", adConfig.Diamonds);
                        adConfig.AdProbability = slotJson.GetInt("adProbability", adConfig.AdProbability);
                        adConfig.Steps = slotJson.GetInt("steps", adConfig.Steps);
                        adConfig.DownloadPromptProbability = slotJson.GetInt("downloadPromptProbability", adConfig.DownloadPromptProbability);
                        adConfig.IsClickMandatory = slotJson.GetInt("isClickMandatory", adConfig.IsClickMandatory);
                        adConfig.AddType = slotJson.GetInt("addType", adConfig.AddType);
                        adConfig.Lives = slotJson.GetInt("lives", adConfig.Lives);
                        adConfig.UnlimitedLifeValidSeconds = slotJson.GetInt("unlimitedLifeValidSeconds", adConfig.UnlimitedLifeValidSeconds);
                        adConfig.FreeTry = slotJson.GetInt("freeTry", adConfig.FreeTry);
                        adConfig.DailyTry = slotJson.GetInt("dailyTry", adConfig.DailyTry);
                        adConfig.RewardTry = slotJson.GetInt("rewardTry", adConfig.RewardTry);
                        adConfig.FreeDice = slotJson.GetInt("freeDice", adConfig.FreeDice);
                        adConfig.RewardDice = slotJson.GetInt("rewardDice", adConfig.RewardDice);
                        adConfig.AdOnlyProbability = slotJson.GetInt("adOnlyProbability", adConfig.AdOnlyProbability);
                        adConfig.DiamondOnlyProbability = slotJson.GetInt("diamondOnlyProbability", adConfig.DiamondOnlyProbability);
                        adConfig.DiamondAndAdProbability = slotJson.GetInt("diamondAndAdProbability", adConfig.DiamondAndAdProbability);

                        adConfig.Delay = slotJson.GetInt("delay", adConfig.Delay);

                        // The enum name is resolved, not the JSON key, so the section read from
                        // pass is stored under AdSlot.game_pass.
                        object adSlotObj = DataUtil.GetEnum(typeof(AdSlot), slotArr[i], true);
                        if (adSlotObj != null)
                        {
                            AdSlot adSlot = (AdSlot)adSlotObj;
                            adConfigDic.Add(adSlot, adConfig);

                            // Builds one log line per slot and appends only the fields that apply
                            // to that slot.
                            string str = string.Format("子配置： {0}({1}) ,广告类型： {2} ,开启状态： {3} ,CD： {4} ,解锁关卡： {5} ,最大次数： {6}",
                            adConfig.Desc, slotArr[i], adConfig.AdType, adConfig.Open, adConfig.Ttl, adConfig.MinLevel, adConfig.MaxTimes);

                            if (adSlot == AdSlot.map || adSlot == AdSlot.level)
                            {
                                str += string.Format(" ,奖励的钻石个数：{0}", adConfig.Diamonds);
                            }
                            if (adSlot == AdSlot.level)
                            {
                                str += string.Format(" ,玩家点击图标按钮后直接弹出激励视频的概率，默认50%：{0}", adConfig.AdProbability);
                                str += string.Format(" ,关内第几步出现广告入口：{0}", adConfig.Steps);
                                str += string.Format(" ,广告入口出现的间隔关卡数：{0}", adConfig.LevelInterval);
                            }
                            if (adSlot == AdSlot.addStep)
                            {
                                str += string.Format(" ,出现下载提示的概率：{0}", adConfig.DownloadPromptProbability);
                                str += string.Format(" ,是否强制玩家点击给奖励，1表示强制，0表示不强制：{0}", adConfig.IsClickMandatory);
                            }
                            if (adSlot == AdSlot.storeReward)
                            {
                                str += string.Format(" ,体力恢复，1表示恢复N点，2表示体力补满，3表示无限体力：{0}", adConfig.AddType);
                                str += string.Format(" ,奖励体力个数（仅当addtype为1时，使用该参数）：{0}", adConfig.Lives);
                                str += string.Format(" ,无限体力有效时间（仅当addtype为3时，使用该参数）：{0}", adConfig.UnlimitedLifeValidSeconds);
                            }
                            if (adSlot == AdSlot.weekCompetition)
                            {
                                str += string.Format(" ,周赛开始赠送免费次数：{0}", adConfig.FreeTry);
                                str += string.Format(" ,周赛每日赠送免费次数：{0}", adConfig.DailyTry);
                                str += string.Format(" ,激励视频周赛奖励次数 ：{0}", adConfig.RewardTry);
                            }
                            if (adSlot == AdSlot.rewardVideoGetDice)
                            {
                                str += string.Format(" ,免费获取骰子个数：{0}", adConfig.FreeDice);
                                str += string.Format(" ,激励视频奖励骰子个数：{0}", adConfig.RewardDice);
                            }
                            if (adSlot == AdSlot.mapDiamond)
                            {
                                str += string.Format(" ,只出广告的概率：{0}", adConfig.AdOnlyProbability);
                                str += string.Format(" ,只出钻石的概率：{0}", adConfig.DiamondOnlyProbability);
                                str += string.Format(" ,钻石和广告同时出现的概率：{0}", adConfig.DiamondAndAdProbability);
                            }
                            if (adSlot == AdSlot.win)
                            {
                                str += string.Format(" ,胜利界面广告展示延时（毫秒）：{0}", adConfig.Delay);
                            }

                            DebugEx.Log(TAG, str, COLOR, true);
                            DebugEx.Log(TAG, slotJson.ToString(), COLOR);
                        }
                    }
                    else
                    {
                        DebugEx.Log(TAG, string.Format("data[{0}] == null", slotStr), COLOR, true);
                    }
                }

                DebugEx.Log(TAG, "解析参数\n" + StringUtil.DicToString(adConfigDic), COLOR);
            }
            else
            {
                DebugEx.Log(TAG, "status != 200 OR message != success OR data == null", COLOR, true);
            }
        }
        else
        {
            DebugEx.Log(TAG, "json = null", COLOR, true);
        }
    }

    /// <summary>
    /// Handles the game-server reply; a ret other than 0 or a null body leaves CommonConfig
    /// untouched. Each interstitial key falls back to the current CommonConfig value, so keys
    /// absent from the reply keep their earlier values. This runs at Start and on every map entry.
    /// </summary>
    private void RequestAdConfigCallback(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        if (ret != 0 || res == null)
        {
            DebugEx.Log(TAG, "ret != 0 OR res == null", COLOR, true);
            return;
        }

        MTJSONObject configJson = res.Get("config");
        if (configJson != null)
        {
            MTJSONObject interstitialAdJson = configJson.Get("interstitialAd");
            if (interstitialAdJson != null)
            {
                CommonConfig.interstitialAdEnable = interstitialAdJson.GetBool("enable", CommonConfig.interstitialAdEnable);
                CommonConfig.interstitialAdWinType = interstitialAdJson.GetInt("winType", CommonConfig.interstitialAdWinType);
                CommonConfig.interstitialAdWinTime = interstitialAdJson.GetFloat("winTime", CommonConfig.interstitialAdWinTime);
                CommonConfig.interstitialAdInLevelTime = interstitialAdJson.GetFloat("inLevelTime", CommonConfig.interstitialAdInLevelTime);
                CommonConfig.interstitialAdMinLevel = interstitialAdJson.GetInt("minUnlockLevel", CommonConfig.interstitialAdMinLevel);
                CommonConfig.isInterstitialAdOpen_gameAwake = interstitialAdJson.GetBool("gameAwakeEntry", CommonConfig.isInterstitialAdOpen_gameAwake);
                CommonConfig.isInterstitialAdOpen_game_pass = interstitialAdJson.GetBool("gamePassEntry", CommonConfig.isInterstitialAdOpen_game_pass);
                CommonConfig.isInterstitialAdOpen_interstitialLevelFail = interstitialAdJson.GetBool("levelFailEntry", CommonConfig.isInterstitialAdOpen_interstitialLevelFail);
                CommonConfig.isInterstitialAdOpen_levelStop = interstitialAdJson.GetBool("levelPauseEntry", CommonConfig.isInterstitialAdOpen_levelStop);
                CommonConfig.isInterstitialAdOpne_interstitialInLevel = interstitialAdJson.GetBool("inLevelEntry", CommonConfig.isInterstitialAdOpne_interstitialInLevel);
                CommonConfig.isInterstitialAdOpen_activity = interstitialAdJson.GetBool("activityLevelEntry", CommonConfig.isInterstitialAdOpen_activity);
                CommonConfig.isInterstitialAd_checkHasPaid = interstitialAdJson.GetBool("isToCheckPaid", CommonConfig.isInterstitialAd_checkHasPaid);

                DebugEx.Log(TAG, "更新插屏广告配置\n" + interstitialAdJson.ToString(), COLOR);
            }
            else
            {
                DebugEx.Log(TAG, "interstitialAdJson == null", COLOR, true);
            }
        }
        else
        {
            DebugEx.Log(TAG, "configJson == null", COLOR, true);
        }

        DebugEx.Log(TAG, "更新后台广告配置完毕", COLOR);
    }

    /// <summary>
    /// 每日首次登录时重置广告次数
    /// </summary>
	private void OnNewDayStart()
    {
        // Resets the global and per-slot counts, so the count limits in CanPlay start again from
        // zero; LevelPassAdPlayCount is reset with them.
        User.InterstitialPlayTimes = 0;
        User.RewardVideoPlayTimes = 0;
        User.AdData.Reset();
        User.LevelPassAdPlayCount = 0;

        DebugEx.Log(TAG, "重置广告参数", COLOR, true);
    }

    /// <summary>
    /// Unity calls this with false when the app resumes. The branches exclude each other: a return
    /// from an ad only clears backFromAd, a pending purchase does nothing, and only a plain return
    /// in the map or level scene raises the game-awake interstitial event.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause)  // pause == false -> resume
        {
            if (!BackFromAd && !IsPaying)
            {
                if (GameManager.Instance.isMapScene() || GameManager.Instance.isLevelScene())
                {
                    // Only Open is checked here. The event goes through OnAdShow to ShowAdEx,
                    // where CanPlay applies the remaining limits. A slot with no entry yields a
                    // fresh default AdConfig, so Open is then that default.
                    AdConfig gameAwakeConfig = AdManager.Instance.GetAdConfig(AdSlot.gameAwake);
                    if (gameAwakeConfig.Open)
                    {
                        EventManager.ExecuteEvent(TTEvent.OnAdShow.ToString(), AdEntry.interstitialAd_GameAwake);

                        DebugEx.Log(TAG, "后台切回，触发后台切回插屏广告展示事件", COLOR, true);
                    }
                }
                else
                {
                    DebugEx.Log(TAG, "后台切回，非地图和关卡场景不展示插屏", COLOR, true);
                }
            }
            else if (BackFromAd)
            {
                DebugEx.Log(TAG, "广告回来", COLOR, true);
                backFromAd = false;
            }
            else if (IsPaying)
            {
                DebugEx.Log(TAG, "正在支付中", COLOR, true);
            }
        }
    }

    private void OnPurchaseStart()
    {
        isPaying = true;
    }

    /// <summary>
    /// 购买成功之后重新拉取一下配置
    /// </summary>
    private void OnPurchaseFinished(SolreTraResult e)
    {
        // Cleared for any result. Only Succ starts another config fetch, which clears HasGetConfig
        // until the new reply is parsed.
        isPaying = false;

        if (e == SolreTraResult.Succ)
        {
            StartCoroutine(RequestAvidlyAdConfig());
        }
    }

    /// <summary>
    /// 进入地图拉取广告后台配置
    /// </summary>
    /// <param name="result">是否通关上一关</param>
    /// <param name="isTutor">是否需要检测新手引导</param>
    private void OnEnterMap(bool result, bool isTutor)
    {
        // Both parameters are ignored; each map entry only refreshes CommonConfig through
        // RequestAdConfigCallback.
        GameServerHelper.Instance.RequestAdConfig(RequestAdConfigCallback);
    }

    /// <summary>
    /// 广告点位调用展示接口
    /// </summary>
    private void OnAdShow(AdEntry adEntry)
    {
        // Every event-driven show goes through ShowAdEx and therefore through CanPlay.
        ShowAdEx(adEntry);
    }

    /// <summary>
    /// 展示广告
    /// </summary>
    public bool ShowAd(AdEntry adEntry)
    {
        // Skips CanPlay entirely, so callers that need the limits applied must call CanPlay first
        // or use ShowAdEx.
        AdSlot adSlot = AdEntry2AdSlot(adEntry);
        return ShowAd(adSlot, adEntry);
    }

    /// <summary>
    /// 展示广告
    /// </summary>
    private bool ShowAd(AdSlot adSlot, AdEntry adEntry)
    {
        // The SDK call is chosen from GetAdType's fixed mapping, not from the AdType in the slot's
        // config. The slot name is the placement id that the callbacks parse back into an AdSlot.
        AdType adType = GetAdType(adSlot);
        switch (adType)
        {
            case AdType.rewardVideo:

                if (AdSDK.isRewardReady())
                {
                    // Set before the SDK call, so the next resume is treated as a return from the
                    // ad.
                    backFromAd = true;

                    AdSDK.showRewardAd(adSlot.ToString());
                }
                else
                {
                    DebugEx.Log(TAG, "SDK：激励视频载入未就绪 PolyADSDK.isRewardReady() == false", COLOR);
                }
                break;

            case AdType.interstitial:
                // Interstitial readiness is checked per placement, while rewarded-video readiness
                // takes no placement.
                if (AdSDK.isInterstitialReady(adSlot.ToString()))
                {
                    // A second interstitial request while one is showing is dropped with a log
                    // line.
                    if (!InterstitialAdIsShowing)
                    {
                        backFromAd = true;
                        interstitialAdIsShowing = true;
                        AdSDK.showIntersitialAd(adSlot.ToString());

                        // Begin-play tracking is sent only for interstitials; the rewarded branch
                        // sends none here.
                        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, adEntry, 0, 0, TrackAdsLoseCause.None);

                        // Only these slots send an AdTrack event; game_pass and any other
                        // interstitial slot send none.
                        if (adSlot == AdSlot.win)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.VictoryForward);
                        }
                        else if (adSlot == AdSlot.levelStop)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.LevelStop);
                        }
                        else if (adSlot == AdSlot.gameAwake)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.GameAwake);
                        }
                        else if (adSlot == AdSlot.interstitialLevelFail)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.LevelFailBack);
                        }
                        else if (adSlot == AdSlot.interstitialInLevel)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.InLevel);
                        }
                        else if (adSlot == AdSlot.mapDiamond)
                        {
                            GameManager.Instance.EvtelorHelper.AdTrack(EHolaAdType.SpinRunning);
                        }
                    }
                    else
                    {
                        DebugEx.Log(TAG, "当前有正在展示的插屏", COLOR);
                    }
                }
                else
                {
                    DebugEx.Log(TAG, "SDK：插屏广告载入未就绪 PolyADSDK.isInterstitialReady() == false", COLOR);
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// 展示广告，判断达到条件后展示 
    /// </summary>
    public bool ShowAdEx(AdEntry adEntry)
    {
        AdSlot adSlot = AdEntry2AdSlot(adEntry);
        return ShowAdEx(adSlot, adEntry);
    }

    /// <summary>
    /// 展示广告，判断达到条件后展示
    /// </summary>
    private bool ShowAdEx(AdSlot adSlot, AdEntry adEntry)
    {
        // Returns whether CanPlay allowed the show, not whether the SDK displayed an ad.
        if (CanPlay(adSlot, adEntry))
        {
            ShowAd(adSlot, adEntry);

            return true;
        }

        return false;
    }


    /// <summary>
    /// 判断是否可以展示广告
    /// </summary>
    public bool CanPlay(AdEntry adEntry)
    {
        AdSlot adSlot = AdEntry2AdSlot(adEntry);
        return CanPlay(adSlot, adEntry);
    }

    /// <summary>
    /// 判断是否可以展示广告
    /// </summary>
    private bool CanPlay(AdSlot adSlot, AdEntry entry)
    {
        // Reads the player's stored count, last show time and level-interval counter for the slot
        // and passes them to the full check.
        AdDataElementModel adData = User.AdData.GetAdElementData(adSlot);
        return CanPlay(adSlot, adData.AdPlayTimes, adData.LastShowTime, adData.AdShowLevelInterval, entry);
    }

    /// <summary>
    /// 判断是否可以展示广告
    /// </summary>
    private bool CanPlay(AdSlot adSlot, int hasPlayCount, long lastPlayTime, int levelIntervalCount, AdEntry entry)
    {
        // Checks run in a fixed order: config entry and SDK readiness, the NeedCheck bypass, the
        // global level and count for the ad type, then the slot's open flag, min level, cooldown,
        // max count and level interval. The first failure returns false after a TryShowButLose
        // tracking event naming the cause, except the level-interval rule, which only logs.
        AdConfig adConfig = null;

        if (adConfigDic.TryGetValue(adSlot, out adConfig))
        {
            // Readiness uses the config's AdType, which after a server reply comes from its type
            // field.
            if (adConfig.AdType == AdType.rewardVideo)
            {
                if (!AdSDK.isRewardReady())
                {
                    Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.NotReady);

                    DebugEx.Log(TAG, "SDK：激励视频载入未就绪 PolyADSDK.isRewardReady() == false", COLOR);
                    return false;
                }
            }
            else if (adConfig.AdType == AdType.interstitial)
            {
                if (!AdSDK.isInterstitialReady(adSlot.ToString()))
                {
                    Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.NotReady);

                    DebugEx.Log(TAG, "SDK：插屏广告载入未就绪 PolyADSDK.isInterstitialReady() == false", COLOR);
                    return false;
                }
            }
        }
        else
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.NoMTConfig);

            DebugEx.Log(TAG, "获取广告参数失败 adConfigDic.TryGetValue() == false", COLOR);
            return false;
        }

        if (!NeedCheck)
        {
            DebugEx.Log(TAG, "无需检测可直接展示广告 NeedCheck == false", COLOR);
            return true;
        }

        if (adConfig.AdType == AdType.rewardVideo)
        {
            // CurrMaxLevel is compared with the global unlock level, e.g. a max level of 4 against
            // a minLevel of 5 refuses.
            if (User.CurrMaxLevel < GlobalRewardVideoMinLevel)
            {
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.AVDLevelNotEnough);

                DebugEx.Log(TAG, "云控：未达到云控总控激励视频广告解锁关卡", COLOR);
                return false;
            }
            if (User.RewardVideoPlayTimes >= GlobalRewardVideoMaxTimes)
            {
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.GlobalCountEnough);

                DebugEx.Log(TAG, "云控：超过云控总控激励视频广告最大展示次数", COLOR);
                return false;
            }
        }
        else if (adConfig.AdType == AdType.interstitial)
        {
            if (User.CurrMaxLevel < GlobalInterstitialMinLevel)
            {
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.AVDLevelNotEnough);

                DebugEx.Log(TAG, "云控：未达到云控总控插屏广告解锁关卡", COLOR);
                return false;
            }
            if (User.InterstitialPlayTimes >= GlobalInterstitialMaxTimes)
            {
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.GlobalCountEnough);

                DebugEx.Log(TAG, "云控：超过云控总控插屏广告最大展示次数", COLOR);
                return false;
            }
        }

        if (!adConfig.Open)
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.AVDNotOpen);

            DebugEx.Log(TAG, string.Format("云控：广告位 {0} 未开启", adSlot), COLOR);
            return false;
        }
        if (User.CurrMaxLevel < adConfig.MinLevel)
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.AVDLevelNotEnough);

            DebugEx.Log(TAG, string.Format("云控：广告位 {0} 未达到解锁关卡", adSlot), COLOR);
            return false;
        }
        // Cooldown in seconds: with lastPlayTime 1000 and Ttl 300, a check at 1200 refuses because
        // 1300 > 1200, while a check at 1300 passes.
        if (lastPlayTime + adConfig.Ttl > TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds))
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.Countdown);

            DebugEx.Log(TAG, string.Format("云控：广告位 {0} 处于冷却状态中", adSlot), COLOR);
            return false;
        }
        // Per-slot count against MaxTimes, e.g. 3 plays with MaxTimes 3 refuses.
        if (hasPlayCount >= adConfig.MaxTimes)
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.TryShowButLose, entry, 0, 0, TrackAdsLoseCause.CountEnough);

            DebugEx.Log(TAG, string.Format("云控：广告位 {0} 超过最大展示次数", adSlot), COLOR);
            return false;
        }
        // A LevelInterval of 0 turns this rule off. Otherwise the slot stays blocked while the
        // stored counter is above zero; the close and reward callbacks set that counter to
        // LevelInterval after a show.
        if (adConfig.LevelInterval != 0 && levelIntervalCount > 0)
        {
            DebugEx.Log(TAG, string.Format("云控：广告位 {0} 未达到关卡间隔设置的次数", adSlot), COLOR);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fixed slot-to-type mapping used for the start-up defaults and by ShowAd. Slots not listed,
    /// such as win, fall to default, which logs and treats them as interstitials.
    /// </summary>
    private AdType GetAdType(AdSlot adSlot)
    {
        switch (adSlot)
        {
            case AdSlot.dailyBonusReward:
            case AdSlot.storeReward:
            case AdSlot.level_fail:
            case AdSlot.weekCompetition:
            case AdSlot.map:
            case AdSlot.level:
            case AdSlot.addStep:
            case AdSlot.rewardVideoWCPFail:
            case AdSlot.addEquipment://装备补充体力
            case AdSlot.rewardVideoGetDice:
                return AdType.rewardVideo;
            case AdSlot.game_pass:
            case AdSlot.levelStop:
            case AdSlot.gameAwake:
            case AdSlot.interstitialLevelFail:
            case AdSlot.interstitialInLevel:
            case AdSlot.mapDiamond:
                return AdType.interstitial;
            default:
                DebugEx.Log(TAG, string.Format("获取广告类型时，存在非法广告位 {0}", adSlot.ToString()), COLOR, true);
                return AdType.interstitial;
        }
    }

    /// <summary>
    /// A slot without an entry gets a fresh default AdConfig, which is returned but not stored in
    /// adConfigDic.
    /// </summary>
    public AdConfig GetAdConfig(AdSlot adSlot)
    {
        AdConfig config = new AdConfig();
        if (!adConfigDic.TryGetValue(adSlot, out config))
        {
            config = new AdConfig();
        }
        return config;
    }

    /// <summary>
    /// 广告入口 -> 广告位 （一个广告入口只绑定一个广告位，一个广告位可以绑定多个广告入口）
    /// </summary>
    public AdSlot AdEntry2AdSlot(AdEntry adEntry)
    {
        // Several entries share one slot and therefore share its config, counters and cooldown,
        // e.g. all the FreeGift airplane and icon entries count against map. Unknown entries log
        // and fall back to game_pass.
        switch (adEntry)
        {
            case AdEntry.rewardVideoAd_DailyBonus:
                return AdSlot.dailyBonusReward;
            case AdEntry.rewardVideoAd_GetEnergy:
                return AdSlot.storeReward;
            case AdEntry.rewardVideoAd_WeekRace_GetChance:
                return AdSlot.weekCompetition;
            case AdEntry.rewardVideoAd_LevelFail_GetStartProp:
                return AdSlot.level_fail;
            case AdEntry.rewardVideoAd_LuckWheel:
                return AdSlot.addStep;
            case AdEntry.rewardVideoAd_FreeGift_Airplane:
            case AdEntry.rewardVideoAd_FreeGift_Icon:
                return AdSlot.map;
            case AdEntry.rewardVideoAd_FreeGift_Level:
                return AdSlot.level;
            case AdEntry.interstitialAd_LevelPass_ShowInLevel:
            case AdEntry.interstitialAd_LevelPass_ShowInMap:
                return AdSlot.game_pass;
            case AdEntry.interstitialAd_LevelStop:
                return AdSlot.levelStop;
            case AdEntry.interstitialAd_GameAwake:
                return AdSlot.gameAwake;
            case AdEntry.interstitialAd_LevelFail:
                return AdSlot.interstitialLevelFail;
            case AdEntry.interstitialAd_InLevel:
                return AdSlot.interstitialInLevel;
            case AdEntry.rewardVideoAd_WeekRace_GetAdd5Step:
                return AdSlot.rewardVideoWCPFail;
            case AdEntry.rewardVideoAd_FreeGift_Airplane_Watch:
                return AdSlot.map;
            case AdEntry.rewardVideoAd_FreeGift_Icon_Watch:
                return AdSlot.map;
            case AdEntry.rewardVideoAd_FreeGift_Airplane_Double:
                return AdSlot.map;
            case AdEntry.rewardVideoAd_FreeGift_Icon_Double:
                return AdSlot.map;
            case AdEntry.rewardVideoAd_FreeGift_Level_Watch:
                return AdSlot.level;
            case AdEntry.rewardVideoAd_FreeGift_Level_Double:
                return AdSlot.level;
            case AdEntry.rewardVideoAd_Monopoly_Energy:
                return AdSlot.rewardVideoGetDice;
            case AdEntry.interstitialAd_Spider_Energy:
                return AdSlot.mapDiamond;
            case AdEntry.rewardVideoAd_AddEquipment:
                return AdSlot.addEquipment;
            default:
                DebugEx.Log(TAG, string.Format("广告入口转广告位时，存在非法广告入口 {0} ，请检查", adEntry.ToString()), COLOR, true);
                return AdSlot.game_pass;
        }
    }

    /// <summary>
    /// Resolves a placement id to an AdSlot through DataUtil.GetEnum and compares it with slot; an
    /// id that resolves to no slot returns false.
    /// </summary>
    public static bool CheckPlaceIdMatch(string placeId, AdSlot slot)
    {
        object adSlotObj = DataUtil.GetEnum(typeof(AdSlot), placeId, false);
        if (adSlotObj == null)
        {
            DebugEx.Log(TAG, "adSlotObj == null", COLOR, true);
            return false;
        }
        AdSlot adSlot = (AdSlot)adSlotObj;

        return adSlot == slot;
    }

    /// <summary>
    /// Static helper that restarts a slot's level-interval counter from its configured
    /// LevelInterval, e.g. 3, which blocks that slot in CanPlay while the counter stays above zero.
    /// </summary>
    public static void ResetLevelInterval(AdSlot slot)
    {
        AdDataElementModel model = GameManager.Instance.User.AdData.GetAdElementData(slot);
        model.AdShowLevelInterval = AdManager.Instance.GetAdConfig(slot).LevelInterval;
    }

    private void InterstitialDidClickCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t插屏广告点击", COLOR, true);
    }

    /// <summary>
    /// Background music is stopped while the interstitial shows and resumed in the close callback.
    /// </summary>
    private void InterstitialDidShowCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t插屏广告展示", COLOR, true);
        SoundManager.Instance.StopBGMusic();
    }

    /// <summary>
    /// Clears the showing flag before parsing, so a placement id that matches no slot still allows
    /// later interstitials, though no counters are then updated. A matched slot gets one more play,
    /// a restarted interval counter and a show time in seconds, the unit the cooldown check uses,
    /// and the global interstitial count grows by one.
    /// </summary>
    private void InterstitialDidCloseCallback(string placeId, string msg)
    {
        interstitialAdIsShowing = false;

        DebugEx.Log(TAG, placeId + "\t插屏广告关闭", COLOR, true);
        SoundManager.Instance.ResumeBGMusic();

        object adSlotObj = DataUtil.GetEnum(typeof(AdSlot), placeId, false);
        if (adSlotObj == null)
        {
            DebugEx.Log(TAG, "adSlotObj == null", COLOR, true);
            return;
        }
        AdSlot adSlot = (AdSlot)adSlotObj;

        AdDataElementModel adData = User.AdData.GetAdElementData(adSlot);
        adData.AdPlayTimes++;
        adData.AdShowLevelInterval = GetAdConfig(adSlot).LevelInterval;
        adData.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);

        User.InterstitialPlayTimes++;
    }

    /// <summary>
    /// The rewarded click, open, abandon and close callbacks only log; none of them touches
    /// counters or flags.
    /// </summary>
    private void RewardDidClickCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t激励视频点击", COLOR, true);
    }

    private void RewardDidOpenCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t激励视频展示", COLOR, true);
    }

    /// <summary>
    /// Only restarts the slot's level-interval counter; the play counts and show time are not
    /// updated in this callback.
    /// </summary>
    private void RewardDidGivenCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t激励视频发奖", COLOR, true);

        object adSlotObj = DataUtil.GetEnum(typeof(AdSlot), placeId, false);
        if (adSlotObj == null)
        {
            DebugEx.Log(TAG, "adSlotObj == null", COLOR, true);
            return;
        }
        AdSlot adSlot = (AdSlot)adSlotObj;

        AdDataElementModel adData = User.AdData.GetAdElementData(adSlot);
        adData.AdShowLevelInterval = GetAdConfig(adSlot).LevelInterval;
    }

    private void RewardDidAbandonCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t激励视频不发奖", COLOR, true);
    }

    private void RewardDidCloseCallback(string placeId, string msg)
    {
        DebugEx.Log(TAG, placeId + "\t激励视频关闭", COLOR, true);
    }
}
