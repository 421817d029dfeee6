/*
 * Flags a cell as a shaft and carries no data of its own. The JSON holds only "isShaft": true, and
 * the flag must be true, not just present, for the property to load. While attached it hides the
 * cell's tile and shows it again on removal. In the scene it rotates its sprite to follow the
 * cell's direction.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LEShaft : LECellProperty
    {
        public override string PropertyName() { return "Shaft"; }

        /// <summary>
        /// Any two shafts are equal because the property carries no fields.
        /// </summary>
        public override bool Equals(LECellProperty other) { return other is LEShaft; }

        public override void OnAddToCell()
        {
            // The base handler runs first, then the tile is hidden; a property not attached to a
            // cell skips the tile step.
            base.OnAddToCell();
            var cellView = this.cellView;
            if (cellView != null)
            {
                cellView.SetTileVisible(false);
            }
        }

        public override void OnRemoveFromCell()
        {
            base.OnRemoveFromCell();
            var cellView = this.cellView;
            if (cellView != null)
            {
                cellView.SetTileVisible(true);
            }
        }

        public override void OnCellDirectionChanged(Direction direction)
        {
            // The argument is ignored; UpdateView reads the direction from cellView itself.
            UpdateView();
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var shaft = other as LEShaft;
            if (shaft == null)
            {
                return false;
            }
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            var isShaft = cellData["isShaft"];
            return isShaft != null && isShaft.b;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var isShaft = cellData["isShaft"];
            if (isShaft != null && isShaft.b)
            {
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("isShaft", true);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("isShaft");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEShaft", false));
            
            var newAngles = new Vector3(0, 0, 0);
            if (!this.isUI)
            {
                // Rotation follows the cell: Up 180, Left 270, Right 90, and Down or anything else
                // 0; in the UI the angle stays 0.
                switch (this.cellView.direction)
                {
                    case Direction.Up:
                        newAngles.z = 180;
                        break;
                    case Direction.Left:
                        newAngles.z = 270;
                        break;
                    case Direction.Right:
                        newAngles.z = 90;
                        break;
                    default:
                        newAngles.z = 0;
                        break;
                }
            }
            this.transform.localEulerAngles = newAngles;
            base.UpdateView();
        }
    }
}
