/// <summary>
/// Bend of a trail flight: the control point lies MinAngle..MaxAngle degrees off the straight
/// line, at MinDistRatio..MaxDistRatio of the way.
/// </summary>
public class TrailConfig
{
    public int MinAngle;
    public int MaxAngle;
    public float MinDistRatio;
    public float MaxDistRatio;

    public TrailConfig(int minAngle, int maxAngle, float minDistRatio, float maxDistRatio)
    {
        MinAngle = minAngle;
        MaxAngle = maxAngle;
        MinDistRatio = minDistRatio;
        MaxDistRatio = maxDistRatio;
    }
}
