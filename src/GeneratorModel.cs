/*
 * Produces new board elements for one generator from weighted configuration. GenerateElement first
 * applies the loop gate. It then picks an entry by type weight, after the AI singleton vetoes the
 * types it disallows. Next it picks a color from that entry's color weights while trying not to
 * repeat the previous color. Finally it reports the creation to the AI and builds an ElementModel.
 * AverageJellyColor and AddExtraCorlor rewrite the entry weights in place, so they affect every
 * later pick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class GeneratorModel
{
    public int generatorId = -1;

    // Loop mechanisner
    // Loop every N round (loopRound=0) : disable
    // Start loop on round X (loopStart=x) : Start generator loop on round X
    // Loop length M (loopRound=M) : Disable generator in M round after start
    public int loopRound;
    public int loopStart;

    // Save the loop creation on the last creator
    // For default generator, many creators can be used on the same round
    // Turn to true when one creator created blocker
    // Turn to false when round reset (new round or cancel move)
    private bool loopRoundCreatedOnRound;
    #region 全局static变量
    public static int[] DefaultColorWeight;
    #endregion

    public List<GenerateElementModel> elementModels;

    /// <summary>
    /// Index of the last color picked, which GenRandomColor tries to avoid; -1 before the first
    /// pick.
    /// </summary>
    private int _lastColorIndex = -1;
    public GeneratorConfig conf;
    /// <summary>
    /// Caps the re-roll depth: calls with curRecursion 0 to 3 may re-roll, so at most five draws
    /// happen.
    /// </summary>
    private int MAX_RECURSION = 3;

    public GeneratorModel()
    {
        generatorId = -1;
        loopRound = 0;
        loopStart = 0;
        loopRoundCreatedOnRound = false;
    }

    public GeneratorModel(GeneratorConfig conf)
    {
        this.conf = conf;
        generatorId = conf.generatorId;
        loopRound = conf.loopRound;
        loopStart = conf.loopStart;
        loopRoundCreatedOnRound = false;
        elementModels = new List<GenerateElementModel>();
        if (conf.elements != null)
        {
            elementModels = new List<GenerateElementModel>();
            for (int i = 0; i < conf.elements.Length; i++)
            {
                elementModels.Add(new GenerateElementModel(conf.elements[i]));
            }
        }
    }

    public void AverageJellyColor()
    {
        // Turns every entry into a plain Jelly of weight 1000 and flattens its colors. Each
        // non-zero weight among the first six becomes 1000 and all others become 0, so
        // [0,5,200,0,0,7,9] becomes [0,1000,1000,0,0,1000,0].
        for (int i = 0; i < elementModels.Count; i++)
        {
            GenerateElementModel elementModel = elementModels[i];

            if (elementModel.type != ElementType.Jelly)
            {
                elementModel.type = ElementType.Jelly;
                elementModel.subType = 0;
                elementModel.weight = 1000;
            }

            int[] weights = elementModel.colorWeights;
            for (int j = 0; j < weights.Length; j++)
            {
                if (weights[j] != 0 && j < 6)
                {
                    weights[j] = 1000;
                }
                else
                {
                    weights[j] = 0;
                }
            }
        }
    }

    public void AddExtraCorlor()
    {
        // Enables one more color per entry: the first zero weight within the first six slots
        // becomes 1000 and the scan stops; an entry with no zero there is left unchanged.
        for (int i = 0; i < elementModels.Count; i++)
        {
            GenerateElementModel elementModel = elementModels[i];
            int[] weights = elementModel.colorWeights;
            for (int j = 0; j < weights.Length; j++)
            {
                if (j < 6 && weights[j] == 0)
                {
                    weights[j] = 1000;
                    break;
                }
            }
        }
    }

    public bool isGift()
    {
        return conf.isGift;
    }

    public ElementModel GenerateElement()
    {
        bool blockByLoop = false;

        // Loop generator
        // Only allow 1 blocker by loop round
        if (loopRound > 0)
        {
            blockByLoop = true;
            int step = Engine.Instance.round.step;

            // With loopStart 2 and loopRound 3, only steps 2, 5, 8 and so on qualify. On such a
            // step only the first call passes, because the flag is already set for later calls.
            // Any other step blocks the call and clears the flag.
            if (step >= loopStart && (step - loopStart) % loopRound == 0)
            {
                if (!loopRoundCreatedOnRound)
                {
                    blockByLoop = false;
                }

                loopRoundCreatedOnRound = true;
            }
            else
            {
                loopRoundCreatedOnRound = false;
            }
        }

        if (blockByLoop)
        {
            return null;
        }

        bool allTypeForbid = true;

        // Types the AI refuses get weight 0; if no type keeps a non-zero weight, the generator
        // yields null.
        int[] typeWeightList = new int[elementModels.Count];
        for (int i = 0; i < elementModels.Count; ++i)
        {
            if (QuabeRex.Singleton<AI>.Instance.CanGenerateType(elementModels[i].type))
            {
                typeWeightList[i] = elementModels[i].weight;
                if (typeWeightList[i] != 0)
                {
                    allTypeForbid = false;
                }
            }
            else
            {
                typeWeightList[i] = 0;
            }
        }

        if (allTypeForbid)
        {
            return null;
        }

        int typeIndex = MathUtil.RandomByWeight(typeWeightList);

        ElementType elementType = elementModels[typeIndex].type;
        int[] elementWeight = elementModels[typeIndex].colorWeights;

        int colorWeightLength = elementWeight.Length;
        // Copies the color weights so any change CanGenerateMusic makes applies to this draw only,
        // not to the stored entry.
        int[] colorWeightList = new int[colorWeightLength];

        for (int i = 0; i < colorWeightLength; i++)
        {
            colorWeightList[i] = elementWeight[i];
        }

        if (elementType == ElementType.MusicNote)
        {
            QuabeRex.Singleton<AI>.Instance.CanGenerateMusic(colorWeightList);
        }

        int colorIndex = GenRandomColor(colorWeightList, _lastColorIndex);

        _lastColorIndex = colorIndex;

        // Color indices are zero-based while ElementColor values start one higher, so index 0
        // becomes color value 1.
        var color = (ElementColor)(colorIndex + 1);

        ElementConfig conf = new ElementConfig();
        conf.type = elementType;
        conf.color = color;
        conf.subType = elementModels[typeIndex].subType;

        if (conf.type == ElementType.Bomb && conf.subType == (int)BombType.Square)
        {
            conf.hp = 2;
        }

        if (conf.type == ElementType.FireWork)
        {
            // A firework config hp of 2 ends at 3 once ElementModel adds its firework bonus.
            conf.hp = 2;
        }

        QuabeRex.Singleton<AI>.Instance.RecodeCreate(conf.type, Engine.Instance.round.step);
        return new ElementModel(conf);
    }

    public ElementModel GenerateCommonElement(ElementColor color)
    {
        ElementConfig conf = new ElementConfig();
        conf.type = ElementType.Jelly;
        conf.color = color;
        return new ElementModel(conf);
    }

    private int GenRandomColor(int[] colorWeightList, int forbidNum, int curRecursion = 0)
    {
        // When the draw repeats forbidNum it is redrawn with probability 16 in 20, because integer
        // Random.Range(-10, 10) yields -10 to 9 and 16 of those are at most 5. Past the depth
        // limit, a repeat is returned as drawn.
        int tempColor = MathUtil.RandomByWeight(colorWeightList);
        if (tempColor == forbidNum && UnityEngine.Random.Range(-10, 10) <= 5 && curRecursion <= MAX_RECURSION)
        {
            return GenRandomColor(colorWeightList, forbidNum, curRecursion + 1);
        }
        else
        {
            return tempColor;
        }
    }

    public static ElementModel GenerateDefaultElement()
    {
        // Chooses an integer from 1 up to one less than the count of ElementColor names and casts
        // it to a color for a jelly.
        var color = (ElementColor)UnityEngine.Random.Range(1, Enum.GetNames(typeof(ElementColor)).Length);
        var model = ElementModel.CreateJelly(color);
        return model;
    }
}

public class GenerateElementModel
{
    public ElementType type;
    public int subType;
    public int weight;
    public bool useCustom;
    public int[] colorWeights;

    public GenerateElementModel(GeneratorElementConfig conf)
    {
        type = conf.type;
        subType = conf.subType;
        weight = conf.weight;
        useCustom = conf.useCustom;
        if (conf.colorWeights != null)
        {
            // Copies the array so in-place edits such as AverageJellyColor do not reach the
            // GeneratorElementConfig.
            colorWeights = new int[conf.colorWeights.Length];

            for (int i = 0; i < conf.colorWeights.Length; i++)
            {
                colorWeights[i] = conf.colorWeights[i];
            }
        }
    }

    public GenerateElementModel()
    {
        type = ElementType.Jelly;
        weight = 1;
        useCustom = false;
        // One slot per ElementColor name except one; every weight starts at zero, so no color can
        // be drawn until some weight is raised.
        int length = Enum.GetNames(typeof(ElementColor)).Length - 1;
        colorWeights = new int[length];
        for (int i = 0; i < length; i++)
        {
            colorWeights[i] = 0;
        }
    }
}
