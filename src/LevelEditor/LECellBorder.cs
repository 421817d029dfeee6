/*
 * Edits one cell border, holding whether it is steady and its hit points, and stores them as
 * "isSteady" and "hp" in a dictionary. It derives straight from MonoBehaviour rather than the cell
 * property base and carries its own copy of the sprite-swapping logic. That logic chooses a UI
 * Image or a SpriteRenderer by whether the parent is a RectTransform.
 */
using QuabeRex.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public partial class LECellBorder : MonoBehaviour
    {
        /// <summary>
        /// Set once Start has drawn the view. Deserialize redraws only after that, because before
        /// then Start will draw it.
        /// </summary>
        private bool _isStarted;

        [SerializeField] private bool _isSteady = true;
        [SerializeField] private int _hp;

        public string itemName { get { return "CellBorder"; } }
        public bool IsUI
        {
            get
            {
                Transform parent = transform.parent;
                return parent != null && parent is RectTransform;
            }
        }
        void Start()
        {
            UpdateView();
            _isStarted = true;
        }

        public bool Equals(LECellBorder other)
        {
            return other._isSteady == _isSteady && other._hp == _hp;
        }

        public void CopyFrom(LECellBorder other)
        {
            _isSteady = other._isSteady;
            _hp = other._hp;
        }

        public List<RectTransform> GetItemView()
        {
            // Yields no property views for the panel.
            List<RectTransform> result = new List<RectTransform>(0);
            return result;
        }

        public void Deserialize(MTJSONObject data)
        {
            // A missing entry becomes a steady border with 0 hp. The hp key is read even when
            // isSteady is true, though Serialize only writes it for non-steady borders.
            _isSteady = data.GetBool("isSteady", true);
            _hp = data.GetInt("hp", 0);
            if (_isStarted)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Writes into the given dictionary, or a new one when none is passed. A non-steady border
        /// with 2 hp gives isSteady false and hp 2, and a steady border drops any old hp key.
        /// </summary>
        public MTJSONObject Serialize(MTJSONObject data = null)
        {
            if (data == null)
            {
                data = MTJSONObject.CreateDict();
            }
            data.Set("isSteady", _isSteady);
            if (!_isSteady)
            {
                data.Set("hp", _hp);
            }
            else
            {
                data.Remove("hp");
            }
            return data;
        }
    }

    public partial class LECellBorder
    {
        void UpdateView()
        {
            // Looks up "LECellBorder_" plus hp, so the default 0 hp gives "LECellBorder_0".
            SetSprite(LEAssets.current.GetSprite("LE" + itemName + "_" + _hp));
        }

        private void SetSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                sprite = LEAssets.current.GetSprite("Image_Error");
            }
            var uiImage = gameObject.GetComponent<Image>();
            var spriteRender = gameObject.GetComponent<SpriteRenderer>();
            if (IsUI)
            {
                if (spriteRender != null)
                {
                    // Removed at once rather than at the end of the frame, as a GameObject cannot
                    // hold an Image and a SpriteRenderer at once.
                    GameObject.DestroyImmediate(spriteRender);
                }
                if (uiImage == null)
                {
                    uiImage = gameObject.AddComponent<Image>();
                }
                uiImage.sprite = sprite;
            }
            else
            {
                if (uiImage != null)
                {
                    GameObject.Destroy(uiImage);
                    GameObject.Destroy(gameObject.GetComponent<CanvasRenderer>());
                }
                if (spriteRender == null)
                {
                    spriteRender = gameObject.AddComponent<SpriteRenderer>();
                }
                spriteRender.sprite = sprite;
            }
        }
    }
}
