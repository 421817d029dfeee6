/// <summary>
/// Declares data-only enums whose members mostly take implicit values counting up from 0 in
/// declaration order, so a member's integer is its position and inserting or reordering members
/// shifts every later value. FacebookLikeSourceType alone sets explicit values. Several enums
/// repeat one member list under different type names; their values match position by position, but
/// converting between the types still needs a cast.
/// </summary>
public enum CommonConfcnEnum
{
	ConfVersion,
	diamondPriceOfFullEnergy,
	energyMax,
	recoverInterval,
	costEnergy,
	isCostWin,
	initGold,
	initCash,
	hintInterval,
	timeChange,
	AddFiveDiamond,
	/// <summary>
	/// baseElim3 to baseElim7 sit at 11 to 15, so baseElimN has value N + 8.
	/// </summary>
	baseElim3,
	baseElim4,
	baseElim5,
	baseElim6,
	baseElim7,
	Jelly,
	IceElim,
	Honey,
	HoneyJar,
	Cake,
	Pretzel,
	Note,
	Toy,
	Bonus,
	CottonCandy,
	Waffle,
	FireWork,
	flower,
	CloudElim,
	DirInterval,
	IsColorBombTirggerByBomb,
	NotiLv,
	GenExtraColorInterval,
	OpenTutor,
	facebookConnectBoxDiamondAward,
	facebookConnectBoxAutoInterval,
	facebookConnectBoxAutoLevel,
	mapAutoBoxesOrder,
	cameraWaitTime,
	dailyBonuesEnableLevel,
	MaxOpenLevel,
	MaxOpenMap,
	emailUnlocklevel,
	emailRewardDiamonds,
	questEnableLevel,
	friendCountAwardEnableLevel,
	facebookLikeEnableLevel,
	facebookLikeAward,
	socialAble,
	adAble,
	activityEnableLevel,
	/// <summary>
	/// As the last member at 52, activityDelayTime makes this enum 53 members long.
	/// </summary>
	activityDelayTime,
}
/// <summary>
/// h3 to h6 are 0 to 3 and v3 to v6 are 4 to 7, so each vN equals hN plus 4; D51 ends the list at
/// 13.
/// </summary>
public enum ElimConfEnum
{
	h3,
	h4,
	h5,
	h6,
	v3,
	v4,
	v5,
	v6,
	L33,
	L34,
	T33,
	C33,
	S22,
	D51,
}
public enum EnergyBoxGotoType
{
	Diamond,
	AskFriend,
}
public enum FacebookCallbackEnum
{
	Success,
	Fail,
	Cancel,
}
public enum FacebookConnectAwardBoxType
{
	connect,
	award,
	got,
}
/// <summary>
/// Its members match FacebookLikeAwardStatus in name and order, so Succ is 2 in both.
/// </summary>
public enum FacebookConnectAwardStatus
{
	None,
	Check,
	Succ,
	Failed,
}
public enum FacebookLikeAwardStatus
{
	None,
	Check,
	Succ,
	Failed,
}
public enum FacebookLikeBoxType
{
	like,
	award,
}
/// <summary>
/// Values start at 1, so this type's default of 0, as held by an unassigned field, matches neither
/// member.
/// </summary>
public enum FacebookLikeSourceType
{
	Force = 1,
	Click = 2,
}
public enum FacebookLoginLogoutType
{
	loginSucc,
	loginFailed,
	logout,
}
public enum FacebookLoginSourceType
{
	Auto,
	Launcher,
	EnergyBox,
	FacebookConnectAwardBox,
	RankBar,
	SideBar,
	AchievementAwardBox,
	FriendCountBox,
}
public enum FacebookLogoutType
{
	Delete,
	Save,
}
public enum FacebookShareSourceType
{
	EndBox,
	ShareBox,
	AchievementAwardBox,
	WeekRaceShare,
}
public enum FreeGiftGainType
{
	MapGift,
	LevelFailedGift,
	LevelSucceedGift,
	MapEntry,
}
public enum FreeGiftType
{
	Gift,
	Video,
}
public enum FriendActionType
{
	Send,
	Accept,
	Invite,
	Ask,
}
public enum FriendAwardBoxItemStatus
{
	Progress,
	Award,
	Finish,
}
public enum FriendType
{
	All,
	Game,
}
public enum HoneyJarType
{
	None,
	Horizontal,
	Vertical,
}
/// <summary>
/// diamond1 to diamond6 take 0 to 5, so diamondN is N minus 1, and dailysale1 follows at 6.
/// </summary>
public enum IAPcnEnum
{
	diamond1,
	diamond2,
	diamond3,
	diamond4,
	diamond5,
	diamond6,
	dailysale1,
	dailysale2,
	blackFriday2016,
	christmassale099,
	newyearsale099,
}
public enum KeyAchievementEnum
{
	unlockLevel,
	limit,
	itemTitle,
	itemDes,
	itemIcon,
	awardImage,
	awardDes,
	award,
}
public enum KeyAdloseshowEnum
{
	id,
	times,
	StartProp1,
	StartProp2,
	StartProp3,
}
public enum KeyBombGenEnum
{
	value,
}
public enum KeyBombWeightEnum
{
	value,
	id,
}
public enum KeyCommonConfEnum
{
	value,
}
public enum KeyCommonConfcnEnum
{
	value,
}
public enum KeyDailyBonusEnum
{
	Award,
}
public enum KeyDiamondPaycnEnum
{
	num,
	order,
	icon,
	special,
	iapKey,
}
public enum KeyDiscountConfEnum
{
	value,
	diamondsCount,
	itemType,
	itemCount,
	unlimitedLifeDruation,
}
public enum KeyElimConfEnum
{
	value,
}
public enum KeyFreeGiftEnum
{
	id,
	number,
	awardType,
	awards,
}
public enum KeyFriendCountAwardEnum
{
	num,
	icon,
	awardImage,
	awards,
}
public enum KeyHardLevelEnum
{
	id,
	passRate,
	hardRate,
}
public enum KeyIAPcnEnum
{
	cnKey_360,
	value,
	icon,
	desKey,
	awards,
}
/// <summary>
/// Count is 1, equal to the number of members declared before it.
/// </summary>
public enum KeyItemTypeConfEnum
{
	value,
	Count,
}
public enum KeyLemonStandEnum
{
	id,
	goal,
	rank,
	rewards,
	rankRange,
}
public enum KeyLvPropConfEnum
{
	startPropId,
	propId,
}
public enum KeyMechanismEnum
{
	name,
	id,
	hp,
	layer,
	color,
	swapable,
	moveable,
	matchable,
	sideable,
	singledestruct,
	bombable,
	aboveElim,
	underElim,
	blockColor,
	blockBomb,
	elimEff,
	genElem,
	turnAction,
	genNum,
}
public enum KeyOldDailyBonusEnum
{
	Type,
	SubType,
	Count,
	IconName,
}
/// <summary>
/// This list is shared by KeyPropConfcnEnum, KeyStartPropConfEnum and KeyStartPropConfcnEnum, so
/// price is 2 in all four.
/// </summary>
public enum KeyPropConfEnum
{
	id,
	unlockLv,
	price,
	priceType,
	initNum,
}
public enum KeyPropConfcnEnum
{
	id,
	unlockLv,
	price,
	priceType,
	initNum,
}
/// <summary>
/// KeyPropPaycnEnum repeats this list, so num is 3 in both.
/// </summary>
public enum KeyPropPayEnum
{
	key,
	id,
	type,
	num,
	priceType,
	price,
}
public enum KeyPropPaycnEnum
{
	key,
	id,
	type,
	num,
	priceType,
	price,
}
/// <summary>
/// The three collection and num pairs fill 4 to 9: collectionN is 2N + 2 and numN is 2N + 3, so
/// collection2 is 6 and num2 is 7.
/// </summary>
public enum KeyQuestEnum
{
	questTitle,
	questReward,
	times,
	priority,
	collection1,
	num1,
	collection2,
	num2,
	collection3,
	num3,
}
public enum KeyQuestIllustrationEnum
{
	icon,
	illustration,
}
public enum KeyStartPropConfEnum
{
	id,
	unlockLv,
	price,
	priceType,
	initNum,
}
public enum KeyStartPropConfcnEnum
{
	id,
	unlockLv,
	price,
	priceType,
	initNum,
}
public enum KeyTimeLimitedSaleEnum
{
	saleTitle,
	saleIntro,
	saleContent,
	discount,
	duration,
	startTime,
	position,
	holidaySale,
}
public enum KeyTurnConfEnum
{
	order,
}
public enum KeylangConfEnum
{
	en,
	cn,
	fr,
	jp,
	es,
	pt,
	de,
	ita,
	id,
	ru,
	th,
	tw,
	hk,
	tr,
	vn,
}
public enum KeylotteryEnum
{
	id,
	weights,
	type,
	awards,
}
public enum KeymonopolyCakeEnum
{
	id,
	material,
	cakeIcon,
	awards,
}
public enum KeymonopolyCommonConfEnum
{
	value,
}
public enum KeymonopolyDicesGroupEnum
{
	id,
	type,
	dices,
}
public enum KeymonopolyFigEnum
{
	id,
	fig,
	result,
}
public enum KeymonopolyRewardEnum
{
	Index,
	Reward,
	Weight,
}
public enum KeyopenWheelEnum
{
	key,
	awards,
	Weights,
}
public enum KeytastyCircusConfEnum
{
	value,
}
/// <summary>
/// Thirty-five members run from id at 0 to isShowOnce at 34.
/// </summary>
public enum KeytutoConfEnum
{
	id,
	triggerType,
	triggerSubType,
	actLv,
	actScene,
	tutoIndex,
	nextIndex,
	activeTutoIndex,
	activeNextIndex,
	actNext,
	delayActive,
	isBlock,
	trigger,
	tiggermove,
	resetIndex,
	isMask,
	touchDelay,
	tutoType,
	delayShow,
	hightCells,
	ctrlCells,
	gameObjNames,
	introPos,
	introOffest,
	showContinue,
	continuePos,
	arrowDir,
	showCenterBox,
	title,
	desc,
	img,
	npc,
	npcPos,
	showContinuebtn,
	isShowOnce,
}
public enum KeytutoinswitchscenconfEnum
{
	actLv,
	img,
	title,
}
/// <summary>
/// With key at 0, awards1 to awards6 land on 1 to 6, so awardsN has value N.
/// </summary>
public enum KeywitchPitchEnum
{
	key,
	awards1,
	awards2,
	awards3,
	awards4,
	awards5,
	awards6,
}
/// <summary>
/// The single member langConf is 0, which is also the default of this type.
/// </summary>
public enum LangConfEnumsFileEnum
{
	langConf,
}
