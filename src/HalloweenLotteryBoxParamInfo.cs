/// <summary>
/// Opens the Halloween lottery box; isAutoPop is true when the map opened it by itself, not on a click.
/// </summary>
public class HalloweenLotteryBoxParamInfo
{
    public bool isAutoPop;

    public HalloweenLotteryBoxParamInfo(bool isAutoPop)
    {
        this.isAutoPop = isAutoPop;
    }
}
