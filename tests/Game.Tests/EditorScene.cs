// The level editor scene's content, which the real scene holds and no file builds (blank prefabs
// with the pieces the editor reads): assets, cell views, property views, the panels before the
// controller; the operation manager and the grid photo after it.
using System;
using System.Net;
using System.Net.Sockets;
using Example;
using LevelEditor;
using Servers;
using UnityEngine;
using UnityEngine.UI;

public static class EditorScene
{
    static T Prefab<T>(string path) where T : Component
    {
        EngineHost.RegisterPrefab(path, typeof(T));
        return Resources.Load<GameObject>(path).GetComponent<T>();
    }
    static T Make<T>(T prefab) where T : Component => UnityEngine.Object.Instantiate(prefab);
    static void Child(Transform parent, Type t)
    {
        var g = new GameObject(t.Name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        g.AddComponent(t);
    }

    public class Before : MonoBehaviour
    {
        void Awake()
        {
            var cell = Prefab<LECellView>("LE/FullCell");
            foreach (var t in new[] { typeof(LEDisable), typeof(LEElement), typeof(LEDirection), typeof(LEGenerator), typeof(LEShaft) }) Child(cell.transform, t);
            var ctrl = FindObjectOfType<LevelEditorController>();
            ctrl.ui.AddComponent<CanvasScaler>().referenceResolution = new Vector2(750, 1334);
            ctrl.boardBg.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100);
            foreach (var t in new[] { typeof(LEElement), typeof(LEDisable), typeof(LEGenerator) })
            {
                var item = new GameObject("Item" + t.Name, typeof(RectTransform), typeof(Image), typeof(Button));
                item.transform.SetParent(ctrl.mainUI.commonDrawItems, false);
                Child(item.transform, t);
                item.AddComponent<LECellView>();
            }
            Make(Prefab<LEAssets>("LE/Assets"));
            Make(Prefab<LECellViewManager>("LE/CellViewManager")).fullPropertyCellViewPrefab = cell;
            Make(Prefab<PropertyViewManager>("LE/Views"));
            Make(Prefab<LEAlertPanel>("LE/Alert"));
            Make(Prefab<LEWaitingPanel>("LE/Wait"));
            Make(Prefab<LESeedOrLevelPanel>("LE/SeedOrLevel"));
            Make(Prefab<LESeedsPanel>("LE/Seeds"));
            Make(Prefab<LEPushPanel>("LE/Push"));
            Make(Prefab<LELoginAndVersionSelect>("LE/Login"));
            Make(Prefab<LELevelsPanel>("LE/Levels"));
            Make(Prefab<LELevelConfigPanel>("LE/Config"));
        }
    }

    public class After : MonoBehaviour
    {
        void Awake()
        {
            var ops = Prefab<OperationManager>("LE/Ops");
            foreach (var b in new[] { ops.buttonUndo, ops.buttonRedo, ops.buttonLayers, ops.buttonDraw, ops.buttonCopy, ops.buttonDelete, ops.buttonSetGrid }) b.gameObject.AddComponent<Image>();
            var cur = new GameObject("CurrCell", typeof(RectTransform));
            cur.transform.SetParent(ops.transform, false);
            typeof(OperationManager).GetField("_currCellView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ops, cur.AddComponent<LECellView>());
            Make(ops);
            Make(Prefab<LETakePhotoForGrid>("LE/Photo")).grid = FindObjectOfType<LevelEditorController>().grid;
        }
    }

    /// <summary>Starts the level server stand-in with designer alice (version 7), enters the editor scene
    /// from the launched game, signs in and opens version 7 (declining to pull all levels).</summary>
    public static LevelEditorController Open(GameRun run)
    {
        ServerSettings.LevelServerUrl = LevelServer.Start(FreePort());
        LevelServer.Current.AddUser("alice", "pw");
        LevelServer.Current.AddVersion(7);
        EngineHost.RegisterScene(GameManager.GetScenePath(SceneType.LevelEditorScene), typeof(SceneCamera), typeof(SceneUI), typeof(Before), typeof(LevelEditorController), typeof(After));
        run.Game.GotoLevelEditorScene();
        if (!run.RunUntil(() => LELoginAndVersionSelect.current != null && LevelEditorController.current != null, 300)) throw new Exception("no editor:\n" + string.Join("\n", run.Log));
        EngineHost.RunFrames(3);
        var login = LELoginAndVersionSelect.current;
        login.inputUsername.text = "alice"; login.inputPassword.text = "pw";
        login.OnButtonLoginClick(); EngineHost.RunFrames(5);
        login.OnButtonVersionOKClick(); EngineHost.RunFrames(5);
        LEAlertPanel.current.buttonNo.onClick.Invoke(); EngineHost.RunFrames(5);
        return LevelEditorController.current;
    }

    public static int FreePort()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start(); int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
        return port;
    }

    public static string Alert => LEAlertPanel.current != null && LEAlertPanel.current.panel.activeSelf ? LEAlertPanel.current.textMessage.text : null;
}
