using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The board as LevelController joins it (InitLevelData: LevelModel from the level's config and seed,
/// InitEngine: Engine on it) in the running level scene. Level 4 (levels.sample.json) has a preset
/// board offering, by one swap each: a plain 3 (row 1), a 4 (row 4), a 5 (row 1) and an L (rows 4-6);
/// level 5's preset board has no move at all, level 6's (3x3, no colour three times) none that a shuffle can give.
/// </summary>
public class BoardTests
{
    static LevelController Lc => LevelController.Current;
    static GridModel Grid => LevelController.Current.level.currentGrid;
    static CellModel At(int row, int col) => Grid.GetCellAt(row, col);

    static IEnumerable<CellModel> Cells()
    {
        var r = Grid.activeRange;
        for (int row = r.minRow; row <= r.maxRow; row++)
            for (int col = r.minCol; col <= r.maxCol; col++)
                yield return Grid.GetCellAt(row, col);
    }

    /// <summary>Each piece's view stands on its cell (x = col, y = row in the board's space).</summary>
    static void ViewsInPlace() => Assert.All(Cells(), c =>
    {
        Vector3 v = Lc.currGridView.GetElement(c.element).transform.localPosition;
        Assert.Equal(new Vector2(c.col, c.row), new Vector2(v.x, v.y));
    });

    /// <summary>First start (Guest: level 1), then GameManager.GotoLevelScene(level), until its LevelController
    /// holds the LevelModel (and, when ready, until the board takes touches).</summary>
    static GameRun Enter(int level, bool ready = true)
    {
        var run = new GameRun(GameRun.NewFolder()).Launch();
        MainLoopTests.ClickGuest(run);
        Assert.True(run.RunUntil(() => Lc != null && Lc.level != null && (Lc.IsShowTutor || Lc.IsOperatable()), 1500));
        var first = Lc;
        GameManager.Instance.GotoLevelScene(level);
        Assert.True(run.RunUntil(() => Lc != null && Lc != first && Lc.level != null, 1500));
        Assert.Equal(level, Lc.levelLog.level);
        Assert.True(!ready || run.RunUntil(() => Lc.IsOperatable(), 1500));
        return run;
    }

    // A swap making a plain 3 (row 1, cols 6-8): the three go, the pieces above fall, the board is
    // full again with new pieces, one move is spent and the score rises.
    [Fact]
    public void AMatchingSwapEliminatesFallsAndRefills() => Isolated.Run(GetType(), nameof(MatchingSwap));

    public static void MatchingSwap()
    {
        using (var run = Enter(4))
        {
            int moves = Lc.level.moves, score = LevelTopBar.Current.Score;
            var before = Cells().Select(c => c.element).ToList();
            var matched = new[] { At(1, 6).element, At(1, 7).element, At(2, 8).element };
            ElementModel above = At(2, 6).element;
            MainLoopTests.Swap(At(1, 8), At(2, 8));
            Assert.True(run.RunUntil(() => At(1, 6).element == above, 300)); // fell one row
            Assert.True(run.RunUntil(() => Engine.Instance.isStable && Lc.IsOperatable(), 900));
            Assert.Equal(moves - 1, Lc.level.moves);
            Assert.True(LevelTopBar.Current.Score > score);
            var now = Cells().Select(c => c.element).ToList();
            Assert.All(now, e => Assert.NotNull(e));
            Assert.Empty(matched.Intersect(now));
            var born = now.Except(before).ToList();
            Assert.True(born.Count >= 3);
            ViewsInPlace();
        }
    }

    // A swap making no match plays there and back: no move spent, each piece and its view back in place.
    [Fact]
    public void ASwapWithoutAMatchIsSwappedBack() => Isolated.Run(GetType(), nameof(NoMatchSwap));

    public static void NoMatchSwap()
    {
        using (var run = Enter(4))
        {
            CellModel a = At(7, 7), b = At(7, 8);
            Assert.Null(Engine.Instance.TrySwapping(a, b));
            ElementModel ea = a.element, eb = b.element;
            int moves = Lc.level.moves, score = LevelTopBar.Current.Score;
            MainLoopTests.Swap(a, b);
            Assert.True(run.RunUntil(() => Lc.currGridView.GetElement(ea).transform.localPosition.x == b.col, 60)); // there
            Assert.True(run.RunUntil(() => Lc.IsOperatable(), 300));
            Assert.Same(ea, a.element);
            Assert.Same(eb, b.element);
            ViewsInPlace();
            Assert.Equal(moves, Lc.level.moves);
            Assert.Equal(score, LevelTopBar.Current.Score);
        }
    }

    // The forms the engine finds for a swap (Engine.TrySwapping through Matcher, board left as it
    // was): a run of 3 is plain, 4 makes a striped piece across the run, 5 a colour bomb, an L of
    // two runs of 3 a square bomb, each formed on the swapped-in cell.
    [Fact]
    public void TheEngineRecognisesTheMatchForms() => Isolated.Run(GetType(), nameof(MatchForms));

    public static void MatchForms()
    {
        using (Enter(4))
        {
            var before = Cells().Select(c => c.element).ToList();
            // the swap's one match: its size, and the piece it forms (null for a plain match) on the swapped-in cell (row, col)
            ElementModel Form(int r1, int c1, int r2, int c2, int cells, int row, int col)
            {
                SwapablePair pair = Engine.Instance.TrySwapping(At(r1, c1), At(r2, c2));
                Assert.Null(pair.passiveMatchInfo);
                Assert.Equal(cells, pair.activeMatchInfo.matchCells.Count);
                Assert.Contains(At(row, col), pair.activeMatchInfo.matchCells);
                ElementModel complex = pair.activeMatchInfo.complex;
                if (complex != null) Assert.Equal(new GridPosition(row, col), complex.position);
                return complex;
            }
            Assert.Null(Form(1, 8, 2, 8, 3, 1, 8));
            ElementModel striped = Form(4, 7, 5, 7, 4, 4, 7);
            Assert.True(striped.isVerticalBomb);
            Assert.Equal(ElementColor.Blue, striped.color);
            Assert.True(Form(1, 2, 2, 2, 5, 1, 2).isColorBomb);
            ElementModel square = Form(6, 2, 6, 3, 5, 6, 2);
            Assert.True(square.isSquareBomb);
            Assert.Equal(ElementColor.Green, square.color);
            Assert.Equal(before, Cells().Select(c => c.element));
        }
    }

    // By touches: the 4 (row 4) leaves a striped piece where it formed, then the 5 (row 1) a colour
    // bomb; the matched pieces go.
    [Fact]
    public void FourAndFiveMatchesMakeTheirSpecials() => Isolated.Run(GetType(), nameof(Specials));

    public static void Specials()
    {
        using (var run = Enter(4))
        {
            var four = new[] { At(4, 5).element, At(4, 6).element, At(4, 8).element, At(5, 7).element };
            MainLoopTests.Swap(At(4, 7), At(5, 7));
            Assert.True(run.RunUntil(() => At(4, 7).element != null && At(4, 7).element.isStripedBomb, 300));
            Assert.Equal(ElementColor.Blue, At(4, 7).element.color);
            Assert.True(run.RunUntil(() => Engine.Instance.isStable && Lc.IsOperatable(), 900));
            Assert.Empty(four.Intersect(Cells().Select(c => c.element)));

            var five = new[] { At(1, 0).element, At(1, 1).element, At(1, 3).element, At(1, 4).element, At(2, 2).element };
            MainLoopTests.Swap(At(1, 2), At(2, 2));
            Assert.True(run.RunUntil(() => At(1, 2).element != null && At(1, 2).element.isColorBomb, 300));
            Assert.True(run.RunUntil(() => Engine.Instance.isStable && Lc.IsOperatable(), 900));
            Assert.Empty(five.Intersect(Cells().Select(c => c.element)));
            Assert.Equal(18, Lc.level.moves);
        }
    }

    // Level 5 starts with no move: the game shuffles the same pieces into a board with a move and
    // no match, without spending a move.
    [Fact]
    public void ABoardWithNoMoveIsShuffled() => Isolated.Run(GetType(), nameof(Shuffled));

    public static void Shuffled()
    {
        using (var run = Enter(5, ready: false))
        {
            Assert.True(run.RunUntil(() => Engine.Instance != null && Engine.Instance.grid != null, 300));
            var before = Cells().Select(c => c.element).ToList();
            Assert.Null(Engine.Instance.GetAllSwapablePairs(Grid.activeRange));
            Assert.True(run.RunUntil(() => Lc.levelLog.shuffleCount == 1 && Lc.IsOperatable(), 1500));
            var now = Cells().Select(c => c.element).ToList();
            Assert.True(new HashSet<ElementModel>(before).SetEquals(now));
            Assert.NotEqual(before, now);
            Assert.NotNull(Engine.Instance.GetAllSwapablePairs(Grid.activeRange));
            Assert.Null(new Matcher().GetCollapseMatchInfos(Grid, Grid.activeRange));
            ViewsInPlace();
            Assert.Equal(20, Lc.level.moves);
            Assert.Null(UnityEngine.Object.FindObjectOfType<LevelFail>());
        }
    }

    // Level 6 (3x3, no colour three times): no deal gives a move, so the level is failed at once:
    // the fail counted for the level and the fail box shown.
    [Fact]
    public void ABoardNoShuffleCanSaveFails() => Isolated.Run(GetType(), nameof(Unshufflable));

    public static void Unshufflable()
    {
        using (var run = Enter(6, ready: false))
        {
            Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelFail>() != null, 1500));
            Assert.Equal(0, Lc.levelLog.shuffleCount);
            Assert.Equal(20, Lc.level.moves);
            Assert.Equal(1, GameManager.Instance.User.GetLevelStatus(6).ContinuityFailedCountTotal());
        }
    }
}
