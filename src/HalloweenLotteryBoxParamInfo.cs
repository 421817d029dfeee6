/// <summary>
/// Opens the Halloween lottery box; isAutoPop tells a box the map opened by itself from a click.
/// </summary>
public class HalloweenLotteryBoxParamInfo
{
    public bool isAutoPop;

    public HalloweenLotteryBoxParamInfo(bool isAutoPop)
    {
        this.isAutoPop = isAutoPop;
    }
}
