using UnityEngine;

namespace QuabeRex
{
    /// <summary>
    /// Sits on the main camera and sizes its orthographic view to the design resolution: the whole
    /// design width always shows, and the design height too when the screen is not narrower.
    /// cameraSize is the view in world units, centred on the camera.
    /// </summary>
    public class CameraAdapter : MonoBehaviour
    {
        public float designWidth = 750;
        public float designHeight = 1334;
        public float pixelsPerUnit = 100;

        private Rect _cameraSize;
        private bool _adapted;

        public Rect cameraSize
        {
            get
            {
                Adapt();
                return _cameraSize;
            }
        }

        void Awake()
        {
            Adapt();
        }

        /// <summary>How many times the view is taller than the design height, rounded (at least 1).</summary>
        public int cameraScales()
        {
            return Mathf.Max(1, Mathf.RoundToInt(cameraSize.height * pixelsPerUnit / designHeight));
        }

        private void Adapt()
        {
            if (_adapted)
            {
                return;
            }
            _adapted = true;
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : designWidth / designHeight;
            float height = designHeight / pixelsPerUnit;
            if (aspect < designWidth / designHeight)
            {
                height = designWidth / pixelsPerUnit / aspect;
            }
            float width = height * aspect;
            _cameraSize = new Rect(-width / 2, -height / 2, width, height);
            Camera cam = GetComponent<Camera>();
            if (cam != null)
            {
                cam.orthographicSize = height / 2;
            }
        }
    }
}
