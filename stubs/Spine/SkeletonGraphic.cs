// Stand-in for spine-unity's UI skeleton component (Spine.Unity.SkeletonGraphic): a UI graphic that
// holds a skeleton and plays its animation state on the engine's clock each frame (see Spine.cs for
// the blank skeleton that stands in for the missing art).
using System;
using Spine;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] Spine.AnimationState state;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public SkeletonData SkeletonData { get { Initialize(false); return skeleton.Data; } }
        public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }

        protected virtual void Awake() => Initialize(false);

        /// <summary>Builds the skeleton and a fresh animation state from the data asset (again, when overwrite is set).</summary>
        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            if (skeletonDataAsset == null) skeletonDataAsset = new SkeletonDataAsset();
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            state = new Spine.AnimationState(new AnimationStateData(data));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
        }

        public virtual void Update() => Update(Time.deltaTime);

        public virtual void Update(float deltaTime)
        {
            if (skeleton == null) return;
            state.Update(deltaTime);
        }
    }
}
