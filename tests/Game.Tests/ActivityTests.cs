using Example;
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Servers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ActivityTests
{
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static JsonObject Window(int id, int configId, long start, int duration) =>
        new JsonObject { ["id"] = id, ["configId"] = configId, ["startTime"] = start, ["duration"] = duration };

    /// <summary>Starts the game with the game-server stand-in answering the given function switches and
    /// configs; runs <paramref name="body"/>, then stops the server.</summary>
    static void WithGame(string folder, Action<GameRun> body, params (FunctionType f, JsonObject conf)[] functions)
    {
        int port = LocalServers.FreePort();
        try
        {
            using (var run = new GameRun(folder))
            {
                ServerSettings.GameServerUrl = GameServer.Start(port);
                foreach (var (f, conf) in functions)
                {
                    GameServer.Current.FunctionSwitches[((int)f).ToString()] = true;
                    GameServer.Current.FunctionConfigs[((int)f).ToString()] = conf;
                }
                body(run.Launch());
            }
        }
        finally { GameServer.Stop(); }
    }

    /// <summary>A new player: Guest, level 1 won, Next to the map.</summary>
    static void FirstLevelToMap(GameRun run)
    {
        MainLoopTests.ClickGuest(run);
        Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
        MainLoopTests.Play(run, win: true);
        Assert.True(run.RunUntil(() => Find<LevelSucc>() != null, 3000));
        Find<LevelSucc>().OnNext();
        MainLoopTests.ToMap(run);
    }

    /// <summary>Runs until a <typeparamref name="T"/> shows, closing the next level's start box that the
    /// map opens first (before the sync with the server, or in the instance zone).</summary>
    static T Await<T>(GameRun run, int frames = 3000) where T : Object
    {
        LevelStart closed = null; InstanceLevelStartBox closedInstance = null;
        Assert.True(run.RunUntil(() =>
        {
            var ls = Find<LevelStart>();
            if (ls != null && ls != closed && typeof(T) != typeof(LevelStart)) { closed = ls; ls.OnClose(); }
            var ils = Find<InstanceLevelStartBox>();
            if (ils != null && ils != closedInstance && typeof(T) != typeof(InstanceLevelStartBox)) { closedInstance = ils; ils.OnClose(); }
            return Find<T>() != null;
        }, frames), typeof(T).Name + " not shown: " + string.Join(",", Object.FindObjectsOfType<PopupPanel>().Select(p => p.name)) + string.Join("\n", run.Log.Where(l => l.StartsWith("Exception")).Take(1)));
        return Find<T>();
    }

    static void PlayIn(GameRun run, LevelLaunchSource source, bool win, LevelController prior = null)
    {
        Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current != prior && LevelController.Current.level != null, 1000));
        Assert.Equal(source, GameManager.Instance.levelPlaySource);
        MainLoopTests.Play(run, win);
    }

    // Five-levels zone: the server's function info opens it once the player reaches its level; the map
    // shows its box on the first visit of the day; its button starts the set's first level; won, the zone's
    // box gives back the life and goes on to the next level; lost, the set starts over.
    [Fact]
    public void FiveLevelsZoneOpensAndItsLevelPaysTheAward() => Isolated.Run(GetType(), nameof(FiveLevels), GameRun.NewFolder());

    public static void FiveLevels(string folder) => WithGame(folder, run =>
    {
        FirstLevelToMap(run);
        var manager = QuabeRex.Singleton<FiveLevelsZoneManager>.Instance;
        var view = Await<FiveLevelsZoneViewBox>(run);
        Assert.True(manager.IsOpen);
        var dm = GameManager.Instance.User.GetDataModel<FiveLevelsZoneDataModel>();
        Assert.Equal((1, 1), (dm.LastOpenedActivityId, dm.CurrentItemIndex));
        int lives = GameManager.Instance.User.EnergyStatus.Energy;
        run.RunUntil(() => false, 60);
        view._tipBtn.onClick.Invoke();
        PlayIn(run, LevelLaunchSource.FiveLevelsZone, win: true);
        var box = Await<FiveLevelsZoneBox>(run);
        Assert.Equal((1, true), (dm.CurrentLevelIndex, dm.LevelSuccessState));
        Assert.Equal(lives, GameManager.Instance.User.EnergyStatus.Energy); // the life spent is the zone's award for the win
        Assert.True(manager.IsOpen);
        var prior = LevelController.Current;
        run.RunUntil(() => false, 30);
        box._continueBtn.onClick.Invoke(); // the set's next level
        Assert.Equal(2, GameManager.Instance.currLevel);
        PlayIn(run, LevelLaunchSource.FiveLevelsZone, win: false, prior);
        Assert.True(run.RunUntil(() => Find<AddFiveStep>() != null, 3000));
        Find<AddFiveStep>().OnClose();
        Await<FiveLevelsZoneBox>(run);
        Assert.Equal((0, false), (dm.CurrentLevelIndex, dm.LevelSuccessState)); // lost: the set starts over
    }, (FunctionType.FiveLevelsZone, Window(1, 1, Now - 60, 3600)));

    // Eight-levels zone: opened by the map's daily check from the function info, its start box plays the
    // first stage's level; won, the finish box shows the stage's reward paid and the second stage next.
    [Fact]
    public void EightLevelsZoneOpensAndItsLevelPaysTheStageAward() => Isolated.Run(GetType(), nameof(EightLevels), GameRun.NewFolder());

    public static void EightLevels(string folder) => WithGame(folder, run =>
    {
        FirstLevelToMap(run);
        var start = Await<EightLevelsZoneStartBox>(run);
        var manager = EightLevelsZoneManager.Instance;
        Assert.True(manager.IsOpen);
        Assert.Equal((1, 0), (manager.CurrentLevel, manager.LevelIndex));
        Assert.Equal(new[] { 1, 2, 3, 1 }, QuabeRex.ConfigUtils.GetConfig<EightLevelsZoneConfig>().Get(1)._levelIds1); // each id reads its own row
        int cash = GameManager.Instance.User.Cash, lives = GameManager.Instance.User.EnergyStatus.Energy;
        run.RunUntil(() => false, 60);
        start._tipBtn.onClick.Invoke();
        PlayIn(run, LevelLaunchSource.EightLevelsZone, win: true);
        Await<EightLevelsZoneFinishBox>(run);
        Assert.Equal(cash + 10, GameManager.Instance.User.Cash);
        Assert.Equal(lives, GameManager.Instance.User.EnergyStatus.Energy); // the life spent comes back with the win
        Assert.True(manager.PassFront);
        Assert.False(manager.FrontStage);
        Assert.True(manager.IsOpen);
    }, (FunctionType.EightLevelsZone, Window(1, 2, Now - 60, 3600)));

    // Weekly race: the server's race shows on the map once the player reaches it; its start box opens
    // the race screen, whose Play joins the race at the server and starts a race level; won, the
    // score goes to the server and the race's win box shows; the stage reward reached is claimed
    // at the server and paid.
    [Fact]
    public void WeekRaceJoinsPlaysAndSendsTheScore() => Isolated.Run(GetType(), nameof(WeekRace), GameRun.NewFolder());

    public static void WeekRace(string folder) => WithGame(folder, run =>
    {
        GameServer.Current.WeekRace = new JsonObject { ["weekRaceId"] = 1, ["cycleIndex"] = 1, ["startTime"] = Now - 60, ["duration"] = 3600, ["levelIds"] = new JsonArray(8) };
        FirstLevelToMap(run);
        var helper = InstanceWeekRaceActivityHelper.Instance;
        Await<WeekRaceStartBox>(run).OnConfirm();
        Assert.True(helper.IsActive);
        int chances = GameManager.Instance.User.WeekRaceData.PlayTimes;
        Assert.True(run.RunUntil(() => WeekRaceUIManager.isInWeekRaceUI, 300));
        // a stage not yet reached only shows its rewards: OK closes the box and claims nothing
        PopupPanelManager.Current.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Display, WeekRaceConfig.Instance.stageRewardItems[0].rewards, TrackSourceType.WeekRaceStageReward, 0, false, null));
        Await<WeekRaceRewardBox>(run).OnClick();
        Assert.True(run.RunUntil(() => Find<WeekRaceRewardBox>() == null, 300));
        Assert.DoesNotContain("claimWeekRaceTotalScoreReward", GameServer.Current.Commands);
        WeekRaceUIManager.instance.OnPlayWeekRaceClick();
        PlayIn(run, LevelLaunchSource.Weeks, win: true);
        Assert.Equal(chances - 1, GameManager.Instance.User.WeekRaceData.PlayTimes);
        Await<LevelSucc>(run);
        var clock = LevelWeeksProp.Current; // Each lemon collected flew to the weeks clock and charged it
        Assert.True(run.RunUntil(() => Mathf.Approximately(clock.energy.anchoredPosition.y, clock.top * 3f / CommonConfig.lemonBoosterEnableCount), 60));
        Assert.True(run.RunUntil(() => GameServer.Current.RaceScores.Count == 1, 300));
        // the bottom bar makes room for the weeks clock; the top bar counts the lemons up, into the level log
        Assert.True(LevelController.Current.bottomBar.weeksProp.activeSelf);
        Assert.Equal(3, LevelTopBar.Current.GetRequireObj(0).GetComponent<Require>().num);
        Assert.Equal(3, LevelController.Current.levelLog.collectCount);

        // the race level's score is its lemons collected (all three), the first stage's goal: its reward
        // is claimed at the server from the reward box the stage opens, paid once
        var user = GameManager.Instance.User;
        int goal = WeekRaceConfig.Instance.stageRewardItems[0].goal;
        Assert.Equal(new[] { goal }, GameServer.Current.RaceScores.Values.Single());
        helper.GetWeekRaceActivityInfo();
        Assert.True(run.RunUntil(() => helper.weekRaceStatus.TotalScore == goal, 300));
        var stage = WeekRaceConfig.Instance.GetStageRewardItems(helper.weekRaceStatus.TotalScore).Single();
        int cash = user.Cash;
        PopupPanelManager.Current.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Claim, stage.rewards, TrackSourceType.WeekRaceStageReward, 0, false, null));
        Await<WeekRaceRewardBox>(run).OnClick();
        Assert.True(run.RunUntil(() => user.Cash != cash, 300));
        Assert.Equal(cash + 10, user.Cash);

        // the chances left survive the map's syncs with the server
        Func<int> saves = () => GameServer.Current.Commands.Count(c => c == "save");
        for (int i = 0; i < 2; i++)
        {
            int n = saves();
            GameServerHelper.Instance.SyncCurrUserData();
            Assert.True(run.RunUntil(() => saves() > n, 300));
            EngineHost.RunFrames(2); // the answer folds the change sent into the base
        }
        Assert.Equal(chances - 1, user.WeekRaceData.PlayTimes);
    }, (FunctionType.WeekRace, new JsonObject()));

    // Weekly race's rank and end reward: the race screen ranks its group's users by their best score
    // sent to the server; once the race is over, the next race check settles the end reward by the
    // user's rank (2nd: the config's ranks 1-3, 50 diamonds), offered by the map's award mail and paid once.
    [Fact]
    public void WeekRaceRanksItsGroupAndPaysTheEndRewardOnce() => Isolated.Run(GetType(), nameof(WeekRaceEnd), GameRun.NewFolder());

    public static void WeekRaceEnd(string folder) => WithGame(folder, run =>
    {
        var server = GameServer.Current;
        server.WeekRace = new JsonObject { ["weekRaceId"] = 1, ["cycleIndex"] = 1, ["startTime"] = Now - 60, ["duration"] = 3600, ["levelIds"] = new JsonArray(1) };
        FirstLevelToMap(run);
        var user = GameManager.Instance.User;
        using (var http = new System.Net.Http.HttpClient())
            foreach (var (uid, score) in new[] { ("u1", 300), (user.uid, 200), ("u2", 100) }) // the group's plays
                foreach (var cmd in new[] { "joinWeekRace", "updateWeekRaceScore" })
                    http.PostAsync(ServerSettings.GameServerUrl + "api", new System.Net.Http.StringContent(new JsonObject { ["cmd"] = cmd, ["uid"] = uid,
                        ["id"] = 1, ["cycleIndex"] = 1, ["score"] = score }.ToJsonString())).Result.EnsureSuccessStatusCode();
        Await<WeekRaceStartBox>(run).OnConfirm();
        Assert.True(run.RunUntil(() => WeekRaceRank.instance != null && WeekRaceRank.instance.rankList.Count == 3, 300));
        Assert.Equal(new[] { ("u1", 300, 1), (user.uid, 200, 2), ("u2", 100, 3) }, WeekRaceRank.instance.rankList.Select(r => (r.id, r.highestScore, r.rank)));
        Assert.Equal("300", WeekRaceRank.instance.GetComponentInChildren<WeekRaceRankItem>().highestScoreText.text); // the first row shows its score
        Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));

        server.WeekRace = null; // the race is over
        InstanceWeekRaceActivityHelper.Instance.GetWeekRaceActivityInfo();
        Assert.True(run.RunUntil(() => user.WeekRaceData.lastEndRank == 2 && server.Commands.Contains("confirmLastWeekRaceEndReward"), 300));
        run.Game.GotoMapScene();
        MainLoopTests.ToMap(run);
        int cash = user.Cash;
        UIAwardEmailEntry.current.OnClick();
        Await<WeekRaceRewardBox>(run).OnClick();
        Assert.True(run.RunUntil(() => user.Cash == cash + 50, 300));
        Assert.Equal(0, user.WeekRaceData.lastEndRank);
        int? status = null;
        GameServerHelper.Instance.ClaimWeekRaceEndReward((ret, req, res) => status = res.GetInt("status", -1));
        Assert.True(run.RunUntil(() => status != null, 300));
        Assert.Equal(1, status); // settled: nothing more to claim
    }, (FunctionType.WeekRace, new JsonObject()));

    // Instance zone: the server's level activity shows its box on the map; confirmed, the map switches
    // to the activity's zone, whose first level's button opens its start box and plays it; won, its
    // success box, and back in the zone the level's pass reward is paid.
    [Fact]
    public void InstanceZoneLevelIsPlayedFromItsZoneAndPaysTheReward() => Isolated.Run(GetType(), nameof(InstanceZone), GameRun.NewFolder());

    public static void InstanceZone(string folder) => WithGame(folder, run =>
    {
        GameServer.Current.LevelActivity = new JsonObject { ["id"] = 1, ["startTime"] = Now - 60, ["duration"] = 3600, ["minRandTime"] = 60, ["maxRandTime"] = 120 };
        FirstLevelToMap(run);
        var helper = QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance;
        Await<LevelActivityStartPanel>(run).OnConfirm();
        Assert.True(helper.IsActive);
        Assert.True(run.RunUntil(() => Find<InstanceMapZone>() != null && Object.FindObjectsOfType<InstanceLevelButton>().Length == 3, 300));
        run.RunUntil(() => false, 30);
        Object.FindObjectsOfType<InstanceLevelButton>().Single(b => b.Level == 1).OnClick();
        Await<InstanceLevelStartBox>(run).OnConfirm();
        PlayIn(run, LevelLaunchSource.Instance, win: true);
        Await<InstanceLevelSuccBox>(run);
        Assert.Equal(1, GameManager.Instance.User.LpaStatus.CurMaxLevel);
        int cash = GameManager.Instance.User.Cash;
        Find<InstanceLevelSuccBox>().OnClose();
        Await<InstancePassRewardBox>(run);
        Assert.True(run.RunUntil(() => GameManager.Instance.User.Cash == cash + 20, 600));
    }, (FunctionType.Activity, new JsonObject()));

    // Monopoly: the server's function info opens it; the map shows its start box, whose OK opens the
    // board; the first roll lands on a level square, played from the board; won, the life comes back and the
    // board plays the square's completion and takes dice again; the next roll goes on to a material square.
    [Fact]
    public void MonopolyRollsToALevelAndPlaysIt() => Isolated.Run(GetType(), nameof(Monopoly), GameRun.NewFolder());

    public static void Monopoly(string folder) => WithGame(folder, run =>
    {
        FirstLevelToMap(run);
        var model = GameManager.Instance.User.monopolyModel;
        Await<MonopolyStartBox>(run).OnClickOK();
        Assert.True(model.IsOpen());
        Assert.True(run.RunUntil(() => MonopolyController.Instance != null && MonopolyController.Instance.currentDisplayState == MonopolyController.DisplayState.Still, 600),
            MonopolyController.Instance?.currentDisplayState + " " + string.Join("\n", run.Log.Where(l => l.StartsWith("Exception")).Take(1)));
        int dice = model.GetHP();
        MonopolyController.Instance.OnClickDice();
        Assert.True(run.RunUntil(() => MonopolyController.Instance.currentDisplayState == MonopolyController.DisplayState.Level, 600),
            MonopolyController.Instance.currentDisplayState + " " + string.Join("\n", run.Log.Where(l => l.StartsWith("Exception")).Take(1)));
        Assert.Equal((dice - 1, 3, 1), (model.GetHP(), model.Pos, model.CurrentRandomLevel));
        int lives = GameManager.Instance.User.EnergyStatus.Energy;
        MonopolyController.Instance.OnClickGotoLevel();
        Assert.Equal(lives - 1, GameManager.Instance.User.EnergyStatus.Energy);
        PlayIn(run, LevelLaunchSource.Monopoly, win: true);
        Assert.True(run.RunUntil(() => MapController.current != null && MonopolyController.Instance != null && model.isInMonopolyUI, 1000)); // straight back to the board
        Assert.True(run.RunUntil(() => !model.NeedPlayLevelCompleteEffect && MonopolyController.Instance.currentDisplayState == MonopolyController.DisplayState.Still, 600));
        Assert.Equal((MonopolyDataModel.MonopolyState.Normal, 0, lives), (model.CurrentState, model.CurrentRandomLevel, GameManager.Instance.User.EnergyStatus.Energy));
        int logged = run.Log.Count;
        MonopolyController.Instance.OnClickDice(); // on past the board's sixth square to a material square
        Assert.True(run.RunUntil(() => model.Pos == 6 && MonopolyController.Instance.currentDisplayState == MonopolyController.DisplayState.Still, 600),
            MonopolyController.Instance.currentDisplayState + " " + model.Pos + string.Join("\n", run.Log.Skip(logged).Where(l => l.StartsWith("Exception")).Take(1)));
        Assert.DoesNotContain(run.Log.Skip(logged), l => l.StartsWith("Exception"));
    }, (FunctionType.Monopoly, Window(1, 1, Now - 60, 3600)));

    // The events' dates: a window not yet begun or already past opens nothing; one that is running
    // opens, closes when its time runs out, and its id does not open again.
    [Fact]
    public void EventsOpenOnlyInTheirWindowAndCloseWhenItEnds() => Isolated.Run(GetType(), nameof(Windows), GameRun.NewFolder());

    public static void Windows(string folder) => WithGame(folder, run =>
    {
        FirstLevelToMap(run);
        Func<int> infos = () => GameServer.Current.Commands.Count(c => c == "getFunctionInfo");
        Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer && infos() >= 2, 600));
        run.RunUntil(() => false, 60);
        var five = QuabeRex.Singleton<FiveLevelsZoneManager>.Instance;
        Assert.Equal((false, false, false), (five.IsOpen, EightLevelsZoneManager.Instance.IsOpen, GameManager.Instance.User.monopolyModel.IsOpen()));

        Action ask = () => { int n = infos(); GameServerHelper.Instance.GetFunctionInfo(); Assert.True(run.RunUntil(() => infos() > n, 300)); run.RunUntil(() => false, 5); };
        GameServer.Current.FunctionConfigs["28"] = Window(2, 1, Now - 60, 63);
        ask();
        Assert.True(five.IsOpen);
        Assert.InRange(five.Countdown, 1, 3);
        Assert.True(run.RunUntil(() => { System.Threading.Thread.Sleep(50); return !five.IsOpen; }, 100));
        GameServer.Current.FunctionConfigs["28"] = Window(2, 1, Now - 60, 3600);
        ask();
        Assert.False(five.IsOpen);
    }, (FunctionType.FiveLevelsZone, Window(1, 1, Now + 600, 3600)), (FunctionType.EightLevelsZone, Window(1, 1, Now - 7200, 3600)),
       (FunctionType.Monopoly, Window(1, 1, Now - 7200, 3600)));
}

