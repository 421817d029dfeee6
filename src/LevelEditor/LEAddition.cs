/*
 * Stores an addition type and a hit-point count for one level-editor cell and reads and writes
 * them under the cell data's "addition" entry. It also offers an HP dropdown in the property panel
 * when the type allows more than one hit point. Copying and loading set the fields, then hand over
 * to the base class, which redraws the sprite once the component has started.
 */
using QuabeRex.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class LEAddition : LECellProperty
    {
        [SerializeField] private AdditionType _type;
        [SerializeField] private int _hp = 1;

        public override string PropertyName()
        {
            return "Addition";
        }

        public override bool Equals(LECellProperty other)
        {
            if (other is LEAddition)
            {
                LEAddition component = other as LEAddition;
                return component._type == _type && component._hp == _hp;
            }
            return false;
        }

        /// <summary>
        /// The incoming includeTitle is replaced, so a title is shown only when an HP dropdown is
        /// built. Dropdown index i maps to hp 1 + i. With a max of 3 and _hp 2 the initial index is
        /// 1, and picking index 2 sets _hp to 3.
        /// </summary>
        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            PropertyDropdownView hpView = null;
            int maxHP = GameConfig.GetMaxHP(_type);
            if (maxHP > 1)
            {
                hpView = PropertyViewManager.Current.CreateDropdownView();

                Dropdown.DropdownEvent callback = new Dropdown.DropdownEvent();
                callback.AddListener((int index) =>
                {
                    _hp = 1 + index;
                });
                hpView.SetView("HP", 1, maxHP, _hp - 1, callback);
            }

            includeTitle = hpView != null;
            List<RectTransform> result = base.GetPropertyInfoView(includeTitle);
            if (hpView != null)
            {
                result.Add(hpView.transform as RectTransform);
            }
            return result;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            LEAddition component = other as LEAddition;
            if(component == null)
            {
                return false;
            }
            _type = component._type;
            _hp = component._hp;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["addition"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            MTJSONObject additionData = cellData["addition"];
            if (additionData != null)
            {
                _type = (AdditionType)additionData["type"].i;
                // A missing "hp" key reads as 1, matching Serialize, which drops the key at hp 1.
                // An addition with one hit point therefore round-trips with no hp entry.
                _hp = additionData.GetInt("hp", 1);
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            MTJSONObject additionData = cellData["addition"];
            // An existing "addition" dictionary is reused so its other keys survive. A missing
            // entry, or one that is not a dictionary, is replaced with a fresh dictionary.
            if (additionData == null || !additionData.isDict)
            {
                additionData = MTJSONObject.CreateDict();
                cellData.Add("addition", additionData);
            }
            additionData.Set("type", (int)_type);
            if (_hp > 1)
            {
                additionData.Set("hp", _hp);
            }
            else
            {
                additionData.Remove("hp");
            }

            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("addition");
        }

        protected override void UpdateView()
        {
            // The sprite name joins the enum name and hp, so a type named T with hp 2 looks up
            // "T_2".
            SetSprite(LEAssets.current.GetSprite(_type.ToString() + "_" + _hp));
            base.UpdateView();
        }
    }
}
