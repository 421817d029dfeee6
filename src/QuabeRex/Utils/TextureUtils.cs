using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuabeRex.Utils
{
    public static class TextureUtils
    {
        private static readonly Dictionary<string, Sprite> _stored = new Dictionary<string, Sprite>();

        /// <summary>
        /// Loads the background texture once (kept for later boxes), puts it on the image at alpha
        /// fromAlpha and enables it, then calls back; the caller fades it toward toAlpha.
        /// </summary>
        public static void StoreTextureAndEnable(Image image, string textureName, float fromAlpha, float toAlpha, Action callback)
        {
            Sprite sprite;
            if (!_stored.TryGetValue(textureName, out sprite) || sprite == null)
            {
                sprite = ResourceUtils.Load<Sprite>(textureName);
                if (sprite != null) _stored[textureName] = sprite;
            }
            if (image != null)
            {
                if (sprite != null) image.sprite = sprite;
                Color c = image.color;
                c.a = fromAlpha;
                image.color = c;
                image.enabled = true;
            }
            if (callback != null) callback();
        }
    }
}
