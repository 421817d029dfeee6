/// <summary>
/// Where a bezier control point may fall: an angle range (degrees) off the start-to-end line and
/// a range of positions along it, as fractions of its length.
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
