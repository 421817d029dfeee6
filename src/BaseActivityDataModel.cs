using QuabeRex;

/// <summary>
/// Saved progress shared by the level-run events: which config item runs, the level reached in it,
/// the first-enter flags and the last activity id opened. Every change marks user data dirty.
/// </summary>
public class BaseActivityDataModel
{
    private int _lastOpenedActivityId;
    private bool _firstEnter = true;
    private bool _todayFirstEnter = true;
    private int _currentItemIndex;
    private int _currentLevelIndex;
    private bool _levelSuccessState;

    private static void MarkDirty()
    {
        Singleton<GameManager>.Instance.MarkUserDataIsDirty();
    }

    public int LastOpenedActivityId
    {
        get { return _lastOpenedActivityId; }
        set { _lastOpenedActivityId = value; MarkDirty(); }
    }

    public bool FirstEnter
    {
        get { return _firstEnter; }
        set { _firstEnter = value; MarkDirty(); }
    }

    public bool TodayFirstEnter
    {
        get { return _todayFirstEnter; }
        set { _todayFirstEnter = value; MarkDirty(); }
    }

    public int CurrentItemIndex
    {
        get { return _currentItemIndex; }
        set { _currentItemIndex = value; MarkDirty(); }
    }

    public int CurrentLevelIndex
    {
        get { return _currentLevelIndex; }
        set { _currentLevelIndex = value; MarkDirty(); }
    }

    public bool LevelSuccessState
    {
        get { return _levelSuccessState; }
        set { _levelSuccessState = value; MarkDirty(); }
    }

    /// <summary>
    /// Starts a new run; the last opened activity id is kept so an activity never opens twice.
    /// </summary>
    public void BaseReset()
    {
        FirstEnter = true;
        TodayFirstEnter = true;
        CurrentItemIndex = 0;
        CurrentLevelIndex = 0;
        LevelSuccessState = false;
    }
}
