using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class MainLoopTests
{
    internal static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A touch as the player makes it: press on cell a, drag to cell b, release, through the
    /// board's TouchSimulator (EngineHost's mouse), one frame each.</summary>
    internal static void Swap(CellModel a, CellModel b)
    {
        EngineHost.SetMouse(CellScreen(a.row, a.col), true); EngineHost.Step();
        EngineHost.SetMouse(CellScreen(b.row, b.col), true); EngineHost.Step();
        EngineHost.SetMouse(CellScreen(b.row, b.col), false); EngineHost.Step();
    }

    // Grid.TouchPointToGridPos inverted: the point in the touch box's space, then to the screen.
    internal static Vector3 CellScreen(int row, int col)
    {
        var lc = LevelController.Current;
        Transform toucher = Find<QuabeRex.TouchSimulator>().transform;
        Vector3 off = (toucher.position - lc.currGridView.transform.position) / lc.boardScale;
        return Camera.main.WorldToScreenPoint(toucher.TransformPoint(new Vector3(col - off.x, row - off.y, 0)));
    }

    /// <summary>Plays the level until moves run out or it is won: each move is a swap the board offers
    /// (Engine.GetAllSwapablePairs), toward the targets' colour when winning, away from it (and from
    /// the obstacles) when losing. A tutorial step is tapped away as the player would. It ends when the
    /// level is won by its targets or otherwise (a race level's lemons all collected).</summary>
    internal static void Play(GameRun run, bool win)
    {
        for (int n = 0; n < 60; n++)
        {
            Assert.True(run.RunUntil(() => LevelController.Current.level.moves == 0 || LevelController.Current.level.isComplete || LevelController.Current.isWinAnimPlaying
                || LevelController.Current.IsShowTutor || LevelController.Current.IsOperatable(), 900));
            var lc = LevelController.Current;
            if (lc.level.moves == 0 || lc.level.isComplete || lc.isWinAnimPlaying) return;
            var targets = lc.level.targets; // the top bar shows an open element target's real count (a piece counts once)
            Assert.All(targets.Where(t => t.type == ItemType.Element && !t.isDynamic && !t.isComplete), t => Assert.Equal(t.GetRemainNum(), LevelTopBar.Current.GetRequireObj(targets.IndexOf(t)).GetComponent<Require>().num));
            if (lc.IsShowTutor)
            {
                run.RunUntil(() => false, 30);
                foreach (var t in UnityEngine.Object.FindObjectsOfType<tutoBtn>()) EventTriggerListener.Get(t.gameObject).onClick?.Invoke(t.gameObject);
                run.RunUntil(() => false, 30);
                continue;
            }
            var grid = lc.level.currentGrid;
            var want = lc.level.targets.Where(t => !t.isComplete).Select(t => t.color).ToList();
            var obstacles = grid.activeRange;
            var obst = Enumerable.Range(obstacles.minRow, obstacles.rowSpan).SelectMany(r => Enumerable.Range(obstacles.minCol, obstacles.colSpan).Select(c => grid.GetCellAt(r, c)))
                .Where(c => c != null && c.obstacle != null).ToList();
            Func<SwapablePair, int> hits = p => (want.Contains(p.activeCell.element.color) ? 1 : 0) + (want.Contains(p.passiveCell.element.color) ? 1 : 0);
            Func<SwapablePair, int> dist = p => obst.Count == 0 ? 0 : obst.Min(o => Math.Min(Math.Abs(o.row - p.activeCell.row) + Math.Abs(o.col - p.activeCell.col), Math.Abs(o.row - p.passiveCell.row) + Math.Abs(o.col - p.passiveCell.col)));
            var pairs = Engine.Instance.GetAllSwapablePairs(grid.activeRange);
            var pick = win ? pairs.OrderByDescending(hits).ThenByDescending(p => p.weight).First()
                           : pairs.OrderBy(hits).ThenByDescending(dist).First();
            int moves = lc.level.moves;
            Swap(pick.activeCell, pick.passiveCell);
            Assert.True(run.RunUntil(() => LevelController.Current.level.moves == moves - 1, 30)); // the touch made the swap
        }
    }

    internal static string Saved(string folder)
    {
        string key = (string)typeof(GameManager).GetField("mtcryKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetRawConstantValue();
        return MTXxtea.MTXXTea.DecryptToString(File.ReadAllBytes(Path.Combine(folder, "user.db")), key);
    }

    internal static void ClickGuest(GameRun run)
    {
        Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Any(b => b.button == "guest")));
        var launcher = Find<Launcher>();
        EventTriggerListener.Get(launcher.guestButton).onClick(launcher.guestButton);
    }

    internal static void ToMap(GameRun run)
    {
        Assert.True(run.RunUntil(() => MapController.current != null, 1000));
        Assert.True(run.RunUntil(() => MapController.current.IsOperable(true, true), 600));
    }

    // A new player: Guest goes straight into level 1 (CurrMaxLevel 0), winning it shows LevelSucc,
    // Next goes to the map with level 1 passed and saved.
    [Fact]
    public void FirstLevelIsWonAndSaved() => Isolated.Run(GetType(), nameof(FirstLevelWon), GameRun.NewFolder());

    public static void FirstLevelWon(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Assert.Equal(1, GameManager.Instance.currLevel);
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Find<LevelSucc>() != null, 3000));
            Assert.Equal(1, GameManager.Instance.User.CurrMaxLevel);
            Find<LevelSucc>().OnNext();
            ToMap(run);
            run.RunUntil(() => false, 60);
            Assert.Contains("\"highestLevel\":1", Saved(folder));
        }
    }

    // A player with level 1 passed: Guest goes to the map; level 1's button opens its start box,
    // Play spends a life and starts it; won, the map again; level 3 (locked) is refused at its box.
    [Fact]
    public void ReturningPlayerPlaysFromTheMap()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(GetType(), nameof(FirstLevelWon), folder);
        Isolated.Run(GetType(), nameof(FromTheMap), folder);
    }

    public static void FromTheMap(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            var user = GameManager.Instance.User;
            Assert.Equal(1, user.CurrMaxLevel);

            // locked level: the box opens (MapController.StartLevel, as an auto popup would), Play only closes it
            MapController.current.StartLevel(3);
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == 3));
            int lives = user.EnergyStatus.Energy;
            Find<LevelStart>().OnPlay();
            run.RunUntil(() => false, 60);
            Assert.Null(Find<LevelStart>());
            Assert.Equal(lives, user.EnergyStatus.Energy);
            Assert.NotNull(MapController.current);
            Assert.False(UnityEngine.Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 3).ClickAble);

            UnityEngine.Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 1).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == 1));
            Find<LevelStart>().OnPlay();
            Assert.Equal(lives - 1, user.EnergyStatus.Energy);
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Find<LevelSucc>() != null, 3000));
            Find<LevelSucc>().OnNext();
            ToMap(run);
        }
    }

    // Out of moves: the +5 moves box, closed, gives the fail box; the life spent at Play stays spent.
    [Fact]
    public void OutOfMovesOffersFiveMovesThenFails()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(GetType(), nameof(FirstLevelWon), folder);
        Isolated.Run(GetType(), nameof(Lose), folder);
    }

    public static void Lose(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            var user = GameManager.Instance.User;
            UnityEngine.Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 2).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == 2));
            int lives = user.EnergyStatus.Energy;
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => LevelController.Current != null && LevelController.Current.level != null, 1000));
            Play(run, win: false);
            Assert.True(run.RunUntil(() => Find<AddFiveStep>() != null, 3000));
            Find<AddFiveStep>().OnClose();
            Assert.True(run.RunUntil(() => Find<LevelFail>() != null, 600));
            Find<LevelFail>().OnClose();
            ToMap(run);
            Assert.Equal(lives - 1, user.EnergyStatus.Energy);
            Assert.Equal(1, user.CurrMaxLevel);
        }
    }
}
