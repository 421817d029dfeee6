/*
 * Attaches a numeric ID to a level-editor cell and keeps it in the cell's JSON as a flat integer
 * under "cameraMoveToId". The same key decides whether a cell carries this property. Serialize
 * writes it back and RemoveSelfFromCellData deletes it. The editor panel edits the number through
 * one input field, and outside the UI the cell shows it as an ID flag.
 */
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class LEMoveToCamera : LECellProperty
    {
        [SerializeField] private int _id;

        public override string PropertyName() { return "MoveToCamera"; }

        public override System.Collections.Generic.List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            var ret = base.GetPropertyInfoView(true);
            
            var idView = PropertyViewManager.Current.CreateInputView();
            // The input callback ignores its string argument and reads the parsed number back from
            // the view, so _id changes on every edit.
            System.Action<string> action = (a) =>
            {
                this._id = idView.numberValue;
            };
            idView.SetView("ID", this._id.ToString(), true, action);
            ret.Add(idView.transform as RectTransform);
            
            return ret;
        }

        public override bool Equals(LECellProperty other)
        {
            if (other is LEMoveToCamera)
            {
                var othe = other as LEMoveToCamera;
                return othe._id == this._id;
            }
            return false;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var prop = other as LEMoveToCamera;
            if (prop == null)
            {
                return false;
            }
            _id = prop._id;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["cameraMoveToId"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var cameraMoveToId = cellData["cameraMoveToId"];
            if (cameraMoveToId != null)
            {
                // Takes the integer value of the node; a cell passes CanDeserialize only when this
                // key exists, so the null branch below only runs when called without that check.
                _id = cameraMoveToId.i;
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("cameraMoveToId", _id);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("cameraMoveToId");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEMoveToCamera", false));
            // Outside the editor UI the flag sits 0.3 units left of the cell centre with a tiny
            // negative z offset; in the UI the flag is removed so only the sprite shows.
            if (!this.isUI)
            {
                LECellProperty.AddIDFlag(this._id, this.transform, new Vector3(-0.3f, 0, -0.00001f), "IDFlag");
            }
            else
            {
                LECellProperty.RemoveIDFlag(this.transform, "IDFlag");
            }
            base.UpdateView();
        }
    }
}
