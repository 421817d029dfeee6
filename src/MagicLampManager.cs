/*
 * Decides when the magic lamp activity is offered, shown and opened for the player. It also lets
 * the server's function config override the local tuning values until the player first triggers
 * the lamp. OnFunctionInfoResult runs from the registered event: it clears IsOpenByServer when the
 * server disables the function, and otherwise copies unlock level, cash range, duration and wish
 * list into CommonConfig. ShouldTriggerUI, ShouldShowMapEntry and ShouldShowIcon then check those
 * values against the player's progress and cash. The first read of ShouldTriggerUI that passes all
 * checks stamps FirstTriggerTime and starts the activity countdown, after which the handler stops
 * applying overrides.
 */
using UnityEngine;
using QuabeRex;
using System.Collections.Generic;
using QuabeRex.Utils;
public class MagicLampManager : Singleton<MagicLampManager>
{
    /// <summary>
    /// Starts true, so the lamp counts as enabled until a function-info result says otherwise; the
    /// handler only ever sets it to false.
    /// </summary>
    public bool IsOpenByServer = true;

    public  UserModel User { get { return GameManager.Instance.User; } }
    public  ActivityModel activityModel { get { return ActivityMgr.Get(FunctionType.MagicLamp); } }

    public static readonly string TAG = "MagicLamp";
    /// <summary>
    /// Dark red log colour: the 0–255 components are divided by 255 into Unity's 0–1 range, giving
    /// about (0.55, 0, 0).
    /// </summary>
    public static readonly Color COLOR = new Color(139, 0, 0) / 255;

