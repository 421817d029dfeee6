using System.Linq;
using System.Text.Json.Nodes;
using Example;
using UnityEngine;
using Xunit;
using static MainLoopTests;

// Jobs without a screen of their own: event energies, notifications, ads, downloads.
public class MiscJobsTests
{
    static string Won1()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder);
        return folder;
    }

    static GameRun Map(string folder)
    {
        var run = new GameRun(folder).Launch();
        ClickGuest(run);
        ToMap(run);
        return run;
    }

    // An event's countdown energy is set full, spent, and comes back one point per interval
    // (not before the interval has run); a function without energy changes nothing.
    [Fact]
    public void EventEnergyRecoversByCountdown() => Isolated.Run(GetType(), nameof(Energy), Won1());

    public static void Energy(string folder)
    {
        using (var run = Map(folder))
        {
            var m = EnergyMgr.Set(FunctionType.Halloween, 3, 2);
            m.ChangeEnergy(3);
            Assert.True(m.IsFull);
            Assert.Same(m, EnergyMgr.ChangeEnergy(FunctionType.Halloween, -1));
            System.Threading.Thread.Sleep(300);
            Assert.Equal(2, EnergyMgr.Get(FunctionType.Halloween).CurEnergy);
            Assert.InRange(m.Countdown, 1, 2);
            System.Threading.Thread.Sleep(2800);
            Assert.Equal(3, m.CurEnergy);
            Assert.Null(EnergyMgr.ChangeEnergy(FunctionType.Christmas, 1));
        }
    }

    // Play spends a life; the lives-full notification is scheduled through the Android bridge
    // (id 10, due when the missing life has come back).
    [Fact]
    public void SpentLifeSchedulesTheLivesFullNotification() => Isolated.Run(GetType(), nameof(Notify), Won1());

    public static void Notify(string folder)
    {
        using (var run = Map(folder))
        {
            var status = GameManager.Instance.User.EnergyStatus;
            AndroidJavaObject.StaticCalls.Clear();
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 1).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
            Find<LevelStart>().OnPlay();
            var alarm = AndroidJavaObject.StaticCalls.Last(c => c.method == "startAlarm");
            Assert.Equal("com.renvevan.localpush.AndroidNotificator", alarm.cls);
            Assert.Equal(NotificationManager.LIFE_FULL_NOTI_ID, alarm.args[5]);
            Assert.Equal(status.MaxEnergyTime * (status.MaxEnergy - status.Energy), (int)alarm.args[4]);
            Assert.Contains(AndroidJavaObject.StaticCalls, c => c.method == "cancelNotification");
        }
    }

    // The map side bar's video buttons: with no ad ready they grant nothing and show no ad;
    // with ads made ready by the test before the map, the free-life button gives a life and the diamond
    // button the map slot's diamonds, each once its video is watched, and a sync away meanwhile
    // does not count the diamonds again.
    [Fact]
    public void SideVideoButtonsPayOnlyForAWatchedVideo() => Isolated.Run(GetType(), nameof(SideVideo), Won1());

    public static void SideVideo(string folder)
    {
        ServerSettings.GameServerUrl = Servers.GameServer.Start(LocalServers.FreePort());
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            var user = GameManager.Instance.User;
            user.EnergyStatus.Energy -= 1;
            int lives = user.EnergyStatus.Energy, cash = user.Cash;
            var opened = 0;
            AdSDK.AvidlyRewardDidOpenCallback += (p, m) => opened++;
            SideBar.instance.energyADEntry.OnClick();
            SideBar.instance.diamondADEntry.OnClick();
            run.RunUntil(() => false, 60);
            Assert.Equal((lives, cash, 0), (user.EnergyStatus.Energy, user.Cash, opened));

            AdSDK.TestMakeRewardReady();
            AdSDK.TestMakeRewardReady();
            EngineHost.NetworkBytesPerFrame = 100; // a slow line: the map entry's sync is still away when the diamonds come
            Servers.GameServer.Current.Commands.Clear();
            GameServerHelper.HadSyncByServer = false;
            run.Game.GotoMapScene();
            ToMap(run);
            Assert.True(SideBar.instance.energyADEntry.gameObject.activeSelf && SideBar.instance.diamondADEntry.gameObject.activeSelf);
            SideBar.instance.energyADEntry.OnClick();
            Assert.True(run.RunUntil(() => user.EnergyStatus.Energy == lives + 1, 300));
            Assert.True(run.RunUntil(() => Servers.GameServer.Current.Commands.Contains("save")) && !GameServerHelper.HadSyncByServer);
            SideBar.instance.diamondADEntry.OnClick();
            int diamonds = QuabeRex.Singleton<AdManager>.Instance.GetAdConfig(AdSlot.map).Diamonds;
            Assert.True(run.RunUntil(() => user.Cash == cash + diamonds, 300), user.Cash + " " + diamonds);
            Assert.Equal(2, opened);
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer, 300)); // the sync folds only what it sent
            Assert.Equal(cash + diamonds, user.Cash);
        }
        Servers.GameServer.Stop();
    }

    // The Halloween spider on the map comes down once an ad is made ready by the test;
    // a tap on it draws the map-diamond slot's odds (the seeded draw gives a diamond) and flies one
    // diamond to the player.
    [Fact]
    public void SpiderTapGivesADiamond() => Isolated.Run(GetType(), nameof(Spider), Won1());

    public static void Spider(string folder)
    {
        using (var run = Map(folder))
        {
            var user = GameManager.Instance.User;
            int cash = user.Cash;
            AdSDK.TestMakeInterstitialReady(AdSlot.mapDiamond.ToString()); // the slot's default is an interstitial
            var view = Find<HalloweenSpiderView>();
            Spine.Unity.SkeletonAnimation spider = null;
            Assert.True(run.RunUntil(() => (spider = view.GetComponentInChildren<Spine.Unity.SkeletonAnimation>()) != null && spider.AnimationState.GetCurrent(0)?.Animation.Name.StartsWith("zuanshiwazi") == true, 400)); // after its 10 s wait
            var button = view.transform.Find("BtnConfirm").gameObject;
            EventTriggerListener.Get(button).onClick(button);
            Assert.True(run.RunUntil(() => user.Cash == cash + 1, 300), string.Join("\n", run.Log.Where(l => l.StartsWith("Exception")).Take(1)));
            Assert.Equal(1, user.Halloween.SpiderDiamondCount);
        }
    }

    // An interstitial trigger with no ad ready shows nothing and the map goes on.
    [Fact]
    public void InterstitialWithoutAdShowsNothing() => Isolated.Run(GetType(), nameof(Interstitial), Won1());

    public static void Interstitial(string folder)
    {
        using (var run = Map(folder))
        {
            var shown = 0;
            AdSDK.AvidlyInterstitialDidShowCallback += (p, m) => shown++;
            QuabeRex.EventManager.ExecuteEvent(TTEvent.OnAdShow.ToString(), AdEntry.interstitialAd_LevelPass_ShowInMap);
            run.RunUntil(() => false, 60);
            Assert.Equal(0, shown);
            Assert.False(QuabeRex.Singleton<AdManager>.Instance.InterstitialAdIsShowing);
            Assert.True(MapController.current.IsOperable(true, true));
        }
    }

    // The ad config service makes the level-pass slot an interstitial and the game server's
    // ad config opens its entry: with an interstitial ready, a level won from the map plays it from the
    // win box.
    [Fact]
    public void InterstitialPlaysWithTheServedAdConfig() => Isolated.Run(GetType(), nameof(ServedInterstitial), Won1());

    public static void ServedInterstitial(string folder)
    {
        ServerSettings.ConfigUrl = Servers.AdConfigServer.Start(LocalServers.FreePort());
        ServerSettings.GameServerUrl = Servers.GameServer.Start(LocalServers.FreePort());
        Servers.AdConfigServer.Current.Data = new JsonObject { ["pass"] = new JsonObject { ["open"] = 1, ["type"] = "interstitial", ["maxTimes"] = 5 } };
        Servers.GameServer.Current.AdConfig = new JsonObject { ["interstitialAd"] = new JsonObject { ["gamePassEntry"] = true } };
        try
        {
            using (var run = Map(folder))
            {
                Assert.True(run.RunUntil(() => AdManager.Instance.HasGetConfig && CommonConfig.isInterstitialAdOpen_game_pass));
                var shown = 0;
                AdSDK.AvidlyInterstitialDidShowCallback += (p, m) => shown++;
                AdSDK.TestMakeInterstitialReady(AdSlot.game_pass.ToString());
                MapController.current.StartLevel(1);
                Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
                run.RunUntil(() => false, 30);
                Find<LevelStart>().OnPlay();
                Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
                Assert.Equal(0, shown);
                Play(run, win: true);
                Assert.True(run.RunUntil(() => Find<LevelSucc>() != null, 3000));
                Assert.True(run.RunUntil(() => shown == 1, 300));
            }
        }
        finally { Servers.AdConfigServer.Stop(); Servers.GameServer.Stop(); }
    }

    // With no per-slot config served, each slot's default has the slot's own ad type: pausing a
    // level (its entry opened by the game server) plays the level-stop interstitial, the only ad ready.
    [Fact]
    public void LevelPausePlaysItsInterstitialWithTheDefaults() => Isolated.Run(GetType(), nameof(PauseInterstitial), Won1());

    public static void PauseInterstitial(string folder)
    {
        ServerSettings.GameServerUrl = Servers.GameServer.Start(LocalServers.FreePort());
        Servers.GameServer.Current.AdConfig = new JsonObject { ["interstitialAd"] = new JsonObject { ["levelPauseEntry"] = true } };
        using (var run = Map(folder))
        {
            Assert.True(run.RunUntil(() => CommonConfig.isInterstitialAdOpen_levelStop));
            var shown = 0;
            AdSDK.AvidlyInterstitialDidShowCallback += (p, m) => shown++;
            AdSDK.TestMakeInterstitialReady(AdSlot.levelStop.ToString());
            MapController.current.StartLevel(1);
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null && LevelController.Current.IsOperatable(), 1000));
            SettingsBar.Current.OnBtSettingClick();
            Assert.True(run.RunUntil(() => shown == 1, 300));
        }
        Servers.GameServer.Stop();
    }

    // The launch's asset download finds nothing missing (the first start stored the bundles): the map is built, no download box.
    [Fact]
    public void NothingMissingMeansNoDownloadBox() => Isolated.Run(GetType(), nameof(Download), Won1());

    public static void Download(string folder)
    {
        using (var run = Map(folder))
        {
            AssetBundleDownloader.Init();
            run.RunUntil(() => false, 60);
            Assert.Null(Find<DownloadBox>());
            Assert.True(MapController.current.IsOperable(true, true));
        }
    }

    // A timed start booster won in an event (the sample Halloween group's pass award, see
    // EventTests) runs its own clock (5 -> 300 s) and lands on the board at the next level's start
    // without spending owned boosters.
    [Fact]
    public void TimedStartBoosterLandsOnTheBoard() => Isolated.Run(GetType(), nameof(TimedBooster), Won1());

    public static void TimedBooster(string folder)
    {
        using (var run = Map(folder))
        {
            var user = GameManager.Instance.User;
            user.GainHalloweenPassAward(HalloweenLevelGroupConfig.levelGroup[0].rewards);
            var model = Assert.Single(LimitedPropMgr.LimitedPropModels);
            Assert.Equal(FunctionType.LimitedStartPropA, model.funcType);
            Assert.InRange(model.Countdown, 298, 300);
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 2).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current?.level != null && LevelController.Current.IsOperatable(), 1500));
            var g = LevelController.Current.level.currentGrid; var r = g.activeRange;
            Assert.Single(Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x))),
                c => c?.element != null && c.element.type == ElementType.Bomb && (c.element.subType == 1 || c.element.subType == 2));
            Assert.Equal(1, user.GetStartProp(StartPropType.Stripe));
        }
    }

    // Left idle for the hint interval, the level shows a hint: one piece leans toward the
    // piece it can swap with (a pair the board offers); the player's swap takes the hint away.
    [Fact]
    public void IdleLevelHintsASwappablePair() => Isolated.Run(GetType(), nameof(Hint), Won1());

    public static void Hint(string folder)
    {
        using (var run = Map(folder))
        {
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 2).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current?.level != null && LevelController.Current.IsOperatable(), 1500));
            run.RunUntil(() => false, 90);
            foreach (var t in Object.FindObjectsOfType<tutoBtn>()) EventTriggerListener.Get(t.gameObject).onClick?.Invoke(t.gameObject);
            System.Func<Element[]> hinted = () => Object.FindObjectsOfType<Element>().Where(e => e.lastAnim != null && e.lastAnim.StartsWith("hint")).ToArray();
            Assert.True(run.RunUntil(() => hinted().Any(e => e.lastAnim != "hint"), 600));
            var lean = hinted().First(e => e.lastAnim != "hint");
            var lc = LevelController.Current;
            var pairs = Engine.Instance.GetAllSwapablePairs(lc.level.currentGrid.activeRange);
            var pair = pairs.First(p => p.activeCell.element == lean.element);
            Assert.Equal("hint" + lean.GetDirectionalName(new Vector2(pair.passiveCell.col - pair.activeCell.col, pair.passiveCell.row - pair.activeCell.row)), lean.lastAnim);
            int moves = lc.level.moves;
            Swap(pair.activeCell, pair.passiveCell);
            Assert.True(run.RunUntil(() => lc.level.moves == moves - 1, 30));
            Assert.Empty(hinted());
        }
    }

    // In a level with the red-green charge (level 7, full at 3), red and green pieces cleared
    // fill the meter; full, it fires at the round's end: a colour bomb lands on the board.
    [Fact]
    public void FullRedGreenMeterFiresAColourBomb() => Isolated.Run(GetType(), nameof(RedGreen), GameRun.NewFolder());

    public static void RedGreen(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            Assert.True(run.RunUntil(() => LevelController.Current?.level != null, 1500));
            var first = LevelController.Current;
            GameManager.Instance.GotoLevelScene(7);
            Assert.True(run.RunUntil(() => LevelController.Current != first && LevelController.Current?.level != null && LevelController.Current.IsOperatable(), 1500));
            var lc = LevelController.Current;
            Assert.True(lc.level.redGreenPowerEnable);
            var g = lc.level.currentGrid; var r = g.activeRange;
            System.Func<bool> colourBomb = () => Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x)))
                .Any(c => c?.element != null && c.element.type == ElementType.Bomb && c.element.subType == 4);
            Assert.False(colourBomb());
            System.Func<CellModel, bool> rg = c => c.element.color == ElementColor.Red || c.element.color == ElementColor.Green;
            for (int n = 0; n < 8 && !colourBomb(); n++)
            {
                Assert.True(run.RunUntil(() => lc.IsOperatable() || colourBomb(), 900));
                if (colourBomb()) break;
                var pair = Engine.Instance.GetAllSwapablePairs(r).OrderByDescending(p => (rg(p.activeCell) ? 1 : 0) + (rg(p.passiveCell) ? 1 : 0)).First();
                int moves = lc.level.moves;
                Swap(pair.activeCell, pair.passiveCell);
                Assert.True(run.RunUntil(() => lc.level.moves == moves - 1, 30));
            }
            Assert.True(run.RunUntil(colourBomb, 600));
        }
    }

    // From the second Christmas level on (christmasStartBoosterOpenLevel 2), the level's first
    // round end opens the add-booster box (ShowGeneralBox<AddStartPropBox>), which offers the boosters
    // the player owns (a square bomb here); OK spends it and places it on the board, and play goes on.
    [Fact]
    public void ChristmasLevelOffersStartBoosters() => Isolated.Run(GetType(), nameof(ChristmasBoosters), GameRun.NewFolder());

    public static void ChristmasBoosters(string folder)
    {
        EventTests.Server(FunctionType.Christmas, 5, -60, 3600);
        using (var run = new GameRun(folder))
        {
            EventTests.ToMapBox<ChristmasStartBox>(run).OnClickOK();
            System.Action play = () =>
            {
                Assert.True(run.RunUntil(() => ChristmasController.Instance != null && ChristmasController.Instance.content.activeSelf));
                ChristmasController.Instance.OnPlayButtonClick();
                Assert.True(run.RunUntil(() => Find<ChristmasTaskBox>() != null));
                run.RunUntil(() => false, 30);
                Find<ChristmasTaskBox>().OnPlay();
            };
            play();
            Assert.Null(Find<AddStartPropBox>());
            EventTests.Win<ChristmasLevelSuccBox>(run, LevelLaunchSource.Christmas, 1).OnClaim();
            ToMap(run);
            Assert.True(run.RunUntil(() => Find<ChristmasAwardBox>() != null, 300));
            run.RunUntil(() => false, 30);
            Find<ChristmasAwardBox>().OnClaim();
            var user = run.Game.User;
            user.AddStartProp(StartPropType.Square, 1, false, null);
            int owned = user.GetStartProp(StartPropType.Square);
            play();
            Assert.True(run.RunUntil(() => Find<AddStartPropBox>() != null, 1500));
            Assert.Equal((LevelLaunchSource.Christmas, 2), (run.Game.levelPlaySource, run.Game.currLevel));
            run.RunUntil(() => false, 30);
            var lc = LevelController.Current; var g = lc.level.currentGrid; var r = g.activeRange;
            System.Func<int> squares = () => Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x)))
                .Count(c => c?.element != null && c.element.type == ElementType.Bomb && c.element.subType == 3);
            int before = squares();
            Find<AddStartPropBox>().OnOK();
            Assert.True(run.RunUntil(() => Find<AddStartPropBox>() == null && lc.IsOperatable(), 600));
            Assert.Equal((owned - 1, before + 1), (user.GetStartProp(StartPropType.Square), squares()));
            int moves = lc.level.moves;
            var pair = Engine.Instance.GetAllSwapablePairs(lc.level.currentGrid.activeRange).First();
            Swap(pair.activeCell, pair.passiveCell);
            Assert.True(run.RunUntil(() => lc.level.moves == moves - 1, 30));
        }
        Servers.GameServer.Stop();
    }

    // A Halloween player past the wheel's start group (1 here; group 1 finished) gets the wheel
    // at the level's first round end; its spin gives start boosters that land on the board, then
    // play goes on.
    [Fact]
    public void HalloweenLevelOpensTheWheel() => Isolated.Run(GetType(), nameof(Wheel), GameRun.NewFolder());

    public static void Wheel(string folder)
    {
        EventTests.Server(FunctionType.Halloween, 3, -60, 3600);
        using (var run = new GameRun(folder))
        {
            EventTests.ToMapBox<HalloweenStartBox>(run).OnClickOK();
            run.Game.User.Halloween.GroupCount = 1;
            Assert.True(run.RunUntil(() => HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf));
            HalloweenController.Instance.OnPlayButtonClick();
            Assert.True(run.RunUntil(() => Find<LuckWheelBeforeLevelBox>() != null, 1500));
            Assert.Equal(LevelLaunchSource.Halloween, run.Game.levelPlaySource);
            run.RunUntil(() => false, 30);
            var lc = LevelController.Current;
            var g = lc.level.currentGrid; var r = g.activeRange;
            System.Func<int> bombs = () => Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x)))
                .Count(c => c?.element != null && c.element.type == ElementType.Bomb);
            int before = bombs();
            Find<LuckWheelBeforeLevelBox>().OnPlay();
            Assert.True(run.RunUntil(() => Find<LuckWheelBeforeLevelBox>() == null && lc.IsOperatable(), 1500));
            Assert.True(bombs() > before);
            int moves = lc.level.moves;
            var pair = Engine.Instance.GetAllSwapablePairs(r).First();
            Swap(pair.activeCell, pair.passiveCell);
            Assert.True(run.RunUntil(() => lc.level.moves == moves - 1, 30));
        }
        Servers.GameServer.Stop();
    }
}
