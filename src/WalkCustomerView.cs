/// <summary>
/// The customer walking beside a road level; cheers when a stretch of road is cleared.
/// </summary>
public class WalkCustomerView : CustomerAnimator
{
    public void OnRoadCleaned()
    {
        Play("happy");
    }
}
