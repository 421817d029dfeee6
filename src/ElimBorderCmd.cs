/*
 * Finishes a border elimination on the first Update. Done removes the border view when the model
 * can be removed, and otherwise replays its still animation.
 */
using QuabeRex.Actions;

public class ElimBorderCmd : BaseCommand {

    private BorderModel _model;

    public ElimBorderCmd(BorderModel border) {
        _model = border;
    }

    public override ElementColor GetColor(int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount() {
        return 0;
    }

    public override void Start() {
        base.Start();
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        Done();
    }

    protected override void Done() {
        var grid = LevelController.Current.currGridView;
        // The view is fetched before removal; it is used only when the border stays.
        var borderView = grid.GetBorderView(_model);
        if (_model.CanRemove) {
            grid.RemoveBorderView(_model, true);
        } else {
            borderView.ShowAnim("still", false, 0f);
        }
        base.Done();
    }

    public override string ToString() {
        return "ElimBorderCmd";
    }
}
