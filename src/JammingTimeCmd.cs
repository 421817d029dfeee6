/*
 * Turns one element into another after a delay, as a command. Start queues Done after the
 * animation time; Done swaps the models, plays a popcorn drop or a bomb animation and sound on the
 * new view, shows a bomb particle and, unless disabled, a bonus score.
 */
using UnityEngine;
using QuabeRex.Actions;

public class JammingTimeCmd : BaseCommand
{
    private ElementModel _rawElement;

    private ElementModel _newElement;

    private float _animTime;

    private bool _showScore = true;

    public JammingTimeCmd(ElementModel rawElement, ElementModel newElement, float animTime, bool showScore = true)
    {
        _showScore = showScore;
        _rawElement = rawElement;
        _newElement = newElement;
        _animTime = animTime;

        // Negative times are clamped to 0 before being used as the delay.
        if (_animTime < 0)
        {
            _animTime = 0;
        }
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

        var fin = new MTCallFunc(Done);
        var di = new MTDelayTime(_animTime);

        MTActionManager.RunActions(di, fin);
    }

    protected override void Done()
    {
        Engine.Instance.ReplaceElement(_rawElement, _newElement);
        var view = LevelController.Current.currGridView.GetElement(_newElement);
        if (view != null)
        {
            if (_newElement.color == ElementColor.Popcorn)
            {
                SoundManager.Instance.CreatePopcorn();
                view.ShowDroppedAnim(Vector2.down);
            }
            else
            {
                // The bomb sound depends on whether the level is already complete.
                if (LevelController.Current.level.isComplete)
                {
                    SoundManager.Instance.JammingtimeCreateBomb();
                }
                else
                {
                    SoundManager.Instance.StartPropCreateBomb();
                }
                view.ShowAnim("bomb");
            }
        }

        // The particle is shown even when the new element has no view, placed at z -1.
        Vector3 position = new Vector3(_newElement.col, _newElement.row, -1f);
        GameUtils.ShowParticle(position, "Effects/Particle/bomb/bomb", 1f);

        if (_showScore)
        {
            EffectController.Current.ShowElimScore(_newElement.row, _newElement.col,
                CommonConfig.Bonus, _newElement.color, CollectScoreController.ContractActionType.Jamming);
        }

        base.Done();
    }

    public override string ToString()
    {
        return "RenewalElementViewCmd";
    }
}
