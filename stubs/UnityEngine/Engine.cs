// Stand-in for the Unity engine's player loop: object registry, lifecycle messages, frames, coroutines,
// Invoke, Destroy, Instantiate copying, serialized-field placeholders, scenes and resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the imitated player loop. Creating and reparenting objects call Refresh, which wakes
    /// (Awake, OnEnable) or sleeps the MonoBehaviours of objects whose active state changed. Step
    /// drives Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate and delayed Destroy once
    /// per frame. While suspend is above zero, as during Instantiate, Build and LoadScene, new
    /// objects wait in deferred and wake together when the outermost build ends. Instantiate copies
    /// a tree by reflection and remaps the references inside it. Build, LoadScene and LoadAsset
    /// fill null serialized fields with placeholder objects.
    /// </summary>
    internal static class Engine
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int PlaceholderDepth = 3;
        // An array of engine objects the prefab would have filled gets this many blank entries
        // (the most the game reads by fixed index from such an array is six).
        const int PlaceholderCount = 6;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly object Skip = new object();

        static readonly List<Transform> roots = new List<Transform>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Inv> invokes = new List<Inv>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Func<bool>> tickers = new List<Func<bool>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
        internal static readonly Dictionary<(string, Type), Type[]> rootParts = new Dictionary<(string, Type), Type[]>();
        internal static readonly List<string> sceneOrder = new List<string>();
        internal static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type>();
        internal static readonly Dictionary<string, Action<GameObject>> prefabFills = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static Scene activeScene = new Scene("");
        static int suspend;
        static readonly List<GameObject> deferred = new List<GameObject>();
        internal static bool inFrame;

        class Inv { public MonoBehaviour mb; public string name; public float time, rate; public bool dead; }

        internal static void Reset()
        {
            foreach (var r in roots.ToArray()) Kill(r.gameObject);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); tickers.Clear();
            scenes.Clear(); rootParts.Clear(); sceneOrder.Clear(); prefabs.Clear(); prefabFills.Clear(); assets.Clear();
            activeScene = new Scene(""); suspend = 0; inFrame = false; deferred.Clear();
        }
        static void Kill(GameObject g)
        {
            foreach (var x in g.Tree(true).ToList()) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; }
        }

        // ---------- registry ----------
        internal static void AddRoot(GameObject g) => roots.Add(g._t);
        internal static List<Transform> RootTransforms() => roots;
        internal static IEnumerable<GameObject> Roots() => roots.ToArray().Select(t => t.gameObject).Where(g => !g.destroyed);
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive) => Roots().SelectMany(g => g.Tree(includeInactive));
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject)) return SceneObjects(false);
            return SceneObjects(false).SelectMany(g => g.comps.ToArray()).Where(c => GameObject.Fits(c, type));
        }
        internal static void SetDontDestroy(GameObject g) { g.dontDestroy = true; g.sceneName = "DontDestroyOnLoad"; }

        static void SetAsset(GameObject g, bool asset) { foreach (var x in g.Tree(true)) x.isAsset = asset; }
        internal static void Reparent(Transform t, Transform p)
        {
            if (p != null && p.IsChildOf(t)) return;
            if (t._parent != null) t._parent.children.Remove(t); else roots.Remove(t);
            t._parent = p;
            var g = t.gameObject;
            if (p != null) { p.children.Add(t); if (p.gameObject.isAsset != g.isAsset) SetAsset(g, p.gameObject.isAsset); }
            else if (!g.isAsset) roots.Add(t);
            Refresh(g);
        }

        // ---------- lifecycle ----------
        // While a tree is being built (suspend > 0) new objects wait; they go live when the build ends.
        internal static void Created(GameObject g) { if (suspend > 0) deferred.Add(g); else Refresh(g); }
        static void Resume()
        {
            if (--suspend > 0) return;
            var d = deferred.ToArray(); deferred.Clear();
            foreach (var g in d) Refresh(g);
        }
        internal static void Refresh(GameObject g)
        {
            if (suspend > 0 || g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (now != g.live)
            {
                g.live = now;
                foreach (var c in g.comps.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (now) { if (!g.live) break; Activate(mb); }
                    else Deactivate(mb);
                }
            }
            foreach (var ch in g._t.children.ToArray()) Refresh(ch.gameObject);
        }
        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true; behaviours.Add(mb);
                Call(mb, "Awake");
                if (mb.destroyed || !mb._go.live) return;
            }
            if (mb._enabled && !mb.liveEnabled) { mb.liveEnabled = true; Call(mb, "OnEnable"); }
        }
        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.liveEnabled) { mb.liveEnabled = false; Call(mb, "OnDisable"); }
            StopCoroutines(mb, c => true);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.destroyed || mb._go == null || !mb._go.live) return;
            if (!mb.awoken) { Activate(mb); return; }
            if (mb._enabled && !mb.liveEnabled) { mb.liveEnabled = true; Call(mb, "OnEnable"); }
            else if (!mb._enabled && mb.liveEnabled) { mb.liveEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (type == null || g.destroyed) return null;
            if (type == typeof(Transform)) return g._t;
            if (type == typeof(RectTransform)) { if (!(g._t is RectTransform)) ToRect(g); return g._t; }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a component type that can be added.");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && g.GetComponent(req) == null) AddComponent(g, req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && g.GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + g.name + " because such a component is already added.");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = g; g.comps.Add(c);
            if (c is MonoBehaviour mb && suspend == 0 && g.live) Activate(mb);
            return c;
        }
        static void ToRect(GameObject g)
        {
            var old = g._t; var r = new RectTransform { _go = g, lpos = old.lpos, lrot = old.lrot, lscale = old.lscale, _parent = old._parent };
            var sib = old._parent != null ? old._parent.children : roots;
            int i = sib.IndexOf(old); if (i >= 0) sib[i] = r;
            r.children.AddRange(old.children); foreach (var c in r.children) c._parent = r;
            old.children.Clear();
            g.comps[g.comps.IndexOf(old)] = r; g._t = r; old.destroyed = true;
        }

        // ---------- reflection calls ----------
        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && (args < 0 || x.GetParameters().Length == args));
            return methods[key] = m;
        }
        static object Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        static void Call(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name, 0);
            if (m == null) return;
            // Any message method that returns an IEnumerator is started as a coroutine here,
            // including Update. Unity refuses to run Update as a coroutine.
            if (Run(mb, m, null) is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e, null);
        }
        internal static object CallMethod(MonoBehaviour mb, string name, object arg, out bool found)
        {
            var m = (arg != null ? Find(mb.GetType(), name, 1) : null) ?? Find(mb.GetType(), name, 0) ?? Find(mb.GetType(), name, 1);
            found = m != null;
            if (m == null) return null;
            var ps = m.GetParameters();
            return Run(mb, m, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
        }
        internal static bool CallMessage(MonoBehaviour mb, string name, object arg)
        {
            CallMethod(mb, name, arg, out bool found);
            return found;
        }

        // ---------- frame ----------
        internal static void Step()
        {
            inFrame = true;
            try
            {
                Web.Settle();
                Time.Advance();
                Input.BeginFrame();
                var snap = behaviours.ToArray();
                foreach (var mb in snap)
                    if (!mb.destroyed && !mb.started && mb.liveEnabled) { mb.started = true; Call(mb, "Start"); }
                // FixedUpdate runs exactly once per Step, before Update. Unity runs it zero or
                // more times per frame, according to the fixed timestep.
                foreach (var mb in snap) if (!mb.destroyed && mb.started && mb.liveEnabled) Call(mb, "FixedUpdate");
                foreach (var mb in snap) if (!mb.destroyed && mb.started && mb.liveEnabled) Call(mb, "Update");
                RunInvokes();
                RunCoroutines(false);
                foreach (var mb in snap) if (!mb.destroyed && mb.started && mb.liveEnabled) Call(mb, "LateUpdate");
                RunCoroutines(true);
                RunDestroyQueue();
                Web.Settle();
                foreach (var t in tickers.ToArray())
                {
                    bool finished;
                    try { finished = t(); } catch (Exception e) { Debug.LogException(e); finished = true; }
                    if (finished) tickers.Remove(t);
                }
            }
            finally { inFrame = false; }
        }

        // ---------- invoke ----------
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate) =>
            invokes.Add(new Inv { mb = mb, name = name, time = Time.time + Math.Max(0, time), rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var i in invokes.Where(i => i.mb == mb && (name == null || i.name == name)).ToList()) { i.dead = true; invokes.Remove(i); }
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name) => invokes.Any(i => i.mb == mb && (name == null || i.name == name));
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.dead) continue;
                if (i.mb.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.time) continue;
                if (i.rate >= 0) i.time += i.rate; else { i.dead = true; invokes.Remove(i); }
                // CallMethod also finds a method with one parameter and passes it a default value.
                // So Invoke can call methods that Unity's Invoke, which takes only parameterless
                // methods, would not find.
                CallMethod(i.mb, i.name, null, out bool found);
                if (!found) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
            }
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.destroyed || !mb._go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, methodName = name };
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        static void Advance(Coroutine c)
        {
            c.wait = null; c.child = null;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.done) { End(c); return; }
            var y = c.routine.Current;
            if (y is IEnumerator ie && !(y is CustomYieldInstruction))
            {
                c.child = StartCoroutine(c.owner, ie, null);
                y = c.child;
            }
            c.wait = y; c.waitFrame = Time.frameCount;
            if (y is WaitForSeconds ws) c.waitUntil = Time.time + ws.seconds;
        }
        static void End(Coroutine c) { c.done = true; coroutines.Remove(c); }
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= c.waitUntil && Time.frameCount > c.waitFrame;
                case Coroutine co: return co.done;
                case AsyncOperation ao: return ao.isDone;
                case CustomYieldInstruction cy:
                    try { return !cy.keepWaiting; } catch (Exception e) { Debug.LogException(e); return true; }
                // WaitForFixedUpdate has no case of its own and falls through to here, so it
                // resumes after the next frame's Update. Unity resumes it after FixedUpdate.
                default: return Time.frameCount > c.waitFrame;
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner._go.activeInHierarchy) { End(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == mb && which(c)).ToList()) Stop(c);
        }
        static void Stop(Coroutine c) { End(c); if (c.child != null && !c.child.done) Stop(c.child); }

        // ---------- destroy ----------
        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, t <= 0 ? float.NegativeInfinity : Time.time + t));
        static void RunDestroyQueue()
        {
            foreach (var e in destroyQueue.ToArray())
                if (Time.time >= e.time) { destroyQueue.Remove(e); DestroyNow(e.obj); }
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var all = g.Tree(true).ToList();
                foreach (var x in all) if (x.live) { x.live = false; foreach (var c in x.comps.ToArray()) if (c is MonoBehaviour mb) Deactivate(mb); }
                foreach (var x in all) foreach (var c in x.comps.ToArray()) if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                if (g._t._parent != null) g._t._parent.children.Remove(g._t); else roots.Remove(g._t);
                foreach (var x in all)
                {
                    x.destroyed = true;
                    foreach (var c in x.comps) { c.destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
                }
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb);
                    if (mb.awoken) Call(mb, "OnDestroy");
                    Forget(mb);
                }
                c._go.comps.Remove(c); c.destroyed = true;
            }
            else o.destroyed = true;
        }
        static void Forget(MonoBehaviour mb) { behaviours.Remove(mb); CancelInvoke(mb, null); StopCoroutines(mb, c => true); }

        // ---------- instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var o = original.CloneAsset(); o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            suspend++;
            try
            {
                clone = CloneTree(src, map);
                clone._name = src._name + "(Clone)";
                foreach (var kv in map) if (kv.Key is Component sc) CopyComponent(sc, (Component)kv.Value, map);
                if (parent != null) Reparent(clone._t, parent);
                if (parent == null || worldStays) { clone._t.position = src._t.position; clone._t.rotation = src._t.rotation; }
                if (pos.HasValue) { clone._t.position = pos.Value; clone._t.rotation = rot ?? Quaternion.identity; }
            }
            finally { Resume(); }
            Refresh(clone);
            return original is GameObject ? clone : map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src._name, src._t is RectTransform) { tag = src.tag, layer = src.layer, selfActive = src.selfActive, placeholder = src.placeholder };
            map[src] = g; map[src._t] = g._t;
            foreach (var c in src.comps.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = g; g.comps.Add(n); map[c] = n;
            }
            foreach (var ch in src._t.children.ToArray())
                if (!ch.destroyed) Reparent(CloneTree(ch.gameObject, map)._t, g._t);
            return g;
        }
        static void CopyComponent(Component s, Component d, Dictionary<Object, Object> map)
        {
            if (s is Transform st)
            {
                var dt = (Transform)d; dt.lpos = st.lpos; dt.lrot = st.lrot; dt.lscale = st.lscale;
                if (s is RectTransform sr && d is RectTransform dr) { dr._anchorMin = sr._anchorMin; dr._anchorMax = sr._anchorMax; dr._pivot = sr._pivot; dr._sizeDelta = sr._sizeDelta; }
                return;
            }
            if (s is Behaviour sb) ((Behaviour)d)._enabled = sb._enabled;
            CopyFields(s, d, map, 0);
        }
        static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ValueType);
