using UnityEngine;

namespace QuabeRex.Utils
{
    public static class ConstantUtils
    {
        /// <summary>Tint of the blurred backgrounds behind full-screen boxes.</summary>
        public static readonly Color UI_GaussianBlur_Color = new Color(0.7f, 0.7f, 0.7f, 1f);

        /// <summary>Scale of a world-space skeleton placed in the UI: one unit is 100 UI pixels.</summary>
        public static readonly Vector3 UI_Spine_Scale = new Vector3(100f, 100f, 1f);
    }
}
