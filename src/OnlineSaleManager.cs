using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Decides whether the timed sale activity is running and exposes its state to the UI. When
/// function info arrives from the server, OnFunctionInfoResult checks the level, unlock state,
/// activity id and time window. If all pass, it opens an activity with the remaining seconds and
/// stores the id and item in the data model. IsOpen and Countdown close the activity as a side
/// effect once the sale was bought or the time is up. ShowBox opens the popup for the stored item.
/// </summary>
public class OnlineSaleManager : QuabeRex.Singleton<OnlineSaleManager>
{
    public static string TAG
    {
        get {
            return Instance.GetType().ToString();
        }
    }

    public ActivityModel activityModel
    {
        get
        {
            return ActivityMgr.Get(FunctionType.OnlineSale);
        }
    }

    public OnlineSaleDataModel dataModel
    {
        get
        {
            return User.GetDataModel<OnlineSaleDataModel>();
        }
    }

    private UserModel User
    {
        get
        {
            return GameManager.Instance.User;
        }
    }

    public bool IsOpen
    {
        get
        {
            if (activityModel != null)
            {
                // Reading IsOpen after a purchase removes the activity, so later reads return
                // false straight away.
                if (dataModel.HasBuy)
                {
                    CloseActivity();
                    return false;
                }
                return activityModel.IsOpen;
            }
            return false;
        }
    }

    public int Countdown
    {
        get
        {
            if (activityModel != null)
            {
                // When the remaining time reaches zero, the activity is removed and 0 is returned.
                // Later reads also return 0 because no activity is left.
                if (activityModel.Countdown <= 0)
                {
                    CloseActivity();
                    return 0;
                }
                return activityModel.Countdown;
            }
            return 0;
        }
    }

    public string CountdownText
    {
        get
        {
            return TimeUtil.Format(Countdown);
        }
    }

    public void Init()
    {
    }

    private void Awake()
    {
        // Handlers are registered on Awake and removed on OnDestroy, so they stay active for the
        // singleton's lifetime.
        EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
    }

    private void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
    }

    private void OnNewDayStart()
    {
        dataModel.TodayFirstShow = true;
    }

    private void OnFunctionInfoResult()
    {
        // Only one activity at a time: while one exists, new server info is ignored.
        if (activityModel != null)
        {
            return;
        }
        if (User.CurrMaxLevel < CommonConfig.onlineSaleEnableLevel)
        {
            return;
        }
        if (!User.FunctionStatus.IsOpen(FunctionType.OnlineSale))
        {
            return;
        }
        var serverJson = User.FunctionStatus.GetFunctionConfig(FunctionType.OnlineSale);
        if (serverJson != null && serverJson.isDict)
        {
            var info = new OnlineSaleActivityInfo();
            info.id = serverJson.GetInt("id", info.id);

            if (info.id == 0)
            {
                DebugEx.Log(TAG, "no online sale", Color.red, true);
                return;
            }

            // Each server activity id opens at most once. It must be greater than the id stored by
            // the last opening, so ids already seen or older are skipped.
            if (info.id <= dataModel.LastOpenedId)
            {
                return;
            }

            info.startTime = serverJson.GetString("startTime", info.startTime);
            info.endTime = serverJson.GetString("endTime", info.endTime);
            var startTime = DateTime.Now;
            var endTime = DateTime.Now;
            // Times use a slash-separated format, for example "2000/01/31/18/30/00". If either
            // string fails to parse, nothing opens.
            var dateTimeFormat = "yyyy/MM/dd/HH/mm/ss";
            var cultureInfo = CultureInfo.InvariantCulture;
            var dateTimeStyles = DateTimeStyles.AdjustToUniversal;
            if (DateTime.TryParseExact(info.startTime, dateTimeFormat, cultureInfo, dateTimeStyles, out startTime) &&
                DateTime.TryParseExact(info.endTime, dateTimeFormat, cultureInfo, dateTimeStyles, out endTime))
            {
                var now = DateTime.Now;
                if (now > startTime && now < endTime)
                {
                    info.itemId = serverJson.GetInt("itemId", info.itemId);
                    var item = OnlineSaleConfig.Instance.items.Find(obj => { return obj.id == info.itemId; });
                    // The activity opens only if the config entry exists and its content key names
                    // a purchasable item, because the popup needs both.
                    if (item == null || IAPConfig.Current.GetIAPItemByKey(item.content) == null)
                    {
                        DebugEx.Log(TAG, "online sale item invalid", Color.red, true);
                        return;
                    }
                    DebugEx.Log(TAG, "open online sale :\n" + item.ToString(), Color.red, true);
                    // The duration is the time left, not the full window. With 2 hours remaining,
                    // OpenActivity receives 7200 seconds.
                    var dur = endTime - now;
                    OpenActivity((int)dur.TotalSeconds);
                    // These must be set after OpenActivity, because its Reset sets LastOpenedId
                    // back to 0 and ItemId back to 1.
                    dataModel.LastOpenedId = info.id;
                    dataModel.ItemId = info.itemId;
                }
            }
        }
    }

    public void OpenActivity(int duration)
    {
        dataModel.Reset();
        // Starts the activity at the current UTC timestamp in seconds, running for the given
        // duration.
        ActivityMgr.Set(FunctionType.OnlineSale, TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds), duration);

    }

    public void CloseActivity()
    {
        ActivityMgr.Remove(FunctionType.OnlineSale);
    }

    public void ShowBox()
    {
        var itemId = GameManager.Instance.User.GetDataModel<OnlineSaleDataModel>().ItemId;
        var item = OnlineSaleConfig.Instance.items.Find(obj => { return obj.id == itemId; });
        if (item == null)
        {
            return;
        }
        var info = new OnlineSaleBoxInfo();
        info.item = item;
        // The info object becomes the popup data that OnlineSaleBox.OnShowEffectStart reads. The
        // prefab path is chosen by the entry's skin.
        PopupPanelManager.Current.ShowGeneralBox<OnlineSaleBox>(PopupPanelWayType.Normal, info, false,
        item.id.ToString(), string.Empty, "OnlineSale/skin_" + item.skin + "/OnlineSaleBox");
    }
}

public class OnlineSaleActivityInfo
{
    public int id;
    public string startTime;
    public string endTime;
    public int itemId;
}
