using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Ad placements, as the ad config and the tracking name them.</summary>
public enum AdEntry
{
    interstitialAd_GameAwake,
    interstitialAd_InLevel,
    interstitialAd_LevelFail,
    interstitialAd_LevelPass_ShowInLevel,
    interstitialAd_LevelPass_ShowInMap,
    interstitialAd_LevelStop,
    interstitialAd_Spider_Energy,
    rewardVideoAd_AddEquipment,
    rewardVideoAd_DailyBonus,
    rewardVideoAd_FreeGift_Airplane,
    rewardVideoAd_FreeGift_Airplane_Double,
    rewardVideoAd_FreeGift_Airplane_Watch,
    rewardVideoAd_FreeGift_Icon,
    rewardVideoAd_FreeGift_Icon_Double,
    rewardVideoAd_FreeGift_Icon_Watch,
    rewardVideoAd_FreeGift_Level,
    rewardVideoAd_FreeGift_Level_Double,
    rewardVideoAd_FreeGift_Level_Watch,
    rewardVideoAd_GetEnergy,
    rewardVideoAd_LevelFail_GetStartProp,
    rewardVideoAd_LuckWheel,
    rewardVideoAd_Monopoly_Energy,
    rewardVideoAd_WeekRace_GetAdd5Step,
    rewardVideoAd_WeekRace_GetChance,
}

/// <summary>Ad slots of the server's ad config (names are the config's keys).</summary>
public enum AdSlot
{
    addEquipment,
    addStep,
    dailyBonusReward,
    gameAwake,
    game_pass,
    interstitialInLevel,
    interstitialLevelFail,
    level,
    levelStop,
    level_fail,
    map,
    mapDiamond,
    rewardVideoGetDice,
    rewardVideoWCPFail,
    storeReward,
    weekCompetition,
    win,
}

public enum AdType
{
    interstitial,
    rewardVideo,
}

/// <summary>Counted player actions (achievements and quests store them as ints).</summary>
public enum ActionType
{
    None,
    PassLevel,
    Stars,
    ElimJelly,
    UseEnergy,
    GotEnergy,
}

public enum AwardGainType
{
    BuyAddFive,
    EightLevelsZone,
    FiveLevelsZone,
    levelADDiamond,
    levelFreeDiamond,
    mapADDiamond,
    mapADEnergy,
    Christmas,
}

public enum AwardMailType
{
    Weekrace,
    Monopoly,
}

/// <summary>Icons reported by EvtelorHelper.ClickIcon (the other icons are reported as ints).</summary>
public enum BULogType
{
    Heart = 1,
    Cash = 2,
}

/// <summary>Interstitial ads reported by EvtelorHelper.AdTrack (the rewarded ones are reported as ints).</summary>
public enum EHolaAdType
{
    GameAwake = 3,
    InLevel = 4,
    LevelStop = 5,
    VictoryForward = 8,
    LevelFailBack = 9,
    SpinRunning = 10,
}

/// <summary>Ad sources tracked without an entry of their own.</summary>
public static class TrackAdsSource
{
    public const AdEntry LevelPassAd = AdEntry.interstitialAd_LevelPass_ShowInLevel;
}

public static class TrackEvaluationModule
{
    public const int EvaluateClick = 1;
    public const int FinishFourLevels = 2;
    public const int NoOrLaterEvaluate = 3;
}


/// <summary>PropBuyInfo.type of a buy box opened from the level: 2, the in-level boosters (1 is the start boosters).</summary>
public static class PropBuyFrom
{
    public const int LEVEL = 2;
}

/// <summary>Extra tracking parameters by event name.</summary>
public static class EventParamMappings
{
    public static readonly Dictionary<string, string> mappings = new Dictionary<string, string>();
}

public static class LogProxy
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}

/// <summary>The analytics bridge's user id: the bridge's own on Android, else the tracking id.</summary>
public static class Evtelor
{
    public static string GetUserId()
    {
        if (Application.platform == RuntimePlatform.Android)
            return Holaverse.GetUserId();
        return Tracker.Instance.TrackId.id;
    }
}

public class AlertInfo
{
    public string content = string.Empty;
    public Action onEnsure;
    public Action onCancel;
    public Action onClose;
    public Action escapeEvent;
}

/// <summary>Data of the notification prompt: exitEvent(parameter) runs when it closes.</summary>
public class NoticeBoxInfo
{
    public Func<object, bool> exitEvent;
    public object parameter;

    public NoticeBoxInfo(Func<object, bool> exitEvent)
    {
        this.exitEvent = exitEvent;
    }
}

/// <summary>Data of the magic lamp box: where the lamp was tapped.</summary>
public class MagicLampInfo
{
    public Vector3 position;

    public MagicLampInfo(Vector3 position)
    {
        this.position = position;
    }
}

/// <summary>Tracking source of the cash a new user starts with.</summary>
public static class GainCashResource
{
    public const int NEW_USER_INIT_GIVE = 1;
}

/// <summary>Tracking source of the props a new user starts with.</summary>
public static class GainPropsResource
{
    public const int NEW_USER_INIT_GIVE = 1;
}

public enum MailSourceType
{
    Manual = 0,
    Facebook = 1,
}

public enum MailActionType
{
    Send = 1,
    Reward = 2,
}
