using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The level's colour weights (slot 0 is Red, one slot per colour after None) and its limits per
/// generated element type.
/// </summary>
public class LevelGenerateWeightModel
{
    public int[] levelColorWeight;
    public List<GenerateTypeConfig> genTypeConfs;

    public LevelGenerateWeightModel(LevelGenerateWeightConfig conf)
    {
        conf.Init();
        levelColorWeight = conf.levelColorWeight.ToArray();
        genTypeConfs = new List<GenerateTypeConfig>(conf.genTypeConfs);
    }

    /// <summary>
    /// A colour drawn by weight; with no weight at all any of the first six colours.
    /// </summary>
    public ElementColor CreateRandomColor()
    {
        int total = 0;
        for (int i = 0; i < levelColorWeight.Length; i++) total += levelColorWeight[i];
        if (total <= 0) return (ElementColor)UnityEngine.Random.Range(1, 7);
        return (ElementColor)(MathUtil.RandomByWeight(levelColorWeight) + 1);
    }
}
