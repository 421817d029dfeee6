/*
 * Holds the small configuration records that describe board elements and features in level data: a
 * generic element, a conveyor link, a dye rug colour and the target rules of a fish. Each record
 * can be built from a parsed JSON dictionary and written back with GetJsonData, so it can be read,
 * changed and saved again. ElementConfig and FishTargetFinderConfig treat most keys as optional
 * and fall back to defaults. ConveyorConfig needs its two direction keys, and DyeRugConfig needs
 * its colour key.
 */
using System.Collections.Generic;

using UnityEngine;

using QuabeRex.Utils;


/// <summary>
/// One element as level data and drop tables give it: "type" is required; "subType", "color",
/// "hp" (1), "rowSpan"/"colSpan" (1), "colorGroupId", "isRandomRabbit" and the reward-obstacle
/// keys ("candyId", "elim50CandyNum", "elim100CandyNum", "elim50TargetNum", "elim100TargetNum",
/// "elim50AddStepNum", "elim50AddStepType", "elim100AddStepNum", "elim100AddStepType") are
/// optional.
/// </summary>
public class ElementConfig
{
    public ElementType type;
    public int subType;
    public ElementColor color;
    public int hp = 1;
    public int rowSpan = 1;
    public int colSpan = 1;
    public int colorGroupId;
    public bool isRandomRabbit;
    public int candyId;
    public int elim50CandyNum;
    public int elim100CandyNum;
    public int elim50TargetNum;
    public int elim100TargetNum;
    public int elim50AddStepNum;
    public AddStepType elim50AddStepType;
    public int elim100AddStepNum;
    public AddStepType elim100AddStepType;

    public ElementConfig()
    {
    }

    /// <summary>
    /// Sets only type, colour, hp and subType. The spans stay 1 and the reward fields stay 0.
    /// </summary>
    public ElementConfig(ElementType type, ElementColor color, int hp, int subType = 0)
    {
        this.type = type;
        this.color = color;
        this.hp = hp;
        this.subType = subType;
    }

    public ElementConfig(Dictionary<string, MTJSONObject> json)
    {
        type = (ElementType)json["type"].i;
        subType = Get(json, "subType", 0);
        color = (ElementColor)Get(json, "color", 0);
        hp = Get(json, "hp", 1);
        rowSpan = Get(json, "rowSpan", 1);
        colSpan = Get(json, "colSpan", 1);
        colorGroupId = Get(json, "colorGroupId", 0);
        isRandomRabbit = json.ContainsKey("isRandomRabbit") && json["isRandomRabbit"].b;
        candyId = Get(json, "candyId", 0);
        elim50CandyNum = Get(json, "elim50CandyNum", 0);
        elim100CandyNum = Get(json, "elim100CandyNum", 0);
        elim50TargetNum = Get(json, "elim50TargetNum", 0);
        elim100TargetNum = Get(json, "elim100TargetNum", 0);
        elim50AddStepNum = Get(json, "elim50AddStepNum", 0);
        elim50AddStepType = (AddStepType)Get(json, "elim50AddStepType", 0);
        elim100AddStepNum = Get(json, "elim100AddStepNum", 0);
        elim100AddStepType = (AddStepType)Get(json, "elim100AddStepType", 0);
    }

    /// <summary>
    /// Returns the key's integer when the key exists with a non-null value, and def otherwise. For
    /// example, a dictionary without "hp" makes hp 1, while {"hp": 3} makes it 3.
    /// </summary>
    static int Get(Dictionary<string, MTJSONObject> json, string key, int def)
    {
        MTJSONObject v;
        return json.TryGetValue(key, out v) && v != null ? v.i : def;
    }

    /// <summary>
    /// Writes "type" and every other key that differs from its default.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        var jo = MTJSONObject.CreateDict();
        jo.Add("type", (int)type);
        // Get supplies the same defaults for missing keys, so skipping them here loses nothing for
        // these fields. An element with hp 1 and spans of 1 writes no hp, rowSpan or colSpan key
        // and parses back with the same values.
        if (subType != 0) jo.Add("subType", subType);
        if (color != ElementColor.None) jo.Add("color", (int)color);
        if (hp != 1) jo.Add("hp", hp);
        if (rowSpan != 1) jo.Add("rowSpan", rowSpan);
        if (colSpan != 1) jo.Add("colSpan", colSpan);
        if (colorGroupId != 0) jo.Add("colorGroupId", colorGroupId);
        if (isRandomRabbit) jo.Add("isRandomRabbit", true);
        if (candyId != 0) jo.Add("candyId", candyId);
        if (elim50CandyNum != 0) jo.Add("elim50CandyNum", elim50CandyNum);
        if (elim100CandyNum != 0) jo.Add("elim100CandyNum", elim100CandyNum);
        if (elim50TargetNum != 0) jo.Add("elim50TargetNum", elim50TargetNum);
        if (elim100TargetNum != 0) jo.Add("elim100TargetNum", elim100TargetNum);
        if (elim50AddStepNum != 0) jo.Add("elim50AddStepNum", elim50AddStepNum);
        if (elim50AddStepType != AddStepType.None) jo.Add("elim50AddStepType", (int)elim50AddStepType);
        if (elim100AddStepNum != 0) jo.Add("elim100AddStepNum", elim100AddStepNum);
        if (elim100AddStepType != AddStepType.None) jo.Add("elim100AddStepType", (int)elim100AddStepType);
        return jo;
    }
}

