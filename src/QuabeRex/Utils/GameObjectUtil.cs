using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>Sorting of an object and its children's renderers.</summary>
    public static class GameObjectUtil
    {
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
