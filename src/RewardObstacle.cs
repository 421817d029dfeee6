/*
 * Multi-cell reward obstacle view with a child progress bar that shows the damage dealt;
 * destruction waits for DelayDestroySelf, which clears every cell the element covers before the
 * base teardown.
 */
using QuabeRex.Actions;
using UnityEngine;

public class RewardObstacle : Element
{
    public RewardObstacle()
    {
    }

    public RewardObstacleModel model { get { return _model as RewardObstacleModel; } }
    private ProgressBar bloodPB;

    void Awake()
    {
        this.bloodPB = GetComponentInChildren<ProgressBar>();
    }

    public override void OnRecycled()
    {
        base.OnRecycled();
    }

    public override void OnHPChange()
    {
        base.OnHPChange();

        // Fraction of hp lost: maxHp 4 and hp 1 give 0.75. The bar becomes visible once hp
        // changes.
        float value = (model.maxHp - model.hp) / (float)model.maxHp;
        this.bloodPB.gameObject.SetActive(true);
        this.bloodPB.SetValueTween(value);
    }

    /// <summary>
    /// Left empty so that base removal waits for DelayDestroySelf.
    /// </summary>
    protected override void DestroySelf() { }

    public void DelayDestroySelf(GridModel grid)
    {
        //effect 表现效果
        EffectController.Current.PlayElimElementEffect(this, true);

        //stone 移除格子
        for (int j = 0; j < element.rowSpan; ++j)
        {
            for (int k = 0; k < element.colSpan; ++k)
            {
                CellModel cell = grid.cells[j + element.row][k + element.col];
                cell.RemoveElement();
            }
        }
        this.bloodPB.gameObject.SetActive(false);
        base.DestroySelf();
    }
}
