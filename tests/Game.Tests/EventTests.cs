using System;
using System.Linq;
using System.Text.Json.Nodes;
using Example;
using Servers;
using UnityEngine;
using Xunit;

public class EventTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>The game server stand-in with the event's function on: activity id, start (seconds from now), duration.</summary>
    internal static void Server(FunctionType f, int id, int startIn, int duration, bool keep = false)
    {
        if (!keep) StartServer();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        GameServer.Current.FunctionSwitches[((int)f).ToString()] = true;
        GameServer.Current.FunctionConfigs[((int)f).ToString()] = new JsonObject { ["id"] = id, ["startTime"] = now + startIn, ["duration"] = duration };
    }

    static void StartServer()
    {
        int port = LocalServers.FreePort();
        ServerSettings.GameServerUrl = GameServer.Start(port);
    }

    /// <summary>Launches, goes to the map and waits for the box MapController opens by itself.</summary>
    internal static T ToMapBox<T>(GameRun run) where T : PopupPanel
    {
        run.Launch();
        run.Game.GotoMapScene();
        MainLoopTests.ToMap(run);
        if (!run.RunUntil(() => Find<T>() != null, 600))
            throw new Exception("no " + typeof(T).Name + ": " + string.Join(",", UnityEngine.Object.FindObjectsOfType<PopupPanel>().Select(p => p.GetType().Name)) + "\n" + string.Join("\n", run.Log));
        run.RunUntil(() => false, 30);
        return Find<T>();
    }

    /// <summary>Plays the level the event started and wins it, to the event's own win box.</summary>
    internal static T Win<T>(GameRun run, LevelLaunchSource source, int level) where T : PopupPanel
    {
        Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
        Assert.Equal((source, level), (run.Game.levelPlaySource, run.Game.currLevel));
        MainLoopTests.Play(run, win: true);
        Assert.True(run.RunUntil(() => Find<T>() != null, 3000));
        Assert.Null(Find<LevelSucc>());
        run.RunUntil(() => false, 30);
        return Find<T>();
    }

    /// <summary>The event's lottery box, opened by itself once the coins reach its price (one win's coins
    /// here); its draw pays the first new prize of the sheet: 10 diamonds.</summary>
    static void Lottery<T>(GameRun run, Action<T> draw) where T : PopupPanel
    {
        Assert.True(run.RunUntil(() => Find<T>() != null, 900));
        run.RunUntil(() => false, 30);
        int cash = run.Game.User.Cash;
        draw(Find<T>());
        Assert.Equal(cash + 10, run.Game.User.Cash);
    }

    // Circus: the server's function info opens it (5 tickets); its start box leads to the circus screen,
    // whose play button spends a ticket on the group's first level; won, CircusLevelSuccBox pays the
    // level's coins and the map lights the level; the coins open the lottery box.
    [Fact]
    public void CircusLevelIsPlayedFromItsScreen() => Isolated.Run(GetType(), nameof(Circus), GameRun.NewFolder());

    public static void Circus(string folder)
    {
        Server(FunctionType.TastyCircus, 1, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<TastyCircusStartBox>(run).OnClickOK();
            var user = run.Game.User;
            Assert.True(QuabeRex.Singleton<TastyCircusManager>.Instance.IsOpen);
            Assert.Equal(1, user.TastyCircus.LastOpenedActivityId);
            Assert.True(run.RunUntil(() => TastyCircusController.Instance != null && TastyCircusController.Instance.content.activeSelf));
            Assert.True(TastyCircusManager.isInTastyCircusUI);
            TastyCircusController.Instance.OnPlayButtonClick();
            Assert.Equal(4, EnergyMgr.Get(FunctionType.TastyCircus).CurEnergy);
            var box = Win<CircusLevelSuccBox>(run, LevelLaunchSource.Circus, 1);
            int gold = LevelController.Current.levelLog.gold;
            Assert.True(gold > 0);
            Assert.Equal(gold, user.TastyCircus.Coin);
            box.OnClaim();
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => TastyCircusController.Instance != null && TastyCircusController.Instance.content.activeSelf));
            Assert.Equal(1, user.TastyCircus.CurrentLevelIndex);
            Assert.Equal(gold, user.TastyCircus.Coin);
            Lottery<CircusLotteryBox>(run, b => b.OnClickBtn()); // the sheet's first new prize, c1
            // Nothing left to win (big prizes won, the other prize a skin owned): the draw keeps the coins.
            Find<CircusLotteryBox>().OnClose();
            CircusLotteryConfig.Instance.items.Single(i => i.type != 1).awards[0] = new SystemAwardItem(SysteItemType.Balloon, 2, 1);
            user.Balloon.AddBalloon(2);
            foreach (var item in CircusLotteryConfig.Instance.items.Where(i => i.type == 1)) user.TastyCircus.AddLotteryHasGotAwardListItem(item.id);
            user.TastyCircus.AddLotteryHasExchangeTimes(TastyCircusConfig.tastyCircusLotteryNewAward.Count);
            user.TastyCircus.ChangeCoin(TastyCircusConfig.tastyCircusLotteryPay, true, TastyCircusCoinGainType.TastyCircusLevelSucc);
            int coins = user.TastyCircus.Coin;
            Assert.True(run.RunUntil(() => Find<CircusLotteryBox>() == null, 300));
            TastyCircusController.Instance.OnRewardButtonClick();
            Assert.True(run.RunUntil(() => Find<CircusLotteryBox>() != null, 300));
            run.RunUntil(() => false, 30);
            Find<CircusLotteryBox>().OnClickBtn();
            Assert.Equal(coins, user.TastyCircus.Coin);
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
        }
        GameServer.Stop();
    }

    // An event waits for its bundle: on a slow line the circus is open from the function info, but the map
    // shows its start box only once tastycircus.ab is stored.
    [Fact]
    public void CircusBoxWaitsForItsBundle() => Isolated.Run(GetType(), nameof(CircusBundle), GameRun.NewFolder());

    public static void CircusBundle(string folder)
    {
        Server(FunctionType.TastyCircus, 1, -60, 3600);
        using (var run = new GameRun(folder))
        {
            EngineHost.NetworkBytesPerFrame = 100;
            run.Launch();
            run.Game.GotoMapScene();
            MainLoopTests.ToMap(run);
            bool waited = false;
            Assert.True(run.RunUntil(() =>
            {
                bool missing = QuabeRex.AssetBundleManager.Instance.HasMissingAssets(true, "tastycircus.ab");
                Assert.False(missing && Find<TastyCircusStartBox>() != null);
                waited |= missing && QuabeRex.Singleton<TastyCircusManager>.Instance.IsOpen;
                return Find<TastyCircusStartBox>() != null;
            }));
            Assert.True(waited);
        }
        GameServer.Stop();
    }

    // The circus group ends at its last level: with the first won, the second won, back on the
    // map the pass award box pays the group's reward, 10 diamonds.
    [Fact]
    public void CircusGroupEndsAtItsLastLevelAndPaysItsAward() => Isolated.Run(GetType(), nameof(CircusPass), GameRun.NewFolder());

    public static void CircusPass(string folder)
    {
        Server(FunctionType.TastyCircus, 1, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<TastyCircusStartBox>(run).OnClickOK();
            var user = run.Game.User;
            user.TastyCircus.CurrentLevelIndex = 1;
            Assert.True(run.RunUntil(() => TastyCircusController.Instance != null && TastyCircusController.Instance.content.activeSelf));
            int cash = user.Cash;
            TastyCircusController.Instance.OnPlayButtonClick();
            Win<CircusLevelSuccBox>(run, LevelLaunchSource.Circus, TastyCircusLevelGroupConfig.levelGroup[0].levels[1]).OnClaim();
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => Find<TastyCircusPassAwardBox>() != null, 900));
            Assert.Equal((1, 0), (user.TastyCircus.GroupCount, user.TastyCircus.CurrentLevelIndex));
            Assert.Equal(cash + 10, user.Cash);
        }
        GameServer.Stop();
    }

    // Halloween: opened by the function info (5 tickets); its start box leads to the Halloween screen,
    // play spends a ticket; won, HalloweenLevelSuccBox pays the coins and its claim flies back to the
    // map, where the level lights up.
    [Fact]
    public void HalloweenLevelIsPlayedFromItsScreen() => Isolated.Run(GetType(), nameof(Halloween), GameRun.NewFolder());

    public static void Halloween(string folder)
    {
        Server(FunctionType.Halloween, 3, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<HalloweenStartBox>(run).OnClickOK();
            var user = run.Game.User;
            Assert.Equal(3, user.Halloween.LastOpenedActivityId);
            Assert.True(run.RunUntil(() => HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf));
            HalloweenController.Instance.OnPlayButtonClick();
            Assert.Equal(4, QuabeRex.Singleton<HalloweenManager>.Instance.HalloweenEnergyModel.CurEnergy);
            var box = Win<HalloweenLevelSuccBox>(run, LevelLaunchSource.Halloween, 1);
            int gold = LevelController.Current.levelLog.gold;
            Assert.True(gold > 0);
            Assert.Equal(gold, user.Halloween.Coin);
            box.OnClaim();
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf));
            Assert.True(run.RunUntil(() => user.Halloween.CurrentLevelIndex == 1, 300));
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
        }
        GameServer.Stop();
    }

    // The sample group holds a level for each of the track's five places and ends at the
    // fifth: with four places won, its level won, back on the map the pass award box pays the
    // group's reward: 10 diamonds and a timed start booster (5 for 5 minutes); closed, the lottery
    // box follows.
    [Fact]
    public void HalloweenGroupEndsAtTheFifthPlaceAndPaysItsAward() => Isolated.Run(GetType(), nameof(PassAward), GameRun.NewFolder());

    public static void PassAward(string folder)
    {
        Server(FunctionType.Halloween, 3, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<HalloweenStartBox>(run).OnClickOK();
            var user = run.Game.User;
            user.Halloween.CurrentLevelIndex = 4;
            Assert.True(run.RunUntil(() => HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf));
            int cash = user.Cash;
            HalloweenController.Instance.OnPlayButtonClick();
            Win<HalloweenLevelSuccBox>(run, LevelLaunchSource.Halloween, HalloweenLevelGroupConfig.levelGroup[0].levels[4]).OnClaim();
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => Find<HalloweenPassAwardBox>() != null, 900));
            Assert.Equal((1, 0), (user.Halloween.GroupCount, user.Halloween.CurrentLevelIndex));
            Assert.Equal(cash + 10, user.Cash);
            var timed = Assert.Single(LimitedPropMgr.LimitedPropModels);
            Assert.Equal(FunctionType.LimitedStartPropA, timed.funcType);
            Assert.InRange(timed.Countdown, 298, 300);
            run.RunUntil(() => false, 30);
            Find<HalloweenPassAwardBox>().OnClickBtn(); // closed, the Halloween boxes held back show
            Lottery<HalloweenLotteryBox>(run, b => b.OnClickBtn()); // the sheet's first new prize, h1
        }
        GameServer.Stop();
    }

    // The track's fourth place is level 9, with four diamond boxes; broken in its play (each
    // one's effect asks for its view), the level won pays a diamond a box.
    [Fact]
    public void HalloweenDiamondBoxesPayOnTheWin() => Isolated.Run(GetType(), nameof(DiamondBoxes), GameRun.NewFolder());

    public static void DiamondBoxes(string folder)
    {
        Server(FunctionType.Halloween, 3, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<HalloweenStartBox>(run).OnClickOK();
            var user = run.Game.User;
            user.Halloween.CurrentLevelIndex = 3;
            Assert.True(run.RunUntil(() => HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf));
            int cash = user.Cash;
            HalloweenController.Instance.OnPlayButtonClick();
            Win<HalloweenLevelSuccBox>(run, LevelLaunchSource.Halloween, 9);
            Assert.Equal((4, cash + 4), (user.levelAwardDiamonds, user.Cash));
        }
        GameServer.Stop();
    }

    // Christmas: opened by the function info (5 bells); its start box leads to the Christmas screen,
    // play opens the task box whose Play spends a bell; won, ChristmasLevelSuccBox goes back to the map,
    // where the level counts as passed and ChristmasAwardBox pays its reward.
    [Fact]
    public void ChristmasLevelIsPlayedFromItsScreen() => Isolated.Run(GetType(), nameof(Christmas), GameRun.NewFolder());

    public static void Christmas(string folder)
    {
        Server(FunctionType.Christmas, 5, -60, 3600);
        using (var run = new GameRun(folder))
        {
            ToMapBox<ChristmasStartBox>(run).OnClickOK();
            var user = run.Game.User;
            var data = user.GetDataModel<ChristmasDataModel>();
            Assert.Equal(5, data.LastOpenedActivityId);
            Assert.True(run.RunUntil(() => ChristmasController.Instance != null && ChristmasController.Instance.content.activeSelf));
            int cash0 = user.Cash; // the bells are full: the buy box sells none
            ChristmasController.Instance.OnBuyButtonClick();
            Assert.True(run.RunUntil(() => Find<ChristmasEnergyBuyBox>() != null));
            run.RunUntil(() => false, 30);
            Find<ChristmasEnergyBuyBox>().OnBuy();
            Assert.Equal(cash0, user.Cash);
            Find<ChristmasEnergyBuyBox>().OnClose();
            Assert.True(run.RunUntil(() => Find<ChristmasEnergyBuyBox>() == null));
            ChristmasController.Instance.OnPlayButtonClick();
            Assert.True(run.RunUntil(() => Find<ChristmasTaskBox>() != null));
            run.RunUntil(() => false, 30);
            Find<ChristmasTaskBox>().OnPlay();
            Assert.Equal(4, QuabeRex.Singleton<ChristmasManager>.Instance.ChristmasEnergyModel.CurEnergy);
            Win<ChristmasLevelSuccBox>(run, LevelLaunchSource.Christmas, 1).OnClaim();
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => Find<ChristmasAwardBox>() != null, 300));
            Assert.Equal(1, data.MaxLevel);
            run.RunUntil(() => false, 30);
            int cash = user.Cash;
            Find<ChristmasAwardBox>().OnClaim();
            Assert.Equal(cash + 10, user.Cash);
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
        }
        GameServer.Stop();
    }

    /// <summary>The map's function info again (MapController.Start asks for it on each map entry).</summary>
    static void Reenter(GameRun run)
    {
        run.Game.GotoMapScene();
        MainLoopTests.ToMap(run);
        run.RunUntil(() => false, 60);
    }

    // Each event opens only while the server switches it on, between its start and start + duration,
    // once per activity id: Halloween (not begun) and Christmas (switched off) stay closed; the circus,
    // given 4 s, opens at the next map entry and closes itself when its time is up, taking its tickets
    // and owing its coins' exchange; the same id with new dates stays closed, a new id opens it afresh.
    [Fact]
    public void EventsOpenAndCloseByTheirDatesAndSwitches() => Isolated.Run(GetType(), nameof(Dates), GameRun.NewFolder());

    public static void Dates(string folder)
    {
        Server(FunctionType.Halloween, 1, 3600, 3600);
        Server(FunctionType.Christmas, 1, -60, 3600, keep: true);
        GameServer.Current.FunctionSwitches[((int)FunctionType.Christmas).ToString()] = false;
        using (var run = new GameRun(folder).Launch())
        {
            Reenter(run);
            Assert.True(run.RunUntil(() => GameServer.Current.Commands.Count(c => c == "getFunctionInfo") >= 2, 300));
            run.RunUntil(() => false, 30);
            var circus = QuabeRex.Singleton<TastyCircusManager>.Instance;
            Assert.False(QuabeRex.Singleton<HalloweenManager>.Instance.IsOpen);
            Assert.False(QuabeRex.Singleton<ChristmasManager>.Instance.IsOpen);
            Assert.False(circus.IsOpen);

            Server(FunctionType.TastyCircus, 1, -60, 64, keep: true);
            Reenter(run);
            Assert.True(run.RunUntil(() => circus.IsOpen, 300));
            var user = run.Game.User;
            var until = DateTime.UtcNow.AddSeconds(10);
            while (circus.IsOpen && DateTime.UtcNow < until) run.RunUntil(() => false, 10);
            Assert.False(circus.IsOpen);
            Assert.Null(EnergyMgr.Get(FunctionType.TastyCircus));
            Assert.True(user.TastyCircus.NeedPopupActivityAwardBox);

            Server(FunctionType.TastyCircus, 1, -60, 3600, keep: true);
            Reenter(run);
            Assert.False(circus.IsOpen);
            Server(FunctionType.TastyCircus, 2, -60, 3600, keep: true);
            Reenter(run);
            Assert.True(circus.IsOpen);
            Assert.Equal(2, user.TastyCircus.LastOpenedActivityId);
            Assert.Equal(TastyCircusConfig.tastyCircusTicketsMax, EnergyMgr.Get(FunctionType.TastyCircus).CurEnergy);
        }
        GameServer.Stop();
    }

    // Every box of the three events opens through its PopupPanelManager call and closes through its
    // Hide call (the level win boxes open in the play tests above).
    [Fact]
    public void EachEventBoxOpensThroughItsShowCall() => Isolated.Run(GetType(), nameof(Boxes), GameRun.NewFolder());

    public static void Boxes(string folder)
    {
        Server(FunctionType.TastyCircus, 1, -60, 3600);
        Server(FunctionType.Halloween, 1, -60, 3600, keep: true);
        Server(FunctionType.Christmas, 1, -60, 3600, keep: true);
        using (var run = new GameRun(folder))
        {
            ToMapBox<TastyCircusStartBox>(run).OnClose();
            run.RunUntil(() => false, 60);
            var m = PopupPanelManager.Current;
            var awards = new System.Collections.Generic.List<SystemAwardItem> { new SystemAwardItem(SysteItemType.Diamond, 0, 10) };
            const PopupPanelCloseType close = PopupPanelCloseType.Close;
            var boxes = new (Action show, Type type, Action<PopupPanel> hide)[]
            {
                (() => m.ShowTastyCircusStartBox(), typeof(TastyCircusStartBox), p => m.HideTastyCircusStartBox(p, close)),
                (() => m.ShowCircusLevelFailBox(0), typeof(CircusLevelFailBox), p => m.HideCircusLevelFailBox(p, close)),
                (() => m.ShowCircusLotteryBox(false), typeof(CircusLotteryBox), p => m.HideCircusLotteryBox(p, close)),
                (() => m.ShowTastyCircusAwardBox(), typeof(TastyCircusAwardBox), p => m.HideTastyCircusAwardBox(p, close)),
                (() => m.ShowTastyCircusPassAwardBox(new TastyCircusPassAwardInfo(awards, "g1")), typeof(TastyCircusPassAwardBox), p => m.HideTastyCircusPassAwardBox(p, close)),
                (() => m.ShowHalloweenStartBox(), typeof(HalloweenStartBox), p => m.HideHalloweenStartBox(p, close)),
                (() => m.ShowHalloweenLevelFailBox(0), typeof(HalloweenLevelFailBox), p => m.HideHalloweenLevelFailBox(p, close)),
                (() => m.ShowHalloweenLotteryBox(false), typeof(HalloweenLotteryBox), p => m.HideHalloweenLotteryBox(p, close)),
                (() => m.ShowHalloweenAwardBox(), typeof(HalloweenAwardBox), p => m.HideHalloweenAwardBox(p, close)),
                (() => m.ShowHalloweenPassAwardBox(new HalloweenPassAwardInfo(awards, "hg1")), typeof(HalloweenPassAwardBox), p => m.HideHalloweenPassAwardBox(p, close)),
                (() => m.ShowHalloweenHatLevelStartTipBox(), typeof(HalloweenHatLevelStartTipBox), p => m.HideHalloweenHatLevelStartTipBox(p, close)),
                (() => m.ShowHalloweenHatLevelEndTipBox(new HalloweenHatLevelEndTipBoxParam(typeof(LevelSucc))), typeof(HalloweenHatLevelEndTipBox), p => m.HideHalloweenHatLevelEndTipBox(p, close)),
                (() => m.ShowChristmasStartBox(), typeof(ChristmasStartBox), p => m.HideChristmasStartBox(p, close)),
                (() => m.ShowChristmasTaskBox(), typeof(ChristmasTaskBox), p => m.HideChristmasTaskBox(p, close)),
                (() => m.ShowChristmasEnergyBuyBox(), typeof(ChristmasEnergyBuyBox), p => m.HideChristmasEnergyBuyBox(p, close)),
                (() => m.ShowChristmasLevelFailBox(1), typeof(ChristmasLevelFailBox), p => m.HideChristmasLevelFailBox(p, close)),
                (() => m.ShowChristmasLevelRetryBox(), typeof(ChristmasLevelRetryBox), p => m.HideChristmasLevelRetryBox(p, close)),
                (() => m.ShowChristmasAwardBox(new ChristmasRewardInfo(awards)), typeof(ChristmasAwardBox), p => m.HideChristmasAwardBox(p, close)),
            };
            foreach (var (show, type, hide) in boxes)
            {
                show();
                Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectOfType(type) != null, 120), type.Name);
                run.RunUntil(() => false, 30);
                hide((PopupPanel)UnityEngine.Object.FindObjectOfType(type));
                Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectOfType(type) == null, 120), type.Name + " stays");
            }
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
        }
        GameServer.Stop();
    }
}
