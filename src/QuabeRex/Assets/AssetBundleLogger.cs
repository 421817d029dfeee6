using UnityEngine;

namespace QuabeRex
{
    /// <summary>Logs what the asset loading does while isDebug is on (a cheat switch).</summary>
    public class AssetBundleLogger : Singleton<AssetBundleLogger>
    {
        public static bool isDebug;

        public void Init()
        {
            Log("logger ready");
        }

        internal static void Log(string message)
        {
            if (isDebug)
            {
                Debug.Log("[AssetBundle] " + message);
            }
        }
    }
}
