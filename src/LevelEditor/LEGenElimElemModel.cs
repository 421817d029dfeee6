/*
 * Holds one entry's settings: the element to spawn (type, subtype, color, hp), three count limits
 * and a flag. These map to a JSON dict whose element fields sit in a nested "element" dict and
 * whose other fields sit at top level. Serialize writes only non-default values and removes the
 * rest, so a dict passed in keeps any other keys it holds.
 */
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenElimElemModel
	{
		public ElementType type;
		public int subtype;
		public ElementColor color;
		public int hp;
		public int maxGeneratePerRound;
		public int maxGenerateTotal;
		public int maxOnBoard;
		public bool continuesElimStop;

		public LEGenElimElemModel()
		{
			Reset();
		}

		public void Reset()
		{
			type = ElementType.Jelly;
			subtype = 0;
			color = ElementColor.Blue;
			hp = 1;
			maxGeneratePerRound = 0;
			maxGenerateTotal = 0;
			maxOnBoard = 0;
			continuesElimStop = false;
		}

		public void CopyFrom(LEGenElimElemModel other)
		{
			type = other.type;
			subtype = other.subtype;
			color = other.color;
			hp = other.hp;
			maxGeneratePerRound = other.maxGeneratePerRound;
			maxGenerateTotal = other.maxGenerateTotal;
			maxOnBoard = other.maxOnBoard;
			continuesElimStop = other.continuesElimStop;
		}

		/// <summary>
		/// A missing "element" dict gives type and color None instead of the Reset defaults, Jelly
		/// and Blue.
		/// </summary>
		public void Deserialize(MTJSONObject data)
		{
			Reset();

			if (data["element"] != null) {
				// type is read from the .i member directly, while the other element fields go
				// through GetInt; hp passes 1 as its fallback.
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

			maxGeneratePerRound = data.GetInt("maxSpawnPerRound");
			maxGenerateTotal = data.GetInt("maxSpawnTotal");
			maxOnBoard = data.GetInt("maxOnBoard");
			continuesElimStop = data.GetBool("continuesElimStop");
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null) {
				data = MTJSONObject.CreateDict();
			}

			// The nested dict is created only when absent and is otherwise edited in place, so
			// element keys other than these four are left as they are.
			if (data["element"] == null) {
				data.Add("element", MTJSONObject.CreateDict());
			}

			data["element"].Set("type", (int)type);

			// Values at their defaults are removed, not written: subtype 0 or less, color None, hp
			// 1 or less, limits 0 or less, and a false flag. An hp of 0 is therefore saved as no
			// key and comes back through GetInt("hp", 1).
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

			if (maxGeneratePerRound > 0) {
				data.Set("maxSpawnPerRound", maxGeneratePerRound);
			}
			else {
				data.Remove("maxSpawnPerRound");
			}

			if (maxGenerateTotal > 0) {
				data.Set("maxSpawnTotal", maxGenerateTotal);
			}
			else {
				data.Remove("maxSpawnTotal");
			}

			if (maxOnBoard > 0) {
				data.Set("maxOnBoard", maxOnBoard);
			}
			else {
				data.Remove("maxOnBoard");
			}

			if (continuesElimStop) {
				data.Set("continuesElimStop", continuesElimStop);
			}
			else {
				data.Remove("continuesElimStop");
			}

			return data;
		}
	}
}
