// Stand-in for the Unity engine's UnityEngine.Events: UnityEvent and its listener calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    public abstract class UnityEventBase
    {
        // Listeners set in the editor (none here: scenes are not written) keep their call state by index.
        // A copied object's event gets these states but none of the listeners added at run time, as in the engine.
        List<UnityEventCallState> persistentStates = new List<UnityEventCallState>();
        protected readonly List<System.Delegate> listeners = new List<System.Delegate>();

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index < 0) return;
            while (persistentStates.Count <= index) persistentStates.Add(UnityEventCallState.RuntimeOnly);
            persistentStates[index] = state;
        }

        public void RemoveAllListeners() => listeners.Clear();
        protected System.Delegate[] Snapshot() => listeners.ToArray();
    }

    [System.Serializable] public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
