using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>
    /// The one live component of a type: the one already in the scene (e.g. added to the game
    /// manager's object), or else a new one on its own object that survives scene loads.
    /// </summary>
    public static class SingleObject
    {
        public static T Get<T>() where T : Component
        {
            T c = Holder<T>.instance;
            if (c == null)
            {
                c = Object.FindObjectOfType<T>();
                if (c == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(go);
                    c = go.AddComponent<T>();
                }
                Holder<T>.instance = c;
            }
            return c;
        }

        private static class Holder<T> where T : Component
        {
            public static T instance;
        }
    }
}
