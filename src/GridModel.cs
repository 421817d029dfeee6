/*
 * Builds one board from a GridConfig and answers the engine's questions about cells, walls, fall
 * chains and collections. Create calls Init, which copies the config's settings, builds the cell
 * rows, walls and nozzles, then links conveyor belts, then the fall chains, and builds the road
 * last, so each step finds the cells the one before it made. Fall chains live on the cells
 * themselves (prev, next, sidePrevs, root, posWeight), and ClearAndUpdateStreaming rebuilds them
 * all together with the heads, tails and exits lists. Walls sit in a dictionary keyed by doubled
 * coordinates, shared by the two cells on either side. Collections are placed later, by
 * SetRandomCollection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

/// <summary>
/// The board of one grid region: its cells by [row][col] (row 0 at the bottom), the walls on cell
/// edges, the fall chains the engine fills (heads at the top, tails at the bottom), and the
/// extras a level may place (collections, nozzles, portals, conveyors, the fairy's road, camera
/// points). activeRange is the part the camera shows, where play happens.
/// </summary>
public class GridModel
{
    public int id;
    public int rowSpan;
    public int colSpan;
    /// <summary>
    /// Absolute rectangle of the grid. GetCellAt subtracts its minRow and minCol to index cells, so
    /// with minRow 2, row 2 is cells[0].
    /// </summary>
    public GridRange range;
    public GridRange selfRange;
    /// <summary>
    /// Init builds range, selfRange and activeRange as three separate GridRange values with the
    /// same bounds. Only activeRange limits IsActiveCell and GetActiveCenterCell.
    /// </summary>
    public GridRange activeRange;

    /// <summary>
    /// rowSpan rows of colSpan entries each, indexed from 0. An entry is null where the config
    /// gives no cell.
    /// </summary>
    public List<List<CellModel>> cells;
    /// <summary>
    /// key1 is row*2, moved ±1 for an edge above or below; key2 is col*2, moved ±1 for an edge
    /// right or left. The wall above (3,5) is [7][10], the same entry as the wall below (4,5).
    /// </summary>
    public Dictionary<int, Dictionary<int, BorderModel>> borders = new Dictionary<int, Dictionary<int, BorderModel>>();

    public List<CellModel> heads = new List<CellModel>();
    public List<CellModel> tails = new List<CellModel>();
    /// <summary>
    /// Rebuilt only by ClearAndUpdateStreaming, and only from available cells.
    /// </summary>
    public List<CellModel> exits = new List<CellModel>();

    public List<CollectionModel> _collections = new List<CollectionModel>();
    public List<OutBubbleNozzleModel> outBubbleNozzles = new List<OutBubbleNozzleModel>();
    public List<ConveyorBelt> conveyorBelts = new List<ConveyorBelt>();
    /// <summary>
    /// Keyed by pair id (teleporterId + 1) / 2, so teleporter ids 1 and 2 share portal 1, and ids 3
    /// and 4 share portal 2.
    /// </summary>
    public Dictionary<int, Portal> portals = new Dictionary<int, Portal>();

    /// <summary>
    /// Set in CreateCell. If the level has several Fairy elements, the last one in row-then-column
    /// scan order is kept.
    /// </summary>
    public ElementModel fairy;
    public Road road;

    public int maxActiveBubbleNum;
    public int maxActiveFlyMobNum;
    public int maxHoneyNum;
    /// <summary>
    /// How many possible-rabbit elements SetRandomBearBiscuit keeps. Zero or less keeps them all.
    /// </summary>
    private int maxRandomBearBiscuitNum;
    public int cameraRowCount;
    public int cameraColCount;
    public float backLines;
    /// <summary>
    /// Ids parsed from the '|'-separated config string. Left null when that string is null or
    /// empty.
    /// </summary>
    public int[] cameraSequenceLevelBegin;
    public CameraTrackType cameraTrackType;
    public Dictionary<int, GridCameraPointConfig> cameraTargets = new Dictionary<int, GridCameraPointConfig>();
    /// <summary>
    /// The camera points in id order the camera follows; null when the level has no tracking.
    /// </summary>
    public List<GridCameraPointConfig> cameraTrackingPath;

    /// <summary>
    /// Kept so SetRandomCollection can read the level's collection configs later.
    /// </summary>
    private GridConfig _conf;
    /// <summary>
    /// Built on first read of initViewPort and reused after that.
    /// </summary>
    private GridViewport _initViewPort;

    public static GridModel Create(GridConfig conf)
    {
        var grid = new GridModel();
        grid.Init(conf);
        return grid;
    }

    void Init(GridConfig conf)
    {
        _conf = conf;
        id = conf.id;
        rowSpan = conf.rowSpan;
        colSpan = conf.colSpan;
        range = new GridRange(conf.startRow, conf.startCol, rowSpan, colSpan);
        selfRange = new GridRange(conf.startRow, conf.startCol, rowSpan, colSpan);
        activeRange = new GridRange(conf.startRow, conf.startCol, rowSpan, colSpan);
        maxActiveBubbleNum = conf.maxActiveBubbleNum;
        maxActiveFlyMobNum = conf.maxActiveFlyMobNum;
        maxHoneyNum = conf.maxHoneyNum;
        maxRandomBearBiscuitNum = conf.maxRandomBearBiscuitNum;
        cameraRowCount = conf.cameraRowCount;
        cameraColCount = conf.cameraColCount;
        backLines = conf.backLines;
        cameraTrackType = conf.cameraTrackType;
        // A null gridTargets becomes an empty dictionary, so the Count test below and later
        // lookups need no null check.
        cameraTargets = conf.gridTargets ?? new Dictionary<int, GridCameraPointConfig>();
        if (!string.IsNullOrEmpty(conf.cameraMoveSequenceLevelBegin))
        {
            // RemoveEmptyEntries turns "3||5|" into ["3","5"]. int.Parse throws on any entry that
            // is not a number.
            string[] ids = conf.cameraMoveSequenceLevelBegin.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            cameraSequenceLevelBegin = new int[ids.Length];
            for (int i = 0; i < ids.Length; i++) cameraSequenceLevelBegin[i] = int.Parse(ids[i]);
        }
        // The path follows the keys in ascending order, whatever order the config lists them in:
        // keys 5, 2, 9 give the points 2, 5, 9.
        if (cameraTrackType != CameraTrackType.None && cameraTargets.Count > 0)
        {
            var keys = new List<int>(cameraTargets.Keys);
            keys.Sort();
            cameraTrackingPath = new List<GridCameraPointConfig>();
            foreach (var k in keys) cameraTrackingPath.Add(cameraTargets[k]);
        }

        cells = new List<List<CellModel>>(rowSpan);
        for (int r = 0; r < rowSpan; r++)
        {
            var row = new List<CellModel>(colSpan);
            for (int c = 0; c < colSpan; c++)
            {
                // Config rows may be shorter than colSpan, or fewer than rowSpan. Missing entries
                // become null cells. The config is read by local index, while CreateCell gets
                // absolute coordinates.
                CellConfig cc = r < conf.cells.Count && c < conf.cells[r].Count ? conf.cells[r][c] : null;
                row.Add(cc == null ? null : CreateCell(cc, r + conf.startRow, c + conf.startCol));
            }
            cells.Add(row);
        }

        foreach (var rowPair in conf.borders)
        {
            foreach (var colPair in rowPair.Value)
            {
                // A null wall config adds nothing. The inner dictionary is created only when the
                // first real wall of that key1 arrives.
                if (colPair.Value == null) continue;
                if (!borders.ContainsKey(rowPair.Key)) borders.Add(rowPair.Key, new Dictionary<int, BorderModel>());
                borders[rowPair.Key][colPair.Key] = new BorderModel(rowPair.Key, colPair.Key, colPair.Value);
            }
        }

        foreach (var nozzle in conf.outBubbleNozzles) outBubbleNozzles.Add(new OutBubbleNozzleModel(nozzle));

        // These steps depend on each other in this order. Belts walk neighbouring cells, so every
        // cell must exist first. The fall chains need cells and portals. Road is given the
        // finished grid.
        InitConveyorBelts();
        ClearAndUpdateStreaming();
        road = new Road(this);
    }

    CellModel CreateCell(CellConfig cc, int row, int col)
    {
        var cell = new CellModel(row, col);
        cell.enable = cc.enable;
        if (cc.direction != (int)Direction.None)
        {
            // rawDirection and direction start equal. When the config direction is None, neither
            // is assigned here.
            cell.rawDirection = DirectionUtil.intToV2(cc.direction);
            cell.direction = cell.rawDirection;
        }
        cell.generatorId = cc.generatorId;
        cell.isExit = cc.isExit;
        cell.isShaft = cc.isShaft;
        cell.teleporterId = cc.teleId;
        cell.hasJam = cc.hasJam;
        if (cc.element != null && cc.element.type != ElementType.None)
        {
            ElementModel e;
            // RewardObstacle and MultiColorBomb get their own model classes. Every other element
            // type gets a plain ElementModel.
            if (cc.element.type == ElementType.RewardObstacle) e = new RewardObstacleModel(cc.element);
            else if (cc.element.type == ElementType.MultiColorBomb) e = new MultiColorBombModel(cc.element);
            else e = new ElementModel(cc.element);
            e.SetPosition(row, col);
            cell.element = e;
            if (e.type == ElementType.Fairy) fairy = e;
        }
        if (cc.obstacle != null && cc.obstacle.type != ObstacleType.None)
        {
            cell.obstacle = new ObstacleModel(cc.obstacle);
            cell.obstacle.SetPosition(row, col);
        }
        if (cc.addition != null && cc.addition.type != AdditionType.None)
        {
            cell.addition = new AdditionModel(cc.addition);
            cell.addition.SetPosition(row, col);
            // The addition keeps a link back to its cell.
            cell.addition.cellModel = cell;
        }
        if (cc.conveyor != null)
        {
            cell.conveyor = new Conveyor(cc.conveyor);
            cell.conveyor.SetPosition(row, col);
            cell.inDirection = cc.conveyor.inDirection;
        }
        if (cc.dyeRug != null)
        {
            cell.dyeRug = new DyeRug(cc.dyeRug);
            cell.dyeRug.SetPosition(row, col);
        }
        if (cc.roadNode != null)
        {
            cell.roadNodeModel = new RoadNodeModel(cc.roadNode, cc.cameraMoveToId);
            cell.roadNodeModel.SetPosition(row, col);
        }
        if (cell.teleporterId > 0)
        {
            // Cells pair up by this id, so teleporter ids 5 and 6 both join portal 3, created by
            // whichever of the two comes first.
            int pid = (cell.teleporterId + 1) / 2;
            Portal portal;
            if (!portals.TryGetValue(pid, out portal))
            {
                portal = new Portal(pid);
                portals.Add(pid, portal);
            }
            // A later cell of the same pair and the same kind replaces the earlier one as that
            // portal's end.
            if (cell.isInTeleporter) portal.teleIn = cell;
            else portal.teleOut = cell;
        }
        cell.ResetCellReceiveModeOnStable();
        return cell;
    }

    void InitConveyorBelts()
    {
        var seen = new HashSet<CellModel>();
        foreach (var row in cells)
        {
            foreach (var cell in row)
            {
                // A cell already placed on a belt is skipped, so each conveyor cell ends up in
                // exactly one belt.
                if (cell == null || cell.conveyor == null || seen.Contains(cell)) continue;
                // Walk back to the start of the belt (or round a loop), then forward along it.
                CellModel start = cell;
                var back = new HashSet<CellModel> { start };
                while (true)
                {
                    Vector2 d = start.conveyor.inDirection;
                    // The cell feeding this one sits opposite inDirection, and it counts only if
                    // its outDirection equals that same vector.
                    CellModel p = GetCellAt(start.row - (int)d.y, start.col - (int)d.x);
                    // The back set stops the walk on a loop. For A→B→C→A, starting at A, the walk
                    // visits C, then B, and stops, so start is B.
                    if (p == null || p.conveyor == null || back.Contains(p) ||
                        p.conveyor.outDirection != d) break;
                    back.Add(p);
                    start = p;
                }
                var belt = new ConveyorBelt();
                CellModel cur = start;
                // The forward walk follows outDirection alone. It stops at a grid edge, a
                // non-conveyor cell, or a cell already on a belt.
                while (cur != null && cur.conveyor != null && !seen.Contains(cur))
                {
                    seen.Add(cur);
                    belt.conveyorCells.Add(cur);
                    Vector2 d = cur.conveyor.outDirection;
                    cur = GetCellAt(cur.row + (int)d.y, cur.col + (int)d.x);
                }
                // The list is reversed, so it runs from the belt's last cell to its first. A→B→C
                // is stored as C, B, A. The loop example above gives A, C, B.
                belt.conveyorCells.Reverse();
                conveyorBelts.Add(belt);
            }
        }
    }

    public GridViewport initViewPort
    {
        get
        {
            if (_initViewPort == null)
            {
                // Covers camera rows and columns from local 0,0. Later changes to cameraRowCount
                // or cameraColCount do not rebuild it.
                _initViewPort = new GridViewport(this, new GridSize(cameraRowCount, cameraColCount), 0, 0, cameraRowCount, cameraColCount);
            }
            return _initViewPort;
        }
    }

    #region cells
    public CellModel GetCellAt(int row, int col)
    {
        int r = row - range.minRow;
        int c = col - range.minCol;
        // Anything outside the grid or past a short row returns null instead of throwing.
        if (r < 0 || c < 0 || r >= cells.Count || c >= cells[r].Count) return null;
        return cells[r][c];
    }

    public CellModel GetCellAt(GridPosition pos)
    {
        return GetCellAt(pos.row, pos.col);
    }

    public CellModel GetCellByDirection(int row, int col, Vector2 dir)
    {
        // dir.x steps columns and dir.y steps rows. The casts truncate fractional parts.
        return GetCellAt(row + (int)dir.y, col + (int)dir.x);
    }

    public bool IsActiveCell(int row, int col)
    {
        // A cell counts as active only when it is inside activeRange and present and available.
        if (!activeRange.Contains(row, col)) return false;
        CellModel cell = GetCellAt(row, col);
        return cell != null && cell.available;
    }

    public bool IsActiveCell(CellModel cell)
    {
        return cell != null && IsActiveCell(cell.row, cell.col);
    }

    public CellModel GetActiveCellAt(int row, int col)
    {
        return IsActiveCell(row, col) ? GetCellAt(row, col) : null;
    }

    /// <summary>
    /// The active cell nearest the middle of the active range.
    /// </summary>
    public CellModel GetActiveCenterCell()
    {
        // Centre of the active range: minRow 0 with rowSpan 9 gives 4. With rowSpan 8 it gives
        // 3.5, so rows 3 and 4 tie, and the strict < below keeps the lower row and left column.
        // Returns null when no cell is active.
        float cr = activeRange.minRow + (activeRange.rowSpan - 1) * 0.5f;
        float cc = activeRange.minCol + (activeRange.colSpan - 1) * 0.5f;
        CellModel best = null;
        float bestDist = float.MaxValue;
        for (int r = activeRange.minRow; r <= activeRange.maxRow; r++)
        {
            for (int c = activeRange.minCol; c <= activeRange.maxCol; c++)
            {
                CellModel cell = GetActiveCellAt(r, c);
                if (cell == null) continue;
                float d = (r - cr) * (r - cr) + (c - cc) * (c - cc);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = cell;
                }
            }
        }
        return best;
    }

    public bool IsVisableAt(int row, int col)
    {
        CellModel cell = GetCellAt(row, col);
        // Visible means the cell exists, is enabled and is not a shaft.
        return cell != null && cell.enable && !cell.isShaft;
    }

    /// <summary>
    /// The corner of the cell toward dir is inside the board: the cell and the three cells round
    /// that corner are visible.
    /// </summary>
    public bool IsVisableAt(int row, int col, Vector2 dir)
    {
        // Meant for a diagonal dir. At (2,3) with dir (1,1) it checks (2,3), (3,3), (2,4) and
        // (3,4).
        int dr = (int)dir.y, dc = (int)dir.x;
        return IsVisableAt(row, col) && IsVisableAt(row + dr, col) && IsVisableAt(row, col + dc) &&
            IsVisableAt(row + dr, col + dc);
    }

    /// <summary>
    /// A hidden cell touched at a corner by visible cells, which needs a floor piece.
    /// </summary>
    public bool HasVisableAngle(int row, int col)
    {
        if (IsVisableAt(row, col)) return false;
        foreach (var d in Engine.DIAGONAL_DIRECTIONS)
        {
            int dr = (int)d.y, dc = (int)d.x;
            // The diagonal cell itself is not checked, only the two side cells sharing that
            // corner.
            if (IsVisableAt(row + dr, col) && IsVisableAt(row, col + dc)) return true;
        }
        return false;
    }
    #endregion

    #region fall chains
    /// <summary>
    /// Rebuilds the fall chains: each open cell's next is the cell its content falls into (shafts
    /// are passed over, an in-portal leads to its out-portal). A cell fed by several cells takes
    /// the one in line as prev; the others end their own chain and feed it from the side.
    /// </summary>
    public void ClearAndUpdateStreaming()
    {
        heads.Clear();
        tails.Clear();
        exits.Clear();
        var feeders = new Dictionary<CellModel, List<CellModel>>();
        // Every non-null cell is unlinked, available or not, so stale links cannot survive.
        // Available cells are then grouped under the cell they fall into.
        ForEachCell(cell =>
        {
            cell.prev = cell.next = null;
            cell.sidePrevs = null;
            if (!cell.available) return;
            CellModel n = FindNext(cell);
            if (n == null) return;
            List<CellModel> list;
            if (!feeders.TryGetValue(n, out list)) feeders.Add(n, list = new List<CellModel>());
            list.Add(cell);
        });
        foreach (var kvp in feeders)
        {
            CellModel target = kvp.Key;
            CellModel chosen = null;
            foreach (var f in kvp.Value)
            {
                // An in-portal feeding its own out-portal always wins. Otherwise the first feeder
                // in scan order whose direction matches the target's wins. A target falling down,
                // fed by the cell above (down) and the cell to its left (right), takes the one
                // above as prev, and the left cell goes into sidePrevs.
                if (target.isOutTeleporter && f.isInTeleporter) { chosen = f; break; }
                if (f.direction == target.direction && chosen == null) chosen = f;
            }
            if (chosen == null) chosen = kvp.Value[0];
            chosen.next = target;
            target.prev = chosen;
            foreach (var f in kvp.Value)
            {
                if (f == chosen) continue;
                if (target.sidePrevs == null) target.sidePrevs = new List<CellModel>();
                target.sidePrevs.Add(f);
            }
        }
        // A lone available cell with neither prev nor next lands in both heads and tails.
        ForEachCell(cell =>
        {
            if (!cell.available) return;
            if (cell.prev == null) heads.Add(cell);
            if (cell.next == null) tails.Add(cell);
            if (cell.isExit) exits.Add(cell);
        });
        // Must come after relinking, because weights are counted along the new next links.
        InitPosWeights();
    }

    CellModel FindNext(CellModel cell)
    {
        // An in-portal with a known out end jumps straight there, whatever its direction or exit
        // flag.
        if (cell.isInTeleporter)
        {
            Portal portal = GetPortalByTeleId(cell.teleporterId);
            if (portal != null && portal.teleOut != null) return portal.teleOut;
        }
        if (cell.isExit || cell.direction == Vector2.zero) return null;
        int dr = (int)cell.direction.y, dc = (int)cell.direction.x;
        CellModel n = GetCellAt(cell.row + dr, cell.col + dc);
        // Enabled shafts are passed over. From (5,2) falling down, with an enabled shaft at (4,2)
        // and a normal cell at (3,2), next is (3,2). A disabled shaft stops the skip and is then
        // judged by availability.
        while (n != null && n.enable && n.isShaft)
        {
            n = GetCellAt(n.row + dr, n.col + dc);
        }
        return n != null && n.available ? n : null;
    }

    /// <summary>
    /// Each cell's root is the last cell of its chain and posWeight its distance from it; every
    /// element starts with its own cell's weight as the lowest it has reached.
    /// </summary>
    public void InitPosWeights()
    {
        ForEachCell(cell =>
        {
            int w = 0;
            CellModel cur = cell;
            var seen = new HashSet<CellModel>();
            // seen stops the walk if next links form a cycle. For the chain A→B→C, A gets root C
            // and weight 2, B gets weight 1, C gets weight 0. Each cell walks its whole chain, so
            // the cost grows with chain length squared.
            while (cur.next != null && seen.Add(cur))
            {
                cur = cur.next;
                w++;
            }
            cell.root = cur;
            cell.posWeight = w;
        });
        // A second pass, so every cell's root and posWeight are set before any element is
        // initialised from its cell.
        ForEachCell(cell =>
        {
            if (cell.element != null) cell.element.InitMinPosWeights(cell);
        });
    }

    void ForEachCell(Action<CellModel> action)
    {
        for (int r = 0; r < cells.Count; r++)
        {
            var row = cells[r];
            for (int c = 0; c < row.Count; c++)
            {
                // Visits non-null cells from local row 0 upward, left to right. Chain building and
                // fairy selection depend on this order.
                if (row[c] != null) action(row[c]);
            }
        }
    }

    public Portal GetPortalByTeleId(int teleId)
    {
        Portal portal;
        // Same pairing rule as CreateCell. Returns null when no cell made that portal.
        portals.TryGetValue((teleId + 1) / 2, out portal);
        return portal;
    }

    public void RefreshConveyorBelts()
    {
        for (int i = 0; i < conveyorBelts.Count; i++) conveyorBelts[i].RefreshActive(this);
    }
    #endregion

    #region borders
    static void Side(int row, int col, Direction dir, out int key1, out int key2)
    {
        // Row 3, col 5: Up gives (7,10) and Left gives (6,9). Direction.None leaves (6,10), which
        // no wall key uses.
        key1 = row * 2;
        key2 = col * 2;
        switch (dir)
        {
            case Direction.Up: key1++; break;
            case Direction.Down: key1--; break;
            case Direction.Right: key2++; break;
            case Direction.Left: key2--; break;
        }
    }

    BorderModel GetBorderByKey(int key1, int key2)
    {
        Dictionary<int, BorderModel> row;
        BorderModel border;
        if (borders.TryGetValue(key1, out row) && row.TryGetValue(key2, out border)) return border;
        return null;
    }

    public BorderModel GetBorder(int row, int col, Direction dir)
    {
        int k1, k2;
        Side(row, col, dir, out k1, out k2);
        return GetBorderByKey(k1, k2);
    }

    public void RemoveBorder(int key1, int key2)
    {
        Dictionary<int, BorderModel> row;
        // Removes only the entry. An emptied inner dictionary stays in borders.
        if (borders.TryGetValue(key1, out row)) row.Remove(key2);
    }

    public bool IsBorderBlock(int row, int col, Direction dir)
    {
        return GetBorder(row, col, dir) != null;
    }

    /// <summary>
    /// A wall between two cells; for diagonal neighbours the way is blocked when both ways round
    /// the corner are.
    /// </summary>
    public bool IsBorderBlock(CellModel a, CellModel b)
    {
        if (a == null || b == null) return false;
        int dr = b.row - a.row, dc = b.col - a.col;
        // For orthogonal neighbours, the vector from a to b, as (dc, dr), names the side of a to
        // test.
        if (Math.Abs(dr) + Math.Abs(dc) == 1) return IsBorderBlock(a.row, a.col, DirectionUtil.v2ToDir(new Vector2(dc, dr)));
        if (Math.Abs(dr) == 1 && Math.Abs(dc) == 1)
        {
            Direction v = dr > 0 ? Direction.Up : Direction.Down;
            Direction h = dc > 0 ? Direction.Right : Direction.Left;
            // From a=(2,2) to b=(3,3): viaRow tests Right of (2,2) or Up of (2,3), and viaCol
            // tests Up of (2,2) or Right of (3,2). The diagonal is blocked only when both ways
            // round are blocked.
            bool viaRow = IsBorderBlock(a.row, a.col, h) || IsBorderBlock(a.row, b.col, v);
            bool viaCol = IsBorderBlock(a.row, a.col, v) || IsBorderBlock(b.row, a.col, h);
            return viaRow && viaCol;
        }
        // The same cell, or cells further apart, are never blocked.
        return false;
    }

    /// <summary>
    /// A wall on the side content enters the cell from, or with isOut on the side it leaves by.
    /// </summary>
    public bool IsBorderBlock(CellModel cell, bool isOut = false)
    {
        if (cell == null || cell.direction == Vector2.zero) return false;
        // The entry side is opposite the fall direction: a cell falling down (0,-1) is entered
        // from its Up side.
        Vector2 d = isOut ? cell.direction : -cell.direction;
        return IsBorderBlock(cell.row, cell.col, DirectionUtil.v2ToDir(d));
    }

    public bool IsBorderHasNullNeighbourCell(BorderModel border)
    {
        CellModel a, b;
        // An odd key1 is a horizontal edge, between rows (key1-1)/2 and (key1+1)/2 of column
        // key2/2. Key (7,10) lies between (3,5) and (4,5). Otherwise it is a vertical edge,
        // between two columns in one row.
        if (border.key1 % 2 != 0)
        {
            a = GetCellAt((border.key1 - 1) / 2, border.key2 / 2);
            b = GetCellAt((border.key1 + 1) / 2, border.key2 / 2);
        }
        else
        {
            a = GetCellAt(border.key1 / 2, (border.key2 - 1) / 2);
            b = GetCellAt(border.key1 / 2, (border.key2 + 1) / 2);
        }
        return a == null || b == null;
    }

    /// <summary>
    /// The walls inside the rectangle of rows minRow..maxRow and columns minCol..maxCol, and with
    /// withEdge also those on its outline.
    /// </summary>
    public List<BorderModel> GetRectBorders(int minRow, int maxRow, int minCol, int maxCol, bool withEdge = false)
    {
        var list = new List<BorderModel>();
        // Rows 2..4 without edge give key1 4..8: inner horizontal walls 5 and 7, plus vertical
        // walls on rows 4, 6 and 8. withEdge widens the range to 3..9, adding the outline.
        int lo1 = minRow * 2 - (withEdge ? 1 : 0), hi1 = maxRow * 2 + (withEdge ? 1 : 0);
        int lo2 = minCol * 2 - (withEdge ? 1 : 0), hi2 = maxCol * 2 + (withEdge ? 1 : 0);
        foreach (var rowPair in borders)
        {
            if (rowPair.Key < lo1 || rowPair.Key > hi1) continue;
            foreach (var colPair in rowPair.Value)
            {
                if (colPair.Key >= lo2 && colPair.Key <= hi2) list.Add(colPair.Value);
            }
        }
        return list;
    }

    /// <summary>
    /// The walls round each of the cells.
    /// </summary>
    public List<BorderModel> GetRectBorders(List<CellModel> cellList)
    {
        var list = new List<BorderModel>();
        Direction[] dirs = { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
        foreach (var cell in cellList)
        {
            foreach (var d in dirs)
            {
                BorderModel b = GetBorder(cell.row, cell.col, d);
                // Walls shared by two listed cells are kept once. Contains is a linear search.
                if (b != null && !list.Contains(b)) list.Add(b);
            }
        }
        return list;
    }
    #endregion

    #region collections
    /// <summary>
    /// Places the collections the level gives a place, then those it leaves to chance on free
    /// spots whose cells all hold an addition.
    /// </summary>
    public void SetRandomCollection(CollectRandomConfig collR)
    {
        _collections.Clear();
        var open = new List<CollectionConfig>();
        foreach (var conf in _conf.collections)
        {
            // A fixed config needs only non-null cells. Configs with a negative row go to chance.
            // One with a non-negative row that does not fit, or that has a negative column, is
            // left out.
            if (conf.row >= 0 && conf.col >= 0 && FitsCollection(conf.row, conf.col, conf.rowSpan, conf.colSpan, false))
                _collections.Add(CollectionModel.Create(conf, cells));
            else if (conf.row < 0)
                open.Add(conf);
        }
        foreach (var conf in open)
        {
            var spots = new List<GridPosition>();
            // Tries every top-left spot, in local indices, where the block fits inside rowSpan by
            // colSpan.
            for (int r = 0; r + conf.rowSpan <= rowSpan; r++)
                for (int c = 0; c + conf.colSpan <= colSpan; c++)
                    if (FitsCollection(r, c, conf.rowSpan, conf.colSpan, true)) spots.Add(new GridPosition(r, c));
            if (spots.Count == 0) continue;
            // The int Range excludes its upper bound, so every spot can be drawn.
            GridPosition p = spots[UnityEngine.Random.Range(0, spots.Count)];
            // The chosen spot is written back into the shared config, so a later call treats this
            // collection as fixed. Collections placed earlier in this loop already block their
            // cells for later ones.
            conf.row = p.row;
            conf.col = p.col;
            _collections.Add(CollectionModel.Create(conf, cells));
        }
    }

    bool FitsCollection(int row, int col, int rs, int cs, bool needFree)
    {
        for (int r = row; r < row + rs; r++)
        {
            for (int c = col; c < col + cs; c++)
            {
                // Indexes cells locally from 0. Any part outside the grid rejects the spot.
                if (r >= cells.Count || c >= cells[r].Count) return false;
                CellModel cell = cells[r][c];
                if (cell == null) return false;
                // needFree also requires an addition on every cell and no overlap with a
                // collection already placed.
                if (needFree && (cell.addition == null || CollectionAt(r, c) != null)) return false;
            }
        }
        return true;
    }

    CollectionModel CollectionAt(int row, int col)
    {
        foreach (var coll in _collections)
        {
            // Returns the first collection covering the spot, searching in placement order.
            if (row >= coll.row && row < coll.row + coll.rowSpan && col >= coll.col && col < coll.col + coll.colSpan) return coll;
        }
        return null;
    }

    public void ResetCellCollections()
    {
        // Cells outside every collection get null, clearing any older link.
        ForEachCell(cell => cell.collectionModel = CollectionAt(cell.row, cell.col));
    }

    /// <summary>
    /// Collections whose cells have all lost their additions and are not yet collected.
    /// </summary>
    public List<CollectionModel> cleanCollections
    {
        get
        {
            // A new list is built on every read. Null cells inside a collection do not stop it
            // counting as clean.
            var list = new List<CollectionModel>();
            foreach (var coll in _collections)
            {
                if (coll.isCollected) continue;
                bool clean = true;
                for (int r = coll.row; r < coll.row + coll.rowSpan && clean; r++)
                    for (int c = coll.col; c < coll.col + coll.colSpan && clean; c++)
                    {
                        CellModel cell = GetCellAt(r, c);
                        if (cell != null && cell.addition != null) clean = false;
                    }
                if (clean) list.Add(coll);
            }
            return list;
        }
    }

    /// <summary>
    /// Of the elements marked as possible rabbits, keeps maxRandomBearBiscuitNum at random and turns
    /// the others into plain jellies.
    /// </summary>
    public void SetRandomBearBiscuit()
    {
        var marked = new List<CellModel>();
        ForEachCell(cell =>
        {
            if (cell.element != null && cell.element.isRandomRabbit) marked.Add(cell);
        });
        // Does nothing when the limit is zero or less, or when the marked cells are already within
        // it.
        if (maxRandomBearBiscuitNum <= 0 || marked.Count <= maxRandomBearBiscuitNum) return;
        DataUtil.ShuffleList(marked);
        // With 5 marked cells and a limit of 2, the shuffle keeps 2 at random and the other 3 are
        // replaced.
        for (int i = maxRandomBearBiscuitNum; i < marked.Count; i++)
        {
            CellModel cell = marked[i];
            // Picks an ElementColor value from 1 to 6 at random, since the upper bound is
            // exclusive. The new jelly replaces the cell's element.
            var jelly = ElementModel.CreateJelly((ElementColor)UnityEngine.Random.Range(1, 7));
            jelly.SetPosition(cell.row, cell.col);
            cell.element = jelly;
        }
    }
    #endregion
}
