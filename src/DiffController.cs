using System;

/// <summary>
/// Picks the seed a level is played with. A level's "diff" lists seed ids by play count, comma
/// separated ("0,0,1" plays seed 0 twice, then seed 1 from the third play on); with none it is
/// seed 0. A debug seed of 0 or more, set from the cheat panel, wins.
/// </summary>
public class DiffController
{
    public int debugSeed = -1;

    public int GetLevelSeed(int levelId, int playCount, string diffConf)
    {
        if (debugSeed >= 0) return debugSeed;
        if (string.IsNullOrEmpty(diffConf)) return 0;
        string[] ids = diffConf.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
        if (ids.Length == 0) return 0;
        int index = Math.Max(0, Math.Min(playCount, ids.Length - 1));
        int seed;
        return int.TryParse(ids[index].Trim(), out seed) ? seed : 0;
    }
}