public class ConveyorConfig
{
    /// <summary>
    /// Directions are stored in JSON as integers and converted with DirectionUtil on both read and
    /// write.
    /// </summary>
    public Vector2 outDirection;
    public Vector2 inDirection;
    public int teleInId;
    public int teleOutId;
    
    public ConveyorConfig()
    {
        this.outDirection = Vector2.zero;
        this.inDirection = Vector2.zero;
        this.teleInId = 0;
        this.teleOutId = 0;
    }

    /// <summary>
    /// outDirection and inDirection are required. The teleport ids fall back to 0 when absent.
    /// </summary>
    public ConveyorConfig(Dictionary<string, QuabeRex.Utils.MTJSONObject> json)
    {
        outDirection = DirectionUtil.intToV2(json["outDirection"].i);
        inDirection = DirectionUtil.intToV2(json["inDirection"].i);
        
        if (json.ContainsKey("teleInId")) {
            teleInId = json["teleInId"].i;
        } else {
            teleInId = 0;
        }
        
        if (json.ContainsKey("teleOutId")) {
            teleOutId = json["teleOutId"].i;
        } else {
            teleOutId = 0;
        }
    }

    /// <summary>
    /// Writes all four keys, including teleport ids of zero, unlike ElementConfig, which omits
    /// defaults.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject config = MTJSONObject.CreateDict();
        
        config.Add("outDirection", DirectionUtil.v2ToInt(outDirection));
        config.Add("inDirection", DirectionUtil.v2ToInt(inDirection));
        config.Add("teleInId", teleInId);
        config.Add("teleOutId", teleOutId);

        return config;
    }
}

/// <summary>
/// Stores a single colour. The JSON constructor requires "color", and the int constructor casts the
/// index directly to ElementColor.
/// </summary>
public class DyeRugConfig
{
    public ElementColor color;

    public DyeRugConfig()
    {
        color = ElementColor.None;
    }

    public DyeRugConfig(Dictionary<string, QuabeRex.Utils.MTJSONObject> json)
    {
        color = (ElementColor)json["color"].i;
    }

    public DyeRugConfig(int colorIndex)
    {
        color = (ElementColor)colorIndex;
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject config = MTJSONObject.CreateDict();
        config.Add("color", (int)color);
        return config;
    }
}

public class FishTargetFinderConfig
{
    public bool priorityBasedOnRemainNum;
    public ObstacleType forcedObstacleType;
    public ElementType forcedElementType;

    public FishTargetFinderConfig() {}
    /// <summary>
    /// Each key is optional. A missing key leaves its field at the default, which is false or the
    /// enum's zero value.
    /// </summary>
    public FishTargetFinderConfig(Dictionary<string, QuabeRex.Utils.MTJSONObject> json)
    {
        if (json.ContainsKey("priorityBasedOnRemainNum"))
            priorityBasedOnRemainNum = json["priorityBasedOnRemainNum"].b;
        if (json.ContainsKey("forcedObstacleType"))
            forcedObstacleType = (ObstacleType)json["forcedObstacleType"].i;
        if (json.ContainsKey("forcedElementType"))
            forcedElementType = (ElementType)json["forcedElementType"].i;
    }

    /// <summary>
    /// Builds a fresh dictionary and fills it through UpdateJsonData, so both paths write the same
    /// keys.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject config = MTJSONObject.CreateDict();
        UpdateJsonData(config);
        return config;
    }

    /// <summary>
    /// Edits json in place. The flag is always written, and each forced type is written when set or
    /// removed when None, so an existing dictionary never keeps a forced type that has since been
    /// cleared.
    /// </summary>
    public void UpdateJsonData(MTJSONObject json)
    {
        json.Set("priorityBasedOnRemainNum", priorityBasedOnRemainNum);
        if (forcedObstacleType != ObstacleType.None)
            json.Set("forcedObstacleType", (int)forcedObstacleType);
        else
            json.Remove("forcedObstacleType");
        if (forcedElementType != ElementType.None)
            json.Set("forcedElementType", (int)forcedElementType);
        else
            json.Remove("forcedElementType");
    }
}
