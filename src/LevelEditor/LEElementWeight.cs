/*
 * Edits one weighted element entry (type, subtype, color, hit points, weight): the public fields
 * hold the data and the widgets show it. Awake fills the type and color dropdowns from enum names.
 * UpdateView, run from Start or after the fields change, selects the options whose text matches
 * each field. The UI callbacks write values back into the fields. A type change rebuilds the
 * subtype dropdown, whose options and title depend on whether the type is Bomb, AddStep or
 * something else.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEElementWeight : MonoBehaviour
	{
		public ElementType type;
		public int subtype;
		public ElementColor color;
		public int hp;
		public int weight;

		public Dropdown dropdownType;
		public Dropdown dropdownSubtype;
		public Dropdown dropdownColor;
		public InputField inputHp;
		public InputField inputWeight;


		/// <summary>
		/// Defaults that the empty-input handlers below also fall back to: hp 1 and weight 1000.
		/// </summary>
		public void Reset()
		{
			type = ElementType.None;
			subtype = 0;
			color = ElementColor.None;
			hp = 1;
			weight = 1000;
		}

		private void Awake()
		{
			// Option text is the enum name, so the change handlers can parse it back and
			// UpdateView can look it up with ToString.
			var types = new List<string>(Enum.GetNames(typeof(ElementType)));
			dropdownType.ClearOptions();
			dropdownType.AddOptions(types);

			var colors = new List<string>(Enum.GetNames(typeof(ElementColor)));
			dropdownColor.ClearOptions();
			dropdownColor.AddOptions(colors);
		}

		private void Start()
		{
			UpdateView();
		}

		public void UpdateView()
		{
			var typeText = type.ToString();
			SetDropdownValue(dropdownType, typeText);
			// Rebuilt before anything else is selected, so the subtype options match the current
			// type.
			UpdateDropdownSubtype();

			var colorText = color.ToString();
			SetDropdownValue(dropdownColor, colorText);

			inputHp.text = hp.ToString();
			inputWeight.text = weight.ToString();
		}

		public void OnDropdownTypeValueChanged(int value)
		{
			var newType = DataUtil.ParseEnum<ElementType>(dropdownType.options[value].text);
			if (type != newType)
			{
				type = newType;
				// A subtype number from the old type has no meaning under the new one, so it is
				// reset to 0 before the list is rebuilt.
				subtype = 0;
				UpdateDropdownSubtype();
			}
		}

		public void OnDropdownSubtypeValueChanged(int value)
		{
			if (type == ElementType.Bomb)
			{
				// Stored as the enum's integer value, parsed back from the option text.
				subtype = (int)DataUtil.ParseEnum<BombType>(dropdownSubtype.options[value].text);
			}
			else if (type == ElementType.AddStep)
			{
				subtype = (int)DataUtil.ParseEnum<AddStepType>(dropdownSubtype.options[value].text);
			}
			else
			{
				subtype = 0;
			}

		}

		public void OnDropdownColorValueChanged(int value)
		{
			color = DataUtil.ParseEnum<ElementColor>(dropdownColor.options[value].text);
		}

		public void OnInputHpEndEdit(string text)
		{
			// An empty field becomes 1, matching Reset; any other text goes through int.Parse.
			hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		public void OnInputWeightEndEdit(string text)
		{
			weight = string.IsNullOrEmpty(text) ? 1000 : int.Parse(text);
		}

		private void SetDropdownValue(Dropdown dropdown, string valueText)
		{
			var options = dropdown.options;
			var value = 0;
			// Finds the first option whose text equals valueText; when none matches, index 0 is
			// selected.
			for (int i = 0, count = options.Count; i < count; i++)
			{
				if (options[i].text == valueText)
				{
					value = i;
					break;
				}
			}
			dropdown.value = value;
			// Redraws the caption so the shown label follows the new value.
			dropdown.RefreshShownValue();
		}

		private void UpdateDropdownSubtype()
		{
			string subtypeTitle = null;
			List<string> subtypeValues = null;
			string subtypeValue = null;

			if (type == ElementType.Bomb)
			{
				subtypeTitle = "Bomb Type";
				subtypeValues = new List<string>(Enum.GetNames(typeof(BombType)));
				// If subtype is not a defined BombType, ToString yields its digits, no option
				// matches, and the first option is chosen.
				subtypeValue = ((BombType)subtype).ToString();
			}
			else if (type == ElementType.AddStep)
			{
				subtypeTitle = "Steps";
				subtypeValues = new List<string>(Enum.GetNames(typeof(AddStepType)));
				subtypeValue = ((AddStepType)subtype).ToString();
			}

			// The title label is expected as a Text component on the dropdown's parent object.
			var subtypeTitleText = dropdownSubtype.transform.parent.GetComponent<Text>();
			if (subtypeTitle != null)
			{
				subtypeTitleText.text = subtypeTitle;
			}
			else
			{
				subtypeTitleText.text = "Subtype";
			}

			dropdownSubtype.ClearOptions();
			if (subtypeValues != null)
			{
				dropdownSubtype.AddOptions(subtypeValues);
			}
			else
			{
				// Types without subtypes get a single "None" option, so the dropdown still has an
				// entry to select.
				dropdownSubtype.options.Add(new Dropdown.OptionData("None"));
			}

			if (subtypeValue == null)
			{
				subtypeValue = "None";
			}
			SetDropdownValue(dropdownSubtype, subtypeValue);
		}
	}
}
