/*
 * Decides whether level generation may add an element of a given type, which music note colors are
 * still needed, and how valuable eliminating a group of cells would be. SetLevelGenerate must
 * supply the level's weight model before CanGenerateType, CanGenerateMusic or
 * GetDefaultColorWeights read it. RecodeCreate stores the round in which a music note was created,
 * and CanGenerateType compares it with the engine's current round step to block a second note in
 * that round. EstimateEliminateResult tries jam splitting first, then the cells themselves, then
 * their eliminable neighbours, and returns the first result that is not None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AI决策模块，对关卡总体情况做出评估，如是否增加某种类型的元素
/// </summary>
public class AI : QuabeRex.Singleton<AI>
{
    /// <summary>
    /// Supplies per-type caps (genTypeConfs) and level color weights; null until SetLevelGenerate
    /// is called.
    /// </summary>
    private LevelGenerateWeightModel _levelGeneratorModels;
    /// <summary>
    /// Round step of the last creation per type; RecodeCreate writes only MusicNote entries, and
    /// the map stays null until the first one.
    /// </summary>
    public Dictionary<ElementType, int> lastCreateRound;

   public void SetLevelGenerate( LevelGenerateWeightModel levelGeneratorModels)
    {
        this._levelGeneratorModels = levelGeneratorModels;
    }

    /// <summary>
    /// 游戏进行中是否开启提示模式
    /// </summary>
    public void PlayHint()
    {
        // 暂时预留
    }

    /// <summary>
    /// The cap is maxIn of the first genTypeConfs entry for the type; music notes are further
    /// capped by the notes still required. Example: maxIn 3 and note targets needing 5 with 4
    /// eliminated give a cap of 1, so one note already on the grid returns false.
    /// </summary>
    public bool CanGenerateType(ElementType type)
    {
        if(_levelGeneratorModels == null)
        {
            Debug.LogError("AI:: _levelGeneratorModels is null");
            // With no model loaded, generation is not restricted.
            return true;
        }

        // Zero means no cap, and it stays zero when no config lists the type, so the grid count
        // below is skipped.
        int maxCountOnGrid = 0;
        for (int i = 0; i < _levelGeneratorModels.genTypeConfs.Count; i++)
        {
            if (_levelGeneratorModels.genTypeConfs[i].type == type)
            {
                maxCountOnGrid = _levelGeneratorModels.genTypeConfs[i].maxIn;
                break;
            }
        }

        if (type == ElementType.MusicNote)
        {
            int noteCounts = 0;
            var targets = LevelController.Current.level.targets;
            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                if (target.type == ItemType.Element && target.subType == (int)ElementType.MusicNote)
                {
                    // Remaining notes are summed over every music note target, whatever its color.
                    noteCounts += target.numReq - target.numElim;
                }
            }
            if (noteCounts > 0)
            {
                // If no config caps music notes, the minimum stays 0 and only the round check
                // below can still refuse.
                maxCountOnGrid = Mathf.Min(noteCounts, maxCountOnGrid);
            }
            else
            {
                // Once no music note target needs more notes, none are generated.
                return false;
            }

            if (lastCreateRound != null)
            {
                int round;
                // A missing entry leaves round at 0.
                lastCreateRound.TryGetValue(ElementType.MusicNote, out round);
                if (round == Engine.Instance.round.step)
                {
                    return false;
                }
            }
            
        }

        if (maxCountOnGrid > 0)
        {
            // Both active and inactive cells of the type count against the cap; a null array
            // counts as zero.
            var eles = Engine.Instance.GetActiveCells(LevelController.Current.level.currentGrid, type);
            var unActivceEles= Engine.Instance.GetUnActiveCells(LevelController.Current.level.currentGrid, type);
            int curCount = 0;
            if (eles != null)
            {
                curCount = eles.Length;
            }
            if (unActivceEles != null)
            {
                curCount += unActivceEles.Length;
            }
            if (curCount >= maxCountOnGrid)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Writes weight 1000 into each of the first three slots whose note color still needs more
    /// notes than the grid holds, and 0 elsewhere; slot i stands for color value i + 1. Example: a
    /// target with color 1 needing 4 with 1 eliminated leaves 3; two such notes on the grid leave
    /// 1, so colors[0] becomes 1000. colors needs at least three entries.
    /// </summary>
    public bool CanGenerateMusic(int[] colors)
    {
        // Slots from index 3 on are zeroed even when the method returns early below.
        for (int i = 3; i < colors.Length; i++)
        {
            colors[i] = 0;
        }
        if (_levelGeneratorModels == null)
        {
            Debug.LogError("AI:: _levelGeneratorModels is null");
            return false;
        }

        var eles = Engine.Instance.GetActiveCells(LevelController.Current.level.currentGrid, ElementType.MusicNote);
        int[] tmps = new int[3];
        var targets = LevelController.Current.level.targets;
        for (int i = 0; i < targets.Count; i++)
        {
            var target = targets[i];
            if (target.type == ItemType.Element && target.subType == (int)ElementType.MusicNote)
            {
                // Assigned, not added, so when two targets share a color the later one decides.
                tmps[(int)target.color - 1] = target.numReq - target.numElim;
            }
        }
        if (eles != null)
        {
            for (int i = 0; i < eles.Length; i++)
            {
                if (eles[i].element != null && eles[i].element.type == ElementType.MusicNote)
                {
                    // Notes on the grid are matched to a slot by subType minus one, the same slot
                    // used for the target's color.
                    tmps[eles[i].element.subType - 1]--;
                }
            }
        }
        var unActivceEles= Engine.Instance.GetUnActiveCells(LevelController.Current.level.currentGrid, ElementType.MusicNote);
        if (unActivceEles != null)
        {
            for (int i = 0; i < unActivceEles.Length; i++)
            {
                if (unActivceEles[i].type == ElementType.MusicNote)
                {
                    tmps[unActivceEles[i].subType - 1]--;
                }
            }
        }
        bool hasColor = false;
        for (int i = 0; i < tmps.Length; i++)
        {
            if (tmps[i] > 0)
            {
                colors[i] = 1000;
                hasColor = true;
            } 
            else
            {
                colors[i] = 0;
            }
        }
        if (!hasColor)
        {
            Debug.LogError("music color is null.");
        }
        return hasColor;
    }

    /// <summary>
    /// Copies levelColorWeight one place to the right into a longer array, leaving index 0 at 0.
    /// Example: {5, 3, 2} becomes {0, 5, 3, 2}. Needs SetLevelGenerate to have been called first.
    /// </summary>
    public int[] GetDefaultColorWeights()
    {
        int[] orgWeight = _levelGeneratorModels.levelColorWeight;
        int[] weight = new int[orgWeight.Length + 1];
        orgWeight.CopyTo(weight, 1);
        return weight;
    }

    /// <summary>
    /// Only music note creations are recorded, and each one overwrites the previous round.
    /// </summary>
    public void RecodeCreate(ElementType type, int round)
    {
        if (type == ElementType.MusicNote)
        {
            if (lastCreateRound == null)
            {
                lastCreateRound = new Dictionary<ElementType, int>();
            }
            lastCreateRound[type] = round;
        }
    }

    /// <summary>
    /// 评估的搜索深度如果后续开启可以对部分条件升级，直接规定usedElements又可以对结果进行缓存
    /// </summary>
    public EliminateResult EstimateEliminateResult(List<CellModel> cells, LevelModel level)
    {
        // Without grids there is nothing to judge; only the first grid is used to find neighbours.
        if (level.grids == null || level.grids.Count < 1)
        {
            return EliminateResult.None;
        }
        var grid = level.grids[0];
        List<CellModel> sideCells = new List<CellModel>();
        var result = EliminateResult.None;
        // 得到所有边缘的cells
        for (int i = 0; i < cells.Count; i++)
        {
            var curCell = cells[i];
            for (var j=0; j< Engine.SIDE_DIRECTIONS.Length; j++)
            {
                var curDirection = Engine.SIDE_DIRECTIONS[j];
                // A direction's x offsets the column and its y offsets the row.
                GridPosition curPos = new GridPosition(curCell.row + (int)curDirection.y, curCell.col + (int)curDirection.x);
                CellModel neighbour = grid.GetCellAt(curPos);
                // A neighbour is collected once, only if it is outside the group and
                // eliminateable.
                if (neighbour != null && !cells.Contains(neighbour) && !sideCells.Contains(neighbour) && neighbour.eliminateable)
                {
                    sideCells.Add(neighbour);
                }
            }
        }
        // Priority order: a jam split wins first, then the group's own cells in list order, then
        // side cells. Side cells are judged with side set, so matching an element target does not
        // count for them.
        result = GetJamSpreadResult(cells);
        if (result != EliminateResult.None)
        {
            return result;
        }
        for (int i = 0; i < cells.Count; i++)
        {
            result = GetEliminateResult(cells[i], level.targets, level);
            if (result != EliminateResult.None)
            {
                return result;
            }
        }
     
        // 消除边缘元素的价值判断
        for(int i=0; i<sideCells.Count; i++)
        {
            result = GetEliminateResult(sideCells[i], level.targets, level, true);
            if (result != EliminateResult.None)
            {
                return result;
            }
        }
        return result;
    }

    /// <summary>
    /// 根据cell相关的情况，来评价cell消除后所得到的价值
    /// </summary>
    private EliminateResult GetEliminateResult(CellModel cell, List<TargetModel> targets, LevelModel level, bool side = false)
    {       
        // Checks in order: a collection with hp left, an obstacle, a fly mob, cotton candy, an
        // element matching a target's type and color (not for side cells), and finally lying on a
        // music note's path to an exit.
        if (cell.HasAddition() && cell.HasCollection() && cell.addition.hp > 0)
        {
            // 消除收集物
            return EliminateResult.CollectionCollect;
        }
        if (cell.HasObstacle())
        {
            // 消除障碍
            return EliminateResult.ObstacleBreak;
        }
        else if (cell.element != null)
        {
            if (cell.element.type == ElementType.FlyMob)
            {
                // 消除飞虫
                return EliminateResult.FlyMobCollect;
            }
            else if (cell.element.type == ElementType.CottonCandy)
            {
                // 消除棉花糖
                return EliminateResult.CottonCandyCollect;
            }
            if (targets != null && !side)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i].type == ItemType.Element && targets[i].subType == (int)cell.element.type && targets[i].color == cell.element.color)
                    {
                        return EliminateResult.TargetElementCollect;
                    }
                }
            }
        }
        // Also reached for cells with no element, or whose element matches no target.
        if (isPrevMusicNote(cell, level.grids[0]))
        {
            return EliminateResult.MusicNoteMove;
        }
        return EliminateResult.None;
    }

    // 消除是否使果酱分裂
    private EliminateResult GetJamSpreadResult(List<CellModel> cellList)
    {
        // A group holding some jam cells but not only jam cells spreads the jam. Example: 3 cells
        // with 1 jam gives JamSpread; 3 of 3 or 0 of 3 gives None, as does an empty list.
        int totalCount = cellList.Count;
        int jamCount = 0;
        for (int i = 0; i < cellList.Count; i++)
        {
            if (cellList[i].HasAddition() && cellList[i].hasJam)
            {
                jamCount++;
            }
        }
        if (jamCount > 0 && jamCount < totalCount) //消除使分裂
        {
            return EliminateResult.JamSpread;
        }
        return EliminateResult.None;
    }

    // 音符是否在交换的线路上[暂时没有考虑具体的方向]
    private bool isPrevMusicNote(CellModel cell, GridModel grid)
    {
        // Filled by walking from each active music note; true marks a cell from which a next-cell
        // chain reaches an exit.
        var cellsBetweenMusicNotesAndExits = new Dictionary<CellModel, bool>();
        var musicNoteCells = Engine.Instance.GetActiveCells(grid, ElementType.MusicNote);
        if (musicNoteCells != null)
        {
            for (int i = 0; i < musicNoteCells.Length; i++)
            {
                GetEligibleCellsFromMusicNoteCellToExit(musicNoteCells[i], cellsBetweenMusicNotesAndExits);
            }
        }
        bool result;
        if (cellsBetweenMusicNotesAndExits.TryGetValue(cell, out result))
        {
            return result;
        }
        // Cells no walk visited count as not on a path.
        return false;
    }

    /// <summary>
    /// 返回该cell的eliminateable是true，而且路径上还没有被拦截
    /// </summary>
    /// <returns><c>true</c>, if elements from music note cell to exit was gotten, <c>false</c> otherwise.</returns>
    /// <param name="cell">Cell.</param>
    /// <param name="cellsBetweenMusicNotesAndExits">Cells between music notes and exits.</param>
    private bool GetEligibleCellsFromMusicNoteCellToExit(CellModel cell, Dictionary<CellModel, bool> cellsBetweenMusicNotesAndExits)
    {
        bool result;
        // Memoized: a cell already decided returns its stored answer, so shared paths are walked
        // once per map.
        if (cellsBetweenMusicNotesAndExits.TryGetValue(cell, out result))
        {
            return result;
        }
        // Exit cells end the walk with true.
        if (cell.isExit)
        {
            cellsBetweenMusicNotesAndExits.Add(cell, true);
            return true;
        }
        var nextCells = Engine.Instance.GetNextThreeCells(cell);
        for (int i = 0; i < nextCells.Count; i++)
        {
            var nextCell = nextCells[i];
            // The walk stops at the first successor that reaches an exit, so the rest are left
            // unvisited and read as false in isPrevMusicNote.
            if (GetEligibleCellsFromMusicNoteCellToExit(nextCell, cellsBetweenMusicNotesAndExits))
            {
                cellsBetweenMusicNotesAndExits.Add(cell, true);
                return true;
            }
        }
        // No successor reached an exit, or there were none.
        cellsBetweenMusicNotesAndExits.Add(cell, false);
        return false;
    }
}
