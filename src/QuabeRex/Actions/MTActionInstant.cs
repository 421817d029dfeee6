/*
 * Composite and instant actions built on MTFiniteTimeAction. MTSequence sums its children's
 * durations and MTSpawn takes their maximum, both at construction; each drives its children
 * through Step and passes on leftover time. MTRepeatForever restarts one child and never reports
 * done. The zero-duration actions (call, destroy, place) do their work in Update, which the base
 * Step calls once with 1 on their first step.
 */
using System;
using UnityEngine;

namespace QuabeRex.Actions
{
    /// <summary>Runs its steps one after another; time left over by one step goes to the next.</summary>
    public class MTSequence : MTFiniteTimeAction
    {
        private readonly MTFiniteTimeAction[] _actions;
        private int _index;

        /// <summary>
        /// Duration is fixed here from the children's Durations, so changing a child later does not
        /// change it.
        /// </summary>
        public MTSequence(params MTFiniteTimeAction[] actions) : base(0)
        {
            _actions = actions;
            foreach (var a in actions)
            {
                Duration += a.Duration;
            }
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // Only the first child is started now; each later child is started when its turn comes
            // and then gets the target.
            _index = 0;
            if (_actions.Length > 0)
            {
                _actions[0].StartWithTarget(t);
            }
        }

        public override float Step(float dt)
        {
            // Example: children of 0.2 and 0.5 seconds, the first at 0.1 elapsed, dt 0.3. The
            // first child ends with 0.2 left over, and the second starts and gets that 0.2 in the
            // same frame.
            while (!done)
            {
                if (_index >= _actions.Length)
                {
                    done = true;
                    return dt;
                }
                dt = _actions[_index].Step(dt);
                // done is checked because a child's callback may have stopped this sequence; in
                // that case it returns without starting the next child.
                if (done || !_actions[_index].IsDone)
                {
                    return 0;
                }
                // Zero-duration children such as MTCallFunc finish on their first step, so several
                // of them can run in one frame.
                if (++_index < _actions.Length)
                {
                    _actions[_index].StartWithTarget(target);
                }
            }
            return dt;
        }

        public override void Stop()
        {
            base.Stop();
            // Only the running child is stopped; children not yet started are left as they are.
            if (_index < _actions.Length)
            {
                _actions[_index].Stop();
            }
        }
    }

    /// <summary>Runs its actions together; it ends with the longest.</summary>
    public class MTSpawn : MTFiniteTimeAction
    {
        private readonly MTFiniteTimeAction[] _actions;

        public MTSpawn(params MTFiniteTimeAction[] actions) : base(0)
        {
            _actions = actions;
            foreach (var a in actions)
            {
                Duration = Math.Max(Duration, a.Duration);
            }
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            foreach (var a in _actions)
            {
                a.StartWithTarget(t);
            }
        }

        public override float Step(float dt)
        {
            if (done)
            {
                return dt;
            }
            // Every unfinished child gets the full dt, since they run side by side. left becomes
            // the smallest leftover among the children that stepped.
            float left = dt;
            // done starts true and is and-ed with each child's IsDone, so the spawn ends only when
            // every child has ended.
            done = true;
            foreach (var a in _actions)
            {
                if (!a.IsDone)
                {
                    left = Math.Min(left, a.Step(dt));
                }
                done &= a.IsDone;
            }
            // Example: children of 1 and 2 seconds with dt 0.5 per frame make the spawn report
            // done on the fourth frame, with 0 left over.
            return done ? left : 0;
        }

        public override void Stop()
        {
            base.Stop();
            foreach (var a in _actions)
            {
                a.Stop();
            }
        }
    }

    /// <summary>Restarts its action each time it ends, until stopped (it never ends by itself).</summary>
    public class MTRepeatForever : MTFiniteTimeAction
    {
        private readonly MTFiniteTimeAction _action;
        private bool _stopped;

        public MTRepeatForever(MTFiniteTimeAction action) : base(action.Duration)
        {
            _action = action;
        }

        /// <summary>
        /// IsDone is always false, so the manager drops this action only through StopAction or a
        /// destroyed target.
        /// </summary>
        public override bool IsDone { get { return false; } }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            _stopped = false;
            _action.StartWithTarget(t);
        }

        public override float Step(float dt)
        {
            dt = _action.Step(dt);
            // A loop of no length restarts once a frame, so it cannot spin within one frame.
            while (_action.IsDone && !_stopped)
            {
                _action.StartWithTarget(target);
                if (_action.Duration <= 0)
                {
                    break;
                }
                // The leftover time of a finished pass is fed to the restart, so a short loop may
                // run several passes in one long frame.
                dt = _action.Step(dt);
            }
            // Returns 0, since an endless loop never leaves time over.
            return 0;
        }

        public override void Stop()
        {
            base.Stop();
            _stopped = true;
            _action.Stop();
        }
    }

    public class MTDelayTime : MTFiniteTimeAction
    {
        public MTDelayTime(float duration) : base(duration)
        {
        }
    }

    /// <summary>Calls its function once, when its turn comes.</summary>
    public class MTCallFunc : MTFiniteTimeAction
    {
        private readonly Action _func;
        private bool _called;

        public MTCallFunc(Action func) : base(0)
        {
            _func = func;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // Resetting on start lets the function run again when a repeat or a sequence restarts
            // this action.
            _called = false;
        }

        public override void Update(float t)
        {
            // _called limits the call to once per start, even if Update runs again.
            if (!_called)
            {
                _called = true;
                Execute();
            }
        }

        protected virtual void Execute()
        {
            if (_func != null)
            {
                _func();
            }
        }
    }

    /// <summary>Calls its function with the object given at creation.</summary>
    public class MTCallFuncO : MTCallFunc
    {
        private readonly Action<object> _funcO;
        private readonly object _data;

        /// <summary>
        /// The base gets no function, and Execute is overridden to call _funcO with _data instead.
        /// </summary>
        public MTCallFuncO(Action<object> func, object data) : base(null)
        {
            _funcO = func;
            _data = data;
        }

        protected override void Execute()
        {
            if (_funcO != null)
            {
                _funcO(_data);
            }
        }
    }

    /// <summary>Destroys the target object (after delay seconds, when given).</summary>
    public class MTDestroy : MTFiniteTimeAction
    {
        private readonly float _delay;

        public MTDestroy(float delay = 0) : base(0)
        {
            _delay = delay;
        }

        public override void Update(float t)
        {
            if (target != null)
            {
                // The action itself ends at once, while the object is removed after _delay
                // seconds.
                UnityEngine.Object.Destroy(target, _delay);
            }
        }
    }

    /// <summary>Puts the target at a position at once (world position when isWorld).</summary>
    public class MTPlace : MTFiniteTimeAction
    {
        private readonly Vector3 _pos;
        private readonly bool _isWorld;

        public MTPlace(Vector3 pos, bool isWorld = false) : base(0)
        {
            _pos = pos;
            _isWorld = isWorld;
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            // A world position is absolute, while a local position is relative to the target's
            // parent.
            if (_isWorld)
            {
                target.transform.position = _pos;
            }
            else
            {
                target.transform.localPosition = _pos;
            }
        }
    }
}
