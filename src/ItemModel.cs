using System;

/// <summary>
/// Base of every board item (element, obstacle, addition, road node, nozzle): its position and
/// spans, hp, and the flags that say how it can be matched, swapped, moved and eliminated. The
/// subclasses set the flags from their type.
/// </summary>
[Serializable]
public class ItemModel
{
    protected string _name;
    protected int _row;
    protected int _col;
    protected int _rowSpan = 1;
    protected int _colSpan = 1;
    protected int _hp = 1;
    protected int _maxHp = 1;
    protected int _lastHp = 1;

    protected bool _isMatchElement;
    protected bool _isSwappable;
    protected bool _isMovable;
    protected bool _isSteady;
    protected bool _isExitable;
    protected bool _isReverse;
    protected bool _isPassElim;
    protected bool _isCoverColor;
    protected bool _isDoubleByBomb;
    protected bool _isElimByMatch;
    protected bool _isElimByBomb;
    protected bool _isElimByMatchElimDown;
    protected bool _isElimBySideElimDown;
    protected bool _isSideElimByMatch;
    protected bool _isSideElimByPoint;
    protected bool _isSideElimByBomb;

    /// <summary>
    /// The item that holds this one from being eliminated (a bomb that is about to go off holds
    /// itself); null when free.
    /// </summary>
    public ElementModel elimLocker;

    public int row { get { return _row; } }
    public int col { get { return _col; } }
    public int rowSpan { get { return _rowSpan; } }
    public int colSpan { get { return _colSpan; } }
    public int centerRow { get { return _row + (_rowSpan - 1) / 2; } }
    public int centerCol { get { return _col + (_colSpan - 1) / 2; } }

    public GridPosition position
    {
        get { return new GridPosition(_row, _col); }
        set { _row = value.row; _col = value.col; }
    }

    public GridRange range { get { return new GridRange(_row, _col, _rowSpan, _colSpan); } }

    public void SetPosition(int row, int col)
    {
        _row = row;
        _col = col;
    }

    /// <summary>
    /// Every write keeps the value it replaces in lastHp, so views can tell a changed hp.
    /// </summary>
    public int hp
    {
        get { return _hp; }
        set
        {
            _lastHp = _hp;
            _hp = value;
        }
    }

    public int lastHp { get { return _lastHp; } }
    public int maxHp { get { return _maxHp; } }

    public virtual bool isDead { get { return _hp <= 0; } }

    public bool isElimLocked { get { return elimLocker != null; } }

    public bool isMatchElement { get { return _isMatchElement; } }
    public bool isSwappable { get { return _isSwappable; } }
    public bool isMovable { get { return _isMovable; } }
    public bool isExitable { get { return _isExitable; } }
    public bool isReverse { get { return _isReverse; } }
    public bool isPassElim { get { return _isPassElim; } }
    public bool isCoverColor { get { return _isCoverColor; } }
    public bool isElimByMatch { get { return _isElimByMatch; } }
    public bool isElimByBomb { get { return _isElimByBomb; } }
    public bool isElimByMatchElimDown { get { return _isElimByMatchElimDown; } }
    public bool isElimBySideElimDown { get { return _isElimBySideElimDown; } }
    public bool isSideElimByMatch { get { return _isSideElimByMatch; } }
    public bool isSideElimByPoint { get { return _isSideElimByPoint; } }
    public bool isSideElimByBomb { get { return _isSideElimByBomb; } }

    public virtual bool CanElim()
    {
        return false;
    }
}
