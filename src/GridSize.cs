/// <summary>
/// A row and column span with no position, unlike GridRange.
/// </summary>
public class GridSize
{
    public int rowSpan;
    public int colSpan;

    public GridSize(int rowSpan, int colSpan)
    {
        this.rowSpan = rowSpan;
        this.colSpan = colSpan;
    }
}
