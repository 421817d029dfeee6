using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// Base of the circus, Halloween and Christmas managers. The event opens from the server's function
/// info (once per activity id, within its start time and duration), runs on an ActivityMgr
/// countdown with its tickets in an EnergyMgr pool, and closes itself when the countdown ends.
/// </summary>
public abstract class TimedEventManager<T> : Singleton<T> where T : MonoBehaviour
{
    protected abstract FunctionType Function { get; }
    protected abstract int EnergyMax { get; }
    protected abstract int EnergyRecoverSeconds { get; }
    protected abstract int LastOpenedActivityId { get; set; }
    protected abstract TTEvent StartEvent { get; }
    protected abstract TTEvent EndEvent { get; }
    /// <summary>A new activity: the progress of the last one is cleared.</summary>
    protected abstract void ResetProgress();
    protected virtual void OnClosed() { }

    protected UserModel User
    {
        get { return Singleton<GameManager>.Instance.User; }
    }

    protected ActivityModel EventActivityModel
    {
        get { return ActivityMgr.Get(Function); }
    }

    protected EnergyModel EventEnergyModel
    {
        get { return EnergyMgr.Get(Function); }
    }

    public bool IsOpen
    {
        get { return Countdown > 0; }
    }

    /// <summary>Seconds left; an activity whose time is up is closed here.</summary>
    public int Countdown
    {
        get
        {
            ActivityModel model = EventActivityModel;
            if (model == null) return 0;
            int countdown = model.Countdown;
            if (countdown <= 0)
            {
                CloseActivity();
                return 0;
            }
            return countdown;
        }
    }

    protected bool ResReady()
    {
        return !Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, string.Format("{0}.ab", Function).ToLower());
    }

    protected virtual void Awake()
    {
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        OnFunctionInfoResult();
    }

    protected override void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        base.OnDestroy();
    }

    private void OnFunctionInfoResult()
    {
        UserModel user = User;
        if (user == null || user.FunctionStatus == null || IsOpen) return;
        if (!user.FunctionStatus.IsOpen(Function)) return;
        MTJSONObject data = user.FunctionStatus.GetFunctionConfig(Function);
        if (data == null || !data.isDict) return;
        int id = data.GetInt("id", 0);
        if (id == 0 || id <= LastOpenedActivityId) return;
        long startTime = data.GetLong("startTime", 0);
        int duration = data.GetInt("duration", 0);
        long now = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
        if (now > startTime && now < startTime + duration)
        {
            OpenActivity((int)(duration - (now - startTime)));
            LastOpenedActivityId = id;
        }
    }

    /// <summary>Starts an activity that lasts the given seconds, with a full ticket pool.</summary>
    public void OpenActivity(int duration)
    {
        ResetProgress();
        ActivityMgr.Set(Function, TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds), duration, true);
        EnergyModel energy = EnergyMgr.Set(Function, EnergyMax, EnergyRecoverSeconds, true, EnergyType.Countdown, 0);
        if (energy != null) energy.CurEnergy = EnergyMax;
        EventManager.ExecuteEvent(StartEvent.ToString());
    }

    public void CloseActivity()
    {
        if (EventActivityModel == null) return;
        ActivityMgr.Remove(Function);
        EnergyMgr.Remove(Function);
        OnClosed();
        EventManager.ExecuteEvent(EndEvent.ToString());
    }

    /// <summary>
    /// A skin already owned cannot be won again; anything else can.
    /// </summary>
    public static bool CanAwardGain(SystemAwardItem award)
    {
        BalloonModel balloon = Singleton<GameManager>.Instance.User.Balloon;
        if (award.type == SysteItemType.Airship) return !balloon.Houses.Contains(award.subType.ToString());
        if (award.type == SysteItemType.Balloon) return !balloon.Balloons.Contains(award.subType.ToString());
        return true;
    }

    public static bool CanAwardGain(List<SystemAwardItem> awards)
    {
        for (int i = 0; i < awards.Count; i++)
        {
            if (!CanAwardGain(awards[i])) return false;
        }
        return true;
    }
}
