using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// The "buy diamonds, get unlimited lives" activity: the game server says whether it runs, until
/// when, and how many minutes of unlimited lives a diamond purchase adds.
/// </summary>
public class InstanceBuyDiamondGetActivityHelper : Singleton<InstanceBuyDiamondGetActivityHelper>
{
    public bool isOpenForCheat;
    public bool canGetInfiniteEnergyIfCanSeeActivityUI;
    public int infiniteEnergyTime;
    private bool _open;
    private long _endTime;

    public void Init()
    {
        GetBuyDiamondGetActivityInfo();
    }

    public void GetBuyDiamondGetActivityInfo()
    {
        GameServerHelper.Instance.GetBuyDiamondActivityInfo((ret, req, res) =>
        {
            _open = ret == 0;
            if (!_open)
                return;
            infiniteEnergyTime = res.GetInt("infiniteEnergyTime", 0);
            _endTime = res.GetLong("endTime", 0);
        });
    }

    public bool IsOpen()
    {
        if (isOpenForCheat && Singleton<GameManager>.Instance.IsCheat)
            return true;
        return _open && infiniteEnergyTime > 0 && TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds) < _endTime;
    }
}
