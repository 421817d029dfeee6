/*
 * Tracks a time-limited weekly race for the current user: it fetches the race state from the game
 * server, keeps a local UTC clock running between fetches, and decides whether the race may be
 * played. GetWeekRaceActivityInfo sends the request, and its callback fills the
 * WeekRaceStatusModel held on the user. The callback resets per-race counters when the race ID or
 * cycle changes, then sets isOpen and resyncs currentUTCTime to server time. Update advances that
 * clock with real elapsed seconds, counts down RemainTime, closes the race UI when time runs out
 * and resets daily counters when the UTC day changes. IsActive gates joining and score upload,
 * whose failure paths offer a retry box, and resuming the app refetches state unless it is
 * returning from an ad.
 */
using System.Net.NetworkInformation;

using System;
using UnityEngine;
using Spine.Unity;

using QuabeRex;
using QuabeRex.Utils;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// State is split between static fields, which other classes read and write through the type, and
/// instance fields on the singleton.
/// </summary>
public class InstanceWeekRaceActivityHelper : QuabeRex.Singleton<InstanceWeekRaceActivityHelper> {

    /// <summary>
    /// Asset bundle names the race needs; IsActive reports false while the asset manager says any
    /// of them is missing.
    /// </summary>
    public static readonly string[] weeksRes = new string[]
    {
        "weekrace.ab"
    };

    /// <summary>
    /// OnApplicationPause clears this on resume and skips that one refresh, so coming back from an
    /// ad does not refetch the race state.
    /// </summary>
    public static bool isGoToWatchAd = false;

    /// <summary>
    /// Server return code for "no race running"; the callback resets the status instead of
    /// retrying.
    /// </summary>
    private static readonly int noActivityMark = -11;

    public static int RETRY_MAX_TIMES = 3;

    /// <summary>
    /// Failed fetches retry while retryTime &lt;= RETRY_MAX_TIMES, so with 3 up to four extra
    /// requests follow the first failure. It is reset to 0 on giving up and on app resume.
    /// </summary>
    public int retryTime;

    /// <summary>
    /// Every read goes to the user model, so changes made through this property are seen by the
    /// rest of the game.
    /// </summary>
    public WeekRaceStatusModel weekRaceStatus
    {
        get
        {
            return GameManager.Instance.User.WeekRaceStatus;
        }
    }

    /// <summary>
    /// True from sending a score upload until its callback runs.
    /// </summary>
    public static bool isUploadingWeekRaceScore;
    /// <summary>
    /// Kept so the retry button in the failure box can resend the same score.
    /// </summary>
    public int lastScore;

    /// <summary>
    /// Seconds timestamp taken when the server accepts a join.
    /// </summary>
    public static long updateStamp;

    /// <summary>
    /// Init sets NotRequest, a sent fetch sets Requesting, and any fetch callback sets Requested.
    /// </summary>
    private enum RequestState
    {
        Null, NotRequest, Requesting, Requested
    }
    private RequestState requestState;

    public enum ResourcesLoadState
    {
        NotStart, Loading, Done
    }
    public ResourcesLoadState resourcesLoadState;

    /// <summary>
    /// Estimated UTC seconds: seeded from the device in Awake, advanced by whole seconds in Update,
    /// and overwritten with serverTime after each successful fetch.
    /// </summary>
    public long currentUTCTime;
    float oldUnityTime;   //初始化时的游戏时间
    float newUnityTime;

