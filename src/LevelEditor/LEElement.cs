/*
 * Holds the editable data of one level-editor cell's game element (type, sub type, color, hit
 * points, span and a few type-specific extras) and moves it between the cell's JSON, the property
 * panel and the on-grid sprite. Deserialize reads the cell's "element" object. Serialize writes it
 * back and deletes keys that sit at their default. CopyFrom and Equals work on the same field set.
 * Which extras are live depends on the type: reward obstacles use the candy, target and add-step
 * fields, rabbits use the random flag, and jelly with sub type 1 uses the color group.
 * GetPropertyInfoView builds panel controls whose callbacks write straight into the fields, and
 * UpdateView turns the fields into a sprite key, a scale and a position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using QuabeRex.Utils;

namespace LevelEditor
{
    /// <summary>
    /// Extra fields that don't apply to the current type are never cleared, so changing the type
    /// through SetData leaves old reward, rabbit or color-group values in place, unused until the
    /// type matches again.
    /// </summary>
    public class LEElement : LECellProperty
    {
        [SerializeField]
        ElementType _type;
        [SerializeField]
        int _subType;
        [SerializeField]
        ElementColor _color;
        /// <summary>
        /// The defaults of 1 for hp and both spans match the values Serialize leaves out, so a
        /// fresh element writes no hp, rowSpan or colSpan key.
        /// </summary>
        [SerializeField]
        int _hp = 1;
        [SerializeField]
        int _rowSpan = 1;
        [SerializeField]
        int _colSpan = 1;
        [SerializeField]
        int _candyId;
        /// <summary>
        /// The elim50 and elim100 groups are shown under "50%" and "100%" labels in the panel and
        /// are edited, compared, copied and saved only while the type is RewardObstacle.
        /// </summary>
        [SerializeField]
        int _elim50CandyNum;
        [SerializeField]
        int _elim100CandyNum;
        [SerializeField]
        int _elim50TargetNum;
        [SerializeField]
        int _elim100TargetNum;
        [SerializeField]
        int _elim50AddStepNum;
        [SerializeField]
        AddStepType _elim50AddStepType;
        [SerializeField]
        int _elim100AddStepNum;
        [SerializeField]
        AddStepType _elim100AddStepType;
        /// <summary>
        /// Used only for Rabbit; when set it adds an "_R" suffix to the sprite key.
        /// </summary>
        [SerializeField]
        bool _isRandomRabbit;
        /// <summary>
        /// Used only for Jelly with sub type 1; the panel offers 0 to 6 and the value is appended
        /// to the sprite key.
        /// </summary>
        [SerializeField]
        int _colorGroupId;

        public ElementType type
        {
            get
            {
                return _type;
            }
        }
        public int rowSpan
        {
            get
            {
                return _rowSpan;
            }
        }
        public int colSpan
        {
            get
            {
                return _colSpan;
            }
        }

        public override string PropertyName()
        {
            return "Element";
        }

        /// <summary>
        /// Overwrites only the common fields, and type-specific extras keep their old values. The
        /// view is refreshed here only once _isStarted is set; before that the new values just sit
        /// in the fields.
        /// </summary>
        public void SetData(ElementType type, int subtype = 0, ElementColor color = ElementColor.None, int hp = 1, int rowSpan = 1, int colSpan = 1)
        {
            _type = type;
            _subType = subtype;
            _color = color;
            _hp = hp;
            _rowSpan = rowSpan;
            _colSpan = colSpan;

            if (_isStarted)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Two elements match when the six common fields agree and, for types that carry extras,
        /// those extras agree too. The extra set is picked from this instance's type, which at that
        /// point equals the other's. Anything that is not an LEElement never matches.
        /// </summary>
        public override bool Equals(LECellProperty other)
        {
            if (other is LEElement)
            {
                var otherElement = other as LEElement;

                if (
                    otherElement._type == _type
                    && otherElement._subType == _subType
                    && otherElement._color == _color
                    && otherElement._hp == _hp
                    && otherElement._rowSpan == _rowSpan
                    && otherElement._colSpan == _colSpan
                )
                {
                    if (_type == ElementType.RewardObstacle)
                    {
                        return otherElement._candyId == _candyId
                            && otherElement._elim50CandyNum == _elim50CandyNum
                            && otherElement._elim100CandyNum == _elim100CandyNum
                            && otherElement._elim50TargetNum == _elim50TargetNum
                            && otherElement._elim100TargetNum == _elim100TargetNum
                            && otherElement._elim50AddStepNum == _elim50AddStepNum
                            && otherElement._elim50AddStepType == _elim50AddStepType
                            && otherElement._elim100AddStepNum == _elim100AddStepNum
                            && otherElement._elim100AddStepType == _elim100AddStepType;
                    }
                    else if (_type == ElementType.Rabbit)
                    {
                        return otherElement._isRandomRabbit == _isRandomRabbit;
                    }
                    else if (_type == ElementType.Jelly && _subType == 1)
                    {
                        return otherElement._colorGroupId == _colorGroupId;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the panel rows for this element. Reward obstacles always get a title plus HP,
        /// candy, target and add-step controls. Every other type gets only the controls its type
        /// needs, and a title only when at least one was made. Each control's callback writes its
        /// value straight into the matching field, so edits land on the element as soon as they are
        /// made.
        /// </summary>
        public override List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            List<RectTransform> view;

            if (_type == ElementType.RewardObstacle)
            {
                // Each add-step dropdown gets its own list of AddStepType names in declaration
                // order; a dropdown index picks a name, and the name is parsed back into the enum.
                var elim50AddStepTypes = new System.Collections.Generic.List<string>(Enum.GetNames(typeof(AddStepType)));
                var elim100AddStepTypes = new List<string>(Enum.GetNames(typeof(AddStepType)));

                // The title is always requested here because this branch always adds rows.
                view = base.GetPropertyInfoView(true);

                {
                    // In this branch HP is a free number field rather than the ranged dropdown
                    // used for other types.
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    // The callback ignores the passed text and rereads the parsed number from the
                    // captured input view.
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _hp = inputView.numberValue;
                    };
                    inputView.SetView("HP", _hp.ToString(), true, onValueUpdate);
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    // Candy choices are the level model's gift-pack drop ids with "None" inserted
                    // at index 0, so dropdown index i maps to giftPackIds[i - 1] and index 0 maps
                    // to id 0.
                    var giftPackIds = LevelEditorController.levelModel.GetAllGiftPackDropIds();
                    var options = new System.Collections.Generic.List<string>(Array.ConvertAll(giftPackIds, Convert.ToString));
                    options.Insert(0, "None");

                    var dropdownView = PropertyViewManager.Current.CreateDropdownView();
                    Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                    onValueUpdate.AddListener(delegate(int index)
                    {
                        _candyId = index > 0 ? giftPackIds[index - 1] : 0;
                    });

                    // An id missing from the list gives IndexOf -1, so the dropdown starts on
                    // "None". Example: ids [7, 9] and _candyId 9 give IndexOf 1 and a selected
                    // index of 2.
                    int value = Array.IndexOf(giftPackIds, _candyId) + 1;
                    dropdownView.SetView("Candy ID", options, value, onValueUpdate);
                    view.Add(dropdownView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim50CandyNum = inputView.numberValue;
                    };
                    inputView.SetView("50% Candy", _elim50CandyNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim100CandyNum = inputView.numberValue;
                    };
                    inputView.SetView("100% Candy", _elim100CandyNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim50TargetNum = inputView.numberValue;
                    };
                    inputView.SetView("50% Target", _elim50TargetNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim100TargetNum = inputView.numberValue;
                    };
                    inputView.SetView("100% Target", _elim100TargetNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim50AddStepNum = inputView.numberValue;
                    };
                    inputView.SetView("50% AddStep", _elim50AddStepNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var options = elim50AddStepTypes;
                    var dropdownView = PropertyViewManager.Current.CreateDropdownView();
                    Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                    onValueUpdate.AddListener(delegate(int index)
                    {
                        // The stored value is found by parsing the chosen name, so it follows the
                        // enum name, not its position in the list.
                        _elim50AddStepType = QuabeRex.Utils.DataUtil.ParseEnum<AddStepType>(options[index]);
                    });

                    int value = options.IndexOf(_elim50AddStepType.ToString());
                    dropdownView.SetView("50% Steps", options, value, onValueUpdate);
                    view.Add(dropdownView.transform as RectTransform);
                }

                {
                    var inputView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _elim100AddStepNum = inputView.numberValue;
                    };
                    inputView.SetView("100% AddStep", _elim100AddStepNum.ToString(), true, onValueUpdate);
                    inputView.SetPlaceholderText("Number");
                    view.Add(inputView.transform as RectTransform);
                }

                {
                    var options = elim100AddStepTypes;
                    var dropdownView = PropertyViewManager.Current.CreateDropdownView();
                    Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                    onValueUpdate.AddListener(delegate(int index)
                    {
                        _elim100AddStepType = QuabeRex.Utils.DataUtil.ParseEnum<AddStepType>(options[index]);
                    });

                    int value = options.IndexOf(_elim100AddStepType.ToString());
                    dropdownView.SetView("100% Steps", options, value, onValueUpdate);
                    view.Add(dropdownView.transform as RectTransform);
                }
            }
            else
            {
                // Controls are created before the base rows but appended after them, so it is
                // known whether a title is needed before base.GetPropertyInfoView is called.
                PropertyDropdownView addStepTypeView = null;
                if (_type == ElementType.AddStep)
                {
                    var title = "Steps";
                    var options = new System.Collections.Generic.List<string>(Enum.GetNames(typeof(AddStepType)));
                    addStepTypeView = PropertyViewManager.Current.CreateDropdownView();
                    Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                    onValueUpdate.AddListener(delegate(int index)
                    {
                        // For AddStep elements the step type is kept in _subType as the enum's
                        // integer value, which also feeds the sprite key.
                        _subType = (int)QuabeRex.Utils.DataUtil.ParseEnum<AddStepType>(options[index]);
                    });

                    addStepTypeView.SetView(title, options, options.IndexOf(((AddStepType)_subType).ToString()), onValueUpdate);
                }

                PropertyDropdownView hpView = null;

                {
                    // The HP range starts at 0 for types isTrigger accepts and at 1 otherwise. The
                    // upper bound comes from GameConfig, but it is overridden to 2 for fireworks
                    // and to 4 for waffle sub type 1 and for WeeksCollection.
                    var minHP = isTrigger(_type) ? 0 : 1;
                    var maxHP = GameConfig.GetMaxHP(_type);
                    if (_type == ElementType.FireWork)
                    {
                        maxHP = 2;
                    }
                    else if (_type == ElementType.Waffle && _subType == 1)
                    {
                        maxHP = 4;
                    }
                    else if (_type == ElementType.WeeksCollection)
                    {
                        maxHP = 4;
                    }
                    // When max is not above min there is only one possible value, so no HP
                    // dropdown is made and _hp is left as it is.
                    if (maxHP > minHP)
                    {
                        hpView = PropertyViewManager.Current.CreateDropdownView();
                        Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                        onValueUpdate.AddListener(delegate(int index)
                        {
                            // The dropdown gets the range and _hp - minHP as its selected index,
                            // and a picked index is shifted back by minHP. Example: a non-trigger
                            // with range 1 to 3 and _hp 3 starts at index 2, and picking index 0
                            // sets _hp 1.
                            _hp = minHP + index;
                        });

                        hpView.SetView("HP", minHP, maxHP, _hp - minHP, onValueUpdate);
                    }
                }

                PropertyInputView buttonGroupIdView = null;
                // A button's group id is kept in _subType. For that reason GetSprite leaves the
                // sub type out of a button's key, and UpdateView shows it as an ID flag.
                if (_type == ElementType.Button)
                {
                    buttonGroupIdView = PropertyViewManager.Current.CreateInputView();
                    Action<string> onValueUpdate = (string _) =>
                    {
                        _subType = buttonGroupIdView.numberValue;
                    };
                    buttonGroupIdView.SetView("Group ID", _subType.ToString(), true, onValueUpdate);
                }

                PropertyToggleView isRandomRabbitView = null;
                if (_type == ElementType.Rabbit)
                {
                    isRandomRabbitView = PropertyViewManager.Current.CreateToggleView();
                    Toggle.ToggleEvent onValueUpdate = new Toggle.ToggleEvent();
                    onValueUpdate.AddListener(delegate(bool isOn)
                    {
                        _isRandomRabbit = isOn;
                    });

                    isRandomRabbitView.SetView("Is Random", _isRandomRabbit, onValueUpdate);
                }

                PropertyDropdownView colorGroupIdView = null;
                if (_type == ElementType.Jelly && _subType == 1)
                {
                    colorGroupIdView = PropertyViewManager.Current.CreateDropdownView();
                    Dropdown.DropdownEvent onValueUpdate = new Dropdown.DropdownEvent();
                    onValueUpdate.AddListener(delegate(int index)
                    {
                        // The index is stored directly as the color group id, over the range 0 to
                        // 6 passed to SetView.
                        _colorGroupId = index;
                    });

                    colorGroupIdView.SetView("Target Color", 0, 6, _colorGroupId, onValueUpdate);
                }

                // The incoming includeTitle is overwritten: the title appears only when at least
                // one control was created for this type.
                includeTitle = addStepTypeView != null || hpView != null || buttonGroupIdView != null || isRandomRabbitView != null || colorGroupIdView != null;

                view = base.GetPropertyInfoView(includeTitle);


                if (addStepTypeView != null)
                {
                    view.Add(addStepTypeView.transform as RectTransform);
                }
                if (hpView != null)
                {
                    view.Add(hpView.transform as RectTransform);
                }
                if (buttonGroupIdView != null)
                {
                    view.Add(buttonGroupIdView.transform as RectTransform);
                }
                if (isRandomRabbitView != null)
                {
                    view.Add(isRandomRabbitView.transform as RectTransform);
                }
                if (colorGroupIdView != null)
                {
                    view.Add(colorGroupIdView.transform as RectTransform);
                }
            }



            return view;
        }

        /// <summary>
        /// Copies the common fields, then only the extras of the copied type, and leaves this
        /// instance's other extras as they were; the base class's CopyFrom result is returned. A
        /// source that is not an LEElement changes nothing and returns false.
        /// </summary>
        public override bool CopyFrom(LECellProperty other)
        {
            var st = other as LEElement;
            if (st == null)
            {
                return false;
            }

            _type = st._type;
            _subType = st._subType;
            _color = st._color;
            _hp = st._hp;
            _rowSpan = st._rowSpan;
            _colSpan = st._colSpan;

            if (_type == ElementType.RewardObstacle)
            {
                _candyId = st._candyId;
                _elim50CandyNum = st._elim50CandyNum;
                _elim100CandyNum = st._elim100CandyNum;
                _elim50TargetNum = st._elim50TargetNum;
                _elim100TargetNum = st._elim100TargetNum;
                _elim50AddStepNum = st._elim50AddStepNum;
                _elim50AddStepType = st._elim50AddStepType;
                _elim100AddStepNum = st._elim100AddStepNum;
                _elim100AddStepType = st._elim100AddStepType;
            }
            else if (_type == ElementType.Rabbit)
            {
                _isRandomRabbit = st._isRandomRabbit;
            }
            else if (_type == ElementType.Jelly && _subType == 1)
            {
                _colorGroupId = st._colorGroupId;
            }

            return base.CopyFrom(other);
        }

        /// <summary>
        /// A cell counts as having an element whenever its JSON has an "element" key, whatever that
        /// key holds.
        /// </summary>
        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["element"] != null;
        }

        /// <summary>
        /// Reads the "element" object into the fields, then lets the base class read its own share
        /// of the cell. Where GetInt is given a fallback (1 for hp and the spans), that fallback
        /// matches the keys Serialize leaves out.
        /// </summary>
        public override bool Deserialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["element"];
            if (jsonElement != null)
            {
                // The type is read straight from the node rather than through GetInt, so it has no
                // fallback.
                _type = (ElementType)jsonElement["type"].i;
                _subType = jsonElement.GetInt("subType");
                _color = (ElementColor)jsonElement.GetInt("color");
                _hp = jsonElement.GetInt("hp", 1);
                // Trigger types are saved with 100 added to their hp, and this step removes it.
                // Example: a stored 102 becomes _hp 2.
                if (isTrigger(_type))
                {
                    _hp -= 100;
                }
                _rowSpan = jsonElement.GetInt("rowSpan", 1);
                _colSpan = jsonElement.GetInt("colSpan", 1);

                // Only the extras of the loaded type are read; the others keep their previous
                // values.
                if (_type == ElementType.RewardObstacle)
                {
                    _candyId = jsonElement.GetInt("candyId");
                    _elim50CandyNum = jsonElement.GetInt("elim50CandyNum");
                    _elim100CandyNum = jsonElement.GetInt("elim100CandyNum");
                    _elim50TargetNum = jsonElement.GetInt("elim50TargetNum");
                    _elim100TargetNum = jsonElement.GetInt("elim100TargetNum");
                    _elim50AddStepNum = jsonElement.GetInt("elim50AddStepNum");
                    _elim50AddStepType = (AddStepType)jsonElement.GetInt("elim50AddStepType");
                    _elim100AddStepNum = jsonElement.GetInt("elim100AddStepNum");
                    _elim100AddStepType = (AddStepType)jsonElement.GetInt("elim100AddStepType");
                }
                else if (_type == ElementType.Rabbit)
                {
                    _isRandomRabbit = jsonElement.GetBool("isRandomRabbit");
                }
                else if (_type == ElementType.Jelly && _subType == 1)
                {
                    _colorGroupId = jsonElement.GetInt("colorGroupId");
                }

                return base.Deserialize(cellData);
            }
            return false;
        }

        /// <summary>
        /// Writes the fields into the cell's "element" object, reusing it when it is already a
        /// dictionary and replacing it otherwise. Every key is either set or removed, so values
        /// left from an earlier save or another type never linger. A key whose value sits at its
        /// default is removed rather than written.
        /// </summary>
        public override bool Serialize(MTJSONObject cellData)
        {
            var jsonElement = cellData["element"];
            if (jsonElement == null || !jsonElement.isDict)
            {
                jsonElement = MTJSONObject.CreateDict();
                cellData.Add("element", jsonElement);
            }
            jsonElement.Set("type", (int)_type);
            // Sub type is written only when above 0, and color only when not None.
            if (_subType > 0)
            {
                jsonElement.Set("subType", _subType);
            }
            else
            {
                jsonElement.Remove("subType");
            }
            if (_color != ElementColor.None)
            {
                jsonElement.Set("color", (int)_color);
            }
            else
            {
                jsonElement.Remove("color");
            }

            // Trigger hp is shifted up by 100 before the test below, so a trigger with hp 0 or 1
            // is still written (100 or 101). Any other type with hp 1 is dropped and read back
            // through the fallback of 1.
            var hp = _hp;
            if (isTrigger(_type))
            {
                hp += 100;
            }
            if (hp > 1)
            {
                jsonElement.Set("hp", hp);
            }
            else
            {
                jsonElement.Remove("hp");
            }

            if (_rowSpan > 1)
            {
                jsonElement.Set("rowSpan", _rowSpan);
            }
            else
            {
                jsonElement.Remove("rowSpan");
            }
            if (_colSpan > 1)
            {
                jsonElement.Set("colSpan", _colSpan);
            }
            else
            {
                jsonElement.Remove("colSpan");
            }

            if (_type == ElementType.RewardObstacle)
            {
                // The candy id is kept only when at least one candy count is above 0; otherwise it
                // is dropped even if an id was chosen.
                if (_candyId > 0 && (_elim50CandyNum > 0 || _elim100CandyNum > 0))
                {
                    jsonElement.Set("candyId", _candyId);
                }
                else
                {
                    jsonElement.Remove("candyId");
                }

                if (_elim50CandyNum > 0)
                {
                    jsonElement.Set("elim50CandyNum", _elim50CandyNum);
                }
                else
                {
                    jsonElement.Remove("elim50CandyNum");
                }
                if (_elim100CandyNum > 0)
                {
                    jsonElement.Set("elim100CandyNum", _elim100CandyNum);
                }
                else
                {
                    jsonElement.Remove("elim100CandyNum");
                }
                if (_elim50TargetNum > 0)
                {
                    jsonElement.Set("elim50TargetNum", _elim50TargetNum);
                }
                else
                {
                    jsonElement.Remove("elim50TargetNum");
                }
                if (_elim100TargetNum > 0)
                {
                    jsonElement.Set("elim100TargetNum", _elim100TargetNum);
                }
                else
                {
                    jsonElement.Remove("elim100TargetNum");
                }
                if (_elim50AddStepNum > 0)
                {
                    jsonElement.Set("elim50AddStepNum", _elim50AddStepNum);
                }
                else
                {
                    jsonElement.Remove("elim50AddStepNum");
                }
                // A step type is saved only when it is not None and comes with a positive step
                // count.
                if (_elim50AddStepType != AddStepType.None && _elim50AddStepNum > 0)
                {
                    jsonElement.Set("elim50AddStepType", (int)_elim50AddStepType);
                }
                else
                {
                    jsonElement.Remove("elim50AddStepType");
                }
                if (_elim100AddStepNum > 0)
                {
                    jsonElement.Set("elim100AddStepNum", _elim100AddStepNum);
                }
                else
                {
                    jsonElement.Remove("elim100AddStepNum");
                }
                if (_elim100AddStepType != AddStepType.None && _elim100AddStepNum > 0)
                {
                    jsonElement.Set("elim100AddStepType", (int)_elim100AddStepType);
                }
                else
                {
                    jsonElement.Remove("elim100AddStepType");
                }
            }
            else
            {
                // Non-reward types strip every reward key, so a cell that once held a reward
                // obstacle loses them once its type changes.
                jsonElement.Remove("candyId");
                jsonElement.Remove("elim50CandyNum");
                jsonElement.Remove("elim100CandyNum");
                jsonElement.Remove("elim50TargetNum");
                jsonElement.Remove("elim100TargetNum");
                jsonElement.Remove("elim50AddStepNum");
                jsonElement.Remove("elim50AddStepType");
                jsonElement.Remove("elim100AddStepNum");
                jsonElement.Remove("elim100AddStepType");
            }

            if (_type == ElementType.Rabbit)
            {
                // The rabbit flag is written even when false, so every rabbit's JSON carries the
                // key.
                jsonElement.Set("isRandomRabbit", _isRandomRabbit);
            }
            else
            {
                jsonElement.Remove("isRandomRabbit");
            }

            if (_type == ElementType.Jelly && _subType == 1)
            {
                // The color group is written even when 0, unlike most other keys here.
                jsonElement.Set("colorGroupId", _colorGroupId);
            }
            else
            {
                jsonElement.Remove("colorGroupId");
            }

            // The base class serializes its own share after the element keys, and its result is
            // returned.
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            // Drops the whole "element" object, including every extra key.
            cellData.Remove("element");
        }

        /// <summary>
        /// Builds a sprite key from fields joined by underscores: the type name, the sub type when
        /// above 0 (except for buttons, whose sub type is a group id), the color name, hp for every
        /// type except reward obstacles (plus "_R" for random rabbits), and the color group for
        /// jelly sub type 1. Example: a random Rabbit with sub type 0, color None and hp 2 gives
        /// "Rabbit_None_2_R"; a Jelly with sub type 1, color None, hp 1 and group 3 gives
        /// "Jelly_1_None_1_3".
        /// </summary>
        public Sprite GetSprite()
        {
            var spriteKey = _type.ToString();
            if (_subType > 0 && _type != ElementType.Button)
            {
                spriteKey += "_" + _subType;
            }
            spriteKey += "_" + _color.ToString();
            if (_type != ElementType.RewardObstacle)
            {
                if (_type == ElementType.Rabbit)
                {
                    if (_isRandomRabbit)
                    {
                        spriteKey += "_" + _hp + "_R";
                    }
                    else
                    {
                        spriteKey += "_" + _hp;
                    }
                }
                else
                {
                    spriteKey += "_" + _hp;
                }
            }
            if (_type == ElementType.Jelly && _subType == 1)
            {
                spriteKey += "_" + _colorGroupId;
            }
            return LEAssets.current.GetSprite(spriteKey);
        }

        /// <summary>
        /// Sets the sprite and, on the grid, stretches it over colSpan by rowSpan cells. The offset
        /// span / 2 - 0.5 keeps the block starting at this cell and growing toward +x and +y.
        /// Example: colSpan 3 gives scale 3 and x 1.0, rowSpan 2 gives y 0.5, and a span of 1 gives
        /// 0. In the UI the sprite keeps scale 1 at the origin. The local z is kept in both cases.
        /// </summary>
        protected override void UpdateView()
        {
            SetSprite(GetSprite());

            var scale = new Vector3(1f, 1f, 1f);
            var position = new Vector3(0, 0, transform.localPosition.z);
            if (!isUI)
            {
                scale.x = _colSpan;
                scale.y = _rowSpan;

                position.x = scale.x / 2f - 0.5f;
                position.y = scale.y / 2f - 0.5f;
            }
            transform.localScale = scale;
            transform.localPosition = position;

            // Grid buttons get an ID flag showing _subType, their group id, at a tiny z offset; UI
            // previews and all other types have any such flag removed.
            if (_type == ElementType.Button && !isUI)
            {
                LECellProperty.AddIDFlag(_subType, transform, new Vector3(0f, 0f, -0.00001f), "IDFlag");
            }
            else
            {
                LECellProperty.RemoveIDFlag(transform, "IDFlag");
            }

            // The base view update runs last, after the sprite and transform are set.
            base.UpdateView();
        }
    }
}
