// Stand-in for the Unity engine's yield instructions, coroutines and async operations.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Yield instructions and AsyncOperation only hold data that the Engine's coroutine runner
    /// checks each frame. Finish completes an operation once.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal Coroutine child;
        internal bool done;
        internal Coroutine() { }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float prog;
        Action<AsyncOperation> _completed;
        public bool isDone => done;
        public float progress => done ? 1f : prog;
        public int priority { get; set; }
        /// <summary>
        /// This value is only stored, and Finish ignores it. In Unity, false holds a scene load at
        /// progress 0.9 until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (done) value(this); else _completed += value; }
            remove => _completed -= value;
        }
        internal void Finish() { if (done) return; done = true; prog = 1f; var c = _completed; _completed = null; c?.Invoke(this); }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;
        public Object asset => _asset;
    }
}
