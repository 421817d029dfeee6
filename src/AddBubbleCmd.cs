/*
 * Encases a cell's element in a bubble obstacle, optionally after a nozzle pop animation. Start
 * marks the cell as waiting to receive, builds and hides the bubble view, and schedules
 * AnimFinished after the delay. AnimFinished reveals and animates the bubble, forbids the cell
 * from receiving and finishes the command. A null or unbubblable cell finishes at once.
 */
using UnityEngine;
using QuabeRex.Actions;

public class AddBubbleCmd : BaseCommand {
	private CellModel _cell;
	private Element _elementView;
	private Obstacle _obstacleView;
	private OutBubbleNozzleModel _nozModel;
	public AddBubbleCmd(CellModel cell,OutBubbleNozzleModel model=null)
	{
		_nozModel = model;
		_cell = cell;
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
		if(_cell != null && _cell.CanBubbled)
		{
			_cell.WaitToReceive();
			Grid grid = LevelController.Current.currGridView;
			_cell.obstacle = new ObstacleModel(ObstacleType.Bubble, 1,1,1);
			_cell.obstacle.position = _cell.pos;
			_obstacleView = AssetUtility.CreateObstacle(_cell.obstacle, false);	
			grid.AddItem(_obstacleView);
			_elementView = grid.GetElement(_cell.element);
			float delayTime=0;
			OutBubbleNozzle nozView = LevelController.Current.currGridView.GetOutBubbleNozzle(_nozModel);
			// Only a nozzle view found for the given model adds the 0.4 second wait for its pop
			// animation; with no nozzle the callback runs after a zero delay.
			if(nozView != null)
			{
				nozView.ShowPopAnim();
				delayTime=0.4f;
			}
			_obstacleView.anim.gameObject.setVisible(false);
			SoundManager.Instance.CreateBubble();
			MTActionManager.RunActions(new MTDelayTime(delayTime),
			                                                                                    new MTCallFunc(AnimFinished));
		}
		else
		{
			Done();
		}
	}

	private void AnimFinished()
	{
		if(_obstacleView != null)
		{_obstacleView.anim.gameObject.setVisible(true);
			_obstacleView.ShowAnim("bubble_encase",false);
			if(_elementView != null)
			{
				_elementView.ShowAnim("bubble_encase",false);
			}
		}
		_cell.ForbidToReceive();
		Done();
	}

    public override string ToString()
    {
        return "AddBubbleCmd";
    }
}
