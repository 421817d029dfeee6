using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuabeRex
{
    /// <summary>
    /// Views bind to a model property by key; the model calls OnPropChanged with the new value,
    /// at once or after a delay in seconds (game time), and every listener bound to the key then
    /// gets the value. A listener unbound before its turn is not called.
    /// </summary>
    public class ModelBinder
    {
        public delegate void PropChangedListener(object value);

        private static readonly Dictionary<string, List<PropChangedListener>> _listeners = new Dictionary<string, List<PropChangedListener>>();

        public static void BindProp(string key, PropChangedListener listener)
        {
            if (key == null || listener == null) return;
            List<PropChangedListener> list;
            if (!_listeners.TryGetValue(key, out list)) _listeners[key] = list = new List<PropChangedListener>();
            list.Add(listener);
        }

        public static void UnbindProp(string key, PropChangedListener listener)
        {
            List<PropChangedListener> list;
            if (key == null || listener == null || !_listeners.TryGetValue(key, out list)) return;
            int i = list.LastIndexOf(listener);
            if (i >= 0) list.RemoveAt(i);
            if (list.Count == 0) _listeners.Remove(key);
        }

        public static void OnPropChanged(string key, object value = null, float delay = 0f)
        {
            if (delay > 0f)
            {
                Runner.Instance.StartCoroutine(Notify(key, value, delay));
                return;
            }
            List<PropChangedListener> list;
            if (key == null || !_listeners.TryGetValue(key, out list)) return;
            foreach (PropChangedListener listener in list.ToArray())
            {
                if (list.Contains(listener)) listener(value);
            }
        }

        private static IEnumerator Notify(string key, object value, float delay)
        {
            yield return new WaitForSeconds(delay);
            OnPropChanged(key, value);
        }

        /// <summary>Runs the delayed notices; it lives across scenes.</summary>
        private class Runner : Singleton<Runner>
        {
        }
    }
}
