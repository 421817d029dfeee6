using Example;
using System.Collections.Generic;
using System.Linq;
using LevelEditor;
using QuabeRex.Utils;
using Servers;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Xunit;
using EditOp = LevelEditor.OperationType;

public class DevToolsTests
{
    static string Cell(LevelEditorController c, int r, int col) { var v = c.grid.GetCell(r, col); return v == null ? null : MTJSON.Serialize(v.Serialize(null, false)); }
    const string Red = "{\"element\":{\"type\":1,\"color\":1}}", Blue = "{\"element\":{\"type\":1,\"color\":2}}", Empty = "{}";

    // Picks the operation (null: the one going on) and common palette item i (0 a red piece, 1 disabled, 2 generator; -1 none) and brushes it over the given cells of row r.
    static void Brush(GameRun run, LevelEditorController c, Button mode, int item, int r, params int[] cols)
    {
        var ops = OperationManager.Current;
        if (mode != null) { ops.OnOperationButtonClick(mode); EngineHost.RunFrames(1); }
        if (item >= 0) { c.mainUI.commonDrawItems.GetChild(item).GetComponent<Button>().onClick.Invoke(); EngineHost.RunFrames(1); }
        ops.OnBrushStart(r, cols[0]);
        foreach (int col in cols) ops.OnBrushing(r, col, r, col, col == cols[0] ? Direction.None : Direction.Right, false);
        ops.OnBrushEnd(r, cols[cols.Length - 1]); EngineHost.RunFrames(2);
    }

    // Taps item i of the full palette (0-5 the pieces, red to brown), which the common palette puts first and selects.
    static void Pick(LevelEditorController c, int item)
    {
        c.mainUI.OnButtonAllDrawItemsClick();
        c.mainUI.allDrawItems.GetChild(item).GetComponent<Button>().onClick.Invoke(); EngineHost.RunFrames(1);
    }

    // Editor: draw (a red piece; a blue one from the full palette), copy and delete change the cells;
    // undo and redo walk them back and forth.
    [Fact]
    public void EditorPaintsAndUndoesAndRedoes() => Isolated.Run(GetType(), nameof(Paint));

