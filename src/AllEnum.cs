using System;
using UnityEngine;

/// <summary>
/// 关卡类型
/// </summary>
public enum LevelRoundType
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting a member shifts every
    /// later value.
    /// </summary>
    Defalut, //默认
    ManualSwap,//手动交换
    ManualProp,//手动道具
}
/// <summary>
/// 游戏开始之前的费用
/// </summary>
public enum LevelStartGotoType
{
    Energy, //生命值
    PropBuy    //道具
}

/// <summary>
/// 限时特卖优惠包触发来源
/// </summary>
public enum LimitedTimeSaleSource
{
    None,
    /// <summary>
    /// 超过最大关卡时间
    /// </summary>
    OverMaxTime,
    /// <summary>
    /// 使用道具通关
    /// </summary>
    UseItems,
    /// <summary>
    /// 失败关卡到达一定次数
    /// </summary>
    LifeDepleted,
    /// <summary>
    /// 消耗钻石数量
    /// </summary>
    DiamondConsumed,
    /// <summary>
    /// 失败关卡次数
    /// </summary>
    FailedMaxLevel,
    /// <summary>
    /// 特定的时间到达
    /// </summary>
    SpecificTimeArrived,
}

/// <summary>
/// 地图头部艺术字播放方向类型
/// </summary>
public enum MapHeadDirType
{
    /// <summary>
    /// 上方
    /// </summary>
    Up,
    /// <summary>
    /// 左侧
    /// </summary>
    Left,
    /// <summary>
    /// 右侧
    /// </summary>
    Right
}

// 匹配类型
public enum MatchType
{
    /// <summary>
    /// 未匹配
    /// </summary>
    None,
	/// <summary>
	/// 横向3以上
	/// </summary>
	Horizontal = 1,	
	/// <summary>
	/// 纵向3以上
	/// </summary>
	Vertical = 2,	
	/// <summary>
	/// 田字型
	/// </summary>
	Foursquare = 4
}

/// <summary>
/// 机关枚举
/// </summary>
public enum MechanismEnum
{
    /// <summary>
    /// 泡泡
    /// </summary>
    Bubble,
    /// <summary>
    /// 泡泡发射器
    /// </summary>
    BubbleNozzle,
    /// <summary>
    /// 泡泡出口
    /// </summary>
    OutBubbleNozzle,
    /// <summary>
    /// 蜂蜜
    /// </summary>
    Honey,
    /// <summary>
    /// 携带蜂蜜的蜂蜜罐
    /// </summary>
    HoneyJar,
    /// <summary>
    /// 华夫饼
    /// </summary>
    Waffle,
    /// <summary>
    /// 蛋糕
    /// </summary>
    CupCake,
    /// <summary>
    /// 椒盐饼
    /// </summary>
    Pretzel,
    /// <summary>
    /// 音符
    /// </summary>
    MusicNote,
    /// <summary>
    /// 果酱
    /// </summary>
    Jam,
    /// <summary>
    /// 携带果酱的果酱罐
    /// </summary>
    JamJar,
    /// <summary>
    /// 携带爆米花的爆米花桶
    /// </summary>
    PopcornBucket,
    /// <summary>
    /// 冰层
    /// </summary>
    IceLayer,
    /// <summary>
    /// 收集物
    /// </summary>
    Collection,
    /// <summary>
    /// 传送带
    /// </summary>
    Conveyor,
    /// <summary>
    /// 苍蝇怪
    /// </summary>
    FlyMob,
    /// <summary>
    /// 礼物
    /// </summary>
    Gift,
    /// <summary>
    /// 巧克力
    /// </summary>
    Chocolate,
    /// <summary>
    /// 染色缸
    /// </summary>
    DyeVat,
    /// <summary>
    /// 烟花
    /// </summary>
    Firework
}
// 混合型顾客
public enum MixedCustomerType
{
    None,
    Monkey,
    Cat,
    Rabbit,
    Dog,
    Fairy,
    Parrot,
    Deer,
    Bear,
    GrandMa,
    Sheep,
    Schnauzer,
    Lady,
    Fox,
    BirdMom,
    Vampire,
    Maize
}

/// <summary>
/// model层通过Get(key)属性获得对应值
/// 每个key为其相应属性
/// </summary>
public enum ModelPropKey
{
//    ----profile
    UserMusic,
    UserSound,
    UserGold,
    UserCash,
    UserProps, // 背包中道具
    UserStartProps, //开局时背包中道具
    UserLevel,
    UserStars,
    UserEnergy,
    UserId,
    UserLevelInfo,
    UserAchievement,
    UserFriendCountAwardLimit,
    UserQuest,
    UserRecord,
    
//    ----level
    LevelMoves,
    LevelStars,
    LevelScore,
    LevelTargets,
    LevelWeeksTargets,
    LevelTargetsInstantly,
    
    UserInfoActive,
    UIBoxOrder,
    FacebookLoginLogout,
    FacebookShare,
//    -----social
    UserFriends,
    FriendMaxLevel,
    FriendsAction,
    FriendsLevelInfo,
    Picture,
    FacebookName,
    SuccessfulSwitch,
    LevelTargetSatisfied,
    OnExitElement,
    OnMaxLevelFailed,
    OnCashReduced,
    OnPropsUsed,
//    ----energy
    OnResetUnLimitedEnergy,
    OnUnLimitedEnergyChanged,
    OnClickUnlimitEnergy,
    // --- message 
    OnMessageNumChange,
    NeedShowUnlimitTip,
//    ----grid
    OnGridCameraMove,
//    ----week race
    OnWeekRaceTotalScoreChanged,
    OnWeekRacePlayTimeChanged,
    OnWeekRaceNewDayStart,
    OnWeekRaceNewActivityStart,
    OnWeekRaceActivityClose,
    OnGotFreeGift,

