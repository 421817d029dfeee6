/*
 * Marks a cell as a camera target with a numeric ID and an offset direction, edited through an ID
 * text field and an offset dropdown. It writes flat keys on the cell data itself rather than a
 * nested object: "cameraTarget" holds the ID and "cameraTargetOffset" the direction. In the scene
 * view the sprite is shifted half a unit toward the offset and tagged with a numbered ID flag. In
 * UI mode it stays centered and the flag is removed.
 */
using QuabeRex.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public  class LECamera : LECellProperty  
    {
        [SerializeField] private int _id;
        [SerializeField] private CameraDirection _offset;

        public override string PropertyName()
        {
            return "Camera";
        }

        public override bool Equals(LECellProperty other)
        {
            if(other is LECamera)
            {
                LECamera component = other as LECamera;
                return component._id == _id && component._offset == _offset;
            }
            return false;
        }

        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            // A title is always added here, whatever includeTitle says.
            List<RectTransform> result = base.GetPropertyInfoView(true);
            PropertyInputView idView = PropertyViewManager.Current.CreateInputView();
            // The callback ignores the typed string and reads the view's parsed number instead.
            Action<string> updateIDView = (string v) =>
            {
                _id = idView.numberValue;
            };
            idView.SetView("ID", _id.ToString(), true, updateIDView);
            result.Add(idView.transform as RectTransform);

            PropertyDropdownView offsetView = PropertyViewManager.Current.CreateDropdownView();
            // Dropdown options are the enum names in declaration order. A chosen index therefore
            // converts back to a value by parsing the name at that index.
            string[] dirNames = Enum.GetNames(typeof(CameraDirection));
            int dirIndex = Array.IndexOf(dirNames, _offset.ToString());
            UnityEngine.UI.Dropdown.DropdownEvent callback = new UnityEngine.UI.Dropdown.DropdownEvent();
            callback.AddListener((int value) =>
            {
                _offset = DataUtil.ParseEnum<CameraDirection>(dirNames[value]);
            });
            offsetView.SetView("Offset", dirNames, dirIndex, callback);
            result.Add(offsetView.transform as RectTransform);
            
            return result;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            LECamera component = other as LECamera;
            if (component == null)
            {
                return false;
            }
            _id = component._id;
            _offset = component._offset;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["cameraTarget"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            MTJSONObject cameraData = cellData["cameraTarget"];
            if (cameraData != null)
            {
                // The ID is the "cameraTarget" value itself. The offset comes from a sibling key
                // on the same cell data, and a missing offset reads as enum value 0.
                _id = cameraData.i;
                _offset = (CameraDirection)cellData.GetInt("cameraTargetOffset", 0);
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            cellData.Set("cameraTarget", _id);
            // Center is the default and is left out of the file, so every other offset is written
            // explicitly.
            if (_offset != CameraDirection.Center)
            {
                cellData.Set("cameraTargetOffset", (int)_offset);
            }
            else
            {
                cellData.Remove("cameraTargetOffset");
            }
            return base.Serialize(cellData);
        }

        /// <summary>
        /// Both keys are dropped, since Serialize writes them side by side on the cell.
        /// </summary>
        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("cameraTarget");
            cellData.Remove("cameraTargetOffset");
        }

        protected override void UpdateView()
        {
            SetSprite(LEAssets.current.GetSprite("LECamera"));
            // Only z is kept from the current position, and x and y restart at 0, so repeated
            // redraws never stack offsets. LeftUp gives (-0.5, 0.5, z), while Center or any UI
            // placement leaves the sprite at (0, 0, z).
            Vector3 pos = new Vector3(0, 0, transform.localPosition.z);
            if (!isUI) 
            {
                switch(_offset)
                {
                    case CameraDirection.Up: pos.y = 0.5f; break;
                    case CameraDirection.Down: pos.y = -0.5f; break;
                    case CameraDirection.Left: pos.x = -0.5f; break;
                    case CameraDirection.Right: pos.x = 0.5f; break;
                    case CameraDirection.LeftUp: pos.x = -0.5f; pos.y = 0.5f; break;
                    case CameraDirection.RightUp: pos.x = 0.5f; pos.y = 0.5f; break;
                    case CameraDirection.LeftDown: pos.x = -0.5f; pos.y = -0.5f; break;
                    case CameraDirection.RightDown: pos.x = 0.5f; pos.y = -0.5f; break;
                }
            }
            transform.localPosition = pos;

            if (!isUI)
            {
                // The flag sits 0.3 to the right of the sprite's origin. AddIDFlag reuses an
                // existing flag child, so repeated redraws only refresh its text and placement.
                AddIDFlag(_id, transform, new Vector3(0.3f, 0, -0.00001f));
            }
            else
            {
                RemoveIDFlag(transform);
            }

            base.UpdateView();
        }
    }
}
