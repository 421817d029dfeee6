/*
 * Builds board obstacles whose elimination rules depend on their type. The constructor stores hp
 * and spans, sets the capability flags for the type, and takes the maximum hp from GameConfig. It
 * then writes hp back through the hp property, so _type must be set before these steps run.
 * CanElim is true when any of the elimination flags is set.
 */
using UnityEngine;

public class ObstacleModel : ItemModel 
{
    public ObstacleType _type;
    private int _startHp;
    
    public ObstacleModel(ObstacleType type, int hp, int rowSpan = 1, int colSpan = 1)
    {
        _type = type;
        _hp = hp;
        _startHp = hp;
        _rowSpan = rowSpan;
        _colSpan = colSpan;

        ValidateBaseProperties();
        InitProperties();
        ValidateProperties();
        _name = _type.ToString();
    }

    /// <summary>
    /// The config path always uses one-by-one spans.
    /// </summary>
    public ObstacleModel(ObstacleConfig conf)
        :this(conf.type, conf.hp)
    {
        _startHp = conf.hp;
    }

    public ObstacleType type{
        get{
            return _type;
        }
    }
    
    public int startHp {
        get{
            return _startHp;
        }
    }

    private void ValidateBaseProperties(){
    }
    
    private void InitProperties()
    {
        // Types without a case keep the base class defaults for every flag.
        switch (_type)
        {
            case ObstacleType.Pretzel:
                _isElimByBomb = _isElimByMatchElimDown = _isElimBySideElimDown = true;
                break;
            case ObstacleType.Bubble:
                _isSwappable = _isMovable = _isElimByBomb = _isElimByMatchElimDown = 
                _isPassElim = _isReverse = true;
                break;
            case ObstacleType.Cream:
                _isSideElimByMatch = _isElimByBomb = _isSideElimByPoint = _isCoverColor = true;
                break;
            case ObstacleType.Box:
                _isElimByBomb=_isSideElimByMatch=_isCoverColor=true;
                break;

        }
        _maxHp = GameConfig.GetMaxHP(_type);;
    }

    private void ValidateProperties()
    {
        hp = _hp;
    }

    public override bool CanElim()
    {
        return isSideElimByMatch || isSideElimByPoint || isSideElimByBomb || isElimByBomb
                || isElimByMatchElimDown || isElimBySideElimDown;
    }

    public override string ToString()
    {
        return _name+":"+_row+"_"+_col;
    }

    /// <summary>
    /// Creates a fresh obstacle with one hit point that covers one cell.
    /// </summary>
    public static ObstacleModel CreateBubble()
    {
        ObstacleModel model = new ObstacleModel(ObstacleType.Bubble,1,1,1);
        return model;
    }
    public static ObstacleModel CreatePretzel()
    {
        ObstacleModel model = new ObstacleModel(ObstacleType.Pretzel,1,1,1);
        return model;
    }

}