    OnElimRedOrGreenElement,//redgreen
    OnRedOrGreenFlyToPower//redgreen飞行回落
}
/// <summary>
/// monopoly配置枚举类型
/// </summary>
public enum MonopolyConfEnumsFileEnum
{ 
    /// <summary>
    /// Values are set explicitly, so lookups by number keep working if members are reordered.
    /// </summary>
    monopolyCommonConf = 0,
    monopolyFig = 1,
    monopolyCake = 2,
    monopolyDicesGroup = 3,
    monopolyReward = 4,
}

/// <summary>
/// 全屏色彩炸弹类型
/// </summary>
public enum MultiColorBombType
{
    None,
    /// <summary>
    /// 四格直线色彩炸弹,普通
    /// </summary>
    Four1,
    /// <summary>
    /// 四格方形色彩炸弹，高级
    /// </summary>
    Four2,
    /// <summary>
    /// 五格色彩炸弹
    /// </summary>
    Five,
    /// <summary>
    /// 六格色彩炸弹
    /// </summary>
    Six
}

/// <summary>
/// 音符元素类型
/// </summary>
public enum MusicNoteType
{
    None,
    /// <summary>
    /// 十六分音符
    /// </summary>
    SixteenthNote,
    /// <summary>
    /// 8分音符
    /// </summary>
    EighthNote,
    /// <summary>
    /// 高音类型
    /// </summary>
    GClef
}
/// <summary>
/// 障碍类型，阻挡交换，消除
/// 障碍层使用
/// 例如：椒盐饼等
/// </summary>
public enum ObstacleType
{
    None,
    /// <summary>
    /// 椒盐饼
    /// </summary>
    Pretzel,
    /// <summary>
    /// 泡泡
    /// </summary>
    Bubble,
    Cream,
    Box,
}
/// <summary>
/// Starts at 1, so a default or zeroed OperationType matches no named member.
/// </summary>
public enum OperationType
{
    Exchange = 1,
    UseProp = 2,
    Shuffle = 3,
}
/// <summary>
/// 支付方式
/// </summary>
public enum PaySourceVia
{
    None = 0,
    AddFiveStep,//+5步骤
    BuyPropItem,//购买道具
    EnergyBox,//恢复生命
    UserBar,
    OverMaxTime,//关卡时长超过最大值
    UseItems,//使用道具通关
    LifeDepleted,//超过指定的失败次数
    DiamondConsumed,//消耗了一定钻石
    FailedMaxLevel,//失败关卡
    SpecificTimeArrived,//特定时间
    WeekRaceAddChance,//每周竞赛增加通行次数
    AutoShow,//自动弹出广告
    AddStepGift,
    LuckWheel,//转盘
    DailyBonus,//每日奖励
    DelayBuyFinish,//支付结果延迟弹窗
    DiamondShop,//钻石商店
    MagicLamp,//神灯
    MonopolyEnergy,//大富翁体力
    ChristmasActivity,//圣诞活动入口
    ChristmasBuyEnergy,//圣诞购买体力
    OnlineSale,//安卓在线折扣
}
/// <summary>
/// 平台类型
/// </summary>
[Serializable]
public enum PlatformType
{
    None = 0,
    Facebook = 1,
}
/// <summary>
/// 对象池组类型
/// </summary>
/// 按十位更新

public enum PoolGroup
{
    /// <summary>
    /// Groups step by ten and the units digit carries an hp level, e.g. MiceBox_hp3 = 13 is group
    /// 10 with hp 3; group = value / 10 * 10.
    /// </summary>
    Default      = 00,
  
    //砸蜜蜂盒子
    MiceBox      = 10,     //默认
    MiceBox_hp1  = 11,     //hp1
    MiceBox_hp2  = 12,    //hp2
    MiceBox_hp3  = 13,    //hp3
    MiceBox_hp4  = 14,    //hp4
    //砸链条
    Book         = 20,//默认和链条
    //果冻
    Pretzel     = 30,//默认和小图标，小果冻
    Pretzel_hp1 = 31,
    Pretzel_hp2 = 32,
    Pretzel_hp3 = 33,
    Pretzel_hp4 = 34,
    Pretzel_hp5 = 35,
    //冰
    Ice          = 40,

    Addition = 50,
    
    Cake = 60,

    Invelop        = 70,
}

public enum PoolObjectResource
{
	Resource,
	AssetsBundle
}

public enum PoolPlace
{
    None        = 0,
    /// <summary>
    /// Global sets the low 12 bits and so includes Map (0x1) and Level (0x2); a bitwise test for
    /// either place is also true for Global.
    /// </summary>
    Global      = 0xFFF,
    Map         = 0x1,
    Level       = 0x2,
}

