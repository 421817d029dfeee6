/// <summary>
/// Iap type.
/// </summary>
public enum DiamondIApType
{
	/// <summary>
	/// No member is 0, so default(DiamondIApType) is not a named value.
	/// </summary>
	NormalDiamond = 1,
	FirstPay = 2
}

/// <summary>
/// Iap.
/// </summary>
public enum IAPEnum
{
	// diamond
	diamond1 = 0,
	/// <summary>
	/// Implicit values count up from diamond1 = 0, making dailybombsale1499 20. Appending new
	/// products keeps existing numbers.
	/// </summary>
	diamond2,
	diamond3,
	diamond4,
	diamond5,
	diamond6,
	starterpack099, // starter pack
	starterpack199,
	dailysale1,
	dailysale2, // 特卖
	blackFriday2016,	// 黑色星期五
	christmassale099,
	newyearsale099,	// 新年特卖
	valentinesale999,	// 情人节
	brazilcarnivalsale499,	// 狂欢节
	stpatricksale499,		// 圣帕特里克节
	dailybombsale799,		// 5连爆炸大礼包
	independencedaysale499,	// 独立日大礼包
	monthlysubscription199, // 订阅
	dailybombsale399,		// 爆炸礼包更换价格
	dailybombsale1499,      // 爆炸礼包更换价格
}

/// <summary>
/// Iap conf enum.
/// </summary>
public enum KeyIAPEnum
{
	iapKeyNew = 0,
	googlePlayKey,
	value,
	icon,
	desKey,
	type,
	awards,
	infiniteEnergy,
}
