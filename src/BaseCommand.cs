using System;

/// <summary>
/// One step of a board round that the Commander runs: Start once (at once or after a delay),
/// then Update every frame until the command calls Done. DoneEvent fires when it is done.
/// </summary>
public class BaseCommand
{
    protected bool _isDone;

    public event Action<BaseCommand> DoneEvent;

    public bool isDone
    {
        get { return _isDone; }
    }

    public virtual void Start()
    {
    }

    public virtual void Update(float deltaTime)
    {
    }

    protected virtual void Done()
    {
        if (_isDone) return;
        _isDone = true;
        if (DoneEvent != null) DoneEvent(this);
    }

    /// <summary>
    /// The idx-th colour this command clears; None past the last one.
    /// </summary>
    public virtual ElementColor GetColor(int idx)
    {
        return ElementColor.None;
    }

    /// <summary>
    /// How many clears this command has made so far; a multi-colour bomb takes one colour per
    /// count from the same command.
    /// </summary>
    public virtual int GetElimCount()
    {
        return 0;
    }
}
