/*
 * Describes one level goal: an item kind, a subtype, an optional element color and a count, which
 * is a weight in random levels. Parse reads either a flat format with a type key or a nested
 * format keyed by element, addition, obstacle, collection or Jam. UpdateJsonDate writes only the
 * flat format, and GetResourceURL maps the goal to an image name.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// 每个关卡的单个目标
/// </summary>
public class TargetConfig
{
    public ItemType type;
    public int subType;
    public int num; // 消除数量或权重（随机关专用）
    public ElementColor color;

    public TargetConfig()
    {
        Reset();
    }

    public TargetConfig(TargetConfig config)
    {
        type = config.type;
        subType = config.subType;
        num = config.num;
        color = config.color;
    }

    public TargetConfig(ItemType type, int subType, int num, ElementColor color = ElementColor.None)
    {
        this.type = type;
        this.subType = subType;
        this.num = num;
        this.color = color;
    }

    public TargetConfig(MTJSONObject json)
    {
        Parse(json, this);
    }

    /// <summary>
    /// Resets and fills the config it is given, or a new one when none is passed, and returns it;
    /// the JSON constructor fills itself this way.
    /// </summary>
    public static TargetConfig Parse(MTJSONObject json, TargetConfig config = null)
    {
        if (config == null)
        {
            config = new TargetConfig();
        }
        else
        {
            config.Reset();
        }
        // Flat format: subType, color and num are read directly beside type.
        if (json["type"] != null)
        {
            config.type = (ItemType)json["type"].i;
            config.subType = json.GetInt("subType");
            config.color = (ElementColor)json.GetInt("color");
            config.num = json.GetInt("num");
        }
        else
        {
            // Nested format: the first key present in the order element, addition, obstacle,
            // collection, Jam sets the kind. If none is present the kind stays None, but the
            // weight is still read.
            if (json["element"] != null)    //New LevelEditor Support
            {
                var dict = json["element"].dict;
                // An element flagged as bubble becomes a Bubble obstacle goal, and its type and
                // color are not read.
                if (dict.ContainsKey("bubble") && dict["bubble"].b)
                {
                    config.type = ItemType.Obstacle;
                    config.subType = (int)ObstacleType.Bubble;
                }
                else
                {
                    config.type = ItemType.Element;
                    config.subType = dict["type"].i;
                    config.color = (ElementColor)dict["color"].i;
                }
            }
            else if (json["addition"] != null)  //New LevelEditor Support
            {
                config.type = ItemType.Addition;
                var dict = json["addition"].dict;
                config.subType = dict["type"].i;
            }
            else if (json["obstacle"] != null)  //New LevelEditor Support
            {
                config.type = ItemType.Obstacle;
                var dict = json["obstacle"].dict;
                config.subType = dict["type"].i;
            }
            else if (json["collection"] != null)  //New LevelEditor Support
            {
                // Collection and Jam goals keep subType 0 from Reset.
                config.type = ItemType.Collection;
            }
            else if (json["Jam"] != null) //New LevelEditor Support
            {
                config.type = ItemType.Jam;
            }
            // In the nested format the count comes from the weight key.
            config.num = json.GetInt("weight");
        }
        return config;
    }

    public void Reset()
    {
        type = ItemType.None;
        subType = 0;
        color = ElementColor.None;
        num = 0;
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        UpdateJsonDate(json);
        return json;
    }

    public void UpdateJsonDate(MTJSONObject json)
    {
        json.Set("type", (int)type);
        json.Set("subType", subType);
        json.Set("color", (int)color);
        // A count of zero or less removes any num key instead of writing it, so a reused json does
        // not keep an old value.
        if (num > 0)
        {
            json.Set("num", num);
        }
        else
        {
            json.Remove("num");
        }
    }

    /// <summary>
    /// Builds the image name from kind, subtype and color. Example: a StickBall element with color
    /// 2 gives "brick2".
    /// </summary>
    public string GetResourceURL()
    {
        string imgUrl = string.Empty;

        if (type == ItemType.Element)
        {
            if (subType == (int)ElementType.StickBall)
            {
                imgUrl = "brick" + (int)color;
            }
            else if (subType == (int)ElementType.FlyMob)
            {
                imgUrl = "FlyMob" + (int)color;
            }
            else if (subType == (int)ElementType.Gift)
            {
                imgUrl = "Gift_" + (int)color;
            }
            else if (subType == (int)ElementType.CottonCandy)
            {
                imgUrl = "Cake";
            }
            else if (subType == (int)ElementType.MusicNote)
            {
                // A music note with no color uses the red image name.
                if((int)color == (int)ElementColor.None) {
                    imgUrl = ElementType.MusicNote.ToString() + ElementColor.Red.ToString();
                } else {
                    imgUrl = ElementType.MusicNote.ToString() + color.ToString();
                }
            }
            else if (subType == (int)ElementType.Mantis)
            {
                imgUrl = "Bat";
            }
            else
            {
                // Element types without a special case use their enum name.
                imgUrl = ((ElementType)subType).ToString();
            }
        }
        else if (type == ItemType.Addition)
        {
            imgUrl = ((AdditionType)subType).ToString();
        }
        else if (type == ItemType.Obstacle)
        {
            imgUrl = ((ObstacleType)subType).ToString();
        }
        else if (type == ItemType.Collection)
        {
            // Collections use "Toy" unless the subtype is Duck or Unicorn.
            imgUrl = "Toy";
            if (subType == (int)CollectionType.Duck)
			{
				imgUrl = "ToyDuck";
			}            
			else if (subType == (int)CollectionType.Unicorn)
			{
				imgUrl = "ToyUnicorn";
			}
        }
        else if (type == ItemType.Jam)
        {
            imgUrl = "Jam";  
        }
        return imgUrl;
    }
}
