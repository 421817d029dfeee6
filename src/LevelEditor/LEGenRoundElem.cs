/*
 * Binds one set of UI controls to an LEGenRoundElemModel. Awake fills the type and color dropdowns
 * from enum names. Start pushes the model into every control through UpdateView, and the event
 * handlers write each edited control back into the same model. Dropdown choices are carried as
 * option text and turned back into enum values by name, so option labels must stay equal to the
 * enum names. The subtype dropdown is rebuilt whenever the type changes, because its option set
 * depends on the type.
 */
using QuabeRex.Utils;
using UnityEngine;
using System.Collections.Generic;

namespace LevelEditor
{
    public class LEGenRoundElem : MonoBehaviour
    {
        public UnityEngine.UI.Dropdown dropdownType;
        public UnityEngine.UI.Dropdown dropdownSubtype;
        public UnityEngine.UI.Dropdown dropdownColor;
        public UnityEngine.UI.InputField inputHp;
        public UnityEngine.UI.InputField inputInitCount;
        public UnityEngine.UI.InputField inputMinInterval;
        public UnityEngine.UI.InputField inputMaxInterval;
        public UnityEngine.UI.InputField inputMaxGeneratePerRound;
        public UnityEngine.UI.InputField inputMaxGenerateTotal;

        // data

        public LEGenRoundElemModel model = new LEGenRoundElemModel();

        /// <summary>
        /// Runs before Start, so the options exist by the time UpdateView looks values up by their
        /// text; options follow the declaration order of each enum.
        /// </summary>
        void Awake()
        {
            var typeNames = new List<string>(System.Enum.GetNames(typeof(ElementType)));
            dropdownType.ClearOptions();
            dropdownType.AddOptions(typeNames);

            var colorNames = new List<string>(System.Enum.GetNames(typeof(ElementColor)));
            dropdownColor.ClearOptions();
            dropdownColor.AddOptions(colorNames);
        }

        void Start()
        {
            UpdateView();
        }

        /// <summary>
        /// Controls don't watch the model, so call this after changing or replacing model from
        /// outside. The subtype dropdown is rebuilt here before its value is picked, so its options
        /// match model.type.
        /// </summary>
        public void UpdateView()
        {
            string typeValue = model.type.ToString();
            SetDropdownValue(dropdownType, typeValue);
            UpdateDropdownSubtype();

            string colorValue = model.color.ToString();
            SetDropdownValue(dropdownColor, colorValue);

            inputHp.text = model.hp.ToString();

            // initCount is already text and is shown exactly as stored, with no number formatting.
            inputInitCount.text = model.initCount;
            inputMinInterval.text = model.minInterval.ToString();
            inputMaxInterval.text = model.maxInterval.ToString();
            inputMaxGeneratePerRound.text = model.maxGeneratePerRound.ToString();
            inputMaxGenerateTotal.text = model.maxGenerateTotal.ToString();
        }

        // event

        public void OnDropdownTypeValueChanged(int value)
        {
            // The index picks an option whose text is parsed back into the enum. Subtype is reset
            // to 0 only on a real type change, so reselecting the same type keeps the chosen
            // subtype.
            ElementType newType = DataUtil.ParseEnum<ElementType>(dropdownType.options[value].text);
            if (model.type != newType)
            {
                model.type = newType;
                model.subtype = 0;

                UpdateDropdownSubtype();
            }
        }

        public void OnDropdownSubtypeValueChanged(int value)
        {
            // Only Bomb and AddStep have subtype enums; every other type stores 0, matching the
            // single "None" option that UpdateDropdownSubtype offers for them.
            if (model.type == ElementType.Bomb)
            {
                model.subtype = (int)DataUtil.ParseEnum<BombType>(dropdownSubtype.options[value].text);
            }
            else if (model.type == ElementType.AddStep)
            {
                model.subtype = (int)DataUtil.ParseEnum<AddStepType>(dropdownSubtype.options[value].text);
            }
            else
            {
                model.subtype = 0;
            }
        }

        public void OnDropdownColorValueChanged(int value)
        {
            model.color = DataUtil.ParseEnum<ElementColor>(dropdownColor.options[value].text);
        }

        public void OnInputHpEndEdit(string text)
        {
            // An empty field means hp 1, the same value Reset uses and the value Serialize leaves
            // out.
            model.hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
        }

        public void OnInputInitCountEndEdit(string text)
        {
            model.initCount = text;
        }

        public void OnInputMinIntervalEndEdit(string text)
        {
            // Empty interval and limit fields read as 0, which Serialize treats as absent and
            // removes.
            model.minInterval = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
        }

        public void OnInputMaxIntervalEndEdit(string text)
        {
            model.maxInterval = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
        }

        public void OnInputMaxGeneratePerRoundEndEdit(string text)
        {
            model.maxGeneratePerRound = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
        }

        public void OnInputMaxGenerateTotalEndEdit(string text)
        {
            model.maxGenerateTotal = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
        }

        // local

        void SetDropdownValue(UnityEngine.UI.Dropdown dropdown, string valueText)
        {
            // Searches the options for an exact text match; if none matches, index stays 0 and the
            // first option is shown. For example, subtype 7 cast to BombType with no member valued
            // 7 gives ToString "7", nothing matches, and the first bomb type is selected.
            var tmpList = dropdown.options;
            int index = 0;
            for (int i = 0, imax = tmpList.Count; i < imax; ++i)
            {
                if (tmpList[i].text == valueText)
                {
                    index = i;
                    break;
                }
            }
            dropdown.value = index;
            dropdown.RefreshShownValue();
        }

        /// <summary>
        /// Chooses the caption, the options and the selected value from model.type. Bomb and
        /// AddStep list their enum names and select the model's subtype by name. Any other type
        /// gets the caption "Subtype" and one "None" option.
        /// </summary>
        void UpdateDropdownSubtype()
        {
            string subtypeLabel = null;
            List<string> subtypeNames = null;
            string subtypeValue = null;

            if (model.type == ElementType.Bomb)
            {
                subtypeLabel = "Bomb Type";
                subtypeNames = new List<string>(System.Enum.GetNames(typeof(BombType)));

                subtypeValue = ((BombType)model.subtype).ToString();
            }
            else if (model.type == ElementType.AddStep)
            {
                subtypeLabel = "Steps";
                subtypeNames = new List<string>(System.Enum.GetNames(typeof(AddStepType)));

                subtypeValue = ((AddStepType)model.subtype).ToString();
            }

            // The caption is read from a Text component on the dropdown's parent object, so the
            // dropdown has to sit under that labeled object.
            var dropdownLabel = dropdownSubtype.transform.parent.GetComponent<UnityEngine.UI.Text>();
            if (subtypeLabel != null)
            {
                dropdownLabel.text = subtypeLabel;
            }
            else
            {
                dropdownLabel.text = "Subtype";
            }

            dropdownSubtype.ClearOptions();
            if (subtypeNames != null)
            {
                dropdownSubtype.AddOptions(subtypeNames);
            }
            else
            {
                // Added directly to options after ClearOptions; the SetDropdownValue call below
                // refreshes the shown value.
                dropdownSubtype.options.Add(new UnityEngine.UI.Dropdown.OptionData("None"));
            }

            if (subtypeValue == null)
            {
                subtypeValue = "None";
            }
            SetDropdownValue(dropdownSubtype, subtypeValue);
        }
    }
}
