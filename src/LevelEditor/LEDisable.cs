/*
 * Marks a cell as closed by writing "enable": false into its data, and hides the cell's tile for
 * as long as the property stays on it. It carries no value, so any two are equal and copying only
 * checks the kind.
 */
using QuabeRex.Utils;

namespace LevelEditor
{
    /// <summary>
    /// Closes the cell (stored as "enable": false). It excludes every other property and hides
    /// the tile while present.
    /// </summary>
    public class LEDisable : LECellProperty
    {
        public override string PropertyName() { return "Disable"; }

        public override bool Equals(LECellProperty other) { return other is LEDisable; }

        public override void OnAddToCell()
        {
            base.OnAddToCell();
            var cellView = this.cellView;
            if (cellView != null) cellView.SetTileVisible(false);
        }

        public override void OnRemoveFromCell()
        {
            base.OnRemoveFromCell();
            var cellView = this.cellView;
            if (cellView != null) cellView.SetTileVisible(true);
        }

        public override bool CopyFrom(LECellProperty other)
        {
            return other is LEDisable && base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            var enable = cellData["enable"];
            // Only an explicit false matches; a missing key or "enable": true leaves the cell
            // open.
            return enable != null && !enable.b;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            // Without that flag it returns false before the base read runs.
            return CanDeserialize(cellData) && base.Deserialize(cellData);
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("enable", false);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            // The key is removed rather than set to true.
            cellData.Remove("enable");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEDisable"));
            base.UpdateView();
        }
    }
}
