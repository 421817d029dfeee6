/*
 * Core of a small action system: MTAction is the stepped unit, and MTFiniteTimeAction turns
 * elapsed time into a 0..1 progress passed to Update. MTActionManager keeps a list of
 * MTActionState entries and steps each one per frame with Time.deltaTime. Run starts an action on
 * its target before registering it. StopAction only marks the state done and stops the action;
 * done states leave the list at the end of the next Update. A state created with a target is ended
 * without stepping once that object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuabeRex.Actions
{
    /// <summary>
    /// An action works on its target object, stepped each frame by MTActionManager.
    /// Step returns the part of dt left over after the action ended, so a sequence can pass it on.
    /// </summary>
    public abstract class MTAction
    {
        /// <summary>
        /// Tag defaults to Invalid; StopActions and GetActionState match on it.
        /// </summary>
        public int Tag = (int)MTActionTag.Invalid;
        protected GameObject target;

        public abstract bool IsDone { get; }

        public virtual void StartWithTarget(GameObject t)
        {
            target = t;
        }

        public abstract float Step(float dt);

        public virtual void Stop()
        {
        }
    }

    /// <summary>An action that ends after Duration seconds; Update gets the progress 0..1.</summary>
    public class MTFiniteTimeAction : MTAction
    {
        public float Duration;
        protected float elapsed;
        protected bool done;

        public MTFiniteTimeAction(float duration)
        {
            Duration = duration;
        }

        public override bool IsDone { get { return done; } }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            elapsed = 0;
            done = false;
        }

        /// <summary>
        /// Example: with Duration 1, elapsed 0.9 and dt 0.3, elapsed becomes 1.2, Update(1) runs
        /// and 0.2 is returned as leftover. While unfinished, the leftover is 0.
        /// </summary>
        public override float Step(float dt)
        {
            if (done)
            {
                return dt;
            }
            elapsed += dt;
            // Because the check uses >=, a zero Duration finishes on its first step with
            // Update(1), never dividing by zero.
            if (elapsed >= Duration)
            {
                done = true;
                Update(1);
                return elapsed - Duration;
            }
            Update(elapsed / Duration);
            return 0;
        }

        public virtual void Update(float t)
        {
        }

        /// <summary>Ends the action where it is (a callback may stop its own sequence).</summary>
        public override void Stop()
        {
            // Stop does not call Update, so the target keeps whatever state the last Update left.
            done = true;
        }
    }

    /// <summary>A running action with the target it runs on; returned by RunActions, taken by StopAction.</summary>
    public class MTActionState
    {
        internal readonly MTAction action;
        internal readonly GameObject target;
        /// <summary>
        /// hasTarget is fixed at creation so Update can tell an action run without a target from
        /// one whose target was destroyed, which Unity's == null reports.
        /// </summary>
        internal readonly bool hasTarget;
        internal bool isDone;

        internal MTActionState(MTAction action, GameObject target)
        {
            this.action = action;
            this.target = target;
            hasTarget = target != null;
        }
    }

    /// <summary>Steps every running action once a frame on the engine clock.</summary>
    public class MTActionManager : Singleton<MTActionManager>
    {
        private readonly List<MTActionState> _states = new List<MTActionState>();

        public static MTActionState RunActions(params MTFiniteTimeAction[] actions)
        {
            // RunActions always runs without a target; several actions are wrapped in one
            // MTSequence.
            return Run(null, actions.Length == 1 ? actions[0] : new MTSequence(actions));
        }

        internal static MTActionState Run(GameObject target, MTAction action)
        {
            var state = new MTActionState(action, target);
            action.StartWithTarget(target);
            Instance._states.Add(state);
            return state;
        }

        public static void StopAction(MTActionState state)
        {
            if (state == null || state.isDone)
            {
                return;
            }
            // The state is marked done first, so a repeated call returns early.
            state.isDone = true;
            state.action.Stop();
        }

        internal static void StopActions(GameObject target, int tag, bool anyTag)
        {
            foreach (var s in Instance._states.ToArray())
            {
                if (!s.isDone && s.target == target && (anyTag || s.action.Tag == tag))
                {
                    StopAction(s);
                }
            }
        }

        internal static MTActionState GetActionState(GameObject target, int tag)
        {
            foreach (var s in Instance._states)
            {
                if (!s.isDone && s.target == target && s.action.Tag == tag)
                {
                    return s;
                }
            }
            return null;
        }

        public int NumberOfRunningActionsInTarget(GameObject target)
        {
            int n = 0;
            foreach (var s in _states)
            {
                if (!s.isDone && s.target == target)
                {
                    n++;
                }
            }
            return n;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // A copy is walked so actions stepped now can run or stop others without changing the
            // list being enumerated. States added during this loop are first stepped next frame.
            foreach (var s in _states.ToArray())
            {
                if (s.isDone)
                {
                    continue;
                }
                if (s.hasTarget && s.target == null)
                {
                    s.isDone = true;
                    continue;
                }
                s.action.Step(dt);
                if (s.action.IsDone)
                {
                    s.isDone = true;
                }
            }
            // Done states are removed only here, so a stopped state stays in the list, skipped,
            // until the end of the frame.
            _states.RemoveAll(s => s.isDone);
        }
    }
}
