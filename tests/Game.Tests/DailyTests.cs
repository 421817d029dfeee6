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

    // J50: the daily bonus panel, once it has claimed today, offers to double it by a video; with no
    // ad ready the panel grants today's award again at once (as the code means) and closes.
    [Fact]
    public void TheDailyBonusVideoWithNoAdGrantsTheAwardAndCloses()
    {
        string url = GameServer.Start(ServicesTests.FreePort()), folder = GameRun.NewFolder();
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

    // J69: the map's free-gift entry opens the gift box; with no ad ready no gift was prepared, so its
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
        }
    }
}
