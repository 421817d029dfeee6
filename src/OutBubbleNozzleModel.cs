/*
 * Models a nozzle that cannot be eliminated, sits in a fixed cell and points at the neighbouring
 * cell given by its direction.
 */
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;

public class OutBubbleNozzleModel : ItemModel {
    public Vector2 direction;

	public OutBubbleNozzleModel(OutBubbleNozzleConfig conf){
		_row = conf.row;
		_col = conf.col;
        direction = conf.direction;     

        _name = "OutBubbleNozzle:" + _row + "_" + _col;
    }
    

	public GridPosition targetPos{
		get{
			// direction.x shifts the column and direction.y shifts the row. At row 3, col 4 with
			// direction (1, 0), the target is row 3, col 5.
			return new GridPosition(_row + (int)direction.y, _col + (int)direction.x);
		}
	}

    public override bool CanElim()
    {
        return false;
    }

    public override string ToString()
    {
        return _name;
    }
}
