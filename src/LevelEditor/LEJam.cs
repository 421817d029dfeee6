/*
 * Marks a cell as holding jam through a boolean "Jam" key and draws a fixed sprite; it has no
 * data, so any two jams are equal and copying only checks the source type.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LEJam : LECellProperty
    {
        public override string PropertyName()
        {
            return "Jam";
        }

        public override bool Equals(LECellProperty other)
        {
            return other is LEJam;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var jepi = other as LEJam;
            if (jepi == null)
            {
                return false;
            }

            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["Jam"];
            // A key that is present but false counts as no jam.
            return jsonElement != null && jsonElement.b;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["Jam"];
            if (jsonElement != null && jsonElement.b)
            {
                return base.Deserialize(cellData);
            }

            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            // Always writes true; the key is deleted by RemoveSelfFromCellData instead.
            cellData.Set("Jam", true);
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("Jam");
        }

        protected override void UpdateView()
        {
            // The sprite does not depend on any state, so every jam looks the same on the grid and
            // in the UI.
            SetSprite(LEAssets.current.GetSprite("LEJam"));

            base.UpdateView();
        }
    }
}
