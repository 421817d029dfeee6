/*
 * Adds a jam layer to a cell after a delay counted in Update. All the visual work happens in Done:
 * it creates and adds the jam view, picks a skin, and plays the appearance animation and spread
 * effect.
 */
using UnityEngine;

public class SprawlJamCmd : BaseCommand
{
	private CellModel _cell;
	private float _delay;
	private float _timeCount;

	public SprawlJamCmd(CellModel cell, float delay)
	{
		_cell = cell;
		_delay = delay;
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
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		_timeCount += deltaTime;
		
		// A delay of 0 or less finishes on the first Update.
		if(_timeCount >= _delay)
		{
			Done();
		}
	}

	protected override void Done()
	{
		Grid grid = LevelController.Current.currGridView;
		JamView newJamView = AssetUtility.CreateJamView(_cell, true);
		grid.AddJamView(_cell, newJamView);
		if(_cell.HasDyeRug()){
			// Cells with a dye rug get one of two skins at random, each with even odds; other
			// cells always get "Jam_1".
			newJamView.UpdateSkin(Random.value > 0.5f? "Jam_2" : "Jam_3");
		}else{
			newJamView.UpdateSkin("Jam_1");
		}

		newJamView.ShowAnim("jam_appear");

		EffectController.Current.ShowJamSpreadEffect(_cell.row, _cell.col);
		
		base.Done();
	}
	
	public override string ToString()
	{
		return "SprawlJamCmd";
	}
}
