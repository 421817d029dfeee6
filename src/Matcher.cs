/*
 * Finds matches by scanning the board row by row and column by column for runs of three or more.
 * With MATCH_FOURSQUARE it also adds 2x2 blocks. Runs that share cells are merged into groups, and
 * each group becomes a MatchInfo whose shape chooses the complex piece and the cell where it
 * appears. Shuffle reuses the same scan: it deals the collected elements again, on some attempts
 * after planting one ready swap, and keeps a deal only when no match exists and HasSwap finds a
 * swap; otherwise it puts the old elements back. HasSwap tries each normal swap in place through
 * GetMatchAt and then undoes it.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// Finds matches on the board and reshuffles it. A match is three or more cells of one colour in
/// a row or column; runs that share a cell form one match. Its shape decides the complex piece it
/// makes: a run of five a colour bomb, crossing runs a square bomb, a run of four a striped bomb
/// (across the run), and with GameConfig.MATCH_FOURSQUARE a 2x2 block a fish (with
/// MATCH_DYE_BOMB a block with a run through it a dye bomb).
/// </summary>
public class Matcher
{
    /// <summary>
    /// cells are in scan order. For a square, horizontal stays false and isSquare is true, so the
    /// line-run logic in BuildInfo skips it.
    /// </summary>
    class Run
    {
        public List<CellModel> cells = new List<CellModel>();
        public bool horizontal;
        public bool isSquare;
    }

    /// <summary>
    /// The match the element now at pos (in cell) is part of, with the complex formed at that
    /// cell; null when there is none.
    /// </summary>
    public MatchInfo GetMatchAt(GridModel grid, CellModel cell, GridPosition pos)
    {
        if (cell == null || !IsMatchCell(grid, cell)) return null;
        // The whole active range is scanned, not only the area around cell, so a group that
        // reaches far from cell is still found whole.
        List<Run> runs = FindRuns(grid, grid.activeRange);
        foreach (var group in Group(runs))
        {
            if (group.Key.Contains(cell))
            {
                // The complex goes to the cell now at pos when that cell is in the group; if
                // GetCellAt(pos) gives null, cell is used.
                return BuildInfo(group.Key, group.Value, grid.GetCellAt(pos) ?? cell);
            }
        }
        return null;
    }

    /// <summary>
    /// Every match in the range, or null when there is none.
    /// </summary>
    public List<MatchInfo> GetCollapseMatchInfos(GridModel grid, GridRange range)
    {
        List<Run> runs = FindRuns(grid, range);
        if (runs.Count == 0) return null;
        var infos = new List<MatchInfo>();
        foreach (var group in Group(runs))
        {
            infos.Add(BuildInfo(group.Key, group.Value, null));
        }
        return infos.Count > 0 ? infos : null;
    }

    static bool IsMatchCell(GridModel grid, CellModel cell)
    {
        return cell != null && grid.IsActiveCell(cell) && cell.matchable && !cell.element.isElimLocked;
    }

    static bool Same(GridModel grid, CellModel a, CellModel b)
    {
        // Callers pass the run's first cell as a, so every cell is compared with the head of the
        // run, not with its neighbour.
        return IsMatchCell(grid, b) && b.CanMatch(a.element.type, a.element.color);
    }

    List<Run> FindRuns(GridModel grid, GridRange range)
    {
        var runs = new List<Run>();
        for (int pass = 0; pass < 2; pass++)
        {
            bool horizontal = pass == 0;
            int outerMin = horizontal ? range.minRow : range.minCol, outerMax = horizontal ? range.maxRow : range.maxCol;
            int innerMin = horizontal ? range.minCol : range.minRow, innerMax = horizontal ? range.maxCol : range.maxRow;
            for (int o = outerMin; o <= outerMax; o++)
            {
                Run cur = null;
                // The loop goes one step past innerMax, where cell is null, so a run that reaches
                // the edge is still closed and kept.
                for (int i = innerMin; i <= innerMax + 1; i++)
                {
                    CellModel cell = i > innerMax ? null : (horizontal ? grid.GetCellAt(o, i) : grid.GetCellAt(i, o));
                    // A cell joins only if it matches the run's head and no border separates it
                    // from the run's last cell.
                    bool joins = cur != null && cell != null && Same(grid, cur.cells[0], cell) &&
                        !grid.IsBorderBlock(cur.cells[cur.cells.Count - 1], cell);
                    if (joins)
                    {
                        cur.cells.Add(cell);
                        continue;
                    }
                    // A closed run is kept only at length 3 or more. Example: R R R B B across
                    // cols 0 to 4 keeps the three Rs; the B run closes at the end with 2 and is
                    // dropped.
                    if (cur != null && cur.cells.Count >= 3) runs.Add(cur);
                    cur = null;
                    // The cell that broke the run starts the next run when it is itself matchable.
                    if (cell != null && IsMatchCell(grid, cell))
                    {
                        cur = new Run { horizontal = horizontal };
                        cur.cells.Add(cell);
                    }
                }
            }
        }
        if (GameConfig.MATCH_FOURSQUARE)
        {
            // The strict < keeps r+1 and c+1 inside the range. Each 2x2 block is added on its own,
            // so a 2x3 block gives two overlapping squares that Group later merges.
            for (int r = range.minRow; r < range.maxRow; r++)
            {
                for (int c = range.minCol; c < range.maxCol; c++)
                {
                    CellModel a = grid.GetCellAt(r, c);
                    if (!IsMatchCell(grid, a)) continue;
                    CellModel b = grid.GetCellAt(r, c + 1), d = grid.GetCellAt(r + 1, c), e = grid.GetCellAt(r + 1, c + 1);
                    if (b == null || d == null || e == null || !Same(grid, a, b) || !Same(grid, a, d) || !Same(grid, a, e)) continue;
                    // All four inner edges of the block must be free of borders.
                    if (grid.IsBorderBlock(a, b) || grid.IsBorderBlock(a, d) || grid.IsBorderBlock(b, e) || grid.IsBorderBlock(d, e)) continue;
                    var sq = new Run { isSquare = true };
                    sq.cells.AddRange(new[] { a, b, d, e });
                    runs.Add(sq);
                }
            }
        }
        return runs;
    }

    /// <summary>
    /// Joins runs that share a cell; each group keeps its cells in the order found.
    /// </summary>
    static List<KeyValuePair<List<CellModel>, List<Run>>> Group(List<Run> runs)
    {
        var groups = new List<KeyValuePair<List<CellModel>, List<Run>>>();
        var used = new bool[runs.Count];
        for (int i = 0; i < runs.Count; i++)
        {
            if (used[i]) continue;
            used[i] = true;
            var cells = new List<CellModel>(runs[i].cells);
            var members = new List<Run> { runs[i] };
            // Grouping repeats until a full pass adds nothing, so runs A-B-C chain into one group
            // even when A and C share no cell. Example: row run (2,0)-(2,2) and column run
            // (0,2)-(2,2) share (2,2) and form one 5-cell group.
            bool grown = true;
            while (grown)
            {
                grown = false;
                for (int j = 0; j < runs.Count; j++)
                {
                    if (used[j] || !runs[j].cells.Exists(cells.Contains)) continue;
                    used[j] = true;
                    grown = true;
                    members.Add(runs[j]);
                    foreach (var c in runs[j].cells) if (!cells.Contains(c)) cells.Add(c);
                }
            }
            groups.Add(new KeyValuePair<List<CellModel>, List<Run>>(cells, members));
        }
        return groups;
    }

    static MatchInfo BuildInfo(List<CellModel> cells, List<Run> runs, CellModel swapCell)
    {
        // The colour of the resulting bomb is taken from the group's first cell.
        ElementColor color = cells[0].element.color;
        // longest, hRun and vRun keep the first run of the greatest length, because ties use a
        // strict >; only the first square is kept.
        Run longest = null, hRun = null, vRun = null, square = null;
        foreach (var run in runs)
        {
            if (run.isSquare) { if (square == null) square = run; continue; }
            if (longest == null || run.cells.Count > longest.cells.Count) longest = run;
            if (run.horizontal) { if (hRun == null || run.cells.Count > hRun.cells.Count) hRun = run; }
            else if (vRun == null || run.cells.Count > vRun.cells.Count) vRun = run;
        }
        CellModel cross = null;
        // cross is the first cell shared by any horizontal and any vertical run. It stays null
        // when those runs are joined only through a square.
        if (hRun != null && vRun != null)
        {
            foreach (var run in runs)
            {
                if (run.isSquare || !run.horizontal) continue;
                foreach (var other in runs)
                {
                    if (other.isSquare || other.horizontal) continue;
                    CellModel shared = run.cells.Find(other.cells.Contains);
                    if (shared != null) { cross = shared; break; }
                }
                if (cross != null) break;
            }
        }

        ElementModel complex = null;
        CellModel fixedCell = null;
        // Shape order: a line of 5 or more, then a crossing, then a square with a line (dye, if
        // enabled), then a line of 4, then a lone square. A plain 3-run gets no complex and a null
        // fixedCell.
        if (longest != null && longest.cells.Count >= 5)
        {
            complex = ElementModel.CreateBomb(BombType.Color, ElementColor.None);
            // The middle cell is index Count/2: index 2 for a run of 5, index 3 for a run of 6.
            fixedCell = longest.cells[longest.cells.Count / 2];
        }
        else if (cross != null)
        {
            complex = ElementModel.CreateBomb(BombType.Square, color);
            fixedCell = cross;
        }
        else if (square != null && longest != null && GameConfig.MATCH_DYE_BOMB)
        {
            complex = ElementModel.CreateBomb(BombType.Dye, color);
            fixedCell = square.cells[0];
        }
        else if (longest != null && longest.cells.Count == 4)
        {
            // The stripe runs across the run: a horizontal run of 4 makes a vertical bomb. It is
            // placed on the run's second cell.
            complex = ElementModel.CreateBomb(longest.horizontal ? BombType.Vertical : BombType.Horizontal, color);
            fixedCell = longest.cells[1];
        }
        else if (square != null)
        {
            complex = ElementModel.CreateFish(color);
            fixedCell = square.cells[0];
        }

        // A swapped cell inside the group takes the complex in place of the cell chosen by shape.
        if (complex != null && swapCell != null && cells.Contains(swapCell))
        {
            fixedCell = swapCell;
        }
        if (complex != null)
        {
            complex.SetPosition(fixedCell.row, fixedCell.col);
        }
        // fixedCell is passed in both places and is null when there is no complex.
        return new MatchInfo(cells, complex, fixedCell, fixedCell);
    }

    #region shuffle
    /// <summary>
    /// Deals the coloured, swappable elements of the active range out again so that nothing
    /// matches and at least one swap makes a match. affectedCells are the cells that got another
    /// element. Returns false (board unchanged) when no such deal is found.
    /// </summary>
    public bool Shuffle(GridModel grid, out List<CellModel> affectedCells)
    {
        // affectedCells is created even on failure, so callers always get a list.
        affectedCells = new List<CellModel>();
        var shuffleInfos = new Dictionary<CellModel, ShuffleInfo>();
        var elements = new List<ElementModel>();
        GridRange range = grid.activeRange;
        for (int r = range.minRow; r <= range.maxRow; r++)
        {
            for (int c = range.minCol; c <= range.maxCol; c++)
            {
                CellModel cell = grid.GetActiveCellAt(r, c);
                // Only active, swappable, movable, coloured cells without an obstacle are dealt
                // again; all other cells keep their elements and still count in the checks.
                if (cell == null || !cell.swapable || !cell.element.isMovable || cell.element.color == ElementColor.None || cell.obstacle != null)
                    continue;
                shuffleInfos.Add(cell, new ShuffleInfo(cell.element));
                elements.Add(cell.element);
            }
        }
        // With fewer than 3 elements no deal is tried and the board is left as it is.
        if (shuffleInfos.Count < 3) return false;

        var cellsList = new List<CellModel>(shuffleInfos.Keys);
        // Up to 60 deals are tried. Odd attempts first plant a ready swap; if planting finds no
        // form, that attempt is skipped.
        for (int attempt = 0; attempt < 60; attempt++)
        {
            foreach (var info in shuffleInfos.Values) info.newElement = null;
            if (attempt % 2 == 1 && !PlantMatchForm(grid, shuffleInfos, elements))
                continue;
            // Planted elements leave the pool, so left holds exactly one element for each cell
            // still to be dealt.
            var left = new List<ElementModel>(elements);
            foreach (var info in shuffleInfos.Values) if (info.newElement != null) left.Remove(info.newElement);
            DataUtil.ShuffleList(left);
            foreach (var cell in cellsList)
            {
                if (shuffleInfos[cell].newElement != null) continue;
                // The first element that does not finish a run is taken. If every element would
                // finish one, FindIndex gives -1 and the Max turns it into 0, so the first element
                // is used anyway; the full check after Apply rejects such a deal.
                int k = System.Math.Max(0, left.FindIndex(e => !Completes(grid, cell, e, shuffleInfos)));
                shuffleInfos[cell].newElement = left[k];
                left.RemoveAt(k);
            }
            Apply(shuffleInfos, true);
            // A deal is kept only if nothing matches yet and at least one swap makes a match.
            if (GetCollapseMatchInfos(grid, range) == null && HasSwap(grid, range))
            {
                foreach (var kvp in shuffleInfos)
                {
                    if (kvp.Value.newElement != kvp.Value.oldElement) affectedCells.Add(kvp.Key);
                }
                return true;
            }
            // A rejected deal restores every old element before the next attempt, so after 60
            // failures the board is as it was.
            Apply(shuffleInfos, false);
        }
        return false;
    }

    // Whether e dealt to cell ends a run with the two pieces dealt (or fixed) to its left or below it.
    static bool Completes(GridModel grid, CellModel cell, ElementModel e, Dictionary<CellModel, ShuffleInfo> infos)
    {
        for (int d = 0; d < 2; d++)
        {
            // Direction 0 reads the two cells at lower columns and direction 1 the two at lower
            // rows. A shuffled cell not yet dealt reads as null and never completes a run.
            ElementModel a = Dealt(grid, cell.row - d, cell.col - 1 + d, infos), b = Dealt(grid, cell.row - 2 * d, cell.col - 2 + 2 * d, infos);
            if (a != null && b != null && a.GetMatchKey() == e.GetMatchKey() && b.GetMatchKey() == e.GetMatchKey()) return true;
        }
        return false;
    }

    static ElementModel Dealt(GridModel grid, int row, int col, Dictionary<CellModel, ShuffleInfo> infos)
    {
        CellModel cell = grid.GetActiveCellAt(row, col);
        ShuffleInfo info;
        if (cell == null) return null;
        // A shuffled cell gives its new element, which is null until dealt. Any other cell gives
        // its fixed element only when it is matchable.
        return infos.TryGetValue(cell, out info) ? info.newElement : (cell.matchable ? cell.element : null);
    }

    static void Apply(Dictionary<CellModel, ShuffleInfo> infos, bool useNew)
    {
        foreach (var kvp in infos)
        {
            ElementModel e = useNew ? kvp.Value.newElement : kvp.Value.oldElement;
            kvp.Key.ReplaceElement(e);
            e.SetPosition(kvp.Key.row, kvp.Key.col);
        }
    }

    /// <summary>
    /// Sets up one ready swap: picks a form round a random shuffled cell and gives its open side
    /// cells elements of one allowed colour.
    /// </summary>
    bool PlantMatchForm(GridModel grid, Dictionary<CellModel, ShuffleInfo> shuffleInfos, List<ElementModel> elements)
    {
        // Elements are grouped by match key, so each pool holds the elements that can form a run
        // together.
        var keyElements = new Dictionary<string, List<ElementModel>>();
        foreach (var e in elements)
        {
            string key = e.GetMatchKey();
            if (!keyElements.ContainsKey(key)) keyElements.Add(key, new List<ElementModel>());
            keyElements[key].Add(e);
        }
        foreach (var info in shuffleInfos.Values)
        {
            // Every shuffled cell starts each planting with every key present as available.
            info.availyableKey.Clear();
            foreach (var key in keyElements.Keys) info.AddAvailyableKey(key);
        }
        var cells = new List<CellModel>(shuffleInfos.Keys);
        DataUtil.ShuffleList(cells);
        foreach (var baseCell in cells)
        {
            var cellInfo = new MatchCellInfo(baseCell.row, baseCell.col);
            // dc comes before dr, so (0, -1) steps one row down. Each length is capped at 2.
            // Example: two usable cells below give down = 2, rStart = row - 2 and rIndex = 2.
            int down = RunLength(grid, baseCell, 0, -1, shuffleInfos), up = RunLength(grid, baseCell, 0, 1, shuffleInfos);
            int left = RunLength(grid, baseCell, -1, 0, shuffleInfos), right = RunLength(grid, baseCell, 1, 0, shuffleInfos);
            cellInfo.rStart = baseCell.row - down;
            cellInfo.rEnd = baseCell.row + up;
            cellInfo.rIndex = down;
            cellInfo.cStart = baseCell.col - left;
            cellInfo.cEnd = baseCell.col + right;
            cellInfo.cIndex = left;
            cellInfo.UpdateInfos();
            // The first form round the base cell whose free cells and key limits check out is
            // used; base cells are tried in random order.
            foreach (var form in cellInfo.matchUnitFormInfos)
            {
                if (!form.UpdateFreeCellsAndLimitInfo(grid, shuffleInfos, keyElements)) continue;
                // One allowed key is picked at random, and its pool's elements are given to the
                // free cells in list order.
                string key = form.availyKeys[UnityEngine.Random.Range(0, form.availyKeys.Count)];
                List<ElementModel> pool = keyElements[key];
                for (int i = 0; i < form.freeCells.Count; i++)
                {
                    shuffleInfos[form.freeCells[i]].newElement = pool[i];
                }
                return true;
            }
        }
        return false;
    }

    static int RunLength(GridModel grid, CellModel from, int dc, int dr, Dictionary<CellModel, ShuffleInfo> infos)
    {
        int n = 0;
        CellModel cur = grid.GetCellAt(from.row + dr, from.col + dc);
        // Counting stops at 2, at an inactive or missing cell, or at a cell that is neither
        // shuffled nor matchable.
        while (n < 2 && cur != null && grid.IsActiveCell(cur) && (infos.ContainsKey(cur) || cur.matchable))
        {
            n++;
            cur = grid.GetCellAt(cur.row + dr, cur.col + dc);
        }
        return n;
    }

    bool HasSwap(GridModel grid, GridRange range)
    {
        for (int r = range.minRow; r <= range.maxRow; r++)
        {
            for (int c = range.minCol; c <= range.maxCol; c++)
            {
                CellModel a = grid.GetActiveCellAt(r, c);
                if (a == null || !a.swapable) continue;
                // Each cell is paired only with the cell above and the cell to the right, so every
                // adjacent pair is tried once.
                CellModel[] others = { grid.GetActiveCellAt(r + 1, c), grid.GetActiveCellAt(r, c + 1) };
                foreach (var b in others)
                {
                    if (b == null || !b.swapable || grid.IsBorderBlock(a, b)) continue;
                    SwapType type = SwapablePair.GetSwapType(a, b);
                    if (type == SwapType.None) continue;
                    // Any swap type other than None and Normal counts as a move without being
                    // tried.
                    if (type != SwapType.Normal) return true;
                    ElementModel ea = a.element, eb = b.element;
                    // The elements are swapped in place to test the match and swapped back before
                    // the result is used, so the board is unchanged on either outcome.
                    a.ReplaceElement(eb); b.ReplaceElement(ea);
                    bool found = GetMatchAt(grid, a, a.pos) != null || GetMatchAt(grid, b, b.pos) != null;
                    a.ReplaceElement(ea); b.ReplaceElement(eb);
                    if (found) return true;
                }
            }
        }
        return false;
    }
    #endregion
}
