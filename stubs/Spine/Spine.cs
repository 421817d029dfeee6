// Stand-in for the Spine runtime (spine-csharp, namespace Spine): skeleton data, skeletons and the
// animation state that plays animations on tracks. There is no Spine art here: every skeleton is a
// blank placeholder. Its data starts with no animations; FindAnimation or SetAnimation with a name
// the data lacks adds a 1 s clip of that name without events (standing in for the art's clip, so the
// game's flow, which reads its duration or waits on Complete/End, goes on; the real runtime would
// fail here only because the art is missing). Skins, slots, bones and attachments that the game
// names are likewise made on first use. Playing follows the 3.5 runtime: a looping entry raises
// Complete at each loop; a non-looping one raises Complete at its end and then End, and leaves its
// track; an entry replaced or cleared raises End.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float duration;
        public string Name => name;
        public Animation(string name, float duration) { this.name = name; this.duration = duration; }
    }

    public class SkeletonData
    {
        internal readonly List<Animation> animations = new List<Animation>();
        internal readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

        public Animation FindAnimation(string animationName) => FindOrAddAnimation(animationName);

        internal Animation FindOrAddAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            var animation = animations.Find(a => a.name == animationName);
            if (animation == null) animations.Add(animation = new Animation(animationName, 1f));
            return animation;
        }

        internal Skin FindOrAddSkin(string skinName)
        {
            if (!skins.TryGetValue(skinName, out var skin)) skins[skinName] = skin = new Skin(skinName);
            return skin;
        }
    }

    public class Skin
    {
        internal readonly string name;
        internal Skin(string name) { this.name = name; }
    }

    public abstract class Attachment
    {
        internal readonly string name;
        protected Attachment(string name) { this.name = name ?? throw new ArgumentNullException(nameof(name)); }
    }
    public class RegionAttachment : Attachment { public RegionAttachment(string name) : base(name) { } }
    public abstract class VertexAttachment : Attachment { protected VertexAttachment(string name) : base(name) { } }
    public class MeshAttachment : VertexAttachment { public MeshAttachment(string name) : base(name) { } }
    public class BoundingBoxAttachment : VertexAttachment { public BoundingBoxAttachment(string name) : base(name) { } }
    public class PathAttachment : VertexAttachment { public PathAttachment(string name) : base(name) { } }

    public class Bone
    {
        internal float worldX, worldY;
    }

    internal class Slot
    {
        internal Attachment attachment;
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        internal Skin skin;
        public float A { get; set; } = 1f;
        readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
        readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        public Skeleton(SkeletonData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public Bone FindBone(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException(nameof(boneName));
            if (!bones.TryGetValue(boneName, out var bone)) bones[boneName] = bone = new Bone();
            return bone;
        }

        public void SetSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName));
            skin = Data.FindOrAddSkin(skinName);
        }

        public void SetAttachment(string slotName, string attachmentName)
        {
            if (slotName == null) throw new ArgumentNullException(nameof(slotName));
            if (!slots.TryGetValue(slotName, out var slot)) slots[slotName] = slot = new Slot();
            slot.attachment = attachmentName == null ? null : new RegionAttachment(attachmentName);
        }

        /// <summary>A blank skeleton's bones never move and its setup pose shows no attachments.</summary>
        public void SetToSetupPose() => SetSlotsToSetupPose();

        public void SetSlotsToSetupPose()
        {
            foreach (var slot in slots.Values) slot.attachment = null;
        }
    }

    public class AnimationStateData
    {
        internal readonly SkeletonData skeletonData;
        public float DefaultMix { get; set; }
        public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData)); }
    }

    public class TrackEntry
    {
        public Animation animation;
        public Animation Animation => animation;
        internal bool loop;
        /// <summary>Seconds played on the track (set to start part-way in).</summary>
        public float TrackTime { get; set; }
        public event AnimationState.TrackEntryDelegate Complete, End;
        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEnd() => End?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Complete, End;

        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1f;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            var animation = Data.skeletonData.FindOrAddAnimation(animationName);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry { animation = animation, loop = loop };
            var old = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (old != null) RaiseEnd(old);
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            tracks[trackIndex] = null;
            RaiseEnd(current);
        }

        /// <summary>Moves every track on by delta seconds (times the state's time scale).</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0, n = tracks.Count; i < n; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                float before = entry.TrackTime, duration = entry.animation.duration;
                entry.TrackTime += delta;
                bool complete = entry.loop
                    ? duration <= 0f || Math.Floor(entry.TrackTime / duration) > Math.Floor(before / duration)
                    : entry.TrackTime >= duration;
                if (!complete) continue;
                entry.OnComplete();
                Complete?.Invoke(entry);
                if (!entry.loop && GetCurrent(i) == entry)
                {
                    tracks[i] = null;
                    RaiseEnd(entry);
                }
            }
        }

        void RaiseEnd(TrackEntry entry)
        {
            entry.OnEnd();
            End?.Invoke(entry);
        }
    }
}
