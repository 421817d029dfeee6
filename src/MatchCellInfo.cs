/*
 * Describes the horizontal and vertical runs through one cell and turns them into candidate match
 * shapes. The caller fills in the run bounds and index fields. UpdateInfos must run after that: it
 * turns them into per-direction lengths and then rebuilds matchUnitFormInfos from those lengths.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

public class MatchCellInfo
{
    public int row;
    public int col;

    //vertical domain
    public int cStart;
    public int cIndex;
    public int cEnd;

    //horizon domain
    public int rStart;
    public int rIndex;
    public int rEnd;

    //directions length from this cell
    public Dictionary<Direction, int> dirLength = new Dictionary<Direction, int>();

    //begin from these cell, the match form info 
    public List<MatchUnitFormInfo> matchUnitFormInfos = new List<MatchUnitFormInfo>();

    public MatchCellInfo(int row, int col)
    {
        this.row = row;
        this.col = col;

        cStart = cEnd = col;
        rStart = rEnd = row;
    }

    /// <summary>
    /// Up and Right count the cells beyond this one in its run, and Down and Left count the cells
    /// before it; e.g. rStart 2, rEnd 6 and rIndex 1 give Up 3 and Down 1.
    /// </summary>
    public void UpdateInfos()
    {
        UpdateDirLength(Direction.Up, rEnd - rStart - rIndex);
        UpdateDirLength(Direction.Right, cEnd - cStart - cIndex);
        UpdateDirLength(Direction.Down, rIndex);
        UpdateDirLength(Direction.Left, cIndex);

        UpdateAvailablyMatchUnitFormInfos();
    }

    private void UpdateDirLength(Direction dir, int length)
    {
        if (!dirLength.ContainsKey(dir))
        {
            dirLength.Add(dir, length);
        }
        else
        {
            dirLength[dir] = length;
        }
    }

    /// <summary>
    /// A direction with at least two cells pairs with every other direction that holds one or more,
    /// giving a main/sub form. A direction also yields a refuse form when the other three each hold
    /// at least one. For example, Up 2, Right 1, Down 0 and Left 1 give Up/Right, Up/Left and
    /// refuse Down.
    /// </summary>
    private void UpdateAvailablyMatchUnitFormInfos()
    {
        matchUnitFormInfos.Clear();

        Dictionary<Direction, bool> hasExit = new Dictionary<Direction, bool>();

        foreach (var pair in dirLength)
        {
            if (pair.Value >= 2)
            {
                foreach (var pair1 in dirLength)
                {
                    if (pair.Key == pair1.Key)
                        continue;

                    if (pair1.Value >= 1)
                        matchUnitFormInfos.Add(new MatchUnitFormInfo(row, col, pair.Key, pair1.Key, Direction.None));
                }
            }

            if (!hasExit.ContainsKey(pair.Key))
            {
                bool hasChance = true;
                foreach (var pair1 in dirLength)
                {
                    if (pair.Key == pair1.Key)
                        continue;

                    if (pair1.Value < 1)
                    {
                        hasChance = false;
                        break;
                    }
                }

                if (hasChance)
                {
                    hasExit.Add(pair.Key, true);
                    matchUnitFormInfos.Add(new MatchUnitFormInfo(row, col, Direction.None, Direction.None, pair.Key));
                }
            }
        }
    }
}
