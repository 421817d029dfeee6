/*
 * Sweeps the active grid range one row or column every 0.2 s, clearing Cream obstacles in each,
 * and finishes when the sweep leaves the range. The constructor picks the axis and direction from
 * the offset between two camera points.
 */
using UnityEngine;

public class ElimLinesCmd:BaseCommand {
	enum MoveDir {Vertical=0,Horizontal}
	MoveDir dir;
	int curRow,curCol;
	int moves=0;
	int diff=1;
	float passTime=0.2f;
	GridModel gridModel;
    GridRange range;
    public ElimLinesCmd(GridCameraPointConfig src,GridCameraPointConfig tar)
	{
		gridModel = LevelController.Current.currGridView.model;
        range = gridModel.activeRange;
		// Without both points the offset defaults to one row down, giving a vertical sweep from
		// maxRow downward. A larger column offset sweeps columns, and ties sweep rows. Example: dr
		// = 3, dc = -5 sweeps columns from maxCol leftward.
		int dr = -1, dc = 0;
		if(src != null && tar != null){
			dr = tar.row-src.row;
			dc = tar.col-src.col;
		}
        curRow = range.minRow;
        curCol = range.minCol;
		if(Mathf.Abs(dc)>Mathf.Abs(dr))
		{
			dir = MoveDir.Horizontal;
			if(dc<0)
			{
				diff = -1;
                curCol = range.maxCol;
			}
		}
		else
		{
			if(dr<0)
			{
				diff = -1;
                curRow = range.maxRow;
			}
		}
	}
	#region implemented abstract members of BaseCommand
	public override ElementColor GetColor (int idx)
	{
		return ElementColor.None;
	}
	public override int GetElimCount ()
	{
		return  1;
	}
	public override void Update (float deltaTime)
	{
		base.Update (deltaTime);
		// passTime starts at 0.2, so the first positive deltaTime clears a line at once; at most
		// one line is cleared per frame, however long the frame.
		passTime += deltaTime;
		if(passTime>0.2f){
			passTime-=0.2f;
			if(dir==MoveDir.Vertical)
			{
                for (int j = range.minCol; j <= range.maxCol; j++)
				{
                    ElimCream(gridModel.GetCellAt(curRow, j));
                }
				curRow+=diff;
                if (curRow < range.minRow || curRow > range.maxRow)
                {
                    Done();
				}
			}
            else
            {
                for (int i = range.minRow; i <= range.maxRow; i++)
                {
                    ElimCream(gridModel.GetCellAt(i, curCol));
                }
				curCol+=diff;
                if (curCol < range.minCol || curCol > range.maxCol)
                {
                    Done();
                }
            }
		}
	}
    void ElimCream(CellModel cell)
    {
        if (cell != null && cell.HasObstacle() && cell.obstacle.type == ObstacleType.Cream)
        {
            Engine.Instance.EliminateCell(this, cell, null, false, false, false, false, false, cell.obstacle.hp, false);
        }
    }
	public override string ToString ()
	{
		return "ElimLinesCmd";
	}
	#endregion
}
