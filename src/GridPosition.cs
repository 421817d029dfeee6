/// <summary>
/// A cell position on the board (a value); row 0 is the bottom row.
/// </summary>
public struct GridPosition
{
    public int row;
    public int col;

    public GridPosition(int row, int col)
    {
        this.row = row;
        this.col = col;
    }

    public static bool operator ==(GridPosition a, GridPosition b)
    {
        return a.row == b.row && a.col == b.col;
    }

    public static bool operator !=(GridPosition a, GridPosition b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is GridPosition && this == (GridPosition)obj;
    }

    public override int GetHashCode()
    {
        return row * 10007 + col;
    }

    public override string ToString()
    {
        return "(" + row + "," + col + ")";
    }
}
