/*
 * Holds the settings of one entry: element type, subtype, color and hp, on-board bounds, a start
 * spawn count and an expected-moves string. In JSON, the element fields sit in a nested "element"
 * dict and the rest at top level. Serialize writes only non-default values and removes the others,
 * leaving foreign keys in a reused dict untouched.
 */
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenKeepElemModel
	{
		public ElementType type;
		public int subtype;
		public ElementColor color;
		public int hp;
		public int minOnBoard;
		public int maxOnBoard;
		public int startSpawn;
		public string expectedMoves;

		public LEGenKeepElemModel()
		{
			Reset();
		}

		public void Reset()
		{
			type = ElementType.MusicNote;
			subtype = 0;
			color = ElementColor.Red;
			hp = 1;
			minOnBoard = 1;
			maxOnBoard = 0;
			startSpawn = 0;
			expectedMoves = "0";
		}

		public void CopyFrom(LEGenKeepElemModel other)
		{
			type = other.type;
			subtype = other.subtype;
			color = other.color;
			hp = other.hp;
			minOnBoard = other.minOnBoard;
			maxOnBoard = other.maxOnBoard;
			startSpawn = other.startSpawn;
			expectedMoves = other.expectedMoves;
		}

		public void Deserialize(MTJSONObject data)
		{
			Reset();

			// Without an "element" dict, type and color become None instead of the Reset defaults,
			// MusicNote and Red.
			if (data["element"] != null) {
				type = (ElementType)data["element"]["type"].i;
				subtype = data["element"].GetInt("subType");
				color = (ElementColor)data["element"].GetInt("color");
				hp = data["element"].GetInt("hp", 1);
			}
			else {
				type = ElementType.None;
				subtype = 0;
				color = ElementColor.None;
				hp = 1;
			}

			minOnBoard = data.GetInt("minOnBoard");
			maxOnBoard = data.GetInt("maxOnBoard");
			startSpawn = data.GetInt("startSpawn");
			// The stored expectedMoves list is joined with commas into the editable string, with
			// string.Empty passed as the third argument.
			expectedMoves = LELevelModel.JoinMTJSONList(data["expectedMoves"], ",", string.Empty);
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null) {
				data = MTJSONObject.CreateDict();
			}

			// The nested dict is created only once and then edited, so element keys other than
			// type, subType, color and hp survive.
			if (data["element"] == null) {
				data.Add("element", MTJSONObject.CreateDict());
			}

			data["element"].Set("type", (int)type);

			if (subtype > 0) {
				data["element"].Set("subType", subtype);
			}
			else {
				data["element"].Remove("subType");
			}

			if (color != ElementColor.None) {
				data["element"].Set("color", (int)color);
			}
			else {
				data["element"].Remove("color");
			}

			if (hp > 1) {
				data["element"].Set("hp", hp);
			}
			else {
				data["element"].Remove("hp");
			}

			// minOnBoard is removed at 0 or below, although Reset and an empty UI field both give
			// 1.
			if (minOnBoard > 0) {
				data.Set("minOnBoard", minOnBoard);
			}
			else {
				data.Remove("minOnBoard");
			}

			if (maxOnBoard > 0) {
				data.Set("maxOnBoard", maxOnBoard);
			}
			else {
				data.Remove("maxOnBoard");
			}

			if (startSpawn > 0) {
				data.Set("startSpawn", startSpawn);
			}
			else {
				data.Remove("startSpawn");
			}

			if (!string.IsNullOrEmpty(expectedMoves)) {
				// The current expectedMoves node is handed to the split call, and the result is
				// stored under the same key; an empty string removes the key.
				data.Set("expectedMoves", LELevelModel.SplitIntsStringToMTJSONList(expectedMoves, ",", data["expectedMoves"]));
			}
			else {
				data.Remove("expectedMoves");
			}

			return data;
		}
	}
}
