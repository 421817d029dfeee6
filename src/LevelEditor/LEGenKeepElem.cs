/*
 * Unity UI panel that edits one LEGenKeepElemModel. Awake fills the type and color dropdowns with
 * enum names, Start copies the model into the controls through UpdateView, and each handler writes
 * one control back into the model. Changing the type rebuilds the subtype dropdown with BombType
 * or AddStepType names, or a single "None" option. Expected moves stay the raw text of their
 * field.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenKeepElem : MonoBehaviour
	{
		public Dropdown dropdownType;
		public Dropdown dropdownSubtype;
		public Dropdown dropdownColor;
		public InputField inputHp;
		public InputField inputMinOnBoard;
		public InputField inputMaxOnBoard;
		public InputField inputStartSpawn;
		public InputField inputExpectedMoves;

		/// <summary>
		/// Handlers only push control edits into the model; changes made to the model elsewhere
		/// reach the controls only through UpdateView.
		/// </summary>
		public LEGenKeepElemModel model = new LEGenKeepElemModel();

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

			// min on board
			inputMinOnBoard.text = model.minOnBoard.ToString();

			// max on board
			inputMaxOnBoard.text = model.maxOnBoard.ToString();

			// start spawn
			inputStartSpawn.text = model.startSpawn.ToString();

			// expected moves
			inputExpectedMoves.text = model.expectedMoves;
		}

		/// <summary>
		/// The index is mapped back to ElementType through its option text. Subtype is cleared only
		/// when the type really changes, because its number is read against a different enum per
		/// type.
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
			// Stores the int of BombType or AddStepType matching the option text; any other type
			// stores 0.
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
			// Empty text maps to 1 for hp; text that is not an integer makes int.Parse throw.
			model.hp = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		public void OnInputMinOnBoardEndEdit(string text)
		{
			// An empty min-on-board field maps to 1, its Reset default, while max on board and
			// start spawn map to 0 below.
			model.minOnBoard = string.IsNullOrEmpty(text) ? 1 : int.Parse(text);
		}

		public void OnInputMaxOnBoardEndEdit(string text)
		{
			model.maxOnBoard = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputStartSpawnEndEdit(string text)
		{
			model.startSpawn = string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
		}

		public void OnInputExpectedMovesEndEdit(string text)
		{
			// Text is stored unchecked, and Serialize later splits it on commas into an int list.
			model.expectedMoves = text;
		}

		/// <summary>
		/// Finds the first option whose text equals valueText, and uses index 0 when none match;
		/// RefreshShownValue redraws the caption for the new index.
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
			// These stay null for types other than Bomb and AddStep, which leads to the "Subtype"
			// label and a lone "None" option below. For a Bomb with subtype 1, valueText is the
			// name of BombType value 1; an undefined number turns into its digits, matches no
			// option and selects index 0.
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

			// The label is a Text on the dropdown's parent transform, so that parent must carry a
			// Text component.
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