public class ActivityBoxTests
{
    // Each box of the week race, the instance zone and Monopoly opens on the map through the
    // PopupPanelManager call that opens it, without an error.
    [Fact]
    public void EachEventBoxOpensThroughItsCall() => Isolated.Run(GetType(), nameof(Boxes), GameRun.NewFolder());

    public static void Boxes(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            MainLoopTests.ClickGuest(run);
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            run.Game.GotoMapScene();
            MainLoopTests.ToMap(run);
            var p = PopupPanelManager.Current;
#pragma warning disable CS0618 // the instance zone keeps local-time stamps
            long local = QuabeRex.Utils.TimeUtil.GetTimeStamp();
#pragma warning restore CS0618
            // the instance zone's activity as the server's answer sets it
            QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.SetCurrentActivity(1, local - 60, 3600, 60, 120, local, true);
            var calls = new (Type box, Action show)[]
            {
                (typeof(WeekRaceStartBox), p.ShowWeekRaceStartBox), (typeof(WeekRaceEndBox), p.ShowWeekRaceEndBox),
                (typeof(WeekRaceGetChanceBox), p.ShowWeekRaceGetChanceBox),
                (typeof(WeekRaceRewardBox), () => p.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Claim, new System.Collections.Generic.List<SystemAwardItem>(), TrackSourceType.WeekRaceEndReward, 1, false))),
                (typeof(InstanceLevelStartBox), () => p.ShowInstanceStartBox(1, PopupPanelWayType.Normal)),
                (typeof(InstanceLevelFailPanel), p.ShowInstanceTryAgainBox), (typeof(LevelActivityStartPanel), p.ShowLevelActivityStartBox),
                (typeof(InstancePassRewardBox), p.ShowInstancePassRewardBox), (typeof(InstanceTimeRewardBox), () => p.ShowInstanceTimeRewardBox(false)),
                (typeof(InstanceLevelFailBox), p.ShowInstanceLevelFailBox), (typeof(InstanceLevelSuccBox), p.ShowInstanceLevelSuccBox),
                (typeof(MonopolyStartBox), p.ShowMonopolyStartBox), (typeof(MonopolyEnergyBox), p.ShowMonopolyEnergyBox),
                (typeof(MonopolyAwardBox), p.ShowMonopolyAwardBox),
            };
            foreach (var (box, show) in calls)
            {
                int logged = run.Log.Count;
                show();
                Assert.True(run.RunUntil(() => Object.FindObjectOfType(box) != null, 120), box.Name + " not shown");
                run.RunUntil(() => false, 30);
                string errors = string.Join("\n", run.Log.Skip(logged).Where(l => l.StartsWith("Exception") || l.StartsWith("Error")));
                Assert.True(errors == "", box.Name + ": " + errors);
                Object.Destroy(((Component)Object.FindObjectOfType(box)).gameObject);
                run.RunUntil(() => false, 2);
            }
        }
    }
}