public enum PopupEffectType
{
    NONE,
    SLIDE_UP,
    SLIDE_DOWN,
    SLIDE_LEFT,
    SLIDE_RIGHT,
    FADE,
    JELLY,
}
/// <summary>
/// 面板关闭类型
/// </summary>
public enum PopupPanelCloseType
{
    /// <summary>
    /// 直接关闭
    /// </summary>
    Close,
    /// <summary>
    /// 确认
    /// </summary>
    OK,
    /// <summary>
    /// 去往别的方向
    /// </summary>
    Goto,
    usertouch,
}
/// <summary>
/// 对象池面板类型
/// </summary>
public enum PopupPanelType
{
    Default,                            // 默认
    Add5,                               // +5Move弹窗
    Alert_LevelLocked,
    Alert_CheatAuthChanged,             // 作弊授权改变弹窗
    Alert_GroupIdChanged,               // GroupID改变弹窗
    Alert_StartPropLocked,              // 开局道具未解锁弹窗
    Alert_LtsBox,                       // 限时特卖礼包弹窗
    CheatPanel,
    CongratulationTip,                  // 祝贺弹窗
    DiamondShop,                        // 钻石商店面板
    Endbox,                             // 其他
    Endboxwin,                          // 胜利箱
    FailAdBox,                          // 关卡失败广告
    EnergyBox,
    FacebookConnectBox_Auto,            // Facebook 自动弹窗
    FacebookConnectBox_Award,           // Facebook 奖励弹窗
    FacebookConnectBox_Got,             // Facebook 拿取弹窗
    FacebookLoginSucc,                  // FB账号登陆成功
    FacebookLoginFailed,                // FB账号登陆失败
    FacebookLogout,                     // FB账号登出确认
    LevelRequirePreview,
    Notifications,                      // 网络提示
    QuitConfirm,
    StartBox,
    PropBuyBox,
    PropBuyPromptBox,
    PurchasePromptBox_Succ,             // 实际支付箱_成功
    PurchasePromptBox_Failed,           // 实际支付箱_失败
    PurchasePromptBox_Cancel,           // 实际支付箱_取消
    PurchasePromptBox_CheckTimeOut,     // 实际支付箱_校验超时
    SendMessageBox,
    TutoBtn_Bottom_Panel,
    TutoBtn_Center_Panel,

    DailyBonus,

    DailyBonusRewardBox,

    Evaluation,
    AskForMailFB,
    AskForMailAuto,
    AskForMailInput,

    FailedToGetEmail,
    SucceedToGetEmail,
    LimitedTimeSale,//限时特卖礼包

    FriendAwardBox,

    ShareBox,
    AchievementAwardBox,
    SkipQuestBox,
    QuestCompeletedBox,

    InstanceLevelStartBox,
    InstanceTryAgainBox,
    InstanceLevelIntroBox,
    LevelActivityStartBox,

    InstancePassRewardBox,
    InstanceTimeRewardIntroBox,
    InstanceTimeRewardBox,
    InstanceLevelFailBox,
    InstanceLevelSuccBox,
    InstanceUserReplacedBox,
    InstanceTimeUpBox,
    GetUnLimitEnergyTipBox,
    FacebookLikeBox_Like,
    FacebookLikeBox_Reward,

    DeepLinkRewardBox,
    DeepLinkConnectFailedBox,

    UpdateTipsBox,//更新提示

    LoadingPanel,//加载界面
    ConnectFailBox,//连接失败页面
    WeekRaceStartBox,//Week-Race--开始箱
    WeekRaceEndBox,//Week-Race--结束箱
    WeekRaceGetChanceBox,//Week-Race--获取搜索箱
    WeekRaceRewardBox,//Week-Race--奖励箱
    WeekRaceUI,
    FirstPayBox,//超低价优惠包
    WeekRaceShareSuccess,//Week-Race--分享成功
    WeekRaceShareFail,//Week-Race--分享失败
    WeekRaceShareCancel,//Week-Race--分享取消
    DownloadBox,//获取关卡分组后弹出
    FreeGiftBox,//新的免费礼物箱（没有暂无免费礼物
    LuckWheel,//幸运转盘
    SubscriptionBox,//订阅优惠

    MagicLampBox,//神灯许愿

    MonopolyEnergyBox,//大富翁体力不足不可开始弹窗
    MonopolyAwardBox,//大富翁获得奖励
    LuckWheelBeforeLevelBox,//功能入口转盘关流程
    MonopolyStartBox,//开始弹窗

    CircusLotteryBox,//马戏团齿轮抽奖
    CircusLevelSuccBox, //马戏团结算 win
    CircusLevelFailBox, //马戏团结算 fail

    BalloonSkinChangeBox,//气球更换皮肤弹窗

    TastyCircusAwardBox,//美食世界获得奖励
    TastyCircusPassAwardBox,//美食世界过关奖励
    TastyCircusStartBox,//美食世界开始弹窗

    BallSkinChangeGuideBox,//巨额鸟更换皮肤引导弹窗

    //万圣节
    HalloweenHatLevelStartTipBox, //进入关卡
    HalloweenHatLevelEndTipBox,//结算
    HalloweenHatLevelLotteryBox,//帽子抽奖
    HalloweenPassAwardBox,//过关新授
    HalloweenAwardBox,//獲得道具
    HalloweenLotteryBox,
    HalloweenStartBox,
    UpdateRewardBox,
    HalloweenLevelSuccBox,
    HalloweenLevelFailBox,

