using System;
using Object = UnityEngine.Object;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Example;
using Servers;
using UnityEngine;
using Xunit;
using static MainLoopTests;

// The map's jobs (zones, auto boxes, skins, deep links, notices, alerts, language, group id).
public class MapTests
{

    /// <summary>A second start of a player's folder (the game server at <paramref name="url"/>), Guest to the map.</summary>
    static GameRun ToTheMap(string folder, string url)
    {
        ServerSettings.GameServerUrl = url;
        var run = new GameRun(folder).Launch();
        Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
        ClickGuest(run);
        ToMap(run);
        return run;
    }

    /// <summary>Runs <paramref name="scenario"/> on the map of a player whose first start made the folder, and
    /// whom the game server holds with level 1 passed (the local save lost, so the next start takes it).</summary>
    void OnTheMap(string scenario, System.Action<GameServer> setUp = null)
    {
        string url = GameServer.Start(LocalServers.FreePort()), folder = GameRun.NewFolder();
        try
        {
            setUp?.Invoke(GameServer.Current);
            string devId = (string)Isolated.Run(GetType(), nameof(FirstStart), folder, url);
            GameServer.Current.Users[devId]["levels"] = new JsonObject { ["1"] = new JsonObject { ["stars"] = 3, ["score"] = 5000 } };
            File.Delete(Path.Combine(folder, "user.db"));
            Isolated.Run(GetType(), scenario, folder, url);
        }
        finally { GameServer.Stop(); }
    }

    /// <summary>A game-server address that refuses connections (a port held bound, not listening).</summary>
    static string Down()
    {
        var down = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        down.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        Held = down;
        return "http://127.0.0.1:" + ((IPEndPoint)down.LocalEndPoint).Port + "/";
    }
    static Socket Held;

