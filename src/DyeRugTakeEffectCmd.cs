/*
 * Recolors the element standing on a dye rug. The constructor captures the rug's color and the
 * element. Start plays the old view's explode animation and a color-specific particle effect.
 * Update then runs two timed steps: after 0.167 s the old view is replaced by one in the new
 * color, and 0.4 s later the command finishes.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class DyeRugTakeEffectCmd : BaseCommand {
    private static float EXPLODE_TIME = 0.167f;
    private static float DONE_DELAY = 0.4f;
    private static float PARTICLE_EFFECT_TIME = 1.3f;
    
    private CellModel _targetCell;
    private Grid _grid;
    private Element _oldView;

    private ElementColor _colorToDye;
    private ElementModel _element;

    private float timeCount;
    //1 wait for explode anim
    //2 wait for done
    private int step;

    public DyeRugTakeEffectCmd(CellModel cellWithDyeRug) {
        _targetCell = cellWithDyeRug;
        _grid = LevelController.Current.currGridView;
        _colorToDye = _targetCell.dyeRug.color;
        _element = _targetCell.element;

        this.timeCount = 0;
        step = 1;
    }

    public override ElementColor GetColor(int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount() {
        return 0;
    }

    public override void Start() {
        base.Start();
        _oldView = _grid.GetElement(_element);
        _oldView.ShowAnim("explode", false, 0f);
        
        // The particle prefab is chosen by the color's integer value appended to "dye_rug_".
        string parStr = "dye_rug_" + (int) _colorToDye;
        var par = AssetUtility.InstantiatePrefab("Effects/Particle/dye_rug/" + parStr);
        AddParAndDestroy(par, PARTICLE_EFFECT_TIME);
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        timeCount += deltaTime;
        switch (step) {
                
            case 1:
                // timeCount is reset at each step change, so DONE_DELAY counts from the color
                // swap, giving about 0.567 s in total.
                if (timeCount > EXPLODE_TIME) {
                    ElimAnimFinished();
                    step++;
                    timeCount = 0;
                }
                break;
                
            case 2:
                if (timeCount > DONE_DELAY) {
                    Done();
                }
                break;
        }
    }
    
    private void ElimAnimFinished() {
        _grid.DestroyItem(_oldView);

        // The model's color changes before CreateElement, so the new view is built in the dye
        // color.
        _element.color = _colorToDye;
        var newView = AssetUtility.CreateElement(_element, false);
        _grid.AddItem(newView);
        newView.ShowBombAnim();
    }
    
    private void AddParAndDestroy(GameObject par, float duration) {
        var holder = EffectController.Current.gridEffectsHolder;
        var parTran = par.transform;
        // Placed at the element's cell (col, row) with z -10, and destroyed by its own actions
        // after the given duration, independently of this command.
        parTran.localPosition = new Vector3(_element.col, _element.row, -10);
        parTran.gameObject.RunActions(
            new MTDelayTime(duration),
            new MTDestroy()
        );
        TransformUtil.AddChild(holder, parTran);
    }
}
