/*
 * Holds an obstacle type and hit points for a cell, stored in a nested "obstacle" dict with "type"
 * and an optional "hp". The editor panel only offers an HP dropdown for types whose GameConfig
 * maximum is above 1. The sprite is chosen from type and HP together, so both fields affect what
 * the cell shows.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LEObstacle : LECellProperty
    {
        [SerializeField] private ObstacleType _type;
        /// <summary>
        /// Hit points start at 1; a value of 1 is never written to JSON, and Deserialize reads a
        /// missing "hp" back as 1 through GetInt's default.
        /// </summary>
        [SerializeField] private int _hp = 1;

        public override string PropertyName() { return "Obstacle"; }

        public override bool Equals(LECellProperty other)
        {
            if (other is LEObstacle)
            {
                var obs = other as LEObstacle;
                return obs._type == this._type && obs._hp == this._hp;
            }
            return false;
        }

        public override System.Collections.Generic.List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            PropertyDropdownView hpView = null;
            var maxHp = GameConfig.GetMaxHP(_type);
            if (maxHp > 1)
            {
                hpView = PropertyViewManager.Current.CreateDropdownView();
                var hpEvent = new Dropdown.DropdownEvent();
                hpEvent.AddListener((index) => {
                    // Dropdown entries start at 1, so index 0 means 1 HP and index 2 means 3 HP.
                    this._hp = 1 + index;
                });
                hpView.SetView("HP", 1, maxHp, 0, hpEvent);
            }

            // The caller's includeTitle is replaced: a title is only requested when the HP
            // dropdown is shown.
            includeTitle = hpView != null;
            var ret = base.GetPropertyInfoView(includeTitle);
            if (hpView != null) { ret.Add(hpView.transform as RectTransform); }
            
            return ret;
        }

        public override bool CopyFrom(LECellProperty other)
        {
            var prop = other as LEObstacle;
            if (prop == null)
            {
                return false;
            }
            _type = prop._type;
            _hp = prop._hp;
            return base.CopyFrom(other);
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["obstacle"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var obstacle = cellData["obstacle"];
            if (obstacle != null)
            {
                _type = (ObstacleType)obstacle["type"].i;
                _hp = obstacle.GetInt("hp", 1);
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            var obstacle = cellData["obstacle"];
            if (obstacle == null || obstacle.isDict == false)
            {
                obstacle = MTJSONObject.CreateDict();
                cellData.Add("obstacle", obstacle);
            }
            obstacle.Set("type", (int)_type);
            // A value of 1 removes "hp" so no count from an earlier edit stays behind; since
            // Deserialize reads a missing "hp" as 1, the round trip keeps the value.
            if (_hp > 1) { obstacle.Set("hp", _hp); }
            else { obstacle.Remove("hp"); }
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("obstacle");
        }

        public void SetType(ObstacleType type)
        {
            _type = type;
            // Redraws at once, since the sprite name depends on _type.
            UpdateView();
        }

        protected override void UpdateView()
        {
            // Sprite names join the type name and HP with an underscore, so a type T with 2 HP
            // looks up "T_2".
            SetSprite(LEAssets.current.GetSprite(_type.ToString()+"_"+_hp, false));
            base.UpdateView();
        }
    }
}
