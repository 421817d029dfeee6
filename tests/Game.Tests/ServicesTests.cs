using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Example;
using QuabeRex.Purchase;
using Servers;
using UnityEngine;
using Xunit;

// The game's own service helpers against the server and SDK stand-ins, from the start.
public class ServicesTests
{

    // A port held bound but not listening: connections to it are refused, and no other process can serve it.
    static readonly List<Socket> Held = new List<Socket>();
    static string NoServer()
    {
        var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        Held.Add(s);
        return "http://127.0.0.1:" + ((IPEndPoint)s.LocalEndPoint).Port + "/";
    }

    /// <summary>Points every setting at 127.0.0.1 (unused ports but those given), then launches.</summary>
    internal static GameRun Launch(string folder = null, string game = null, string purchase = null, string cheat = null, System.Action setUp = null)
    {
        ServerSettings.GameServerUrl = game ?? NoServer();
        ServerSettings.PurchaseCheckUrl = purchase ?? NoServer();
        ServerSettings.CheatAuthUrl = cheat ?? NoServer();
        ServerSettings.TrackUrl = ServerSettings.ConfigUrl = ServerSettings.VersionUrl = ServerSettings.AssetsUrl = ServerSettings.RobotUrl = NoServer();
        var run = new GameRun(folder);
        setUp?.Invoke();
        return run.Launch();
    }

    const int Passed = 3; // the last level of the sample levels

    // The game server holds the user a first launch saved there, moved on to 4321 diamonds and levels
    // 1..Passed passed; the local save is lost (as on a new install of the device).
    internal static string HeldUser(string url, string folder)
    {
        string devId = (string)Isolated.Run(typeof(ServicesTests), nameof(SyncedUser), url, folder, -1, 0);
        var held = GameServer.Current.Users[devId];
        held["cash"] = 4321;
        held["levels"] = new JsonObject(Enumerable.Range(1, Passed).Select(i =>
            KeyValuePair.Create(i.ToString(), (JsonNode)new JsonObject { ["stars"] = 3, ["score"] = 5000 })));
        File.Delete(Path.Combine(folder, "user.db"));
        return devId;
    }

    internal static int Owned(UserModel u) => u.Cash + System.Enum.GetValues(typeof(PropsType)).Cast<PropsType>().Sum(p => u.GetProp(p))
        + System.Enum.GetValues(typeof(StartPropType)).Cast<StartPropType>().Sum(p => u.GetStartProp(p));

    // (1) The launch saves the user to the game server, and the next launch takes the user the server
    // holds back into the game's user.
    [Fact]
    public void TheLaunchSyncsTheUserWithTheGameServer()
    {
        string url = GameServer.Start(LocalServers.FreePort()), folder = GameRun.NewFolder();
        try
        {
            string devId = HeldUser(url, folder);
            Assert.Equal(new[] { "user", "save" }, GameServer.Current.Commands.Where(c => c == "user" || c == "save"));
            Assert.Equal(devId, Isolated.Run(GetType(), nameof(SyncedUser), url, folder, 4321, Passed));
        }
        finally { GameServer.Stop(); }
    }

    public static string SyncedUser(string url, string folder, int cash, int level)
    {
        using (var run = Launch(folder, url))
        {
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
            if (cash >= 0) Assert.Equal((cash, level), (run.Game.User.Cash, run.Game.User.CurrMaxLevel));
            return run.Game.User.devId;
        }
    }

    // (2) A user the server holds at level 3, where the daily bonus opens, goes from the launcher to the
    // map, whose daily-bonus entry asks the server and is offered day 1; the map shows the panel, which
    // claims today's award as it opens: the award is granted and the server told, which then answers it received.
    [Fact]
    public void TheDailyBonusIsOfferedAndClaimed()
    {
        string url = GameServer.Start(LocalServers.FreePort()), folder = GameRun.NewFolder();
        try
        {
            HeldUser(url, folder);
            Isolated.Run(GetType(), nameof(DailyBonus), url, folder);
            Assert.Contains("getTodayBonus", GameServer.Current.Commands);
        }
        finally { GameServer.Stop(); }
    }

