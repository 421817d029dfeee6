using UnityEngine;

namespace QuabeRex
{
    /// <summary>
    /// One live component per type. Instance finds the one already in the scene (for example one
    /// added with AddComponent), or else creates it on a new object that survives scene loads.
    /// The object is switched on only after the instance is known, so that Awake may already use
    /// Instance.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        go.SetActive(false);
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<T>();
                        go.SetActive(true);
                    }
                }
                return _instance;
            }
        }

        public static T Current
        {
            get { return Instance; }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
