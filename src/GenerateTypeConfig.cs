/*
 * Holds the per-level generation settings: a list of colour weights and a list of element type
 * entries, each read from and written back to MTJSONObject trees. LevelGenerateWeightConfig.Parse
 * first resets its lists through Init. It then fills colour weights by position and builds one
 * GenerateTypeConfig per dropController entry. GetJsonData writes the same two keys back, so a
 * parse followed by a write keeps the layout.
 */
using UnityEngine;
using QuabeRex.Utils;
using System.Collections.Generic;
using System.Linq;
using System;

public class GenerateTypeConfig
{
    public ElementType type;

    public int maxIn;
    public GenerateTypeConfig()
    {
        type = ElementType.Jelly;
        maxIn = 0;
    }

    /// <summary>
    /// Each key is optional. A missing one leaves the field at its zero default, so type is the
    /// enum's zero value here, unlike the parameterless constructor, which sets Jelly.
    /// </summary>
    public GenerateTypeConfig(Dictionary<string, MTJSONObject> jo)
    {
        if (jo.ContainsKey("type"))
        {
           type = (ElementType) jo["type"].i; 
        }
        if (jo.ContainsKey("maxIn"))
        {
            maxIn = jo["maxIn"].i;
        }
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject jsonData = MTJSONObject.CreateDict();
        jsonData.Add("type", (int)type);
        jsonData.Add("maxIn", maxIn);

        return jsonData;
    }

    /// <summary>
    /// Overwrites the two keys in an existing object with Set, whereas GetJsonData builds a fresh
    /// dictionary.
    /// </summary>
    public void UpdateJsonData(MTJSONObject jo)
    {
        jo.Set("type", (int)type);
        jo.Set("maxIn", maxIn);
    }
}
/// <summary>
/// 关卡生成配置
/// </summary>
public class LevelGenerateWeightConfig
{
    public List<int> levelColorWeight;

    public List<GenerateTypeConfig> genTypeConfs;

    public LevelGenerateWeightConfig()
    {
        
    }

    public LevelGenerateWeightConfig(Dictionary<string, MTJSONObject> json)
    {
        Parse(json);

    }

    /// <summary>
    /// With reset false, only null lists are created, so existing values survive. Parse passes
    /// true, so weights and entries from an earlier parse are dropped.
    /// </summary>
    public void Init(bool reset = false)
    {
        if (reset)
        {
            this.genTypeConfs = null;
            this.levelColorWeight = null;
        }

        if (this.levelColorWeight == null)
        {
            this.levelColorWeight = new List<int>();
            int len = System.Enum.GetNames(typeof(ElementColor)).Length;
            // One slot fewer than the number of ElementColor names; with 7 names the list holds 6
            // zeros.
            for (int i = 0; i < len - 1; i++)
            {
                this.levelColorWeight.Add(0);
            }
        }

        if (this.genTypeConfs == null)
        {
            this.genTypeConfs = new List<GenerateTypeConfig>();
        }
        
    }

    public void Parse(Dictionary<string, MTJSONObject> json)
    {
        this.Init(true);
        if (json.ContainsKey("colorWeight"))
        {
            List<MTJSONObject> colorWeights = json["colorWeight"].list;
            for (int i = 0; i < colorWeights.Count; i++)
            {
                // Weights fill slots by index. Missing trailing entries stay 0, and extra ones are
                // reported once and the rest skipped: 8 entries into 6 slots copies indexes 0 to 5
                // and stops at 6.
                if (i < this.levelColorWeight.Count)
                {
                    this.levelColorWeight[i] = colorWeights[i].i;
                }
                else
                {
                    Debug.LogError("Overlow colorWeight config!");
                    break;
                }


            }
        }

        if (json.ContainsKey("dropController"))
        {
            List<MTJSONObject> listDrops = json["dropController"].list;
            for (int i = 0; i < listDrops.Count; i++)
            {
                genTypeConfs.Add(new GenerateTypeConfig(listDrops[i].dict));
            }
        }
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject jsonData = MTJSONObject.CreateDict();

        // Lists left null, as after the parameterless constructor without Init, are left out
        // rather than written empty.
        if (this.levelColorWeight != null)
        {
            MTJSONObject colorWeights = MTJSONObject.CreateList();
            jsonData.Add("colorWeight", colorWeights);
            for (int i = 0; i < this.levelColorWeight.Count; i++)
            {
                colorWeights.Add(this.levelColorWeight[i]);
            }
        }

        if (this.genTypeConfs != null)
        {
            MTJSONObject genConfs = MTJSONObject.CreateList();
            jsonData.Add("dropController", genConfs);
            for (int i = 0; i < this.genTypeConfs.Count; i++)
            {
                genConfs.Add(this.genTypeConfs[i].GetJsonData());
            }
        }
        return jsonData;
    }


}
