/*
 * Decides whether the first-purchase offer can be shown. While it checks, it caches the offer's
 * old and new purchase keys, the discount and the reward list for the panel to read. The static
 * constructor hooks the purchase-finished event once, on first use of the class, and marks the
 * user as paid on success. NeedAutoShow adds a level threshold and a once-per-launch flag on top
 * of NeedShow.
 */
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Purchase;
using QuabeRex.Utils;

/// <summary>
/// 首充页面展示管理
/// </summary>
public static class FirstPayMgr
{
  
    public static int continueFailTimes = 0;
    public static List<SystemAwardItem> rewards;

    public static string oldIAPKey;
    public static string newIAPKey;
    public static string discount;

    public static int failCount = 0;

    private static bool sync = false;


    static FirstPayMgr()
    {
        // Success sets HasPaid before broadcasting OnPurchaseSucc, so listeners that query
        // NeedShow see the offer as finished.
        EventManager.RegisterEvent(SolreTraEvent.OnSolreTraFinishedWithoutVerify.ToString(), (SolreTraResult result) =>
        {
            if (result == SolreTraResult.Succ)
            {
                Singleton<GameManager>.Instance.User.HasPaid = true;
				EventManager.ExecuteEvent(TTEvent.OnPurchaseSucc.ToString());
            }
        });
    }


    /// <summary>
    /// 根据关卡数据判断是否达到首充页面展示的条件
    /// </summary>
    public static bool NeedShow
    {
        // The getter has side effects: it may flag the user as auto-shown or expired, create the
        // activity timer, and refresh the cached keys and rewards.
        get
        {
            if (!GameServerHelper.HadSyncByServer)
                return false;

            UserModel mUser = Singleton<GameManager>.Instance.User;
            if (mUser.HasPaid || mUser.HasFirstPayExpired)//付过钱或已过期，不同显示
            {
                mUser.IsAutoShownFirstPayBox = true;
                return false;
            }

            ActivityModel mActModel = ActivityMgr.Get(FunctionType.FirstPay);
            if (mActModel == null)
            {
                // The window starts now and lasts starterPackTimeLimit days in seconds; for
                // example, 3 gives 3 * 24 * 3600 = 259200.
                mActModel = ActivityMgr.Set(
                    FunctionType.FirstPay,
                    TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds),
                    CommonConfig.starterPackTimeLimit * 24 * 3600,
                    true);
            }
            if (!mActModel.IsOpen)
            {
                mUser.HasFirstPayExpired = true;
                return false;
            }

            if (!mUser.FunctionStatus.IsOpen(FunctionType.FirstPay))
            {
                //解锁不成功
                return false;
            }


            IAPItem similarIapItem = IAPConfig.Current.GetIAPItemByKey(CommonConfig.starterPackKey);
            IAPItem mainItem = IAPConfig.Current.GetIAPItemByKey(similarIapItem.desKey);

            oldIAPKey = mainItem.iapKey;
            newIAPKey = similarIapItem.iapKey;
                    discount = CommonConfig.starterPackDiscount.ToString();
                    //查询新的购买项目
                    IAPItem similarIapItem2 = IAPConfig.Current.GetIAPItemByIAPKey(newIAPKey);
                    
                    //拿到新购买项目中的奖励
                     if (similarIapItem2 != null)
                    {
                        rewards = similarIapItem2.awardItems;
                    }
                    // If the lookup fails, rewards keeps any list from an earlier call; it is
                    // replaced by an empty list only while still null.
                    if (rewards == null)
                    {
                        rewards = new List<SystemAwardItem>();
                    }
            return true;
        }
    }

    public static bool NeedAutoShow
    {
        get
        {
            UserModel mUser = Singleton<GameManager>.Instance.User;
            if (!mUser.IsAutoShownFirstPayBox)//没有在本次启动期间展示过
            {
                MTJSONObject sConfig = mUser.FunctionStatus.GetFunctionConfig(FunctionType.FirstPay);
                if (sConfig != null)
                {
                    int conLevel = sConfig.GetInt("popUpLevel", 0);
                    // The && short-circuits, so NeedShow and its side effects run only once the
                    // level reaches popUpLevel, which is 0 when the key is missing.
                    return (mUser.CurrMaxLevel >= conLevel && NeedShow);
                }
            }
            return false;
        }
    }
}
