/// <summary>
/// A rectangle of cells given by its first row and column and its spans; max values are inclusive.
/// </summary>
public class GridRange
{
    /// <summary>
    /// A range with zero spans contains no cell: minRow 0 with rowSpan 0 gives maxRow -1, and no
    /// row is both at least 0 and at most -1.
    /// </summary>
    public static readonly GridRange invalid = new GridRange(0, 0, 0, 0);

    public int minRow;
    public int minCol;
    public int rowSpan;
    public int colSpan;

    public GridRange(int minRow, int minCol, int rowSpan, int colSpan)
    {
        this.minRow = minRow;
        this.minCol = minCol;
        this.rowSpan = rowSpan;
        this.colSpan = colSpan;
    }

    /// <summary>
    /// Inclusive, so minRow 2 with rowSpan 3 gives maxRow 4, covering rows 2, 3 and 4.
    /// </summary>
    public int maxRow { get { return minRow + rowSpan - 1; } }
    public int maxCol { get { return minCol + colSpan - 1; } }

    public static GridRange Get(GridPosition a, GridPosition b)
    {
        // The corners may come in any order: (5,1) and (2,4) give rows 2 to 5 and cols 1 to 4, so
        // spans of 4x4.
        int r0 = a.row < b.row ? a.row : b.row;
        int c0 = a.col < b.col ? a.col : b.col;
        int r1 = a.row > b.row ? a.row : b.row;
        int c1 = a.col > b.col ? a.col : b.col;
        return new GridRange(r0, c0, r1 - r0 + 1, c1 - c0 + 1);
    }

    public bool Contains(int row, int col)
    {
        return row >= minRow && row <= maxRow && col >= minCol && col <= maxCol;
    }

    public bool Contains(GridPosition pos)
    {
        return Contains(pos.row, pos.col);
    }

    public bool Contains(GridRange other)
    {
        // For axis-aligned rectangles, having both corners inside means the whole range is inside;
        // a null range or one with a zero span is never contained.
        return other != null && other.rowSpan > 0 && other.colSpan > 0 &&
            Contains(other.minRow, other.minCol) && Contains(other.maxRow, other.maxCol);
    }

    /// <summary>
    /// The overlap of both ranges; with none, a range with zero spans.
    /// </summary>
    public GridRange intersection(GridRange other)
    {
        int r0 = minRow > other.minRow ? minRow : other.minRow;
        int c0 = minCol > other.minCol ? minCol : other.minCol;
        int r1 = maxRow < other.maxRow ? maxRow : other.maxRow;
        int c1 = maxCol < other.maxCol ? maxCol : other.maxCol;
        // With no overlap the result keeps r0 and c0 as its corner: rows 0-1 and 3-4 give r0 3 and
        // r1 1, so a range at row 3 with zero spans.
        if (r1 < r0 || c1 < c0) return new GridRange(r0, c0, 0, 0);
        return new GridRange(r0, c0, r1 - r0 + 1, c1 - c0 + 1);
    }

    public override string ToString()
    {
        return string.Format("[GridRange {0},{1} span {2}x{3}]", minRow, minCol, rowSpan, colSpan);
    }
}