    public static string FirstStart(string folder, string url)
    {
        ServerSettings.GameServerUrl = url;
        using (var run = new GameRun(folder).Launch())
        {
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer && File.Exists(Path.Combine(folder, "user.db"))));
            return run.Game.User.devId;
        }
    }

    static bool Shown<T>() where T : Object => Find<T>() != null;

    // A won level 1 leads to the map, which unlocks level 2 (its marker moves there) and then opens
    // level 2's start box by itself; scrolled away, MoveToCurrentLevel brings level 2 to the middle of the view.
    // Level 2 won, the map glides up to level 3 and opens its box: the head and level 3's button glide with it.
    [Fact]
    public void AfterAWinTheMapUnlocksAndOffersTheNextLevel() => Isolated.Run(GetType(), nameof(AfterAWin));

    public static void AfterAWin()
    {
        using (var run = new GameRun().Launch())
        {
            ClickGuest(run);
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Shown<LevelSucc>(), 3000));
            Find<LevelSucc>().OnNext();
            ToMap(run);
            var map = MapController.current;
            Assert.True(run.RunUntil(() => Shown<LevelStart>(), 600));
            Assert.Equal(2, LevelStart.LevelId);
            Assert.True(Vector3.Distance(map.currZone.GetPosition(2), map.CurrentAnim.transform.position) < 1);
            Transform content = map.scrollRect.transform.Find("Content");
            content.position += new Vector3(0, 500, 0);
            map.MoveToCurrentLevel();
            Assert.True(Vector3.Distance(map.currZone.GetPosition(2), map.scrollRect.transform.position) < 1, map.currZone.GetPosition(2).ToString());

            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Shown<LevelSucc>(), 3000));
            Find<LevelSucc>().OnNext();
            ToMap(run);
            map = MapController.current;
            content = map.scrollRect.transform.Find("Content");
            float y = content.position.y;
            Assert.True(run.RunUntil(() => Shown<LevelStart>() && LevelStart.LevelId == 3, 600));
            Assert.True(content.position.y < y - 1, content.position.y + " from " + y);
            Vector3 level3 = map.currZone.GetPosition(3);
            Assert.True(Vector3.Distance(level3 + Vector3.down * 0.5f, map.selfHead.transform.position) < 1, map.selfHead.transform.position + " for " + level3);
            Assert.True(Vector3.Distance(level3, Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 3).transform.position) < 1);
        }
    }

    // The sample's levels lie over two zones. With the sample's open levels (MaxOpenLevel 3) in zone 1 both
    // arrows are closed, and a tap keeps zone 1; with levels open past zone 1 (and past the last zone laid out)
    // the next arrow shows and opens zone 2, whose previous arrow goes back (in place of it). No download is asked.
    [Theory]
    [InlineData(3, 1)]
    [InlineData(30, 2)]
    public void TheZoneArrowsGoAsFarAsTheOpenLevels(int open, int zones) => Isolated.Run(GetType(), nameof(ZoneArrows), open, zones);

    public static void ZoneArrows(int open, int zones)
    {
        try
        {
            using (var run = SocialTests.ToMap(c => c["MaxOpenLevel"]["value"] = open))
            {
                var map = MapController.current;
                Assert.Equal(zones, QuabeRex.Singleton<GameConfig>.Instance.maxZone);
                Assert.Equal(zones > 1, map.nextZoneButton.gameObject.activeSelf && map.nextZoneButton.openItem.activeSelf);
                map.nextZoneButton.OnClick();
                EngineHost.RunFrames(10);
                Assert.Equal(zones, map.currZone.zoneIndex);
                map.preZoneButton.OnClick();
                EngineHost.RunFrames(10);
                Assert.Equal(1, map.currZone.zoneIndex);
                Assert.Single(Object.FindObjectsOfType<MapZone>());
                Assert.False(Shown<DownloadBox>());
            }
        }
        finally { GameServer.Stop(); }
    }

    // A second balloon skin gained, the map's auto chain opens the skin guide once; a long press
    // (over 0.5 s) on the balloon opens the skin change box, a short one nothing.
    [Fact]
    public void ASecondSkinGetsTheGuideAndTheLongPressOpensTheSkinBox() => OnTheMap(nameof(BalloonSkin));

    public static void BalloonSkin(string folder, string url)
    {
        using (var run = ToTheMap(folder, url))
        {
            var map = MapController.current;
            var balloon = run.Game.User.Balloon;
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
            balloon.AddBalloon(2);
            Assert.True(run.RunUntil(() => Shown<BallSkinChangeGuideBox>(), 300));
            Assert.True(balloon.HasShowSkinGuide);
            Find<BallSkinChangeGuideBox>().OnClose();
            Assert.True(run.RunUntil(() => !Shown<BallSkinChangeGuideBox>(), 120));

            map.balloonClickArea.onDown(map.balloonClickArea.gameObject);
            EngineHost.RunFrames(5);
            map.balloonClickArea.onUp(map.balloonClickArea.gameObject);
            EngineHost.RunFrames(60);
            Assert.False(Shown<BalloonSkinChangeBox>());
            map.balloonClickArea.onDown(map.balloonClickArea.gameObject);
            Assert.True(run.RunUntil(() => Shown<BalloonSkinChangeBox>(), 120));
        }
    }

    // The app opened by a link (the platform's OnDeepLink): the map asks the game server, whose reward
    // (50 diamonds) the DeepLinkRewardBox grants at OK; with the server gone, a second link gives the
    // connect-failed box.
    [Fact]
    public void ADeepLinkRewardIsGrantedAndAFailedRequestSaysSo() => OnTheMap(nameof(DeepLink), s => s.DeepLinks[7] = "cash_50");

    public static void DeepLink(string folder, string url)
    {
        using (var run = ToTheMap(folder, url))
        {
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
            int cash = run.Game.User.Cash;
            run.Game.DLHelper.OnDeepLink("game://open?id=7&key=k");
            Assert.True(run.RunUntil(() => Shown<DeepLinkRewardBox>(), 600));
            Find<DeepLinkRewardBox>().ClickOK();
            Assert.Equal(cash + 50, run.Game.User.Cash);
            Assert.True(run.RunUntil(() => !Shown<DeepLinkRewardBox>(), 120));

            ServerSettings.GameServerUrl = Down();
            run.Game.DLHelper.OnDeepLink("game://open?id=8&key=k");
            Assert.True(run.RunUntil(() => Shown<DeepLinkConnectFaildBox>(), 1200));
            Assert.Equal(cash + 50, run.Game.User.Cash);
        }
    }

    // The notification reminder (ShowNotiPromptBox, as the map's code 0 opens it) shows its text; OK
    // closes it and calls the chain back.
    [Fact]
    public void TheNotificationReminderClosesAndCallsBack() => OnTheMap(nameof(NotificationReminder));

    public static void NotificationReminder(string folder, string url)
    {
        using (var run = ToTheMap(folder, url))
        {
            bool calledBack = false;
            PopupPanelManager.Current.ShowNotiPromptBox(new NoticeBoxInfo(p => calledBack = true));
            Assert.True(run.RunUntil(() => Shown<NoticeBox>(), 120));
            Find<NoticeBox>().OnOK();
            Assert.True(run.RunUntil(() => !Shown<NoticeBox>(), 120));
            Assert.True(calledBack);
        }
    }

    // A locked booster in level 1's start box is refused with an alert naming its unlock level.
    [Fact]
    public void ALockedBoosterGivesAnAlert() => OnTheMap(nameof(LockedBooster));

    public static void LockedBooster(string folder, string url)
    {
        using (var run = ToTheMap(folder, url))
        {
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 1).OnClick();
            Assert.True(run.RunUntil(() => Shown<LevelStart>()));
            var start = Find<LevelStart>();
            EngineHost.RunFrames(5);
            start.props.Select(p => p.GetComponent<Prop>()).Last(p => p != null && p.gameObject.activeSelf).OnClick(); // startColor, from level 4
            Assert.True(run.RunUntil(() => Shown<Alert>(), 120));
            Assert.Equal("Unlocks at level 4", Find<Alert>().contentText.text);
        }
    }

    // In a running week race, Play with the game server down shows the loading panel, then the
    // connection-failed box; its Retry, the server back, joins the race, starts the race's level and
    // leaves no loading panel.
    [Fact]
    public void AJoinWithTheServerDownOffersARetry() => OnTheMap(nameof(RetryJoin), s =>
    {
        s.WeekRace = new JsonObject { ["weekRaceId"] = 1, ["cycleIndex"] = 1, ["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, ["duration"] = 3600, ["levelIds"] = new JsonArray(1) };
        s.FunctionSwitches[((int)FunctionType.WeekRace).ToString()] = true;
        s.FunctionConfigs[((int)FunctionType.WeekRace).ToString()] = new JsonObject();
    });

    public static void RetryJoin(string folder, string url)
    {
        using (var run = ToTheMap(folder, url))
        {
            Assert.True(run.RunUntil(() => Shown<WeekRaceStartBox>(), 1200));
            Find<WeekRaceStartBox>().OnConfirm();
            Assert.True(run.RunUntil(() => WeekRaceUIManager.isInWeekRaceUI, 300));
            ServerSettings.GameServerUrl = Down();
            WeekRaceUIManager.instance.OnPlayWeekRaceClick();
            bool loading = false;
            Assert.True(run.RunUntil(() => (loading |= Shown<LoadingPanel>()) && Shown<ConnectFailBox>(), 1200));
            Assert.Null(LevelController.Current);
            ServerSettings.GameServerUrl = url;
            Find<ConnectFailBox>().OnRetryClick();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Assert.Equal((LevelLaunchSource.Weeks, 1), (run.Game.levelPlaySource, run.Game.currLevel));
            Assert.False(Shown<LoadingPanel>());
        }
    }

    // The launcher's texts come from langConf in the device's language; a language the game has no
    // code for falls back to English.
    [Theory]
    [InlineData(SystemLanguage.French, "Jouer en invité")]
    [InlineData(SystemLanguage.Korean, "Play as Guest")]
    public void TheLauncherSpeaksTheDevicesLanguage(SystemLanguage language, string guest) =>
        Assert.Equal(guest, Isolated.Run(GetType(), nameof(GuestText), (int)language));

    public static string GuestText(int language)
    {
        using (var run = new GameRun())
        {
            EngineHost.Language = (SystemLanguage)language;
            run.Launch();
            Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Any(b => b.button == "guest")));
            return GameStart.LauncherButtons().First(b => b.button == "guest").text;
        }
    }

    // A group id written to group.db is read at the next start; one past the config groups falls back
    // to a computed group inside them.
    [Fact]
    public void TheGroupIdIsKeptAcrossStarts()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(GetType(), nameof(GroupId), folder, 0, -1);
        Isolated.Run(GetType(), nameof(GroupId), folder, GameConfig.CONF_VERSIONS.Length, 0);
        Isolated.Run(GetType(), nameof(GroupId), folder, -1, GameConfig.CONF_VERSIONS.Length);
    }

    public static void GroupId(string folder, int write, int read)
    {
        using (var run = new GameRun(folder).Launch())
        {
            Assert.Equal(read, run.Game.ReadLocalGroupId());
            if (write >= 0) Assert.True(run.Game.WriteLocalGroupId(write));
            Assert.InRange(QuabeRex.Singleton<GameConfig>.Instance.groupID, 0, GameConfig.CONF_VERSIONS.Length - 1);
        }
    }

    // The launch logs the user in: a last login before today's local midnight starts the day's online
    // time afresh; one from earlier today keeps it.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ALoginOnANewDayRestartsTheDaysOnlineTime(bool yesterday)
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(StartTests), nameof(StartTests.FirstStart), folder);
        DateTime now = DateTime.Now, midnight = now.Date;
        double last = QuabeRex.Utils.TimeUtil.GetUTCTimestamp(yesterday ? midnight.AddHours(-1) : midnight + TimeSpan.FromTicks((now - midnight).Ticks / 2));
        string key = (string)typeof(GameManager).GetField("mtcryKey", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        string json = Regex.Replace(Saved(folder), "\"(lastLoginTime|todayOnlineTime)\":\"[^\"]*\"",
            m => "\"" + m.Groups[1].Value + "\":\"" + (m.Groups[1].Value == "todayOnlineTime" ? "500" : last.ToString(CultureInfo.InvariantCulture)) + "\"");
        File.WriteAllBytes(Path.Combine(folder, "user.db"), MTXxtea.MTXXTea.Encrypt(json, key));
        Assert.Equal(yesterday ? 0 : 500, (double)Isolated.Run(GetType(), nameof(OnlineTime), folder));
    }

    public static double OnlineTime(string folder)
    {
        using (var run = new GameRun(folder).Launch())
            return run.Game.User.TodayOnlineTime;
    }

    // A resume the same day keeps the day's counters; a resume into a new day (the last login
    // yesterday) starts the day: OnNewDayStart resets them (energy accepts, ad plays).
    [Fact]
    public void AResumeIntoANewDayStartsIt() => Isolated.Run(GetType(), nameof(NewDayResume));

    public static void NewDayResume()
    {
        using (var run = new GameRun().Launch())
        {
            EngineHost.RunFrames(2); // AdManager starts listening in its Start
            var user = run.Game.User;
            user.EnergyStatus.AcceptCount = 3; user.InterstitialPlayTimes = 2;
            EngineHost.ApplicationPause(true); EngineHost.ApplicationPause(false);
            Assert.Equal((3, 2), (user.EnergyStatus.AcceptCount, user.InterstitialPlayTimes));
            EngineHost.ApplicationPause(true);
            typeof(UserModel).GetProperty("LastLoginTime").SetValue(user, QuabeRex.Utils.TimeUtil.GetUTCTimestamp(DateTime.Now.Date.AddHours(-1)));
            EngineHost.ApplicationPause(false);
            Assert.Equal((0, 0), (user.EnergyStatus.AcceptCount, user.InterstitialPlayTimes));
        }
    }

    // A new install has no bundle stored: on a slow line they download from the launch while the
    // player is on the map, whose downloading entry, and the download box it opens, show the percent
    // (the average with the map zones' stream, none here: 50 at the end); the next start downloads nothing.
    [Fact]
    public void MissingBundlesDownloadWithThePercentShown()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(GetType(), nameof(Downloads), folder, true);
        Isolated.Run(GetType(), nameof(Downloads), folder, false);
    }

    public static void Downloads(string folder, bool first)
    {
        var run = new GameRun(folder);
        EngineHost.NetworkBytesPerFrame = 100;
        using (run.Launch())
        {
            string[] all = QuabeRex.AssetBundleConfig.Current.items.Select(i => i.name).ToArray();
            Assert.Equal(first, QuabeRex.AssetBundleManager.Instance.HasMissingAssets(true, all));
            if (!first)
            {
                run.RunUntil(() => false, 60);
                Assert.Equal(new[] { "1012/production/Android/AssetBundleConfig.json" }, AssetServer.Current.Asked); // the index only
                return;
            }
            run.Game.GotoMapScene();
            Assert.True(run.RunUntil(() => Object.FindObjectOfType<UIDownloadingEntry>() != null));
            var entry = Object.FindObjectOfType<UIDownloadingEntry>();
            Assert.True(run.RunUntil(() => entry.progressText.text != "0%"));
            Assert.InRange(int.Parse(entry.progressText.text.TrimEnd('%')), 1, 49);
            entry.OnClick();
            Assert.True(run.RunUntil(() => Object.FindObjectOfType<DownloadBox>() != null));
            Assert.True(QuabeRex.AssetBundleManager.Instance.HasMissingAssets(true, all));
            Assert.True(run.RunUntil(() => !QuabeRex.AssetBundleManager.Instance.HasMissingAssets(true, all)));
            Assert.Equal(("50%", "50%"), (entry.progressText.text, Object.FindObjectOfType<DownloadBox>().progressText.text));
        }
    }
}
