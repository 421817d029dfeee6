using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Example;
using Servers;
using UnityEngine;
using Xunit;

public class EventTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>The game server stand-in with the event's function on: activity id, start (seconds from now), duration.</summary>
    static void Server(FunctionType f, int id, int startIn, int duration)
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start(); int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
        ServerSettings.GameServerUrl = GameServer.Start(port);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        GameServer.Current.FunctionSwitches[((int)f).ToString()] = true;
        GameServer.Current.FunctionConfigs[((int)f).ToString()] = new JsonObject { ["id"] = id, ["startTime"] = now + startIn, ["duration"] = duration };
    }

    /// <summary>Launches, goes to the map and waits for the box MapController opens by itself.</summary>
    static T ToMapBox<T>(GameRun run) where T : PopupPanel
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
    static T Win<T>(GameRun run, LevelLaunchSource source, int level) where T : PopupPanel
    {
        Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
        Assert.Equal((source, level), (run.Game.levelPlaySource, run.Game.currLevel));
        MainLoopTests.Play(run, win: true);
        Assert.True(run.RunUntil(() => Find<T>() != null, 3000));
        Assert.Null(Find<LevelSucc>());
        run.RunUntil(() => false, 30);
        return Find<T>();
    }

    // Circus: the server's function info opens it (5 tickets); its start box leads to the circus screen,
    // whose play button spends a ticket on the group's first level; won, CircusLevelSuccBox pays the
    // level's coins and the map lights the level.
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
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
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
}
