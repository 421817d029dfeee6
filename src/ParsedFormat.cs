using System.Collections.Generic;

/// <summary>
/// Conf enums file enum.
/// </summary>
public enum ConfEnumsFileEnum
{
    /// <summary>
    /// Members after CommonConf take implicit values counting up from 0 (PropConf is 10,
    /// CommonConfcn is 30). Inserting or reordering a member renumbers every later one, so new
    /// files belong at the end.
    /// </summary>
    CommonConf = 0,
    OnLineSale,
    TimeLimitedSale,
    IAP,
    HardLevel,
    FiveLevelsZone,
    EightLevelsZone,
    LemonStand,
    Activity,
    ItemTypeConf,
    PropConf,
    StartPropConf,
    StartBombConf,
    witchPitch,
    levelOpenWheel,
    DailyBonus,
    FreeGift,
    add5Roulette,
    Adloseshow,
    Add5Moves,
    DiamondPay,
    PropPay,
    Quest,
    QuestIllustration,
    Achievement,
    FriendCountAward,
    ElimConf,
    BombWeight,
    BombGen,
    LvPropConf,
    CommonConfcn,
    PropConfcn,
    StartPropConfcn,
    Mechanism,
    TurnConf,
    PropPaycn,
    DiamondPaycn,
    IAPcn,
    OldDailyBonus,
    DiscountConf,
}

public enum ItemTypeConfEnum
{
    /// <summary>
    /// Values are explicit, so members can be reordered freely, but changing a number changes which
    /// item type that number names.
    /// </summary>
    StartProp = 0,
    Prop = 1,
    Life = 2,
    UnlimitLife = 3,
    Diamond = 4,
    Addmove = 5,
    StartBomb = 6,
    Airship = 7,
    Balloon = 8,
}

/// <summary>
/// Key activity enum.
/// </summary>
public enum KeyActivityEnum
{
    id = 0,
    rewards = 1,
    levelId = 2,
    zoneName = 3,
    type = 4,
    zoneId = 5,
    needNetwork = 6,
    resetOnFail = 7,
    canRepeat = 8,
    timeReward = 9,
    useRank = 10,
}

/// <summary>
/// Key diamond pay enum.
/// </summary>
public enum KeyDiamondPayEnum
{
    num = 0,
    disNum = 1,
    isDis = 2,
    order = 3,
    icon = 4,
    special = 5,
    iapKey = 6,
    type = 7,
}

public enum KeyOnLineSaleEnum
{
    id = 0,
    saleTitle = 1,
    saleIntro = 2,
    saleContent = 3,
    discount = 4,
    saleSkin = 5,
}

public enum KeyFiveLevelsZoneEnum
{
    id = 0,
    rewards = 1,
    levelId = 2,
}


public enum KeyEightLevelsZoneEnum
{
    id = 0,
    rewards1 = 1,
    levelId1 = 2,
    rewards2 = 3,
    levelId2 = 4,
}

/// <summary>
/// Eight levels zone item.
/// </summary>
public class EightLevelsZoneItem
{
    /// <summary>
    /// A new instance holds four null lists.
    /// </summary>
    public List<SystemAwardItem> _rewards1;
    public List<int> _levelIds1;
    public List<SystemAwardItem> _rewards2;
    public List<int> _levelIds2;
}

/// <summary>
/// Key start bomb conf enum.
/// </summary>
public enum KeyStartBombConfEnum
{
    id = 0,
    awards = 1,
}

/// <summary>
/// Key add5 roulette enum.
/// </summary>
public enum Keyadd5RouletteEnum
{
    key = 0,
    awards = 1,
    /// <summary>
    /// Weights1 to Weights6 are consecutive, so WeightsN equals Weights1 plus N - 1; Weights3 is 4.
    /// </summary>
    Weights1 = 2,
    Weights2 = 3,
    Weights3 = 4,
    Weights4 = 5,
    Weights5 = 6,
    Weights6 = 7,
}

/// <summary>
/// Key add5 moves enum.
/// </summary>
public enum KeyAdd5MovesEnum
{
    times = 0,
    price = 1,
    awards = 2,
}

/// <summary>
/// Key christmas conf enum.
/// </summary>
public enum KeychristmasConfEnum
{
    value = 0,
}

public enum KeychristmasLevelLoseGetEnum
{
    id = 0,
    loseTimes = 1,
    reward = 2,
}

/// <summary>
/// Key christmas level enum.
/// </summary>
public enum KeychristmasLevelEnum
{
    level = 0,
    story = 1,
    reward = 2,
    levelbg = 3,
}

/// <summary>
/// Key halloween conf enum.
/// </summary>
public enum KeyhalloweenConfEnum
{
    value = 0,
}

public enum KeyhalloweenLevelLoseGetEnum
{
    id = 0,
    level = 1,
    reward = 2,
}

public enum KeyhalloweenLevelGroupConfEnum
{
    id = 0,
    number = 1,
    level = 2,
    reward = 3,
}

public enum KeyhalloweenLotteryEnum
{
    id = 0,
    weights = 1,
    type = 2,
    awards = 3,
}

public enum KeyhalloweenOpenWheelEnum
{
    key = 0,
    awards = 1,
    Weights = 2,
}


/// <summary>
/// Same names and values as KeyhalloweenLevelGroupConfEnum, but a distinct type, so moving a value
/// between the two needs a cast.
/// </summary>
public enum KeylevelGroupConfEnum
{
    id = 0,
    number = 1,
    level = 2,
    reward = 3,
}

public enum KeylevelLoseGetEnum
{
    id = 0,
    level = 1,
    reward = 2,
}

/// <summary>
/// Key level open wheel enum.
/// </summary>
public enum KeylevelOpenWheelEnum
{
    /// <summary>
    /// Matches KeyhalloweenOpenWheelEnum member for member, yet the two types aren't
    /// interchangeable without a cast.
    /// </summary>
    key = 0,
    awards = 1,
    Weights = 2,
}
