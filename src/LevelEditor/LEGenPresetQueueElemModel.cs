/*
 * Describes one queued element as a flat JSON dict of type, subType, color and hp, with no nested
 * "element" dict. Serialize keeps only non-default values.
 */
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenPresetQueueElemModel
	{
		public ElementType type;
		public int subtype;
		public ElementColor color;
		public int hp;

		public LEGenPresetQueueElemModel()
		{
			Reset();
		}

		public void Reset()
		{
			type = ElementType.None;
			subtype = 0;
			color = ElementColor.None;
			hp = 1;
		}

		public void CopyFrom(LEGenPresetQueueElemModel other)
		{
			type = other.type;
			subtype = other.subtype;
			color = other.color;
			hp = other.hp;
		}

		public void Deserialize(MTJSONObject data)
		{
			Reset();

			// type is read from the .i member directly, while the other three go through GetInt;
			// hp passes 1 as its fallback, matching Reset.
			type = (ElementType)data["type"].i;
			subtype = data.GetInt("subType");
			color = (ElementColor)data.GetInt("color");
			hp = data.GetInt("hp", 1);
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null) {
				data = MTJSONObject.CreateDict();
			}

			data.Set("type", (int)type);

			// Default values are removed rather than written: subtype 0 or less, color None, and
			// hp 1 or less.
			if (subtype > 0) {
				data.Set("subType", subtype);
			}
			else {
				data.Remove("subType");
			}

			if (color != ElementColor.None) {
				data.Set("color", (int)color);
			}
			else {
				data.Remove("color");
			}

			if (hp > 1) {
				data.Set("hp", hp);
			}
			else {
				data.Remove("hp");
			}

			return data;
		}
	}
}
