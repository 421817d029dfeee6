/*
 * Unity UI panel that edits one LEGenElimElemModel. Awake fills the type and color dropdowns with
 * enum names, Start pushes the model into the controls through UpdateView, and the handlers write
 * each edit back into the model. The subtype dropdown is rebuilt whenever the type changes. It
 * offers BombType or AddStepType names for Bomb and AddStep, and a lone "None" option for other
 * types. Values are matched by option text, so each option list must hold the enum names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenElimElem : MonoBehaviour
	{
		public Dropdown dropdownType;
		public Dropdown dropdownSubtype;
		public Dropdown dropdownColor;
		public InputField inputHp;
		public InputField inputMaxGeneratePerRound;
		public InputField inputMaxGenerateTotal;
		public InputField inputMaxOnBoard;
		public Toggle toggleContinuesElimStop;

		/// <summary>
		/// The handlers only copy controls into the model; a model changed from elsewhere shows in
		/// the controls only after UpdateView runs.
		/// </summary>
		public LEGenElimElemModel model = new LEGenElimElemModel();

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

			// max generate per round
			inputMaxGeneratePerRound.text = model.maxGeneratePerRound.ToString();

			// max generate total
			inputMaxGenerateTotal.text = model.maxGenerateTotal.ToString();

			// max on board
			inputMaxOnBoard.text = model.maxOnBoard.ToString();

			// continues elim stop
			toggleContinuesElimStop.isOn = model.continuesElimStop;
		}

		/// <summary>
		/// The value argument is the chosen index, and its option text is parsed back to
		/// ElementType. Subtype is reset to 0 only on a real type change, because the number is
		/// read against BombType or AddStepType depending on type; picking the same type again
		/// keeps it.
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
			// Subtype is stored as the int of whichever enum the current type uses, and types
			// other than Bomb and AddStep store 0.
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
			// An empty field maps to 1, the Reset default for hp; text that is not an integer
			// makes int.Parse throw.
			model.hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		public void OnInputMaxGeneratePerRoundEndEdit(string text)
		{
			// Empty text means 0, which Serialize treats as unset and leaves out of the JSON.
			model.maxGeneratePerRound = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputMaxGenerateTotalEndEdit(string text)
		{
			model.maxGenerateTotal = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputMaxOnBoardEndEdit(string text)
		{
			model.maxOnBoard = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnToggleContinuesElimStopValueChanged(bool isOn)
		{
			model.continuesElimStop = isOn;
		}

		/// <summary>
		/// Picks the first option whose text equals valueText exactly, and falls back to index 0
		/// when none match; RefreshShownValue then updates the caption.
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
			// All three locals stay null for types other than Bomb and AddStep, which selects the
			// "Subtype" label, the lone "None" option and its selection below. For example, a Bomb
			// with subtype 2 yields the name of BombType value 2, which is then looked up among
			// the options; an undefined number turns into its digits, matches nothing and falls
			// back to index 0.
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

			// The label is a Text component on the dropdown's parent transform, so the panel
			// layout must keep that nesting.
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
