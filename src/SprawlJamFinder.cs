/// <summary>
/// Scores a cell for a jam-carrying fish when the cell lacks jam and passes the element and
/// obstacle checks: doubled priority for jelly, fish or bombs of subtype other than 4, base
/// priority for other types except three, else -1.
/// </summary>
public class SprawlJamFinder : FishTargetFinder
{
	public SprawlJamFinder()
	{
		this._priority = SPRAW_JAM;
	}

	public override int GetCellPriority(CellModel cell, CellModel fishCell)
	{
		if (fishCell.hasJam && !cell.hasJam && cell.HasElement(ElementType.None) && !cell.HasObstacle())
		{
			if (cell.element.type == ElementType.Jelly || cell.element.type == ElementType.Fish || (cell.element.type == ElementType.Bomb && cell.element.subType != 4))
			{
				return this._priority * 2;
			}
			if (cell.element.type != ElementType.MusicNote && cell.element.type != ElementType.PopcornBucket && cell.element.type != ElementType.Pumpkin)
			{
				return this._priority;
			}
		}
		return -1;
	}
}
