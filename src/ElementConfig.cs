using System.Collections.Generic;

using UnityEngine;

using QuabeRex.Utils;


/// <summary>
/// Conveyor piece settings. Directions are stored in JSON as the ints DirectionUtil produces, and
/// teleport ids default to 0.
/// </summary>
public class ConveyorConfig
{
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

    public ConveyorConfig(Dictionary<string, QuabeRex.Utils.MTJSONObject> json)
    {
        // Both direction keys are required. A missing one makes the dictionary indexer throw.
        outDirection = DirectionUtil.intToV2(json["outDirection"].i);
        inDirection = DirectionUtil.intToV2(json["inDirection"].i);
        
        // Teleport ids are optional and read as 0 when absent. GetJsonData always writes both, so
        // a saved config reloads with the same values.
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

public class DyeRugConfig
{
    public ElementColor color;

    public DyeRugConfig()
    {
        color = ElementColor.None;
    }

    /// <summary>
    /// "color" is required and is cast without a range check, so any stored int becomes an
    /// ElementColor.
    /// </summary>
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
    /// Keys that are absent leave the field at its default, so a partial JSON dict is accepted.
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

    public MTJSONObject GetJsonData()
    {
        MTJSONObject config = MTJSONObject.CreateDict();
        UpdateJsonData(config);
        return config;
    }

    /// <summary>
    /// This edits the given dict in place. A type equal to None is removed rather than written, so
    /// no value saved earlier for it stays behind.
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
