/*
 * Holds a dye rug's element colour, taken from a raw colour or a config, together with its grid
 * position.
 */
using UnityEngine;
using DG.Tweening;

public class DyeRug
{
    private GridPosition _pos;

    private ElementColor _color;

    public DyeRug( ElementColor color )
    {
        _color = color;
    }

    public DyeRug( DyeRugConfig config )
    {
        _color = config.color;
    }

    public GridPosition pos
    {
        get{ return _pos; }
    }

    /// <summary>
    /// Neither constructor sets the position, so until this is called pos holds the default
    /// GridPosition.
    /// </summary>
    public void SetPosition( int row, int col )
    {
        _pos = new GridPosition( row, col );
    }

    public ElementColor color
    {
        get{ return _color; }
    }

    public override string ToString()
    {
        return string.Format("[DyeRug pos:{0} color:{1}]", _pos, _color);
    }
}
