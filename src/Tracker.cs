/*
 * Turns gameplay, purchase, social and seasonal-event occurrences into analytics events. Most
 * public methods format their arguments into an ordered array of strings and pass it to the
 * inherited Track, together with an event name and a level number. Pairs and triples of numbers
 * are packed into one slot joined by dots, so energy 5 and cash 120 become "5.120". The level sent
 * is either CurrentLevel (the level in play, falling back to the highest level reached) or
 * UserLevel (always the highest level reached). Values are read from GameManager.Instance.User,
 * LevelController.Current and PlayerPrefs. TrackPayMessage is the only method that returns its
 * event instead of sending it.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Track, BuildTrackItem, BuildTrackMessage, TrackInstall and TrackId come from MTTracker. This
/// class decides the event names, the level numbers and the position of every value in each
/// payload.
/// </summary>
public class Tracker : MTTracker
{
    /// <summary>
    /// Each read goes through SingleObject.Get&lt;Tracker&gt;(); the property holds no field of its
    /// own.
    /// </summary>
    public static Tracker Instance { get { return SingleObject.Get<Tracker>(); } }
    
    /// <summary>
    /// GameManager.Instance.currLevel uses -1 to mean no level is in play, and the user's highest
    /// reached level is used instead. With currLevel -1 and CurrMaxLevel 37 the result is 37; with
    /// currLevel 12 it is 12.
    /// </summary>
    private int CurrentLevel
    {
        get
        {
            int currLevel = GameManager.Instance.currLevel;
            if (currLevel == -1)
            {
                currLevel = GameManager.Instance.User.CurrMaxLevel;
            }
            return currLevel;
        }
    }
    
    /// <summary>
    /// Always the user's highest reached level, whatever level is being played.
    /// </summary>
    private int UserLevel
    {
        get { return GameManager.Instance.User.CurrMaxLevel; }
    }
    
    public void TrackCrashReport(string type, string className, string methodName, string data)
    {
		// The match is on the exact, case-sensitive name, so only the short names "IOException"
		// and "UnauthorizedAccessException" are dropped. Any other type string, including a
		// namespace-qualified one, is reported with class, method and data in that order.
		if (type != "IOException" && type != "UnauthorizedAccessException") 
		{
			Track ("crash_report", CurrentLevel, new string[] { type, className, methodName, data });
		}
    }
    
    /// <summary>
    /// 钻石消耗埋点（钻石价格穿透）
    /// </summary>
    /// <param name="diamondNum">消耗的钻石数量</param>
    /// <param name="diamondNumLeft">剩余数量</param>
    /// <param name="cost">金钱数量</param>
    /// <param name="currency">货币</param>
    /// <param name="sourceVia">支出渠道</param>
    /// <param name="iapName">IAP名称</param>
    /// <param name="source">购买来源</param>
    public void TrackPay(int diamondNum, int diamondNumLeft, int cost, string currency, string sourceVia, string iapName, string source)
    {
        // Payload order is diamonds spent, diamonds left, cost.currency, channel, IAP name,
        // source. The missing v2 leaves no gap.
        string v1 = string.Format("{0}", diamondNum);
        string v3 = string.Format("{0}", diamondNumLeft);
        // cost 499 with currency "USD" becomes "499.USD". cost is an int, so no decimal part is
        // ever written.
        string v4 = string.Format("{0}.{1}", cost, currency);
        Track("pay", CurrentLevel, new string[] { v1, v3, v4, sourceVia, iapName, source });
    }

    /// <summary>
    /// Builds the same pay payload as TrackPay but sends nothing: the single item goes through
    /// BuildTrackItem and BuildTrackMessage, and the resulting dictionary is returned to the
    /// caller. Unlike TrackPay, source arrives as an int and is turned to text with ToString.
    /// </summary>
    public Dictionary<string, object> TrackPayMessage(int diamondNum, int diamondNumLeft, int cost, string currency, string sourceVia, string iapName, int source)
    {
        string v1 = string.Format("{0}", diamondNum);
        string v3 = string.Format("{0}", diamondNumLeft);
        string v4 = string.Format("{0}.{1}", cost, currency);
        List<TrackItem> items = new List<TrackItem>();
        items.Add(BuildTrackItem("pay", CurrentLevel, true, new string[] { v1, v3, v4, sourceVia, iapName, source.ToString() }));
        return BuildTrackMessage(items);
    }

    public override void TrackInstall()
    {
        base.TrackInstall();
    }
    
    public void TrackLogin(int type)
    {
        UserModel user = GameManager.Instance.User;
        // Energy and cash share one slot, so energy 5 and cash 120 give "5.120".
        string v1 = string.Format("{0}.{1}", user.EnergyStatus.Energy, user.Cash);
        string v2 = user.PropsInfo();
        string v4 = user.EnergyStatus.OfflineEnergyRecover.ToString();
        string v5 = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds).ToString();
        // The fifth slot is sent as an empty string so the timestamp stays in sixth place. v5 is
        // the current UTC time in whole seconds.
        Track("login", CurrentLevel, new string[] { v1, v2, v4, type.ToString(), string.Empty, v5 });
    }
    
    /// <summary>
    /// 查看“想开始游戏吗”的数据时上报.这些数据一般通过通知ID来区分
    /// 此数据并不需要跟随自动上报过来
    /// </summary>
    /// <param name="action"></param>
    public void TrackShowPlay(int action)
    {
        Track("play", CurrentLevel, new string[] {action.ToString() });
    }
    
    /// <summary>
    /// 进入地图
    /// </summary>
    /// <param name="firstTime"></param>
    public void TrackEnterMap(bool firstTime)
    {
        string v1 = firstTime ? "1" : "0";
        Track("enterMap", CurrentLevel, new string[] { v1 });
    }
    
    public void TrackBackground(double onlineTime, double todayOnlineTime)
    {
        UserModel user = GameManager.Instance.User;
		// Returns without reporting when there is no user, because every slot except the online
		// times is read from it.
		if (user == null) {
			return;
		}
        string v1 = string.Format("{0}.{1}", user.EnergyStatus.Energy, user.Cash);
        string v2 = user.PropsInfo();
        // The cast to int truncates, so 125.9 seconds is sent as "125". Concatenating with
        // string.Empty turns the int into text.
        string v3 = string.Empty + (int)onlineTime;
        string v4 = string.Empty + (int)todayOnlineTime;
		Track ("background", UserLevel, new string[] { v1, v2, v3, v4 });
    }
    
    public void TrackLevelStart(LevelLaunchSource source)
    {
        UserModel user = GameManager.Instance.User;
        // These energy.cash and props values are sent only by the final branch. Circus and
        // Halloween overwrite both, and Christmas overwrites v1 and does not send v2.
        string v1 = string.Format("{0}.{1}", user.EnergyStatus.Energy, user.Cash);
        string v2 = user.PropsInfo();
        // Defaults for sources that reach the final branch other than Normal: "0" for the passed
        // flag and "0.0" for the play count.
        string v6 = "0";
        string v7 = "0.0";
        // Circus and Halloween starts report the level id from LevelController.Current, the level
        // group id (empty when no config item is current), the group count and the last opened
        // activity id, all under UserLevel.
        if (source == LevelLaunchSource.Circus)
        {
            v1 = LevelController.Current.level.id.ToString();
			v2 = string.Empty;
            TastyCircusLevelGroupConfigItem item = user.TastyCircus.GetCurrentLevelGroupConfigItem();
            if (item != null)
            {
                v2 = item.levelGroupId;
            }
			v6 = user.TastyCircus.GroupCount.ToString ();
			v7 = user.TastyCircus.LastOpenedActivityId.ToString ();
			Track ("rabbitLevelStart", UserLevel, new string[] { v1, v2, v6, v7 });
        } 
        else if (source == LevelLaunchSource.Halloween)
        {
			v1 = LevelController.Current.level.id.ToString();
			v2 = string.Empty;
			HalloweenLevelGroupConfigItem item = user.Halloween.GetCurrentLevelGroupConfigItem();
			if (item != null)
			{
				v2 = item.levelGroupId;
			}
			v6 = user.Halloween.GroupCount.ToString ();
			v7 = user.Halloween.LastOpenedActivityId.ToString ();
			Track ("hallowmasLevelStart", UserLevel, new string[] { v1, v2, v6, v7 });
        } 
        else if (source == LevelLaunchSource.Christmas) 
        {
			// Christmas starts send only the level id from LevelController.Current.
			v1 = LevelController.Current.level.id.ToString();
			Track ("chLevelStart", UserLevel, new string[] { v1 });
        } 
        else 
        {
            // Only Normal starts look up the level status; every other source keeps the "0" and
            // "0.0" defaults.
            if (source == LevelLaunchSource.Normal)
            {
                // A status that has not passed and has PlayCountTotal 3 gives v6 "0" and v7 "3.0".
                LevelStatus status = user.GetLevelStatus(CurrentLevel, true);
                v6 = status.HasPassed() ? "1" : "0";
                v7 = status.PlayCountTotal() + ".0";
            }
			// This branch reports under CurrentLevel, while the three event branches above use
			// UserLevel.
			Track ("levelStart", CurrentLevel, new string[] { v1, v2, v6, v7 });
        }
    }

    public void TrackLevelEnd(LevelLog lvLog)
    {
        UserModel user = GameManager.Instance.User;
        // Each launch source has its own event name and field layout. Weekly challenge: level,
        // collected count, range index, result code, used props, addFiveStep, challenge id and
        // loop id.
        if (lvLog.source == LevelLaunchSource.Weeks)
        {
            string v1 = lvLog.level.ToString();
            string v3 = lvLog.collectCount.ToString();
            string v4 = lvLog.curRangeIndex.ToString();
            // The result enum is sent as its integer value, not its name; every branch does the
            // same.
            string v5 = ((int)lvLog.result).ToString();
            string v6 = lvLog.UsedPropsInfo();
            string v7 = lvLog.addFiveStep.ToString();
            string v8 = lvLog.weeksId.ToString();
            string v9 = lvLog.weeksLoopId.ToString();
            Track("weekChallengeLevel", UserLevel, new string[] { v1, v3, v4, v5, v6, v7, v8, v9});
        }
        else if (lvLog.source == LevelLaunchSource.Circus)
        {
            string v1 = lvLog.level.ToString();
            string v3 = lvLog.activityLevelGroupId.ToString();
            string v4 = lvLog.groupIndex.ToString();
            string v5 = ((int)lvLog.result).ToString();
            string v6 = lvLog.activityId.ToString ();
            string v7 = string.Format("{0}", lvLog.targetInfo);
            // Moves slot: moveStepLeft when the result is Succ, otherwise currMoves, then
            // addFiveStep and initMoves. A win with 4 moves left, addFiveStep 1 and 25 initial
            // moves gives "4.1.25".
            string v8 = string.Format("{0}.{1}.{2}", lvLog.result == LevelLogResult.Succ ? lvLog.moveStepLeft : lvLog.currMoves, lvLog.addFiveStep, lvLog.initMoves);
            string v9 = lvLog.gold.ToString();
            Track("rabbitLevelEnd", UserLevel, new string[] { v1, v3, v4, v5, v6, v7, v8 });
        }
        else if (lvLog.source == LevelLaunchSource.Halloween)
        {
            string v1 = lvLog.level.ToString();
            string v3 = lvLog.activityLevelGroupId.ToString();
            string v4 = lvLog.groupIndex.ToString();
            string v5 = ((int)lvLog.result).ToString();
            string v6 = lvLog.activityId.ToString ();
            string v7 = string.Format("{0}", lvLog.targetInfo);
            string v8 = string.Format("{0}.{1}.{2}", lvLog.result == LevelLogResult.Succ ? lvLog.moveStepLeft : lvLog.currMoves, lvLog.addFiveStep, lvLog.initMoves);
            string v9 = lvLog.gold.ToString();
            Track("hallowmasLevelEnd", UserLevel, new string[] { v1, v3, v4, v5, v6, v7, v8 });
        }
		else if (lvLog.source == LevelLaunchSource.Christmas)
		{
			// Christmas slots run level, moves, target info, result, then the user's
			// levelAwardDiamonds as read at send time.
			string v1 = lvLog.level.ToString();
			string v7 = string.Format("{0}.{1}.{2}", lvLog.result == LevelLogResult.Succ ? lvLog.moveStepLeft : lvLog.currMoves, lvLog.addFiveStep, lvLog.initMoves);
			string v8 = string.Format("{0}", lvLog.targetInfo);
			string v5 = ((int)lvLog.result).ToString();
			string v9 = GameManager.Instance.User.levelAwardDiamonds.ToString ();
			Track("chLevelEnd", UserLevel, new string[] { v1, v7, v8, v5, v9 });
		}
        else
        {
            // Default layout: energy.cash, used props, bomb and shuffle counters, result,
            // playCount.seed.stars.score, target info, moves, and manual-round collapse info.
            string v2 = string.Format("{0}.{1}", user.EnergyStatus.Energy, user.Cash);
            string v3 = lvLog.UsedPropsInfo();
            string v4 = string.Format("{0}.{1}.{2}.{3}", lvLog.bombCreated, lvLog.ManualRoundBombExplodeMove, lvLog.shuffleCount, lvLog.ManualRoundUneffectiveCount);
            string v5 = ((int)lvLog.result).ToString();
            string v6 = string.Format("{0}.{1}.{2}.{3}", lvLog.playCount, lvLog.seed, lvLog.stars, lvLog.score);
            string v7 = string.Format("{0}", lvLog.targetInfo);
            string v8 = string.Format("{0}.{1}.{2}", lvLog.result == LevelLogResult.Succ ? lvLog.moveStepLeft : lvLog.currMoves, lvLog.addFiveStep, lvLog.initMoves);
            string v9 = lvLog.GetManualRoundCollapseInfo();
			// Uses lvLog.level rather than CurrentLevel, so the event carries the level the log
			// was recorded for.
			Track ("levelEnd", lvLog.level, new string[] { v2, v3, v4, v5, v6, v7, v8, v9 });
        }
    }
    
    public void TrackUnlockZone(int zoneId)
    {
        Track("unlockZone", UserLevel, new string[] { zoneId.ToString() });
    }
    
    /// <summary>
    /// 教学步骤（用ID）
    /// </summary>
    /// <param name="tutorId"></param>
    public void TrackTutor(int tutorId, int on_off)
    {
        Track("newguide", CurrentLevel, new string[] { tutorId.ToString(), on_off.ToString()});
    }
    
    /// <summary>
    /// 领取体力埋点
    /// </summary>
    /// <param name="num"></param>
    /// <param name="type">1 每天赠送 2 通知 3 其他</param>
    public void TrackGetEnergy(int num, int type)
    {
        Track("gotEnergy", CurrentLevel, new string[] { num.ToString(), type.ToString() });
    }
    
    /// <summary>
    /// 无限体力埋点
    /// </summary>
    /// <param name="num"></param>
    /// <param name="type">1 游戏中 2 支付 3 转盘 4 Facebook 5 通知 6 公告 7 结算 8 版本更新 9 HintPanel 10 工具 11 ReturnPanel 12 关卡体验 13 CPAload 14 赠送</param>
    public void TrackGetUnLimitEnergy(int num, int type)
    {
		// The first slot separates the two kinds of infiniteLife event. "0" marks a grant and is
		// followed by amount and type codes.
		Track ("infiniteLife", UserLevel, new string[] { 0.ToString(), num.ToString(), type.ToString() });
    }
    
    public void TrackCloseUnLimtEnergy()
    {
		// A close is the same infiniteLife event, marked by a leading "1" and carrying no amount
		// or type.
		Track ("infiniteLife", UserLevel, new string[] { 1.ToString() });
    }
    
    /// <summary>
    /// DeepLink埋
    /// </summary>
    /// <param name="deepLinkID">ID</param>
    /// <param name="type">类型 0完成，1过期</param>
    /// <param name="award">奖励</param>
    public void TackDeepLink(int deepLinkID, int type, string award)
    {
        Track("deepLink", UserLevel, new string[] { deepLinkID.ToString(), type.ToString(), award });
    }
    
    /// <summary>
    /// 打开弹窗
    /// </summary>
    /// <param name="v1">弹窗类型</param>
    /// <param name="v3">扩展数据3</param>
    /// <param name="v4">扩展数据4</param>
    /// <param name="v5">扩展数据5</param>
    public void TrackPanelOpen(string v1, string v3 = null, string v4 = null, string v5 = null)
    {
        // Opening and closing share the Dialog event; the second slot is "1" here and "0" in
        // TrackPanelClose. Omitted optional values go in as null entries, so every value keeps its
        // position.
        Track("Dialog", CurrentLevel, new string[] { v1, "1", v3, v4, v5 });
    }
    
    /// <summary>
    /// 关闭弹窗
    /// </summary>
    /// <param name="v1">弹窗类型</param>
    /// <param name="v3">点击弹窗的按钮编号(按钮功能有调整会导致数值调整，右键点关闭弹窗按钮查看)</param>
    /// <param name="v4">扩展数据4</param>
    /// <param name="v5">扩展数据5</param>
    public void TrackPanelClose(string v1, int v3, string v4, string v5)
    {
        // The button number is turned into text for the third slot.
        Track("Dialog", CurrentLevel, new string[] { v1, "0", string.Format("{0}", v3), v4, v5 });
    }
    
    public void TrackGotCash(int currCash, int num, string type)
    {
        // Slot order differs from parameter order: amount, type, then the balance currCash last.
        Track("gotCash", CurrentLevel, new string[] { num.ToString(), type, currCash.ToString() });
    }
    
    public void TrackUseCash(int currCash, int num, UseCashType type, int propId = -1)
    {
        // The type enum is sent as its integer. propId keeps its -1 default when no prop is
        // involved and is then sent as "-1".
        Track("useCash", CurrentLevel, new string[] { num.ToString(), ((int)type).ToString(), propId.ToString(), currCash.ToString() });
    }
    
    public void TrackGotProp(int currNum, int id, int num, string type)
    {
        // As in the cash events, the current count passed first is sent in the last slot.
        Track("gotItem", CurrentLevel, new string[] { id.ToString(), num.ToString(), type, currNum.ToString() });
    }
    
    public void TrackUseProp(int currNum, int id, int stepLeft)
    {
        Track("useItem", CurrentLevel, new string[] { id.ToString(), stepLeft.ToString(), currNum.ToString() });
    }
    
    /// <summary>
    /// 购买道具
    /// </summary>
    /// <param name="id"></param>
    /// <param name="num"></param>
    /// <param name="moneyCost"></param>
    /// <param name="scene"></param>
    public void TrackBuyProp(int id, int num, int moneyCost, int scene)
    {
        // The user's cash balance as read at send time goes in the fourth slot.
        string unit = "" + GameManager.Instance.User.Cash;
        Track("buyWithCash", CurrentLevel, new string[] { id.ToString(), num.ToString(), moneyCost.ToString(), unit, scene.ToString() });
    }
    
    /// <summary>
    /// daily bonus
    /// </summary>
    /// <param name="type">1 daily bonus panel     2 login get panel</param>
    /// <param name="curPeriod">bonus 周期期数，多次周期的时候会用到，此版本暂不使用</param>
    /// <param name="dayIndexCurPeriod">相对于当前周期的day 而不是总的,第几天</param>
    /// <param name="systemId">奖励id：见自动化系统</param>
    public void TrackDailyBonus(int type, int curPeriod, int dayIndexCurPeriod, int collectIndexCurPeriod, int systemId, int count)
    {
        // The last slot joins reward id and count with a dot: systemId 3 and count 50 give "3.50".
        Track("collect", UserLevel, new string[] { type.ToString(), curPeriod.ToString(), dayIndexCurPeriod.ToString(), collectIndexCurPeriod.ToString(), systemId + "." + count });
    }
    
    public void TrackAds(TrackAdsType type, TrackAdsAction action, AdEntry adEntry, int systemId = 0, int count = 0, TrackAdsLoseCause cause = TrackAdsLoseCause.None)
    {
        // Type, action and ad entry are sent as integers, but cause is sent by name through
        // ToString ("None" by default). The last slot is Unity's internetReachability as an
        // integer, where 0 is NotReachable.
        Track("ads", UserLevel, new string[] { ((int)type).ToString(), ((int)action).ToString(), ((int)adEntry).ToString(), systemId + "." + count, cause.ToString(), ((int)UnityEngine.Application.internetReachability).ToString() });
    }

    public void TrackFreeGift(TarckFreeGiftType type, FreeGiftType giftType)
    {
        // Both enums are sent by name, not by number.
        Track("freeGift", UserLevel, new string[] { type.ToString(), giftType.ToString() });
    }
    
    public void TrackQuest(int id, int curTimeCount, TrackQuestAction action, string reward)
    {
        Track("quests", UserLevel, new string[] { id.ToString(), curTimeCount.ToString(), ((int)action).ToString(), reward });
    }
    
    public void TrackEvaluation(int action)
    {
        Track("evaluation", CurrentLevel, new string[] { action.ToString() });
    }
    
    /// <summary>
    /// 关卡 信封类
    /// </summary>
    /// <param name="type">关卡</param>
    /// <param name="action">动作 0 显示,1 关闭</param>
    public void TrackAskForMail(int type, int action)
    {
        Track("askForEmail", UserLevel, new string[] { type.ToString(), action.ToString() });
    }
    
    public void TrackCheatOpen()
    {
        // The empty array means only the event name and level are reported.
        Track("damnit", CurrentLevel, new string[] { });
    }

    public void TrackNotifySetting(string type)
    {
        Track("notific_setting", CurrentLevel, new string[] {type});
    }

    public void TrackActivityReward(string activityName, int rewardType, string rewardInfo, string stage = null)
    {
        // stage defaults to null and then goes in as a null fourth entry.
        Track("activityReward", UserLevel, new string[] { activityName, rewardType.ToString(), rewardInfo, stage});
    }

    public void TrackWeekRaceReward(int rewardType, List<SystemAwardItem> rewards, string stage = null)
    {
        // rewardInfo starts as null so the first entry gets no leading comma; string concatenation
        // treats the null as empty text.
        string rewardInfo = null;
        for (int i = 0; i < rewards.Count; i ++) {
            SystemAwardItem awardItem = rewards[i];
            // Each reward becomes "systemId.num": items mapping to id 1001 with num 2 and id 1002
            // with num 5 give "1001.2,1002.5". An empty list leaves rewardInfo null, and a null
            // list throws.
            int id = UserModel.GetSystemId(awardItem.type, awardItem.subType);
            if (rewardInfo != null) {
                rewardInfo += ",";
            }
            rewardInfo += id + "." + awardItem.num;
        }
        // Sent as an activityReward event named after TrackActivityRewardName.WeekRace.
        TrackActivityReward(TrackActivityRewardName.WeekRace.ToString(), rewardType, rewardInfo, stage);
    }

    public void TrackSoomlaErr(int errTime, int errCount, int errorCode)
    {
        Track("soomlaErr", UserLevel, new string[] { errTime.ToString(), errCount.ToString(), errorCode.ToString() });
    }

    public void FacebookStartLogin(FacebookLoginSourceType type)
    {
        Track("startFbLogin", UserLevel, new string[] { type.ToString()});
    }

    public void FacebookLogin(string id, FacebookLoginSourceType type)
    {
        Track("fbLogin", UserLevel, new string[] { id, type.ToString()});
    }

    public void FacebookLogout(string id)
    {
        Track("fbLogout", UserLevel, new string[] { id});
    }
    
    public void FacebookGameFriendsCount(string id, int count, int invitableCount)
    {
        Track("fbFriends", UserLevel, new string[] { id, count.ToString(), invitableCount.ToString() });
    }
    
    public void FacebookSendGift(string id, string source, int friendsType, int friendNum, int systemId)
    {
        // The third slot is sent empty, leaving systemId, friend type and friend count in slots
        // four to six.
        Track("sendGift", UserLevel,
              new string[] { 
				id, source, string.Empty, 
				systemId.ToString(), friendsType.ToString(), friendNum.ToString()
			});
    }

    public void FacebookAcceptGift(string id, string source, string acceptId, int systemId)
    {
        Track("acceptGift", UserLevel, new string[] { id, source, acceptId, systemId.ToString() });
    }
    
    public void FacebookInvite(string id, int inviteId)
    {
        // The second slot is always "0".
        Track("invite", UserLevel, new string[] { id, "0", inviteId.ToString() });
    }

    public void FacebookShare(string id, string source)
    {
        Track("share", UserLevel, new string[] { id, source});
    }
    
    public void WeekRaceShare(int source, int action, int closeType = 0)
    {
        // Only action 1 appends closeType; every other action sends two values.
        if (action != 1) {
            Track("weekShare", UserLevel, new string[] { source.ToString(), action.ToString()});
        } else {
            Track("weekShare", UserLevel, new string[] { source.ToString(), action.ToString(), closeType.ToString()});
        }
    }

    public void FacebookLike(string id, object source = null)
    {
        // source may be any object: its ToString text is sent, or null when none is given.
        string pageId = source == null ? null : source.ToString();
        Track("facebookLike", UserLevel, new string[] { id, pageId});
    }
    
    public void TrackerElimination(int startRow, int startCol, int endRow, int endCol, TrackEliminationResult result, LevelLog levelLog)
    {
        // Grid positions are packed as "row.col", so row 3, column 4 gives "3.4".
        string v3 = string.Format("{0}.{1}", startRow, startCol);
        string v4 = string.Format("{0}.{1}", endRow, endCol);
        string v5 = string.Format("{0}", (int)result);
        string v6 = string.Format("{0}.{1}.{2}.{3}", levelLog.roundSwapPairCount, levelLog.roundSwapPairBombCount, levelLog.roundSwapPairGenarateBombCount, levelLog.RoundCollapseGenrateBombCount);
        Track("elimination", CurrentLevel, new string[] { v3, v4, v5, v6 });
    }
    
    public void TrackFPS(params string[] v)
    {
        // The caller's values go out unchanged as the payload, so the caller decides their order
        // and count. The next two methods do the same with UserLevel.
        Track("fps", CurrentLevel, v);
    }
    public void TrackLoginPush(params string[] v)
    {
		Track("loginPush", UserLevel, v);
    }
    public void TrackMessageCenter(params string[] v)
    {
		Track("messageCenter", UserLevel, v);
    }

	public void TrackWeekChallenge(int weekRaceState, int highestScore, int totalPlayTime, int totalCanPlayTime, int stageRewardCountCanGet, int stageRewardCountHasGet, bool isGetRankReward, int weekRaceId, int cycleIndex)
	{
		string v1 = weekRaceState.ToString();
		// State 0 sends only the state. Any other state adds best score, plays, stage rewards,
		// rank flag, race id and cycle index.
		if (weekRaceState == 0) {
			Track("weekChallenge", UserLevel, new string[] { v1 });
		} else {
			string v2 = highestScore.ToString();
			// 2 plays out of 5 allowed become "2.5"; the stage-reward pair below is packed the
			// same way.
			string v3 = string.Format("{0}.{1}", totalPlayTime, totalCanPlayTime);
			string v4 = string.Format("{0}.{1}", stageRewardCountCanGet, stageRewardCountHasGet);
			string v5 = isGetRankReward ? "1" : "0";
			string v6 = weekRaceId.ToString();
			string v7 = cycleIndex.ToString();
			Track("weekChallenge", UserLevel, new string[] { v1, v2, v3, v4, v5, v6, v7});
		}
	}

	public void TrackGotWeekChallenge(int getChanceCount, int getChannel, int weekRaceId, int cycleIndex)
	{
		string v1 = getChanceCount.ToString();
		string v2 = getChannel.ToString();
		string v3 = weekRaceId.ToString();
		string v4 = cycleIndex.ToString();
		Track("gotWeekChallenge", UserLevel, new string[] { v1 , v2, v3, v4});
	}

	public void TrackFirstPay(string iapKey, TrackFirstPayPanelType panelType, TrackFirstPayAction action, TrackFirstPayOpenType openType)
	{
		// The panel type, action and open type enums are sent as integers after the IAP key.
		string v1 = ((int)panelType).ToString();
		string v3 = ((int)action).ToString();
		string v5 = ((int)openType).ToString();
		Track("newGifBag", UserLevel, new string[] { iapKey, v1, v3, v5});
	}

	public void TrackUpdateOL(int oldConfVersion)
	{
		Track("updateOL", UserLevel, new string[] { oldConfVersion.ToString() });
	}

	public void TrackLuckyDraw(int action, int type, int awardID = 0, int awardNum = 0)
	{
		Track("LuckyDraw", UserLevel, new string[] { action.ToString(), type.ToString(), awardID.ToString(), awardNum.ToString() });
	}

	public void TrackSubscribe(int action, PaySourceVia source)
	{
		Track("Subscribe", UserLevel, new string[] { action.ToString(), source.ToString() });
	}

	#region "神灯"

	public void TrackGotFiveMoves(int num, int source, int price = 0)
	{
		// Reported under CurrentLevel; the other lamp events use UserLevel.
		Track("gotFiveMoves", CurrentLevel, new string[] { num.ToString(), source.ToString(), price.ToString() });
	}

	public void TrackLampAppear()
	{
		Track("lampAppear", UserLevel, new string[] { });
	}

	public void TrackEnterLamp(TrackMagicLampEnterType enterType, int lampLevel)
	{
		Track("enterLamp", UserLevel, new string[] { ((int)enterType).ToString() , lampLevel.ToString()});
	}

	public void TrackVow(TrackMagicLampWishState state, int lampLevel)
	{
		Track("vow", UserLevel, new string[] { ((int)state).ToString(), lampLevel.ToString()});
	}
	#endregion

	#region "大富翁"

	public void TrackEnterzZllionaire(int id, int loop, TrackMonopolyPosType pos, bool isPass, int diceNum, int energy)
	{
		// The flag is inverted: isPass true is sent as "0" and false as "1". The same holds for
		// quitZillionaire and for isLeave in jailDice.
		Track("enterzZllionaire", UserLevel, new string[] { id.ToString(), loop.ToString(), ((int)pos).ToString(),
			(isPass ? 0 : 1).ToString(), diceNum.ToString(), energy.ToString() });
	}

	public void TrackQuitZillionaire(int id, int loop, TrackMonopolyPosType pos, bool isPass, int diceNum, int diceUseNum, int energy, long currentDurationTime, string diceGroupID)
	{
		// Dice held and dice used share one slot, so 10 and 4 give "10.4". The duration long and
		// the dice group id follow energy.
		Track("quitZillionaire", UserLevel, new string[] { id.ToString(), loop.ToString(), ((int)pos).ToString(),
			(isPass ? 0 : 1).ToString(), diceNum.ToString() + "." + diceUseNum, energy.ToString(), currentDurationTime.ToString(), diceGroupID });
	}

	public void TrackNormalDice(int id, string diceGroupID)
	{
		Track("normalDice", UserLevel, new string[] { id.ToString(), diceGroupID });
	}

	public void TrackJailDice(int id, bool isLeave, int putInJailTime)
	{
		Track("jailDice", UserLevel, new string[] { id.ToString(), (isLeave ? 0 : 1).ToString(), putInJailTime.ToString() });
	}

	public void TrackEnterJail(int id, int enterType, int putInJailTime)
	{
		Track("enterJail", UserLevel, new string[] { id.ToString(), enterType.ToString(), putInJailTime.ToString() });
	}

	public void TrackQuitJail(int id, int enterType, int putInJailTime, int clickDiceTime)
	{
		Track("quitJail", UserLevel, new string[] { id.ToString(), enterType.ToString(), putInJailTime.ToString(), clickDiceTime.ToString() });
	}

	public void TrackStartWayGroup(int id, string groupId, int groupCounter)
	{
		Track("startWayGroup", UserLevel, new string[] { id.ToString(), groupId, groupCounter.ToString() });
	}

	public void TrackFinishWayGroup(int id, string groupId, int groupCounter)
	{
		Track("finishWayGroup", UserLevel, new string[] { id.ToString(), groupId, groupCounter.ToString() });
	}

	public void TrackGotDice(int id, int num, TrackMonopolyDiceGainSource source)
	{
		Track("gotDice", UserLevel, new string[] { id.ToString(), num.ToString(), ((int)source).ToString() });
	}

	public void TrackMakeCake(int id, int cakeNum, string awards)
	{
		Track("makeCake", UserLevel, new string[] { id.ToString (), cakeNum.ToString(), awards });
	}

	public void TrackMonopolyGiftBox(int id, int awardID, int awardNum)
	{
		Track("giftBox", UserLevel, new string[] { id.ToString(), awardID.ToString (), awardNum.ToString() });
	}
	#endregion


	#region "兔子挑战赛"

	public void TrackRabbitIconAppear()
	{
		Track("rabbitIconAppear", UserLevel, new string[] {  });
	}

	public void TrackRabbitActivity(int action)
	{
		Track("rabbitActivity", UserLevel, new string[] { action.ToString() });
	}

	public void TrackRabbitMap(int enterType)
	{
		Track("rabbitMap", UserLevel, new string[] { enterType.ToString() });
	}

	public void TrackNoTicketHint (string levelGroupId, int groupCount)
	{
		// The level argument is UserLevel while the first value is CurrentLevel, so one event
		// carries both the highest reached level and the level in play.
		Track ("noTicketHint", UserLevel, new string[] { CurrentLevel.ToString (), levelGroupId, groupCount.ToString () });
	}

	public void TrackGotChallengeTickets(int num, int source)
	{
		Track("gotChallengeTickets", UserLevel, new string[] { num.ToString(), source.ToString() });
	}

	public void TrackGotGiftBox(string levelGroupId, int groupCount, int activityId)
	{
		Track("gotGiftBox", UserLevel, new string[] { levelGroupId, groupCount.ToString(), activityId.ToString() });
	}

	public void TrackRabbitDraw(int action, int rewardIndex)
	{
		Track("rabbitDraw", UserLevel, new string[] { action.ToString(), rewardIndex.ToString() });
	}

	public void TrackTentDraw(int enterType, int action, string rewardGroup = "")
	{
		Track("tentDraw", UserLevel, new string[] { enterType.ToString(), action.ToString(), rewardGroup });
	}

	public void TrackBalloonChange(int action, int changeObject, int idBefore, int idAfter)
	{
		// Ids before and after the change are joined, so 7 then 9 gives "7.9".
		Track("balloonChange", UserLevel, new string[] { action.ToString(), changeObject.ToString(), idBefore.ToString() + "." + idAfter.ToString() });
	}

	public void TrackGotChallengeCoin(int source, int num)
	{
		Track("gotChallengeCoin", UserLevel, new string[] { source.ToString(), num.ToString() });
	}
	#endregion

	# region "黑暗矮人小镇"
	public void TrackHallowmasIconAppear()
	{
		Track("hallowmasIconAppear", UserLevel, new string[] {  });
	}

	public void TrackHallowmasActivity(int action)
	{
		Track("hallowmasActivity", UserLevel, new string[] { action.ToString() });
	}

	public void TrackHallowmasMap(int enterType)
	{
		Track("hallowmasMap", UserLevel, new string[] { enterType.ToString() });
	}

	public void TrackHallowmasNoTicketHint(string levelGroupId, int groupCount)
	{
		// Like noTicketHint, this carries CurrentLevel as its first value under UserLevel.
		Track("hallowmasNoTicketHint", UserLevel, new string[] { CurrentLevel.ToString (), levelGroupId, groupCount.ToString() });
	}

	public void TrackHallowmasGotChallengeTickets(int num, int source)
	{
		Track("hallowmasGotTickets", UserLevel, new string[] { num.ToString(), source.ToString() });
	}

	public void TrackHallowmasGotGiftBox(string levelGroupId, int groupCount, int activityId)
	{
		Track("hallowmasGotGiftBox", UserLevel, new string[] { levelGroupId, groupCount.ToString(), activityId.ToString() });
	}

	public void TrackHallowmasDraw(int action, int rewardIndex)
	{
		Track("hallowmasLevelDraw", UserLevel, new string[] { action.ToString(), rewardIndex.ToString() });
	}

	public void TrackHallowmasTentDraw(int enterType, int action, string rewardGroup)
	{
		Track("hallowmasTentDraw", UserLevel, new string[] { enterType.ToString(), action.ToString(), rewardGroup });
	}

	public void TrackHallowmasGotCoin(int source, int num)
	{
		Track("gotHallowmasCoin", UserLevel, new string[] { source.ToString(), num.ToString() });
	}

	public void TrackHallowmasWitchPitch(int action, int groupId = 0, int awardIndex = 0)
	{
		// Action 3 adds group id and award index; any other action sends only its code. Unlike the
		// other hallowmas events, this one uses CurrentLevel.
		if (action == 3)
		{
			Track("hallowmasWitchPitch", CurrentLevel, new string[] { action.ToString(), groupId.ToString(), awardIndex.ToString() });
		}
		else 
		{
			Track("hallowmasWitchPitch", CurrentLevel, new string[] { action.ToString() });
		}
	}

	public void TrackHallowmasSpider(int spiderType, int action)
	{
		Track("hallowmasSpider", UserLevel, new string[] { spiderType.ToString(), action.ToString() });
	}
	#endregion // 黑暗矮人小镇

	#region  "双十五关活动"

	public void TrackFiveLevelsZoneActivity(int type)
	{
		Track("flzActivity", UserLevel, new string[] { type.ToString() });
	}

	public void TrackFiveLevelsZoneMap(int type)
	{
		Track("flzMap", UserLevel, new string[] { type.ToString() });
	}

	public void TrackFiveLevelsZoneGotAward()
	{
		Track("flzGotAward", UserLevel, new string[] { });
	}
	#endregion

	// 追踪ID变化 用来做流失分析
	public void TrackChangeId() {
		// The last reported id is kept in PlayerPrefs under "lastDeviceId"; the default is an
		// empty string when nothing has been stored.
		DeviceID deviceID = NativeUtil.GetDeviceIdentifier ();
		string lastID = PlayerPrefs.GetString ("lastDeviceId", string.Empty);
		// Reports only when a device id is available and it differs from both TrackId.id and the
		// last reported id, so the same new id is not sent twice.
		if (deviceID != null 
			&& deviceID.id != TrackId.id
			&& deviceID.id != lastID) {
			Track ("changeID", UserLevel, new string[] { deviceID.id });
			// Storing after sending makes later calls with this id silent. An id equal to
			// TrackId.id is never stored.
			PlayerPrefs.SetString ("lastDeviceId", deviceID.id);
		}
	}

	# region "圣诞老人挑战赛活动"

	public void TrackOpenCh()
	{
		Track("openCh", UserLevel, new string[] { });
	}

	public void TrackChActivity(int action)
	{
		Track("chActivity", UserLevel, new string[] { action.ToString() });
	}

	public void TrackChMap(int enterType)
	{
		Track("chMap", UserLevel, new string[] { enterType.ToString() });
	}

	public void TrackGotChFailedBox(int id)
	{
		Track("gotChFailedBox", UserLevel, new string[] { id.ToString() });
	}

	public void TrackGotChBell(int num, int source)
	{
		Track("gotChBell", UserLevel, new string[] { num.ToString(), source.ToString() });
	}

	public void TrackFinishChTask(int index)
	{
		Track("finishChTask", UserLevel, new string[] { index.ToString() });
	}

	public void TrackChTask(int action)
	{
		Track("chTask", UserLevel, new string[] { action.ToString() });
	}
	#endregion

	#region "双节八大关卡"
	/// <summary>
	/// 双12》解锁
	/// </summary>
	public void TrackEightLevelsZoneUnlock()
	{
		// Sent with an empty payload; only the event name and UserLevel are reported.
		Track ("OpenEight", UserLevel, new string[]{ });
	}

	/// <summary>
	/// 进入地图，
	/// </summary>
	public void TrackEightLevelsZoneActivity(int type)
	{
		Track("eightActivity", UserLevel, new string[] { type.ToString() });
	}

	/// <summary>
	/// 进度按钮和返回地图按钮
	/// </summary>
	public void TrackEightLevelsZoneMap(int type)
	{
		Track("eightMap", UserLevel, new string[] { type.ToString() });
	}

	/// <summary>
	/// 领取B类关
	/// </summary>
	public void TrackEightLevelsZoneGotAward(int type)
	{
		Track("eightGotAward", UserLevel, new string[] { type.ToString() });
	}
	#endregion
}
