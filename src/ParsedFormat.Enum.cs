/// <summary>
/// Declares integer-backed enums: keys into the common configuration, function ids, Halloween coin,
/// ticket and config-file kinds, a house skin source, download states, game server request
/// commands, board element types and jelly types. CommonConfEnum and GameServerRequestCmd number
/// their members implicitly from zero in declaration order, while the others give every member an
/// explicit value. Names shared across enums carry different numbers, such as Cheat or HatLottery
/// in the two Halloween enums, so casting a number from one to another changes its meaning.
/// </summary>
public enum CommonConfEnum
{
    // General
    ConfVersion = 0,
    /// <summary>
    /// Members have no explicit values, so each is one more than the member before it, straight
    /// across the group comments: ConfVersion is 0, MaxOpenMap 1, adAble 2 and emailUnlocklevel 8.
    /// Inserting or removing a member renumbers every member after it.
    /// </summary>
    MaxOpenMap,

    // AD
    adAble,
    incetiveAdEnableLevel,
    interstitialAdEnableLevel,
    lemonStandLevelEarnChanceCount,
    lemonStandLevelEarnChanceLimit,
    friendCountAwardEnableLevel,

    // mail
    emailUnlocklevel,
    emailRewardDiamonds,
    subscribeBoxAutoDays,
    subscribeBoxAutoInterval,
    subscribeDays,
    wonderfulLampEnableLevel,
    wonderfulLampEnableDiamonds,
    wonderfulLampTimeLimit,
    wonderfulLampWish,
    wonderfulLampAutoDiamond,

    // vesions
    ConfVersions,
    MaxOpenLevel,
    newVersionmail,

    // energy
    diamondPriceOfFullEnergy,
    energyMax,
    recoverInterval,
    costEnergy,
    isCostWin,
    AddFiveDiamond,

    // Conf general
    initGold,
    initCash,

    // tutor
    OpenTutor,
    hintInterval,
    timeChange,

    // interstitial ad
    interstitialAdEnable,
    interstitialAdWinType,
    interstitialAdWinTime,
    interstitialAdInLevelTime,

    //Elim
    baseElim3,
    /// <summary>
    /// Counting from ConfVersion at 0, baseElim3 above is 36, so this member is 37 and baseElim7 is
    /// 40; these numbers move if any earlier member is added or removed.
    /// </summary>
    baseElim4,
    baseElim5,
    baseElim6,
    baseElim7,
    Jelly,
    IceElim,
    Honey,
    HoneyJar,
    Cake,
    Pretzel,
    Note,
    Toy,
    Bonus,
    CottonCandy,
    Waffle,
    FireWork,
    flower,
    CloudElim,

    //bomb
    IsColorBombTirggerByBomb,
    GenExtraColorInterval,

    //WonderfulLamp
    cameraWaitTime,

    //Diamond Box
    diamondBoxPerLevelGet,

    DirInterval,

    // lemon stand
    lemonBoosterEnableCount,
    diamondSpiderInterval,
    diamondSpiderComeAgainTime,
    diamondSpiderOpen,
    diamondSpiderClose,
    diamondSpiderMaxDiamond,
    mapAutoBoxesOrder,
    dailyBonuesEnableLevel,
    newVersionmailEnableLevel,
    newVersionmailAwards,
    starterPackTimeLimit,
    starterPack,
    NotiLv,

    // Facebook connect
    facebookConnectBoxDiamondAward,
    facebookConnectBoxAutoInterval,
    facebookConnectBoxAutoLevel,

    // Quest
    questEnableLevel,

    // Facebook like
    facebookLikeEnableLevel,
    facebookLikeAward,

    socialAble,
    socialGetEnergyChanceLimit,

    // Activity
    activityEnableLevel,
    activityDelayTime,
    lemonStandEnableLevel,
    lemonStandFreeChanceCount,
    lemonStandAdEarnChanceLimit,
    lemonStandChancePrice,
    lemonStandDailyFreeChanceCount,
    lemonStandGoalCount,
    lemonStandFreeChanceLimit,
    lemonStandAdAddFiveChanceLimit,
    lemonStandAddFiveDiamond,

