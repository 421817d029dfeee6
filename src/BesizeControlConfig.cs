/// <summary>
/// Where a bezier control point may fall: at a random fraction (minPosPercent..maxPosPercent) of
/// the start-to-end vector, turned by a random angle (minAngle..maxAngle degrees).
/// </summary>
public class BesizeControlConfig
{
    public int minAngle;
    public int maxAngle;
    public float minPosPercent;
    public float maxPosPercent;

    public BesizeControlConfig(int minAngle, int maxAngle, float minPosPercent, float maxPosPercent)
    {
        this.minAngle = minAngle;
        this.maxAngle = maxAngle;
        this.minPosPercent = minPosPercent;
        this.maxPosPercent = maxPosPercent;
    }
}
