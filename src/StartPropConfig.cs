/// <summary>
/// Plain holder for a start prop's type, name and price.
/// </summary>
public class StartPropConfig
{
	public StartPropType type;
	public string name;
	public float price;
}
