/*
 * Keeps one scene-wide registry of editor sprites, split into two tables keyed by asset name:
 * general sprites and target sprites. Awake fills both dictionaries from the inspector arrays and
 * publishes the instance through the static current accessor. OnDestroy clears that accessor, so
 * lookups through current only work between those two events. Both public lookups share one
 * private helper, which can return a new Sprite built over the same texture region instead of the
 * stored one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    //=========================================================================
    // LEAssets
    //=========================================================================
    public class LEAssets : MonoBehaviour
    {
        /// <summary>
        /// Last instance to run Awake; null before any Awake and after OnDestroy.
        /// </summary>
        static LEAssets _current = null;

        public Sprite[] sprites;
        public Sprite[] targets;

        Dictionary<string, Sprite> _sprites;
        Dictionary<string, Sprite> _targets;

        #region Init / Deinit -----------------------------------------------
        public static LEAssets current
        {
            get { return _current; }
        }

        void Awake()
        {
            _current = this;

            _sprites = new Dictionary<string, Sprite>();
            // Null array slots are skipped with a warning. Two sprites with the same name make
            // Dictionary.Add throw, which stops the rest of Awake.
            for (int i = 0, imax = sprites.Length; i < imax; i++)
            {
                var sprite = sprites[i];
                if (sprite != null)
                {
                    _sprites.Add(sprite.name, sprite);
                }
                else
                {
                    UnityEngine.Debug.LogWarningFormat("[LEAssets::Awake] Missing texture asset at index({0})!", i);
                }
            }

            _targets = new Dictionary<string, Sprite>();
            for (int i = 0, imax = targets.Length; i < imax; i++)
            {
                var target = targets[i];
                if (target != null)
                {
                    _targets.Add(target.name, target);
                }
                else
                {
                    UnityEngine.Debug.LogWarningFormat("[LEAssets::Awake] Missing target asset at index({0})!", i);
                }
            }
        }

        void OnDestroy()
        {
            _current = null;
        }
        #endregion ----------------------------------------------------------

        #region Functions ---------------------------------------------------
        public Sprite GetSprite(string name, bool clone = false)
        {
            return GetSprite(_sprites, name, clone);
        }

        public Sprite GetTargetSprite(string name, bool clone = false)
        {
            return GetSprite(_targets, name, clone);
        }

        Sprite GetSprite(Dictionary<string, Sprite> sprites, string name, bool clone)
        {
            Sprite sprite = null;

            if (sprites.TryGetValue(name, out sprite))
            {
                if (clone && sprite != null)
                {
                    // Sprite.pivot is in pixels while Sprite.Create takes a normalized pivot, so
                    // it is divided by the rect size: a pivot of (32, 16) in a 64 by 32 rect
                    // becomes (0.5, 0.5).
                    sprite = Sprite.Create(sprite.texture, sprite.textureRect, new Vector2(sprite.pivot.x / sprite.textureRect.width, sprite.pivot.y / sprite.textureRect.height));
                }
            }
            else
            {
                // An unknown name logs a warning and returns null rather than throwing.
                UnityEngine.Debug.LogWarningFormat("[LEAssets::GetSprite] Can not find sprite asset with name({0})!", name);
            }

            return sprite;
        }
        #endregion ----------------------------------------------------------
    }
}