#pragma warning disable SYSLIB0050
        internal static bool Serialized(FieldInfo f, bool stub) =>
            (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (stub || f.IsPublic || f.IsDefined(typeof(SerializeField), false));
#pragma warning restore SYSLIB0050
        static void CopyFields(object s, object d, Dictionary<Object, Object> map, int depth)
        {
            for (var t = s.GetType(); !IsBase(t); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (var f in t.GetFields(All))
                {
                    if (!Serialized(f, stub)) continue;
                    var v = CopyValue(f.GetValue(s), stub, map, depth);
                    if (v != Skip) f.SetValue(d, v);
                }
            }
        }
        static object CopyValue(object v, bool stub, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone. Unity's serializer gives an empty string, an
            // empty array or list, or a new instance of a Serializable class instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return Skip;
            if (t.IsValueType) return v;
            if (depth > 7) return stub ? v : Skip;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), stub, map, depth + 1); n.SetValue(e == Skip ? null : e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return Skip;
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var x = CopyValue(e, stub, map, depth + 1); n.Add(x == Skip ? null : x); }
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                var n = New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return stub ? v : Skip;
        }
        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---------- placeholders for missing art ----------
        static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
        /// <summary>
        /// Unity leaves an unassigned object reference null. Here a null reference field gets a new
        /// placeholder object or component instead, and an array gets six of them, while depth is
        /// at most PlaceholderDepth.
        /// </summary>
        internal static void FillSerialized(object target, GameObject host, int depth)
        {
            for (var t = target.GetType(); !IsBase(t) && t.Assembly != stubs; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (!Serialized(f, false)) continue;
                    var ft = f.FieldType; var v = f.GetValue(target);
                    if (v == null)
                    {
                        object n = null;
                        if (typeof(Object).IsAssignableFrom(ft)) { if (depth <= PlaceholderDepth) n = Placeholder(ft, f.Name, host, depth, target); }
                        else if (ft == typeof(string)) n = "";
                        else if (ft.IsArray)
                        {
                            var et = ft.GetElementType(); bool fill = typeof(Object).IsAssignableFrom(et) && depth <= PlaceholderDepth;
                            var a = Array.CreateInstance(et, fill ? PlaceholderCount : 0);
                            for (int i = 0; i < a.Length; i++) a.SetValue(Placeholder(et, f.Name + i, host, depth), i);
                            n = a;
                        }
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) n = Activator.CreateInstance(ft);
                        else if (ft == typeof(AnimationCurve)) n = AnimationCurve.Linear(0, 0, 1, 1);
                        else if (IsSerializableClass(ft) && depth <= PlaceholderDepth) { n = New(ft); FillSerialized(n, host, depth + 1); }
                        if (n != null) f.SetValue(target, n);
                    }
                    else if (!(v is Object) && IsSerializableClass(v.GetType()) && v.GetType().Assembly != stubs && depth <= PlaceholderDepth)
                        FillSerialized(v, host, depth + 1);
                }
        }
        // One scene (or prefab) holds one object of a game class that several of its objects refer to:
        // a field of such a class in another object gets the one already made.
        static Dictionary<Type, (Component c, object owner)> shared;
        static object Placeholder(Type ft, string name, GameObject host, int depth, object owner = null)
        {
            if (ft.IsAbstract) return null;
            if (ft == typeof(GameObject)) return NewChild(host, name);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                bool game = owner != null && shared != null && ft.Assembly != stubs;
                if (game && shared.TryGetValue(ft, out var made) && made.owner != owner && !made.c.destroyed) return made.c;
                var g = NewChild(host, name);
                var c = AddComponent(g, ft);
                if (game && c != null && !shared.ContainsKey(ft)) shared[ft] = (c, owner);
                if (c != null && !(c is Transform)) FillSerialized(c, g, depth + 1);
                return c;
            }
            if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var o = (Object)Activator.CreateInstance(ft, true); o.name = name;
            return o;
        }
        internal static Component AddPlaceholderPart(GameObject g, Type t)
        {
            suspend++;
            Component c = null;
            try { c = AddComponent(g, t); if (c != null && !(c is Transform)) FillSerialized(c, g, 2); } finally { Resume(); }
            if (c is MonoBehaviour mb && g.live && !mb.awoken) Activate(mb); // a part added to a live object wakes at once
            return c;
        }
        internal static GameObject NewChild(GameObject host, string name)
        {
            var g = new GameObject(name, true) { placeholder = true };
            Reparent(g._t, host._t);
            return g;
        }
        internal static GameObject Build(Type rootType, string name, bool asset)
        {
            suspend++;
            GameObject g;
            bool own = shared == null;
            if (own) shared = new Dictionary<Type, (Component, object)>();
            try
            {
                g = new GameObject(name, true);
                if (asset) { roots.Remove(g._t); g.isAsset = true; g.sceneName = null; }
                g.placeholder = rootType == null;
                var c = rootType != null ? AddComponent(g, rootType) : null;
                if (c != null) FillSerialized(c, g, 1);
            }
            finally { if (own) shared = null; Resume(); }
            if (!asset) Refresh(g);
            return g;
        }

        // ---------- scenes ----------
        // A scene is found by its name or by a path ending in it ("Scenes/Map", "Assets/Scenes/Map.unity"), as in the engine.
        internal static string ResolveScene(string name)
        {
            if (name == null || scenes.ContainsKey(name)) return name;
            string n = Path.GetFileNameWithoutExtension(name);
            return scenes.ContainsKey(n) ? n : scenes.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k) == n) ?? name;
        }
        /// <summary>
        /// The old scene is torn down and the new one is built and awoken within this call. Unity's
        /// SceneManager.LoadScene completes a load only in the next frame.
        /// </summary>
        internal static bool LoadScene(string name, LoadSceneMode mode)
        {
            name = ResolveScene(name);
            if (name == null || !scenes.TryGetValue(name, out var types))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var r in Roots().Where(g => !g.dontDestroy).ToList()) DestroyNow(r);
            bool first = string.IsNullOrEmpty(activeScene.name);
            activeScene = new Scene(name);
            var made = new List<GameObject>();
            suspend++;
            shared = new Dictionary<Type, (Component, object)>();
            try
            {
                foreach (var t in types)
                {
                    var g = Build(t, t.Name, false); made.Add(g);
                    if (rootParts.TryGetValue((name, t), out var parts))
                        foreach (var p in parts) { var c = AddComponent(g, p); if (c != null) FillSerialized(c, g, 1); }
                }
                // Within each root of a scene, the objects wake bottom up: the parts it refers to before it.
                var tree = made.SelectMany(g => g.Tree(true).Reverse()).ToList();
                var rest = deferred.Except(tree).ToList();
                deferred.Clear(); deferred.AddRange(rest); deferred.AddRange(tree);
            }
            finally { shared = null; Resume(); }
            foreach (var g in made) Refresh(g);
            // OnLevelWasLoaded(index): after the new objects' Awake, to every active behaviour, not for the first scene.
            if (!first) SendToAll("OnLevelWasLoaded", sceneOrder.IndexOf(name));
            return true;
        }
        /// <summary>An engine message to every active behaviour (scene loads, the application's pause, focus and quit).</summary>
        internal static void SendToAll(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray()) if (mb && mb.isActiveAndEnabled) CallMessage(mb, message, arg);
        }
        internal static string SceneName(int index) => index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null;

        // ---------- resources ----------
        internal static string ResourcesFolder;
        static readonly string[] textExts = { "", ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        /// <summary>
        /// For a path with nothing registered, this returns a made-up object: a placeholder prefab,
        /// an empty TextAsset or a new instance. Unity's Resources.Load returns null for an asset
        /// that doesn't exist.
        /// </summary>
        internal static Object LoadAsset(string path, Type type)
        {
            if (path == null || type == null) return null;
            if (type == typeof(Object) || type == typeof(GameObject)) return Prefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var g = Prefab(path); var c = g?.GetComponent(type);
                if (c == null && !prefabs.ContainsKey(path) && !type.IsAbstract)
                {
                    suspend++;
                    try { c = AddComponent(g, type); if (c != null) FillSerialized(c, g, 1); } finally { Resume(); }
                }
                return c;
            }
            string key = path + "|" + type.FullName;
            if (assets.TryGetValue(key, out var a) && a) return a;
            if (type == typeof(TextAsset))
            {
                string file = ResourcesFolder == null ? null : textExts.Select(e => Path.Combine(ResourcesFolder, path + e)).FirstOrDefault(File.Exists);
                a = new TextAsset(file != null ? File.ReadAllBytes(file) : new byte[0]);
            }
            else if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                a = (Object)Activator.CreateInstance(type, true);
            else return null;
            a.name = Path.GetFileName(path);
            return assets[key] = a;
        }
        static GameObject Prefab(string path)
        {
            if (assets.TryGetValue(path, out var a) && a) return (GameObject)a;
            if (!prefabs.TryGetValue(path, out var t) && InSeries(path)) return null;
            var g = Build(t, Path.GetFileName(path), true);
            assets[path] = g;
            if (prefabFills.TryGetValue(path, out var fill)) fill(g);
            return g;
        }
        // A numbered prefab (Map/Zone3) of a series the host registers members of (Map/Zone1, Map/Zone2) is not
        // missing art but a member the host does not lay out: it doesn't exist, as the engine answers (null).
        static bool InSeries(string path)
        {
            string stem = path.TrimEnd(digits);
            return stem.Length < path.Length && prefabs.Keys.Any(k => k.Length > stem.Length && k.TrimEnd(digits) == stem);
        }
        static readonly char[] digits = "0123456789".ToCharArray();
    }
}
