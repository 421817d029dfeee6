/*
 * Marks a cell with a nozzle on one of its four sides and stores that side as an index into
 * LECellProperty.fourDirections. The JSON holds the actual Direction value in a nested "nozzle"
 * dict under "position". Deserialize converts that value back to an index and Serialize converts
 * the index to a Direction, so the index itself never reaches the file. UpdateView turns the same
 * index into a rotation and, in the scene, an offset toward that side.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LENozzle : LECellProperty
    {
        /// <summary>
        /// Index into fourDirections, not a Direction value; the same 1 is passed as the second
        /// argument to GetFourDirectionIndex in Deserialize.
        /// </summary>
        [SerializeField] private int _positionIndex = 1;

        public override string PropertyName() { return "Nozzle"; }

        public override bool Equals(LECellProperty other)
        {
            if (other is LENozzle)
            {
                var nozzle = other as LENozzle;
                return nozzle._positionIndex == this._positionIndex;
            }
            return false;
        }

        public override System.Collections.Generic.List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            var ret = base.GetPropertyInfoView(true);
            
            var dirView = PropertyViewManager.Current.CreateDropdownView();
            var dirEvent = new Dropdown.DropdownEvent();
            dirEvent.AddListener((value) => {
                // The dropdown index is stored as is, so this relies on the names from
                // GetFourDirectionNames lining up with fourDirections by position.
                this._positionIndex = value;
            });
            dirView.SetView("Position", LECellProperty.GetFourDirectionNames(), this._positionIndex, dirEvent);
            ret.Add(dirView.transform as RectTransform);
            
            return ret;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var prop = other as LENozzle;
            if (prop == null)
            {
                return false;
            }
            _positionIndex = prop._positionIndex;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["nozzle"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var nozzle = cellData["nozzle"];
            if (nozzle != null)
            {
                this._positionIndex = LECellProperty.GetFourDirectionIndex((Direction)nozzle.GetInt("position"), 1);
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            var nozzle = cellData["nozzle"];
            // An existing "nozzle" dict is reused so any other keys in it survive; a missing or
            // non-dict value is replaced with a new dict added to the cell.
            if (nozzle == null || nozzle.isDict == false)
            {
                nozzle = MTJSONObject.CreateDict();
                cellData.Add("nozzle", nozzle);
            }
            nozzle.Set("position", (int)LECellProperty.fourDirections[this._positionIndex]);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("nozzle");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LENozzle", false));
            
            var newAngles = new Vector3(0, 0, 0);
            var newPos = new Vector3(0, 0, this.transform.localPosition.z);
            // Each side gets a rotation and, in the scene only, a 0.7-unit offset toward that
            // side, e.g. Left gives z-angle 270 and x = -0.7. Up and any other value fall to the
            // default, 180 degrees and y = 0.7. In UI mode x and y stay 0, and only the current z
            // is kept.
            switch (LECellProperty.fourDirections[this._positionIndex])
            {
                case Direction.Down:
                    if(!this.isUI) newPos.y = -0.7f;
                    break;
                case Direction.Left:
                    newAngles.z = 270;
                    if(!this.isUI) newPos.x = -0.7f;
                    break;
                case Direction.Right:
                    newAngles.z = 90;
                    if(!this.isUI) newPos.x = 0.7f;
                    break;
                default:
                    newAngles.z = 180;
                    if(!this.isUI) newPos.y = 0.7f;
                    break;
            }
            this.transform.localEulerAngles = newAngles;
            this.transform.localPosition = newPos;
            base.UpdateView();
        }
    }
}
