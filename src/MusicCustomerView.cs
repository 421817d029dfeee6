/// <summary>
/// The customer of a music-note level.
/// </summary>
public class MusicCustomerView : CustomerAnimator
{
}