    /// <summary>
    /// Gate for the first-time popup. Above the unlock level, the player's cash must lie within the
    /// min and max inclusive; exactly at the unlock level no cash check applies. Example with
    /// unlock 10 and range 50–500: level 12 with 600 cash fails, level 10 with 600 passes, level 9
    /// fails. Reading this getter can change state.
    /// </summary>
    public bool ShouldTriggerUI
    {
        get
        {
            if (!GameServerHelper.HadSyncByServer)
            {
                DebugEx.Log(TAG, "ShouldTriggerUI == false 尚未同步过数据不触发界面展示", COLOR);
                return false;
            }
            if (!IsOpenByServer)
            {
                DebugEx.Log(TAG, "ShouldTriggerUI == false 后台开关关闭不触发界面展示", COLOR);
                return false;
            }
            // Once the trigger time is stamped this returns false, so the getter reports true at
            // most once per player until the model is reset.
            if (User.MagicLamp.FirstTriggerTime != 0)
            {
                return false;
            }
            if (User.CurrMaxLevel > CommonConfig.magicLampUnlockLevel)
            {
                if (User.Cash > CommonConfig.magicLampOpenMaxCash || User.Cash < CommonConfig.magicLampOpenMinCash)
                {
                    DebugEx.Log(TAG, "ShouldTriggerUI == false 最高关卡大于解锁关卡且不在钻石区间内不触发界面展示", COLOR);
                    return false;
                }
            }
            if(User.CurrMaxLevel < CommonConfig.magicLampUnlockLevel)
            {
                DebugEx.Log(TAG, "ShouldTriggerUI == false 尚未达到解锁关卡不触发界面展示", COLOR);
                return false;
            }
            // Always true at this point given the earlier return. It stamps the current UTC
            // seconds and registers the activity with a duration in seconds; for example,
            // magicLampDuration 24 gives 86400.
            if (User.MagicLamp.FirstTriggerTime == 0)
            {
                User.MagicLamp.FirstTriggerTime = QuabeRex.Utils.TimeUtil.GetUTCTimestamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds);
                ActivityMgr.Set(FunctionType.MagicLamp, User.MagicLamp.FirstTriggerTime, CommonConfig.magicLampDuration * 3600, true);
                DebugEx.Log(TAG, string.Format("Set activity param : FunctionType = {0} , FirstTriggerTime = {1} , Duration = {2}", FunctionType.MagicLamp, User.MagicLamp.FirstTriggerTime, CommonConfig.magicLampDuration * 3600), COLOR);
                Tracker.Instance.TrackLampAppear();
            }
            return true;
        }
    }

    /// <summary>
    /// The icon stays visible only while the bundle is present, the activity has been triggered and
    /// is still counting down, and LampLevel still indexes an entry of the wish list. With three
    /// wishes, levels 0–2 show it and level 3 hides it.
    /// </summary>
    public bool ShouldShowIcon
    {
        get
        {
            if (!AssetBundleExist())
            {
                return false;
            }
            if (!GameServerHelper.HadSyncByServer)
            {
                return false;
            }
            if (!IsOpenByServer)
            {
                return false;
            }
            if (User.MagicLamp.FirstTriggerTime == 0)
            {
                return false;
            }
            if (CountDownTime <= 0)
            {
                return false;
            }
            if (User.MagicLamp.LampLevel > CommonConfig.magicLampWishList.Count - 1)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Unlike ShouldTriggerUI, this has no lower level bound, so the entry is shown to players
    /// still below the unlock level, and the map entry then shows the unlock tip. It turns false
    /// for good once FirstTriggerTime is set.
    /// </summary>
    public bool ShouldShowMapEntry
    {
        get
        {
            if (!GameServerHelper.HadSyncByServer)
            {
                DebugEx.Log(TAG, "ShouldShowMapEntry == false 尚未同步过数据不展示地图入口", COLOR);
                return false;
            }
            if (!IsOpenByServer)
            {
                DebugEx.Log(TAG, "ShouldShowMapEntry == false 后台开关关闭 不展示地图入口", COLOR);
                return false;
            }
            if(User.MagicLamp.FirstTriggerTime == 0)
            {
                if (User.CurrMaxLevel > CommonConfig.magicLampUnlockLevel)
                {
                    if (User.Cash > CommonConfig.magicLampOpenMaxCash || User.Cash < CommonConfig.magicLampOpenMinCash)
                    {
                        DebugEx.Log(TAG, "ShouldTriggerUI == false 最高关卡大于解锁关卡且不在钻石区间内不触发界面展示", COLOR);
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Remaining countdown from the activity model; 0 when no activity model exists, which
    /// ShouldShowIcon treats as expired.
    /// </summary>
    public int CountDownTime
    {
        get
        {
            if(activityModel == null)
            {
                return 0;
            }
            return activityModel.Countdown;
        }
    }

    /// <summary>
    /// Subscribes for server function info; OnDestroy removes the same handler so a destroyed
    /// singleton is not called back.
    /// </summary>
    void Awake()
    {
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
    }

    void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
    }

    /// <summary>
    /// Applies server settings only when the lamp bundle is present and the function is open.
    /// Overrides are applied only before the first trigger, so a running activity keeps the values
    /// it started with. A missing key or a zero value keeps the current CommonConfig value.
    /// </summary>
    void OnFunctionInfoResult()
    {
        //检查AB包是否存在，不存在返回
        if (!AssetBundleExist())
        {
            return;
        }
        FunctionStatusInfo fs = GameManager.Instance.User.FunctionStatus;
        if (!fs.IsOpen(FunctionType.MagicLamp))
        {
            DebugEx.Log(TAG, "后台开关关闭", COLOR);
            IsOpenByServer = false;
            return;
        }
        MTJSONObject config = fs.GetFunctionConfig(FunctionType.MagicLamp);
        if (config != null && config.isDict && config.dict.Count > 0)
        {
            if (User.MagicLamp.FirstTriggerTime == 0)
            {
                DebugEx.Log(TAG, config.ToString(), COLOR);
                int tu_unlockLevel = 0;
                MTJSONObject js_unlockLevel = MTJSONObject.CreateDict();
                config.dict.TryGetValue("unlockLevel", out js_unlockLevel);
                // A missing key leaves the out value null, which is read as 0 and so means no
                // override.
                tu_unlockLevel = js_unlockLevel != null ? js_unlockLevel.i : 0;
                if (tu_unlockLevel != 0)
                {
                    CommonConfig.magicLampUnlockLevel = tu_unlockLevel;
                    DebugEx.Log(TAG, string.Format("后台参数覆盖配置参数 CommonConfig.magicLampUnlockLevel = {0}", tu_unlockLevel), COLOR);

                }
                int diamondMin = 0;
                MTJSONObject js_diamondMin = MTJSONObject.CreateDict();
                config.dict.TryGetValue("diamondMin", out js_diamondMin);
                diamondMin = js_diamondMin != null ? js_diamondMin.i : 0;
                if (diamondMin != 0)
                {
                    CommonConfig.magicLampOpenMinCash = diamondMin;
                    DebugEx.Log(TAG, string.Format("后台参数覆盖配置参数 CommonConfig.magicLampOpenMinCash = {0}", diamondMin), COLOR);
                }
                int diamondMax = 0;
                MTJSONObject js_diamondMax = MTJSONObject.CreateDict();
                config.dict.TryGetValue("diamondMax", out js_diamondMax);
                diamondMax = js_diamondMax != null ? js_diamondMax.i : 0;
                if (diamondMax != 0)
                {
                    CommonConfig.magicLampOpenMaxCash = diamondMax;
                    DebugEx.Log(TAG, string.Format("后台参数覆盖配置参数 CommonConfig.magicLampOpenMaxCash = {0}", diamondMax), COLOR);
                }
                int duration = 0;
                MTJSONObject js_duration = MTJSONObject.CreateDict();
                config.dict.TryGetValue("duration", out js_duration);
                duration = js_duration != null ? js_duration.i : 0;
                if (duration != 0)
                {
                    CommonConfig.magicLampDuration = duration;
                    DebugEx.Log(TAG, string.Format("后台参数覆盖配置参数 CommonConfig.magicLampDuration = {0}", duration), COLOR);
                }
                MTJSONObject js_wishList = MTJSONObject.CreateDict();
                config.dict.TryGetValue("wishList", out js_wishList);
                List<MTJSONObject> wishList = js_wishList != null ? js_wishList.list : null;
                if (wishList != null && wishList.Count > 0)
                {
                    List<MagicLampWishItem> serverList = new List<MagicLampWishItem>();
                    foreach (MTJSONObject item in wishList)
                    {
                        string itemText = item.s;
                        // Each entry is a colon string read as randomMin:randomMax:cost:get; for
                        // example, "10:20:100:200" gives randomMinCash 10, randomMaxCash 20,
                        // costCash 100, getCash 200. Entries without exactly four parts are
                        // skipped, and a non-numeric part makes int.Parse throw and ends the
                        // handler.
                        string[] str = itemText.Split(':');
                        if (str.Length == 4)
                        {
                            int m_costCash = int.Parse(str[2]);
                            int m_getCash = int.Parse(str[3]);
                            int m_randomMinCash = int.Parse(str[0]);
                            int m_randomMaxCash = int.Parse(str[1]);
                            MagicLampWishItem magicLampWishItem = new MagicLampWishItem(m_costCash, m_getCash, m_randomMinCash, m_randomMaxCash);
                            serverList.Add(magicLampWishItem);
                        }
                    }
                    // The configured list is replaced only if at least one entry parsed, so a list
                    // of malformed entries keeps the local wishes.
                    if (serverList.Count > 0)
                    {
                        CommonConfig.magicLampWishList = serverList;
                        DebugEx.Log(TAG, string.Format("后台参数覆盖配置参数 CommonConfig.magicLampWishList = {0}", StringUtil.ListToString(CommonConfig.magicLampWishList)), COLOR);
                    }
                }
            }
            else
            {
                DebugEx.Log(TAG, "该玩家已经解锁魔法神灯，不再覆盖参数", COLOR);
            }
        }
    }

    /// <summary>
    /// Looks for the bundle named after the enum value in lower case plus ".ab", such as
    /// "magiclamp.ab". It returns true when the asset bundle manager reports nothing missing for
    /// it.
    /// </summary>
    public bool AssetBundleExist()
    {
        string abMonopoly = string.Format("{0}.ab", FunctionType.MagicLamp).ToLower();
        return ! AssetBundleManager.Instance.HasMissingAssets(true, new string[] { abMonopoly });
    }
}

/// <summary>
/// One wish tier, indexed by the lamp level. Server strings list its values in
/// randomMin:randomMax:cost:get order, which differs from this constructor's argument order.
/// </summary>
public class MagicLampWishItem
{
    public int costCash;
    public int getCash;
    public int randomMinCash;
    public int randomMaxCash;

    public MagicLampWishItem(int costCash,int getCash,int randomMinCash,int randomMaxCash) {
        this.costCash = costCash;
        this.getCash = getCash;
        this.randomMinCash = randomMinCash;
        this.randomMaxCash = randomMaxCash;
    }
    public override string ToString()
    {
        return string.Format("[MagicLampWishItem] costCash = {0} getCash = {1} randomMinCash = {2} randomMaxCash = {3}",costCash,getCash,randomMinCash,randomMaxCash);
    }

}