    FiveLevelsZoneBox,//五关活动宣传
    FiveLevelsZoneViewBox,//五关活动入口标签页预览

    AddStartPropBox,

    //圣诞
    ChristmasStartBox,//开始弹窗
    ChristmasLevelSuccBox,//结算
    ChristmasLevelFailBox,//结算
    ChristmasTaskBox,//任务
    ChristmasAwardBox,//獲得道具
    ChristmasEnergyBuyBox,//买铃铛
    ChristmasLevelRetryBox,

    //八关活动
    EightLevelsZoneStartBox,//开始弹窗
    EightLevelsZoneFinishBox,//进度完结弹窗
    OnlineSaleBox,//安卓在线折扣弹窗
    ADMaskBox,//设置广告蒙板
}
/// <summary>
/// 弹出面板动画类型
/// </summary>
public enum PopupPanelWayType{
    Normal,
    Recover,
    SLIDE_UP,
    SLIDE_DOWN,
    SLIDE_LEFT,
    SLIDE_RIGHT,
    Jelly,
    Popup,
}
/// <summary>
/// 空间隧道类型
/// </summary>
public enum PortalType
{
    In,
    Out,
    
}
/// <summary>
/// 道具枚举，对应配置表sheet名
/// </summary>
/// 文件后缀枚举
public enum PropConfEnum
{
    /// <summary>
    /// Order here must match PropConfcnEnum and PropsType minus one (spoon 0 = Spoon 1), or the two
    /// config enums stop matching each other.
    /// </summary>
    spoon, 
    cross, 
    color, 
}
/// <summary>
/// 道具枚举，对应配置表sheet名
/// </summary>
/// sheet名枚举
public enum PropConfcnEnum
{
    spoon = 0,
    cross = 1,
    color = 2,
}
/// <summary>
/// 道具类型（双击形成）
/// </summary>
[Serializable]
public enum PropsType
{
	None,
	/// <summary>
	/// These values are declared explicitly, so Add5Moves stays 4 even if members are reordered.
	/// </summary>
	Spoon = 1,			                // 勺子
	Cross = 2,                          // 横线交叉道具
    ColorBomb = 3,                      // 色彩炸弹道具
    Add5Moves = 4,                      // 加5步道具
    Weeks = 5, //时钟道具                                   
    RedGreenPower = 6,
}
/// <summary>
/// 任务试图类型
/// </summary>
public enum QuestIllustrationEnum
{
    redJelly = 0,
    blueJelly = 1,
    yellowJelly = 2,
    brownJelly = 3,
    greenJelly = 4,
    purpleJelly = 5,
    color = 6,
    clover = 7,
    strip = 8,
    square = 9,
    clover_strip = 10,
    clover_square = 11,
    clover_color = 12,
    clover_clover = 13,
    strip_square = 14,
    strip_strip = 15,
    strip_color = 16,
    square_square = 17,
    square_color = 18,
    color_color = 19,
    star = 20,
    level = 21,
}

// 关卡开始的信息框类型
public enum RequireType
{
    LevelRequirePreview,    //因为有关卡依赖需弹出提示
    LevelTopBar,            //关卡需求弹窗
    LevelFailed,            //关卡失败
    LevelWin
}
public struct RoundData
{
    public int roundId;//回合id
    public RoundType roundType;
    public long roundTime;//回合时间
    public int subId;
}

// 回合类型
public enum RoundType
{
    /// <summary>
    /// Explicit 0 and 1 so a zeroed RoundData has roundType State.
    /// </summary>
    State = 0, // 以状态变化为结束来结束
    Operation = 1, // 以首个状态变化为结束来结束
}

public enum SceneType
{
    LauncherScene,      // 对应 LauncherScene（游戏启动界面）
    LoadingScene,       // 对应 LoadingScene（loading界面）
    MapScene,           // 对应 MapScene（世界地图界面）
    LevelScene,         // 对应 LevelScene（关卡界面）
    LevelEditorScene,   // 对应 LevelEditorScene（编辑器界面）
}
/// <summary>
/// 分享类型
/// </summary>
public enum ShareType
{
    None = 0,//无分享
    NeverGiveUp,//永不放弃
    LuckyBaby,//幸运宝宝
    BombMaker,//制造炸弹
    ColorBombTrigger,//色彩炸弹爆炸
    ThrillingPass,//惊险通过
    WeekRaceFirstGetLemon,//柠檬，第一个奖杯
    WeekRaceFirstSurpassSelf,//突破自己，第一次关区获得
    WeekRaceLevelEnd,//实时战报关内分享
    WeekRaceStageReward,//获得阶段奖励分享
    WeekRaceEndReward, //获得最终奖励分享
}

// 弹出框要用的回调类型
public delegate void ShowPanelDelegate(params object[] objs);

