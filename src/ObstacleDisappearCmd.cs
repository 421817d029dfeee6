/*
 * Plays an obstacle's disappear animation on Start, when its view exists, and finishes on the
 * first Update without waiting for that animation to end.
 */
using UnityEngine;

public class ObstacleDisappearCmd : BaseCommand
{
	private Obstacle _view;
	public ObstacleDisappearCmd(ObstacleModel obstacle)
	{
		_view = LevelController.Current.currGridView.GetObstacle(obstacle);
	}

	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}

	public override int GetElimCount() {
		return 0;
	}

	public override void Start() {
		base.Start();

		if (_view != null) {
			_view.ShowDisappearAnim();
		}
	}

	public override void Update(float deltaTime) {
		base.Update(deltaTime);

		Done();
	}

	protected override void Done() {
		base.Done();
	}

	public override string ToString()
	{
		return "ObstacleDisappearCmd";
	}
}
