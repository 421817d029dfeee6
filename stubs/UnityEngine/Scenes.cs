// Stand-in for the Unity engine's scene management: scenes are named lists of root component types the host registers.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name => _name;
        public int buildIndex => Engine.sceneOrder.IndexOf(_name);
        /// <summary>
        /// Only the active scene counts as loaded in this stub, unlike Unity, where scenes loaded
        /// additively report loaded too.
        /// </summary>
        public bool isLoaded => _name == Engine.activeScene.name;
        public bool IsValid() => !string.IsNullOrEmpty(_name);
        public GameObject[] GetRootGameObjects() { var n = _name; return Engine.Roots().Where(g => g.sceneName == n).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a._name == b._name;
        public static bool operator !=(Scene a, Scene b) => a._name != b._name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Engine.sceneOrder.Count;
        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(Engine.SceneName(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Outside a frame the scene loads at once here, while Unity's LoadScene finishes on
            // the next frame.
            if (!Engine.inFrame) { Engine.LoadScene(sceneName, mode); return; }
            Engine.tickers.Add(() => { Engine.LoadScene(sceneName, mode); return true; });
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(Engine.SceneName(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            sceneName = Engine.ResolveScene(sceneName);
            if (sceneName == null || !Engine.scenes.ContainsKey(sceneName)) { Engine.LoadScene(sceneName, mode); return null; }
            int frames = 0;
            Engine.tickers.Add(() =>
            {
                op.prog = System.Math.Min(0.9f, 0.45f * ++frames);
                if (op.prog < 0.9f || !op.allowSceneActivation) return false;
                Engine.LoadScene(sceneName, mode); op.Finish(); return true;
            });
            return op;
        }
    }
}
