/*
 * Describes one way to line up three around a base cell and checks whether a shuffle can still
 * produce it. A form names either a main direction with two cells and a sub direction with one, or
 * a refuse direction whose other three neighbours make the shape. A cell listed in shuffleInfos
 * without a newElement is still free to take a key; every other cell has a fixed element.
 * UpdateFreeCellsAndLimitInfo ties the other methods together: IsSwapable, then GetSideCells, then
 * agreement of fixed cells, then removal of GetBanColors keys, leaving freeCells and availyKeys.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

public class MatchUnitFormInfo
{
    public int baseRow;
    public int baseCol;
    public Direction mainDir;
    public Direction subDir;
    public Direction refuseDir;
    public List<string> availyKeys = new List<string>();
    public List<CellModel> freeCells = new List<CellModel>();

    public MatchUnitFormInfo(int row, int col, Direction mainDir, Direction subDir, Direction refuseDir)
    {
        this.baseRow = row;
        this.baseCol = col;
        this.mainDir = mainDir;
        this.subDir = subDir;
        this.refuseDir = refuseDir;
    }

    public string DebugInfo()
    {
        return string.Format("[MatchUnitFormInfo][baseRow = {0}, baseCol = {1}, mainDir = {2}, subDir = {3}, refuseDir = {4}]",
            baseRow, baseCol, mainDir, subDir, refuseDir);
    }

    /// <summary>
    /// With no refuse direction the shape is the sub neighbour plus the two cells along mainDir;
    /// otherwise it is the three neighbours other than refuseDir. Only existing active cells are
    /// kept.
    /// </summary>
    public List<CellModel> GetSideCells(GridModel grid)
    {
        List<CellModel> sideCells = new List<CellModel>();
        if(refuseDir == Direction.None)
        {
            CellModel checkCell = grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(subDir));
            if (checkCell != null && grid.IsActiveCell(checkCell))
            {
                sideCells.Add(checkCell);
            }

            checkCell = grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(mainDir));
            for (int i = 1; i < 3; i++)
            {
                if(i != 1)
                    checkCell = grid.GetCellByDirection(checkCell.row, checkCell.col, DirectionUtil.dirToV2(mainDir));
                if (checkCell != null && grid.IsActiveCell(checkCell))
                {
                    sideCells.Add(checkCell);
                }
            }
        }
        else
        {
            Direction[] allDirs = new Direction[] { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
            for(int i=0; i<allDirs.Length; i++)
            {
                if(allDirs[i] != refuseDir)
                {
                    CellModel checkCell = grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(allDirs[i]));
                    if (checkCell != null && grid.IsActiveCell(checkCell))
                    {
                        sideCells.Add(checkCell);
                    }
                }
            }
        }

        return sideCells;
    }

    /// <summary>
    /// Collects match keys the free cells must not take. A cell counts only if its element is
    /// fixed, meaning it is outside shuffleInfos or already has a newElement, and it is matchable.
    /// </summary>
    public HashSet<string> GetBanColors(GridModel grid, Dictionary<CellModel, ShuffleInfo> shuffleInfos)
    {
        HashSet<string> banColors = new HashSet<string>();

        //get base cell
        List<CellModel> baseCells = new List<CellModel>();
        CellModel baseCell = grid.GetCellAt(baseRow, baseCol);
        baseCells.Add(baseCell);


        //get the color which will make five
        if(refuseDir == Direction.None)
        {
            // The cell three steps along mainDir sits just past the two run cells, so its key is
            // banned along with the base cell's.
            baseCells.Add(grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(mainDir) * 3));

            if (GameConfig.MATCH_FOURSQUARE)
            {
                CellModel tempCell = null;
                // Starts one step against subDir and one along mainDir, then walks one more along
                // mainDir, covering the two cells beside the run on the side away from the sub
                // neighbour.
                CellModel tempBaseCell = grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(DirectionUtil.GetOppositeDiretion(subDir)) + DirectionUtil.dirToV2(mainDir));
                for(int i=0; i<2; i++)
                {
                    if (i != 0)
                        tempBaseCell = grid.GetCellByDirection(tempBaseCell.row, tempBaseCell.col, DirectionUtil.dirToV2(mainDir));
                    if (tempBaseCell == null)
                        break;

                    // If both fixed cells are matchable and match each other, their key is banned.
                    // If they disagree, nothing is banned, and a single fixed matchable cell bans
                    // its own key.
                    if(!shuffleInfos.ContainsKey(tempBaseCell) || shuffleInfos[tempBaseCell].newElement != null)
                    {
                        if (tempBaseCell.matchable)
                        {
                            if (tempCell == null)
                                tempCell = tempBaseCell;
                            else
                            {
                                if (!tempBaseCell.CanMatch(tempCell.element.type, tempCell.element.color))
                                {
                                    tempCell = null;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (tempCell != null)
                {
                   string colorKey = tempCell.element.GetMatchKey();
                    banColors.Add(colorKey);
                }
            }
        }

        //find the baseCells
        for (int i = 0; i < baseCells.Count; i++)
        {
            CellModel temBaseCell = baseCells[i];
            if (temBaseCell != null)
            {
                if (!shuffleInfos.ContainsKey(temBaseCell) || shuffleInfos[temBaseCell].newElement != null)
                {
                    if (temBaseCell.matchable)
                    {
                        string colorKey = temBaseCell.element.GetMatchKey();
                        banColors.Add(colorKey);
                    }
                }
            }
        }

        return banColors;
    }

    /// <summary>
    /// A null cell is never swappable; a cell under shuffle counts as swappable whatever its own
    /// swapable flag says.
    /// </summary>
    public bool IsCellSwapable(CellModel checkCell, Dictionary<CellModel, ShuffleInfo> shuffleInfos)
    {
        if (checkCell == null )
            return false;

        if (!shuffleInfos.ContainsKey(checkCell) && !checkCell.swapable)
            return false;

        return true;
    }

    /// <summary>
    /// The base cell trades with its neighbour in counterDir: subDir for a main/sub form, or the
    /// direction whose vector negates refuseDir's for a refuse form. Both cells must be swappable
    /// and no border may lie between them.
    /// </summary>
    public bool IsSwapable(GridModel grid, Dictionary<CellModel, ShuffleInfo> shuffleInfos)
    {
        CellModel baseCell = grid.GetCellAt(baseRow, baseCol);
        if (!IsCellSwapable(baseCell, shuffleInfos))
            return false;

        Direction counterDir = subDir;
        if (refuseDir != Direction.None)
            counterDir = DirectionUtil.v2ToDir(-DirectionUtil.dirToV2(refuseDir));
        if (grid.IsBorderBlock(baseRow, baseCol, counterDir) ||
            !IsCellSwapable(grid.GetCellByDirection(baseRow, baseCol, DirectionUtil.dirToV2(counterDir)), shuffleInfos))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when at least one side cell is still free and at least one key fits every
    /// free cell; both lists are cleared first, so on false they stay empty.
    /// </summary>
    public bool UpdateFreeCellsAndLimitInfo(GridModel grid, Dictionary<CellModel, ShuffleInfo> shuffleInfos, 
        Dictionary<string, List<ElementModel>> keyElements)
    {
        availyKeys.Clear();
        freeCells.Clear();

        if (!IsSwapable(grid, shuffleInfos))
            return false;

        //get the side counter cells
        List<CellModel> sideCells = GetSideCells(grid);
        if (sideCells.Count < 3)
            return false;

        //filter sidecells and get match key
        CellModel matchKeyCell = null;
        // Walks backwards so RemoveAt leaves unvisited indexes unchanged. Every fixed cell must be
        // matchable and match the first fixed cell found, which becomes matchKeyCell; fixed cells
        // are removed, leaving only free cells.
        for (int i = sideCells.Count - 1; i >= 0; i--)
        {
            CellModel checkCell = sideCells[i];
            if (!shuffleInfos.ContainsKey(checkCell) || shuffleInfos[checkCell].newElement != null)
            {
                if (!checkCell.matchable)
                    return false;

                if (matchKeyCell == null)
                    matchKeyCell = checkCell;
                else
                {
                    if (!checkCell.CanMatch(matchKeyCell.element.type, matchKeyCell.element.color))
                        return false;
                }

                sideCells.RemoveAt(i);
            }    
        }

        //find all the banned keys
        HashSet<string> banKeys = GetBanColors(grid, shuffleInfos);

        //filter the sidecells and count again, and record the free cells
        if (sideCells.Count > 0)
        {
            List<string> tempAvailyKeys = new List<string>();

            // With no fixed side cell, a key is usable if it appears in every free cell's
            // availyableKey, has at least as many keyElements as there are free cells, and is not
            // banned. The count works because AddAvailyableKey keeps lists free of duplicates;
            // e.g. free cells with [A, B] and [A] give A 2 and B 1, so only A qualifies.
            if (matchKeyCell == null)
            {
                //count the keys for each cell
                Dictionary<string, int> keyCounter = new Dictionary<string, int>();
                for (int i = 0, length = sideCells.Count; i < length; i++)
                {
                    for (int j = 0, count = shuffleInfos[sideCells[i]].availyableKey.Count; j < count; j++)
                    {
                        string key = shuffleInfos[sideCells[i]].availyableKey[j];
                        if (!keyCounter.ContainsKey(key))
                            keyCounter.Add(key, 1);
                        else
                            keyCounter[key]++;
                    }
                }

                //find the keys which cover all the side cells
                foreach (var info in keyCounter)
                {
                    if (info.Value == sideCells.Count && keyElements[info.Key].Count >= sideCells.Count && !banKeys.Contains(info.Key))
                        tempAvailyKeys.Add(info.Key);
                }
            }
            else
            {
                // With a fixed side cell the key is forced to its match key. It must pass the same
                // count and ban checks and appear in every free cell's list; it is added only when
                // the loop reaches the last free cell without breaking.
                string colorKey = matchKeyCell.element.GetMatchKey();
                if (keyElements.ContainsKey(colorKey) && keyElements[colorKey].Count >= sideCells.Count && !banKeys.Contains(colorKey))
                {
                    for (int j = 0; j < sideCells.Count; j++)
                    {
                        if (shuffleInfos[sideCells[j]].availyableKey.Exists(x => x.CompareTo(colorKey) == 0))
                        {
                            if (j == sideCells.Count - 1)
                                tempAvailyKeys.Add(colorKey);
                        }
                        else
                            break;
                    }
                }
            }

            if(tempAvailyKeys.Count > 0)
            {
                freeCells.AddRange(sideCells);
                availyKeys.AddRange(tempAvailyKeys);

                return true;
            }
        }

        return false;
    }
}
