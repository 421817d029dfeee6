/*
 * Holds the session's daily bonus state and grants rewards. On Start it either fakes a cycle day
 * in cheat mode, hides itself below the unlock level, or asks the server for today's info. A
 * successful reply fills the static model read by UIDailyBonus and its cells, and marks the panel
 * for auto show. RewardDailybonus adds today's item to the user, doubled for subscribers, and
 * tells the server only on the non-ad claim.
 */
using UnityEngine;

public class UIDailyBonusEntry : MonoBehaviour
{
    private static UIDailyBonusEntry _current;
    private bool _needAutoShow;

    /// <summary>
    /// daily bonus info model
    /// </summary>
    public static DailyBonusModel model = new DailyBonusModel();

    /// <summary>
    /// is current play as cheater
    /// </summary>
    public static bool isCheat = false;

    /// <summary>
    /// Advances on each cheat fetch and maps to day (n % 7) + 1, so 0 gives day 1, 6 gives day 7
    /// and 7 wraps back to day 1.
    /// </summary>
    public static int cheatDayIndex = 0;

    public static UIDailyBonusEntry current
    {
        get
        {
            return _current;
        }
    }

    /// <summary>
    /// need auto show  the panel?
    /// </summary>
    public bool needAutoShow
    {
        get
        {
            // True only after a server sync plus a successful fetch that ShowDailyBonusPanel has
            // not yet consumed.
            return GameServerHelper.HadSyncByServer && _needAutoShow;
        }
    }

    [SerializeField]
    public Transform diamandIconPos;

    [HideInInspector]
    public bool isShowing;

    private void Awake()
    {
        _current = this;
    }

    private void OnDestroy()
    {
        _current = null;
    }

    private void Start()
    {
        // The cheat path needs both the game's cheat mode and the static isCheat flag.
        if (GameManager.Instance.IsCheat && isCheat)
        {
            this.ReciveDailyBonusInfoCallBackForCheat();
            return;
        }
        if (GameManager.Instance.User.CurrMaxLevel < CommonConfig.dailyBonuesEnableLevel)
        {
            gameObject.SetActive(false);
            return;
        }
        GameServerHelper.Instance.GetDailyBonusInfo(this.ReciveDailyBonusInfoCallBack);
    }

    public void ShowDailyBonusPanel()
    {
        isShowing = true;
        _needAutoShow = false;
        PopupPanelManager.Current.ShowDailyBonus();
    }

    private void ReciveDailyBonusInfoCallBack(int ret, GameServerRequestItem requstItem, QuabeRex.Utils.MTJSONObject res)
    {
        // Unity null check: the reply can arrive after this object was destroyed.
        if (this == null)
        {
            return;
        }
        if (ret != 0)
        {
            model.succ = false;
            if (isShowing)
            {
                // The network prompt appears only while the panel is marked as showing.
                PromptInfo.Current.ShowPrompt("Please check the network setting");
            }
            Debug.LogWarning("Get daily bonus info failed:" + ret);
            return;
        }

        // When the server reports today as already claimed, the model is left unchanged and no
        // auto show is requested.
        if (res.GetBool("hasReceivedToday", false))
        {
            return;
        }
        model.succ = true;
        model.succTimePoint = Time.realtimeSinceStartup;
        // A missing dayIndex reads as 0 and takes the day-one branch; values above 7 are clamped
        // to the last day.
        model.todayIndex = res.GetInt("dayIndex", 0);
        if (model.todayIndex > 7)
        {
            Debug.LogError("today index is out of range:" + model.todayIndex);
            model.todayIndex = 7;
        }
        else if (model.todayIndex <= 1)
        {
            // On day 1 or below, slot 0's stored item is set to null before any cells are built.
            GameManager.Instance.User.SetDailyBonusSubItem(0, null, true);
        }
        model.remainderTimeInSecendsServerReturned = res.GetInt("remainingSeconds", 0);
        model.remainderTimeInSecends = model.remainderTimeInSecendsServerReturned;
        model.hasReceivedToday = true;
        model.cycleIndex = res.GetInt("cycleIndex", 0);
        model.RefreshRemainderTime();
        this._needAutoShow = true;
    }

    private void ReciveDailyBonusInfoCallBackForCheat()
    {
        if (this == null)
        {
            return;
        }
        model.succ = true;
        model.succTimePoint = Time.realtimeSinceStartup;
        // Example: cheatDayIndex 3 gives day 4 and leaves the counter at 4 for the next cheat
        // fetch.
        model.todayIndex = (cheatDayIndex++) % 7 + 1;
        if (model.todayIndex > 7)
        {
            Debug.LogError("today index is out of range:" + model.todayIndex);
            model.todayIndex = 7;
        }
        else if (model.todayIndex <= 1)
        {
            GameManager.Instance.User.SetDailyBonusSubItem(0, null, true);
        }
        model.remainderTimeInSecendsServerReturned = 1000;
        model.remainderTimeInSecends = model.remainderTimeInSecendsServerReturned;
        model.hasReceivedToday = true;
        model.cycleIndex = 0;
        model.RefreshRemainderTime();
        this._needAutoShow = true;
    }

    /// <summary>
    /// Called with false once when the panel finishes showing and with true for the ad copy.
    /// Today's item must already be chosen, because its fields are read unguarded.
    /// </summary>
    public void RewardDailybonus(bool fromAds)
    {
        UserModel user = GameManager.Instance.User;
        DailyBonusModel model = UIDailyBonusEntry.model;
        DailyBonusConfigSubItem todayBonus = DailyBonusConfig.Current.items[model.todayIndex - 1].curItem;
        int systemItemId = UserModel.GetSystemId(todayBonus.type, todayBonus.subType);

        GotPropSourceType propSourceType = GotPropSourceType.TodayBonus;
        GotCashSourceType cashSourceType = GotCashSourceType.TodayBonus;

        // Ad grants are recorded under the Ads source; only the non-ad claim notifies the server
        // and tracks the daily claim.
        if (fromAds)
        {
            propSourceType = GotPropSourceType.Ads;
            cashSourceType = GotCashSourceType.Ads;

            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.RewardBonus, AdEntry.rewardVideoAd_DailyBonus, systemItemId, todayBonus.count, TrackAdsLoseCause.None);
        }
        else
        {
            GameServerHelper.Instance.TellServerDailyBonusSuc();

            Tracker.Instance.TrackDailyBonus(1, model.cycleIndex, model.todayIndex, model.todayIndex, systemItemId, todayBonus.count);
        }
        if (GameManager.Instance.IsCheat)
            Debug.Log("Dailybonus  RewardDailybonus todayBonus.type " + todayBonus.type + "   todayBonus.subType  +" + todayBonus.subType + "   todayBonus.count  +" + todayBonus.count);
        int count = todayBonus.count;
        // Subscribers receive double, so a count of 5 grants 10.
        if (SubscribeMgr.IsSub)
        {
            count *= 2;
        }
        switch (todayBonus.type)
        {
            case SysteItemType.Diamond:
            {
                user.AddCash(count, true, cashSourceType, false);
                break;
            }

            case SysteItemType.Prop:
            {
                user.AddProp((PropsType)todayBonus.subType, count, true, propSourceType, false);
                break;
            }

            case SysteItemType.StartProp:
            {
                user.AddStartProp((StartPropType)todayBonus.subType, count, true, propSourceType, false);
                break;
            }

            default:
            {
                UnityEngine.Debug.LogError("daily bonus type not support:" + todayBonus.type);
                break;
            }
        }
    }
}
