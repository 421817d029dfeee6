/*
 * Holds one spawn element's settings and converts them to and from an MTJSONObject dict.
 * Deserialize starts from Reset, then fills fields from the "element" sub-object and from
 * top-level keys. Serialize writes into a given dict or a new one: it sets each value only when it
 * differs from its default and removes the key otherwise. Only these keys are touched, so other
 * keys in a passed-in dict survive a round trip. CopyFrom copies every field from another model,
 * which must be non-null.
 */
using QuabeRex.Utils;
using System.Collections.Generic;

namespace LevelEditor
{
    public class LEGenRoundElemModel
    {
        public ElementType type;
        public int subtype;
        public ElementColor color;
        public int hp;
        public string initCount;
        public int minInterval;
        public int maxInterval;
        public int maxGeneratePerRound;
        public int maxGenerateTotal;

        public LEGenRoundElemModel()
        {
            Reset();
        }

        /// <summary>
        /// These defaults are used by the constructor and at the start of Deserialize; they differ
        /// from the values Deserialize applies when "element" is missing.
        /// </summary>
        public void Reset()
        {
            type = ElementType.Jelly;
            subtype = 0;
            color = ElementColor.Blue;
            hp = 1;
            initCount = "0";
            minInterval = 0;
            maxInterval = 0;
            maxGeneratePerRound = 0;
            maxGenerateTotal = 0;
        }

        public void CopyFrom(LEGenRoundElemModel other)
        {
            type = other.type;
            subtype = other.subtype;
            color = other.color;
            hp = other.hp;
            initCount = other.initCount;
            minInterval = other.minInterval;
            maxInterval = other.maxInterval;
            maxGeneratePerRound = other.maxGeneratePerRound;
            maxGenerateTotal = other.maxGenerateTotal;
        }

        // json

        public void Deserialize(MTJSONObject data)
        {
            // Reset runs first so that fields with no matching key still hold known values.
            Reset();

            if (data["element"] != null)
            {
                // "type" is read with no fallback, so an "element" object is expected to carry it;
                // Serialize always writes it.
                type = (ElementType)(int)data["element"]["type"].i;
                subtype = data["element"].GetInt("subType", 0);
                color = (ElementColor)(int)data["element"].GetInt("color", 0);
                hp = data["element"].GetInt("hp", 1);
            }
            else
            {
                // A missing "element" object yields type and color None, not the Jelly and Blue
                // defaults from Reset.
                type = ElementType.None;
                subtype = 0;
                color = ElementColor.None;
                hp = 1;
            }
            // The JSON list is joined with "," into the single text field; Serialize splits it
            // back using the same separator.
            initCount = LELevelModel.JoinMTJSONList(data["initCountDown"], ",", string.Empty);
            minInterval = data.GetInt("minInterval", 0);
            maxInterval = data.GetInt("maxInterval", 0);
            maxGeneratePerRound = data.GetInt("maxSpawnPerRound", 0);
            maxGenerateTotal = data.GetInt("maxSpawnTotal", 0);
        }

        public MTJSONObject Serialize(MTJSONObject data = null)
        {
            if (data == null)
            {
                data = MTJSONObject.CreateDict();
            }

            // element
            if (data["element"] == null)
            {
                data.Add("element", MTJSONObject.CreateDict());
            }
            // An existing "element" node is updated in place, so keys this model doesn't manage
            // stay in it.
            data["element"].Set("type", (int)type);
            if (subtype > 0)
            {
                data["element"].Set("subType", subtype);
            }
            else
            {
                data["element"].Remove("subType");
            }
            if ((int)color != 0)
            {
                data["element"].Set("color", (int)color);
            }
            else
            {
                data["element"].Remove("color");
            }
            // Deserialize reads a missing "hp" as 1, so only hp above 1 is stored. For example, hp
            // 1 removes the key and hp 3 writes 3.
            if (hp > 1)
            {
                data["element"].Set("hp", hp);
            }
            else
            {
                data["element"].Remove("hp");
            }

            // initCountDown
            if (!string.IsNullOrEmpty(initCount))
            {
                // The existing "initCountDown" node is passed to the helper together with the text
                // and separator.
                data.Set("initCountDown", LELevelModel.SplitIntsStringToMTJSONList(initCount, ",", data["initCountDown"]));
            }
            else
            {
                data.Remove("initCountDown");
            }

            // intervals, max
            if (minInterval > 0)
            {
                // Zero or negative values are not stored. Deserialize reads a missing key as 0, so
                // 0 round-trips, while a negative value comes back as 0.
                data.Set("minInterval", minInterval);
            }
            else
            {
                data.Remove("minInterval");
            }
            if (maxInterval > 0)
            {
                data.Set("maxInterval", maxInterval);
            }
            else
            {
                data.Remove("maxInterval");
            }
            if (maxGeneratePerRound > 0)
            {
                data.Set("maxSpawnPerRound", maxGeneratePerRound);
            }
            else
            {
                data.Remove("maxSpawnPerRound");
            }
            if (maxGenerateTotal > 0)
            {
                data.Set("maxSpawnTotal", maxGenerateTotal);
            }
            else
            {
                data.Remove("maxSpawnTotal");
            }

            return data;
        }
    }
}