    /// <summary>
    /// True only after a successful fetch with a body; it is cleared on the no-race code, exhausted
    /// retries, a null body, or RemainTime reaching zero.
    /// </summary>
    private bool isOpen = false;
    private bool isActive = false;
    /// <summary>
    /// The time window is exclusive at both ends: with StartTime 1000 and Duration 600, the race is
    /// active only for 1000 &lt; currentUTCTime &lt; 1600. The backing field is recomputed on every
    /// read.
    /// </summary>
    public bool IsActive
    {
        get
        {
            isActive = false;
            if (GameManager.Instance.User.CurrMaxLevel < CommonConfig.lemonStandEnableLevel)
            {
                return false;
            }

            if (!GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.WeekRace))
            {
                return false;
            }

            if (isOpen && currentUTCTime > weekRaceStatus.StartTime && weekRaceStatus.StartTime + weekRaceStatus.Duration > currentUTCTime)
            {
                isActive = true;
            }
            
            // The asset check short-circuits, so it runs only when every other condition already
            // passed.
            return isActive && !QuabeRex.Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, weeksRes);
        }
    }

    #region MONOBEHAVIOUR_METHODE
    void Awake()
    {
        // Paired with the unregister in OnDestroy so the handler does not outlive this object.
        EventManager.RegisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);

        currentUTCTime = TimeUtil.GetUTCTimestamp(true);
        // realtimeSinceStartup is not scaled by Time.timeScale, so the clock keeps real pace while
        // the game is paused or slowed.
        oldUnityTime = Time.realtimeSinceStartup;
    }
    void OnDestroy()
    {
        base.OnDestroy();
        EventManager.UnregisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);
    }

    private void OnLevelStart()
    {
        // The per-challenge count of ads watched for extra steps starts from zero at every level
        // start.
        watchAdGetAdd5StepCountPerChallenge = 0;
    }

    float lastTime = 0f;
    public static int watchAdGetAdd5StepCountPerChallenge = 0;
    /// <summary>
    /// Latch so the end box is shown once; this class never sets it back to false.
    /// </summary>
    public static bool isShowWeekRaceOver = false;
    void Update()
    {
        newUnityTime = Time.realtimeSinceStartup;
        // The cast truncates: after 1.7 s the clock gains 1 and the baseline moves to now, so the
        // 0.7 s fraction is dropped.
        if (newUnityTime - oldUnityTime > 1)     //过了一秒
        {
            currentUTCTime += (long)(newUnityTime - oldUnityTime);
            oldUnityTime = newUnityTime;

            if (weekRaceStatus.LastRefreshTime != 0 && isOpen)      //已经成功从服务器拿到数据
            {
                //优先使用网络时间
                if (currentUTCTime > weekRaceStatus.LastRefreshTime)
                {
                    // RemainTime shrinks by how far the clock moved since the last refresh;
                    // LastRefreshTime 5000 and currentUTCTime 5002 take 2 off.
                    weekRaceStatus.RemainTime -= currentUTCTime - weekRaceStatus.LastRefreshTime;
                }
                weekRaceStatus.LastRefreshTime = currentUTCTime;
            }

            if (weekRaceStatus.RemainTime <= 0)
            {
                isOpen = false;
                if (!isShowWeekRaceOver)
                {
                    // The open race UI is torn down only on the map scene: notify listeners, track
                    // the close, hide the UI, clear the flag, then show the end box.
                    if (GameManager.Instance.isMapScene() && WeekRaceUIManager.isInWeekRaceUI)
                    {
                        ModelBinder.OnPropChanged(ModelPropKey.OnWeekRaceActivityClose.ToString(), null);
                        Tracker.Instance.TrackPanelClose(PopupPanelType.WeekRaceUI.ToString(), 2, TrackQuitWeekRaceUIType.WeekRaceIsOver.ToString(), string.Empty);
                        MapController.current.SetWeekRaceUIActive(false, TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
                        WeekRaceUIManager.isInWeekRaceUI = false;
                        PopupPanelManager.Current.ShowWeekRaceEndBox();
                        isShowWeekRaceOver = true;
                    }
                }
                // Inside a level launched from the race, only the UI flag is cleared.
                if (GameManager.Instance.isLevelScene())
                {
                    if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks)
                    {
                        WeekRaceUIManager.isInWeekRaceUI = false;
                    }
                }
            }
        }


        // Everything below runs at most once per 0.5 s of Time.time, which, unlike the clock
        // above, follows timeScale.
        if (Time.time - lastTime > 0.5f)
        {
            lastTime = Time.time;
        }
        else
        {
            return;
        }

        if (!IsActive)
        {
            return;
        }

        // The day check compares only the day-of-month of the last reset with that of the current
        // clock, e.g. last reset on day 5, clock now on day 6, triggers the reset.
        DateTime now = TimeUtil.FromUTCTimestamp(weekRaceStatus.LastResetTime);
        DateTime newTime = TimeUtil.FromUTCTimestamp(currentUTCTime);
        if (now.Day != newTime.Day)
        {
            // Storing the new reset time first makes the reset run once per day.
            weekRaceStatus.LastResetTime = currentUTCTime;
            Debug.Log("[WeekRace] : 重置周赛各途径已获取周赛机会的次数为0");
            GameManager.Instance.User.WeekRaceData.ResetBuyTime();
            GameManager.Instance.User.WeekRaceStatus.ChanceCountOfPlayLevel = 0;
            GameManager.Instance.User.WeekRaceStatus.ChanceCountOfWatchAd = 0;
            GameManager.Instance.User.WeekRaceStatus.WatchAdGetAdd5StepCount = 0;
            //每天在没打过每日限免关卡的时候，给予一次，用打关卡补充的每日免费的几次不给
            if (GameManager.Instance.User.WeekRaceData.PlayTimes < CommonConfig.lemonStandFreeChanceLimit)
            {
                // The daily grant comes from the ad slot config, looked up fresh on each access.
                GameManager.Instance.User.WeekRaceData.AddPlayTime(adConfig.DailyTry);
                Tracker.Instance.TrackGotWeekChallenge(adConfig.DailyTry, 5, weekRaceStatus.ID, weekRaceStatus.CycleIndex);
            }
            // Lets listeners refresh for the new day after all counters are reset.
            ModelBinder.OnPropChanged(ModelPropKey.OnWeekRaceNewDayStart.ToString());
        }
    }
    #endregion

    #region PUBLIC_METHODE
    /// <summary>
    /// Only arms the request state; it sends nothing.
    /// </summary>
    public void Init()
    {
        requestState = RequestState.NotRequest;
    }

    /// <summary>
    /// Uses the same level and feature gates as IsActive, plus a reachability check, and returns
    /// silently without touching requestState. The callback may call back in here to retry.
    /// </summary>
    public void GetWeekRaceActivityInfo()
    {
        if (GameManager.Instance.User.CurrMaxLevel < CommonConfig.lemonStandEnableLevel)
        {
            return;
        }

        if (!GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.WeekRace))
        {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }
        GameServerHelper.Instance.GetWeekRaceActivityInfo(new GameServerRequestItem.ItemRequestResult(GetWeekRaceActivityInfoCallback));
        requestState = RequestState.Requesting;
    }

    public AdConfig adConfig { get { return AdManager.Instance.GetAdConfig(AdSlot.weekCompetition); } }

    /// <summary>
    /// The pre-update stats and reward counts are copied first, because the steps below may reset
    /// the live model. The end-reward callback tracks these copies.
    /// </summary>
    private void GetWeekRaceActivityInfoCallback(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        requestState = RequestState.Requested;
        if (this == null)
        {
            Debug.LogWarning("[WeekRace] : InstanceWeekRaceActivityHelper is null");
            this.isOpen = false;
            return;
        }
        WeekRaceStatusModel weekRaceTrackStatus = new WeekRaceStatusModel();
        weekRaceTrackStatus.HighestScore = weekRaceStatus.HighestScore;
        weekRaceTrackStatus.TotalPlayTimes = weekRaceStatus.TotalPlayTimes;
        weekRaceTrackStatus.TotalCanPlayTimes = weekRaceStatus.TotalCanPlayTimes;
        int stageRewardCountCanGet = WeekRaceConfig.Instance.GetStageRewardItems(weekRaceStatus.TotalScore).Count;
        int stageRewardCountGet = weekRaceStatus.RewardIdsClaimed.Count;
        weekRaceTrackStatus.ID = weekRaceStatus.ID;
        weekRaceTrackStatus.CycleIndex = weekRaceStatus.CycleIndex;

        if (ret != 0)
        {
            if (ret == noActivityMark)
            {
                // A nonzero ID means a previous race exists, so it is marked for end-reward
                // settlement before the reset clears it.
                if (weekRaceStatus.ID != 0)
                {
                    weekRaceStatus.IsFirstCheckedLastWeekRaceEnd = true;
                }

                weekRaceStatus.Reset();
                isOpen = false;
            }
            else
            {
                // A generic failure re-enters GetWeekRaceActivityInfo, whose guards may stop the
                // retry without a request.
                if (retryTime <= RETRY_MAX_TIMES)
                {
                    Debug.Log("retry get week race activity infomation " + retryTime);
                    retryTime++;
                    GetWeekRaceActivityInfo();
                }
                else
                {
                    Debug.Log("retry get week race activity infomation failed");
                    retryTime = 0;
                    isOpen = false;
                }
            }
        }
        else
        {
            // A success code with no body is treated as no open race.
            if (res == null)
            {
                isOpen = false;
                return;
            }
            // This local shadows the property but refers to the same user model object.
            WeekRaceStatusModel weekRaceStatus = this.weekRaceStatus;
            int weekRaceId = res.GetInt("weekRaceId", 0);
            int cycleIndex = res.GetInt("cycleIndex", 0);
            //活动不同或者是同一个活动不同cycle重置数据
            if (weekRaceId != weekRaceStatus.ID || (weekRaceId == weekRaceStatus.ID && cycleIndex != weekRaceStatus.CycleIndex))
            {
                // The new-race branch grants FreeTry plus DailyTry. It stamps LastResetTime so
                // Update's day check does not grant again today; the clock here is still the local
                // one, before serverTime is applied.
                if (weekRaceStatus.ID != 0)
                {
                    weekRaceStatus.IsFirstCheckedLastWeekRaceEnd = true;
                }
                weekRaceStatus.Reset();
                GameManager.Instance.User.WeekRaceData.Reset();
                weekRaceStatus.IsFirstCheckedThisWeekRaceStart = true;
                weekRaceStatus.IsFirstEnterWeekRaceUI = true;
                GameManager.Instance.User.WeekRaceData.AddPlayTime(adConfig.FreeTry);
                weekRaceStatus.LastResetTime = currentUTCTime;
                Debug.Log("[WeekRace] : 重置周赛各途径已获取周赛机会的次数为0");
                GameManager.Instance.User.WeekRaceData.ResetBuyTime();
                GameManager.Instance.User.WeekRaceStatus.ChanceCountOfPlayLevel = 0;
                GameManager.Instance.User.WeekRaceStatus.ChanceCountOfWatchAd = 0;
                GameManager.Instance.User.WeekRaceData.AddPlayTime(adConfig.DailyTry);
                Tracker.Instance.TrackGotWeekChallenge(adConfig.DailyTry, 5, weekRaceStatus.ID, weekRaceStatus.CycleIndex);
            }
            // These fields are overwritten from the response on every successful fetch, new race
            // or not.
            weekRaceStatus.ID = res.GetInt("weekRaceId", 0);
            weekRaceStatus.CycleIndex = res.GetInt("cycleIndex", 0);
            weekRaceStatus.StartTime = res.GetLong("startTime", 0);
            weekRaceStatus.Duration = res.GetInt("duration", 0);
            weekRaceStatus.HasJoined = res.GetBool("hasJoined", false);

            weekRaceStatus.LevelIds.Clear();
            List<MTJSONObject> levels = res.Get("levelIds").list;
            for (int i = 0; i < levels.Count; i++)
            {
                weekRaceStatus.LevelIds.Add((int)levels[i].i);
            }

            weekRaceStatus.LevelIdsNew.Clear();
            // levelIdsNew is optional: if reading it throws, the exception is caught and the list
            // stays empty, unlike levelIds and rewardIdsClaimed above.
            try
            {
                List<MTJSONObject> levelsNew = res.Get("levelIdsNew").list;
                if (levelsNew != null)
                {
                    for (int i = 0; i < levelsNew.Count; i++)
                    {
                        weekRaceStatus.LevelIdsNew.Add((int)levelsNew[i].i);
                    }
                }
            }
            catch (System.Exception)
            {
                Debug.Log("[WeekRace] There is no levelIdsNew property");
            }

            weekRaceStatus.HighestScore = res.GetInt("highestScore", 0);
            weekRaceStatus.TotalScore = res.GetInt("totalScore", 0);

            weekRaceStatus.RewardIdsClaimed.Clear();
            List<MTJSONObject> rewards = res.Get("rewardIdsClaimed").list;
            for (int i = 0; i < rewards.Count; i++)
            {
                weekRaceStatus.RewardIdsClaimed.Add((int)rewards[i].i);
            }

            // The key string must match the server field exactly as written.
            weekRaceStatus.EndRewardIdClaimed = res.GetBool("endRewradIdClaimed", false);

            //更新时间：当前活动在时间内
            currentUTCTime = res.GetLong("serverTime", 0);

            // RemainTime is set only inside the window; e.g. StartTime 1000, Duration 600 and
            // serverTime 1200 give 400. Outside it the old value stays.
            if (currentUTCTime > weekRaceStatus.StartTime && currentUTCTime < weekRaceStatus.StartTime + weekRaceStatus.Duration)
            {
                weekRaceStatus.RemainTime = weekRaceStatus.StartTime + weekRaceStatus.Duration - currentUTCTime;
            }
            // Update's countdown measures from here.
            weekRaceStatus.LastRefreshTime = currentUTCTime;

            Debug.Log(weekRaceStatus.ToString());

            isOpen = true;
        }

        // Runs after every outcome, including failures, so the start tracking and listener event
        // fire once per new race.
        if (weekRaceStatus.IsFirstCheckedThisWeekRaceStart)
        {
            weekRaceStatus.IsFirstCheckedThisWeekRaceStart = false;
            Tracker.Instance.TrackWeekChallenge(0, 0, 0, 0, 0, 0, false, weekRaceStatus.ID, weekRaceStatus.CycleIndex);
            Tracker.Instance.TrackGotWeekChallenge(adConfig.FreeTry, 1, weekRaceStatus.ID, weekRaceStatus.CycleIndex);
            ModelBinder.OnPropChanged(ModelPropKey.OnWeekRaceNewActivityStart.ToString());
        }
        if (weekRaceStatus.IsFirstCheckedLastWeekRaceEnd)
        {
            // The end-reward settlement: with status 0 and a positive last score, the rank comes
            // from the score list and is recorded if the config has awards for it. The server is
            // then asked to confirm. The flag is cleared only on retCode 0, so a failed claim
            // repeats on the next fetch.
            GameServerHelper.Instance.ClaimWeekRaceEndReward(delegate (int retCode, GameServerRequestItem reqItem, MTJSONObject result)
            {
                if (retCode == 0)
                {
                    bool hasReward = false;
                    int status = result.GetInt("status", 0);
                    if (status == 0)
                    {
                        UserModel user = GameManager.Instance.User;
                        int lastWeekSelfScore = result.GetInt("selfScore", 0);
                        if (lastWeekSelfScore > 0)
                        {
                            List<MTJSONObject> scoreList = result["scoreList"].list;
                            int rank = WeekRaceRank.GetUserRank(lastWeekSelfScore, scoreList);
                            List<SystemAwardItem> awardItems = WeekRaceConfig.Instance.GetAwardBySettlementRewardItems(rank);
                            if (awardItems != null)
                            {
                                hasReward = true;
                                user.WeekRaceData.lastEndRank = rank;
                            }
                        }

                        int lastId = result.GetInt("lastWeekRaceId", 0);
                        int lastCycle = result.GetInt("lastCycleIndex", 0);
                        GameServerHelper.Instance.confirmLastWeekRaceEndReward(lastId, lastCycle);
                    }
                    weekRaceStatus.IsFirstCheckedLastWeekRaceEnd = false;
                    // Tracks with the snapshot, so it reports the finished race's numbers rather
                    // than the reset ones.
                    Tracker.Instance.TrackWeekChallenge(1, weekRaceTrackStatus.HighestScore, weekRaceTrackStatus.TotalPlayTimes,
                                weekRaceTrackStatus.TotalCanPlayTimes, stageRewardCountCanGet, stageRewardCountGet, hasReward,
                                weekRaceTrackStatus.ID, weekRaceTrackStatus.CycleIndex);
                }
            });
        }
    }

    /// <summary>
    /// Applies the same window test as IsActive against a fresh device timestamp, ignoring isOpen,
    /// the gates and the assets, and resets currentUTCTime as a side effect.
    /// </summary>
    private bool RefreshWeekRaceStatusFromData()
    {
        WeekRaceStatusModel weekRaceStatus = GameManager.Instance.User.WeekRaceStatus;
        currentUTCTime = TimeUtil.GetUTCTimestamp(true);
        if (currentUTCTime > weekRaceStatus.StartTime && weekRaceStatus.StartTime + weekRaceStatus.Duration > currentUTCTime)
        {
            return true;
        }
        return false;
    }



    /// <summary>
    /// On resume, retries start from zero and state is refetched, except for the one resume after
    /// an ad.
    /// </summary>
    void OnApplicationPause(bool isPause)
    {
        if (!isPause)
        {
            if (isGoToWatchAd)          //从广告界面返回
            {
                isGoToWatchAd = false;
            }
            else
            {
                retryTime = 0;
                GetWeekRaceActivityInfo();
            }
        }
    }

    /// <summary>
    /// Counts stage goals reached by HighestScore and compares that with the number of claimed
    /// rewards. With goals 100, 200 and 300 and HighestScore 250, two are reached, so one claim
    /// returns true.
    /// </summary>
    public bool HasStageReward()
    {
        List<int> rewardIdsClaimed = weekRaceStatus.RewardIdsClaimed;

        List<int> stageKeyItems = new List<int>();

        int totalScore = weekRaceStatus.HighestScore;
        for (int i = 0; i < WeekRaceConfig.Instance.stageRewardItems.Count; i++)
        {
            if (totalScore >= WeekRaceConfig.Instance.stageRewardItems[i].goal)
            {
                stageKeyItems.Add(i);
            }
        }

        return (rewardIdsClaimed.Count != stageKeyItems.Count);
    }

    /// <summary>
    /// The IsActive check is done only here; the retry path through JoinWeekRaceCallback does not
    /// repeat it.
    /// </summary>
    public void JoinWeekRace(int level)
    {
        if (IsActive)
        {
            JoinWeekRaceCallback(level);
        }
        else
        {
            Debug.LogWarning("[WeekRace] : Can't join week race because it's not active yet");
        }
    }

    /// <summary>
    /// A play is spent with AddPlayTime(-1) only after the server accepts the join. On failure the
    /// box re-enters this method with the same level, showing the loading panel again.
    /// </summary>
    private void JoinWeekRaceCallback(int level)
    {
        PopupPanelManager.Current.ShowLoadingPanel();

        GameServerHelper.Instance.JoinWeekRace(weekRaceStatus.ID, weekRaceStatus.CycleIndex,
            new GameServerRequestItem.ItemRequestResult(delegate (int ret, GameServerRequestItem requstItem, MTJSONObject res)
            {
                PopupPanelManager.Current.HideLoadingPanel(LoadingPanel.Current, PopupPanelCloseType.Goto);
                if (ret == 0)
                {
                    updateStamp = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
                    GameManager.Instance.GotoLevelScene(level, LevelLaunchSource.Weeks);
                    Tracker.Instance.TrackPanelClose(PopupPanelType.WeekRaceUI.ToString(), 2, TrackQuitWeekRaceUIType.PlayWeekRaceLevel.ToString(), string.Empty);

                    GameManager.Instance.User.WeekRaceData.AddPlayTime(-1);
                    GameManager.Instance.EvtelorHelper.StartLevel(level);
                }
                else
                {
                    PopupPanelManager.Current.ShowConnectFailBox(new ConnectFailBoxInfo(delegate (object[] a)
                    {
                        JoinWeekRaceCallback(level);
                    }, null, null, null, null));
                }
            }));
    }

    /// <summary>
    /// Score upload is dropped with a warning when the race is inactive.
    /// </summary>
    public void UpdateScore(int score)
    {        
        if (IsActive)
        {
            lastScore = score;
            isUploadingWeekRaceScore = true;
            GameServerHelper.Instance.UpdateWeekRaceScore(weekRaceStatus.ID, weekRaceStatus.CycleIndex, score,
            new GameServerRequestItem.ItemRequestResult(UpdateScoreCallback));
        }
        else
        {
            Debug.LogWarning("[WeekRace] : Can't update score because week race is not active yet");
        }
    }

    /// <summary>
    /// On failure, an async popup shows the connect-fail box. Retry resends lastScore to this same
    /// callback, looping until success, and cancel closes the race panel.
    /// </summary>
    private void UpdateScoreCallback(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        isUploadingWeekRaceScore = false;
        PopupPanelManager.Current.HideLoadingPanel(LoadingPanel.Current, PopupPanelCloseType.Goto);
        if (ret != 0)
        {
            AsyncPanelManager.AddPopupPanel(new AsyncPanelInfo(delegate (object[] a)
            {
                PopupPanelManager.Current.ShowConnectFailBox(new ConnectFailBoxInfo(delegate (object[] b)
                {
                    PopupPanelManager.Current.ShowLoadingPanel();
                    GameServerHelper.Instance.UpdateWeekRaceScore(weekRaceStatus.ID, weekRaceStatus.CycleIndex, lastScore,
                        new GameServerRequestItem.ItemRequestResult(UpdateScoreCallback));
                }, null, "lemonStand.connectionFail.desc", null, delegate (object[] c)
                {
                    WeekRaceUIManager.CloseWeekRacePanel();
                }));
            }, new object[0]));
        }
    }

    /// <summary>
    /// Returns early on a null response and otherwise only logs by code; it changes no state.
    /// </summary>
    private void ClaimWeekRaceEndRewardCallback(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        if (this == null || res == null)
        {
            return;
        }

        if (ret != 0)
        {
            if (ret == -1)      //Exception: Already claim end reward this circle
            {
                Debug.Log("[WeekRace] : Have already claim week race end reward");
            }
            else if (ret == -2)
            {
                //Exception: your last week race is active but you don't join it last time.
                Debug.Log("[WeekRace] : Not join week race last time");
            }
        }
        else
        {
            Debug.Log("[WeekRace] : Get reward");
        }
    }
    #endregion
}
