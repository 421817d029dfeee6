/// <summary>
/// Clears every cell of a collection's rectangle in one step. Start eliminates each cell with no
/// jam source, sets a receive delay of 0.234 s on it, and then finishes at once without calling
/// base.Start.
/// </summary>
public class OnCollectionCleanedCmd : BaseCommand
{
	private CollectionModel model;
	private GridModel _grid;
	public OnCollectionCleanedCmd(CollectionModel cmodel)
	{
		model = cmodel;
		_grid = LevelController.Current.level.currentGrid;
	}

	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}

	public override int GetElimCount() {
		return 1;
	}

	public override void Start() {
		GridRange colRange = new GridRange(model.row, model.col, model.rowSpan, model.colSpan);
		for (int i = 0; i < model.rowSpan; i++) {
			for (int j = 0; j < model.colSpan; j++) {
				CellModel cell = _grid.GetCellAt(colRange.minRow + i, colRange.minCol + j);
				float delay = 0.234f;
				Engine.Instance.EliminateCell(this, cell, null, false, false, true);//calculate score
				Engine.Instance.SetCellRecvDelayTime(cell, delay);
			}
		}
		Done();
	}
}
