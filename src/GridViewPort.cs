/*
 * Tracks the rectangle of grid cells the camera covers and answers whether cells fall inside it. A
 * constructor sizes the whole play area from grid ranges and stores the visible span. SetOffset
 * then turns a fractional top-left offset into a center point and a half-open start/end cell
 * range. IsIn tests that range, and the other queries combine it with a scan over every grid of
 * the current level. The level-wide constructor and public SetOffset read LevelController.Current,
 * so a level with a current grid must already be loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class GridViewport {
    private float _offsetX;
    private float _offsetY;
    private float _centerX;
    private float _centerY;
    private GridPosition _start;
    private GridPosition _end;
    /// <summary>
    /// Both sizes start at zero; the constructors grow _totalSize to the largest maxRow and maxCol
    /// found, then add one.
    /// </summary>
    private GridSize _totalSize = new GridSize(0, 0);
    private GridSize _size = new GridSize(0, 0);

    public GridViewport(GridSize size) {
        List<GridModel> grids = LevelController.Current.level.grids;
        for(int i = 0; i < grids.Count; i++) {
            int maxRow = grids[i].range.maxRow;
            if(maxRow > _totalSize.rowSpan) {
                _totalSize.rowSpan = maxRow;
            }
            int maxCol = grids[i].range.maxCol;
            if(maxCol > _totalSize.colSpan) {
                _totalSize.colSpan = maxCol;
            }
        }
        // Turns the largest zero-based index into a count, so maxRow 9 gives rowSpan 10; with no
        // grids the total becomes 1 by 1.
        _totalSize.rowSpan++;
        _totalSize.colSpan++;

        this._size = size;
        SetOffset(0, 0);
    }

    /// <summary>
    /// Sizes from this one grid only and takes the camera cell counts as arguments instead of
    /// reading the current grid.
    /// </summary>
    public GridViewport(GridModel grid, GridSize size, float offsetX, float offsetY, int cameraRowCount, int cameraColCount) {
        int maxRow = grid.range.maxRow;
        if(maxRow > _totalSize.rowSpan) {
            _totalSize.rowSpan = maxRow;
        }
        int maxCol = grid.range.maxCol;
        if(maxCol > _totalSize.colSpan) {
            _totalSize.colSpan = maxCol;
        }
        _totalSize.rowSpan++;
        _totalSize.colSpan++;

        this._size = size;
        SetOffset(offsetX, offsetY, cameraRowCount, cameraColCount);
    }

    public GridSize totalSize {
        get { return _totalSize; }
    }

    public GridSize size {
        get {
            return _size;
        }
    }

    public float offsetX {
        get {
            return this._offsetX;
        }
    }

    public float offsetY {
        get {
            return this._offsetY;
        }
    }

    public float centerX {
        get { return _centerX; }
    }

    public float centerY {
        get { return _centerY; }
    }

    public GridPosition start {
        get {
            return _start;
        }
    }

    public GridPosition end {
        get {
            return _end;
        }
    }

    public void SetOffset(float offsetX, float offsetY) {
        var curGrid = LevelController.Current.level.currentGrid;
        SetOffset(offsetX, offsetY, curGrid.cameraRowCount, curGrid.cameraColCount);
    }

    private void SetOffset(float offsetX, float offsetY, int cameraRowCount, int cameraColCount) {
        // Rounds to two decimals, e.g. 3.14159 becomes 314 / 100 = 3.14, so tiny float drift in
        // the camera position does not shift the range.
        _offsetX = Mathf.RoundToInt(offsetX * 100) / 100.0f;
        _offsetY = Mathf.RoundToInt(offsetY * 100) / 100.0f;

        // The offset is the lowest cell index in view, so the center is offset plus half the
        // camera count minus half a cell: offsetX 2 with 5 columns gives 2 + 2.5 - 0.5 = 4.
        _centerX = _offsetX + cameraColCount * 0.5f - 0.5f;
        _centerY = _offsetY + cameraRowCount * 0.5f - 0.5f;

        // Start floors and end ceils before adding the span, so a fractional offset widens the
        // range to keep part-visible cells: offsetY 2.5 with rowSpan 4 gives rows 2 up to 7, end
        // exclusive.
        _start.row = Mathf.FloorToInt(_offsetY);
        _start.col = Mathf.FloorToInt(_offsetX);

        _end.row = Mathf.CeilToInt(_offsetY) + _size.rowSpan;
        _end.col = Mathf.CeilToInt(_offsetX) + _size.colSpan;
    }

    public bool IsIn(int row, int col) {
        return (row >= _start.row && row < _end.row && col >= _start.col && col < _end.col);
    }

    public bool IsIn(int row, int col, Vector2 dir) {
        // dir.x shifts the column and dir.y the row; the casts truncate toward zero.
        return IsIn((int)dir.y + row, (int)dir.x + col);
    }

    public bool IsCellValid(int row, int col) {
        // True at the first grid holding a non-null, non-shaft cell here; cells outside the view
        // are never looked up.
        if(IsIn(row, col)) {
            List<GridModel> grids = LevelController.Current.level.grids;
            for(int i = 0; i < grids.Count; i++) {
                var cell = grids[i].GetCellAt(row, col);
                if(cell != null) {
                    if(!cell.isShaft) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public bool IsVisableAt(int row, int col, Vector2 dir) {
        // Both the cell and its neighbour in dir must lie inside the view before any grid is
        // asked.
        if(IsIn(row, col) && IsIn(row, col, dir)) {
            List<GridModel> grids = LevelController.Current.level.grids;
            for(int i = 0; i < grids.Count; i++) {
                if(grids[i].IsVisableAt(row, col, dir)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 这里判断是四个角是否有类型为角的可见方块
    /// </summary>
    public bool HasVisableAngle(int row, int col) {
        Vector2[] dirs = new Vector2[] {
            DirectionUtil.dirToV2(Direction.RightUp), DirectionUtil.dirToV2(Direction.LeftUp),
            DirectionUtil.dirToV2(Direction.RightDown), DirectionUtil.dirToV2(Direction.LeftDown)
        };
        for(int i = 0; i < dirs.Length; i++) {
            if(IsVisableAt(row, col, dirs[i])) {
                return true;
            }
        }
        return false;
    }
}