    public static void Paint()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run); var ops = OperationManager.Current;
            Assert.Equal(1, LevelEditorController.levelModel.id);
            Brush(run, c, ops.buttonDraw, 0, 0, 0, 1, 2);
            Pick(c, 1); Brush(run, c, null, -1, 0, 3);
            Assert.Equal(new[] { Red, Red, Red, Blue }, new[] { Cell(c, 0, 0), Cell(c, 0, 1), Cell(c, 0, 2), Cell(c, 0, 3) });
            Brush(run, c, ops.buttonCopy, -1, 0, 0);
            Brush(run, c, null, -1, 1, 1);
            Assert.Equal(Red, Cell(c, 1, 1));
            Brush(run, c, ops.buttonDelete, -1, 0, 0);
            Assert.Equal(Empty, Cell(c, 0, 0));
            ops.DoOperation(EditOp.Undo); EngineHost.RunFrames(1);
            Assert.Equal(Red, Cell(c, 0, 0));
            ops.DoOperation(EditOp.Undo); EngineHost.RunFrames(1);
            Assert.Equal(Empty, Cell(c, 1, 1));
            ops.DoOperation(EditOp.Redo); ops.DoOperation(EditOp.Redo); EngineHost.RunFrames(1);
            Assert.Equal(new[] { Red, Empty }, new[] { Cell(c, 1, 1), Cell(c, 0, 0) });
        }
    }

    // Editor: moves, targets and stars set and cells painted are saved to the level's file
    // and come back when the level is reopened; the saved level passes validation. The target is
    // chosen in the config panel (its slot tapped, the blue piece picked from the targets list, an amount).
    [Fact]
    public void EditorSavesAndReopensALevel() => Isolated.Run(GetType(), nameof(SaveReopen));

    static LELevelConfigPanel Config(LevelEditorController c) { c.mainUI.OnButtonConfigClick(); EngineHost.RunFrames(2); return LELevelConfigPanel.current; }
    static LELevelTarget Slot(LELevelConfigPanel config) => config.targetsView.Find("Items/Target1").GetComponent<LELevelTarget>();

    public static void SaveReopen()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run); var ops = OperationManager.Current; var lm = LevelEditorController.levelModel;
            Brush(run, c, ops.buttonDraw, 0, 0, 0, 1);
            Brush(run, c, ops.buttonDraw, 1, 3, 3);
            var config = Config(c); var slot = Slot(config);
            config.OnTargetItemClick(slot); EngineHost.RunFrames(1);
            config.allTargetsView.transform.Find("Items").GetChild(1).GetComponent<Button>().onClick.Invoke();
            slot.OnInputAmountEndEdit("30"); config.OnButtonOKClick();
            lm.SetMoves(25); lm.SetAutoStarScores(false);
            for (int s = 1; s <= 3; s++) lm.SetStarScore(s, s * 1000);
            c.Save(); EngineHost.RunFrames(2);
            Assert.Equal("Save level(1) successfully!", EditorScene.Alert);
            Assert.True(LevelEditorController.db.HasLevelData(7, 1));
            c.CloseCurrentLevel(); c.OpenLevel(1); EngineHost.RunFrames(3);
            Assert.Equal(new[] { Red, Red, "{\"enable\":false}", Empty }, new[] { Cell(c, 0, 0), Cell(c, 0, 1), Cell(c, 3, 3), Cell(c, 4, 4) });
            Assert.Equal(new[] { 25, 1000, 2000, 3000 }, new[] { lm.GetMoves(), lm.GetStarScore(1), lm.GetStarScore(2), lm.GetStarScore(3) });
            var back = Slot(Config(c));
            Assert.Equal((ItemType.Element, (int)ElementType.Jelly, ElementColor.Blue, 30), (back.type, back.subtype, back.color, back.amount));
            Assert.Equal("", LELevelModel.CanTest(lm.data, 0) ?? "");
            // A row grown below the grid and a border in it: saved twice, the border stays where
            // it was drawn and reopens one row up, where the saved grid starts.
            var g = lm.grid; g.AddGrid(-1, 0, g.rowSpan + 1, g.colSpan); g.AddCellBorder(-2, 1);
            c.Save(); EngineHost.RunFrames(2); c.Save(); EngineHost.RunFrames(2);
            Assert.True(g.HasCellBorder(-2, 1));
            c.CloseCurrentLevel(); c.OpenLevel(1); EngineHost.RunFrames(3);
            Assert.True(lm.grid.HasCellBorder(0, 1));
        }
    }

    // Editor: the levels panel lists the saved level and selects it; the config panel adds an
    // element weight row (a bomb: its subtype titled so) and a gift drop with a row, saved into the level.
    [Fact]
    public void EditorListsLevelsAndConfiguresALevel() => Isolated.Run(GetType(), nameof(Panels));

    public static void Panels()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run);
            c.Save(); EngineHost.RunFrames(2);
            c.mainUI.OnButtonLevelsClick(); EngineHost.RunFrames(3);
            var levels = LELevelsPanel.current; var row = levels.levelListContent.GetChild(0);
            Assert.Equal(("Lv. 1", true), (row.name, row.gameObject.activeSelf));
            levels.OnLevelItemClick(row.gameObject);
            Assert.Equal("1", levels.inputLevelId.text);
            var config = Config(c);
            config.OnElementWeightsButtonAddClick();
            var drops = Object.FindObjectOfType<LEGiftPackDrops>();
            drops.OnButtonAddDropClick(); drops.OnButtonAddDropItemClick();
            foreach (var weight in new[] { config.elementWeightsView.Find("Items").GetChild(0), drops.dropItems.GetChild(0) }.Select(t => t.GetComponent<LEElementWeight>()))
            {
                weight.OnDropdownTypeValueChanged(weight.dropdownType.options.FindIndex(o => o.text == "Bomb"));
                Assert.Equal("Bomb Type", weight.dropdownSubtype.transform.parent.GetComponent<Text>().text);
            }
            config.OnButtonOKClick();
            var lm = LevelEditorController.levelModel;
            Assert.Equal((1, 1), (lm.GetElementWeightCount(), lm.GetGiftPackDrops()[1].itemCount));
            // Removing the selected drop 1 (its bomb row on screen) leaves drop 2 with no rows.
            Config(c); drops.OnButtonAddDropClick();
            drops.OnButtonIdClick(drops.idItems.GetChild(0) as RectTransform); drops.OnButtonRemoveDropClick();
            LELevelConfigPanel.current.OnButtonOKClick();
            Assert.Equal(new[] { (2, 0) }, lm.GetGiftPackDrops().Select(d => (d.Key, d.Value.itemCount)));
            // A new generator whose preset queue's cycles field is left empty saves with one cycle.
            var gens = Config(c).generatorsView.GetComponent<LEGenerators>();
            gens.toggleUseOldData.isOn = false; gens.OnToggleUseOldDataValueChanged(false);
            gens.OnButtonAddGeneratorClick();
            var queue = gens.presetQueueView.Find("ToggleTitle").GetComponent<Toggle>(); queue.isOn = true; gens.OnViewToggleValueChanged(queue);
            gens.presetQueueView.Find("Content/TextCycles/InputCycles").GetComponent<InputField>().text = "";
            LELevelConfigPanel.current.OnButtonOKClick();
            Assert.Equal(1, lm.GetGenerators()[0].presetQueue.cycles);
        }
    }

    // Editor: a saved level is pushed to the level server (by its designer), deleted here,
    // pulled back and opens with the same cells.
    [Fact]
    public void EditorPushesAndPullsALevel() => Isolated.Run(GetType(), nameof(PushPull));

    public static void PushPull()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run); var ops = OperationManager.Current;
            Brush(run, c, ops.buttonDraw, 0, 2, 4, 5);
            c.Save(); EngineHost.RunFrames(2);
            c.Push(); run.RunUntil(() => EditorScene.Alert == "Push level(1) successfully!", 100);
            Assert.Equal("alice", LevelServer.Current.GetLevel(7, 1)?.User);
            // A copy of the pushed level to level 2 is pushed too.
            c.CopyLevel(7, 1, 2); EngineHost.RunFrames(1);
            c.StartCoroutine(c.PushLevel(2));
            Assert.True(run.RunUntil(() => EditorScene.Alert == "Push level(2) successfully!", 100), EditorScene.Alert);
            Assert.Equal("alice", LevelServer.Current.GetLevel(7, 2)?.User);
            c.DeleteLevel(1); EngineHost.RunFrames(2);
            LEAlertPanel.current.buttonYes.onClick.Invoke(); EngineHost.RunFrames(3);
            Assert.False(LevelEditorController.db.HasLevelData(7, 1));
            c.StartCoroutine(c.PullLevel(1));
            Assert.True(run.RunUntil(() => EditorScene.Alert == "Pull level(1) successfully!", 100), EditorScene.Alert);
            c.OpenLevel(1); EngineHost.RunFrames(3);
            Assert.Equal(new[] { Red, Red, Empty }, new[] { Cell(c, 2, 4), Cell(c, 2, 5), Cell(c, 2, 6) });
        }
    }

    // Editor: a generator without a defined id fails validation, so the test button (which
    // saves first) refuses the test with the reason; once undone, the level is tested in the game:
    // GameManager.TestLevelSeed loads the level scene with the editor's level and its moves. The
    // pieces painted (red, red, blue, red) stand on the board and the player's swap matches the reds.
    [Fact]
    public void EditorRefusesAnInvalidLevelAndTestsAValidOne() => Isolated.Run(GetType(), nameof(TestInGame));

    public static void TestInGame()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run);
            Brush(run, c, OperationManager.Current.buttonDraw, 2, 5, 5);
            c.Test(); EngineHost.RunFrames(2);
            Assert.Equal("Can not test this level, because:\n1. Undefined generator ID(0) at cell(5, 5).\n", EditorScene.Alert);
            Assert.Equal(SceneType.LevelEditorScene, run.Game.CurrSceneType);
            OperationManager.Current.DoOperation(EditOp.Undo); LevelEditorController.levelModel.SetMoves(17);
            Brush(run, c, null, 0, 0, 0, 1, 2, 3);
            Pick(c, 1); Brush(run, c, null, -1, 0, 2);
            c.Test();
            Assert.True(run.RunUntil(() => LevelController.Current != null, 300));
            Assert.Equal(SceneType.LevelScene, run.Game.CurrSceneType);
            var lc = LevelController.Current; var grid = lc.level.currentGrid;
            Assert.Same(LevelEditorController.testLevelConf, lc.conf);
            Assert.Equal((1, 17), (lc.conf.id, lc.level.moves));
            Assert.True(run.RunUntil(() => lc.IsOperatable(), 900));
            Assert.Equal(new[] { ElementColor.Red, ElementColor.Red, ElementColor.Blue, ElementColor.Red }, Enumerable.Range(0, 4).Select(col => grid.GetCellAt(0, col).element.color));
            MainLoopTests.Swap(grid.GetCellAt(0, 2), grid.GetCellAt(0, 3));
            Assert.True(run.RunUntil(() => lc.level.moves == 16 && Engine.Instance.isStable, 300));
            Assert.Equal(new ElementModel[3], Enumerable.Range(0, 3).Select(col => grid.GetCellAt(0, col).element));
            Assert.Equal(ElementColor.Blue, grid.GetCellAt(0, 3).element.color);
        }
    }

    // With the level server down, the Versions button offers the versions the sign-in listed
    // (their metadata kept locally), with the server's failure shown.
    [Fact]
    public void EditorVersionsOfflineOffersTheLocalVersions() => Isolated.Run(GetType(), nameof(VersionsOffline));

    public static void VersionsOffline()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run);
            LevelServer.Stop();
            c.ShowVersionsPanel(); EngineHost.RunFrames(5);
            Assert.StartsWith("Request version list Failed!", EditorScene.Alert);
            Assert.True(LELoginAndVersionSelect.current.versionSelectView.activeSelf);
            Assert.Equal(new[] { "7" }, LELoginAndVersionSelect.current.dropdownVersion.options.Select(o => o.text));
        }
    }

    // Opens the cheat box as the cheat button would.
    static CheatPanel OpenCheat(GameRun run)
    {
        PopupPanelManager.Current.ShowCheatBox();
        run.RunUntil(() => Object.FindObjectOfType<CheatPanel>() != null, 60); EngineHost.RunFrames(30);
        return Object.FindObjectOfType<CheatPanel>();
    }
    static void Command(CheatPanel p, string name, string input = "")
    {
        p._inputField.text = input;
        p.onButtonClick(System.Array.Find(p.GetComponentsInChildren<Button>(true), b => b.name == name).gameObject);
    }

    // Cheat panel (its authorisation stays closed; the test opens the panel): the launcher's
    // Set Group ID writes the group, the map's +1000 Cash pays, its Go to Level starts that level, where auto-run has the
    // robot play it, and Moves To 1 leaves one move.
    [Fact]
    public void CheatCommandsOfTheLauncherMapAndLevel() => Isolated.Run(GetType(), nameof(Cheat));

    public static void Cheat()
    {
        using (var run = new GameRun().Launch())
        {
            Assert.False(run.Game.IsCheat);
            Command(OpenCheat(run), "Set Group ID", "0");
            Assert.Equal(0, run.Game.ReadLocalGroupId());
            run.Game.GotoMapScene();
            Assert.True(run.RunUntil(() => MapController.current != null, 600));
            var p = OpenCheat(run); int cash = run.Game.User.Cash;
            Command(p, "+1000 Cash");
            Assert.Equal(cash + 1000, run.Game.User.Cash);
            Command(p, " Go to Level", "2");
            Assert.True(run.RunUntil(() => LevelController.Current != null, 600));
            Assert.Equal(2, run.Game.currLevel);
            // Auto-run shows the robot view, whose start (one play) has the robot play the level to its end;
            // the view then shows the play won and lists its record.
            Command(p = OpenCheat(run), "自动跑关");
            Assert.True(p.transform.Find("SimView").gameObject.activeSelf);
            p.transform.Find("SimView/Content/ToggleSingle/InputTestTimes").GetComponent<InputField>().text = "1";
            p.OnSimBtnStartClick();
            Assert.True(LevelRobot.IsTesting);
            Assert.True(run.RunUntil(() => !LevelRobot.IsTesting, 30000)); // it stops at the level's end
            Command(p = OpenCheat(run), "自动跑关");
            Assert.EndsWith("(1/1)", p.transform.Find("SimView/Content/ToggleSingle/TextLastResult").GetComponent<Text>().text);
            Assert.StartsWith("L2-", p.transform.Find("SimView/Content/TestDataScroller/Viewport/Content/Item0").GetComponentInChildren<Text>().text);
            Command(OpenCheat(run), "Moves To 1");
            Assert.Equal(1, LevelController.Current.level.moves);
        }
    }

    // Robot: StartTest plays levels 1 to 2 by itself through LevelController and Engine,
    // OnLevelEnd records each (J107: a win with the moves left), and UploadTestData sends the record to the upload server.
    [Fact]
    public void RobotPlaysLevelsAndUploadsItsRecord() => Isolated.Run(GetType(), nameof(Robot));

    public static void Robot()
    {
        ServerSettings.RobotUrl = RobotUploadServer.Start(LocalServers.FreePort());
        using (var run = new GameRun().Launch())
        {
            var r = LevelRobot.Instance; r.IsSingleLevelMode = false; r.TestId = "t1"; r.EndLevel = 2;
            r.StartTest();
            Assert.True(run.RunUntil(() => !LevelRobot.IsTesting, 30000));
            Assert.Equal("1-2", r.GetTestDataLevelRange("t1"));
            bool? sent = null; r.UploadTestData("t1", (ok, m) => sent = ok);
            Assert.True(run.RunUntil(() => sent == true, 300));
            var levels = System.Text.Json.Nodes.JsonNode.Parse(RobotUploadServer.Current.Uploads["t1"])["levels"];
            Assert.Equal(new[] { 1, 1 }, new[] { (int)levels["1"]["plays"], (int)levels["2"]["plays"] });
            Assert.True((int)levels["1"]["leftSteps"] > 0); // a win records the moves left when the level was complete
        }
    }

    static string Shown(string name) => GameObject.Find(name).GetComponent<Text>().text;

    // Replay: GamePlayTracker records a played level (grid states between its exchanges) and
    // the replay scene, paused, plays it back step by step until the level's end.
    [Fact]
    public void TrackerRecordsALevelAndReplaySceneStepsThroughIt() => Isolated.Run(GetType(), nameof(Replay));

    public static void Replay()
    {
        using (var run = new GameRun().Launch())
        {
            LevelRobot.Instance.TestTimes = 1; LevelRobot.Instance.StartTest();
            Assert.True(run.RunUntil(() => !LevelRobot.IsTesting, 30000));
            var t = GamePlayTracker.Instance; int n = t.ReplayDataOperation.Count;
            Assert.True(n > 0);
            Assert.All(t.ReplayDataOperation, o => Assert.Equal((int)global::OperationType.Exchange, o.OperType));
            Assert.Equal(Enumerable.Range(0, n + 1).Select(i => 2 * i + 1), t.ReplayDataGridState.Select(g => g.roundId));
            run.Log.Clear();
            UnityEngine.SceneManagement.SceneManager.LoadScene("ReplayScene");
            Assert.True(run.RunUntil(() => ReplayScene.Instance != null, 10));
            var rs = ReplayScene.Instance;
            rs.StartGameReplay(1, 0); rs.Pause(); EngineHost.RunFrames(1);
            Assert.True(rs.elementHolder.childCount > 0);
            var left = new List<string> { Shown("operationText") }; var hinted = new List<bool>();
            for (int i = 0; i < 10 * n && Shown("stateText") != "过关!"; i++)
            {
                rs.NextStep(); EngineHost.RunFrames(1);
                if (Shown("operationText") == left[left.Count - 1]) continue;
                left.Add(Shown("operationText"));
                hinted.Add(Enumerable.Range(0, rs.nextHintHolder.childCount).Any(h => rs.nextHintHolder.GetChild(h).gameObject.activeSelf));
            }
            Assert.Equal(Enumerable.Range(0, n + 1).Reverse().Select(k => "剩余操作次数: " + k + " / " + n), left);
            // Each operation played hints the next one; after the last one nothing is hinted.
            Assert.Equal(Enumerable.Range(1, n).Select(k => k < n), hinted);
            Assert.Equal("过关!", Shown("stateText"));
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception"));
            // Replayed again, four steps in (two operations), a step back redraws the state
            // before the second operation, and the replay goes on in step to the level's end.
            rs.StartGameReplay(1, 0); rs.Pause();
            for (int i = 0; i < 4; i++) { rs.NextStep(); EngineHost.RunFrames(1); }
            rs.PriorStep(); EngineHost.RunFrames(1);
            Assert.Equal("剩余操作次数: " + (n - 1) + " / " + n, Shown("operationText"));
            for (int i = 0; i < 10 * n && Shown("stateText") != "过关!"; i++) { rs.NextStep(); EngineHost.RunFrames(1); }
            Assert.Equal("过关!", Shown("stateText"));
            Assert.DoesNotContain(run.Log, l => l.Contains("StartGameReplay error"));
        }
    }
}
