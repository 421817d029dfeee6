/*
 * Marks a cell as a level exit with a boolean "isExit" key and draws its sprite just outside the
 * cell, on the side the cell's direction points to. It carries no data of its own, so any two
 * exits are equal and copying only checks the source type.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LEExit : LECellProperty
    {
        public override string PropertyName()
        {
            return "Exit";
        }

        public override bool Equals(LECellProperty other)
        {
            return other is LEExit;
        }

        /// <summary>
        /// Placement depends on the cell's direction, so a direction change redraws.
        /// </summary>
        public override void OnCellDirectionChanged(Direction direction)
        {
            UpdateView();
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var gtt = other as LEExit;
            if (gtt == null)
            {
                return false;
            }

            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["isExit"];
            // A key that is present but false counts as no exit.
            return jsonElement != null && jsonElement.b;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["isExit"];
            if (jsonElement != null && jsonElement.b)
            {
                return base.Deserialize(cellData);
            }

            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            // Always writes true; the exit is removed through RemoveSelfFromCellData, which
            // deletes the key.
            cellData.Set("isExit", true);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("isExit");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEExit"));

            var position = new Vector3(0, 0, transform.localPosition.z);
            var rotation = new Vector3(0, 0, 0);
            // On the grid the sprite sits 0.7 from the cell centre toward the direction, past the
            // cell edge at 0.5, and is turned to match; Down and any other value take the default
            // case. In the UI it stays centred and unrotated.
            if (!isUI)
            {
                switch (cellView.direction)
                {
                    case Direction.Up:
                        position.y = 0.7f;
                        rotation.z = 180f;
                        break;
                    case Direction.Left:
                        position.x = -0.7f;
                        rotation.z = 270f;
                        break;
                    case Direction.Right:
                        position.x = 0.7f;
                        rotation.z = 90f;
                        break;
                    default:
                        position.y = -0.7f;
                        rotation.z = 0f;
                        break;
                }
            }
            transform.localPosition = position;
            transform.localEulerAngles = rotation;

            base.UpdateView();
        }
    }
}
