/*
 * Base component for the level editor's per-cell properties, which sit as children of an
 * LECellView. Subclasses override the virtual hooks to compare, copy, build property-panel views,
 * and read or write their own keys in a cell's MTJSONObject. The subclasses shown set their fields
 * first and then call the base version, which validates dependencies and redraws once Start has
 * run. Rendering switches between a UI Image and a SpriteRenderer depending on whether the owning
 * cell is in UI mode. Static helpers cover the four directions, which property pairs exclude each
 * other, which element types are triggers, and a numbered ID flag drawn over a transform.
 */
using QuabeRex.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class LECellProperty : MonoBehaviour
    {
        public static Direction[] fourDirections = new Direction[] { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
        /// <summary>
        /// Returns the position of dir in fourDirections, so Left gives 2. Any direction outside
        /// the four gives defaultIndex.
        /// </summary>
        public static int GetFourDirectionIndex(Direction dir, int defaultIndex)
        {
            for (int i = 0, iMax = fourDirections.Length; i<iMax; ++i)
            {
                if(fourDirections[i] == dir)
                {
                    return i;
                }
            }
            return defaultIndex;
        }

        private static string[] _fourDirectionNames;

        /// <summary>
        /// The names are built lazily in the same order as fourDirections, so name index i matches
        /// GetFourDirectionIndex. The same array is returned on every call and is shared by all
        /// callers.
        /// </summary>
        public static string[] GetFourDirectionNames()
        {
            if(_fourDirectionNames == null)
            {
                _fourDirectionNames = new string[fourDirections.Length];
                for (int i = 0, iMax = fourDirections.Length; i < iMax; ++i)
                {
                    _fourDirectionNames[i] = fourDirections[i].ToString();
                }
            }
            return _fourDirectionNames;
        }

        /// <summary>
        /// The camera checks come first, so a camera pairs with anything, even a shaft or a
        /// disable. Otherwise a shaft or a disable on either side, including two of the same kind,
        /// makes the pair exclusive, and every other pair is compatible.
        /// </summary>
        public static bool isExclusive(LECellProperty a, LECellProperty b)
        {
            if(a is LECamera)
            {
                return false;
            }
            if (b is LECamera)
            {
                return false;
            }
            if(a is LEShaft || b is LEShaft)
            {
                return true;
            }

            if (a is LEDisable || b is LEDisable)
            {
                return true;
            }

            return false;
        }

        public static bool isTrigger(ElementType type)
        {
            switch(type)
            {
                case ElementType.JamJar:
                case ElementType.PopcornBucket:
                case ElementType.BubbleNozzle:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the flag child, a sprite plus a "TextID" TextMesh, only when the parent has no
        /// child with this name. Otherwise it reuses that child and just updates the text,
        /// position, scale and rotation.
        /// </summary>
        public static void AddIDFlag(int id, Transform parent, Vector3 pos, string name = "IDFlag")
        {
            TextMesh textComponent = null;
            Transform idFlagTrans = parent.Find(name);
            if (idFlagTrans == null)
            {
                SpriteRenderer idFlag = new GameObject(name).AddComponent<SpriteRenderer>();
                idFlag.sprite = LEAssets.current.GetSprite("LEIDFlag");
                idFlagTrans = idFlag.transform;
                idFlagTrans.SetParent(parent, false);
                textComponent = (new GameObject("TextID")).AddComponent<TextMesh>();
                textComponent.characterSize = 0.2f;
                textComponent.anchor = TextAnchor.MiddleCenter;
                textComponent.richText = false;
                textComponent.color = Color.black;
                // SetParent is called with worldPositionStays false, so this local position is
                // kept as the text's offset under the flag.
                textComponent.transform.localPosition = new Vector3(0,0,-0.00001f);
                textComponent.transform.SetParent(idFlagTrans, false);
            }
            else
            {
                textComponent = idFlagTrans.GetComponentInChildren<TextMesh>();
            }

            textComponent.text = id.ToString();
            idFlagTrans.localPosition = pos;
            // Each axis becomes 1 or -1 by the sign of the parent's scale. A mirrored parent, say
            // x = -2, gives the flag x = -1, so the text is not shown mirrored.
            Vector3 scale = parent.localScale;
            scale.x = scale.x < 0 ? -1 : 1;
            scale.y = scale.y < 0 ? -1 : 1;
            scale.z = scale.z < 0 ? -1 : 1;
            idFlagTrans.localScale = scale;
            // Cancels the parent's z rotation to keep the flag upright, so a parent at 90 degrees
            // gives the flag -90. When exactly one of x and y is mirrored the rotation runs the
            // other way, so the sign is flipped back.
            float eulerAnlge = -parent.localEulerAngles.z;
            if (scale.x * scale.y < 0)
            {
                eulerAnlge = -eulerAnlge;
            }
            idFlagTrans.localEulerAngles = new Vector3(0, 0, eulerAnlge);
        }

        public static void RemoveIDFlag(Transform parent, string name = "IDFlag")
        {
            Transform idFlagTrans = parent.Find(name);
            if (idFlagTrans != null)
            {
                GameObject.Destroy(idFlagTrans.gameObject);
            }
        }

        public LECellView cellView
        {
            get
            {
                Transform parent = transform.parent;
                if (parent != null)
                {
                    return parent.GetComponent<LECellView>();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A property with no parent cell counts as UI, so a detached item draws with an Image.
        /// </summary>
        public bool isUI
        {
            get
            {
                LECellView cell = cellView;
                if(cell != null)
                {
                    return cell.isUI;
                }
                return true;
            }
        }

        #region Life cycle
        protected bool _isStarted;
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Destroying the component also takes it out of its cell through RemoveSelfFromCell.
        /// </summary>
        protected virtual void OnDestroy()
        {
            RemoveSelfFromCell();
        }

        /// <summary>
        /// Draws the first view, then sets _isStarted so later CopyFrom and Deserialize calls
        /// redraw at once.
        /// </summary>
        protected virtual void Start()
        {
            UpdateView();
            _isStarted = true;
        }
        #endregion

        public void SetSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                sprite = LEAssets.current.GetSprite("Image_Error");
            }
            var uiImage = gameObject.GetComponent<Image>();
            var spriteRender = gameObject.GetComponent<SpriteRenderer>();
            if (isUI)
            {
                if (spriteRender != null)
                {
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

        /// <summary>
        /// Tints whichever renderer SetSprite left, checking the SpriteRenderer first. With neither
        /// renderer present nothing changes.
        /// </summary>
        public void SetSpriteColor(Color color)
        {
            SpriteRenderer spriteRender = gameObject.GetComponent<SpriteRenderer>();
            if (spriteRender != null)
            {
                spriteRender.color = color;
            }
            else
            {
                Image uiImage = gameObject.GetComponent<Image>();
                if (uiImage != null)
                {
                    uiImage.color = color;
                }
            }
        }

        public void RemoveSelfFromCell()
        {
            LECellView cell = cellView;
            // Acts only when the cell holds this very instance, but the removal itself is by
            // runtime type.
            if (cell != null && cell.HasProperty(this))
            {
                cell.RemoveProperty(this.GetType());
            }
        }

        public virtual void OnAddToCell() 
        {
            ValidateDependencies();
        }
        public virtual void OnRemoveFromCell() { }

        public virtual void OnCellDirectionChanged(Direction direction) { }

        public virtual bool UpdateDirection(Direction direction, bool isOut, bool reset)
        {
            return false;
        }

        /// <summary>
        /// In these shorthands, the one-argument form means not outgoing with reset. The
        /// two-argument form means no reset, and the base override reports no change.
        /// </summary>
        public bool UpdateDirection(Direction direction) { return UpdateDirection(direction, false, true); }

        public bool UpdateDirection(Direction direction, bool isOut) { return UpdateDirection(direction, isOut, false); }

        public virtual string PropertyName()
        {
            return "Cell Property";
        }

        public virtual List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            List<RectTransform> result = new List<RectTransform>();
            if(includeTitle)
            {
                result.Add(PropertyViewManager.Current.CreatePropertyTitleView(PropertyName()).transform as RectTransform);
            }
            return result;
        }

        /// <summary>
        /// Subclasses copy their own fields before calling this, so the redraw sees the new values.
        /// Before Start the redraw is left to Start.
        /// </summary>
        public virtual bool CopyFrom(LECellProperty other)
        {
            ValidateDependencies();
            if(_isStarted)
            {
                UpdateView();
            }
            return true;
        }

        /// <summary>
        /// The base accepts any cell data, while the subclasses shown require their own key.
        /// </summary>
        public virtual bool CanDeserialize(MTJSONObject cellData)
        {
            return true;
        }

        public virtual bool Deserialize(MTJSONObject cellData)
        {
            if (_isStarted)
            {
                UpdateView();
            }
            return true;
        }

        public virtual bool Serialize(MTJSONObject cellData)
        {
            return true;
        }

        public virtual void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            
        }

        /// <summary>
        /// Default equality is identity, and the subclasses shown compare their fields instead.
        /// </summary>
        public virtual bool Equals(LECellProperty other)
        {
            return other == this;
        }

        public virtual bool CheckDependencies()
        {
            return true;
        }

        public virtual void ValidateDependencies()
        {
            
        }

        protected virtual void UpdateView()
        {

        }
    }
}
