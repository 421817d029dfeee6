/// <summary>
/// Energy gain type.
/// </summary>
public enum EnergyGainType
{
	/// <summary>
	/// Values count implicitly from 0, so None is 0 and is the default of an unset field; inserting
	/// a member renumbers every member after it.
	/// </summary>
	None,
	OffLine,
	OnLine,
	Recharge,
	FinishLevel,
	FacebookAccept,
	IAP,
	FriendCountAward,
	AchievementAwardBox,
	ActivityReward,
	WatchAds,
	DeepLink,
	InfiniteLife,
	RemotePush,
	LuckWheel,
	Subscribe,
	MonopolyActivity,
	MonopolyGift,
	MonopolyCake,
	TastyCircusLottery,
	TastyCircusPassAward,
	HalloweenPassAward,
	HalloweenLottery,
	NewVersionAward,
    HatLottery,
	DeepLinkGetNotInstall,
}

/// <summary>
/// The same names carry different numbers across these enums: IAP is 6 in EnergyGainType, 0 here
/// and 2 in GotPropSourceType, so a numeric cast between them changes the meaning.
/// </summary>
public enum GotCashSourceType
{
	/// <summary>
	/// With Cheat at -1, an unset field defaults to IAP, which is 0; counting then runs up to
	/// DeepLinkGetNotInstall at 33.
	/// </summary>
	Cheat = -1,
	IAP = 0,
	FacebookConnect,
	TodayBonus,
	FacebookAccept,
	UserInit,
	EmailBonus,
	Ads,
	FriendCountAward,
	AchievementAwardBox,
	Quest,
	ActivityReward,
	FacebookLike,
	DeepLink,
	RemotePush,
	FreeGift,
	FreeGiftWatchAds,
	FreeGiftDouble,
	LuckWheel,
	Subscribe,
	MonopolyActivity,
	MagicLamp,
	MonopolyGift,
	MonopolyCake,
	TastyCircusLottery,
	TastyCircusActivityAward,
	TastyCircusPassAward,
	HalloweenPassAward,
	HalloweenActivityAward,
	HalloweenLottery,
	NewVersionAward,
	HalloweenSpider,
    HatLottery,
    LevelDiamondBox,
	DeepLinkGetNotInstall,
}

public enum GotPropSourceType
{
	/// <summary>
	/// With Cheat at -1, an unset field defaults to PropBuyBox, which is 0.
	/// </summary>
	Cheat = -1,
	PropBuyBox = 0,
	FacebookAccept,
	IAP,
	TodayBonus,
	Ads,
	FriendCountAward,
	AchievementAwardBox,
	ActivityReward,
	UserInit,
	Quest,
	DeepLink,
	RemotePush,
	FreeGift,
	FreeGiftWatchAds,
	FreeGiftDouble,
	LuckWheel,
	Subscribe,
	Collect,
	Give,
	MonopolyActivity,
	MonopolyGift,
	MonopolyCake,
	TastyCircusLottery,
	TastyCircusPassAward,
	HalloweenPassAward,
	HalloweenLottery,
	NewVersionAward,
	HatLottery,
	TastyCircusLevelFail,
	HalloweenLevelFail,
	DeepLinkGetNotInstall,
}