public enum SideBarStatus
{
    Init,
    Close, //全部关闭
    Message,
    Quest,
    Achievement
}
public enum StartBombConfEnum
{
    /// <summary>
    /// Ordinal here is StartBombType minus one, e.g. stripAndSquare is 3 here and 4 there; keep
    /// both lists in the same order.
    /// </summary>
    threeButterfly, 
    stripAndButterfly,
    squareAndButterfly,
    stripAndSquare, 
    twoStrip,       
    twoSquare,      
    color,          
    colorAndButterfly, 
    colorAndStrip,     
    Strip,          
    Square,        
}
[Serializable]
public enum StartBombType
{
    threeButterfly = 1,             //武装蝴蝶
    stripAndButterfly = 2,          //草莓蝴蝶
    squareAndButterfly = 3,         //巧克力蝴蝶
    stripAndSquare = 4,             //草莓巧克力
    twoStrip = 5,                   //双草莓
    twoSquare = 6,                  //双巧克力
    color = 7,                      //色彩
    colorAndButterfly = 8,          //色彩蝴蝶
    colorAndStrip = 9,               //色彩草莓
    strip = 10,
    square = 11,
}
/// <summary>
/// 开始道具类型，对应配置表sheet名
/// </summary>
/// 文件后缀枚举
public enum StartPropConfEnum
{
    /// <summary>
    /// Has one member more than StartPropConfcnEnum; the first three share ordinals 0 to 2.
    /// </summary>
    startStrip, 
    startSquare, 
    startColor, 
    startColorButterfly, 
}

/// <summary>
/// 开始道具类型，对应配置表sheet名
/// </summary>
/// sheet名枚举
public enum StartPropConfcnEnum
{
    startStrip = 0,
    startSquare = 1,
    startColor = 2,
}
/// <summary>
/// 开始道具类型
/// </summary>
public enum StartPropType
{
	None,
	Stripe,			                // 条纹			-- 含义类推
	Square,                         // 方形
    ColorBomb,                      // 色块
    Butterfly,                      // 蝴蝶
}

/// <summary>
/// 使用64位，以便同时保存单元格状态和元素信息
/// </summary>
public enum StateMask : ulong
{
    /// <summary>
    /// Low 32 bits hold cell flags and packed element fields; ElementHp sits in bits 32 to 34.
    /// </summary>
    CellNotNull = 1 << 0, // 是否有效单元格,默认为1,隐藏区块为0
    CellHasCollection = 1 << 1, // 是否有收集物,为1
    CellHasConveyer = 1 << 2, //传送带
    CellHasDyerug = 1 << 3, // 染色地毯
    /// <summary>
    /// Mask of bits 4 to 7 (0xF0); read with (state &amp; AdditionUp) &gt;&gt; AdditionUpTrans.
    /// </summary>
    AdditionUp = 0xFu << 4, // 共4层扩展位
    /// <summary>
    /// Shift amount, not a flag; never test it with bitwise AND against a state.
    /// </summary>
    AdditionUpTrans = 4, // 共4层扩展位的右移量
    CellHasIce = 1 << 8, // 冰
    CellHasPretzel = 1 << 10, // 椒盐饼
    CellHasBubble = 1 << 11, // 泡泡
    /// <summary>
    /// Eight bits, 12 to 19; e.g. type 5 is stored as 5 &lt;&lt; 12 = 0x5000.
    /// </summary>
    ElementType = 0xFFu << 12,
    ElementTypeTrans = 12,//将元素移动到0为开始的位置 也就是16进制第3位开始
    /// <summary>
    /// Four bits 20 to 23, so at most 16 colors.
    /// </summary>
    ElementColor = 0xFu << 20, // color
    ElementColorTrans = 20,
    ElementSubType = 0xFu << 24, //subtype
    ElementSubTypeTrans = 24,
    CellHasRoad = 1 << 28, // 路径
    CellHasJam = 1 << 29, //果酱
    CellHasHoney = 1 << 30, //蜂蜜
    /// <summary>
    /// 1u keeps the shift unsigned; a signed 1 &lt;&lt; 31 would be negative and sign-extend when
    /// converted to ulong.
    /// </summary>
    CellHasCloud = 1u << 31,  //云
    /// <summary>
    /// The cast makes the shift 64-bit; a 32-bit 0x7u &lt;&lt; 32 wraps to a shift of 0. Three bits
    /// allow hp 0 to 7.
    /// </summary>
    ElementHp = (ulong)0x7u << 32,
    ElementHpTrans = 32,
    /// <summary>
    /// Covers only bits 0 to 31, so it excludes ElementHp.
    /// </summary>
    All = 0xFFFFFFFFu, // 低32位所有状态
}

[Serializable]
public enum SubscribeType
{
    Sub,
    Claim,
}
public enum SwapType
{
    /// <summary>
    /// Each value is the sum of two bits, one per swapped piece; Color_Color = 16 + 32 = 48.
    /// </summary>
    None = 0,
    /// <summary>
    /// Normal is bit 0 alone; Color and Dye add it when the other piece is plain.
    /// </summary>
    Normal = 1 << 0,

    /// <summary>
    /// Fish_Fish is 2 + 4 = 6, not Fish doubled, so the bit chosen for a piece depends on its
    /// partner; compare whole values rather than testing single bits.
    /// </summary>
    Fish_Fish = (1 << 1) + (1 << 2),

    Striped_Fish = (1 << 1) + (1 << 3),
    Striped_Striped = (1 << 2) + (1 << 3),

    Square_Fish = (1 << 1) + (1 << 4),
    Square_Striped = (1 << 2) + (1 << 4),
    Square_Square = (1 << 3) + (1 << 4),

    Color = (1 << 0) + (1 << 5),
    Color_Fish = (1 << 1) + (1 << 5),
    Color_Striped = (1 << 2) + (1 << 5),
    Color_Square = (1 << 3) + (1 << 5),
    Color_Color = (1 << 4) + (1 << 5),

