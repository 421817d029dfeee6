/*
 * Edits a generator's default element and its spawn limits through dropdowns and input fields,
 * storing the values in the LEGenDefaultElemModel held in model. Awake fills the type and color
 * dropdowns from enum names. UpdateView, run from Start and callable after the model changes,
 * pushes every model value into the widgets by matching option text to enum names. The UI
 * callbacks parse widget values back into the model. A type change rebuilds the subtype dropdown,
 * which lists BombType names for Bomb, AddStepType names for AddStep and only "None" for other
 * types.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenDefaultElem : MonoBehaviour
	{
		public Dropdown dropdownType;
		public Dropdown dropdownSubtype;
		public Dropdown dropdownColor;
		public InputField inputHp;
		public InputField inputMaxLimit;
		public InputField inputMaxGeneratePerRound;
		public InputField inputMaxGenerateTotal;
		public InputField inputReduceRate;
		
		/// <summary>
		/// Created when the component is constructed, so it already holds the model's Reset
		/// defaults when Start first shows it.
		/// </summary>
		public LEGenDefaultElemModel model = new LEGenDefaultElemModel();


		private void Awake()
		{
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
			var typeText = model.type.ToString();
			SetDropdownValue(dropdownType, typeText);
			// Called before any subtype value is selected, because the subtype options depend on
			// model.type.
			UpdateDropdownSubtype();
			
			var colorText = model.color.ToString();
			SetDropdownValue(dropdownColor, colorText);
			
			inputHp.text = model.hp.ToString();
			inputMaxLimit.text = model.maxLimit.ToString();
			inputMaxGeneratePerRound.text = model.maxGeneratePerRound.ToString();
			inputMaxGenerateTotal.text = model.maxGenerateTotal.ToString();
			inputReduceRate.text = model.reduceRate.ToString();
		}

		public void OnDropdownTypeValueChanged(int value)
		{
			var newType = DataUtil.ParseEnum<ElementType>(dropdownType.options[value].text);
			if (model.type != newType)
			{
				model.type = newType;
				// Reset so a subtype number from the previous type is not reinterpreted under the
				// new one.
				model.subtype = 0;
				UpdateDropdownSubtype();
			}
		}

		public void OnDropdownSubtypeValueChanged(int value)
		{
			if (model.type == ElementType.Bomb)
			{
				// Parses the option text back into BombType and stores its integer value.
				model.subtype = (int)DataUtil.ParseEnum<BombType>(dropdownSubtype.options[value].text);
			}
			else if (model.type == ElementType.AddStep)
			{
				model.subtype = (int)DataUtil.ParseEnum<AddStepType>(dropdownSubtype.options[value].text);
			}
			else
			{
				// Types other than Bomb and AddStep keep subtype 0.
				model.subtype = 0;
			}

		}

		public void OnDropdownColorValueChanged(int value)
		{
			model.color = DataUtil.ParseEnum<ElementColor>(dropdownColor.options[value].text);
		}

		public void OnInputHpEndEdit(string text)
		{
			// An empty field becomes 1, the same as the model's Reset value.
			model.hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		public void OnInputMaxLimitEndEdit(string text)
		{
			// Empty text gives 0 here and in the per-round handler, matching the model's Reset
			// values.
			model.maxLimit = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputMaxGeneratePerRoundEndEdit(string text)
		{
			model.maxGeneratePerRound = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputMaxGenerateTotalEndEdit(string text)
		{
			// An empty field restores 99999, the value Deserialize also uses when the key is
			// absent.
			model.maxGenerateTotal = string.IsNullOrEmpty(text) ? 99999 : int.Parse(text);
		}

		public void OnInputReduceRateEndEdit(string text)
		{
			// Empty text gives 100, which Serialize treats as the default and leaves out.
			model.reduceRate = string.IsNullOrEmpty(text) ? 100 : int.Parse(text);
		}

		private void SetDropdownValue(Dropdown dropdown, string valueText)
		{
			var options = dropdown.options;
			var value = 0;
			// Selects the first option whose text equals valueText, or index 0 when none does.
			for (int i = 0, count = options.Count; i < count; i++)
			{
				if (options[i].text == valueText)
				{
					value = i;
					break;
				}
			}
			dropdown.value = value;
			dropdown.RefreshShownValue();
		}
		
		private void UpdateDropdownSubtype()
		{
			string subtypeTitle = null;
			List<string> subtypeValues = null;
			string subtypeValue = null;

			if (model.type == ElementType.Bomb)
			{
				subtypeTitle = "Bomb Type";
				subtypeValues = new List<string>(Enum.GetNames(typeof(BombType)));
				// An undefined subtype number prints as digits, matches no option and falls back
				// to the first entry.
				subtypeValue = ((BombType)model.subtype).ToString();
			}
			else if (model.type == ElementType.AddStep)
			{
				subtypeTitle = "Steps";
				subtypeValues = new List<string>(Enum.GetNames(typeof(AddStepType)));
				subtypeValue = ((AddStepType)model.subtype).ToString();
			}

			// The title label lives on the dropdown's parent object.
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
				// Keeps the dropdown with one option for types that have no subtype list.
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
