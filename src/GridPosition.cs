/// <summary>
/// A cell position on the board; row 0 is the bottom row. Two positions are equal when row and
/// column are.
/// </summary>
public class GridPosition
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
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.row == b.row && a.col == b.col;
    }

    public static bool operator !=(GridPosition a, GridPosition b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == (obj as GridPosition);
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
