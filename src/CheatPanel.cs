using UnityEngine;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using QuabeRex.Actions;
using System.Collections;
using QuabeRex.Utils;

#region db
using QuabeRex;
#endregion

public class CheatPanel : PopupPanel
{
    [SerializeField]
    Transform bg;
    public InputField _inputField;
    public Text _userId;
    public Text _groupId;
	public Text _seedId;
    public Text clickActionLimitTime;
    public Text gameServerUrl;
    public Text levelInfoText;
    public Text commonText;
    public Text versonText;
    public Text timeText;
    public InputField userTimeText;
    public Button userTimeSetButton;
    public Button userTimeResetButton;
    float realTimeBeginPoint = -1;
    float userTimeBeginPoint = -1;
    int realtimeSeconds = -1;
    long userTimeSeconds = -1;
    
    Dictionary<string, MTJSONObject>.Enumerator langConfKeyEnum;

    const string CHANGE_AB_LOG_ENABLE = "AB日志：开";
    const string CHANGE_AB_LOG_DISABLE = "AB日志：关";

    public static bool isOutPutFile = false;

    string[] launchFun = new string[]
    {
        "Set Group ID",
        "Load Test Sounds",
        "Debug Sounds",
        "Debug Tutor",
        "Debug Energy",
        "Change Game Server",
        "Change Fade Anim Active",
        "Change jelly Anim Active",
        "Change Social Active",
        "Change Syncable",
        "Show Lang",
        "Check Tutor Images",
        "Reset User Data",
        "Random Border Hp",
        "Random Border Stable",
        "Random Border Off",
        "Lts Clean",
        "5 level Clean",
        "Throw Exception",
        "POOL_NUM=0",
        "清空本地下载资源",
        "清空免费礼物数据",
        "免费礼物时间为1分钟",
        "万圣节蜘蛛开关",
        CHANGE_AB_LOG_ENABLE,
        CHANGE_AB_LOG_DISABLE,
        OPEN_ADDATADEBUG,
        CLOSE_ADDATADEBUG
    };

    const string START_SIM = "自动跑关";
    const string STOP_SIM = "停止自动跑关";
    const string SPEED_UP = "SPEED_UP";
    const string SPEED_DOWN = "SPEED_DOWN";
    const string CHANGE_SYNCABLE = "Change Syncable";

    const string ADD_STRIPE = "+ Start Stripe";
    const string ADD_SQUARE = "+ Start Square";
    const string ADD_COLOR = "+ Start Color Bomb";
    const string MINUS_STRIPE = "- Start Stripe";
    const string MINUS_SQUARE = "- Start Square";
    const string MINUS_COLOR = "- Start Color Bomb";

    const string ADD_SPOON = "+ Spoon";
    const string ADD_CROSS = "+ Cross";
    const string ADD_COLOR_PROP = "+ Color Bomb";
    const string MINUS_SPOON = "- Spoon";
    const string MINUS_CROSS = "- Cross";
    const string MINUS_CORLOR_PROP = "- Color Bomb";
    const string SHOW_JAM_WIN = "Show jamming win";
    const string WIN_GAME = "win game";
    const string UNLOCK_LV = "Unlock Level";
    const string SET_TUTO = "Set Tutor Step";
    const string SET_GROUP = "Set Group ID";
    const string SHOW_TOY = "Show Toy";
    public static bool ShowToy = false;

    const string LOAD_TEST_SOUNDS = "Load Test Sounds";
    const string DEBUG_SOUNDS = "Debug Sounds";

    const string DEBUG_TUTOR = "Debug Tutor";

    const string DEBUG_ENERGY = "Debug Energy";
    const string DEBUG_SEED = "Set Seed";

    const string DEBUG_PARTICLE = "Debug Particle";
    const string DEBUG_PARTICLE_ON = "Particle ON";
    const string DEBUG_PARTICLE_OFF = "Particle OFF";

    const string FORCE_COLOR_SWAP = "Force Color Swap";

    const string SHOW_CELL_DIRECTION = "Show Directions";
    const string SHOW_MULTIDROP_INFO = "Show MultiDropInfo";
    const string PERFORMANCE_INFO = "Show PerformanceInfo";
    const string SET_USER_TIME = "Set User Time";
    const string GO_TO_ZONE = "Go to Zone";
    const string GO_TO_LEVEL = " Go to Level";
    const string EMAIL_TEST = "Email Test";
    const string INSTANCE_RANKREWARD = "五连关被踢";
    const string LTS_CLEAN = "Lts Clean";
    const string FiveLevel_CLEAN = "5 level Clean";
    const string SHOW_COORD = "CellsCoord";
    const string TEST_NOTI = "Notification_test";
    const string ADD_MSG = "Add Msg";
    const string THROW_EXCEPTION = "Throw Exception";
    const string UNLIMITED_REWARDVIDEO = "Unlimited Video";
    const string CHEAT_DAILY_BONUS = "Cheat Daily Bonus";
    const string NORMAL_DAILY_BONUS = "Normal Daily Bonus";
    const string OBJECTPOOL_NUM0 = "POOL_NUM=0";

    const string TASTYCIRCUS_OPEN = "打开马戏团";
    const string TASTYCIRCUS_CLOSE = "关闭马戏团";
    const string TASTYCIRCUS_NEWLEVEL = "马戏团过关";
    const string TASTYCIRCUS_NEWGROUP = "马戏团换组";
    const string TASTYCIRCUS_LIGHTON = "马戏团亮灯";
    const string TASTYCIRCUS_LIGHTOFF = "马戏团灭灯";
    const string TASTYCIRCUS_CHANGECOIN = "马戏团活动币";
    const string TASTYCIRCUS_CHANGETICKET = "马戏团挑战券";
    const string TASTYCIRCUS_RESETDATA = "清空马戏团数据";

    const string HALLOWEEN_OPEN = "打开万圣节";
    const string HALLOWEEN_CLOSE = "关闭万圣节";
    const string HALLOWEEN_NEWLEVEL = "万圣节过关";
    const string HALLOWEEN_PASS = "万圣节通关";
    const string HALLOWEEN_NEWGROUP = "万圣节换组";
    const string HALLOWEEN_LIGHTON = "万圣节亮灯";
    const string HALLOWEEN_LIGHTOFF = "万圣节灭灯";
    const string HALLOWEEN_CHANGECOIN = "万圣节活动币";
    const string HALLOWEEN_CHANGETICKET = "万圣节挑战券";
    const string HALLOWEEN_SPIDERINTERVAL = "重置钻石蜘蛛间隔";
    const string HALLOWEEN_SPIDERCASHCOUNT = "蜘蛛获得钻石数量";
    const string HALLOWEEN_SPIDERSWITCH = "万圣节蜘蛛开关";

    const string FiveLevelsZoneOpen = "打开新五连关";
    const string FiveLevelsZoneClose = "关闭新五连关";
    const string FiveLevelsZoneResetData = "新五连关重置数据";
    const string FiveLevelsZoneLevel = "新五连关过关到";
    const string FiveLevelsZoneReward = "新五连关获取奖励";

    const string EightLevelsZoneOpen = "打开新八连关";
    const string EightLevelsZoneClose = "关闭新八连关";
    const string EightLevelsZoneResetData = "新八连关重置数据";
    const string EightLevelsZoneLevel = "新八连关过关到_";

    const string CHRISTMAS_OPEN = "打开圣诞节";
    const string CHRISTMAS_CLOSE = "关闭圣诞节";
    const string CHRISTMAS_UNLOCK_LEVEL = "圣诞节解锁关卡";
    const string CHRISTMAS_LEVEL_SUCC = "圣诞节关卡胜利界面";
    const string CHRISTMAS_SET_ENERGY = "圣诞节门票";

    const string OPEN_BUY_DIAMOND_GET_ACTIVITY = "Open Buy Diamond Get Activity";
    const string CLOSE_BUY_DIAMOND_GET_ACTIVITY = "Close Buy Diamond Get Activity";

    const string WeekRace_JoinIn = "Join Week Race";
    const string WeekRace_GetRankList = "Get Week Race Rank List";
    const string WeekRace_SimRankData = "Simulation Rank Data";
    const string WeekRace_AddPlayTime = "Add Week Race Play Time";
    const string WeekRace_MinusPlayTime = "Minus Week Race Play Time";
    const string WeekRace_ResetUserData = "Reset Week Race User Data";
    const string WeekRace_UseAllChance = "Use All Chance";
    const string WeekRace_EnergyFull = "WeekRace EnergyFull";
    const string WeekRace_SendHighScore = "WeekRace SendHighScore";

    const string RESET_AD_DATA = "Reset ad data";
    const string ADD_AD_SHOW_TIME = "Add ad show time";
    const string OPEN_MAGIC_LAMP = "打开魔法神灯";
    const string CLOSE_MAGIC_LAMP = "关闭魔法神灯";
    const string OPEN_WEEKRACE_REWARDBOX = "Open Week Race Reward Box";
    const string OPEN_CONNECT_FACEBOOK_REWARDBOX = "Open Connect Facebook Reward Box";
    const string OPEN_CONNECT_FACEBOOK_CONNECTBOX = "Open Connect Facebook Connect Box";
    const string OPEN_CONNECT_FACEBOOK_GOTBOX = "Open Connect Facebook Got Box";
    const string RESET_ADD5ROULETTEDATA = "清除幸运转轮数据";
    const string CLEAR_DOWNLOAD_ASSET = "清空本地下载资源";
    const string CLEAR_FREE_GIFT_DATA = "清空免费礼物数据";
    const string SET_FREE_GIFT_TIME_INTERVAL = "免费礼物时间为1分钟";
    const string SET_SUB_TIME_0 = "清空订阅时间";
    const string EMPTY_EMAIL = "清空邮件";

    const string CHEAT_MONOPOLY = "大富翁作弊";
    const string ADD_MONOPOLY_HP = "大富翁HP+1";
    const string REDUCE_MONOPOLY_HP = "大富翁HP-1";
    const string MONOPOLY_DICE_RANDOM_POINT = "大富翁骰子点数";
    const string MONOPOLY_PASS_LEVEL = "大富翁通过关卡";

    const string TASTYCIRCUS_PASSAWARD = "万圣节通关奖励";
    const string TASTYCIRCUS_LOTTERY = "万圣节兑换";
    const string HALLOWEEN_AWARD = "万圣节活动奖励界面";
    const string SHOW_SKIN_CHANGE_GUIDE = "显示皮肤切换引导界面";
    const string GET_DEEPLINK = "获取Deeplink";
    const string OPEN_VERSON_UPDATE = "打开版本更新奖励界面";
    const string SHOW_COMBO = "显示连消特效";

    const string FACEBOOK_SHARE_PASSLEVEL = "成功过关";
    const string FACEBOOK_SHARE_BEATFRIENDS = "分数超越";
    const string FACEBOOK_SHARE_SURPASSFRIENDS = "关卡领先";
    const string FACEBOOK_SHARE_GOTAWARD = "获取奖励";
    const string FACEBOOK_SHARE_NEVERGIVEUP = "永不言弃";
    const string FACEBOOK_SHARE_LUCKYBABY = "幸运眷顾";
    const string FACEBOOK_SHARE_BOMBMAKER = "炸弹专家";
    const string FACEBOOK_SHARE_COLORBOMBTRIGGER = "彩虹之王";
    const string FACEBOOK_SHARE_THRILLINGPASS = "惊现过关";
    const string FACEBOOK_SHARE_WEEKRACE_FIRSTGETLEMON = "周赛第一次获得柠檬";
    const string FACEBOOK_SHARE_WEEKRACE_FIRSTSURPASSSELF = "周赛第一次超越自己";
    const string FACEBOOK_SHARE_WEEKRACE_LEVELEND = "周赛关卡结束";
    const string FACEBOOK_SHARE_WEEKRACE_STAGEREWARD = "周赛阶段奖励";
    const string FACEBOOK_SHARE_WEEKRACE_ENDREWARD = "周赛结算奖励";

