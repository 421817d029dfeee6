// Stand-in for the Unity engine's Camera and RectTransformUtility: renders nothing, keeps its settings and maps
// screen and world points for real (full-screen viewport, orthographic or 60° perspective).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float FieldOfView = 60f;
        float? m_Aspect;

        // The first enabled camera tagged "MainCamera" on an active object; one is made when the scene has none.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                go.transform.position = new Vector3(0f, 0f, -10f);
                var cam = go.AddComponent<Camera>();
                cam.orthographic = true;
                return cam;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public float aspect
        {
            get => m_Aspect ?? (float)PixelWidth / PixelHeight;
            set => m_Aspect = value;
        }

        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Draws nothing.
        public void Render() { }

        // Half height of the view at distance z in front of the camera.
        float HalfHeight(float z) => orthographic ? orthographicSize : z * System.MathF.Tan(FieldOfView * 0.5f * System.MathF.PI / 180f);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var local = new Vector3((position.x / PixelWidth * 2f - 1f) * hw, (position.y / PixelHeight * 2f - 1f) * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Quaternion q = transform.rotation;
            Vector3 local = new Quaternion(-q.x, -q.y, -q.z, q.w) * (position - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            return new Vector3((local.x / hw + 1f) * 0.5f * PixelWidth, (local.y / hh + 1f) * 0.5f * PixelHeight, local.z);
        }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Casts the ray through screenPoint (from cam, or straight into the screen without one) onto the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Vector3 origin, dir;
            if (cam == null) { origin = new Vector3(screenPoint.x, screenPoint.y, -100f); dir = Vector3.forward; }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
                dir = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane + 1f)) - origin;
            }
            Vector3 n = rect.rotation * new Vector3(0f, 0f, -1f), d = rect.position - origin;
            float denom = dir.x * n.x + dir.y * n.y + dir.z * n.z;
            if (System.Math.Abs(denom) < 1e-6f) return false;
            float t = (d.x * n.x + d.y * n.y + d.z * n.z) / denom;
            if (t < 0f) return false;
            worldPoint = origin + dir * t;
            return true;
        }
    }
}
