/// <summary>
/// The customer of a level whose goal is collections.
/// </summary>
public class CollectionCustomerView : CustomerAnimator
{
}
