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
    const string Element = "{\"element\":{\"type\":0}}", Empty = "{}";

    // Picks the operation (null: the one going on) and palette item i (0 element, 1 disabled, 2 generator; -1 none) and brushes it over the given cells of row r.
    static void Brush(GameRun run, LevelEditorController c, Button mode, int item, int r, params int[] cols)
    {
        var ops = OperationManager.Current;
        if (mode != null) { ops.OnOperationButtonClick(mode); EngineHost.RunFrames(1); }
        if (item >= 0) { c.mainUI.commonDrawItems.GetChild(item).GetComponent<Button>().onClick.Invoke(); EngineHost.RunFrames(1); }
        ops.OnBrushStart(r, cols[0]);
        foreach (int col in cols) ops.OnBrushing(r, col, r, col, col == cols[0] ? Direction.None : Direction.Right, false);
        ops.OnBrushEnd(r, cols[cols.Length - 1]); EngineHost.RunFrames(2);
    }

    // Issue 11, editor: draw, copy and delete change the cells; undo and redo walk them back and forth.
    [Fact]
    public void EditorPaintsAndUndoesAndRedoes() => Isolated.Run(GetType(), nameof(Paint));

    public static void Paint()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run); var ops = OperationManager.Current;
            Assert.Equal(1, LevelEditorController.levelModel.id);
            Brush(run, c, ops.buttonDraw, 0, 0, 0, 1, 2);
            Assert.Equal(new[] { Element, Element, Element }, new[] { Cell(c, 0, 0), Cell(c, 0, 1), Cell(c, 0, 2) });
            Brush(run, c, ops.buttonCopy, -1, 0, 0);
            Brush(run, c, null, -1, 1, 1);
            Assert.Equal(Element, Cell(c, 1, 1));
            Brush(run, c, ops.buttonDelete, -1, 0, 0);
            Assert.Equal(Empty, Cell(c, 0, 0));
            ops.DoOperation(EditOp.Undo); EngineHost.RunFrames(1);
            Assert.Equal(Element, Cell(c, 0, 0));
            ops.DoOperation(EditOp.Undo); EngineHost.RunFrames(1);
            Assert.Equal(Empty, Cell(c, 1, 1));
            ops.DoOperation(EditOp.Redo); ops.DoOperation(EditOp.Redo); EngineHost.RunFrames(1);
            Assert.Equal(new[] { Element, Empty }, new[] { Cell(c, 1, 1), Cell(c, 0, 0) });
        }
    }

    // Issue 11, editor: moves, targets and stars set and cells painted are saved to the level's file
    // and come back when the level is reopened; the saved level passes validation.
    [Fact]
    public void EditorSavesAndReopensALevel() => Isolated.Run(GetType(), nameof(SaveReopen));

    public static void SaveReopen()
    {
        using (var run = new GameRun().Launch())
        {
            var c = EditorScene.Open(run); var ops = OperationManager.Current; var lm = LevelEditorController.levelModel;
            Brush(run, c, ops.buttonDraw, 0, 0, 0, 1);
            Brush(run, c, ops.buttonDraw, 1, 3, 3);
            lm.SetMoves(25); lm.SetAutoStarScores(false);
            for (int s = 1; s <= 3; s++) lm.SetStarScore(s, s * 1000);
            var target = new GameObject("t").AddComponent<LELevelTarget>();
            target.type = ItemType.Element; target.color = ElementColor.Red; target.amount = 30;
            lm.SetTargets(new[] { target });
            c.Save(); EngineHost.RunFrames(2);
            Assert.Equal("Save level(1) successfully!", EditorScene.Alert);
            Assert.True(LevelEditorController.db.HasLevelData(7, 1));
            c.CloseCurrentLevel(); c.OpenLevel(1); EngineHost.RunFrames(3);
            Assert.Equal(new[] { Element, Element, "{\"enable\":false}", Empty }, new[] { Cell(c, 0, 0), Cell(c, 0, 1), Cell(c, 3, 3), Cell(c, 4, 4) });
            Assert.Equal(new[] { 25, 1000, 2000, 3000 }, new[] { lm.GetMoves(), lm.GetStarScore(1), lm.GetStarScore(2), lm.GetStarScore(3) });
            var back = new GameObject("b").AddComponent<LELevelTarget>(); lm.GetTarget(1, back);
            Assert.Equal((ItemType.Element, ElementColor.Red, 30), (back.type, back.color, back.amount));
            Assert.Equal("", LELevelModel.CanTest(lm.data, 0) ?? "");
        }
    }

    // Issue 11, editor: a saved level is pushed to the level server (by its designer), deleted here,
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
            c.DeleteLevel(1); EngineHost.RunFrames(2);
            LEAlertPanel.current.buttonYes.onClick.Invoke(); EngineHost.RunFrames(3);
            Assert.False(LevelEditorController.db.HasLevelData(7, 1));
            c.StartCoroutine(c.PullLevel(1));
            Assert.True(run.RunUntil(() => EditorScene.Alert == "Pull level(1) successfully!", 100), EditorScene.Alert);
            c.OpenLevel(1); EngineHost.RunFrames(3);
            Assert.Equal(new[] { Element, Element, Empty }, new[] { Cell(c, 2, 4), Cell(c, 2, 5), Cell(c, 2, 6) });
        }
    }

    // Issue 11, editor: a generator without a defined id fails validation, so the test button (which
    // saves first) refuses the test with the reason; once undone, the level is tested in the game:
    // GameManager.TestLevelSeed loads the level scene with the editor's level.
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
            OperationManager.Current.DoOperation(EditOp.Undo);
            c.Test();
            Assert.True(run.RunUntil(() => LevelController.Current != null, 300));
            Assert.Equal(SceneType.LevelScene, run.Game.CurrSceneType);
            Assert.Same(LevelEditorController.testLevelConf, LevelController.Current.conf);
            Assert.Equal(1, LevelController.Current.conf.id);
        }
    }

    // Opens the cheat box as the cheat button would (its Popup/CheatButton prefab: a Button with a child Text).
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

    // Issue 11, cheat panel (its authorisation stays closed; the test opens the panel): the launcher's
    // Set Group ID writes the group, the map's +1000 Cash pays and Go to Level starts that level, the
    // level's Moves To 1 leaves one move.
    [Fact]
    public void CheatCommandsOfTheLauncherMapAndLevel() => Isolated.Run(GetType(), nameof(Cheat));

    public static void Cheat()
    {
        using (var run = new GameRun().Launch())
        {
            Assert.False(run.Game.IsCheat);
            EngineHost.RegisterPrefab("Popup/CheatButton", typeof(Button));
            new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(Resources.Load<GameObject>("Popup/CheatButton").transform, false);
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
            Command(OpenCheat(run), "Moves To 1");
            Assert.Equal(1, LevelController.Current.level.moves);
        }
    }
}
