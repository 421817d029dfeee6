/*
 * Owns the single shared ElementPrototype for each combination of type, color, sub-type and hp. It
 * also holds the configured spawn weights and the colors found among weighted items.
 * GetSharedPrototype creates prototypes on demand and expands each non-spawnable family into
 * concrete members through RegisterSpecialType. Each member is linked back to its family with
 * CountedEp. Color families are expanded from _sharedColors, so they get members only for colors
 * added by InitElemWeights before the family is first looked up.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeightedItems
{
    /// <summary>
    /// Prototype and weight pairs, in the order the config dictionary enumerates them.
    /// </summary>
    public List<KeyValuePair<ElementPrototype, int>> elemWeights;
    private List<ElementPrototype> singletonEelementPrototypes;
    /// <summary>
    /// Maps each family prototype to its concrete members. The value is null while a family is
    /// being expanded, or when expansion found no members.
    /// </summary>
    private Dictionary<ElementPrototype, List<ElementPrototype>> _nonSpawnableTypes;
    private List<ElementColor> _sharedColors;

    public WeightedItems()
    {
        this.singletonEelementPrototypes = new List<ElementPrototype>();
        this._nonSpawnableTypes = new Dictionary<ElementPrototype, List<ElementPrototype>>();
        this._sharedColors = new List<ElementColor>();
        this.elemWeights = new List<KeyValuePair<ElementPrototype, int>>();
    }

    public List<ElementPrototype> SharedPrototypes
    {
        get
        {
            return singletonEelementPrototypes;
        }
    }

    public List<ElementColor> SharedColors
    {
        get
        {
            return _sharedColors;
        }
    }
    

    /// <summary>
    /// A repeated or non-spawnable prototype is only logged and is still added. Each color other
    /// than None is collected once, in first-seen order.
    /// </summary>
    public void InitElemWeights(Dictionary<ElementConfig, int> defaultWeights)
    {
        foreach (var pair in defaultWeights)
        {
            ElementConfig ec = pair.Key;
            ElementPrototype newEP = GetSharedPrototype(ec);
            if (newEP.IsNotSpawnable())
            {
                Debug.LogError("non-spawnable ElementPrototype found in Weighted Items");
            }

            for (int x = 0; x < elemWeights.Count; x++)
            {
                if (elemWeights[x].Key == newEP)
                {
                    Debug.LogError("Repeated ElementPrototytpe is added to Weighted items --- " + newEP.Type + "_" + newEP.Color);
                }
            }
            this.elemWeights.Add(new KeyValuePair<ElementPrototype, int>(newEP, pair.Value));
            if (newEP.Color != ElementColor.None && !_sharedColors.Contains(newEP.Color))
            {
                _sharedColors.Add(newEP.Color);
            }
        }
        
    }

    public ElementPrototype GetSharedPrototype(ElementConfig conf)
    {
        return GetSharedPrototype(conf.type, conf.color, conf.subType, conf.hp);
    }

    public ElementPrototype GetSharedPrototype(ElementType type, ElementColor color, int subType = 0, int hp = 1)
    {
        // A music note with sub-type 0 is written with its sub-type in the color field. The
        // color's integer value becomes the sub-type, and the color is cleared.
        if (type == ElementType.MusicNote && subType == 0)
        {
            subType = (int)color;
            color = ElementColor.None;
        }
        ElementPrototype prototype = null;
        // Searches linearly with DeepMatches, so two prototypes that differ only in hp are
        // separate instances.
        for (int x = 0; x < singletonEelementPrototypes.Count; x++)
        {
            if (singletonEelementPrototypes[x].DeepMatches(type, color, subType, hp))
            {
                prototype = singletonEelementPrototypes[x];
                break;
            }
        }
        
        if (prototype == null)
        {
            prototype = ElementPrototype.Create(type, color, subType, hp);
            singletonEelementPrototypes.Add(prototype);
        }

        // Every lookup of a family prototype makes sure the family is registered; after the first
        // time this returns at once. Looking up a concrete music note also registers the generic
        // note family, which links every note back to it.
        if (prototype.IsNotSpawnable())
        {
            RegisterSpecialType(prototype);
        }
        else if (prototype.Type == ElementType.MusicNote)
        {
            RegisterSpecialType(GetSharedPrototype(ElementType.MusicNote, ElementColor.None, 0, 1));
        }

        return prototype;
    }

    /// <summary>
    /// Collects only jelly weights. A jelly color that appears twice in elemWeights makes Add
    /// throw.
    /// </summary>
    public Dictionary<ElementColor, int> GetColorWeights()
    {
        Dictionary<ElementColor, int> colorWeights = new Dictionary<ElementColor, int>();
        for (int x = 0; x < elemWeights.Count; x ++)
        {
            ElementPrototype ep = elemWeights[x].Key;
            if (ep.Type == ElementType.Jelly)
            {
                colorWeights.Add(ep.Color, elemWeights[x].Value);
            }
        }

        return colorWeights;
    }

    /// <summary>
    /// The key is added before members are created, because member lookups call GetSharedPrototype
    /// again. For music notes, that call would otherwise come back into this family's registration.
    /// </summary>
    public void RegisterSpecialType(ElementPrototype specialEP)
    {
        if (_nonSpawnableTypes.ContainsKey(specialEP)) return;

        _nonSpawnableTypes.Add(specialEP, null);
        List<ElementPrototype> spawnableList = new List<ElementPrototype>();
        switch (specialEP.Type)
        {
            case ElementType.Jelly:
            case ElementType.Bomb:
            case ElementType.Candy:
            case ElementType.Fish:
                // One member per shared color, keeping the family's sub-type and hp. With two
                // shared colors, a Jelly family gets two colored jelly members.
                for (int x = 0; x < _sharedColors.Count; x++)
                {
                    spawnableList.Add(GetSharedPrototype(specialEP.Type, _sharedColors[x], specialEP.SubType, specialEP.Hp));
                }
                break;

            case ElementType.MusicNote:
                // Music note families always get sub-types 1, 2 and 3.
                for (int x = 1; x < 4; x++)
                {
                    spawnableList.Add(GetSharedPrototype(specialEP.Type, specialEP.Color, x, specialEP.Hp));
                }
                break;
        }

        // The key stays mapped to null, so later calls return early and GetSpawnablePrototypes
        // returns null for this family without a warning.
        if (spawnableList.Count == 0)
        {
            Debug.LogError("None valid ep found");
            return;
        }

        _nonSpawnableTypes[specialEP] = spawnableList;
        for (int x = 0;x < spawnableList.Count; x++)
        {
            if (spawnableList[x].CountedEp != null)
            {
                Debug.LogError("seriously? countedEp");
            }

            // An existing link is overwritten after the error is logged.
            spawnableList[x].CountedEp = specialEP;
        }
    }

    /// <summary>
    /// A prototype that was never registered as a family logs a warning and returns null.
    /// </summary>
    public List<ElementPrototype> GetSpawnablePrototypes(ElementPrototype ep)
    {
        List<ElementPrototype> spawnableList;
        if (_nonSpawnableTypes.TryGetValue(ep, out spawnableList))
        {
            return spawnableList;
        }
        else
        {
            Debug.LogWarning("Cant find spawnable prototypes for:" + ep);
            return null;
        }
    }
}
