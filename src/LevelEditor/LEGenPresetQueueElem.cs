/*
 * Unity UI panel that edits one LEGenPresetQueueElemModel through type, subtype and color
 * dropdowns and an hp field. Awake loads the ElementType and ElementColor names into their
 * dropdowns, Start shows the model through UpdateView, and the handlers copy each edit into the
 * model. The subtype dropdown is rebuilt on type change: BombType or AddStepType names for Bomb
 * and AddStep, otherwise a lone "None".
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenPresetQueueElem : MonoBehaviour
	{
		public Dropdown dropdownType;
		public Dropdown dropdownSubtype;
		public Dropdown dropdownColor;
		public InputField inputHp;

		/// <summary>
		/// Starts with type and color None from Reset; changes made to it outside the handlers
		/// appear only after UpdateView runs.
		/// </summary>
		public LEGenPresetQueueElemModel model = new LEGenPresetQueueElemModel();

		private void Awake()
		{
			// dropdown options for type
			List<string> dropdownTypeOptions = new List<string>(Enum.GetNames(typeof(ElementType)));

			dropdownType.ClearOptions();
			dropdownType.AddOptions(dropdownTypeOptions);

			// dropdown options for color
			List<string> dropdownColorOptions = new List<string>(Enum.GetNames(typeof(ElementColor)));

			dropdownColor.ClearOptions();
			dropdownColor.AddOptions(dropdownColorOptions);
		}

		private void Start()
		{
			UpdateView();
		}

		public void UpdateView()
		{
			// type
			string valueText = model.type.ToString();
			SetDropdownValue(dropdownType, valueText);

			// subtype
			UpdateDropdownSubtype();

			// color
			valueText = model.color.ToString();
			SetDropdownValue(dropdownColor, valueText);

			// hp
			inputHp.text = model.hp.ToString();
		}

		/// <summary>
		/// The chosen index's option text is parsed back to ElementType. Subtype drops to 0 only on
		/// an actual type change, because its meaning depends on which enum the type uses.
		/// </summary>
		public void OnDropdownTypeValueChanged(int value)
		{
			ElementType newType = DataUtil.ParseEnum<ElementType>(dropdownType.options[value].text);
			if (model.type != newType) {
				model.type = newType;
				model.subtype = 0;

				UpdateDropdownSubtype();
			}
		}

		public void OnDropdownSubtypeValueChanged(int value)
		{
			// Subtype stores the int of the matching BombType or AddStepType; other types store 0.
			if (model.type == ElementType.Bomb) {
				model.subtype = (int)DataUtil.ParseEnum<BombType>(dropdownSubtype.options[value].text);
			}
			else if (model.type == ElementType.AddStep) {
				model.subtype = (int)DataUtil.ParseEnum<AddStepType>(dropdownSubtype.options[value].text);
			}
			else {
				model.subtype = 0;
			}
		}

		public void OnDropdownColorValueChanged(int value)
		{
			model.color = DataUtil.ParseEnum<ElementColor>(dropdownColor.options[value].text);
		}

		public void OnInputHpEndEdit(string text)
		{
			// Empty input maps to 1, the Reset default; non-integer text makes int.Parse throw.
			model.hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		/// <summary>
		/// Picks the first option whose text matches valueText, falls back to index 0 when there is
		/// no match, and refreshes the caption.
		/// </summary>
		private void SetDropdownValue(Dropdown dropdown, string valueText)
		{
			List<Dropdown.OptionData> options = dropdown.options;

			int selectedIndex = 0;
			for (int i = 0, count = options.Count; i < count; i++) {
				if (options[i].text == valueText) {
					selectedIndex = i;
					break;
				}
			}

			dropdown.value = selectedIndex;
			dropdown.RefreshShownValue();
		}

		private void UpdateDropdownSubtype()
		{
			// All three stay null for types other than Bomb and AddStep, giving the "Subtype"
			// label and a lone "None" option. With AddStep and subtype 3, valueText is the name of
			// AddStepType value 3; an undefined number turns into its digits and falls back to
			// index 0.
			string labelText = null;
			List<string> optionsText = null;
			string valueText = null;

			if (model.type == ElementType.Bomb) {
				// add label text
				labelText = "Bomb Type";

				// add options
				optionsText = new List<string>(Enum.GetNames(typeof(BombType)));

				// update value
				valueText = ((BombType)model.subtype).ToString();
			}
			else if (model.type == ElementType.AddStep) {
				// add label text
				labelText = "Steps";

				// add options
				optionsText = new List<string>(Enum.GetNames(typeof(AddStepType)));

				// update value
				valueText = ((AddStepType)model.subtype).ToString();
			}

			// update subtype's label
			Text text = dropdownSubtype.transform.parent.GetComponent<Text>();

			// The label is read from a Text component on the dropdown's parent transform.
			if (labelText != null) {
				text.text = labelText;
			}
			else {
				text.text = "Subtype";
			}

			// update subtype dropdown options
			dropdownSubtype.ClearOptions();

			if (optionsText != null) {
				dropdownSubtype.AddOptions(optionsText);
			}
			else {
				dropdownSubtype.options.Add(new Dropdown.OptionData("None"));
			}

			if (valueText == null) {
				valueText = "None";
			}

			SetDropdownValue(dropdownSubtype, valueText);
		}
	}
}