    Dye = (1 << 0) + (1 << 6),
    Dye_Fish = (1 << 1) + (1 << 6),
    Dye_Striped = (1 << 2) + (1 << 6),
    Dye_Square = (1 << 3) + (1 << 6),
    Dye_Color = (1 << 4) + (1 << 6),
    Dye_Dye = (1 << 5) + (1 << 6),
}

public enum SysteItemType
{
    StartProp = 1,// 配置表中StartProps
    Prop = 2,     // 配置表中Props
    Energy = 3,	// 配置表中Energy
    UnlimitEnergy = 4,//配置表中UnlimitEnergy
    Diamond = 5, // 花钻
    AddMove = 6,	// 配置表中Addmove
    StartBomb = 7,// 配置表中StartBombs
    Airship = 8,  // 配置表中Airship
    Balloon = 9,  // 配置表中Balloon
}

public enum TTEvent
{

    OnGameLaunched,

    OnEnterMap,

    OnLevelStart,

    OnRoundStart,

    OnLevelSuccOrFail,

    OnUseProp,

    OnShowLevelStartBox,

    OnClickMsgItem,

    OnFunctionInfoResult,

    OnPurchaseSucc, // Purchase Success

    OnLevelFailed,

    OnDownloadingMapZoneRes,

    OnDownloadingRes,

    OnLevelUICreated,

    OnSyncUserData,

    OnSubscriptionPurchaseFinshed,

    OnAdShow,

    OnNewDayStart,

    OnPurchaseStart, // Purchase Start

    OnLoadingProgress,

    OnWeekFullLemon,

    OnSubscribeBuy,

    OnMonopolyDiceNumChange,

    OnMonopolyActivityChange,

    OnAwardMailEntryChange,

    OnDiceBuySucceed,

    OnBalloonSkinChange,

    OnTastyCircusStart,

    OnTastyCircusEnd,

    OnTastyCircusNewLevel,

    OnTastyCircusNewGroup,

    OnTastyCircusResetLevel,

    OnTastyCircusCoinChange,

    OnTastyCircusEnergyChange,

    OnEnergyModelChange,

    OnGoldPigEnter,//大富翁付费相关

    OnCircusGoldCollect,

    OnHalloweenStart,

    OnHalloweenEnd,

    OnHalloweenNewLevel,

    OnHalloweenNewGroup,

    OnHalloweenResetLevel,

    OnHalloweenCoinChange,

    OnHalloweenEnergyChange,

    OnFiveLevelsZoneStart,

    OnFiveLevelsZoneEnd,

    OnFiveLevelsZoneNewLevel,

    OnFiveLevelsZonePass,

    OnFiveLevelsZoneResetLevel,

    OnApplicationQuitBeforeSave,

    OnPlayCashRefreshAnim, //播放金币增加动画

    OnChristmasStart,

    OnChristmasEnd,

    OnChristmasNewLevel,

    OnChristmasPass,

    OnChristmasGainReward,

    OnSetTutorTriggerData,

    OnSpiderViewPause,
    OnSpiderViewResumePause,

    OnMapSideADEntryChange,//更新广告入口的状态

    CloseADMaskBox,//外层事件：关闭广告的蒙板窗口
}
/// <summary>
/// 免费礼物的入口类型
/// </summary>
public enum TarckFreeGiftType
{
    Plant,
    MapEntry,
    Level
}
/// <summary>
/// 目标配置子项
/// </summary>
[Serializable]
public struct TargetItem
{
    public ItemType type;
    public int subType;
    public ElementColor color;
    /// <summary>
    /// Required count; the target is met once numElim reaches it.
    /// </summary>
    public int numReq;				// 指定数量元素、果冻、预告蛋
    public int numElim;				// 该目标达成的进度数
};
public enum TargetType
{
	None,
	Jelly,
	Bomb,
    Fish,
    Bottle,
    Waffle,
    Gift,
	BearBobble,
    Mob,
    FlyMob,
    CupCake,
    Bear
}
/// <summary>
/// 美食世界金币类型
/// </summary>
public enum TastyCircusCoinGainType
{
    TastyCircusLevelSucc = 1,//马戏团关卡胜利获得
    TastyCircusLevelFail,//马戏团关卡失败减少
    TastyCircusLottery,//马戏团抽奖获得
    TastyCircusPassAward,//过关降低
    Cheat,
}
/// <summary>
/// tasty-Circus配置枚举类型
/// </summary>
public enum TastyCircusConfEnumsFileEnum
{
    tastyCircusConf = 0,
    levelLoseGet = 1,
    levelGroupConf = 2,
    openWheel = 3,
    lottery = 4,
}
/// <summary>
/// 美食世界抽奖券类型
/// </summary>
public enum TastyCircusTicketGainType
{
    TastyCircusLottery = 1,//马戏团抽奖获得
    TastyCircusPassAward,//过关降低
    Cheat,
    CountDownRecover,//自动恢复
}
/// <summary>
/// 时间相关枚举
/// </summary>
public enum TimeConf
{
    hvOffsetDelay,
    squareDelay,
    colorDelay,
    colorOffsetDelay,
    fishDelay,
    dyeDelay,
    dyeOffsetDelay,
    combinTriggerDelay,
    specialDelay
}
public enum TrackActivityRewardId
{
    FiveLevelRank = 1,
    FiveLevelPassLevel = 2,
    WeekRaceStage = 3,
    WeekRaceRank = 4,
}
public enum TrackActivityRewardName
{
    FiveLevel,
    WeekRace,
}

