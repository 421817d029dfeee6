/*
 * Teleporter property of an editor cell, carrying an integer ID whose parity marks an entrance
 * (odd) or an exit (even). The ID is edited through an input view and stored under the teleId key
 * of the cell's JSON, before the base class handles the rest. UpdateView picks the In or Out
 * sprite, offsets and rotates it by the cell's direction, and draws the ID flag outside UI views;
 * it reruns on every direction change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
    //=========================================================================
    // LETeleporter
    //=========================================================================
    public class LETeleporter : LECellProperty
    {
        [SerializeField]
        int _id = 1;

        public int id
        {
            get { return _id; }
        }

        public bool isIn
        {
            // Odd IDs are entrances and even IDs are exits: 3 gives true, 4 gives false.
            get { return (_id % 2) == 1; }
        }

        public LETeleporter() { }

        public override string PropertyName() { return "Teleporter"; }

        /// <summary>
        /// Two teleporters count as equal when their IDs match; any other property type is unequal.
        /// </summary>
        public override bool Equals(LECellProperty other)
        {
            if ((other is LETeleporter))
            {
                var p = (other as LETeleporter);
                return p._id == _id;
            }

            return false;
        }

        public override void OnCellDirectionChanged(Direction direction)
        {
            UpdateView();
        }

        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            var views = base.GetPropertyInfoView(true);

            var idView = PropertyViewManager.Current.CreateInputView(-1f);
            
            System.Action<string> onEndEdit = (text) =>
            {
                // The typed text is ignored; the view's numeric value is read and clamped to at
                // least 1, so entering 0 or -5 stores 1.
                this._id = Mathf.Max(1, idView.numberValue);
            };

            idView.SetView("ID", _id.ToString(), true, onEndEdit);
            views.Add(idView.transform as RectTransform);

            return views;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var prop = other as LETeleporter;
            if (prop == null)
            {
                return false;
            }

            this._id = prop._id;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["teleId"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            // If teleId is absent, this returns false without touching _id or the base state.
            var json = cellData["teleId"];
            if (json != null)
            {
                _id = json.i;
                return base.Deserialize(cellData);
            }

            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("teleId", _id);
            return base.Serialize(cellData);
        }

        /// <summary>
        /// Only the teleId key is removed; the base class is not asked to remove its own keys.
        /// </summary>
        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("teleId");
        }

        protected override void UpdateView()
        {
            var spriteName = "LETeleporter";
            if (isIn)
            {
                spriteName += "_In";
            }
            else
            {
                spriteName += "_Out";
            }

            SetSprite(LEAssets.current.GetSprite(spriteName));

            // This vector is assigned to localPosition below. Its z keeps the current depth, and x
            // or y get a 0.3 offset whose sign depends on the direction and on entrance or exit.
            var eulerAngles = new Vector3(0.0f, 0.0f, transform.localPosition.z);
            var rotation = new Vector3(0.0f, 0.0f, 0.0f);

            if (!isUI)
            {
                switch (cellView.direction)
                {
                    // Example: facing Up, an entrance sits at y = 0.3 and an exit at y = -0.3,
                    // both turned 180 degrees. The default case covers any direction not listed.
                    case Direction.Up:
                        eulerAngles.y = isIn ? 0.3f : -0.3f;
                        rotation.z = 180.0f;
                        break;
                    case Direction.Left:
                        eulerAngles.x = isIn ? -0.3f : 0.3f;
                        rotation.z = 270.0f;
                        break;
                    case Direction.Right:
                        eulerAngles.x = isIn ? 0.3f : -0.3f;
                        rotation.z = 90.0f;
                        break;
                    default:
                        eulerAngles.y = isIn ? -0.3f : 0.3f;
                        rotation.z = 0.0f;
                        break;
                }
            }

            transform.localPosition = eulerAngles;
            transform.localEulerAngles = rotation;
                        
            // Outside UI views, the flag sits just in front of the sprite at y = ±0.3 in its local
            // space. UI views have any existing flag removed instead.
            if (!isUI)
            {
                AddIDFlag(_id, transform, new Vector3(0.0f, isIn ? 0.3f : -0.3f, -0.00001f), "IDFlag");
            }
            else
            {
                RemoveIDFlag(transform, "IDFlag");
            }

            base.UpdateView();
        }
    }
}
