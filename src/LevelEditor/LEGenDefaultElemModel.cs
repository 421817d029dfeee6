/*
 * Holds a generator's default element and spawn limits and converts them to and from an
 * MTJSONObject dictionary. Deserialize reads the element fields from a nested "element" object and
 * the limits from the top level, using the Reset defaults for absent keys. Serialize writes the
 * same layout. It stores only values that differ from those defaults and removes their keys
 * otherwise, so it can update a dictionary passed in.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

namespace LevelEditor
{
	public class LEGenDefaultElemModel
	{
		public ElementType type;
		public int subtype;
		public ElementColor color;
		public int hp;
		public int maxLimit;
		public int maxGeneratePerRound;
		public int maxGenerateTotal;
		public int reduceRate;

		public LEGenDefaultElemModel()
		{
			Reset();
		}

		public void Reset()
		{
			type = ElementType.None;
			subtype = 0;
			color = ElementColor.None;
			hp = 1;
			maxLimit = 0;
			maxGeneratePerRound = 0;
			maxGenerateTotal = 99999;
			reduceRate = 100;
		}

		public void CopyFrom(LEGenDefaultElemModel other)
		{
			type = other.type;
			subtype = other.subtype;
			color = other.color;
			hp = other.hp;
			maxLimit = other.maxLimit;
			maxGeneratePerRound = other.maxGeneratePerRound;
			maxGenerateTotal = other.maxGenerateTotal;
			reduceRate = other.reduceRate;
		}

		public void Deserialize(MTJSONObject data)
		{
			if (data["element"] != null)
			{
				// "type" has no fallback, so an "element" object must contain it; the other
				// element keys default to 0, None and 1.
				type = (ElementType)data["element"]["type"].i;
				subtype = data["element"].GetInt("subType", 0);
				color = (ElementColor)data["element"].GetInt("color", 0);
				hp = data["element"].GetInt("hp", 1);
			}
			else
			{
				// Without an "element" object the element fields take their Reset values.
				type = ElementType.None;
				subtype = 0;
				color = ElementColor.None;
				hp = 1;
			}

			maxLimit = data.GetInt("maxLimit", 0);
			// Field names differ from keys here: maxGeneratePerRound is stored as
			// "maxSpawnPerRound" and maxGenerateTotal as "maxSpawnTotal".
			maxGeneratePerRound = data.GetInt("maxSpawnPerRound", 0);
			maxGenerateTotal = data.GetInt("maxSpawnTotal", 99999);
			reduceRate = data.GetInt("reductionRate", 100);
		}

		public MTJSONObject Serialize(MTJSONObject data = null)
		{
			if (data == null)
			{
				data = MTJSONObject.CreateDict();
			}

			// When an existing dictionary is passed, its element object is reused and updated
			// rather than replaced.
			if (data["element"] == null)
			{
				data.Add("element", MTJSONObject.CreateDict());
			}
			data["element"].Set("type", (int)type);
			// Subtype 0 is omitted; Deserialize reads the absent key back as 0.
			if (subtype > 0)
			{
				data["element"].Set("subType", subtype);
			}
			else
			{
				data["element"].Remove("subType");
			}
			if (color != ElementColor.None)
			{
				data["element"].Set("color", (int)color);
			}
			else
			{
				data["element"].Remove("color");
			}
			// An hp of 1 or less is omitted, and an absent key reads back as 1.
			if (hp > 1)
			{
				data["element"].Set("hp", hp);
			}
			else
			{
				data["element"].Remove("hp");
			}

			if (maxLimit > 0)
			{
				data.Set("maxLimit", maxLimit);
			}
			else
			{
				data.Remove("maxLimit");
			}
			if (maxGeneratePerRound > 0)
			{
				data.Set("maxSpawnPerRound", maxGeneratePerRound);
			}
			else
			{
				data.Remove("maxSpawnPerRound");
			}
			// Unlike the other limits, the total is written whenever it is zero or more, including
			// the default 99999.
			if (maxGenerateTotal >= 0)
			{
				data.Set("maxSpawnTotal", maxGenerateTotal);
			}
			else
			{
				data.Remove("maxSpawnTotal");
			}
			// Only non-default rates are stored; 100 is dropped.
			if (reduceRate != 100)
			{
				data.Set("reductionRate", reduceRate);
			}
			else
			{
				data.Remove("reductionRate");
			}

			return data;
		}
	}
}
