/*
 * Groups a level's item generator settings: a list of generators, weighted items, an optional
 * multi-drop mode and a flag for the new method. The constructor reads these from JSON, or builds
 * empty defaults when given null, and GetJsonData writes them back. The Add and Remove methods
 * edit the generator list and the multi-drop entry.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class ItemGeneratorManagerConfig
{
    public List<ItemGeneratorConfig> itemGenerators;
    public WeightedItemsConfig weightedItems;
    public MultiDropModeConfig multiDrop;

    public bool useNewMethod;
    
    public ItemGeneratorManagerConfig(Dictionary<string, MTJSONObject> json=null)
    {
        itemGenerators = new List<ItemGeneratorConfig>();
        // Created from null first so it is never null, even when the JSON lacks weightedItems.
        weightedItems = new WeightedItemsConfig(null);
        
        if (json != null)
        {
            if (json.ContainsKey("UseNewMethod"))
            {
                useNewMethod = json["UseNewMethod"].b;
            }
            if (json.ContainsKey("itemGenerators"))
            {
                List<MTJSONObject> generatorsJson = json["itemGenerators"].list;
                for (int i = 0; i < generatorsJson.Count; i++)
                {
                    itemGenerators.Add(new ItemGeneratorConfig(generatorsJson[i].dict));
                }
            }

            if (json.ContainsKey("weightedItems"))
            {
                weightedItems = new WeightedItemsConfig(json["weightedItems"].list);
            }

            if (json.ContainsKey("multiDrop"))
            {
                multiDrop = new MultiDropModeConfig(json["multiDrop"].dict);
            }
        }
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject jsonData = MTJSONObject.CreateDict();
        
        // UseNewMethod and weightedItems are always written. itemGenerators is written only when
        // non-empty and multiDrop only when set, matching the optional reads in the constructor.
        jsonData.Add("UseNewMethod", useNewMethod);

        if (itemGenerators.Count > 0)
        {
            MTJSONObject listItemGenerator = MTJSONObject.CreateList();
            for (int i = 0; i < itemGenerators.Count; i++)
            {
                listItemGenerator.Add(itemGenerators[i].GetJsonData());
            }
            jsonData.Add("itemGenerators", listItemGenerator);
        }

        jsonData.Add("weightedItems", weightedItems.GetJsonData());

        if (multiDrop != null)
        {
            jsonData.Add("multiDrop", multiDrop.GetJsonData());
        }
        
        return jsonData;
    }
    
    public void AddGenerator()
    {
        ItemGeneratorConfig generator = new ItemGeneratorConfig(null);
        // Numbered Count + 1, so with two generators the new one gets id 3. Ids stay 1 to n only
        // while removals take the last entry, as RemoveGenerator does.
        generator.generatorID = itemGenerators.Count + 1;
        generator.AddGeneratorCondition("default");
        itemGenerators.Add(generator);
    }

    public bool RemoveGenerator()
    {
        if (itemGenerators.Count > 0)
        {
            itemGenerators.RemoveAt(itemGenerators.Count -1);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false and keeps the existing mode when one is already set.
    /// </summary>
    public bool AddMultiDrop()
    {
        if (multiDrop == null)
        {
            multiDrop = new MultiDropModeConfig(null);
            return true;
        }

        return false;
    }

    public bool RemoveMultiDrop()
    {
        if (multiDrop == null)
        {
            return false;
        }

        multiDrop = null;
        return true;
    }
}