    // New Version
    freeGiftsEnableLevel,
    freeGiftsChanceLimit,
    freeGiftsLevelEarnChanceCount,
    freeGiftsLevelHappenMove,
    freeGiftsMapHappenInterval,
    freeGiftsNewAward,
    freeGiftsLevelChanceLimit,

    // Ad Lose show
    AdloseType,
    noUseAdBoxAutoChanceLimit,
    noUseAdBoxAutoPayUserChanceLimit,

    //Add5 Lucky Wheel
    add5RouletteEnableLevel,
    add5RouletteFreeChanceInterval,
    add5RouletteOneLevelChanceLimit,
    add5RouletteAdEarnOneLevelChanceLimit,
    add5RouletteDiamond,
    add5RoulettePaySpin,
    add5RouletteNewAward,

    // monopoly
    monopolyEnableLevel,

    // Tasty Circus
    tastyCircusEnableLevel,

    // Witch Pitch
    witchPitchLevel,

    // halloween
    halloweenEnableLevel,

    // five level zone
    fiveLevelsZoneEnableLevel,

    // christmas
    christmasEnableLevel,

    // eight level zone
    eightLevelsZoneEnableLevel,

    // onlinesaleEnbleLevel
    onLineSaleEnableLevel,
}

/// <summary>
/// Every member has an explicit number, so reordering lines changes no value, but the numbers leave
/// gaps: 21 has no member, and the default, 0, matches no name.
/// </summary>
public enum FunctionType
{
    Activity = 1,               //活动区
    DailySales = 2,             //每日特卖
    Holiaday = 3,               //节日特卖
    DailySignIn = 4,            //每日签到
    FacekBookLike = 5,          //脸书关注
    FriendHelp = 6,             //好友助力
    EnergyAd = 7,               //体力视频弹窗
    Mail = 8,                   //期待之礼
    Task = 9,                   //关卡目标
    InformationPush = 10,       //信息推送
    UnLimitEnergy = 11,         //体力计时
    PassAd = 12,                //过关视频弹窗
    MessageCenter = 13,         //消息中心
    BuyDiamondAndGetSomething = 14, //充值有礼
    UpdateTips = 15,            //更新提示
    WeekRace = 16,              // 周赛
    FirstPay = 17,              //首冲
    LevelFailAd = 18,           //失败弹窗
    FreeGift = 19,              //轮子
    LuckWheel = 20,             //银币触发的轮子
    Subscribe = 22,             //订阅相关
    Monopoly = 23,              //大富翁
    MagicLamp = 24,             //神灯
    /// <summary>
    /// The two start-prop ids are 101 and 102 even though they are declared among the 20s; the list
    /// resumes at 25 below them.
    /// </summary>
    LimitedStartPropA = 101,    //前置道具A
    LimitedStartPropB = 102,    //前置道具B
    TastyCircus = 25,           //马戏团
    Halloween = 26,             //万圣节
    WitchPitch = 27,            //女巫刺
    FiveLevelsZone = 28,        //五连关卡
    Christmas = 29,             //圣诞节 
    EightLevelsZone = 30,       // 八连关卡
    OnlineSale = 31,            //节日特卖
}

public enum HalloweenCoinGainType
{
    /// <summary>
    /// Numbering starts at 1, so an unset field of this type holds 0, which is none of the named
    /// members.
    /// </summary>
    LevelSucc = 1,
    LevelFail = 2,
    Lottery = 3,
    PassAward = 4,
    /// <summary>
    /// Cheat and HatLottery are 5 and 6 here, while the ticket enum below gives the same names 3
    /// and 4.
    /// </summary>
    Cheat = 5,
    HatLottery = 6,
}

public enum HalloweenTicketGainType
{
    Lottery = 1,
    PassAward = 2,
    Cheat = 3,
    HatLottery = 4,
    CountDownRecover = 5,
}

public enum HalloweenConfEnumsFileEnum
{
    /// <summary>
    /// Values run from 0 to 4 without gaps.
    /// </summary>
    halloweenConf = 0,
    halloweenLevelLoseGet = 1,
    halloweenLevelGroupConf = 2,
    halloweenLottery = 3,
    halloweenOpenWheel = 4,
}

