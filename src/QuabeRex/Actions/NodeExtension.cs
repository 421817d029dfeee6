using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace QuabeRex.Actions
{
    /// <summary>Opacity (0 to 255) and visibility of display objects, as the actions use them.</summary>
    public static class NodeExtension
    {
        public static void setOpacity(this GameObject go, int opacity)
        {
            go.SetAlpha(Mathf.Clamp(opacity, 0, 255) / 255f);
        }

        public static void setTextOpacity(this Text text, int opacity)
        {
            Color c = text.color;
            c.a = Mathf.Clamp(opacity, 0, 255) / 255f;
            text.color = c;
        }

        /// <summary>Shows or hides the object's renderers; the object stays active and keeps running.</summary>
        public static void setVisible(this GameObject go, bool visible)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
        }
    }
}