    const string Change_Normal_LTS = "修改普通特惠状态";
    const string Change_Holiday_LTS = "修改节日特惠状态";
    const string OPEN_HOLIDAY_LTS = "打开活动特惠";
    const string OPEN_NORMAL_LTS = "打开普通特惠";
    const string Show_Collect_Diamons = "播放收集钻石动画";
    const string SET_HASPAID_FASLE = "设置支付状态为未支付";
    const string ADD_REDGREENPOWER = "添加红绿能量";

    const string ONLINESALE_OPEN = "打开线上特惠";
    const string ONLINESALE_CLOSE = "关闭线上特惠";
    const string ONLINESALE_ITEM = "变更线上特惠 ID";
    const string OPEN_ADDSTARTPROP = "打开前置道具窗口";
    const string OPEN_ADDATADEBUG = "打开广告数据DEBUG";
    const string CLOSE_ADDATADEBUG = "关闭广告数据DEBUG";

    const int TIME_ZONE_OFFSET_AMARICAN_UTC_IN_SECONDS = -28800;

    string[] mapFun = new string[]
    {
        "change clickActionLimitTime",
        SHOW_TOY,
        SET_GROUP,
        DEBUG_SOUNDS,
        UNLOCK_LV,
        SET_TUTO,
        SPEED_UP,
        SPEED_DOWN,
        "+1 Life",
        "-1 Life",
        "+10UnLimitTime",
        "-10UnLimitTime",
        "ChangeUnlimitTime",
        "+1000 Cash",
        "Reset Cash",
        "Set Cash",
        GO_TO_ZONE,
        GO_TO_LEVEL,
        ADD_STRIPE, ADD_SQUARE, ADD_COLOR,
        MINUS_STRIPE,MINUS_SQUARE,MINUS_COLOR,
        "ScreenShot",
        "CloseCheat",
        "SendHeart",
        "Set Seed",
        "LevelEditorScene",
        EMAIL_TEST,
        INSTANCE_RANKREWARD,
        "Play Reward Video",
		"Show Interstatial Ad",
        "Change RewardVideo Play Times",
        "Change InterstitialAd Play Times",
        "FriendAwardBox",
        "ShareBox",
        "Set Record Rate",
        "SetFriendCountRate",
        TEST_NOTI,
        ADD_MSG,
        UNLIMITED_REWARDVIDEO,
        CHEAT_DAILY_BONUS,
        NORMAL_DAILY_BONUS,
        OPEN_BUY_DIAMOND_GET_ACTIVITY,
        CLOSE_BUY_DIAMOND_GET_ACTIVITY,
        WeekRace_JoinIn,
        WeekRace_GetRankList,
        WeekRace_SimRankData,
        WeekRace_AddPlayTime,
        WeekRace_MinusPlayTime,
        WeekRace_ResetUserData,
        WeekRace_UseAllChance,
        WeekRace_SendHighScore,
        RESET_AD_DATA,
        OPEN_WEEKRACE_REWARDBOX,
        OPEN_CONNECT_FACEBOOK_REWARDBOX,
        OPEN_CONNECT_FACEBOOK_CONNECTBOX,
        OPEN_CONNECT_FACEBOOK_GOTBOX,
        RESET_ADD5ROULETTEDATA,
        SET_SUB_TIME_0,
        ADD_AD_SHOW_TIME,
        EMPTY_EMAIL,
        CHEAT_MONOPOLY,
        ADD_MONOPOLY_HP,
        REDUCE_MONOPOLY_HP,
        OPEN_MAGIC_LAMP,
        CLOSE_MAGIC_LAMP,
        MONOPOLY_DICE_RANDOM_POINT,
        MONOPOLY_PASS_LEVEL,
        TASTYCIRCUS_PASSAWARD,
        TASTYCIRCUS_LOTTERY,
        HALLOWEEN_AWARD,
        SHOW_SKIN_CHANGE_GUIDE,
        GET_DEEPLINK,
        OPEN_VERSON_UPDATE,

        FACEBOOK_SHARE_PASSLEVEL,
        FACEBOOK_SHARE_BEATFRIENDS,
        FACEBOOK_SHARE_SURPASSFRIENDS,
        FACEBOOK_SHARE_GOTAWARD,
        FACEBOOK_SHARE_NEVERGIVEUP,
        FACEBOOK_SHARE_LUCKYBABY,
        FACEBOOK_SHARE_BOMBMAKER,
        FACEBOOK_SHARE_COLORBOMBTRIGGER,
        FACEBOOK_SHARE_THRILLINGPASS,
        FACEBOOK_SHARE_WEEKRACE_FIRSTGETLEMON,
        FACEBOOK_SHARE_WEEKRACE_FIRSTSURPASSSELF,
        FACEBOOK_SHARE_WEEKRACE_LEVELEND,
        FACEBOOK_SHARE_WEEKRACE_STAGEREWARD,
        FACEBOOK_SHARE_WEEKRACE_ENDREWARD,
        SET_HASPAID_FASLE,

        TASTYCIRCUS_OPEN,
        TASTYCIRCUS_CLOSE,
        TASTYCIRCUS_NEWLEVEL,
        TASTYCIRCUS_NEWGROUP,
        TASTYCIRCUS_LIGHTON,
        TASTYCIRCUS_LIGHTOFF,
        TASTYCIRCUS_CHANGECOIN,
        TASTYCIRCUS_CHANGETICKET,
        TASTYCIRCUS_RESETDATA,

        HALLOWEEN_OPEN,
        HALLOWEEN_CLOSE,
        HALLOWEEN_NEWLEVEL,
        HALLOWEEN_PASS,
        HALLOWEEN_NEWGROUP,
        HALLOWEEN_LIGHTON,
        HALLOWEEN_LIGHTOFF,
        HALLOWEEN_CHANGECOIN,
        HALLOWEEN_CHANGETICKET ,
        HALLOWEEN_SPIDERINTERVAL,
        HALLOWEEN_SPIDERCASHCOUNT,

        FiveLevelsZoneOpen,
        FiveLevelsZoneClose,
        FiveLevelsZoneResetData,
        FiveLevelsZoneReward,

        Change_Normal_LTS,
        Change_Holiday_LTS,
        OPEN_HOLIDAY_LTS,
        OPEN_NORMAL_LTS,
        Show_Collect_Diamons,

        CHRISTMAS_OPEN,
        CHRISTMAS_CLOSE,
        CHRISTMAS_UNLOCK_LEVEL,
        CHRISTMAS_LEVEL_SUCC,
        CHRISTMAS_SET_ENERGY,

        EightLevelsZoneOpen,
        EightLevelsZoneClose,
        EightLevelsZoneResetData,
        EightLevelsZoneLevel,


        ONLINESALE_OPEN,
        ONLINESALE_CLOSE,
        ONLINESALE_ITEM
    };

    string[] sceneFun = new string[]
    {
        SET_GROUP,
        DEBUG_SOUNDS,
        SPEED_UP,
        SPEED_DOWN,
        START_SIM,
        STOP_SIM,
        "+5 Moves",
        "Clear Moves",
        "ShowSucc",
        "ShowFail",
        "Moves To 1",
        "+1000 Cash",
        "Set Cash",
        "Restart",
        "Shuflle",
        "SwapHint",
        ADD_SPOON, ADD_CROSS, ADD_COLOR_PROP,
        MINUS_SPOON, MINUS_CROSS, MINUS_CORLOR_PROP,
        SHOW_JAM_WIN, WIN_GAME,
        "Set Seed", DEBUG_PARTICLE,
        SHOW_CELL_DIRECTION,
        SHOW_MULTIDROP_INFO,
        "LevelEditorScene",

        PERFORMANCE_INFO,
        FORCE_COLOR_SWAP,
        SHOW_COORD,
        WeekRace_EnergyFull,

        SHOW_COMBO,
        FiveLevelsZoneLevel,
        ADD_REDGREENPOWER,
        OPEN_ADDSTARTPROP
    };

    GameObject _simView;
    Toggle _toggleSimSingle;
    InputField _inputSimSingleTestTimes;
    Text _textSimSingleLastResult;
    Toggle _toggleSimMulti;
    InputField _inputSimMultiTestId;
    InputField _inputSimMultiEndLevel;
    InputField _inputSimMultiMinLeftSteps;
    ScrollRect _simTestDataScroller;
    RectTransform _simTestDataListContent;
    GameObject _simTestDataView;
    Text _textSimTestDataName;
    Text _textSimUploadInfo;
    Button _btnSimTestDataDelete;
    Button _btnSimTestDataUpload;
    Button _btnSimTestDataCancel;

    UserModel User
    {
        get
        {
            return GameManager.Instance.User;
        }
    }

    void Start()
    {
        Button[] btns = this.gameObject.GetComponentsInChildren<Button>(true);
        if (btns != null)
        {
            for (int i = 0; i < btns.Length; ++i)
            {
                UIElementEffect effect = btns[i].GetComponent<UIElementEffect>();
                if (effect != null)
                {
                    GameObject.Destroy(effect);
                }
            }
        }
        _groupId.supportRichText = true;
        InitTime();
    }

    void OnApplicationPause(bool hasPaused)
    {
        if (!hasPaused)
        {
            realTimeBeginPoint = -1f;
            userTimeBeginPoint = -1f;
            realtimeSeconds = -1;
            userTimeSeconds = -1;
            RefreshTimeFromServer();
        }
    }

    void RefreshTimeFromServer()
    {
        timeText.text = "Time:-1";
        GameServerHelper.Instance.GetRealTime(
            (www) =>
            {
                if (this == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(www.error) && int.TryParse(www.text, out realtimeSeconds))
                {
                    realTimeBeginPoint = Time.realtimeSinceStartup;
                    RefreshTime(realtimeSeconds);
                }
                else
                {
                    realTimeBeginPoint = -1f;
                    realtimeSeconds = -1;
                    timeText.text = "Time:" + www.error;
                }
            }
        );
        userTimeText.text = string.Empty;
        userTimeText.placeholder.GetComponent<Text>().text = "-1";
        GameServerHelper.Instance.GetUserTime(
            (www) =>
            {
                if (this == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(www.error) && long.TryParse(www.text, out userTimeSeconds))
                {
                    userTimeBeginPoint = Time.realtimeSinceStartup;
                    RefreshUsertime(userTimeSeconds);
                }
                else
                {
                    userTimeSeconds = -1;
                    userTimeBeginPoint = -1f;
                    userTimeText.placeholder.GetComponent<Text>().text = www.error;
                }
            }
        );
    }