public enum HouseSkinGainType
{
    /// <summary>
    /// The only member is 1, so the default value 0 has no name.
    /// </summary>
    TastyCircusLottery = 1,
}

/// <summary>
/// Download state.
/// </summary>
public enum DownloadState
{
    None = 0,
    Downloading = 1,
    Done = 2,
    /// <summary>
    /// Waiting is 3, numerically above Done, so a test such as state &gt;= Done also matches
    /// Waiting.
    /// </summary>
    Waiting = 3,
}

/// <summary>
/// Game server request command.
/// </summary>
public enum GameServerRequestCmd
{
    /// <summary>
    /// Members count up from 0 in declaration order: save is 1, getTodayBonus 14 and
    /// requestTastyCircusActivityInfo 29, so a command added anywhere but the end renumbers every
    /// command after it.
    /// </summary>
    user = 0,
    save,
    fbSync,
    levelScores,
    friends,
    sendGift,
    acceptGift,
    getInboxMessages,
    getContinuousLoginInfo,
    getEmailInfo,
    syncFbEmail,
    getMailResult,
    saveEmail,
    clearEmail,
    getTodayBonus,
    getLevelActivityInfo,
    getFunctionInfo,
    getAdConfig,
    getDeeplinkReward,
    addNotifyToken,
    getBuyDiamondActivityInfo,
    getWeekRaceActivityInfo,
    joinWeekRace,
    updateWeekRaceScore,
    claimWeekRaceTotalScoreReward,
    claimWeekRaceEndReward,
    getWeekRaceGroupRankList,
    getLastJoinedWeekRace,
    confirmLastWeekRaceEndReward,
    requestTastyCircusActivityInfo,
}

/// <summary>
/// Board element type.
/// </summary>
[System.Serializable]
public enum ElementType
{
    /// <summary>
    /// The enum is marked Serializable and every member has an explicit number, so moving lines
    /// keeps each value; 19 to 98 are unused before FireWork at 99.
    /// </summary>
    None = 0,
    Jelly = 1,
    Bomb = 2,
    CupCake = 3,
    Waffle = 4,
    HoneyJar = 5,
    MusicNote = 6,
    JamJar = 7,
    PopcornBucket = 8,
    BubbleNozzle = 9,
    CottonCandy = 10,
    Button = 11,
    AddStep = 12,
    WeeksCollection = 13,
    RewardObstacle = 14,
    MultiColorBomb = 15,
    Pumpkin = 16,
    Maize = 17,
    DiamondBox = 18,
    FireWork = 99,
    /// <summary>
    /// Above 100 the values skip 100, 103, 104 and 107 to 109; casting one of those gives an
    /// ElementType that matches no name.
    /// </summary>
    Candy = 101,
    Fish = 102,
    FlyMob = 105,
    Mob = 106,
    Fairy = 110,
    Lollipop = 111,
    FairyDestination = 112,
    Rabbit = 113,
    // Names other versions' callers compare against; no board piece has them.
    JellyCat = 1000,
    JellyDog = 1001,
    JellySheep = 1002,
    JellyCat3 = 1003,
    Cookie = 1004,
    ColorBomb = 1005,
    ChocolateBone = 1006,
    LA_SHANG_LES = 1007,
    MOVING_GROUND = 1008,
    MAKE_PROGRESS_ONLY = 1009,
    Brick = 1010,
    Cake = 1011,
    AngryBirds = 1012,
    Bat = 1013,
    Gift = 1014,
    StickBall = 1015,
    Mantis = 1016,
    SuperDroplet = 1017,
    Empty = 1020,
    Road = 1021,
    RandomRabbit = 1022,
    CandyRange = 1023,
    SugarOre = 1024,
}

/// <summary>
/// Jelly type.
/// </summary>
public enum JellyType
{
    /// <summary>
    /// Normal is 0, the default for an unset JellyType.
    /// </summary>
    Normal = 0,
    ColorGroup = 1,
}
