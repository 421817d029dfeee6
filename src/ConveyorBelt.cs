/*
 * Groups the conveyor cells of one belt and tracks whether any of them is active in the grid.
 */
using System.Collections.Generic;

public class ConveyorBelt
{
    private bool _isActive = true;
    public bool isActive
    {
        get { return _isActive; }
    }
    public List<CellModel> conveyorCells;

    public ConveyorBelt()
    {
        conveyorCells = new List<CellModel>();
    }

    /// <summary>
    /// The belt is active if at least one cell is active. A null or empty list returns early and
    /// keeps the previous value, which starts as true.
    /// </summary>
    public void RefreshActive( GridModel grid )
    {
        if( conveyorCells == null || conveyorCells.Count == 0 )
            return;

        foreach( var cell in conveyorCells )
        {
            if( grid.IsActiveCell( cell ) )
            {
                _isActive = true;
                return;
            }
        }

        _isActive = false;
    }
}