    void InitTime()
    {
        userTimeText.onEndEdit.AddListener((string a) => {
            if (userTimeBeginPoint == -1 || userTimeSeconds == -1)
            {
                return;
            }
            if (userTimeText.text == userTimeText.placeholder.GetComponent<Text>().text)
            {
                userTimeText.text = string.Empty;
            }
        });
        userTimeSetButton.onClick.AddListener(
            () => {
                if (userTimeBeginPoint == -1 || userTimeSeconds == -1)
                {
                    return;
                }
                try
                {
                    TimeSpan ts = DateTime.Parse(userTimeText.text) - new DateTime(1970, 1, 1);
                    int diff = (int)(ts.TotalSeconds - TimeUtil.GetLocalTimeZoneSeconds());
                    int curRealtimeSeconds = realtimeSeconds + (int)(Time.realtimeSinceStartup - realTimeBeginPoint);
                    int userTimeOffset = diff - curRealtimeSeconds;
                    Debug.Log(userTimeOffset);
                    GameServerHelper.Instance.SetUserTimeOffset(userTimeOffset,
                        (www) => {
                            if (this == null)
                            {
                                return;
                            }
                            userTimeText.text = string.Empty;
                            if (string.IsNullOrEmpty(www.error) && long.TryParse(www.text, out userTimeSeconds))
                            {
                                userTimeBeginPoint = Time.realtimeSinceStartup;
                                RefreshUsertime(userTimeSeconds);
                            }
                            else
                            {
                                userTimeSeconds = -1;
                                userTimeBeginPoint = -1f;
                                userTimeText.placeholder.GetComponent<Text>().text = www.error;
                            }
                        });
                }
                catch (System.FormatException e)
                {
                    Debug.LogWarning(userTimeText.text + " Is not valid time data: " + e.StackTrace);
                    userTimeText.text = string.Empty;
                }
            }
        );
        userTimeResetButton.onClick.AddListener(
            () => {
                if (userTimeBeginPoint == -1 || userTimeSeconds == -1)
                {
                    return;
                }
                GameServerHelper.Instance.ResetUserTime(
                    (www) => {
                        if (this == null)
                        {
                            return;
                        }
                        userTimeText.text = string.Empty;
                        if (string.IsNullOrEmpty(www.error) && long.TryParse(www.text, out userTimeSeconds))
                        {
                            userTimeBeginPoint = Time.realtimeSinceStartup;
                            RefreshUsertime(userTimeSeconds);
                        }
                        else
                        {
                            userTimeSeconds = -1;
                            userTimeBeginPoint = -1f;
                            userTimeText.placeholder.GetComponent<Text>().text = www.error;
                        }
                    });
            }
        );
        RefreshTimeFromServer();
    }

    string GetTimeStringAmarican(long seconds)
    {
        DateTime dtTo = new DateTime(1970, 1, 1).AddSeconds(seconds + TimeUtil.GetLocalTimeZoneSeconds());
        return dtTo.ToString("yyyy/MM/dd HH:mm:ss");
    }

    void RefreshTime(long time)
    {
        timeText.text = "Time:" + GetTimeStringAmarican(time);
    }

    void RefreshUsertime(long time)
    {
        userTimeText.placeholder.GetComponent<Text>().text = GetTimeStringAmarican(time);
    }

    void Update()
    {
        if (realTimeBeginPoint != -1 && realtimeSeconds != -1)
        {
            RefreshTime(realtimeSeconds + (int)(Time.realtimeSinceStartup - realTimeBeginPoint));
        }
        if (userTimeBeginPoint != -1 && userTimeSeconds != -1)
        {
            if (userTimeText.isFocused)
            {
                if (string.IsNullOrEmpty(userTimeText.text))
                {
                    userTimeText.text = userTimeText.placeholder.GetComponent<Text>().text;
                }
            }
            else
            {
                RefreshUsertime(userTimeSeconds + (int)(Time.realtimeSinceStartup - userTimeBeginPoint));
            }
        }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _userId.text = "TID: " + Tracker.Instance.TrackId.id + " UID: " + User.uid + " Platform: " + User.LoginPlatform;

        int localGroupId = GameManager.Instance.ReadLocalGroupId();
        int configGroupId = GameConfig.Instance.groupID;
        int standardConfVersion = GameConfig.CONF_VERSIONS[configGroupId];
        int curConfVersion = GameConfig.Instance.confVersion;
        string localColor = (localGroupId == -1 ? "green" : "red");
        string configColor = (standardConfVersion == curConfVersion ? "green" : "red");
        _groupId.text = "Group: <color=" + localColor + ">" + configGroupId + "</color>/"
                        + "<color=" + configColor + ">" + curConfVersion + "</color>";

		_seedId.text = (LevelController.Current != null) ? ("Seed: " + LevelController.Current.level.seedId + "/"+LevelController.Current.conf.seeds.Count) : string.Empty;
        
        clickActionLimitTime.text = "clickActionLimitTime:" + User.clickActionLimitTime;
        gameServerUrl.text = GameServerHelper.Instance.GetUrl();
        levelInfoText.text = "timeScale: " + Time.timeScale + "  level: " + GameManager.Instance.currLevel;
        versonText.text = "verson:" +
            PlayerSettingsConfig.BundleVersion_Android + 
            ",Tag:[develop]180202a_nodebug";

        langConfKeyEnum = LangConfig.Current.DataDefaultEnum;
        if (GameManager.Instance.isLevelScene())
        {
            showContent(sceneFun);
        }
        else if (GameManager.Instance.isMapScene())
        {
            showContent(mapFun);
        }
        else
        {
            showContent(launchFun);
        }
    }

    void showContent(string[] showList)
    {
        clearBg();
        for (int i = 0; i < showList.Length; ++i)
        {
            GameObject btn = createButton(showList[i]);
            TransformUtil.AddChild(bg, btn.transform, false);
        }
    }

    GameObject createButton(string label)
    {
        if (label == DEBUG_PARTICLE)
        {
            label = GameConfig.Instance.ParticleSystemOn ? DEBUG_PARTICLE_OFF : DEBUG_PARTICLE_ON;
        }
        GameObject cheatButton = AssetUtility.InstantiatePrefab("Popup/CheatButton");
        cheatButton.name = label;
        Button btn = cheatButton.GetComponent<Button>();
        Transform buttonTrans = btn.transform;
        Transform textTrans = buttonTrans.GetChild(0);
        GameObject onGoText = textTrans.gameObject;
        Text uiText = onGoText.GetComponent<Text>();
        uiText.text = label;
        EventTriggerListener.Get(cheatButton).onClick = onButtonClick;
        return cheatButton;
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideCheatBox(this);
    }

    #region db
    private static Dictionary<string, int> onButtonClickSwitch;
    #endregion

