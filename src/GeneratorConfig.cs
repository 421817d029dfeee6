using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One generator of the older spawn path (the seed's "generators" list): "id" is the generator
/// id cells name in "generatorId"; "elements" lists the weighted element types; "isGift",
/// "loopRound" and "loopStart" are optional.
/// </summary>
public class GeneratorConfig
{
    public int generatorId;
    public bool isGift;
    public int loopRound;
    public int loopStart;
    public GeneratorElementConfig[] elements;

    public GeneratorConfig(Dictionary<string, MTJSONObject> json)
    {
        generatorId = json["id"].i;
        isGift = json.ContainsKey("isGift") && json["isGift"].b;
        loopRound = json.ContainsKey("loopRound") ? json["loopRound"].i : 0;
        loopStart = json.ContainsKey("loopStart") ? json["loopStart"].i : 0;
        if (json.ContainsKey("elements"))
        {
            List<MTJSONObject> list = json["elements"].list;
            elements = new GeneratorElementConfig[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                elements[i] = new GeneratorElementConfig(list[i].dict);
            }
        }
        else
        {
            elements = new GeneratorElementConfig[0];
        }
    }

    /// <summary>
    /// Entries without their own colour weights take the level's colour weights.
    /// </summary>
    public void SetLevelColorWeight(LevelGenerateWeightConfig levelGenerator)
    {
        if (levelGenerator == null || levelGenerator.levelColorWeight == null) return;
        for (int i = 0; i < elements.Length; i++)
        {
            if (!elements[i].useCustom || elements[i].colorWeights == null)
            {
                elements[i].colorWeights = levelGenerator.levelColorWeight.ToArray();
            }
        }
    }

    public MTJSONObject GetJsonData()
    {
        var jo = MTJSONObject.CreateDict();
        jo.Add("id", generatorId);
        if (isGift) jo.Add("isGift", true);
        if (loopRound != 0) jo.Add("loopRound", loopRound);
        if (loopStart != 0) jo.Add("loopStart", loopStart);
        var list = MTJSONObject.CreateList();
        jo.Add("elements", list);
        for (int i = 0; i < elements.Length; i++)
        {
            list.Add(elements[i].GetJsonData());
        }
        return jo;
    }
}

/// <summary>
/// One weighted element type of a generator: "type", "subType", "weight" and, when "useCustom"
/// is set, its own "colorWeights" (slot 0 is Red, one slot per colour after None).
/// </summary>
public class GeneratorElementConfig
{
    public ElementType type;
    public int subType;
    public int weight;
    public bool useCustom;
    public int[] colorWeights;

    public GeneratorElementConfig(Dictionary<string, MTJSONObject> json)
    {
        type = (ElementType)json["type"].i;
        subType = json.ContainsKey("subType") ? json["subType"].i : 0;
        weight = json.ContainsKey("weight") ? json["weight"].i : 1;
        useCustom = json.ContainsKey("useCustom") && json["useCustom"].b;
        if (json.ContainsKey("colorWeights"))
        {
            List<MTJSONObject> list = json["colorWeights"].list;
            colorWeights = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                colorWeights[i] = list[i].i;
            }
        }
    }

    public MTJSONObject GetJsonData()
    {
        var jo = MTJSONObject.CreateDict();
        jo.Add("type", (int)type);
        jo.Add("subType", subType);
        jo.Add("weight", weight);
        jo.Add("useCustom", useCustom);
        if (colorWeights != null)
        {
            var list = MTJSONObject.CreateList();
            for (int i = 0; i < colorWeights.Length; i++)
            {
                list.Add(colorWeights[i]);
            }
            jo.Add("colorWeights", list);
        }
        return jo;
    }
}
