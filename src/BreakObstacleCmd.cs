/// <summary>
/// Plays an obstacle's collect animation toward a target index and refreshes its HP view, then
/// finishes on its first Update. The view is looked up in the constructor, so the obstacle must
/// already be on the current grid when the command is created.
/// </summary>
public class BreakObstacleCmd : BaseCommand
{
    private ObstacleModel _obstacle;
    private Obstacle _view;
    private int _targetIndex;
    public BreakObstacleCmd(ObstacleModel obstacle, int targetIndex)
    {
        _targetIndex = targetIndex;
        _obstacle = obstacle;
        _view = LevelController.Current.currGridView.GetObstacle(_obstacle);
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
        _view.ShowCollectAnim(_targetIndex);
        _view.OnHPChange();
        Engine.Instance.SetCellRecvDelayTime(_obstacle.row, _obstacle.col, 0);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        Done();
    }

    protected override void Done()
    {
        base.Done();
    }

    public override string ToString()
    {
        return "BreakObstacleCmd";
    }
}