    public void onButtonClick(GameObject go)
    {
        Text txt = go.GetComponentInChildren<Text>();
        string title = txt.text;
        int changeNum = 0;
        Int32.TryParse(_inputField.text, out changeNum);

        #region Dictionary调度
        if(onButtonClickSwitch == null) 
            onButtonClickSwitch = new Dictionary<string, int>(187)
            {
                {SHOW_TOY, 0},
                {SET_GROUP, 1},
                {LOAD_TEST_SOUNDS, 2},
                {DEBUG_SOUNDS, 3},
                {DEBUG_TUTOR, 4},
                {DEBUG_ENERGY, 5},
                {UNLOCK_LV, 6},
                {SET_TUTO, 7},
                {START_SIM, 8},
                {STOP_SIM, 9},
                {"Change Game Server", 10},
                {"Change Fade Anim Active", 11},
                {"Change jelly Anim Active", 12},
                {"Change Social Active", 13},
                {SPEED_UP, 14},
                {SPEED_DOWN, 15},
                {"+1000 Cash", 16},
                {"Set Cash", 17},
                {"+1 Life", 18},
                {"-1 Life", 19},
                {"+10UnLimitTime", 20},
                {"-10UnLimitTime", 21},
                {"ChangeUnlimitTime", 22},
                {GO_TO_ZONE, 23},
                {GO_TO_LEVEL, 24},
                {"ScreenShot", 25},
                {"CloseCheat", 26},
                {"Clear Moves", 27},
                {"ShowSucc", 28},
                {"ShowFail", 29},
                {"Restart", 30},
                {"Moves To 1", 31},
                {"Shuflle", 32},
                {"SwapHint", 33},
                {"Reset Cash", 34},
                {ADD_STRIPE, 35},
                {ADD_SQUARE, 36},
                {ADD_COLOR, 37},
                {MINUS_STRIPE, 38},
                {MINUS_SQUARE, 39},
                {MINUS_COLOR, 40},
                {ADD_SPOON, 41},
                {ADD_CROSS, 42},
                {ADD_COLOR_PROP, 43},
                {MINUS_SPOON, 44},
                {MINUS_CROSS, 45},
                {MINUS_CORLOR_PROP, 46},
                {SHOW_JAM_WIN, 47},
                {WIN_GAME, 48},
                {"SendHeart", 49},
                {"change clickActionLimitTime", 50},
                {DEBUG_SEED, 51},
                {DEBUG_PARTICLE_ON, 52},
                {DEBUG_PARTICLE_OFF, 53},
                {SHOW_CELL_DIRECTION, 54},
                {PERFORMANCE_INFO, 55},
                {SHOW_MULTIDROP_INFO, 56},
                {"LevelEditorScene", 57},
                {"Play Reward Video", 58},
                {"Show Interstatial Ad", 59},
                {"Change RewardVideo Play Times", 60},
                {"Change InterstitialAd Play Times", 61},
                {CHANGE_SYNCABLE, 62},
                {"Show Lang", 63},
                {"Check Tutor Images", 64},
                {"Reset User Data", 65},
                {"Random Border Hp", 66},
                {"Random Border Stable", 67},
                {"Random Border Off", 68},
                {FORCE_COLOR_SWAP, 69},
                {INSTANCE_RANKREWARD, 70},
                {EMAIL_TEST, 71},
                {"FriendAwardBox", 72},
                {"ShareBox", 73},
                {FiveLevel_CLEAN, 74},
                {THROW_EXCEPTION, 75},
                {LTS_CLEAN, 76},
                {TEST_NOTI, 77},
                {ADD_MSG, 78},
                {UNLIMITED_REWARDVIDEO, 79},
                {SHOW_COORD, 80},
                {"Set Record Rate", 81},
                {"SetFriendCountRate", 82},
                {CHEAT_DAILY_BONUS, 83},
                {NORMAL_DAILY_BONUS, 84},
                {OPEN_BUY_DIAMOND_GET_ACTIVITY, 85},
                {CLOSE_BUY_DIAMOND_GET_ACTIVITY, 86},
                {OBJECTPOOL_NUM0, 87},
                {CLEAR_DOWNLOAD_ASSET, 88},
                {CLEAR_FREE_GIFT_DATA, 89},
                {SET_FREE_GIFT_TIME_INTERVAL, 90},
                {WeekRace_JoinIn, 91},
                {WeekRace_GetRankList, 92},
                {WeekRace_SimRankData, 93},
                {WeekRace_AddPlayTime, 94},
                {WeekRace_MinusPlayTime, 95},
                {WeekRace_ResetUserData, 96},
                {WeekRace_UseAllChance, 97},
                {WeekRace_EnergyFull, 98},
                {WeekRace_SendHighScore, 99},
                {RESET_AD_DATA, 100},
                {OPEN_MAGIC_LAMP,  101},
                {CLOSE_MAGIC_LAMP,  102},
                {OPEN_WEEKRACE_REWARDBOX, 103},
                {OPEN_CONNECT_FACEBOOK_REWARDBOX, 104},
                {OPEN_CONNECT_FACEBOOK_CONNECTBOX, 105},
                {OPEN_CONNECT_FACEBOOK_GOTBOX, 106},
                {RESET_ADD5ROULETTEDATA,107},
                {SET_SUB_TIME_0, 108},
                {ADD_AD_SHOW_TIME, 109},
                {EMPTY_EMAIL, 110},
                //大富翁
                {CHEAT_MONOPOLY, 111},
                {ADD_MONOPOLY_HP, 112},
                {REDUCE_MONOPOLY_HP, 113},
                {MONOPOLY_DICE_RANDOM_POINT, 114},
                {MONOPOLY_PASS_LEVEL, 115},
                //马戏团通关奖励
                {TASTYCIRCUS_PASSAWARD, 116},
                {TASTYCIRCUS_LOTTERY, 117},
                //万圣节
                {HALLOWEEN_AWARD, 118},
                {SHOW_SKIN_CHANGE_GUIDE, 119},
                {GET_DEEPLINK, 120},
                {OPEN_VERSON_UPDATE,121},
                {SHOW_COMBO,122},
                {FACEBOOK_SHARE_PASSLEVEL,123},
                {FACEBOOK_SHARE_BEATFRIENDS, 124},
                {FACEBOOK_SHARE_SURPASSFRIENDS,125},
                {FACEBOOK_SHARE_GOTAWARD,126},
                {FACEBOOK_SHARE_NEVERGIVEUP, 127},
                {FACEBOOK_SHARE_LUCKYBABY,128},
                {FACEBOOK_SHARE_BOMBMAKER,129},
                {FACEBOOK_SHARE_COLORBOMBTRIGGER, 130},
                {FACEBOOK_SHARE_THRILLINGPASS,131},
                {FACEBOOK_SHARE_WEEKRACE_FIRSTGETLEMON,132},
                {FACEBOOK_SHARE_WEEKRACE_FIRSTSURPASSSELF, 133},
                {FACEBOOK_SHARE_WEEKRACE_LEVELEND,134},
                {FACEBOOK_SHARE_WEEKRACE_STAGEREWARD,135},
                {FACEBOOK_SHARE_WEEKRACE_ENDREWARD,136},
                {SET_HASPAID_FASLE,137},

                {TASTYCIRCUS_OPEN,138},
                {TASTYCIRCUS_CLOSE,139},
                {TASTYCIRCUS_NEWLEVEL,140},
                {TASTYCIRCUS_NEWGROUP,141},
                {TASTYCIRCUS_LIGHTON,142},
                {TASTYCIRCUS_LIGHTOFF,143},
                {TASTYCIRCUS_CHANGECOIN,144},
                {TASTYCIRCUS_CHANGETICKET,145},
                {TASTYCIRCUS_RESETDATA,146},

                {HALLOWEEN_OPEN,147},
                {HALLOWEEN_CLOSE,148},
                {HALLOWEEN_NEWLEVEL,149},
                {HALLOWEEN_PASS,150},
                {HALLOWEEN_NEWGROUP,151},
                {HALLOWEEN_LIGHTON,152},
                {HALLOWEEN_LIGHTOFF,153},
                {HALLOWEEN_CHANGECOIN,154},
                {HALLOWEEN_CHANGETICKET,155},
                {HALLOWEEN_SPIDERSWITCH,156},
                {HALLOWEEN_SPIDERINTERVAL,157},
                {HALLOWEEN_SPIDERCASHCOUNT,158},

                {FiveLevelsZoneOpen,159},
                {FiveLevelsZoneClose,160},
                {FiveLevelsZoneResetData,161},
                {FiveLevelsZoneLevel,162},
                {FiveLevelsZoneReward,163},

                {Change_Normal_LTS,164},
                {Change_Holiday_LTS,165},
                {OPEN_HOLIDAY_LTS,166},
                {OPEN_NORMAL_LTS,167},
                {Show_Collect_Diamons,168},

                {CHRISTMAS_OPEN,169},
                {CHRISTMAS_CLOSE,170},
                {CHRISTMAS_UNLOCK_LEVEL,171},
                {CHRISTMAS_LEVEL_SUCC,172},
                {CHRISTMAS_SET_ENERGY,173},
                {ADD_REDGREENPOWER,174},
                {EightLevelsZoneOpen, 175},
                {EightLevelsZoneClose, 176},
                {EightLevelsZoneResetData, 177},
                {EightLevelsZoneLevel, 178},

                {ONLINESALE_OPEN,179},
                {ONLINESALE_CLOSE,180},
                {ONLINESALE_ITEM,181},
                {OPEN_ADDSTARTPROP,182},

                {CHANGE_AB_LOG_ENABLE,183},
                {CHANGE_AB_LOG_DISABLE,184},
                {OPEN_ADDATADEBUG,185},
                {CLOSE_ADDATADEBUG,186}
            };
        int switchId;
        if(title != null && onButtonClickSwitch.TryGetValue(title, out switchId))
            switch (switchId)
            {
                #region SHOW_TOY
                case 0:
                    CheatPanel.ShowToy = !CheatPanel.ShowToy;
                    break;
                #endregion
                #region SET_GROUP
                case 1:
                    SetGroupId();
                    break;
                #endregion
                #region LOAD_TEST_SOUNDS
                case 2:
                    SoundManager.Instance.LoadTestSounds();
                    break;
                #endregion
                case 3:
                    #region DEBUG_SOUNDS
                    this.SetDebugSounds();
                    break;
                #endregion

                case 4:
                    #region DEBUG_TUTOR
                    GameConfig.Instance.debugTutor = true;
                    break;
                #endregion

                case 5:
                    #region DEBUG_ENERGY
                    CommonConfig.recoverInterval = 60;
                    break;
                #endregion

                case 6:
                    #region UNLOCK_LV
                    this.UnlockLv();
                    break;
                #endregion

                case 7:
                    #region SET_TUTO
                    this.SetTutorial();
                    break;
                #endregion

                case 8:
                    #region START_SIM
                    ShowSimView();
                    break;
                #endregion

                case 9:
                    #region STOP_SIM
                    LevelRobot.Instance.StopTest();
                    ShowSimView();
                    break;
                #endregion

                case 10:
                    #region Change Game Server
                    GameConfig.useCheatServer = !GameConfig.useCheatServer;
                    gameServerUrl.text = GameServerHelper.Instance.GetUrl();
                    break;
                #endregion

                case 11:
                    #region Change Fade Anim Active
                    GameManager.isFadeAnim = !GameManager.isFadeAnim;
                    break;
                #endregion

                case 12:
                    #region Change jelly Anim Active
                    GameManager.isJellyAnim = !GameManager.isJellyAnim;
                    break;
                #endregion

                case 13:
                    #region Change Social Active
                    CommonConfig.socialAble = !CommonConfig.socialAble;
                    break;
                #endregion

                case 14:
                    #region SPEED_UP
                    float time = Time.timeScale + 1;
                    Time.timeScale = time;
                    levelInfoText.text = "timeScale: " + Time.timeScale + "  level: " + GameManager.Instance.currLevel;
                    break;
                #endregion

                case 15:
                    #region SPEED_DOWN
                    float timeScale = Time.timeScale;
                    if (timeScale / 2 > 1)
                    {
                        timeScale -= 1;
                    }
                    else
                    {
                        timeScale /= 2;
                    }
                    Time.timeScale = timeScale;
                    levelInfoText.text = "timeScale: " + Time.timeScale + "  level: " + GameManager.Instance.currLevel;
                    break;
                #endregion

                case 16:
                    #region  +1000 Cash
                    User.AddCash(1000, false, GotCashSourceType.Cheat);
                    break;
                #endregion

                case 17:
                    #region Set Cash
                    int cash = 0;
                    Int32.TryParse(_inputField.text, out cash);
                    User.ReduceCash(User.CashVariation, true, UseCashType.Cheat);
                    User.ReduceCash(User.CashBase, false, UseCashType.Cheat);
                    User.AddCash(cash, false, UseCashType.Cheat);
                    break;
                #endregion

                case 18:
                    #region +1 Life
                    User.EnergyStatus.AddEnergy(1, EnergyGainType.None);
                    break;
                #endregion

                case 19:
                    #region -1 Life
                    User.EnergyStatus.ReduceEnergy(1);
                    break;
                #endregion

                case 20:
                    #region +10 UnLimbitTme
                    User.EnergyStatus.AddUnLimitTime(600, UnLimitEnergyGainType.Cheat);
                    break;
                #endregion

                case 21:
                    #region -10 UnlimitTime
                    User.EnergyStatus.AddUnLimitTime(-600, UnLimitEnergyGainType.Cheat);
                    break;
                #endregion

                case 22:
                    #region ChangeUnlimitTime
                    int howManyTime = 0;
                    Int32.TryParse(_inputField.text, out howManyTime);
                    User.EnergyStatus.AddUnLimitTime(howManyTime, UnLimitEnergyGainType.Cheat);
                    break;
                #endregion

                case 23:
                    #region Go to Zone
                    GoToZone();
                    break;
                #endregion

                case 24:
                    #region Go to Level
                    GoToLevel();
                    break;
                #endregion

                case 25:
                    #region ScreenShot
                    {
                        break;
                    }
                #endregion

                case 26:
                    #region CloseCheat
                    if (MTCheat.Instance != null)
                    {
                        MTCheat.Instance.DeleteLocalDataFile();
                    }
                    break;
                #endregion

                case 27:
                    #region Clear Moves
                    PopupPanelManager.Current.ShowAdd5Box();
                    break;
                #endregion

                case 28:
                    #region ShowSucc
                    int level = GameManager.Instance.currLevel;
                    LevelStatus levelStatus = User.GetLevelStatus(level);
                    LevelSuccInfo succInfo = new LevelSuccInfo(level);
                    succInfo.score = levelStatus.Score = 1000;
                    succInfo.stars = levelStatus.Stars = 3;
                    PopupPanelManager.Current.ShowEndWinBox(succInfo);
                    break;
                #endregion

                case 29:
                    #region ShowFail
                    if (LevelController.Current.levelLaunchSource == LevelLaunchSource.Christmas)
                    {
                        PopupPanelManager.Current.ShowChristmasLevelRetryBox();
                    }
                    else
                    {
                        PopupPanelManager.Current.ShowEndBox();
                    }
                    break;
                #endregion

                case 30:
                    #region Restart
                    RestartLv();
                    break;
                #endregion

                case 31:
                    #region Moves to 1
                    LevelController.Current.level.moves = 1;
                    OnClose();
                    break;
                #endregion

                case 32:
                    #region Shuffle
                    LevelController ctrl = LevelController.Current;
                    if (ctrl != null && ctrl.IsOperatable(true))
                    {
                        ctrl.StopGuideActions();
                        ctrl.DoShuffle();
                    }
                    OnClose();
                    break;
                #endregion

                case 33:
                    #region Swap hint
                    LevelController ctrl2 = LevelController.Current;
                    if (ctrl2 != null && ctrl2.IsOperatable(true))
                    {
                        SwapablePair swapable = Engine.Instance.GetRandomSwapablePairs(Engine.Instance.grid, Engine.Instance.grid.activeRange);
                        if (swapable != null)
                        {
                            ctrl2.ShowSwapHintAnim(swapable);
                            OnClose();
                        }
                    }
                    break;
                #endregion

                case 34:
                    #region Reset Cash
                    User.ReduceCash(User.Cash - 10, false, UseCashType.Cheat);
                    break;
                #endregion

                case 35:
                    #region + Start Stripe
                    User.AddStartProp(StartPropType.Stripe, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 36:
                    #region + Start Square
                    User.AddStartProp(StartPropType.Square, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 37:
                    #region + Start Color Bomb
                    User.AddStartProp(StartPropType.ColorBomb, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 38:
                    #region - Start Stripe
                    User.ReduceStartProp(StartPropType.Stripe, 10);
                    break;
                #endregion

                case 39:
                    #region - Start Square
                    User.ReduceStartProp(StartPropType.Square, 10);
                    break;
                #endregion

                case 40:
                    #region - Start Color Bomb
                   User.ReduceStartProp(StartPropType.ColorBomb, 10);
                    break;
                #endregion

                case 41:
                    #region + Spoon
                    User.AddProp(PropsType.Spoon, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 42:
                    #region + Cross
                    User.AddProp(PropsType.Cross, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 43:
                    #region + Color Bomb
                    User.AddProp(PropsType.ColorBomb, 10, false, GotPropSourceType.Cheat);
                    break;
                #endregion

                case 44:
                    #region - Spoon
                    User.ReduceProp(PropsType.Spoon, 10);
                    break;
                #endregion

                case 45:
                    #region - Cross
                    User.ReduceProp(PropsType.Cross, 10);
                    break;
                #endregion

                case 46:
                    #region - Color Bomb
                    User.ReduceProp(PropsType.ColorBomb, 10);
                    break;
                #endregion

                case 47:
                    #region Show jamming win
                    LevelController.Current.CheatShowJammingWin();
                    OnClose();
                    break;
                #endregion

                case 48:
                    #region win game
                    LevelController.Current.CheatWin();
                    OnClose();
                    break;
                #endregion

                case 49:
                    #region Send Heart
                    PopupPanelManager.Current.ShowSendMessageBox(new SendMessageBoxInfo(null, null, FriendActionType.Send, UserModel.GetSystemId(SysteItemType.Energy, 0), null, null));
                    break;
                #endregion

                case 50:
                    #region change clickActionLimitTime
                    string inputStr = _inputField.text;
                    if (inputStr.Length > 0)
                    {
                        int number = Convert.ToInt32(inputStr);
                        User.clickActionLimitTime = number;
                    }
                    break;
                #endregion

                case 51:
                    #region Set Seed
                    int seed;
                    try
                    {
                        seed = Convert.ToInt32(_inputField.text);
                        LevelController.diffCtrler.debugSeed = seed;
                    }
                    catch (Exception)
                    {
                        _inputField.text = LevelController.diffCtrler.debugSeed.ToString();
                    }
                    break;
                #endregion

                case 52:
                    #region enable Particle System
                    GameConfig.Instance.ParticleSystemOn = true;
                    PlayerPrefs.SetInt("ParticleSystemOn", 1);
                    txt.text = DEBUG_PARTICLE_OFF;
                    break;
                #endregion

                case 53:
                    #region disable Particle System
                    GameConfig.Instance.ParticleSystemOn = false;
                    PlayerPrefs.SetInt("ParticleSystemOn", 0);
                    txt.text = DEBUG_PARTICLE_ON;
                    break;
                #endregion

                case 54:
                    #region Show Directions
                    LevelController.Current.CheatShowDirection();
                    OnClose();
                    break;
                #endregion

                case 55:
                    #region Show PerformanceInfo
                    GameConfig.Instance.OnScreenText = !GameConfig.Instance.OnScreenText;
                    break;
                #endregion

                case 56:
                    #region Show MultiDropInfo
                    string info;
                    ItemGeneratorManager mgr = LevelController.Current.level.ItemGeneratorManager;
                    if (mgr != null)
                    {
                        MultiDropMode mode = mgr.multiDropMode;
                        if (mode != null)
                        {
                            info = mode.GetDebugInfo();
                        }
                        else
                        {
                            info = "MultiDropMode not Found !!!";
                        }
                    }
                    else
                    {
                        info = "Cannot find new Generator !!!";
                    }
                    commonText.text = info;
                    break;
                #endregion

                case 57:
                    #region LevelEditorScene
                    if (GameManager.Instance.isLevelScene())
                    {
                        GameManager.Instance.GotoLevelEditorScene(GameManager.Instance.currLevel);
                    }
                    else
                    {
                        GameManager.Instance.GotoLevelEditorScene(0);
                    }
                    break;
                #endregion

                case 58:
                    #region Play Reward Video

                    if (AdSDK.isRewardReady())
                    {
                        AdSDK.showRewardAd("cheat");
                    }

                    break;
                #endregion

                case 59:
                    #region Show Interstatial Ad

                    if (AdSDK.isInterstitialReady(AdSlot.game_pass.ToString()))
                    {
                        AdSDK.showIntersitialAd(AdSlot.game_pass.ToString());
                    }

                    break;
                #endregion

                case 60:
                    #region Change RewardVideo Play Times
                    User.RewardVideoPlayTimes += changeNum;
                    User.RewardVideoPlayTimes = Mathf.Max(0, User.RewardVideoPlayTimes);
                    OnClose();
                    break;
                #endregion

                case 61:
                    #region Change InterstitialAd Play Times
                    User.InterstitialPlayTimes += changeNum;
                    User.InterstitialPlayTimes = Mathf.Max(0, User.InterstitialPlayTimes);
                    OnClose();
                    break;
                #endregion

                case 62:
                    #region ChangeSyncable
                    GameServerHelper.Instance.CanSync = !GameServerHelper.Instance.CanSync;
                    Image cheatSyncBG = bg.Find(CHANGE_SYNCABLE).GetComponent<Image>();
                    cheatSyncBG.color = GameServerHelper.Instance.CanSync ? Color.green : Color.gray;
                    break;
                #endregion

                case 63:
                    #region Show Lang
                    string langKey;
                    if (LangConfig.Current.GetData(ref langConfKeyEnum, out langKey))
                    {
                        PromptInfo.Current.ShowPrompt(langKey, -1f);
                    }
                    else
                    {
                        PromptInfo.Current.PromptFinished();
                        langConfKeyEnum = LangConfig.Current.DataDefaultEnum;
                    }
                    break;
                #endregion

                case 64:
                    #region Check Tutor Images
                    string imageName;
                    if (TutorManager.Instance.CheckTutorImage(out imageName))
                    {
                        PromptInfo.Current.ShowPrompt(imageName, 1.5f);
                    }
                    else
                    {
                        PromptInfo.Current.ShowPrompt(imageName);
                    }
                    break;
                #endregion

                case 66:
                    #region Random Border Hp
                    GameManager.Instance.RandomBorder = 2;
                    break;
                #endregion

                case 67:
                    #region Random Border Stable
                    GameManager.Instance.RandomBorder = -1;
                    break;
                #endregion

                case 68:
                    #region Random Border Off
                    GameManager.Instance.RandomBorder = 0;
                    break;
                #endregion

                case 65:
                    #region Reset User Data
                    User.Reset();
                    break;
                #endregion

                case 69:
                    #region Force Color Swap
                    GameConfig.Instance.FormColorSwap = !GameConfig.Instance.FormColorSwap;
                    break;
                #endregion

                case 70:
                    #region test rank reward
                    InstanceZoneActivityHelper.Instance.Rank.RefreshRank();
                    break;
                #endregion
                case 71:
                    User.LpaStatus.CurMaxLevel = 4;
                    break;

                case 72:
                    PopupPanelManager.Current.ShowFriendAward();
                    break;

                case 73:
                    PopupPanelManager.Current.ShowShareBox(ShareType.NeverGiveUp);
                    break;

                case 74:
                    User.LpaStatus.Reset();
                    break;
                case 75:
                    throw new System.NullReferenceException("Don't worry , this is a test exception !");
                case 76:
                    User.LtsStatus.Reset();
                    break;
                case 77:
                    string indexStr = _inputField.text;
                    int ind = 0;
                    if (int.TryParse(indexStr, out ind))
                    {
                        if (ind == 100)
                        {
                            _inputField.text = " opened:" + NotificationManager.Instance.IsNotificationOpened(); 
                        }
                        NotificationManager.Instance.TestNotification(ind);
                    }
                    else
                    {
                        _inputField.text = "count:" + NotificationManager.Instance.GetArrivedLocalNotiCount();
                    }

                   
                    break;
                case 78:
                    UserModel model = User;
                    List<MessageInfo> messageInfoList = new List<MessageInfo>();
                    int nums = 1;
                    string inputStrMessage = _inputField.text.Trim();
                    if (inputStrMessage.Length > 0)
                    {
                        nums = Convert.ToInt32(inputStrMessage);
                        _inputField.text = string.Empty;
                    }
                    for (int i = 0; i < nums; ++i)
                    {
                        messageInfoList.Add(new MessageInfo("TEST", FriendActionType.Accept, UserModel.GetSystemId(SysteItemType.Energy, 0)));
                    }
                    model.UpdateFriendsByType(FriendActionType.Accept, messageInfoList);
                    break;
                case 79:
                    AdManager.Instance.NeedCheck = false;
                    break;
                case 80:
                    CheatItemCoord cheatCoord = FindObjectOfType<CheatItemCoord>();
                    if (cheatCoord == null)
                    {
                        cheatCoord = Instantiate(ResourceUtils.Load<CheatItemCoord>("CheatShowCoord"));
                        Grid gridView = FindObjectOfType<Grid>();
                        Transform modelTf = gridView.transform.root;
                        cheatCoord.transform.position = new Vector3(modelTf.position.x, modelTf.position.y, -20);
                        GridModel gridModel = LevelController.Current.currGridView.model;
                        cheatCoord.Init(modelTf.localScale.x, modelTf.localScale.y,gridModel.rowSpan, gridModel.colSpan);
                    }
                    else
                    {
                        cheatCoord.gameObject.SetActive(!cheatCoord.gameObject.activeSelf);
                    }
                    break;

                case 81:
                    string rStr = _inputField.text;
                    int rate = 1;
                    int.TryParse(rStr, out rate);
                    ActionRecord.incRate = rate; 
                    break;
                case 82:
                    string fStr = _inputField.text;
                    int frate = 1;
                    int.TryParse(fStr, out frate);
                    FriendAwardBoxItem.friendRate = frate;
                    break;
                case 83:
                    UIDailyBonusEntry.isCheat = true;
                    break;
                case 84:
                    UIDailyBonusEntry.isCheat = false;
                    break;
                case 85:
                    InstanceBuyDiamondGetActivityHelper.Instance.isOpenForCheat = true;
                    break;
                case 86:
                    InstanceBuyDiamondGetActivityHelper.Instance.isOpenForCheat = false;
                    break;
                case 88:
                    string assetsPath = System.IO.Path.Combine(Application.persistentDataPath, "Assets/Current");
                    if (Directory.Exists(assetsPath))
                    {
                        Directory.Delete(assetsPath, true);
                    }
                    break;
                case 89:
                    break;
                case 90:
                    CommonConfig.freeGiftsMapHappenInterval = 1;
                    break;
                case 91:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                        break;
                    }
                    InstanceWeekRaceActivityHelper.Instance.JoinWeekRace(2119);
                    break;
                case 92:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                        break;
                    }
                    WeekRaceRank.instance.GetWeekRaceRankList();
                    break;
                case 93:
                    int totalNum = 0;
                    int.TryParse(_inputField.text, out totalNum);
                    for (int i = 0; i < totalNum; i ++)
                    {
                        var value = new WeekRaceRankInfo(System.Guid.NewGuid().ToString(), UnityEngine.Random.Range(0, 100), false);
                        WeekRaceRank.instance.rankList.Add(value);

                    }
                    WeekRaceRank.instance.UpdateRankList();

                    break;
                case 94:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                        break;
                    }
                    User.WeekRaceData.AddPlayTime(1);
                    break;
                case 95:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                        break;
                    }
                    User.WeekRaceData.AddPlayTime(-1);
                    break;
                case 96:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                         break;
                    }
                    User.WeekRaceData.Reset();
                    WeekRaceStatusModel s = User.WeekRaceStatus;
                    s.ResetLocalData();
                    break;
                case 97:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                           break;
                    }
                    User.WeekRaceData.PlayTimesBase = 0;
                    User.WeekRaceData.PlayTimesDiff = 0;
                    User.WeekRaceData.BuyTimesBase  = 0;
                    User.WeekRaceData.BuyTimesDiff  = CommonConfig.lemonStandChancePrice.Count;
                    User.WeekRaceStatus.ChanceCountOfPlayLevel = CommonConfig.lemonStandLevelEarnChanceLimit;
                    User.WeekRaceStatus.ChanceCountOfWatchAd = CommonConfig.lemonStandAdEarnChanceLimit;
                    User.WeekRaceStatus.NumsOfPlayLevelNotChangeYet = 0;
                    User.WeekRaceStatus.NumsOfWatchAdNotChangeYet = 0;
                    break;
                case 98:
                    LevelWeeksProp.Current.addNum = 100;
                    break;
                case 99:
                    if (!InstanceWeekRaceActivityHelper.Instance.IsActive)
                    {
                           break;
                    }
                    WeekRaceStatusModel ss = User.WeekRaceStatus;
                    int socre = 100;
                    int.TryParse(_inputField.text, out socre);
                    ss.TotalScore +=socre;
                    InstanceWeekRaceActivityHelper.Instance.UpdateScore(socre);
                    break;
                case 100:
                    User.InterstitialPlayTimes = 0;
                    User.LevelPassAdTimeStamp = 0;
                    User.RewardVideoPlayTimes = 0;

                    User.LevelFailAdPlayTimes = 0;
                    User.LevelFailAdPlayStamp = 0;
                    User.LevelPassAdPlayCount = 0;

                    User.EnergyStatus.AdTimeStamp = 0;
                    User.EnergyStatus.AdWatchedTimesDiff = -User.EnergyStatus.AdWatchedTimeBase;  
                    User.AdData.Reset();
                    User.WeekRaceStatus.WatchAdGetAdd5StepCount = 0;

                    LevelFailAdMgr.Reset();
                    break;
                case 101:
                    if (MagicLampManager.Instance.AssetBundleExist())
                    {
                        int duration = 12*60*60;
                        if (_inputField.text != string.Empty)
                        {
                            int.TryParse(_inputField.text, out duration);
                        }
                        User.MagicLamp.Reset();
                        User.MagicLamp.FirstTriggerTime = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
                        ActivityMgr.Set(FunctionType.MagicLamp, User.MagicLamp.FirstTriggerTime, duration);
                        OnClose();
                    }
                    else
                    {
                        Debug.Log("Assetbundle is not exist.");
                    }
                    break;
                case 102:
                    User.MagicLamp.Reset();
                    ActivityMgr.Remove(FunctionType.MagicLamp);
                    OnClose();
                    break;
                case 103:
                    int stage = 0;
                    int.TryParse(_inputField.text, out stage);
                    stage = Mathf.Clamp(stage, 0, 5);
                    WeekRaceRewardInfo rewardInfo = new WeekRaceRewardInfo(WeekRaceRewardBoxType.Claim, WeekRaceConfig.Instance.stageRewardItems[stage].rewards, TrackSourceType.WeekRaceStageReward, stage);
                    for (int i = 0; i < WeekRaceConfig.Instance.stageRewardItems[stage].rewards.Count; i++)
                    {
                        SystemAwardItem awardItem = WeekRaceConfig.Instance.stageRewardItems[stage].rewards[i];
                        Debug.Log("item = type:" + awardItem.type + " - subtype:" + awardItem.subType + " - number:" + awardItem.num);
                    }
                    PopupPanelManager.Current.ShowWeekRaceRewardBox(rewardInfo);
                    OnClose();
                    break;
                case 104:
                    PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.award));
                    OnClose();
                    break;
                case 105:
                    PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.connect));
                    OnClose();
                    break;
                case 106:
                    PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.got));
                    OnClose();
                    break;
                case 107:
                    User.luckWheelModelData.ReSet();
                    break;
                case 108:
                    User.ClearSubTime();
                    break;
                case 109:
                    int int_adSlot = 0;
                    int.TryParse(_inputField.text, out int_adSlot);
                    int_adSlot = Mathf.Clamp(int_adSlot, 0, Enum.GetNames(typeof(AdSlot)).Length - 1);
                    AdDataModel adata = User.AdData;
                    if (adata != null)
                    {
                        AdDataElementModel element = adata.GetAdElementData((AdSlot)int_adSlot);
                        element.AdPlayTimes++;
                    }
                    break;
                case 110:
                    foreach (KeyValuePair<FriendActionType, List<MessageInfo>> de in User._friendsActionInfo)
                    {
                        de.Value.Clear();
                    }
                    ModelBinder.OnPropChanged(ModelPropKey.FriendsAction.ToString());
                    break;
                case 111:
                    User.monopolyModel.CheatData();
                    break;
                case 112:
                    User.monopolyModel.AddHP(TrackMonopolyDiceGainSource.Cheat);
                    break;
                case 113:
                    User.monopolyModel.ReduceHP();
                    break;
                case 114:
                    if (MonopolyController.Instance != null)
                    {
                        int rDice = 0;
                        int.TryParse(_inputField.text, out rDice);
                        rDice = Mathf.Clamp(rDice, 1, 6);
                        MonopolyController.Instance.testDiceNum = rDice;
                    }
                    break;
                case 115:
                    if (MonopolyController.Instance != null)
                    {
                        User.monopolyModel.PassLevel();
                    }
                    break;
                case 116:
                    int num = TastyCircusLevelGroupConfig.levelGroup.Count;
                    int rIndex = MTRandom.GetRandomInt(0, num - 1);
                    PopupPanelManager.Current.ShowHalloweenPassAwardBox(new HalloweenPassAwardInfo(TastyCircusLevelGroupConfig.levelGroup[rIndex].rewards, TastyCircusLevelGroupConfig.levelGroup[rIndex].levelGroupId));
                    break;
                case 117:
                    PopupPanelManager.Current.ShowHalloweenLotteryBox(false);
                    break;
                case 118:
                    PopupPanelManager.Current.ShowHalloweenAwardBox();
                    break;
                case 119:
                    PopupPanelManager.Current.HideCheatBox(this);
                    PopupPanelManager.Current.ShowSkinChangeGuideBox();
                    break;
                case 120:
                    GameServerHelper.Instance.RequestDeepLinkReward(0, string.Empty);
                    break;
                case 121:
                    PopupPanelManager.Current.ShowGeneralBox<UpdateRewardBox>();
                    break;
                case 122:
                    if (Combo.elimCount < 4 || Combo.elimCount >= 10)
                    {
                        Combo.elimCount = 4;
                    }
                    else {
                        Combo.elimCount += 2;
                    }
                    Combo.ShowCombo();
                    break;
                case 123:
                    LevelSuccInfo succInfo1 = new LevelSuccInfo(1);
                    succInfo1.score = 9999;
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.SharePassLevel(FacebookShareSourceType.EndBox, succInfo1);
                    }
                    else {
                        FacebookHelper.Instance.SharePassLevelNew(FacebookShareSourceType.EndBox, succInfo1);
                    }
                    break;
                case 124:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.BeatFriends(FacebookShareSourceType.EndBox, "Test Friend");
                    }else
                    {
                        FacebookHelper.Instance.BeatFriendsNew(FacebookShareSourceType.EndBox, "Test Friend");
                    }
                    break;
                case 125:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.SurpassFriends(FacebookShareSourceType.EndBox, "Test Friend", 1);
                    }else
                    {
                        FacebookHelper.Instance.SurpassFriendsNew(FacebookShareSourceType.EndBox, "Test Friend", 1);
                    }
                    break;
                case 126:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.GotAward(FacebookShareSourceType.AchievementAwardBox, "Got Award", "This is a test message.");
                    }
                    else
                    {
                        FacebookHelper.Instance.GotAwardNew(FacebookShareSourceType.AchievementAwardBox, "Got Award", "This is a test message.");
                    }
                    break;
                case 127:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.NeverGiveUp(FacebookShareSourceType.ShareBox);
                    }else
                    {
                        FacebookHelper.Instance.NeverGiveUpNew(FacebookShareSourceType.ShareBox);
                    }
                    break;
                case 128:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.LuckyBaby(FacebookShareSourceType.ShareBox);
                    }else
                    {
                        FacebookHelper.Instance.LuckyBabyNew(FacebookShareSourceType.ShareBox);
                    }
                    break;
                case 129:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.BombMaker(FacebookShareSourceType.ShareBox);
                    }else
                    {
                        FacebookHelper.Instance.BombMakerNew(FacebookShareSourceType.ShareBox);
                    }
                    break;
                case 130:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.ColorBombTrigger(FacebookShareSourceType.ShareBox);
                    }else
                    {
                        FacebookHelper.Instance.ColorBombTriggerNew(FacebookShareSourceType.ShareBox);
                    }
                    break;
                case 131:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.ThrillingPass(FacebookShareSourceType.ShareBox);
                    }else
                    {
                        FacebookHelper.Instance.ThrillingPassNew(FacebookShareSourceType.ShareBox);
                    }
                    break;
                case 132:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.WeekRaceFirstGetLemon(100, FacebookShareSourceType.WeekRaceShare);
                    }else
                    {
                        FacebookHelper.Instance.WeekRaceFirstGetLemonNew(100, FacebookShareSourceType.WeekRaceShare);
                    }
                    break;
                case 133:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.WeekRaceFirstSurpassSelf(200, FacebookShareSourceType.WeekRaceShare);
                    }else
                    {
                        FacebookHelper.Instance.WeekRaceFirstSurpassSelfNew(200, FacebookShareSourceType.WeekRaceShare);
                    }
                    break;
                case 134:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.WeekRaceLevelEnd(300, FacebookShareSourceType.WeekRaceShare);
                    }else
                    {
                        FacebookHelper.Instance.WeekRaceLevelEndNew(300, FacebookShareSourceType.WeekRaceShare);
                    }
                    break;
                case 135:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.WeekRaceStageReward(FacebookShareSourceType.WeekRaceShare);
                    }else
                    {
                        FacebookHelper.Instance.WeekRaceStageRewardNew(FacebookShareSourceType.WeekRaceShare);
                    }
                    break;
                case 136:
                    if (_inputField.text == string.Empty)
                    {
                        FacebookHelper.Instance.WeekRaceEndReward(1, FacebookShareSourceType.WeekRaceShare);
                    }else
                    {
                        FacebookHelper.Instance.WeekRaceEndRewardNew(1, FacebookShareSourceType.WeekRaceShare);
                    }
                    break;
                case 137:
                    User._hasPaid = false;
                    break;
                case 138:
                    int duration_num = 12 * 60 * 60;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out duration_num);
                    }
                    TastyCircusManager.Instance.OpenActivity(duration_num);
                    OnClose();
                    break;
                case 139:
                    TastyCircusManager.Instance.CloseActivity();
                    OnClose();
                    break;
                case 140:
                    User.TastyCircus.NewLevel();
                    break;
                case 141:
                    User.TastyCircus.NewGroup();
                    OnClose();
                    break;
                case 142:
                    TastyCircusController.Instance.OnLevelLightOn(() =>
                    {
                    });
                    OnClose();
                    break;
                case 143:
                    if (TastyCircusController.Instance != null && TastyCircusController.Instance.content.activeSelf)
                    {
                        int levelIndex = User.TastyCircus.CurrentLevelIndex;
                        TastyCircusController.Instance.OnLevelLightOff(() =>
                        {
                            PopupPanelManager.Current.ShowCircusLevelFailBox(levelIndex);
                        });
                    }
                    OnClose();
                    break;
                case 144:
                    int box_num = 0;
                    int.TryParse(_inputField.text, out box_num);
                    User.TastyCircus.ChangeCoin(box_num, true, TastyCircusCoinGainType.Cheat);
                    OnClose();
                    break;
                case 145:
                    int new_num = 0;
                    int.TryParse(_inputField.text, out new_num);
                    EnergyMgr.ChangeEnergy(FunctionType.TastyCircus,new_num);
                    OnClose();
                    break;
                case 146:
                    EnergyMgr.Remove(FunctionType.TastyCircus);
                    ActivityMgr.Remove(FunctionType.TastyCircus);
                    User.TastyCircus.Reset();
                    break;
                case 147:
                    int duration_num2 = 12 * 60 * 60;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out duration_num2);
                    }
                    HalloweenManager.Instance.OpenActivity(duration_num2);
                    OnClose();
                    break;
                case 148:
                    HalloweenManager.Instance.CloseActivity();
                    OnClose();
                    break;
                case 149:
                    User.Halloween.NewLevel();
                    OnClose();
                    break;
                case 150:
                    if (HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf)
                    {
                        User.Halloween.CurrentLevelIndex = 4;
                        HalloweenController.Instance.UpdateLevelContent(User.Halloween.CurrentLevelIndex);
                        HalloweenController.Instance.OnLevelLightOn(null);
                   }
                    OnClose();
                    break;
                case 151:
                    User.Halloween.NewGroup(true);
                    OnClose();
                    break;
                case 152:
                    if (HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf)
                    {
                        HalloweenController.Instance.OnLevelLightOn(null);
                    }
                    OnClose();
                    break;
                case 153:
                    if (HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf)
                    {
                        HalloweenController.Instance.OnLevelLightOff(false);
                    }
                    OnClose();
                    break;
                case 154:
                    int cahrgeNum1 = 0;
                    int.TryParse(_inputField.text, out cahrgeNum1);
                    User.Halloween.ChangeCoin(cahrgeNum1, true, HalloweenCoinGainType.Cheat);
                    OnClose();
                    break;
                case 155:
                    int cahrgeNum2 = 0;
                    int.TryParse(_inputField.text, out cahrgeNum2);
                    User.Halloween.ChangeTicket(cahrgeNum2, HalloweenTicketGainType.Cheat, true);
                    OnClose();
                    break;
                case 156:
                    bool isOpenSwitch = HalloweenSpiderView.OnCheatSwitch();
                    Image spiderSwitch = bg.Find(HALLOWEEN_SPIDERSWITCH).GetComponent<Image>();
                    spiderSwitch.color = isOpenSwitch ? Color.green : Color.white;
                    break;
                case 157:
                    HalloweenSpiderView.OnResetDiamondInterval();
                    break;
                case 158:
                    HalloweenSpiderView.OnResetDiamondCount(_inputField.text);
                    break;
                case 159:
                    if (FiveLevelsZoneManager.Instance.AssetBundleExist())
                    {
                        int duration_num3 = 12 * 60 * 60;
                        if (_inputField.text != string.Empty)
                        {
                            int.TryParse(_inputField.text, out duration_num3);
                        }
                        FiveLevelsZoneManager.Instance.OpenActivity(1, duration_num3);
                        OnClose();
                    }
                    else
                    {
                        Debug.LogWarning("AssetBundles is not exist.");
                    }
                    break;
                case 160:
                    FiveLevelsZoneManager.Instance.CloseActivity();
                    OnClose();
                    break;
                case 161:
                    User.GetDataModel<FiveLevelsZoneDataModel>().Reset();
                    OnClose();
                    break;
                case 162:
                    int level_index_num = 0;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out level_index_num);
                    }
                    User.GetDataModel<FiveLevelsZoneDataModel>().CurrentLevelIndex = Mathf.Clamp(level_index_num, 0, 5);
                    break;
                case 163:
                    User.GetDataModel<FiveLevelsZoneDataModel>().CurrentItemIndex = 1;
                    User.GetDataModel<FiveLevelsZoneDataModel>().CurrentLevelIndex = 5;
                    if(FiveLevelsZoneManager.Instance.AssetBundleExist())
                    {
                        PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneBox>(PopupPanelWayType.Normal, true);
                    }
                    else
                    {
                        Debug.LogWarning("AssetBundles is not exist.");
                    }
                    break;

                case 164:
                    LimitedTimeSaleHelper ltshelper = LimitedTimeSaleHelper.Instance;
                    if (ltshelper.CurrentLtsItem != null)
                    {
                        ltshelper.UnregisterLtsItem();
                    }
                    else
                    {
                        List<LTSItem> ltsconfigs = LimitedTimeSaleConfig.Current.items;
                        for (int i = 0; i < ltsconfigs.Count; i++)
                        {
                            if (ltsconfigs[i].type == 0)
                            {
                                ltshelper.TryFindNewItem(TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds),
                                    ltsconfigs[i]);
                                break;
                            }
                        }
                        UILimitedTimeSaleEntry.Current.CheckThenShowContent();
                    }
                    break;
                case 165:
                    LimitedTimeSaleHelper ltshelper1 = LimitedTimeSaleHelper.Instance;
                    if (ltshelper1.CurrentLtsItem != null)
                    {
                        ltshelper1.UnregisterLtsItem();
                    }
                    else
                    {
                        List<LTSItem> ltsconfigs1 = LimitedTimeSaleConfig.Current.items;
                        for (int i = 0; i < ltsconfigs1.Count; i++)
                        {
                            if (ltsconfigs1[i].type == 1)
                            {
                                ltshelper1.TryFindNewItem(TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds),
                                    ltsconfigs1[i]);
                                break;
                            }
                        }
                        UILimitedTimeSaleEntry.Current.CheckThenShowContent();
                    }
                    break;
                case 166:
                    IAPItem item = new IAPItem();
                    item.iapKey = "com.galroro.fruitmatch.casual.sale499";
