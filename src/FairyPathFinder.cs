/// <summary>
/// Returns REACH_LOLLIPOP for road-node cells holding an obstacle, an addition, or a waffle, button
/// or cotton candy element. Every other cell, including null, gets _priority, which stays 0 and
/// adds nothing in ElimFishCmd.
/// </summary>
public class FairyPathFinder : FishTargetFinder
{
    public FairyPathFinder()
    {
    }

    public override int GetCellPriority(CellModel cell, CellModel fishCell)
    {
        if (cell != null && cell.HasRoadNode())
        {
            if (cell.HasObstacle() || cell.HasAddition())
                return REACH_LOLLIPOP;
            else if (cell.HasElement(ElementType.None))
            {
                if (cell.element.isWaffle || cell.element.isButton || cell.element.isCottonCandy)
                    return REACH_LOLLIPOP;
            }

        }
        return _priority;
    }
}
