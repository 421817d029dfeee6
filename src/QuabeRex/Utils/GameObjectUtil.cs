using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace QuabeRex.Utils
{
    /// <summary>Look helpers over an object and its children: alpha, sorting layer and order.</summary>
    public static class GameObjectUtil
    {
        /// <summary>Makes the object invisible (alpha 0) while it stays active, e.g. before a fade-in.</summary>
        public static void Hide(this GameObject go)
        {
            SetAlpha(go, 0f);
        }

        /// <summary>Sets the alpha of every sprite, UI graphic, text mesh and skeleton in the object and its children.</summary>
        public static void SetAlpha(this GameObject go, float alpha)
        {
            foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Color c = sr.color;
                c.a = alpha;
                sr.color = c;
            }
            foreach (Graphic g in go.GetComponentsInChildren<Graphic>(true))
            {
                Color c = g.color;
                c.a = alpha;
                g.color = c;
            }
            foreach (TextMesh m in go.GetComponentsInChildren<TextMesh>(true))
            {
                Color c = m.color;
                c.a = alpha;
                m.color = c;
            }
            foreach (SkeletonRenderer sk in go.GetComponentsInChildren<SkeletonRenderer>(true))
            {
                if (sk.skeleton != null) sk.skeleton.A = alpha;
            }
        }

        public static void SetSortingLayer(this GameObject go, string layerName)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) r.sortingLayerName = layerName;
        }

        public static void SetSortingLayer(this Component c, string layerName)
        {
            SetSortingLayer(c.gameObject, layerName);
        }

        public static void SetSortingOrder(this GameObject go, int order)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) r.sortingOrder = order;
        }
    }
}
