// Stand-in for the Unity engine's render, animation, particle, canvas and 2D collider components,
// and the Gizmos, GUILayout and Profiler calls. They draw and collide nothing and keep what is set on them;
// an animator's state plays its clip on the engine's clock and sends the clip's events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Renderer : Component
    {
        Material[] m_Materials;
        bool m_Instanced;

        public Renderer() : this(null) { }
        protected Renderer(Material defaultMaterial) { m_Materials = defaultMaterial != null ? new[] { defaultMaterial } : new Material[0]; }

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])value.Clone(); m_Instanced = false; }
        }

        // The renderer's own copy of its shared material, made on first use.
        public Material material
        {
            get
            {
                if (!m_Instanced && sharedMaterial != null)
                {
                    m_Materials[0] = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    m_Instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_Instanced = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        static Material defaultSpriteMaterial;
        // Starts with the engine's shared sprite material.
        public SpriteRenderer() : base(defaultSpriteMaterial ??= new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }) { }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        // The sprite's size in world units around its pivot, scaled by the transform.
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Rect r = sprite.rect;
                float ppu = sprite.pixelsPerUnit;
                Vector3 s = transform.lossyScale;
                var size = new Vector3(r.width / ppu * Mathf.Abs(s.x), r.height / ppu * Mathf.Abs(s.y), 0f);
                var offset = new Vector3((r.width / 2f - sprite.pivot.x) / ppu * s.x, (r.height / 2f - sprite.pivot.y) / ppu * s.y, 0f);
                return new Bounds(transform.position + offset, size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }

    public class TextMesh : Component
    {
        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float gravityModifier { get; set; }
    }

    // The legacy particle components.
    public class ParticleEmitter : Component
    {
        public float minSize { get; set; } = 0.1f;
        public float maxSize { get; set; } = 0.1f;
        public Vector3 worldVelocity { get; set; }
        public Vector3 localVelocity { get; set; }
        public Vector3 rndVelocity { get; set; }
    }

    public class ParticleAnimator : Component
    {
        public Vector3 force { get; set; }
        public Vector3 rndForce { get; set; }
    }

    // An animation clip as the layout gives it: its length and its events.
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    // At its time in the clip, calls its function (with its string) on the components of the animator's object.
    public class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float time { get; set; }
    }

    // Keeps its parameters. Its states (the layout's, EngineHost.AddAnimatorState) are entered when their bool
    // parameter turns true: the state's clip plays for its length while the animator is active and enabled,
    // sending the clip's events at their times. A trigger stays set (no state consumes it).
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        internal readonly Dictionary<string, AnimationClip> states = new Dictionary<string, AnimationClip>();

        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetBool(string name, bool value)
        {
            bool enter = value && !GetBool(name);
            parameters[name] = value;
            if (enter && states.TryGetValue(name, out var clip)) Play(clip);
        }
        void Play(AnimationClip clip)
        {
            float played = 0f; int sent = 0;
            var events = clip.events.OrderBy(e => e.time).ToArray();
            Engine.tickers.Add(() =>
            {
                if (destroyed || _go == null) return true;
                if (isActiveAndEnabled) played += Time.deltaTime;
                for (; sent < events.Length && played >= Mathf.Min(events[sent].time, clip.length); sent++)
                    _go.SendMessage(events[sent].functionName, events[sent].stringParameter, SendMessageOptions.RequireReceiver);
                return played >= clip.length;
            });
        }
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100f;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public class CanvasRenderer : Component
    {
        // Set by Graphic.CrossFadeAlpha.
        internal float alpha = 1f;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class GUILayout
    {
        // Nothing is drawn, so the button is never clicked.
        public static bool Button(string text) => false;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static uint usedHeapSize => (uint)System.Math.Min(System.GC.GetTotalMemory(false), uint.MaxValue);
    }
}
