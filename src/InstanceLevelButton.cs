/*
 * Map button for one instance level: Init stores the config and displayed level numbers and shows
 * the latter as text. SetState picks which background, tick object and effect are visible, and
 * OnClick starts the level only in the Touched state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Networking;

public class InstanceLevelButton : MonoBehaviour
{
    public enum State
    {
        None,
        Untouched,
        Touched,
        Passed,
    }

    /// <summary>
    /// _level is the number shown and passed to StartInstanceLevel; _confLevel is used only for the
    /// config lookup and logging.
    /// </summary>
    private int _level = -1;
    private int _confLevel = -1;
    private State _state;
    public int Level { get { return _level; } }

    public GameObject passedBg;
    public GameObject unPassedBg;
    public GameObject gou;
    public Text lvText;
    public GameObject effect;

    public void Init(int confLevel, int logicLevel)
    {
        _confLevel = confLevel;
        _level = logicLevel;

        LevelConfig lvConfig = GameConfig.Instance.GetLevel(_confLevel);
        if (lvConfig != null &&
            lvConfig.targets != null &&
            lvConfig.targets.Count > 0)
        {
        }

        if (lvText)
        {
            lvText.text = logicLevel.ToString();
        }
    }

    public void OnClick()
    {
        // Untouched, Passed and None states ignore clicks.
        if (_state != State.Touched)
            return;
        SoundManager.Instance.MapLevelButtonOn();


        Debug.Log("showLevel:" + Level + " conflevel:" + _confLevel);
        MapController.current.StartInstanceLevel(Level);
    }

    public void SetState(State state)
    {
        _state = state;

        // passedBg shows in every state but Untouched, including None after the error is logged;
        // the effect is cleared first so that only Touched shows it.
        bool bg = true;
        bool gou = false;

        SetCurrentEffectEnable(false);

        if (_state == State.Passed)
        {
            gou = true;
        }
        else if (_state == State.Touched)
        {
            SetCurrentEffectEnable(true);
        }
        else if (_state == State.Untouched)
        {
            bg = false;
        }
        else
        {
            Debug.LogError("shouldnt be here!!!");
        }
        passedBg.SetActive(bg);
        unPassedBg.SetActive(!bg);
        this.gou.SetActive(gou);
    }

    void SetCurrentEffectEnable(bool enable)
    {
        effect.SetActive(enable);
    }
}
