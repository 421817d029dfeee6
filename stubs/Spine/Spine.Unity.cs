// Stand-in for the Spine runtime's engine side (spine-unity, namespace Spine.Unity): the components
// that hold a skeleton and play its animation state on the engine's clock each frame (the UI one,
// SkeletonGraphic, is in SkeletonGraphic.cs). With no art here, a component without a
// SkeletonDataAsset gets a blank one, whose skeleton is blank (Spine.cs tells what a blank skeleton
// does); drawing produces no output.
using System;
using Spine;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>The skeleton's data (an asset; a ScriptableObject in the real runtime). With no art, its data is blank.</summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        [NonSerialized] SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
            => skeletonData ?? (skeletonData = new SkeletonData());
    }

    public static class SkeletonExtensions
    {
        public static Vector2 GetSkeletonSpacePosition(this Bone bone) => new Vector2(bone.worldX, bone.worldY);
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] public bool valid;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public virtual void Awake() => Initialize(false);

        /// <summary>Builds the skeleton from the data asset (again, when overwrite is set).</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            if (skeletonDataAsset == null) skeletonDataAsset = new SkeletonDataAsset();
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            valid = true;
        }

        /// <summary>Builds the skeleton (and, on SkeletonAnimation, the animation state) anew, as Initialize(true).</summary>
        public virtual void Reset() => Initialize(true);

        public virtual void LateUpdate() { }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [NonSerialized] public Spine.AnimationState state;
        [SerializeField] protected string _animationName;
        public bool loop;

        public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }

        /// <summary>Setting a new name plays it on track 0 (with the current loop flag); null or empty clears track 0.</summary>
        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                var entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                if (_animationName == value) return;
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = new Spine.AnimationState(new AnimationStateData(skeleton.Data));
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        public virtual void Update() => Update(Time.deltaTime);

        public void Update(float deltaTime)
        {
            if (!valid) return;
            state.Update(deltaTime);
        }
    }
}