public enum TrackAdsAction
{
    ShowEntry = 1,
    ClickEntry,
    BeginPlay,
    PlayFailed,
    PlayOver,
    RewardBonus,
    PlayFailedWithReward,
    /// <summary>
    /// Set to 8 explicitly; it also follows from the previous member, so reordering above it breaks
    /// the sequence.
    /// </summary>
    TryShowButLose = 8,
    RewardBonusCheat = 99,
}

public enum TrackAdsLoseCause
{
    None = 0,
    NotReady,
    NoMTConfig,
    HasPaid,
    MTNotOpen,
    MTLevelNotEnough,
    AVDNotOpen,
    AVDLevelNotEnough,
    GlobalCountEnough,
    CountEnough,
    Countdown,
}

public enum TrackAdsType
{
    AppLovin = 0
}
/// <summary>
/// 圣诞铃铛获得方式
/// </summary>
public enum TrackChristmasBellGainSource
{
    LevelWin = 1,//某个关卡胜利时
    Buy,//花费钻石购买时
    Cheat,
    HatLevelLottery,//帽子抽奖奖励
    CountDownRecover,//自动恢复
}
/// <summary>
/// 发送stat_ene埋点的时候，result字段的所有可能值
/// </summary>
public enum TrackEliminationResult
{
	/// <summary>
	/// Starts at 1, so 0 is never a valid result.
	/// </summary>
	Succ = 1,
	Unswapable,
	Unmatchable,
}
public enum TrackEnterWeekRaceUIType
{
    ClickWeekRaceEntry = 0, // 点击周赛主界面入口
    LeaveWeekRaceLevel = 1, // 结算本关关卡界面
}

public enum TrackFirstPayAction
{
    Open = 1, // 打开
    Buy = 2, //购买
}

public enum TrackFirstPayOpenType
{
    None = 0,
    Auto = 1, // 自动出现
    Click = 2, //点击进入
}

public enum TrackFirstPayPanelType
{
    Shop = 1, // 商店
    AddFive = 2, //+5弹窗
}
/// <summary>
/// 神灯进入类型
/// </summary>
public enum TrackMagicLampEnterType
{
    Auto = 1,
    Manual = 2,
}
/// <summary>
/// //神灯许愿成功和失败
/// </summary>
public enum TrackMagicLampWishState
{
    Start = 1,//许愿
    Success = 2,//成功
}
/// <summary>
/// 埋点mp_dice_get---骰子获得方式
/// </summary>
public enum TrackMonopolyDiceGainSource {
    /// <summary>
    /// 骰子自动恢复
    /// </summary>
    Time = 1,
    /// <summary>
    /// 看视频获得骰子
    /// </summary>
    Video = 2,
    /// <summary>
    /// 钻石购买获得
    /// </summary>
    Buy,
    /// <summary>
    /// 积木箱冲刺获得
    /// </summary>
    Chess,
    Cheat,
    /// <summary>
    /// 掷骰子——骰子用完
    /// </summary>
    Init
}

/// <summary>
/// 埋点优先级设计 mp_pos_type_--位置类型
/// </summary>
public enum TrackMonopolyPosType
{
    Normal=1,
    Prison=2,
    Level=3
}

public enum TrackQuestAction
{
    Appear = 1,
    Skip = 2,
    Complete = 3,
    GetReward = 4,
}
/// <summary>
/// 退出的状态类型
/// </summary>
public enum TrackQuitWeekRaceUIType
{
    Close = 0, // 点击关闭，退场
    PlayWeekRaceLevel = 1, // 进入主界面后打开关卡
    WeekRaceIsOver = 2, // 周赛结束，自动退出
}
/// <summary>
/// 奖励埋点触发来源
/// </summary>
public enum TrackSourceType
{
    WeekRaceStageReward = 100,//周赛分阶段奖励
    WeekRaceEndReward = 101,//周赛最终奖励
}
/// <summary>
/// 转珠配置枚举
/// </summary>
public enum TurnConfEnum
{
    bubble, 
    bubbleMaker, 
    Conveyor, 
    monster, 
    chocolate, 
    recolor, 
    bomb,
}
/// <summary>
/// 触发激活类型
/// </summary>
public enum TutorActiveEnum
{
    Map,
    Level
}
/// <summary>
/// 引导配置枚举
/// </summary>
public enum TutorConfEnumsFileEnum
{
    tutoConf, 
    tutoinswitchscenconf, 
}

/// <summary>
/// 引导消息触发类型
/// </summary>
public enum TutorTriggerType
{
	None = 0,
	OnLevelStart,	// 开始关卡后
	OnCollect,		// 收集物掉落并在4%时
	OnTrigger,		// subType控制个类事件的事件
}
/// <summary>
/// 引导消息触发的subType类型
/// </summary>
public enum TutorTriggerSubType
{
    Weeks,
    RedGreenPower,
    DiamondBox
}


[Serializable]
public enum UIButtonStatus
{
    enable,//可点击状态(默认)
    disenable,//不可点击状态
    loading,//以加载状态醒目提示玩家数据已加载的状态
}


