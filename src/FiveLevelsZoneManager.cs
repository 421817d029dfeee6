/*
 * Singleton that controls the activity's lifetime. It listens to three events: a new day sets
 * TodayFirstEnter, a function-info result may open a new activity, and the pre-save step at quit
 * resets progress after a failed level launched from this activity. Open and Close register with
 * ActivityMgr and broadcast start and end events. IsOpen and Countdown read the model kept there,
 * and reading Countdown at zero or below closes the activity.
 */
using QuabeRex;
using QuabeRex.Utils;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FiveLevelsZoneManager : Singleton<FiveLevelsZoneManager>
{
    public FiveLevelsZoneManager()
    {
    }

    public ActivityModel FiveLevelsZoneActivityModel
    {
        get { return ActivityMgr.Get(FunctionType.FiveLevelsZone); }
    }

    /// <summary>
    /// The runtime type name, used as the log tag.
    /// </summary>
    public static string TAG { get { return Instance.GetType().ToString(); } }

    public bool IsOpen
    {
        get
        {
            if (null != FiveLevelsZoneActivityModel) return FiveLevelsZoneActivityModel.IsOpen;
            return false;
        }
    }

    public int Countdown
    {
        get
        {
            if (null != FiveLevelsZoneActivityModel)
            {
                if (FiveLevelsZoneActivityModel.Countdown <= 0)
                {
                    CloseActivity();
                    return 0;
                }

                return FiveLevelsZoneActivityModel.Countdown;

            }

            return 0;
        }
    }

    public string CountdownText
    {
        get { return QuabeRex.Utils.TimeUtil.Format(Countdown); }
    }

    private UserModel User
    {
        get
        {
            return QuabeRex.Singleton<GameManager>.Instance.User;
        }
    }


    public void Init()
    {
    }

    private void Awake()
    {
        EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        EventManager.RegisterEvent(TTEvent.OnApplicationQuitBeforeSave.ToString(), ResetLevelData);
    }

    private void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        EventManager.UnregisterEvent(TTEvent.OnApplicationQuitBeforeSave.ToString(), ResetLevelData);
    }

    private void OnNewDayStart()
    {
        User.GetDataModel<FiveLevelsZoneDataModel>().TodayFirstEnter = true;
    }

    /// <summary>
    /// The guards run in order: the asset bundle must exist, no activity may already be registered,
    /// the player must reach the unlock level, and the function must be open. An id of 0 means
    /// there is no activity, and only an id above the last opened one is considered, so each id
    /// opens at most once.
    /// </summary>
    private void OnFunctionInfoResult()
    {
        if(!AssetBundleExist())
        {
            return;
        }
        if (null != FiveLevelsZoneActivityModel)
        {
            return;
        }
        if (User.CurrMaxLevel < CommonConfig.fiveLevelsZoneUnlockLevel)
        {
            return;
        }
        if (!User.FunctionStatus.IsOpen(FunctionType.FiveLevelsZone))
        {
            return;
        }

        MTJSONObject data = User.FunctionStatus.GetFunctionConfig(FunctionType.FiveLevelsZone);
        if (data != null && data.isDict)
        {
            FiveLevelsZoneActivityInfo info = new FiveLevelsZoneActivityInfo();
            info.id = data.GetInt("id", info.id);
            if (info.id == 0)
            {
                DebugEx.Log(TAG, "no activity", Color.red, true);
            }
            else if (info.id > User.GetDataModel<FiveLevelsZoneDataModel>().LastOpenedActivityId)
            {
                info.configId = data.GetInt("configId", info.configId);
                info.startTime = data.GetLong("startTime", info.startTime);
                info.duration = data.GetInt("duration", info.duration);

                long timeNow = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
                // The window is strict on both ends, in UTC seconds. For example, with start 1000,
                // duration 600 and now 1100, the countdown is 500.
                if (timeNow > info.startTime && timeNow < info.startTime + info.duration)
                {
                    long countdown = info.duration - (timeNow - info.startTime);
                    OpenActivity(info.configId, (int) countdown);
                    // Recording the id after opening makes later results carrying the same id stop
                    // at the check above.
                    User.GetDataModel<FiveLevelsZoneDataModel>().LastOpenedActivityId = info.id;
                }
                else
                {
                    DebugEx.Log(TAG, "不在活动开启时间内", Color.red, true);
                }
            }
        }

    }

    // 失败的情况需要进度归0
    private void ResetLevelData()
    {
        // Acts only when the last level came from this activity and failed; otherwise the stored
        // progress is left as it is.
        LevelLaunchSource sourceType = Singleton<GameManager>.Instance.levelPlaySource;
        LevelResult result = Singleton<GameManager>.Instance.lastLevelResult;
        if (sourceType == LevelLaunchSource.FiveLevelsZone && result == LevelResult.Failed)
        {
            User.GetDataModel<FiveLevelsZoneDataModel>().CurrentLevelIndex = 0;
            User.GetDataModel<FiveLevelsZoneDataModel>().LevelSuccessState = false;
        }
    }

    /// <summary>
    /// Clamps configId into 1..item count, resets the data model, stores the item index, and
    /// registers the activity starting now for the given number of seconds. With an empty config it
    /// only logs.
    /// </summary>
    public void OpenActivity(int configId, int duration)
    {
        FiveLevelsZoneDataModel dm = User.GetDataModel<FiveLevelsZoneDataModel>();

        FiveLevelsZoneConfig config = ConfigUtils.GetConfig<FiveLevelsZoneConfig>();
        if (config._items.Count > 0)
        {
            configId = Mathf.Clamp(configId, 1, config._items.Count);
            dm.Reset();
            // Written after Reset, so whatever Reset clears, this index is what remains.
            User.GetDataModel<FiveLevelsZoneDataModel>().CurrentItemIndex = configId;
            ActivityMgr.Set(FunctionType.FiveLevelsZone, TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds), duration, true);
            EventManager.ExecuteEvent(TTEvent.OnFiveLevelsZoneStart.ToString());
        }
        else
        {
            DebugEx.Log("FiveLevelsZone", "level config error", Color.red, true);
        }
    }

    public void CloseActivity()
    {
        ActivityMgr.Remove(FunctionType.FiveLevelsZone);
        EventManager.ExecuteEvent(TTEvent.OnFiveLevelsZoneEnd.ToString());
    }

    public bool AssetBundleExist()
    {
        // The bundle name is the enum name plus ".ab", lowercased.
        string abs = string.Format("{0}.ab", FunctionType.FiveLevelsZone).ToLower();
        return !Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, abs);
    }
}

/// <summary>
/// Holds the fields parsed in OnFunctionInfoResult; startTime and duration are compared with UTC
/// seconds.
/// </summary>
public class FiveLevelsZoneActivityInfo
{
    public int id;
    public int configId;
    public long startTime;
    public int duration;
}
