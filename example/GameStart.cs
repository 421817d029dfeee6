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

        /// <summary>Scenes: the first holds Main; the others are GameManager.GetScenePath(SceneType) with their controller.
        /// Prefabs: each screen of PopupPanelManager's own table (CreateDefaultPopupPanelAnimInfo) at its path.
        /// Call it before subscribing to EngineHost.Log (the table warns about screens it doesn't list).
        /// Returns the names of the classes not found in the build.</summary>
        public static string[] Register()
        {
            var missing = new System.Collections.Generic.List<string>();
            void Scene(string scene, string cls)
            {
                Type t = T(cls);
                if (t == null) missing.Add(cls);
                EngineHost.RegisterScene(scene, t == null ? Type.EmptyTypes : new[] { t });
            }
            Scene(FirstScene, "Main");
            Scene("Scenes/LauncherScene", "Launcher");
            Scene("Scenes/LoadingScene", "LoadingScene");
            Scene("Scenes/MapScene", "MapController");
            Scene("Scenes/LevelScene", "LevelController");
            Scene("Scenes/LevelEditorScene", "LevelEditor.LevelEditorController");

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

        /// <summary>The live GameManager, if the game made one.</summary>
        public static object GameManager => T("GameManager") == null ? null : UnityEngine.Object.FindObjectOfType(T("GameManager"));

        /// <summary>GameManager.isLaunched: LaunchComplete has been raised.</summary>
        public static bool Launched => GameManager is object g && (bool)g.GetType().GetProperty("isLaunched").GetValue(g);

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
