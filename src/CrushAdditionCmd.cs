/// <summary>
/// Plays the addition view's collect animation for the target index and refreshes its HP display
/// when started, then finishes on its first Update. The view is looked up from the current grid
/// when the command is created.
/// </summary>
public class CrushAdditionCmd : BaseCommand {

    private AdditionModel _addition;
    private Addition _view;
    private int _targetIndex;

    public CrushAdditionCmd(AdditionModel addition, int targetIndex) {
        _targetIndex = targetIndex;
        _addition = addition;
        var grid = LevelController.Current.currGridView;
        _view = grid.GetAddition(_addition);
    }

    public override ElementColor GetColor(int idx) { return ElementColor.None; }

    public override int GetElimCount() {
        return 0;
    }

    public override void Start() {
        base.Start();
        _view.ShowCollectAnim(_targetIndex);
        _view.OnHPChange();
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        Done();
    }

    protected override void Done() {
        base.Done();
    }

    public override string ToString() {
        return "CrushAdditionCmd";
    }
}
