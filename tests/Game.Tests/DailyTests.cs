using System.Linq;
using Example;
using Servers;
using UnityEngine;
using Xunit;
using static MainLoopTests;

// The map's daily jobs: the daily bonus's video, the free gift, the side bar's quests and achievements.
public class DailyTests
{
    static string Won1()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder);
        return folder;
    }

    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    // The daily bonus panel, once it has claimed today, offers to double it by a video; with no
    // ad ready the panel grants today's award again at once (as the code means) and closes.
    [Fact]
    public void TheDailyBonusVideoWithNoAdGrantsTheAwardAndCloses()
    {
        string url = GameServer.Start(LocalServers.FreePort()), folder = GameRun.NewFolder();
        try
        {
            ServicesTests.HeldUser(url, folder);
            Isolated.Run(GetType(), nameof(DailyVideo), url, folder);
        }
        finally { GameServer.Stop(); }
    }

    public static void DailyVideo(string url, string folder)
    {
        using (var run = ServicesTests.Launch(folder, url))
        {
            Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
            int before = ServicesTests.Owned(run.Game.User);
            ClickGuest(run);
            Assert.True(run.RunUntil(() => ServicesTests.Owned(run.Game.User) > before, 1500));
            var panel = UIDailyBonus.Current;
            int count = DailyBonusConfig.Current.items[0].curItem.count;
            Field<UnityEngine.UI.Button>(panel, "_watchAdsButton").onClick.Invoke();
            Assert.Equal(before + 2 * count, ServicesTests.Owned(run.Game.User));
            Assert.True(run.RunUntil(() => Find<UIDailyBonus>() == null || !Find<UIDailyBonus>().gameObject.activeInHierarchy));
            Assert.True(UIDailyBonusEntry.model.hasReceivedToday);
        }
    }

    // The map's free-gift entry opens the gift box; with no ad ready no gift was prepared, so its
    // watch button only closes the box with no diamonds.
    [Fact]
    public void TheFreeGiftWithNoAdGivesNothing() => Isolated.Run(GetType(), nameof(FreeGift), Won1());

    public static void FreeGift(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            int cash = run.Game.User.Cash;
            UIFreeGfitEntry.Current.OnClick();
            Assert.True(run.RunUntil(() => Find<FreeGiftBox>() != null));
            run.RunUntil(() => false, 60);
            Find<FreeGiftBox>().WatchAds();
            Assert.True(run.RunUntil(() => Find<FreeGiftBox>() == null));
            Assert.Equal(cash, run.Game.User.Cash);
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception")); // the box's fly curves
        }
    }

    static SideBarTab Tab<T>() where T : SideBarPanel => Object.FindObjectsOfType<SideBarTab>().Single(t => t.panelView is T);

    // The side bar's quest tab opens the quest panel (the others stay shut), a second tap
    // closes the bar, and so does Escape (each waits for the bar's clip to end); its three slots hold three
    // quests of the sheet; a quest's skip asks in the skip box, whose yes puts another quest in its place.
    [Fact]
    public void TheSideBarOpensQuestsAndAQuestIsSkipped() => Isolated.Run(GetType(), nameof(Quests), Won1());

    public static void Quests(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            Tab<UIQuest>().OnClick();
            Assert.Equal(SideBarStatus.Quest, SideBar.instance.status);
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            Assert.Equal(new[] { true, false, false }, new[] { Tab<UIQuest>(), Tab<SideBarAchievementPanel>(), Tab<SideBarMessagePanel>() }.Select(t => t.panelView.gameObject.activeSelf));
            var showing = GameManager.Instance.User.Quest.showingItems;
            Assert.Equal(3, showing.Where(q => q != null).Select(q => q.config).Distinct().Count());
            var item = ((UIQuest)Tab<UIQuest>().panelView).quests.First(q => q.model != null && showing.Contains(q.model) && q.skip.interactable);
            var quest = item.model.config;
            item.skip.onClick.Invoke();
            Assert.True(run.RunUntil(() => Find<SkipQuestBox>() != null));
            Find<SkipQuestBox>().OnYes();
            Assert.True(run.RunUntil(() => Find<SkipQuestBox>() == null && item.model != null && item.model.config != quest, 300));
            Assert.Equal(3, showing.Select(q => q.config).Distinct().Count());
            Tab<UIQuest>().OnClick();
            run.RunUntil(() => false, 60);
            Assert.Equal(SideBarStatus.Close, SideBar.instance.status);
            Tab<UIQuest>().OnClick(); // opened again, Escape closes it
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step();
            EngineHost.SetKey(KeyCode.Escape, false); EngineHost.Step();
            Assert.Equal(SideBarStatus.Close, SideBar.instance.status);
        }
    }

    // A player with a level passed opens the achievement tab; the first tier is claimable, its
    // claim opens the award box, whose OK grants the award and lights a star (the next tier shows).
    [Fact]
    public void AnAchievementIsClaimed() => Isolated.Run(GetType(), nameof(Achievement), Won1());

    public static void Achievement(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            var user = run.Game.User;
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            Tab<SideBarAchievementPanel>().OnClick();
            Assert.Equal(1, Tab<SideBarAchievementPanel>().panelView.NoticeCount());
            var item = Object.FindObjectsOfType<AchievementTopItem>().Single(t => t.gameObject.activeInHierarchy);
            Assert.True(item.acceptButton.gameObject.activeSelf);
            int cash = user.Cash;
            item.OnAccept();
            Assert.True(run.RunUntil(() => Find<AchievementAwardBox>() != null));
            run.RunUntil(() => false, 30);
            Find<AchievementAwardBox>().OnOk();
            Assert.Equal(cash + 10, user.Cash);
            Assert.Equal(1, user.GetAchievementStar("passLevel"));
            Assert.True(run.RunUntil(() => Find<AchievementAwardBox>() == null && Tab<SideBarAchievementPanel>().panelView.NoticeCount() == 0));
        }
    }

    // A new player quits level 1, and the map gives quests; level 1 then won completes the star
    // quests, so back on the map the quest-completed box shows; its claim opens the side bar's quest
    // tab, where the quest's reward is claimed and granted.
    [Fact]
    public void ACompletedQuestIsShownAndClaimed()
    {
        string url = GameServer.Start(LocalServers.FreePort());
        try { Isolated.Run(GetType(), nameof(QuestClaim), url); }
        finally { GameServer.Stop(); }
    }

    public static void QuestClaim(string url)
    {
        using (var run = ServicesTests.Launch(game: url)) // the map's boxes wait for the server's sync
        {
            ClickGuest(run);
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Assert.True(run.RunUntil(() => LevelController.Current.IsOperatable(), 900));
            EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step();
            EngineHost.SetKey(KeyCode.Escape, false); EngineHost.Step();
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() != null));
            Find<QuitConfirm>().OnQuitClick();
            ToMap(run);
            var user = run.Game.User;
            Assert.True(run.RunUntil(() => user.Quest.showingItems.Any(q => q != null && q.config.questTitle == "quest.star" && !q.completed)));
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 1).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == 1));
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Find<LevelSucc>() != null, 3000));
            Find<LevelSucc>().OnNext();
            Assert.True(run.RunUntil(() => Find<QuestCompeletedBox>() != null, 1500));
            run.RunUntil(() => false, 30);
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            Find<QuestCompeletedBox>().Claim();
            Assert.Equal(SideBarStatus.Quest, SideBar.instance.status);
            var item = ((UIQuest)Tab<UIQuest>().panelView).quests.First(q => q.model != null && user.Quest.showingItems.Contains(q.model) && q.model.completed);
            int owned = ServicesTests.Owned(user);
            var done = item.model;
            item.getReward.onClick.Invoke();
            Assert.True(run.RunUntil(() => ServicesTests.Owned(user) == owned + 1, 120)); // the star quest's booster
            Assert.False(done.completed); // cleared by the claim
        }
    }

    // With the wheel switched on by the game server, out of moves the +5 moves box holds the
    // lucky wheel; its first free spin stops on the new player's prize, 5 moves, claimed: play goes on.
    [Fact]
    public void TheLuckyWheelSpinsForAPrize()
    {
        string folder = Won1(), url = GameServer.Start(LocalServers.FreePort()), id = ((int)FunctionType.LuckWheel).ToString();
        try
        {
            GameServer.Current.FunctionSwitches[id] = true;
            GameServer.Current.FunctionConfigs[id] = new System.Text.Json.Nodes.JsonObject { ["oneLevelLimit"] = 1 };
            Isolated.Run(GetType(), nameof(LuckyWheel), folder, url);
        }
        finally { GameServer.Stop(); }
    }

    public static void LuckyWheel(string folder, string url)
    {
        using (var run = ServicesTests.Launch(folder, url))
        {
            Assert.True(run.RunUntil(() => run.Game.User.FunctionStatus.IsOpen(FunctionType.LuckWheel)));
            ClickGuest(run);
            ToMap(run);
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 2).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == 2));
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: false);
            Assert.True(run.RunUntil(() => Find<AddFiveStep>() != null, 3000));
            run.RunUntil(() => false, 60);
            var wheel = Find<LuckWheelBox>();
            wheel.OnPlay();
            Assert.True(run.RunUntil(() => Field<LuckWheelBox.LuckWheelState>(wheel, "_currentWheelState") == LuckWheelBox.LuckWheelState.ShowReward, 900));
            var prize = Field<Add5RouletteConfigItem>(wheel, "_currentAwardItem");
            Assert.Equal(CommonConfig.add5RouletteNewAward, prize.ID); // a first spin's prize: 5 moves
            wheel.OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current.level.moves == 5 && Find<AddFiveStep>() == null, 300));
        }
    }

    // The map's quest entry: once the quest panel has shown the new quests, none done, it is
    // dark; with the quests done, the next map lights it.
    [Fact]
    public void TheQuestEntryLightsWithQuestsDone() => Isolated.Run(GetType(), nameof(QuestNotice), Won1());

    public static void QuestNotice(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            Assert.True(run.RunUntil(() => !SideBar.instance.IsAnimation));
            Tab<UIQuest>().OnClick();
            Assert.False(Find<UIQuestEntry>().notice.activeSelf);
            foreach (var q in run.Game.User.Quest.showingItems.Where(q => q != null)) q.completed = true;
            var map = MapController.current;
            run.Game.GotoMapScene();
            Assert.True(run.RunUntil(() => MapController.current != null && MapController.current != map, 1000));
            ToMap(run);
            Assert.True(Find<UIQuestEntry>().notice.activeSelf);
        }
    }
}
