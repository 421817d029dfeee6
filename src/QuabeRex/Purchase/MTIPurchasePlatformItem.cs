namespace QuabeRex.Purchase
{
	/// <summary>
	/// A store item as the purchase platform registers it: its key, default price and kind.
	/// </summary>
	public class MTIPurchasePlatformItem
	{
		public string key;
		public float defautPrice;
		public MTIPurchasePlatformItemType type;

		public MTIPurchasePlatformItem(string key, float defautPrice, MTIPurchasePlatformItemType type)
		{
			this.key = key;
			this.defautPrice = defautPrice;
			this.type = type;
		}
	}
}
