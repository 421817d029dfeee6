/// <summary>
/// Gives the DEFAULT_TARGET score of 400 to any cell with an obstacle, or with an element of one of
/// the listed kinds such as cupcake, waffle, button or firework, and -1 to any other cell; the
/// fish's own cell is ignored. Summed in ElimFishCmd, this lifts such cells above plain cells with
/// the same marking.
/// </summary>
public class DefaultTargetFinder : FishTargetFinder
{
	public DefaultTargetFinder()
	{
		_priority = DEFAULT_TARGET;
	}

    public override int GetCellPriority(CellModel cell, CellModel fishCell)
    {
        if ( cell.HasObstacle() 
            || (cell.HasElement(ElementType.None) 
                && ( cell.element.type == ElementType.CupCake 
                    || cell.element.type == ElementType.Waffle
                    || cell.element.type == ElementType.CottonCandy
                    || cell.element.type == ElementType.Button
                    || cell.element.type == ElementType.AddStep
                    || cell.element.type == ElementType.WeeksCollection
                    || cell.element.type == ElementType.RewardObstacle
                    || cell.element.type == ElementType.MultiColorBomb
                    || cell.element.type == ElementType.Maize
                    || cell.element.type == ElementType.DiamondBox
                    || cell.element.type == ElementType.FireWork
                    )))
		{
			return _priority;
		}

		return -1;
	}
}