public interface UICacheInfo
{
    UIHolderType HolderType();
    bool GlobalCache();
    GameObject CacheGameObject();
}
/// <summary>
/// 点击时动画类型
/// </summary>
[Serializable]
public enum UIElementClickEffectType
{
    None = 0,
    Scale,
}
/// <summary>
/// 出现时动画类型
/// </summary>
[Serializable]
public enum UIElementInEffectType
{
    None=0,
    JellyPop,
}
/// <summary>
/// 常态动画类型
/// </summary>
[Serializable]
public enum UIElementNormalEffectType
{
    None = 0,
    Breath,
    Notice,
    NoticeJump,
    BreathLight,
    BreathHeavy,
    Scale,
}

public enum UIHolderType
{
	Overlay,
	HUD,
	Box,
    Info,
    Effect,
    Temp,
}
/// <summary>
/// 无限体力的获得方式
/// </summary>
public enum UnLimitEnergyGainType
{
	/// <summary>
	/// The trailing numbers follow declaration order; NewVersionAward is 21 and HatLottery 22.
	/// </summary>
	None,				// 0 未定义
	Cheat,				// 1 测试开启
	AchievementAwardBox,// 2 成就
	IAP,				// 3 IAP
	FriendCountAward,	// 4 好友数量达标奖励
	DeepLink,			// 5 好友DeepLink
	ActivityReward,		// 6 活动奖励
	RemotePush,			// 7 远程推送
	BuyDiamondGet,		// 8 购买钻石获得
	FreeGift,           // 9免费体力礼物
    FreeGiftWatchAds,   // 10看广告获得免费体力
    FreeGiftDouble,     // 11广告获得双倍奖励

    LuckWheel,          // 12转盘

    Subscribe,          // 13订阅

    MonopolyActivity,   // 14大富翁活动奖励

    MonopolyGift,       //15大富翁礼物
    MonopolyCake,       //16大富翁蛋糕
    TastyCircusLottery, //17 马戏团抽奖获得
    TastyCircusPassAward,//18 马戏团过关领取
    HalloweenPassAward, //19 万圣节过关奖励
    HalloweenLottery, //20 万圣节抽奖奖励
    NewVersionAward,//版本更新补偿
    HatLottery,//发放无限体力：万圣节帽子获得无限体力
	DeepLinkGetNotInstall,
}
/// <summary>
/// 使用钻石的类型
/// </summary>
public enum UseCashType
{
	/// <summary>
	/// Cheat is -1, so BuyProp takes 0 and later members continue from it.
	/// </summary>
	Cheat = -1,
	BuyProp,
	BuyEnergy,
	BuyAddStep,
	BuyWeekTimes,
    MagicLamp,
    MonopolyEnergy,
    LuckWheel,
    BuyChristmasEnergy,
}

public struct Vector2i
{
    public int x;
    public int y;
}
/// <summary>
/// 华风机类型（怀疑用于时钟怪
/// </summary>
/// 相关资源 WaffleObstacle
public enum WaffleType
{
    None,
    WeeksObstacle
}


/*
广告播放的时间类型
*/
public enum WinAdShowType{
	afterEnterMap = 0,//Show after ahead the map
    afterShowWinPanel = 1,//Show after show the win panel
}

/// <summary>
/// 圣诞配置枚举
/// </summary>
public enum christmasConfEnum
{
    christmasBellsMax, 
    christmasDiamondPriceOfFullBells, 
    christmasBellsRecoverInterval,
    christmasStartBoosterOpenLevel
}

/// <summary>
/// halloween配置枚举
/// </summary>
public enum halloweenConfEnum
{
    halloweenTickets, 
    halloweenOpenWheelStartGroup, 
    halloweenLotteryType1MaxTime,
    halloweenLevelWinCoin,
    halloweenLevelBombCoin,
    halloweenLotteryNewAward,
    halloweenLotteryPay,
    halloweenLotteryAutoCoin,
    halloweenCoinToDiamond
}

/// <summary>
/// monopoly配置枚举
/// </summary>
public enum monopolyCommonConfEnum
{
    monopolyDiceMax, 
    monopolyDiamondPriceOfFullDice, 
    monopolyDiceRecoverInterval,
    monopolyDiceAdEarnLimit,
    monopolyDiceMax6Time,
    monopolyLevelInitial,
    monopolyLevelMedium,
    monopolyLevelHard,
    monopolyCakeMaterial,
    monopolyIncrease,
    monopolyCloseReward,
    monopolyCloseLoopReward,
    monopolyBuyDice,
    monopolyDiamondPriceOfBuyDice
}

/// <summary>
/// tasty-Circus配置枚举
/// </summary>
public enum tastyCircusConfEnum
{
    tastyCircusTickets, 
    tastyCircusOpenWheelStartGroup, 
    tastyCircusLotteryType1MaxTime,
    tastyCircusLevelWinCoin,
    tastyCircusLevelBombCoin,
    tastyCircusLotteryNewAward,
    tastyCircusLotteryPay,
    tastyCircusLotteryAutoCoin,
    tastyCircusCoinToDiamond,
}

/// <summary>
/// 引导开关配置枚举
/// </summary>
public enum tutoinswitchscenconfEnum
{
    match3, 
    lineBomb, 
    toyMode, 
    squareBomb, 
    colorBomb,
    match4Bomb,
    match4BombFly,
    dropMode,
    jamMode,
    walkingMode
}
