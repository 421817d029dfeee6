/// <summary>
/// Opens the circus lottery box; isAutoPop tells a box the map opened by itself from a click.
/// </summary>
public class CircusLotteryBoxParamInfo
{
    public bool isAutoPop;

    public CircusLotteryBoxParamInfo(bool isAutoPop)
    {
        this.isAutoPop = isAutoPop;
    }
}
