// The engine's part of the start, shared by the example and the tests: folders, the packed config,
// the root class of each scene the game loads and the prefabs it loads by path asking for a class.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Example
{
    /// <summary>A scene's main camera: orthographic, tagged MainCamera, with the game's CameraAdapter.</summary>
    public class SceneCamera : MonoBehaviour
    {
        void Awake()
        {
            gameObject.name = "Main Camera";
            gameObject.tag = "MainCamera";
            transform.position = new Vector3(0f, 0f, -10f);
            gameObject.AddComponent<Camera>().orthographic = true;
            gameObject.AddComponent<QuabeRex.CameraAdapter>();
        }
    }

    /// <summary>A scene's UI: the root canvas "/UI" that UIManager builds its layers in, holding the
    /// PopupPanelManager (a later scene's copy gives way to the one kept over scene loads).</summary>
    public class SceneUI : MonoBehaviour
    {
        void Awake()
        {
            gameObject.name = "UI";
            gameObject.AddComponent<Canvas>();
            var popups = new GameObject("PopupPanelManager", typeof(RectTransform));
            popups.transform.SetParent(transform, false);
            popups.AddComponent<PopupPanelManager>();
        }
    }

    public static class GameStart
    {
        public const string FirstScene = "Main";

        /// <summary>Packs the config into <paramref name="streamingAssets"/> and sets the engine's folders.</summary>
        public static void SetFolders(string streamingAssets, string persistentData)
        {
            ConfigPack.PackInto(streamingAssets);
            EngineHost.SetFolders(streamingAssets, persistentData);
        }

        /// <summary>Scenes: the first holds Main; the others are GameManager.GetScenePath(SceneType) with their controller
        /// (the launcher's also the loading screen); each has its main camera and, but the first and the loading
        /// scene (its screen is the kept LoadingTips), its UI canvas.
        /// Prefabs: each screen of PopupPanelManager's own table (CreateDefaultPopupPanelAnimInfo) at its path, and the store's purchase platform.
        /// Call it before subscribing to EngineHost.Log: the table warns about every class it does not list.</summary>
        public static void Register()
        {
            // The main camera and UI canvas come first, so the controllers' Awake finds them.
            EngineHost.RegisterScene(FirstScene, typeof(SceneCamera), typeof(Main));
            // LoadingTips is the persistent loading screen that GameManager.ChangeScene shows; it keeps
            // itself over scene loads and drops the copy of a later load of this scene.
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LauncherScene), typeof(SceneCamera), typeof(SceneUI), typeof(Launcher), typeof(LoadingTips));
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LoadingScene), typeof(SceneCamera), typeof(LoadingScene));
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.MapScene), typeof(SceneCamera), typeof(SceneUI), typeof(MapController));
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LevelScene), typeof(SceneCamera), typeof(SceneUI), typeof(LevelController));
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LevelEditorScene), typeof(SceneCamera), typeof(SceneUI), typeof(LevelEditor.LevelEditorController));

            // The table is a plain lookup on the type, asked on a bare manager (no scene object); it warns
            // about screens it doesn't list, so the console is off meanwhile.
            var manager = (PopupPanelManager)RuntimeHelpers.GetUninitializedObject(typeof(PopupPanelManager));
            bool console = EngineHost.ConsoleLog;
            EngineHost.ConsoleLog = false;
            try
            {
                foreach (Type t in typeof(PopupPanel).Assembly.GetTypes().Where(x => typeof(MonoBehaviour).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters))
                {
                    string url = manager.CreateDefaultPopupPanelAnimInfo(t).url;
                    if (!string.IsNullOrEmpty(url)) EngineHost.RegisterPrefab(url, t);
                }
            }
            finally { EngineHost.ConsoleLog = console; }
            // The store: SolreTraManager instantiates its purchase platform from this prefab.
            EngineHost.RegisterPrefab("SolreTraManager/MTIPurchasePlatformItem", typeof(QuabeRex.Purchase.MTIPurchasePlatformSoomlaStore));
        }

        /// <summary>The live GameManager, if the game made one (GameManager.Instance would make one).</summary>
        public static GameManager GameManager => UnityEngine.Object.FindObjectOfType<GameManager>();

        /// <summary>GameManager.isLaunched: LaunchComplete has been raised.</summary>
        public static bool Launched => GameManager != null && GameManager.isLaunched;

        /// <summary>The launcher's buttons that are shown, with their texts (none while the launcher is loading or gone).</summary>
        public static (string button, string text)[] LauncherButtons()
        {
            var l = UnityEngine.Object.FindObjectOfType<Launcher>();
            if (l == null) return new (string, string)[0];
            return new[] { ("play", l.playButton), ("facebookLogout", l.facebookLogoutButton), ("normalLogout", l.normalLogoutButton),
                           ("normal", l.normalButton), ("facebook", l.facebookButton), ("guest", l.guestButton) }
                .Where(p => p.Item2 != null && p.Item2.activeInHierarchy)
                .Select(p => (p.Item1, p.Item2.GetComponentInChildren<UnityEngine.UI.Text>()?.text))
                .ToArray();
        }
    }
}
