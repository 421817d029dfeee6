/*
 * Describes a possible swap between two cells: its type, an order-independent id, and the match
 * info found on each side. GetSwapType derives the type from the two elements' combo values. The
 * weight ranks pairs by that type and, for normal swaps, by the best complex match. GenarateBomb
 * counts the sides whose match yields a bomb or fish.
 */
using System;
using UnityEngine;

public class SwapablePair
{
    private SwapType _type;
    private String _id;
    private CellModel _activeCell;
    private CellModel _passiveCell;

    public MatchInfo activeMatchInfo;
    public MatchInfo passiveMatchInfo;

    public SwapablePair(SwapType type, CellModel activeCell, CellModel passiveCell)
    {
        _activeCell = activeCell;
        _passiveCell = passiveCell;
        _type = type;
        _id = GetSwapablePairId(activeCell.pos, passiveCell.pos);
    }

    public static SwapType GetSwapType(CellModel activeCell, CellModel passiveCell)
    {
        if (activeCell == null || !activeCell.isSwappable ||
            passiveCell == null || !passiveCell.isSwappable)
        {
            return SwapType.None;
        }

        // Rules by smaller and larger combo: a -1 gives None; 0 gives Normal unless the other is
        // 16 or more; 1 gives Normal while the other is below 16.
        int activeCombo = (int)(activeCell.element.combo);
        int passiveCombo = (int)(passiveCell.element.combo);

        int comboMin = Mathf.Min(activeCombo, passiveCombo);
        int comboMax = Mathf.Max(activeCombo, passiveCombo);

        if (comboMin == -1)
        {
            return SwapType.None;
        }

        if (comboMin == 0)
        {
            if (comboMax >= 16)
            {
                return SwapType.None;
            }

            return SwapType.Normal;
        }

        if (comboMin == 1 &&
            comboMax < 16)
        {
            return SwapType.Normal;
        }

        // Other pairs encode both combos: combos 2 and 4 give (4 << 1) + 2 = 10, and combos 1 and
        // 16 give 33.
        int swapType = (comboMax << 1) + comboMin;
        return (SwapType)swapType;
    }

    public static string GetSwapablePairId(GridPosition pos1, GridPosition pos2)
    {
        // Taking the minimum and maximum of rows and columns makes the id the same whichever cell
        // comes first, for example "(2_5)->(3_5)" for (3,5) and (2,5).
        int minRow = Mathf.Min(pos1.row, pos2.row);
        int maxRow = Mathf.Max(pos1.row, pos2.row);

        int minCol = Mathf.Min(pos1.col, pos2.col);
        int maxCol = Mathf.Max(pos1.col, pos2.col);

        return string.Format("({0}_{1})->({2}_{3})", minRow, minCol, maxRow, maxCol);
    }

    //---------------------------------------------------------------------------

    public SwapType type
    {
        get { return _type; }
    }

    public string id
    {
        get { return _id; }
    }

    public CellModel activeCell
    {
        get { return _activeCell; }
    }

    public CellModel passiveCell
    {
        get { return _passiveCell; }
    }

    public int weight
    {
        get
        {
            int weight = 0;
            // A zero type weighs 0, and every other type weighs its value times 10000. A normal
            // swap also adds the larger of the two sides' complex combo times 100, so a normal
            // swap with an active complex of combo 3 and no passive complex scores Normal times
            // 10000 plus 300.
            if ((int)this._type == 0)
            {
                weight = 0;
            }
            else if (this._type == SwapType.Normal)
            {
                weight += (int)_type * 10000;
                int aMatchWeight = 0;
                int pMatchWeight = 0;
                if (activeMatchInfo != null)
                {
                    ElementModel complex = activeMatchInfo.complex;
                    if (complex != null)
                    {
                        aMatchWeight += (int)complex.combo * 100;
                    }
                }
                if (passiveMatchInfo != null)
                {
                    ElementModel complex = passiveMatchInfo.complex;
                    if (complex != null)
                    {
                        pMatchWeight += (int)complex.combo * 100;
                    }
                }
                weight += Mathf.Max(aMatchWeight, pMatchWeight);
            }
            else
            {
                weight += (int)_type * 10000;
            }
            return weight;
        }
    }

    public override string ToString()
    {
        string activeCellColor = "[" + _activeCell.element.color + "->" + _passiveCell.element.color + "]";
        string aeString = activeMatchInfo != null ? activeMatchInfo.ToString() : "null";
        string peString = passiveMatchInfo != null ? passiveMatchInfo.ToString() : "null";
        return string.Format("[SwapablePair: type={0}, id={1}, {2}, aEliminator={3}, pEliminator={4}", _type, _id, activeCellColor, aeString, peString);
    }

    /// <summary>
    /// Returns 0, 1 or 2, one for each side whose match info generates a bomb.
    /// </summary>
    public int GenarateBomb()
    {
        int rt = 0;

        if (activeMatchInfo != null && activeMatchInfo.GenarateBomb)
        {
            rt++;
        }

        if (passiveMatchInfo != null && passiveMatchInfo.GenarateBomb)
        {
            rt++;
        }

        return rt;
    }
}
