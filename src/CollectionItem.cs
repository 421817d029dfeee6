/// <summary>
/// A collection as the play recording stores it: type, corner cell and spans.
/// </summary>
public class CollectionItem
{
    public int type;
    public int row;
    public int col;
    public int rowSpan;
    public int colSpan;
}
