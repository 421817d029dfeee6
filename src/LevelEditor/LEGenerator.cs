/*
 * Gives a cell a generator with a numeric id stored under "generatorId" and draws it on the cell
 * edge opposite the cell's direction, with the id shown as a flag. A generator needs a direction
 * property on its cell: CheckDependencies reports whether one exists, and ValidateDependencies
 * adds one facing Down if it is missing. The id is edited through a number field in the property
 * panel and is the only value that is compared, copied and saved.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LEGenerator : LECellProperty
    {
        /// <summary>
        /// The id is always written, even when 0, so it survives the key-presence check in
        /// CanDeserialize.
        /// </summary>
        [SerializeField]
        int _id;

        public override bool Equals(LECellProperty other)
        {
            if (other is LEGenerator)
            {
                var otherGenerator = other as LEGenerator;
                return otherGenerator._id == _id;
            }
            return false;
        }

        public override void OnCellDirectionChanged(Direction direction)
        {
            UpdateView();
        }

        public override string PropertyName()
        {
            return "Generator";
        }

        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            var view = base.GetPropertyInfoView(true);

            {
                var idView = PropertyViewManager.Current.CreateInputView();
                // The callback ignores the text and rereads the parsed number from the captured
                // input field.
                System.Action<string> onValueUpdate = (string _) =>
                {
                    _id = idView.numberValue;
                };
                idView.SetView("ID", _id.ToString(), true, onValueUpdate);

                view.Add(idView.transform as RectTransform);
            }

            return view;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var cg = other as LEGenerator;
            if (cg == null)
            {
                return false;
            }

            _id = cg._id;

            return base.CopyFrom(other);
        }

        /// <summary>
        /// Without a cell view there is nothing to check, so the dependency counts as met.
        /// </summary>
        public override bool CheckDependencies()
        {
            var c = cellView;
            if (c != null)
            {
                return c.HasProperty<LEDirection>();
            }
            return true;
        }

        public override void ValidateDependencies()
        {
            var c = cellView;
            // A direction is added only when a cell view manager exists to create it; otherwise
            // the cell is left without one.
            if (c != null && !c.HasProperty<LEDirection>() && LECellViewManager.Current != null)
            {
                var di = LECellViewManager.Current.CreateCellProperty<LEDirection>();
                // Down matches the default case in UpdateView, so a generator given a fresh
                // direction sits on the top edge.
                di.SetData(Direction.Down);

                c.AddProperty(di, true);
            }
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["generatorId"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["generatorId"];
            if (jsonElement != null)
            {
                _id = jsonElement.i;

                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("generatorId", _id);

            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("generatorId");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LEGenerator"));

            var position = new Vector3(0, 0, transform.localPosition.z);
            var rotation = new Vector3(0, 0, 0);
            // Offsets run opposite to the direction. Pointing Up puts the sprite 0.5 below the
            // centre, on the lower edge, turned 180 degrees. Down and any other value put it on
            // the top edge, unrotated.
            if (!isUI)
            {
                switch (cellView.direction)
                {
                    case Direction.Up:
                        position.y = -0.5f;
                        rotation.z = 180f;
                        break;
                    case Direction.Left:
                        position.x = 0.5f;
                        rotation.z = 270f;
                        break;
                    case Direction.Right:
                        position.x = -0.5f;
                        rotation.z = 90f;
                        break;
                    default:
                        position.y = 0.5f;
                        rotation.z = 0f;
                        break;
                }
            }
            transform.localPosition = position;
            transform.localEulerAngles = rotation;

            if (!isUI)
            {
                // The id flag sits 0.3 above the sprite's centre on the grid and is removed in the
                // UI preview.
                LECellProperty.AddIDFlag(_id, transform, new Vector3(0f, 0.3f, -0.00001f), "IDFlag");
            }
            else
            {
                LECellProperty.RemoveIDFlag(transform, "IDFlag");
            }

            base.UpdateView();
        }
    }
}
