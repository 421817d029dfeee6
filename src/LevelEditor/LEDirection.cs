/*
 * Holds one of the four side directions as a cell property, saves it as an int under "direction",
 * and keeps the owning cell's facing and its own arrow sprite in step with it. Strokes, the
 * dropdown, copying and reading saved data all change the value through SetData, which drops
 * anything outside the four.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// The way the cell's content falls (stored as "direction"), one of the four side directions.
    /// The cell takes this facing while the property is on it.
    /// </summary>
    public class LEDirection : LECellProperty
    {
        [SerializeField]
        private Direction _direction = Direction.Down;

        public Direction direction { get { return _direction; } }

        public void SetData(Direction direction)
        {
            // GetFourDirectionIndex returns the fallback passed to it, -1 here, for a direction
            // outside the four, so such a value (None, say) leaves the property unchanged.
            if (GetFourDirectionIndex(direction, -1) == -1) return;
            _direction = direction;
            var cellView = this.cellView;
            // The cell's facing follows only while this property is actually on that cell; a
            // property not attached to it just keeps the value.
            if (cellView != null && cellView.HasProperty(this)) cellView.direction = _direction;
            // Before the component has started, the sprite and rotation are left alone here.
            if (_isStarted) UpdateView();
        }

        public override string PropertyName() { return "Direction"; }

        public override bool Equals(LECellProperty other)
        {
            var otherDirection = other as LEDirection;
            return otherDirection != null && otherDirection._direction == _direction;
        }

        public override void OnAddToCell()
        {
            base.OnAddToCell();
            var cellView = this.cellView;
            if (cellView != null) cellView.direction = _direction;
        }

        /// <summary>
        /// Returns true only when the facing changed, so a repeat of the current direction or the
        /// leaving half of a stroke counts as no change.
        /// </summary>
        public override bool UpdateDirection(Direction direction, bool isOut, bool reset)
        {
            // A stroke sets the facing from the way it enters the cell.
            if (isOut || direction == _direction || GetFourDirectionIndex(direction, -1) == -1) return false;
            SetData(direction);
            return true;
        }

        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            var view = base.GetPropertyInfoView(true);
            var dirView = PropertyViewManager.Current.CreateDropdownView();
            var onValueUpdate = new Dropdown.DropdownEvent();
            // The chosen index is looked up in fourDirections, so the dropdown's option order must
            // follow that array.
            onValueUpdate.AddListener(index => SetData(fourDirections[index]));
            dirView.SetView("Direction", GetFourDirectionNames(), GetFourDirectionIndex(_direction, 1), onValueUpdate);
            view.Add(dirView.transform as RectTransform);
            return view;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var otherDirection = other as LEDirection;
            if (otherDirection == null) return false;
            SetData(otherDirection._direction);
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["direction"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var json = cellData["direction"];
            if (json == null) return false;
            // A saved int outside the four is dropped by SetData, but the base read still runs and
            // decides the result.
            SetData((Direction)json.i);
            return base.Deserialize(cellData);
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("direction", (int)_direction);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("direction");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEDirection"));
            // Angles turn counterclockwise about z from Down, which needs no turn; for example
            // Right is Down turned 90 degrees, (0, -1) to (1, 0).
            float angle = 0;
            switch (_direction)
            {
                case Direction.Up: angle = 180; break;
                case Direction.Left: angle = 270; break;
                case Direction.Right: angle = 90; break;
            }
            transform.localEulerAngles = new Vector3(0, 0, angle);
            base.UpdateView();
        }
    }
}
