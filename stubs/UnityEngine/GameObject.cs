// Stand-in for the Unity engine's GameObject: name, tag, layer, active state, components, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal Transform _t;
        [NonSerialized] internal bool selfActive = true, live, isAsset, dontDestroy, placeholder;
        [NonSerialized] internal string sceneName;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            _name = name;
            sceneName = Engine.activeScene.name;
            _t = rect ? new RectTransform() : new Transform();
            _t._go = this;
            comps.Add(_t);
            Engine.AddRoot(this);
            Engine.Created(this);
        }

        public GameObject gameObject => this;
        public Transform transform => _t;
        /// <summary>
        /// Any string is accepted as a tag and compared as is. Unity throws when a tag that is not
        /// defined in the project is set or looked up, while the Find…WithTag methods here just
        /// give null or an empty array for it.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && !isAsset && selfActive && (_t._parent == null || _t._parent.gameObject.activeInHierarchy);
        // Prefab assets are never live, but their own active flags still count for lookups.
        internal bool ActiveChain => !destroyed && selfActive && (_t._parent == null || _t._parent.gameObject.ActiveChain);
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneName);
        public bool CompareTag(string t) => tag == t;
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        internal static bool Fits(Component c, Type t) => !c.destroyed && t.IsInstanceOfType(c);
        /// <summary>
        /// On a placeholder object, a component that is missing is added blank and returned, where
        /// Unity's GetComponent gives null.
        /// </summary>
        public T GetComponent<T>() => (T)(object)(GetComponent(typeof(T)) ?? Part(typeof(T)));
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => Fits(c, type));
        public Component GetComponent(string type) => comps.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => comps.Where(c => Fits(c, typeof(T))).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => comps.Where(c => Fits(c, type)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) yield break;
            yield return this;
            foreach (var ch in _t.children.ToArray())
                foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
        }
        internal IEnumerable<Component> InChildren(Type t, bool inactive) => Tree(inactive).SelectMany(g => g.comps.ToArray()).Where(c => Fits(c, t));
        internal IEnumerable<Component> InParent(Type t, bool inactive)
        {
            for (var tr = _t; tr != null; tr = tr._parent)
                if (inactive || tr.gameObject.ActiveChain)
                    foreach (var c in tr.gameObject.comps.ToArray()) if (Fits(c, t)) yield return c;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)(InChildren(typeof(T), includeInactive).FirstOrDefault() ?? Part(typeof(T)));
        // A placeholder (missing art) carries whatever part the code asks of it: a blank one is added on first ask.
        Component Part(Type t) => placeholder && !destroyed && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract ? GetComponent(t) ?? Engine.AddPlaceholderPart(this, t) : null;
        public Component GetComponentInChildren(Type type) => InChildren(type, false).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> result) => GetComponentsInChildren(false, result);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();
        public T GetComponentInParent<T>() => (T)(object)InParent(typeof(T), false).FirstOrDefault();
        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in comps.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) any |= Engine.CallMessage(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored: no error is logged even when no object in the tree
            // has the method, unlike Unity with RequireReceiver.
            foreach (var g in Tree(false).ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split('/');
                foreach (var r in Engine.Roots().Where(r => r.name == parts[0] && r.activeInHierarchy))
                {
                    var t = parts.Length == 1 ? r.transform : r.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects(false).FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.SceneObjects(false).FirstOrDefault(g => g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects(false).Where(g => g.tag == tag).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