#if !UNITY_ANDROID || UNITY_IOS
                    item.iapKey = item.iapKey.Replace("casual", "diver");
#endif
                    item.defaultPrice = 5.00f;
                    item.awardItems = new List<SystemAwardItem>();
                    for (int i = 0; i < changeNum; i++)
                    {
                        item.awardItems.Add(new SystemAwardItem(SysteItemType.Prop, 3, 99));
                    }
                    LimitedTimeSaleBoxInfo boxInfo = new LimitedTimeSaleBoxInfo();
                    boxInfo.iapItem = item;
                    PopupPanelManager.Current.ShowLtsBox(1, "dailysale1", boxInfo);
                    OnClose();
                    break;
                case 167:
                    IAPItem item1 = new IAPItem();
                    item1.iapKey = "com.galroro.fruitmatch.casual.sale499";
#if !UNITY_ANDROID || UNITY_IOS
                    item1.iapKey = item1.iapKey.Replace("casual", "diver");
#endif
                    item1.defaultPrice = 5.00f;
                    item1.awardItems = new List<SystemAwardItem>();
                    for (int i = 0; i < changeNum; i++)
                    {
                        item1.awardItems.Add(new SystemAwardItem(SysteItemType.Prop, 3, 99));
                    }
                    LimitedTimeSaleBoxInfo info1 = new LimitedTimeSaleBoxInfo();
                    info1.iapItem = item1;
                    PopupPanelManager.Current.ShowLtsBox(0, "dailysale1", info1);
                    OnClose();
                    break;
                case 168:
                    GameManager.Instance.lastLevelResult = LevelResult.Win;
                    GameManager.Instance.User.levelAwardDiamonds = UnityEngine.Random.Range(5, 15);
                    if (ChristmasController.Instance != null)
                    {
                        ChristmasController.Instance.CollectLevelDiamonds();
                    }
                    OnClose();
                    break;
                case 169:
                    int duration_num4 = 12 * 60 * 60;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out duration_num4);
                    }
                    ChristmasManager.Instance.OpenActivity(duration_num4);
                    OnClose();
                    break;
                case 170:
                    ChristmasManager.Instance.CloseActivity();
                    break;
                case 171:
                    int box = 0;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out box);
                        if (box > GameManager.Instance.User.GetDataModel<ChristmasDataModel>().MaxLevel)
                        {
                            GameManager.Instance.User.GetDataModel<ChristmasDataModel>().SetLevel(box);
                        }
                    }
                    else
                    {
                        GameManager.Instance.User.GetDataModel<ChristmasDataModel>().NewLevel();
                    }
                    OnClose();
                    break;
                case 172:
                    PopupPanelManager.Current.ShowChristmasLevelSuccBox();
                    OnClose();
                    break;
                case 173:
                    int btnNum = 0;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out btnNum);
                        ChristmasManager.Instance.ChristmasEnergyModel.ChangeEnergy(btnNum);
                        if (btnNum > 0) {
                            Tracker.Instance.TrackGotChBell(btnNum, 3);
                        }
                    }
                    OnClose();
                    break;
                case 174:

                    ModelBinder.OnPropChanged(ModelPropKey.OnElimRedOrGreenElement.ToString(), 999);
                    ModelBinder.OnPropChanged(ModelPropKey.OnRedOrGreenFlyToPower.ToString(), 999.0f);

                    break;
                case 175:
                    if (EightLevelsZoneManager.Instance.AssetBundleExist())
                    {
                        int duration_num5 = 12 * 60 * 60;
                        if (_inputField.text != string.Empty)
                        {
                            int.TryParse(_inputField.text, out duration_num5);
                        }
                        EightLevelsZoneManager.Instance.OpenActivity(1, duration_num5);
                        OnClose();
                    }
                    else
                    {
                        Debug.LogWarning("AssetBundles is not exist.");
                    }
                    break;
                case 176:
                    EightLevelsZoneManager.Instance.CloseActivity();
                    OnClose();
                    break;
                case 177:
                    User.GetDataModel<EightLevelsZoneDataModel>().Reset();
                    OnClose();
                    break;
                case 178:
                    int level_index_num1 = 0;
                    if (_inputField.text != string.Empty)
                    {
                        int.TryParse(_inputField.text, out level_index_num1);
                    }
                    level_index_num1 = Mathf.Clamp(level_index_num1, 0, 7);
                    if (level_index_num1 >= 3)
                    {
                        User.GetDataModel<EightLevelsZoneDataModel>().CurrentStage = 1;
                        level_index_num1 -= 3;
                    }
                    else
                    {
                        User.GetDataModel<EightLevelsZoneDataModel>().CurrentStage = 0;
                    }
                    User.GetDataModel<EightLevelsZoneDataModel>().CurrentLevelIndex = level_index_num1;
                    OnClose();
                    break;
                case 179:
                    if (changeNum == 0)
                    {
                        changeNum = 2 * 60 * 60;
                    }
                    OnlineSaleManager.Instance.OpenActivity(changeNum);
                    OnClose();
                    break;
                case 180:
                    OnlineSaleManager.Instance.CloseActivity();
                    OnClose();
                    break;
                case 181:
                    if (changeNum != 0)
                    {
                        OnlineSaleItem onlineSaleItem = OnlineSaleConfig.Instance.items.Find((OnlineSaleItem obj) => { return obj.id == changeNum; });
                        if (onlineSaleItem != null)
                        {
                            User.GetDataModel<OnlineSaleDataModel>().ItemId = changeNum;
                        }
                    }
                    OnClose();
                    break;
                case 182:
                    PopupPanelManager.Current.ShowGeneralBox<AddStartPropBox>(PopupPanelWayType.SLIDE_UP, null, false, "Cheate");
                    OnClose();
                    break;
                case 183:
                    AssetBundleLogger.isDebug = true;
                    OnClose();
                    break;
                case 184:
                    AssetBundleLogger.isDebug = false;
                    OnClose();
                    break;
                case 185:
                    AdManager.IsAdDataDebug = true;
                    OnClose();
                    break;
                case 186:
                    AdManager.IsAdDataDebug = false;
                    OnClose();
                    break; 
            }
        #endregion
    }

    public static void RestartLv()
    {
        int level = GameManager.Instance.currLevel;
        GameManager.Instance.GotoLevelScene(level,GameManager.Instance.levelPlaySource);
    }

    void UnlockLv()
    {
        string levelStr = _inputField.text;
        int levelNum;
        bool isN = Int32.TryParse(levelStr, out levelNum);
        if (!isN)
        {
            return;
        }
        int lastLvl = User.CurrMaxLevel + 1;
        for (int i = lastLvl; i <= levelNum; i++)
        {
            LevelStatus ls = User.GetLevelStatus(i);
            ls.Stars = 1;
            ls.Score = 1000;
        }
    }

    void SetTutorial()
    {
        string str = _inputField.text;
        int num = System.Convert.ToInt32(str);
        Debug.LogWarning(" set tu " + num);
        User.TutorIndex = num;
    } 

    void SetGroupId()
    {
        string groupIdString = _inputField.text;
        int localGroupId = GameManager.Instance.ReadLocalGroupId();
        int groupId = 0;
        int.TryParse(groupIdString, out groupId);

        AlertInfo alertInfo = new AlertInfo();
        if (groupId != localGroupId)
        {
            int MAX_GROUP_ID = GameConfig.CONF_VERSIONS.Length;
            if (groupId < -1 || groupId >= MAX_GROUP_ID)
            {
                alertInfo.content = "Failed! The group ID range is [-1, " + (MAX_GROUP_ID - 1) + "].";
            }
            else
            {
                bool success = GameManager.Instance.WriteLocalGroupId(groupId);
                if (success)
                {
                    alertInfo.content = "Successfully! The group ID(" + localGroupId + " --> " + groupId + "). Please restart the game.";
                    alertInfo.onCancel = alertInfo.onClose = alertInfo.onEnsure = alertInfo.escapeEvent = Application.Quit;
                }
                else
                {
                    alertInfo.content = "Failed! Can not save the new group ID.";
                }
            }
        }
        else
        {
            _inputField.text = localGroupId.ToString();
            alertInfo.content = "The current group ID is already " + groupId + ". Please input a new value.";
        }
        PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_GroupIdChanged, alertInfo);
    }

    void SetDebugSounds()
    {
        string input = _inputField.text;
        if (string.IsNullOrEmpty(input))
        {
            SoundManager.Instance.SetDebugSounds();
        }
        else
        {
            SoundManager.Instance.SetDebugSounds(input.Split(','));
        }
        Debug.LogFormat("当前调试音效列表：[{0}]", SoundManager.Instance.GetDebugSounds());
    }

    void clearBg()
    {
        for (int i = this.bg.childCount - 1; i >= 0; --i)
        {
            Transform child = bg.GetChild(i);
            GameObject.Destroy(child.gameObject);
        }
    }

    void GoToZone()
    {
        string cStr = _inputField.text;
        int cZone = 0;
        bool isN = int.TryParse(cStr, out cZone);
        if (isN)
        {
            if (cZone >= 1 && cZone <= GameConfig.Instance.maxZone)
            {
                MapController.current.SwitchZone(cZone);
            }
            else
            {
                AlertInfo alertInfo = new AlertInfo();
                alertInfo.content = string.Format("Can not find zone({0})!\nZone Range: [{1}, {2}]", cStr, 1, GameConfig.Instance.maxZone);
                PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_GroupIdChanged, alertInfo);
            }
        }
    }

    void GoToLevel()
    {
        string cStr = _inputField.text;
        int cLv = 0;
        int.TryParse(cStr, out cLv);
        if (GameConfig.Instance.HasLevel(cLv))
        {
            GameManager.Instance.GotoLevelScene(cLv, LevelLaunchSource.Normal);
        }
        else
        {
            AlertInfo alertInfo = new AlertInfo();
            alertInfo.content = string.Format("Can not find level({0})!", cStr);
            PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_GroupIdChanged, alertInfo);
        }
    }

    #region Sim Level
    private void ShowSimView()
    {
        if(_simView == null)
        {
            _simView = transform.Find("SimView").gameObject;
            _toggleSimSingle = transform.Find("SimView/Content/ToggleSingle").GetComponent<Toggle>();
            _inputSimSingleTestTimes = transform.Find("SimView/Content/ToggleSingle/InputTestTimes").GetComponent<InputField>();
            _textSimSingleLastResult = transform.Find("SimView/Content/ToggleSingle/TextLastResult").GetComponent<Text>();
            _toggleSimMulti = transform.Find("SimView/Content/ToggleMulti").GetComponent<Toggle>();
            _inputSimMultiTestId = transform.Find("SimView/Content/ToggleMulti/InputTestId").GetComponent<InputField>();
            _inputSimMultiEndLevel = transform.Find("SimView/Content/ToggleMulti/InputEndLevel").GetComponent<InputField>();
            _inputSimMultiMinLeftSteps = transform.Find("SimView/Content/ToggleMulti/InputMinLeftSteps").GetComponent<InputField>();
            _simTestDataScroller = transform.Find("SimView/Content/TestDataScroller").GetComponent<ScrollRect>();
            _simTestDataListContent = transform.Find("SimView/Content/TestDataScroller/Viewport/Content") as RectTransform;
            _simTestDataView = transform.Find("SimView/Content/TestDataView").gameObject;
            _textSimTestDataName = transform.Find("SimView/Content/TestDataView/Content/TextTestDataName").GetComponent<Text>();
            _textSimUploadInfo = transform.Find("SimView/Content/TestDataView/Content/TextUploadInfo").GetComponent<Text>();
            _btnSimTestDataDelete = transform.Find("SimView/Content/TestDataView/Content/ButtonDelete").GetComponent<Button>();
            _btnSimTestDataUpload = transform.Find("SimView/Content/TestDataView/Content/ButtonUpload").GetComponent<Button>();
            _btnSimTestDataCancel = transform.Find("SimView/Content/TestDataView/Content/ButtonCancel").GetComponent<Button>();
        }

        LevelRobot levelRobot = LevelRobot.Instance;
        _toggleSimSingle.isOn = levelRobot.IsSingleLevelMode;
        _toggleSimMulti.isOn = !levelRobot.IsSingleLevelMode;
        _inputSimSingleTestTimes.text = levelRobot.TestTimes.ToString();
        _textSimSingleLastResult.text = "最近结果：通过率=" + levelRobot.GetSingleLevelTestResult();
        _inputSimMultiTestId.text = levelRobot.TestId;
        _inputSimMultiEndLevel.text = levelRobot.EndLevel.ToString();
        _inputSimMultiMinLeftSteps.text = levelRobot.MinLeftSteps.ToString();
        _inputSimSingleTestTimes.GetComponent<Image>().color = Color.white;
        _inputSimMultiTestId.GetComponent<Image>().color = Color.white;
        _inputSimMultiEndLevel.GetComponent<Image>().color = Color.white;
        _inputSimMultiMinLeftSteps.GetComponent<Image>().color = Color.white;
        UpdateSimTestDataList();
        _simTestDataView.SetActive(false);
        _simView.SetActive(true);
    }

    public void OnSimToggleModeValueChanged(Toggle target)
    {
        if(target == _toggleSimSingle)
        {
            _toggleSimMulti.isOn = !_toggleSimSingle.isOn;
        }
        else
        {
            _toggleSimSingle.isOn = !_toggleSimMulti.isOn;
        }
    }

    public void OnSimBtnStartClick()
    {
        _inputSimSingleTestTimes.GetComponent<Image>().color = Color.white;
        _inputSimMultiTestId.GetComponent<Image>().color = Color.white;
        _inputSimMultiEndLevel.GetComponent<Image>().color = Color.white;
        _inputSimMultiMinLeftSteps.GetComponent<Image>().color = Color.white;
        LevelRobot levelRobot = LevelRobot.Instance;
        if (_toggleSimSingle.isOn)
        {
            levelRobot.IsSingleLevelMode = true;
            bool error = false;
            int testTimes = 0;
            if (int.TryParse(_inputSimSingleTestTimes.text, out testTimes) && testTimes > 0)
            {
                levelRobot.TestTimes = testTimes;
            }
            else
            {
                _inputSimSingleTestTimes.GetComponent<Image>().color = Color.red;
                error = true;
            }
            if(error)
            {
                return;
            }
        }
        else
        {
            levelRobot.IsSingleLevelMode = false;
            bool error = false;
            string testId = _inputSimMultiTestId.text;
            if (!string.IsNullOrEmpty(testId))
            {
                levelRobot.TestId = testId;
            }
            else
            {
                _inputSimMultiTestId.GetComponent<Image>().color = Color.red;
                error = true;
            }
            int endLevel = 0;
            if (int.TryParse(_inputSimMultiEndLevel.text, out endLevel) && endLevel > 0)
            {
                levelRobot.EndLevel = endLevel;
            }
            else
            {
                _inputSimMultiEndLevel.GetComponent<Image>().color = Color.red;
                error = true;
            }
            int minLeftSteps = 0;
            if (int.TryParse(_inputSimMultiMinLeftSteps.text, out minLeftSteps) && minLeftSteps <= 0)
            {
                levelRobot.MinLeftSteps = minLeftSteps;
            }
            else
            {
                _inputSimMultiMinLeftSteps.GetComponent<Image>().color = Color.red;
                error = true;
            }
            if (error)
            {
                return;
            }
        }
        LevelRobot.Instance.StartTest();
        _simView.SetActive(false);
    }

    public void OnSimBtnStopClick()
    {
        LevelRobot.Instance.StopTest();
    }

    public void OnSimBtnBackClick()
    {
        _simView.SetActive(false);
    }

    public void OnSimBtnBackMapClick()
    {
        if (!LevelRobot.IsTesting)
        {
            GameManager.Instance.GotoMapScene();
        }
    }

    public void OnSimTestDataItemClick(Button target)
    {
        string testDataName = target.GetComponentInChildren<Text>().text;
        ShowSimTestDataView(testDataName);
    }

    public void OnSimTestDataBtnDeleteClick()
    {
        string testDataName = _textSimTestDataName.text;
        testDataName = testDataName.Substring(0, testDataName.IndexOf(' '));
        LevelRobot.Instance.DeleteTestData(testDataName, (succ, info) =>
        {
            if (succ)
            {
                _simTestDataView.SetActive(false);
                UpdateSimTestDataList();
            }
        });
    }

    public void OnSimTestDataBtnUploadClick()
    {
        _btnSimTestDataDelete.gameObject.SetActive(false);
        _btnSimTestDataUpload.gameObject.SetActive(false);
        _btnSimTestDataCancel.gameObject.SetActive(false);
        _textSimUploadInfo.gameObject.SetActive(true);
        string testDataName = _textSimTestDataName.text;
        testDataName = testDataName.Substring(0, testDataName.IndexOf(' '));
        LevelRobot.Instance.UploadTestData(testDataName, (succ, info) =>
        {
            StartCoroutine(OnUploadDone(succ, info));
        });
        _textSimUploadInfo.text = "正在上传...";
    }

    public void OnSimTestDataBtnCancelClick()
    {
        _simTestDataView.SetActive(false);
    }

    private void UpdateSimTestDataList()
    {
        string[] testDataNameList = LevelRobot.Instance.GetAllTestDataNames();
        RectTransform scrollContent = _simTestDataListContent;
        RectTransform itemDemo = null;
        int testDataCount = testDataNameList.Length;
        for (int index = 0; index < testDataCount; ++index)
        {
            string testDataName = testDataNameList[index];
            string levelRange = LevelRobot.Instance.GetTestDataLevelRange(testDataName);
            if (index < scrollContent.childCount)
            {
                itemDemo = scrollContent.GetChild(index) as RectTransform;
            }
            else
            {
                itemDemo = Instantiate<RectTransform>(itemDemo);
                itemDemo.SetParent(scrollContent, false);
            }
            itemDemo.name = "Item" + index;
            itemDemo.Find("ButtonName/Text").GetComponent<Text>().text = testDataName + "  关卡 " + levelRange;
            itemDemo.gameObject.SetActive(true);
        }

        for (int index = testDataCount; index < scrollContent.childCount; ++index)
        {
            GameObject itemPart = scrollContent.GetChild(index).gameObject;
            itemPart.name = "Item";
            itemPart.SetActive(false);
        }

        Vector2 contentSize = scrollContent.sizeDelta;
        contentSize.y = testDataCount > 0 ? testDataCount * 70 - 10 : 0;
        scrollContent.sizeDelta = contentSize;
        _simTestDataScroller.verticalNormalizedPosition = 1;
    }

    private void ShowSimTestDataView(string testDataName)
    {
        _textSimTestDataName.text = testDataName;
        _btnSimTestDataDelete.gameObject.SetActive(true);
        _btnSimTestDataUpload.gameObject.SetActive(true);
        _btnSimTestDataCancel.gameObject.SetActive(true);
        _textSimUploadInfo.gameObject.SetActive(false);
        _simTestDataView.SetActive(true);
    }

    private IEnumerator OnUploadDone(bool succ, string info)
    {
        if(succ)
        {
            _textSimUploadInfo.text = "上传成功";
            yield return new WaitForSeconds(2);
            OnSimTestDataBtnDeleteClick();
        }
        else
        {
            _textSimUploadInfo.text = "上传失败\n" + info;
            yield return new WaitForSeconds(5);
            _btnSimTestDataDelete.gameObject.SetActive(true);
            _btnSimTestDataUpload.gameObject.SetActive(true);
            _btnSimTestDataCancel.gameObject.SetActive(true);
            _textSimUploadInfo.gameObject.SetActive(false);
        }
    }

    #endregion
}
