// The engine's part of the start, shared by the example and the tests: folders, the packed config,
// the root class of each scene the game loads and the prefabs it loads by path asking for a class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Example
{
    public static class GameStart
    {
        public const string FirstScene = "Main";
        static Assembly Game => typeof(QuabeRex.Utils.LZF).Assembly;
        static Type T(string name) => Game.GetType(name);

        /// <summary>Packs the config into <paramref name="streamingAssets"/> and sets the engine's folders.</summary>
        public static void SetFolders(string streamingAssets, string persistentData)
        {
            ConfigPack.PackInto(streamingAssets);
            EngineHost.SetFolders(streamingAssets, persistentData);
        }

        /// <summary>Scenes: the first holds Main; the others are GameManager.GetScenePath(SceneType) with their controller
        /// behind the main camera (SceneCamera) and the UI (the canvas, UI, the box manager and the bars the game keeps
        /// across scenes; the level's also holds the board's touch area, BoardTouch; the launcher's the loading screen, LoadingTips).
        /// Prefabs: each screen of PopupPanelManager's own table (CreateDefaultPopupPanelAnimInfo) at its path.
        /// Call it before subscribing to EngineHost.Log (the table warns about screens it doesn't list).
        /// Returns the names of the classes not found in the build.</summary>
        public static string[] Register()
        {
            var missing = new System.Collections.Generic.List<string>();
            // A root is named by its class; "A+B" is a root of class A that also carries B.
            void Scene(string scene, bool camera, params string[] roots)
            {
                Type Of(string c) => c == nameof(BoardTouch) ? typeof(BoardTouch) : c == nameof(UI) ? typeof(UI) : T(c);
                foreach (string c in roots.SelectMany(r => r.Split('+'))) if (Of(c) == null) missing.Add(c);
                var types = roots.Select(r => Of(r.Split('+')[0])).Where(t => t != null);
                EngineHost.RegisterScene(scene, (camera ? types.Prepend(typeof(SceneCamera)) : types).ToArray());
                foreach (string[] parts in roots.Select(r => r.Split('+')).Where(p => p.Length > 1 && Of(p[0]) != null))
                    EngineHost.RegisterSceneParts(scene, Of(parts[0]), parts.Skip(1).Select(Of).Where(t => t != null).ToArray());
            }
            Scene(FirstScene, false, "Main");
            // The UI every game scene holds; the first of each is kept across scenes (UIManager's global cache).
            string[] ui = { "UI", "PopupPanelManager", "UIBoxOverlay", "RankBar+CanvasGroupFade", "UserInfo", "PromptInfo" };
            Scene("Scenes/LauncherScene", true, ui.Append("Launcher").Append("LoadingTips").ToArray()); // the loading screen lives on from the launcher scene
            Scene("Scenes/LoadingScene", false, "LoadingScene");
            Scene("Scenes/MapScene", true, ui.Concat(new[] { "SideBar", "SettingsBar", "UIDailyBonusEntry", "MagicLampMapEntry", "UIAwardEmailEntry", "UIEmailBonusEntry", "UIFreeGfitEntry", "UILimitedTimeSaleEntry", "FacebookLikeEntry", "MapController" }).ToArray());
            Scene("Scenes/LevelScene", true, ui.Concat(new[] { "BoardTouch", "CameraShake", "EffectController", "AnimCurveManager", "LevelWeeksProp+EventTriggerListener", "RedGreenPowerProp", "LevelController" }).ToArray());
            Scene("Scenes/LevelEditorScene", true, "LevelEditor.LevelEditorController");

            // The map's zone 1: under its level buttons' holder a place (Level<id>) for each level of the levels sheet,
            // and a first child named by its last level, as GameConfig and MapController read a zone.
            Type zone = T("MapZone");
            if (zone != null) EngineHost.RegisterPrefab("Map/Zone1", zone, z =>
            {
                int[] ids = LevelIds();
                var holder = (Transform)zone.GetField("levelButtonsHolder").GetValue(z.GetComponent(zone));
                for (int i = 0; i < ids.Length; i++)
                {
                    var place = new GameObject("Level" + ids[i]).transform;
                    place.SetParent(holder, false);
                    place.localPosition = new Vector3(0f, 200f * i, 0f);
                }
                new GameObject(ids.Max().ToString()).transform.SetParent(z.transform, false);
                z.transform.GetChild(z.transform.childCount - 1).SetAsFirstSibling();
            });

            Type ppm = T("PopupPanelManager"), panel = T("PopupPanel");
            if (ppm == null || panel == null) { missing.Add("PopupPanelManager"); return missing.ToArray(); }
            // The table is a plain lookup on the type; it is asked on a bare manager (no scene object, no log).
            object manager = RuntimeHelpers.GetUninitializedObject(ppm);
            MethodInfo table = ppm.GetMethod("CreateDefaultPopupPanelAnimInfo", new[] { typeof(Type) });
            bool console = EngineHost.ConsoleLog;
            EngineHost.ConsoleLog = false;
            try
            {
                foreach (Type t in Game.GetTypes().Where(x => panel.IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition))
                {
                    object info = table.Invoke(manager, new object[] { t });
                    string url = info?.GetType().GetField("url")?.GetValue(info) as string;
                    if (!string.IsNullOrEmpty(url)) EngineHost.RegisterPrefab(url, t);
                }
            }
            finally { EngineHost.ConsoleLog = console; }
            return missing.ToArray();
        }

        static int[] LevelIds()
        {
            using var doc = System.Text.Json.JsonDocument.Parse(ConfigPack.Sheets(ConfigPack.DataFolder())["levels"]);
            return doc.RootElement.GetProperty("levels").EnumerateArray().Select(l => l.GetProperty("id").GetInt32()).ToArray();
        }

        /// <summary>The game scenes' main camera: tagged MainCamera, with the game's CameraAdapter on it.</summary>
        public class SceneCamera : MonoBehaviour
        {
            void Awake()
            {
                gameObject.tag = "MainCamera";
                transform.position = new Vector3(0f, 0f, -10f);
                gameObject.AddComponent<Camera>().orthographic = true;
                gameObject.AddComponent(T("QuabeRex.CameraAdapter"));
            }
        }

        /// <summary>The scenes' UI canvas, the "/UI" root the game's UIManager builds its layers on; the scene's
        /// UI parts kept in UIManager's cache are its children.</summary>
        [RequireComponent(typeof(Canvas))]
        public class UI : MonoBehaviour
        {
            void Awake()
            {
                Type cached = T("UICacheInfo");
                foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                    if (root.GetComponents<Component>().Any(c => cached.IsInstanceOfType(c))) root.transform.SetParent(transform, false);
            }
        }

        /// <summary>The level scene's touch area for the board: a 2D box with the game's TouchSimulator. It rides,
        /// with the main camera, on the grid camera's holder, so the box stays over the board the camera shows.</summary>
        public class BoardTouch : MonoBehaviour
        {
            void Awake()
            {
                gameObject.AddComponent<BoxCollider2D>();
                gameObject.AddComponent(T("QuabeRex.TouchSimulator"));
                var gridCamera = FindObjectOfType(T("GridCamera"));
                if (gridCamera?.GetType().GetField("cameraHolder").GetValue(gridCamera) is Transform holder)
                {
                    transform.SetParent(holder, false);
                    Camera.main.transform.SetParent(holder, false);
                }
            }
        }

        /// <summary>The live GameManager, if the game made one.</summary>
        public static object GameManager => T("GameManager") == null ? null : UnityEngine.Object.FindObjectOfType(T("GameManager"));

        /// <summary>GameManager.isLaunched: LaunchComplete has been raised.</summary>
        public static bool Launched => GameManager is object g && (bool)g.GetType().GetProperty("isLaunched").GetValue(g);

        /// <summary>GameManager.User.devId and GameManager.NewInstallUser (null while there is no user).</summary>
        public static (string devId, bool isNew)? User
        {
            get
            {
                object g = GameManager, u = g?.GetType().GetProperty("User").GetValue(g);
                if (u == null) return null;
                return ((string)u.GetType().GetProperty("devId").GetValue(u), (bool)g.GetType().GetProperty("NewInstallUser").GetValue(g));
            }
        }

        /// <summary>The launcher's buttons that are shown, with their texts (empty while none is shown).</summary>
        public static (string button, string text)[] LauncherButtons()
        {
            Type lt = T("Launcher");
            var launcher = lt == null ? null : UnityEngine.Object.FindObjectOfType(lt);
            if (launcher == null) return new (string, string)[0];
            return new[] { "playButton", "facebookLogoutButton", "normalLogoutButton", "normalButton", "facebookButton", "guestButton" }
                .Select(f => (f, go: lt.GetField(f).GetValue(launcher) as GameObject))
                .Where(p => p.go != null && p.go.activeInHierarchy)
                .Select(p => (p.f, p.go.GetComponentInChildren<UnityEngine.UI.Text>()?.text))
                .ToArray();
        }
    }
}
