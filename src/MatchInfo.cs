/*
 * Holds one match: the matched cells, their color, and an optional complex element with the cells
 * it relates to. The color is taken from the first cell's element, so the list must be non-empty
 * and its first cell must hold an element.
 */
using System.Collections.Generic;

/// <summary>
/// 消除信息
/// </summary>
public class MatchInfo
{
    private List<CellModel> _matchCells;
    private ElementColor _color;

    private ElementModel _complex;
    private CellModel _complexCell;
    private CellModel _complexFixedCell;

    public MatchInfo(List<CellModel> matchCells, ElementModel complex = null, CellModel complexCell = null, CellModel complexFixedCell = null)
    {
        _matchCells = matchCells;
        _color = _matchCells[0].element.color;        
        _complex = complex;
        _complexCell = complexCell;
        _complexFixedCell = complexFixedCell;
    }

    public List<CellModel> matchCells
    {
        get { return _matchCells; }
    }

    public ElementColor color
    {
        get { return _color; }
    }

    public ElementModel complex
    {
        get { return _complex; }
    }

    public CellModel complexCell
    {
        get { return _complexCell; }
    }

    public CellModel complexFixedCell
    {
        get { return _complexFixedCell; }
    }

    /// <summary>
    /// True only when a complex element exists and it is a bomb or a fish.
    /// </summary>
    public bool GenarateBomb
    {
        get
        {
            return complex != null && (complex.isBomb || complex.isFish);
        }
    }

    /// <summary>
    /// Lists each matched cell as its index and position on its own line, then the three complex
    /// fields, printing null for missing ones.
    /// </summary>
    public override string ToString()
    {
        string rt = string.Empty;
        for (int i = 0; i < matchCells.Count; i++)
        {
            rt += "[" + i + "," + matchCells[i].pos + "]\n";
        }

        rt += "\ncomplex = " + (_complex != null ? _complex.ToString() : "null");
        rt += "\ncomplexCell = " + (_complexCell != null ? _complexCell.pos.ToString() : "null");
        rt += "\ncomplexFixedCell = " + (_complexFixedCell != null ? complexFixedCell.pos.ToString() : "null");

        return rt;
    }
}