    public static void DailyBonus(string url, string folder)
    {
        using (var run = Launch(folder, url))
        {
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
            int before = Owned(run.Game.User);
            Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Any(b => b.button == "guest")));
            EventTriggerListener.Get(Object.FindObjectOfType<Launcher>().guestButton).OnPointerClick(null);
            Assert.True(run.RunUntil(() => Owned(run.Game.User) > before, 1500));
            Assert.Equal((true, 1), (UIDailyBonusEntry.model.succ, UIDailyBonusEntry.model.todayIndex));
            Assert.NotNull(UIDailyBonus.Current);
            Assert.Equal(before + DailyBonusConfig.Current.items[0].curItem.count, Owned(run.Game.User));
            bool? received = null;
            GameServerHelper.Instance.GetDailyBonusInfo((ret, req, res) => received = ret == 0 && res.GetBool("hasReceivedToday", false));
            Assert.True(run.RunUntil(() => received != null));
            Assert.True(received);
        }
    }

    class Buyer : SolreTraManagerPurchaseListener
    {
        public SolreTraResult? Result;
        public IAPItem Item;
        public void OnPurchaseStarted(string key) { }
        // As the shop's items do: the result goes to the purchase prompt, which grants only a success.
        public void OnPurchaseFinished(string key, SolreTraResult result)
        {
            Result = result;
            PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(result, Item, null, null, true));
        }
    }

    // (3) A diamond pack bought at the store is checked by the purchase-check server, which answers
    // unpaid: the purchase fails and no diamonds are granted.
    [Fact]
    public void ADiamondPurchaseEndsUnpaid() => Isolated.Run(GetType(), nameof(DiamondPurchase));

    public static void DiamondPurchase()
    {
        string url = PurchaseCheckServer.Start(LocalServers.FreePort());
        try
        {
            using (var run = Launch(purchase: url))
            {
                var item = IAPConfig.Current.GetIAPItemByKey(DiamondPayConfig.Current.diamondPayItems[0].iapKey);
                int cash = run.Game.User.Cash;
                var buyer = new Buyer { Item = item };
                Soomla.Store.SoomlaStore.TestMarkNextPurchasePaid();
                EngineHost.RunFrames(2); // the store platform starts a frame after the launch
                SolreTraManager.Instance.PurchaseItem(item.iapKey, PaySourceVia.DiamondShop.ToString(), buyer);
                Assert.True(run.RunUntil(() => buyer.Result != null));
                Assert.Equal(SolreTraResult.Failed, buyer.Result);
                Assert.Contains(item.iapKey, PurchaseCheckServer.Current.Checked);
                EngineHost.RunFrames(60);
                Assert.Equal(cash, run.Game.User.Cash);
            }
        }
        finally { PurchaseCheckServer.Stop(); }
    }

    // (4) A rewarded video (the energy box's and the daily bonus's) is refused: no ad is ready.
    [Fact]
    public void ARewardedVideoHasNoAdReady() => Isolated.Run(GetType(), nameof(RewardedVideo));

    public static void RewardedVideo()
    {
        using (var run = Launch())
        {
            EngineHost.RunFrames(5);
            Assert.False(AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_DailyBonus));
            Assert.False(AdManager.Instance.ShowAdEx(AdEntry.rewardVideoAd_GetEnergy));
            Assert.False(AdManager.Instance.BackFromAd);
            Assert.Contains(run.Log, l => l.Contains("isRewardReady() == false"));
        }
    }

    // (5) The launcher's Facebook button: the sign-in ends cancelled, the user stays a guest and the
    // launcher offers its buttons again, with no failure box.
    [Fact]
    public void AFacebookConnectEndsCancelled() => Isolated.Run(GetType(), nameof(FacebookConnect));

    public static void FacebookConnect()
    {
        using (var run = Launch())
        {
            Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Any(b => b.button == "facebook")));
            object loggedIn = null;
            QuabeRex.ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), v => loggedIn = v);
            EventTriggerListener.Get(Object.FindObjectOfType<Launcher>().facebookButton).OnPointerClick(null);
            Assert.True(run.RunUntil(() => loggedIn != null));
            Assert.Equal(false, loggedIn);
            Assert.False(FacebookHelper.Instance.IsLoggedIn);
            Assert.Equal(PlatformType.None, run.Game.User.LoginPlatform);
            Assert.Equal(new[] { "facebook", "guest" }, GameStart.LauncherButtons().Select(b => b.button).OrderBy(b => b));
            Assert.Null(Object.FindObjectOfType<FacebookLoginLogoutBox>());
        }
    }

    // (6) MTCheat asks the cheat-authorisation server, which refuses: a local grant file is dropped,
    // the cheat gates stay closed and the Cheat button stays hidden and opens nothing.
    [Fact]
    public void TheCheatGatesStayClosed() => Isolated.Run(GetType(), nameof(CheatGates));

    public static void CheatGates()
    {
        string url = CheatAuthServer.Start(LocalServers.FreePort()), folder = GameRun.NewFolder();
        try
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "cheat.db"), "granted");
            using (var run = Launch(folder, cheat: url))
            {
                Assert.True(run.RunUntil(() => CheatAuthServer.Current.Asked.Count > 0 && !File.Exists(Path.Combine(folder, "cheat.db"))));
                Assert.False(MTCheat.Instance.Authorized);
                Assert.False(run.Game.IsCheat);
                Assert.False(Cheat.Current.gameObject.activeSelf);
                EventTriggerListener.Get(Cheat.Current.gameObject).OnPointerClick(null);
                EngineHost.RunFrames(5);
                Assert.Null(Object.FindObjectOfType<CheatPanel>());
            }
        }
        finally { CheatAuthServer.Stop(); }
    }

    // (8) Config hot update: the version service serves a newer config version (one common value
    // changed); the map's load asks for it with the game's sign, downloads and stores it, and the
    // next start uses it.
    [Fact]
    public void ANewerConfigVersionIsDownloadedAndUsedOnTheNextStart()
    {
        string folder = GameRun.NewFolder(), versions = folder + "-versions";
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder); // Guest goes to the map
        int version = GameConfig.CONF_VERSIONS[0] + 1;
        var sheets = ConfigPack.Sheets(ConfigPack.DataFolder());
        var common = JsonNode.Parse(sheets["CommonConf"]);
        common["CommonConf"]["interstitialAdEnableLevel"]["value"] = 41;
        sheets["CommonConf"] = common.ToJsonString();
        Directory.CreateDirectory(versions);
        File.WriteAllBytes(Path.Combine(versions, version + ".dat"), ConfigPack.Pack(sheets));
        string url = VersionServer.Start(LocalServers.FreePort(), versions, GameConfig.APP_VERSION_KEY);
        try
        {
            Assert.Equal(40, Isolated.Run(GetType(), nameof(ConfigVersion), url, folder, true));
            Assert.True(File.Exists(Path.Combine(folder, "Config", version + ".dat")));
            Assert.Equal(41, Isolated.Run(GetType(), nameof(ConfigVersion), url, folder, false));
        }
        finally { VersionServer.Stop(); }
    }

    /// <summary>Launches (to the map when asked, until the version check is answered); returns the
    /// config value changed.</summary>
    public static int ConfigVersion(string url, string folder, bool toMap)
    {
        using (var run = Launch(folder, setUp: () => ServerSettings.VersionUrl = url))
        {
            if (toMap)
            {
                MainLoopTests.ClickGuest(run);
                Assert.True(run.RunUntil(() => Directory.Exists(Path.Combine(folder, "Config")) && Directory.GetFiles(Path.Combine(folder, "Config"), "*.dat").Length > 0, 1500));
            }
            return CommonConfig.interstitialAdEnableLevel;
        }
    }

    // (7) With no game server listening, the launch completes offline: the user is kept locally.
    [Fact]
    public void TheLaunchCompletesOfflineWithoutTheServer() => Isolated.Run(GetType(), nameof(Offline));

    public static void Offline()
    {
        using (var run = Launch())
        {
            Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Length > 0 && File.Exists(Path.Combine(run.Persistent, "user.db"))));
            Assert.False(GameServerHelper.HadSyncByServer);
        }
    }

    // A config package is checked against every sheet the game needs, after the launch too
    // (which has read them): one without `levels` is refused, the full one accepted.
    [Fact]
    public void AConfigPackageWithoutASheetIsRefused() => Isolated.Run(GetType(), nameof(ConfigPackage));

    public static void ConfigPackage()
    {
        using (var run = Launch())
        {
            var sheets = ConfigPack.Sheets(ConfigPack.DataFolder());
            Assert.True(GameConfig.ValidateConfigPackage(ConfigPack.Pack(sheets)));
            sheets.Remove("levels");
            Assert.False(GameConfig.ValidateConfigPackage(ConfigPack.Pack(sheets)));
        }
    }

    // A level-1 player whose save an older app version wrote visits the map: CommonConf has
    // the new-version mail off (and asks level 30), so no reward box is offered.
    [Fact]
    public void NoNewVersionRewardWhenTheConfigHasItOff()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder);
        Isolated.Run(GetType(), nameof(NewVersionReward), folder);
    }

    public static void NewVersionReward(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            run.Game.User.UpdateReward.OldVersionNumAndroid = "5.3";
            MainLoopTests.ClickGuest(run);
            MainLoopTests.ToMap(run);
            run.RunUntil(() => false, 60);
            Assert.Equal(PlayerSettingsConfig.BundleVersion_Android, run.Game.User.UpdateReward.OldVersionNumAndroid);
            Assert.Null(Object.FindObjectOfType<UpdateRewardBox>());
        }
    }

    // The tracker posts what it holds when the app pauses or quits; a post that fails (no
    // tracking server yet) keeps its events for the next one.
    [Fact]
    public void TrackingIsSentOnPauseAndQuitAndKeptWhenAPostFails() => Isolated.Run(GetType(), nameof(Tracking));

    public static void Tracking()
    {
        string url = "http://127.0.0.1:" + LocalServers.FreePort() + "/";
        try
        {
            using (var run = Launch(setUp: () => ServerSettings.TrackUrl = url))
            {
                Tracker.Instance.Track("first", 1);
                EngineHost.ApplicationPause(true); EngineHost.RunFrames(2);
                EngineHost.ApplicationPause(false);
                TrackServer.Start(new System.Uri(url).Port);
                Tracker.Instance.Track("second", 1);
                EngineHost.ApplicationQuit(); EngineHost.RunFrames(2);
                Assert.Equal(new[] { "first", "second" }, TrackServer.Current.Events.Where(e => e == "first" || e == "second"));
            }
        }
        finally { TrackServer.Stop(); }
    }
}
