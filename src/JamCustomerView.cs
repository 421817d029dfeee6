/// <summary>
/// The customer of a jam-spreading level.
/// </summary>
public class JamCustomerView : CustomerAnimator
{
}
