using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using static MainLoopTests;

// The level's jobs beyond the main path: boosters, +5 moves, replay, start boosters, lives, quit,
// settings, tutorial. Each starts from a player with level 1 won (MainLoopTests.FirstLevelWon).
public class LevelJobsTests
{
    static string Won1()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder);
        return folder;
    }

    static LevelController Lc => LevelController.Current;

    static void Tap(CellModel c)
    {
        EngineHost.SetMouse(CellScreen(c.row, c.col), true); EngineHost.Step();
        EngineHost.SetMouse(CellScreen(c.row, c.col), false); EngineHost.Step();
    }

    // What is on each cell (element and obstacle with its hp): a booster changes it.
    static System.Collections.Generic.List<(ElementModel, ObstacleModel, int)> Board()
    {
        var g = Lc.level.currentGrid; var r = g.activeRange;
        return Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x)))
            .Where(c => c != null).Select(c => (c.element, c.obstacle, c.obstacle?.hp ?? 0)).ToList();
    }

    // The buy box's first (cheapest) offer, once the box is shown.
    static void Buy(GameRun run)
    {
        Assert.True(run.RunUntil(() => Find<PropBuyBox>() != null));
        run.RunUntil(() => false, 30);
        Find<PropBuyBox>().items[0].OnBuy();
    }

    static void Escape()
    {
        EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step();
        EngineHost.SetKey(KeyCode.Escape, false); EngineHost.Step();
    }

    static void OpenStartBox(GameRun run, int id)
    {
        ClickGuest(run);
        ToMap(run);
        Object.FindObjectsOfType<LevelButton>().First(b => b.Level == id).OnClick();
        Assert.True(run.RunUntil(() => Find<LevelStart>() != null && LevelStart.LevelId == id));
    }

    static void ToLevel(GameRun run, int id)
    {
        OpenStartBox(run, id);
        Find<LevelStart>().OnPlay();
        Ready(run);
    }

    // The level is built and takes input; a tutorial that shows meanwhile is tapped through as the player would.
    static void Ready(GameRun run)
    {
        Assert.True(run.RunUntil(() => Lc != null && Lc.level != null && Lc.IsOperatable(), 1500));
        run.RunUntil(() => false, 90);
        if (TutorManager.isTutorAct()) TapTutorial(run);
    }

    static void TapTutorial(GameRun run)
    {
        var tap = Object.FindObjectsOfType<tutoBtn>();
        Assert.NotEmpty(tap);
        foreach (var t in tap) EventTriggerListener.Get(t.gameObject).onClick?.Invoke(t.gameObject);
        Assert.True(run.RunUntil(() => !TutorManager.isTutorAct() && Lc.IsOperatable(), 600));
    }

    static void Lose(GameRun run)
    {
        Play(run, win: false);
        Assert.True(run.RunUntil(() => Find<AddFiveStep>() != null, 3000));
    }

    // Each booster button, then a tap on a cell, uses the booster (the count drops, the
    // board plays a round); with none left the button opens the buy box: diamonds buy 3, too few
    // diamonds open the diamond shop instead.
    [Fact]
    public void BoostersAreUsedAndBought() => Isolated.Run(GetType(), nameof(Boosters), Won1());

    public static void Boosters(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ToLevel(run, 2);
            var user = GameManager.Instance.User;
            LevelBottomBarItem Item(PropsType t) => LevelBottomBar.Current.GetItem(t).GetComponent<LevelBottomBarItem>();
            foreach (var type in new[] { PropsType.Spoon, PropsType.Cross, PropsType.ColorBomb })
            {
                Assert.Equal(1, user.GetProp(type));
                var before = Board();
                Item(type).OnCliked();
                Tap(Lc.level.currentGrid.GetActiveCenterCell());
                Assert.Equal(0, user.GetProp(type));
                Assert.True(run.RunUntil(() => Lc.IsOperatable() && !Board().SequenceEqual(before), 1500), type.ToString());
            }
            Assert.Equal(100, user.Cash);
            Item(PropsType.Spoon).OnCliked();
            Buy(run);
            Assert.Equal(3, user.GetProp(PropsType.Spoon));
            Assert.Equal(10, user.Cash);
            Assert.True(run.RunUntil(() => Find<PropBuyPromptBox>() != null));
            Find<PropBuyPromptBox>().OnOK();
            Assert.True(run.RunUntil(() => Find<PropBuyPromptBox>() == null && Lc.IsOperatable()));
            Item(PropsType.Cross).OnCliked();
            Buy(run);
            Assert.True(run.RunUntil(() => Find<DiamondShopBox>() != null));
            Assert.Equal(0, user.GetProp(PropsType.Cross));
            Assert.Equal(10, user.Cash);
        }
    }

    // In level 7 (the red-green charge, full at 3) the Cross booster clears 10 red and green
    // pieces; each counts (its view still on the board when the engine counts it), so the meter
    // fills and fires a colour bomb at the round's end.
    [Fact]
    public void PiecesClearedByABoosterChargeTheRedGreenMeter() => Isolated.Run(GetType(), nameof(RedGreenCross), Won1());

    public static void RedGreenCross(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            GameManager.Instance.GotoLevelScene(7);
            Ready(run);
            LevelBottomBar.Current.GetItem(PropsType.Cross).GetComponent<LevelBottomBarItem>().OnCliked();
            Tap(Lc.level.currentGrid.GetActiveCenterCell());
            Assert.True(run.RunUntil(() => Board().Any(b => b.Item1 != null && b.Item1.type == ElementType.Bomb && b.Item1.subType == 4), 900));
        }
    }

    // Out of moves, +5 moves for 90 diamonds gives 5 moves and play goes on; the second time
    // costs 150, more than is left, and the diamond shop opens.
    [Fact]
    public void FiveMovesAreBoughtWithDiamonds() => Isolated.Run(GetType(), nameof(FiveMoves), Won1());

    public static void FiveMoves(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ToLevel(run, 2);
            var user = GameManager.Instance.User;
            Lose(run);
            Find<AddFiveStep>().OnAdd5Moves();
            Assert.Equal(5, Lc.level.moves);
            Assert.Equal(10, user.Cash);
            Assert.True(run.RunUntil(() => Find<AddFiveStep>() == null, 600));
            Lose(run);
            Find<AddFiveStep>().OnAdd5Moves();
            Assert.True(run.RunUntil(() => Find<DiamondShopBox>() != null));
            Assert.Equal(0, Lc.level.moves);
            Assert.Equal(10, user.Cash);
        }
    }

    // Level 2 played to its end from the map, each move the swap toward the targets
    // (MainLoopTests.Play): the board settles after every move (a piece whose side-shake was cut
    // short by its fall kept the shift, stalled its diagonal fall and froze the board at 6 moves left).
    [Fact]
    public void LevelIsPlayedToItsEnd() => Isolated.Run(GetType(), nameof(ToTheEnd), Won1());

    public static void ToTheEnd(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ToLevel(run, 2);
            Play(run, win: true);
            Assert.True(run.RunUntil(() => Find<LevelSucc>() != null || Find<AddFiveStep>() != null, 3000));
        }
    }

    // The fail box's replay spends a life and loads the level afresh.
    [Fact]
    public void FailedLevelIsReplayed() => Isolated.Run(GetType(), nameof(Replay), Won1());

    public static void Replay(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ToLevel(run, 2);
            var user = GameManager.Instance.User;
            int lives = user.EnergyStatus.Energy;
            var first = Lc;
            Lose(run);
            Find<AddFiveStep>().OnClose();
            Assert.True(run.RunUntil(() => Find<LevelFail>() != null, 600));
            Find<LevelFail>().OnReplay();
            Assert.Equal(lives - 1, user.EnergyStatus.Energy);
            Assert.True(run.RunUntil(() => Lc != null && Lc != first && Lc.level != null && Lc.IsOperatable(), 1500));
            Assert.Equal(2, GameManager.Instance.currLevel);
            Assert.Equal(25, Lc.level.moves);
        }
    }

    // A start booster picked on the start box is spent and lands on the board as a striped
    // piece; back at the start box with none left, it opens the buy box: diamonds buy 3 (the sheet's
    // cheapest start-booster row, 60).
    [Fact]
    public void StartBoosterIsPlacedOnTheBoard() => Isolated.Run(GetType(), nameof(StartBooster), Won1());

    public static void StartBooster(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            OpenStartBox(run, 2);
            var user = GameManager.Instance.User;
            run.RunUntil(() => false, 30); // the box lists its boosters
            Assert.Equal(1, user.GetStartProp(StartPropType.Stripe));
            Find<LevelStart>().props[0].GetComponent<Prop>().OnClick();
            Assert.Equal(1, GameManager.Instance.SelectedStartPropDict[StartPropType.Stripe]);
            Find<LevelStart>().OnPlay();
            Ready(run);
            Assert.Equal(0, user.GetStartProp(StartPropType.Stripe));
            var g = Lc.level.currentGrid; var r = g.activeRange;
            Assert.Single(Enumerable.Range(r.minRow, r.rowSpan).SelectMany(y => Enumerable.Range(r.minCol, r.colSpan).Select(x => g.GetCellAt(y, x)))
                .Where(c => c?.element != null && c.element.type == ElementType.Bomb && (c.element.subType == 1 || c.element.subType == 2)));
            EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step();
            EngineHost.SetKey(KeyCode.Escape, false); EngineHost.Step();
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() != null));
            Find<QuitConfirm>().OnQuitClick();
            ToMap(run);
            Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 2).OnClick();
            Assert.True(run.RunUntil(() => Find<LevelStart>() != null));
            run.RunUntil(() => false, 30);
            Find<LevelStart>().props[0].GetComponent<Prop>().OnClick();
            Buy(run);
            Assert.Equal((3, 40), (user.GetStartProp(StartPropType.Stripe), user.Cash));
        }
    }

    // With no lives Play opens the lives box instead of the level; a recovery interval
    // later (the clock the game reads: now minus the last recovery) the engine's frames give one
    // back; the box's buy fills them for diamonds.
    [Fact]
    public void NoLivesOpensTheLivesBoxAndLivesRecover() => Isolated.Run(GetType(), nameof(Lives), Won1());

    public static void Lives(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            OpenStartBox(run, 2);
            var energy = GameManager.Instance.User.EnergyStatus;
            energy.ReduceEnergy(energy.Energy);
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => Find<EnergyBox>() != null));
            Assert.Null(Lc);
            Assert.Equal(0, energy.Energy);
            run.RunUntil(() => false, 60);
            Assert.Equal(0, energy.Energy);
            energy.LastEnergyTime -= energy.MaxEnergyTime;
            Assert.True(run.RunUntil(() => energy.Energy == 1, 60));
            Find<EnergyBox>().OnBuy(); // the rest for 90 diamonds
            Assert.Equal(energy.MaxEnergy, energy.Energy);
            Assert.Equal(10, GameManager.Instance.User.Cash);
        }
    }

    // Back from the background, the settings bar's exit and Escape in a level ask to quit; quitting goes to the map with the life spent and nothing passed; its replay ends quit.
    [Fact]
    public void LevelIsQuit() => Isolated.Run(GetType(), nameof(Quit), Won1());

    public static void Quit(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            var user = GameManager.Instance.User;
            ToLevel(run, 2);
            int lives = user.EnergyStatus.Energy;
            EngineHost.ApplicationPause(true); EngineHost.ApplicationPause(false); // back from the background
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() != null));
            Find<QuitConfirm>().OnContinueClick();
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() == null));
            var bar = SettingsBar.Current; // the level's gear opens its settings bar, whose exit closes it and asks to quit
            bar.OnBtSettingClick();
            Assert.True(run.RunUntil(() => !bar.IsAnimation && bar.bg.activeSelf));
            bar.OnBtExitClick();
            Assert.True(run.RunUntil(() => !bar.IsAnimation && !bar.bg.activeSelf && Find<QuitConfirm>() != null));
            Find<QuitConfirm>().OnContinueClick();
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() == null));
            Escape();
            Assert.True(run.RunUntil(() => Find<QuitConfirm>() != null));
            Find<QuitConfirm>().OnQuitClick();
            ToMap(run);
            Assert.Equal(lives, user.EnergyStatus.Energy);
            Assert.Equal(1, user.CurrMaxLevel);
            UnityEngine.SceneManagement.SceneManager.LoadScene("ReplayScene"); // The quit game's replay ends quit
            Assert.True(run.RunUntil(() => ReplayScene.Instance != null, 10));
            ReplayScene.Instance.StartGameReplay(2, 0);
            var state = GameObject.Find("stateText").GetComponent<UnityEngine.UI.Text>();
            Assert.True(run.RunUntil(() => state.text == "放弃游戏!", 300), state.text);
        }
    }

    // The map's settings bar turns sound and music off: saved in the user, the music stops and
    // no effect plays.
    [Fact]
    public void TheSettingsBarTurnsSoundOffAndCloses() => Isolated.Run(GetType(), nameof(Settings), Won1());

    public static void Settings(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            ClickGuest(run);
            ToMap(run);
            var sound = SoundManager.Instance;
            var bar = SettingsBar.Current;
            bar.OnBtSettingClick();
            Assert.True(run.RunUntil(() => !bar.IsAnimation)); // the bar's opening clip has ended
            Assert.Contains(sound.GetComponents<AudioSource>(), s => s.isPlaying && s.loop);
            bar.OnSound();
            bar.OnMusic();
            var user = GameManager.Instance.User;
            Assert.False(user.SoundEnabled);
            Assert.False(user.MusicEnabled);
            run.RunUntil(() => false, 60);
            Assert.DoesNotContain(sound.GetComponents<AudioSource>(), s => s.isPlaying);
            bar.OnBtSettingClick(); // closing the bar plays its click sound, now silent
            Assert.DoesNotContain(sound.GetComponents<AudioSource>(), s => s.isPlaying);
            Assert.Contains("\"soundEnabled\":false", Saved(folder));
            Assert.Contains("\"musicEnabled\":false", Saved(folder));
            // Escape and a tap outside close the open bar (the map stays); its exit goes to the launcher.
            foreach (System.Action close in new System.Action[] { Escape, bar.OnTouchOverlay, bar.OnBtExitClick })
            {
                Assert.True(run.RunUntil(() => !bar.IsAnimation));
                bar.OnBtSettingClick();
                Assert.True(run.RunUntil(() => !bar.IsAnimation && bar.bg.activeSelf));
                close();
                Assert.False(bar.bg.activeSelf);
            }
            Assert.True(run.RunUntil(() => Find<Launcher>() != null));
        }
    }

    // TutoConf row 1 (actLv 1: the game shows it in the level after actLv, to a player whose
    // highest level is actLv) shows on level 2; a tap ends it, and the user has it passed.
    [Fact]
    public void TutorialIsShownAndTappedThrough() => Isolated.Run(GetType(), nameof(Tutorial), Won1());

    public static void Tutorial(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            OpenStartBox(run, 2);
            Find<LevelStart>().OnPlay();
            Assert.True(run.RunUntil(() => Lc != null && Lc.level != null && TutorManager.isTutorAct(), 1500));
            Assert.False(GameManager.Instance.User.IsTutorPassed(1));
            run.RunUntil(() => false, 30);
            TapTutorial(run);
            Assert.True(GameManager.Instance.User.IsTutorPassed(1));
        }
    }
}
