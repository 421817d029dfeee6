/// <summary>
/// Opens the circus lottery box; isAutoPop is true when the map opened it by itself, not on a click.
/// </summary>
public class CircusLotteryBoxParamInfo
{
    public bool isAutoPop;

    public CircusLotteryBoxParamInfo(bool isAutoPop)
    {
        this.isAutoPop = isAutoPop;
    }
}
