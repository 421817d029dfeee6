/*
 * Keeps one static, process-wide handler list per event name. Register calls append to that list.
 * Unregister calls remove one entry and drop the name once its list is empty. Each ExecuteEvent
 * overload walks a copy of the list and calls only the handlers that cast to its own action type
 * and are still registered when their turn comes.
 */
using System;
using System.Collections.Generic;

namespace QuabeRex
{
    /// <summary>
    /// Named events. A handler gets the event only when its argument types match those of the
    /// ExecuteEvent call. Handlers run in the order they registered; one registered during an event
    /// first runs on the next, one unregistered during an event no longer runs.
    /// </summary>
    public class EventManager
    {
        /// <summary>
        /// The same delegate may sit in a list more than once, and it then runs once per entry.
        /// </summary>
        private static readonly Dictionary<string, List<Delegate>> _events = new Dictionary<string, List<Delegate>>();

        public static void RegisterEvent(string name, Action handler) { Add(name, handler); }
        public static void RegisterEvent<T>(string name, Action<T> handler) { Add(name, handler); }
        public static void RegisterEvent<T1, T2>(string name, Action<T1, T2> handler) { Add(name, handler); }

        public static void UnregisterEvent(string name, Action handler) { Remove(name, handler); }
        public static void UnregisterEvent<T>(string name, Action<T> handler) { Remove(name, handler); }
        public static void UnregisterEvent<T1, T2>(string name, Action<T1, T2> handler) { Remove(name, handler); }

        public static void ExecuteEvent(string name)
        {
            foreach (Delegate d in Handlers(name))
            {
                Action a = d as Action;
                // Handlers returns a copy, so registrations made by a running handler do not
                // change this loop. Live rechecks the current list before each call.
                if (a != null && Live(name, d)) a();
            }
        }

        public static void ExecuteEvent<T>(string name, T arg)
        {
            foreach (Delegate d in Handlers(name))
            {
                Action<T> a = d as Action<T>;
                if (a != null && Live(name, d)) a(arg);
            }
        }

        public static void ExecuteEvent<T1, T2>(string name, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Handlers(name))
            {
                Action<T1, T2> a = d as Action<T1, T2>;
                if (a != null && Live(name, d)) a(arg1, arg2);
            }
        }

        private static void Add(string name, Delegate handler)
        {
            // Null names and handlers are ignored, so no null key is ever stored. Handlers then
            // returns an empty array for a null name, so Live is never reached with one.
            if (name == null || handler == null) return;
            List<Delegate> list;
            if (!_events.TryGetValue(name, out list)) _events[name] = list = new List<Delegate>();
            list.Add(handler);
        }

        private static void Remove(string name, Delegate handler)
        {
            List<Delegate> list;
            if (name == null || handler == null || !_events.TryGetValue(name, out list)) return;
            // Removes only the latest matching entry. Delegates compare equal by target and
            // method, so a new delegate for the same method removes an earlier registration.
            int i = list.LastIndexOf(handler);
            if (i >= 0) list.RemoveAt(i);
            // Dropping the empty list makes Live return false for the name's remaining snapshot
            // entries.
            if (list.Count == 0) _events.Remove(name);
        }

        private static Delegate[] Handlers(string name)
        {
            List<Delegate> list;
            return name != null && _events.TryGetValue(name, out list) ? list.ToArray() : new Delegate[0];
        }

        private static bool Live(string name, Delegate handler)
        {
            List<Delegate> list;
            return _events.TryGetValue(name, out list) && list.Contains(handler);
        }
    }
}
