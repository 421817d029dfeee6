/*
 * Base for energy pools that regain points over time. Subclasses supply Refresh, which applies any
 * recovery due and returns the seconds until the next one. CurEnergy, Countdown and IsFull all
 * call it first, so reads see up-to-date energy. Set stores the limits; the CurEnergy setter
 * clamps the value, flags user data for saving and raises OnEnergyModelChange; the JSON methods
 * save and restore all eight fields.
 */
using QuabeRex.Utils;
using UnityEngine;

public abstract class EnergyModel
{
    public FunctionType funcType;
    public EnergyType energyType;

    protected int upLimit;
    /// <summary>
    /// moreEnable lets the setter keep values above upLimit. cd is the recovery interval, and
    /// cdPunish is how far CountdownEnergyModel lets its stamp sit ahead of now.
    /// </summary>
    protected bool moreEnable;
    protected int cd;
    protected int cdPunish;

    protected int curEnergy;
    protected long cdTimeStamp;

    /// <summary>
    /// 需要刷新的能量
    /// </summary>
    /// <returns></returns>
    protected abstract long Refresh();

    protected EnergyModel(FunctionType func)
    {
        funcType = func;
    }

    #region  公共接口

    public virtual int CurEnergy
    {
        get
        {
            Refresh();
            return curEnergy;
        }
        set
        {
            // Negative results become 0, and values above upLimit are cut to it unless moreEnable
            // is set. With limit 5, a value of 8 gives 5, or 8 with moreEnable.
            curEnergy = Mathf.Max(0, value);
            if (!moreEnable)
            {
                curEnergy = Mathf.Min(curEnergy, upLimit);
            }
            GameManager gameMgr = GameManager.Instance;
            if (gameMgr.User.currUser != null)
            {
                gameMgr.MarkUserDataIsDirty();
            }

            QuabeRex.EventManager.ExecuteEvent<EnergyModel>(TTEvent.OnEnergyModelChange.ToString(),this);
        }
    }

    public int Countdown
    {
        get 
        {
            return (int)Refresh();
        }
    }

    public bool IsFull
    {
        get
        {
            return CurEnergy >= upLimit;
        }
    }

    /// <summary>
    /// Reports recovered amounts for three function types; Monopoly and any other type report
    /// nothing.
    /// </summary>
    protected void TrackCoundDownRecover(int num)
    {
        switch (funcType)
        {
            case FunctionType.Monopoly:
                break;
            case FunctionType.TastyCircus:
                Tracker.Instance.TrackGotChallengeTickets(num,4);
                break;
            case FunctionType.Halloween:
                Tracker.Instance.TrackHallowmasGotChallengeTickets(num,5);
                break;
            case FunctionType.Christmas:
                Tracker.Instance.TrackGotChBell(num,5);
                break;
        }
    }

    #endregion

    #region 方法接口

    public EnergyModel Set(int upLimit, int cd, bool moreEnable, int cdPunish)
    {
        this.upLimit = upLimit;
        this.cd = cd;
        this.moreEnable = moreEnable;
        this.cdPunish = cdPunish;

        GameManager gameMgr = GameManager.Instance;
        if (gameMgr.User.currUser != null)
        {
            gameMgr.MarkUserDataIsDirty();
        }
        return this;
    }

    public void ChangeEnergy(int energy)
    {
        // The read applies pending recovery first, so the delta lands on current energy and the
        // setter clamps the sum.
        CurEnergy += energy;
    }
    #endregion

    #region 反序列化序列化

    public EnergyModel DeserializeFromJson(MTJSONObject curJson)
    {
        // Missing keys keep current values.
        funcType = (FunctionType)curJson.GetInt("funcType", (int)funcType);
        energyType = (EnergyType)curJson.GetInt("energyType", (int)energyType);
        upLimit = curJson.GetInt("upLimit", upLimit);
        moreEnable = curJson.GetBool("moreEnable", moreEnable);
        cd = curJson.GetInt("cd", cd);
        cdPunish = curJson.GetInt("cdPunish", cdPunish);
        curEnergy = curJson.GetInt("curEnergy", curEnergy);
        cdTimeStamp = curJson.GetLong("cdTimeStamp", cdTimeStamp);
        return this;
    }

    public MTJSONObject SerializeToJson()
    {
        MTJSONObject curJson = MTJSONObject.CreateDict();
        curJson.Set("funcType", (int)funcType);
        curJson.Set("energyType", (int)energyType);
        curJson.Set("upLimit", upLimit);
        curJson.Set("moreEnable", moreEnable);
        curJson.Set("cd", cd);
        curJson.Set("cdPunish", cdPunish);
        curJson.Set("curEnergy", curEnergy);
        curJson.Set("cdTimeStamp", cdTimeStamp);
        return curJson;
    }
    #endregion
}
