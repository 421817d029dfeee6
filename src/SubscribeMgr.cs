using System;
using UnityEngine;
using QuabeRex.Purchase;
using QuabeRex.Utils;

/// <summary>
/// The subscription: active while the user's SubscribeExTime (UTC seconds) lies ahead; offered
/// when the shop has a subscription item, and shown by itself on the map from the
/// subscribeAutoShowDay-th day after install, at most once per subscribeAutoShowInterval hours.
/// </summary>
public static class SubscribeMgr
{
    private const string LastAutoShowKey = "SubscribeMgr.LastAutoShow";

    private static long Now
    {
        get { return TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds); }
    }

    private static IAPItem Item
    {
        get { return IAPConfig.Current.GetIAPItemByType(MTIPurchasePlatformItemType.Subscription); }
    }

    public static bool IsSub
    {
        get
        {
            UserModel user = GameManager.Instance.User;
            return user != null && user.SubscribeExTime > Now;
        }
    }

    public static bool CanShow
    {
        get { return Item != null && !IsSub && GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.Subscribe); }
    }

    /// <summary>Drops an expired subscription from the user.</summary>
    public static void Init()
    {
        UserModel user = GameManager.Instance.User;
        if (user.SubscribeExTime != 0 && user.SubscribeExTime <= Now)
            user.ClearSubTime();
    }

    public static bool AutoShow()
    {
        UserModel user = GameManager.Instance.User;
        long last = long.Parse(PlayerPrefs.GetString(LastAutoShowKey, "0"));
        if (!CanShow || Now - user.InstallTime < CommonConfig.subscribeAutoShowDay * 86400L
            || Now - last < CommonConfig.subscribeAutoShowInterval * 3600L)
            return false;
        PlayerPrefs.SetString(LastAutoShowKey, Now.ToString());
        user.AutoShownSubTime = user.AutoShownSubTime + 1;
        PopupPanelManager.Current.ShowPurchaseSubscribeBox(new SubscribeParam(SubscribeType.Sub, PaySourceVia.AutoShow));
        return true;
    }

    /// <summary>Extends the subscription by the item's days after a paid subscription.</summary>
    public static void FreshSubscripteExTime()
    {
        UserModel user = GameManager.Instance.User;
        IAPItem item = Item;
        if (item == null)
            return;
        user.SubscribeExTime = Math.Max(user.SubscribeExTime, Now) + item.subscribeDays * 86400L;
    }
}
