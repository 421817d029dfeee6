/*
 * Pairs the entry and exit cells of one teleport under an id.
 */
using QuabeRex.Utils;

public class Portal
{
    public int id;
    public CellModel teleIn;
    public CellModel teleOut;

    public Portal(int id)
    {
        this.id = id;
    }
}
