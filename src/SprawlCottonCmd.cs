/*
 * Turns a target cell into cotton candy. Start destroys the cell's current element view, then
 * creates a cotton candy model and view at the cell. It adds the view to the grid and the model to
 * the cell, and registers the element type with the level's targets. Done runs after a fixed 0.334
 * s action delay.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;


public class SprawlCottonCmd : BaseCommand
{
	private static float SPRAWL_ANIM_TIME = 0.334f;

	private CellModel _targetCell;
	private Grid _grid;

	public SprawlCottonCmd(CellModel cellToGenerateCottonCandy)
	{
		_targetCell = cellToGenerateCottonCandy;
		_grid = LevelController.Current.currGridView;
	}
	
	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 0;
	}
	
	public override void Start()
	{
		base.Start();

		// ------------------------------ model update ------------------------------
		Element element;
		element = _grid.GetElement(_targetCell.element);
		_grid.DestroyItem(element);

		ElementModel elementModel = ElementModel.CreateCottonCandy();
		elementModel.SetPosition(_targetCell.row, _targetCell.col);
		element = AssetUtility.CreateElement(elementModel, false);
		_grid.AddItem(element);
		element.ShowAnim("cotton_candy_1");
		_targetCell.AddElement(elementModel);
		// Lets the level count the new element type if it is one of the level's required items.
		LevelController.Current.level.TryAddReqItemToTargets(ItemType.Element, (int)elementModel.type);
		
		// ------------------------------ view update ------------------------------
		MTDelayTime delay = new MTDelayTime(SPRAWL_ANIM_TIME);
		MTCallFunc callback = new MTCallFunc(Done);
		
		// Done is driven by the action manager rather than by Update.
		MTActionManager.RunActions(delay, callback);

		SoundManager.Instance.SprawlCotton();
	}
}
