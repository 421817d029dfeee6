// Host side of the Unity engine stand-in (not a Unity API): the example and the tests set folders, register
// scenes and prefabs, start the game, drive frames and input, and reset everything between tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Every Debug/engine log line, whatever Debug.logger.logEnabled says.</summary>
        public static event Action<LogType, string> Log;
        internal static void RaiseLog(LogType type, string text) => Log?.Invoke(type, text);

        public static bool ConsoleLog { get; set; } = true;
        public static float FrameTime { get => Time.step; set => Time.step = value; }
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage Language { get; set; } = SystemLanguage.English;
        public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>0: an http answer comes in within a frame, whatever its size; else its body comes in at this many bytes a frame (a slow line).</summary>
        public static int NetworkBytesPerFrame { get; set; }
        public static string BundleIdentifier { get; set; } = "";
        public static string Version { get; set; } = "";
        public static string StreamingAssetsPath { get; private set; } = DefaultFolder("StreamingAssets");
        public static string PersistentDataPath { get; private set; } = DefaultFolder("Persistent");
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static bool QuitRequested { get; set; }

        static string DefaultFolder(string n) => Path.Combine(Path.GetTempPath(), "engine-standin-" + Environment.ProcessId, n);

        /// <summary>Folders behind Application.streamingAssetsPath / persistentDataPath, and the folder Resources.Load reads text assets from.</summary>
        public static void SetFolders(string streamingAssets, string persistentData, string resources = null)
        {
            StreamingAssetsPath = Path.GetFullPath(streamingAssets);
            PersistentDataPath = Path.GetFullPath(persistentData);
            Directory.CreateDirectory(PersistentDataPath);
            Engine.ResourcesFolder = resources == null ? null : Path.GetFullPath(resources);
            PlayerPrefs.Reset();
        }

        /// <summary>A scene named <paramref name="sceneName"/> holds one root object per type, carrying that component.</summary>
        public static void RegisterScene(string sceneName, params Type[] rootComponents)
        {
            if (!Engine.scenes.ContainsKey(sceneName)) Engine.sceneOrder.Add(sceneName);
            Engine.scenes[sceneName] = rootComponents ?? Type.EmptyTypes;
        }

        /// <summary>The root object of <paramref name="root"/> in that scene also carries <paramref name="parts"/>.</summary>
        public static void RegisterSceneParts(string sceneName, Type root, params Type[] parts) => Engine.rootParts[(sceneName, root)] = parts;

        /// <summary>Resources.Load(resourcePath) gives a prefab carrying this root component (its serialized fields filled with placeholders).</summary>
        public static void RegisterPrefab(string resourcePath, Type rootComponent) => Engine.prefabs[resourcePath] = rootComponent;
        /// <summary>As above, and <paramref name="fill"/> adds to the prefab what the game reads from its layout (named children...).</summary>
        public static void RegisterPrefab(string resourcePath, Type rootComponent, Action<GameObject> fill) { Engine.prefabs[resourcePath] = rootComponent; Engine.prefabFills[resourcePath] = fill; }

        /// <summary>The animator's controller gets a state entered when the bool <paramref name="parameter"/> turns true, playing <paramref name="clip"/>.</summary>
        public static void AddAnimatorState(Animator animator, string parameter, AnimationClip clip) => animator.states[parameter] = clip;

        /// <summary>Loads the first scene, then runs the [RuntimeInitializeOnLoadMethod] methods of the registered types' assemblies.</summary>
        public static void Start(string firstScene)
        {
            Engine.LoadScene(firstScene, SceneManagement.LoadSceneMode.Single);
            var asms = Engine.scenes.Values.SelectMany(t => t).Concat(Engine.prefabs.Values).Where(t => t != null)
                .Select(t => t.Assembly).Where(a => a != typeof(Object).Assembly).Distinct();
            foreach (var m in asms.SelectMany(SafeTypes).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                         .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters))
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>Runs one frame: Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys, scene loads.</summary>
        public static void Step() => Engine.Step();
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }
        /// <summary>Runs frames until <paramref name="cond"/> holds (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { if (cond()) return true; Engine.Step(); }
            return cond();
        }

        /// <summary>The player goes to the background (true) or comes back (false): OnApplicationPause to every active behaviour.</summary>
        public static void ApplicationPause(bool paused) => Engine.SendToAll("OnApplicationPause", paused);
        /// <summary>The player loses (false) or gets (true) the focus: OnApplicationFocus to every active behaviour.</summary>
        public static void ApplicationFocus(bool focused) => Engine.SendToAll("OnApplicationFocus", focused);
        /// <summary>The player quits: OnApplicationQuit to every active behaviour.</summary>
        public static void ApplicationQuit() => Engine.SendToAll("OnApplicationQuit", null);

        public static void SetMouse(Vector2 position, bool pressed) { Input.mouse = position; Input.SetMouseButton(0, pressed); }
        public static void SetMouseButton(int button, bool pressed) => Input.SetMouseButton(button, pressed);
        public static void SetKey(KeyCode key, bool pressed) => Input.SetButton((int)key, pressed);
        public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];
        public static void SetScreen(int width, int height, float dpi = 320f) { Screen.w = width; Screen.h = height; Screen.dpi = dpi; }

        /// <summary>Clears objects, scenes, prefabs, time, input, screen, prefs cache, log listeners and settings (folders stay).</summary>
        public static void Reset()
        {
            Engine.Reset(); Time.Reset(); Input.Reset(); Screen.Reset(); PlayerPrefs.Reset(); Debug.Reset(); Application.Reset(); Random.Reset();
            Log = null; ConsoleLog = true; FrameTime = 1f / 30f;
            Platform = RuntimePlatform.LinuxPlayer; Language = SystemLanguage.English; Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            NetworkBytesPerFrame = 0; BundleIdentifier = ""; Version = ""; OpenedUrls.Clear(); QuitRequested = false;
        }
    }
}
