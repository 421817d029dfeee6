/// <summary>
/// A layer under the element of a cell: ice and cloud break when the element above is cleared
/// (cloud also by side matches) or by bombs; honey is spread by honey jars and stays.
/// </summary>
public class AdditionModel : ItemModel
{
    private AdditionType _type;

    public CellModel cellModel;

    public AdditionModel(AdditionType type, int hp, int rowSpan = 1, int colSpan = 1)
    {
        _type = type;
        _hp = _lastHp = hp;
        _rowSpan = rowSpan;
        _colSpan = colSpan;
        _maxHp = GameConfig.GetMaxHP(type);
        if (_maxHp < hp) _maxHp = hp;
        switch (type)
        {
            case AdditionType.IceLayer:
            case AdditionType.Cloud:
                _isElimByBomb = true;
                break;
        }
        _name = type.ToString();
    }

    public AdditionModel(AdditionConfig conf) : this(conf.type, conf.hp, conf.rowSpan, conf.colSpan)
    {
    }

    public AdditionType type { get { return _type; } }

    public bool isIceLayer { get { return _type == AdditionType.IceLayer; } }
    public bool isCloudLayer { get { return _type == AdditionType.Cloud; } }
    public bool isHoney { get { return _type == AdditionType.Honey; } }

    /// <summary>
    /// Breaks when the element standing on it is cleared.
    /// </summary>
    public bool isElimOnUpDead { get { return isIceLayer || isCloudLayer; } }

    /// <summary>
    /// Also breaks when the element on it is cleared from the side.
    /// </summary>
    public bool isElimBySideElimUp { get { return isCloudLayer; } }

    /// <summary>
    /// Rides a conveyor belt with its cell's content.
    /// </summary>
    public bool IsConvey { get { return isHoney; } }

    public override bool CanElim()
    {
        return _isElimByBomb || isElimOnUpDead;
    }

    public override string ToString()
    {
        return _name + ":" + _row + "_" + _col;
    }
}
