using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Example;
using Servers;
using UnityEngine;
using Xunit;

// J55-J64: the social jobs on the map, with the game server stand-in and the Facebook stand-in
// (never logged in unless the scenario logs in itself; every request, share and login ends cancelled).
public class SocialTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Starts the game server stand-in (set up by <paramref name="server"/>), changes the common
    /// config, launches until the user is synced, optionally logs in to Facebook, and goes to the map.</summary>
    static GameRun ToMap(Action<JsonNode> conf = null, Action<GameServer> server = null, bool facebook = false, Action<GameRun> before = null)
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start(); int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
        ServerSettings.GameServerUrl = GameServer.Start(port);
        server?.Invoke(GameServer.Current);
        var run = new GameRun();
        if (conf != null)
        {
            var sheets = ConfigPack.Sheets(ConfigPack.DataFolder());
            var c = JsonNode.Parse(sheets["CommonConf"]);
            conf(c["CommonConf"]);
            sheets["CommonConf"] = c.ToJsonString();
            File.WriteAllBytes(Path.Combine(EngineHost.StreamingAssetsPath, "config0.dat"), ConfigPack.Pack(sheets));
        }
        run.Launch();
        Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
        if (facebook) Facebook.Unity.AccessToken.TestLogIn("fb-me");
        before?.Invoke(run);
        run.Game.GotoMapScene();
        MainLoopTests.ToMap(run);
        return run;
    }

    static T Box<T>(GameRun run) where T : PopupPanel
    {
        if (!run.RunUntil(() => Find<T>() != null, 900))
            throw new Exception("no " + typeof(T).Name + ": " + string.Join(",", UnityEngine.Object.FindObjectsOfType<PopupPanel>().Select(p => p.GetType().Name)) + " " + string.Join(";", (System.Collections.Generic.IEnumerable<int>)typeof(MapController).GetField("_autoShowBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MapController.current)) + " t=" + QuabeRex.Utils.TimeUtil.GetTimeStamp() + " last=" + run.Game.User.LastAutoShowFacebookConnnectBoxTime + " social=" + CommonConfig.socialAble + " " + UIBoxOverlay.HasBox() + "\n" + string.Join("\n", run.Log.Where(l => !l.Contains("MagicLamp") && !l.Contains("IAPConfig")).TakeLast(60)));
        run.RunUntil(() => false, 30);
        return Find<T>();
    }

    static void Gone<T>(GameRun run) where T : PopupPanel => Assert.True(run.RunUntil(() => Find<T>() == null));

    static void Open(string f, bool on = true) => GameServer.Current.FunctionSwitches[((int)Enum.Parse<FunctionType>(f)).ToString()] = on;

    static void Run(string scenario) => Isolated.Run(typeof(SocialTests), nameof(Scenario), scenario);

    public static void Scenario(string name)
    {
        try { typeof(SocialTests).GetMethod(name).Invoke(null, null); }
        catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        finally { GameServer.Stop(); }
    }

    // J55: at the first map entry at the connect level the map offers the connect box by itself; its
    // Facebook button's login ends cancelled: still a guest, no diamonds, no award box.
    [Fact]
    public void FacebookConnectBoxGivesNothingWhenTheLoginIsCancelled() => Run(nameof(ConnectBox));

    public static void ConnectBox()
    {
        using (var run = ToMap(c => c["facebookConnectBoxAutoLevel"]["value"] = new JsonArray(0)))
        {
            var user = run.Game.User;
            int cash = user.Cash;
            Box<FacebookConnectAwardBox>(run).OnFacebook();
            Gone<FacebookConnectAwardBox>(run);
            Assert.Equal(FacebookConnectAwardStatus.Failed, run.Game.connectFacebookAwardStatus);
            run.RunUntil(() => false, 120);
            Assert.Null(Find<FacebookConnectAwardBox>());
            Assert.Equal((PlatformType.None, false, cash), (user.LoginPlatform, user.Got1stFbConnGift, user.Cash));
        }
    }
}
