using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>Transform helpers; positions are local (in the parent's space) unless isLocal is false.</summary>
    public static class TransformUtil
    {
        /// <summary>Puts child under parent; by default it keeps its local position, rotation and scale.</summary>
        public static void AddChild(this Transform parent, Transform child, bool worldPositionStays = false)
        {
            child.SetParent(parent, worldPositionStays);
        }

        /// <summary>Detaches and destroys every child.</summary>
        public static void RemoveAllChildren(this Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                Transform child = parent.GetChild(i);
                child.SetParent(null, false);
                Object.Destroy(child.gameObject);
            }
        }

        public static void SetPositionX(this Transform t, float x, bool isLocal = true)
        {
            Vector3 p = isLocal ? t.localPosition : t.position;
            p.x = x;
            Set(t, p, isLocal);
        }

        public static void SetPositionY(this Transform t, float y, bool isLocal = true)
        {
            Vector3 p = isLocal ? t.localPosition : t.position;
            p.y = y;
            Set(t, p, isLocal);
        }

        public static void SetPositionZ(this Transform t, float z, bool isLocal = true)
        {
            Vector3 p = isLocal ? t.localPosition : t.position;
            p.z = z;
            Set(t, p, isLocal);
        }

        public static void SetPositionXY(this Transform t, float x, float y, bool isLocal = true)
        {
            Vector3 p = isLocal ? t.localPosition : t.position;
            p.x = x;
            p.y = y;
            Set(t, p, isLocal);
        }

        /// <summary>Swaps the local x and y of two transforms; each keeps its own z.</summary>
        public static void SwapPositionXY(this Transform a, Transform b)
        {
            Vector3 pa = a.localPosition;
            Vector3 pb = b.localPosition;
            a.localPosition = new Vector3(pb.x, pb.y, pa.z);
            b.localPosition = new Vector3(pa.x, pa.y, pb.z);
        }

        private static void Set(Transform t, Vector3 p, bool isLocal)
        {
            if (isLocal) t.localPosition = p; else t.position = p;
        }
    }
}
