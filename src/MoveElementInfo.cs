/*
 * Records one element's move to a target cell with its direction, flank flag, current position and
 * the generator cell it came from.
 */
using UnityEngine;
public class MoveElementInfo
{
    public ElementModel element;

    public CellModel targetCell;

    public Vector2 direction = Vector2.zero;

    public bool isFlank;

    public Vector3 currPos;


    public CellModel generatorCell;

    public MoveElementInfo(ElementModel element, CellModel targetCell, Vector2 direction, bool isFlank = false)
    {
        this.element = element;
        this.targetCell = targetCell;
        this.direction = direction;
        this.isFlank = isFlank;
    }

    public override string ToString()
    {
        // Reads both element and targetCell, so both must be set before printing.
        return string.Format("[ElementMoveInfo: type={0}, color={1}, ({2},{3}) -> ({4},{5}), direction={6}, isFlank={7}]", 
            element.type, element.color, element.row, element.col, targetCell.row, targetCell.col, direction, isFlank);
    }
}
