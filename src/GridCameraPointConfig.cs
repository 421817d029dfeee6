/*
 * Models one stop on a camera path over a grid. A row, a column and a half-cell offset give the
 * point's position. InitRange combines that position with the point's direction, its type and the
 * level's camera size to fix the block of cells the point owns. ContainCell and
 * TargetCompeleteThisPoint only read that block, so set direction and type, then call InitRange,
 * before calling either. CreateNextBaseOnDirection builds the next point one cell further along
 * the path.
 */
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

public class GridCameraPointConfig
{
	public enum PointType
	{
		Head,
		Turn,
		Normal,
		Tail
	}

	public readonly int row;

	public readonly int col;

	//0=center,1=top,2=bottom,3=left,4=right,5=topleft,6=topright,7=bottomleft,8=bottomright
	public readonly int offset;

	/// <summary>
	/// x comes from the column and y from the row, both in cell units.
	/// </summary>
	public readonly Vector2 pos;

	public int index;

	public PointType type;

	public bool keyPointStop;

	public Direction direction;

	/// <summary>
	/// Only InitRange sets this field, and ContainCell and TargetCompeleteThisPoint read it.
	/// </summary>
	private GridRange cellRangeBelongToThisPoint;

	public GridCameraPointConfig(int row, int col, int offset, PointType type = PointType.Turn)
	{
		this.type = type;
		this.offset = offset;
		this.col = col;
		this.row = row;
		float x = col;
		float y = row;
		// Offsets 1 to 8 shift the point by half a cell, and any other value leaves pos at (col,
		// row); for example, row 3, col 2, offset 6 gives (2.5, 3.5).
		switch (offset)
		{
		case 1:
			y += 0.5f;
			break;
		case 2:
			y -= 0.5f;
			break;
		case 3:
			x -= 0.5f;
			break;
		case 4:
			x += 0.5f;
			break;
		case 5:
			x -= 0.5f;
			y += 0.5f;
			break;
		case 6:
			x += 0.5f;
			y += 0.5f;
			break;
		case 7:
			x -= 0.5f;
			y -= 0.5f;
			break;
		case 8:
			x += 0.5f;
			y -= 0.5f;
			break;
		}
		pos = new Vector2(x, y);
	}

	/// <summary>
	/// 坐标是否属于这个点
	/// </summary>
	public bool ContainCell(int row, int col)
	{
		return cellRangeBelongToThisPoint.Contains(new GridPosition(row, col)) ;
	}

	/// <summary>
	/// 目标需要总体的
	/// </summary>
	public bool TargetCompeleteThisPoint()
	{
		// Returns true when the level reports a count above zero for this point's range.
		return LevelController.Current.TargetCompeleteInRange(cellRangeBelongToThisPoint, null, 0) > 0;
	}

	public void InitRange()
	{
		int row = LevelController.Current.level.currentGrid.cameraRowCount;
		int col = LevelController.Current.level.currentGrid.cameraColCount;
		var rowOffset = row / 2f;
		var colOffset = col / 2f;
		// The range is a camera-sized block centred on pos; with 4 camera rows and 6 columns, pos
		// (2.5, 3.5) starts at row (int)(3.5-2+0.5)=2 and column (int)(2.5-3+0.5)=0. The casts
		// truncate toward zero, not down.
		if (LevelController.Current.level.currentGrid.cameraTrackType == CameraTrackType.TargetCompelete)
		{
			cellRangeBelongToThisPoint =
				new GridRange((int) (pos.y - rowOffset + 0.5f), (int) (pos.x - colOffset + 0.5f), row, col);
		}
		else
		{
			var dirV2 = direction.dirToV2();
			var reverDirV2 = -dirV2;
			// offSet swaps the direction's components, so offSet.x is nonzero only when the
			// direction moves along y, and each case then builds a strip of rows instead of
			// columns.
			var offSet = new Vector2(dirV2.y, dirV2.x);
			var backLines = LevelController.Current.level.currentGrid.backLines;
			switch (type)
			{
				case PointType.Head:
					if (offSet.x != 0)
					{
						// The strip runs from the camera edge opposite the direction to backLines
						// cells ahead; with pos.y 5, 4 camera rows, a y step of 1 and backLines 2,
						// startY is (int)(5-1.5)=3 and endY is 5, so the strip covers rows 3 to 5.
						// Taking the smaller end and an absolute count keeps negative steps
						// correct.
						int startY = (int) (pos.y + reverDirV2.y * (rowOffset - 0.5f));
						int endY = (int) (startY + backLines * dirV2.y);
						cellRangeBelongToThisPoint = new GridRange(startY < endY ? startY : endY, (int) (pos.x - colOffset + 0.5f),
							Mathf.Abs(startY - endY) + 1, col);
					}
					else
					{
						int startX = (int) (pos.x + reverDirV2.x * (colOffset - 0.5f));
						int endX = (int) (startX + backLines * dirV2.x);
						cellRangeBelongToThisPoint = new GridRange((int) (pos.y - rowOffset + 0.5f), startX < endX ? startX : endX,
							row, Mathf.Abs(startX - endX) + 1); //range实际是左闭右开
					}

					break;
				case PointType.Tail:
					if (offSet.x != 0)
					{
						int startY = (int) (pos.y + reverDirV2.y * (rowOffset - 0.5f));
						int endY = (int) (startY + backLines * dirV2.y);
						// The start is moved to the leading edge, so a tail block spans from the
						// front edge to backLines past the rear edge. This branch measures rows
						// with rowOffset.
						startY = (int) (pos.y + dirV2.y * (rowOffset - 0.5f));
						cellRangeBelongToThisPoint = new GridRange(startY < endY ? startY : endY, (int) (pos.x - colOffset + 0.5f),
							Mathf.Abs(startY - endY) + 1, col);
					}
					else
					{
						int startX = (int) (pos.x + reverDirV2.x * (colOffset - 0.5f));
						int endX = (int) (startX + backLines * dirV2.x);
						// This branch measures columns with colOffset, like the non-tail
						// branches.
						startX = (int) (pos.x + dirV2.x * (colOffset - 0.5f));
						cellRangeBelongToThisPoint = new GridRange((int) (pos.y - rowOffset + 0.5f), startX < endX ? startX : endX,
							row, Mathf.Abs(startX - endX) + 1); //range实际是左闭右开
					}

					break;
				case PointType.Turn:
					if (offSet.x != 0)
					{
						int startY = (int) (pos.y + reverDirV2.y * (rowOffset - 0.5f));
						int endY = (int) (startY + backLines * dirV2.y);
						cellRangeBelongToThisPoint = new GridRange(startY < endY ? startY : endY,
							(int) (pos.x - colOffset + 0.5f),
							Mathf.Abs(startY - endY) + 1, col);
					}
					else
					{
						int startX = (int) (pos.x + reverDirV2.x * (colOffset - 0.5f));
						int endX = (int) (startX + backLines * dirV2.x);
						cellRangeBelongToThisPoint = new GridRange((int) (pos.y - rowOffset + 0.5f), startX < endX ? startX : endX,
							row, Mathf.Abs(startX - endX) + 1); //range实际是左闭右开
					}

					break;
				case PointType.Normal:
					if (offSet.x != 0)
					{
						int startY = (int) (pos.y + reverDirV2.y * (rowOffset - 0.5f));
						int endY = (int) (startY + backLines * dirV2.y);
						// A Normal point owns just the row at endY (or the column at endX below),
						// one cell thick.
						cellRangeBelongToThisPoint = new GridRange(endY, (int) (pos.x - colOffset + 0.5f),
							1, col);
					}
					else
					{
						int startX = (int) (pos.x + reverDirV2.x * (colOffset - 0.5f));
						int endX = (int) (startX + backLines * dirV2.x);
						cellRangeBelongToThisPoint = new GridRange((int) (pos.y - rowOffset + 0.5f), endX, row,
							1); //range实际是左闭右开
					}

					break;
			}
		}
	}

	/// <summary>
	/// Maps each of the four directions to its opposite. Any other input returns Direction.None.
	/// </summary>
	Direction InverseDir(Direction dir)
	{
		switch (dir)
		{
			case Direction.Down:
				return Direction.Up;
			case Direction.Up:
				return Direction.Down;
			case Direction.Left:
				return Direction.Right;
			case Direction.Right:
				return Direction.Left;
			default:
				if (direction != Direction.Left && direction != Direction.Up && direction != Direction.Right &&
				    direction != Direction.Down)
				{
					Debug.LogError("direction not support:" + direction);
				}

				return Direction.None;
		}
	}

	/// <summary>
	/// Up adds a row and Right adds a column, and the new point keeps this point's offset and
	/// direction. Its range stays unset until InitRange runs.
	/// </summary>
	public GridCameraPointConfig CreateNextBaseOnDirection()
	{
		if (direction != Direction.Left && direction != Direction.Up && direction != Direction.Right &&
		    direction != Direction.Down)
		{
			Debug.LogError("direction not support:" + direction);
			return null;
		}
		int tmpRow = row;
		int tmpCol = col;
		int tmpOffset = offset;
		switch (direction)
		{
			case Direction.Up:
				tmpRow += 1;
				break;
			case Direction.Down:
				tmpRow -= 1;
				break;
			case Direction.Left:
				tmpCol -= 1;
				break;
			case Direction.Right:
				tmpCol += 1;
				break;
		}

		return new GridCameraPointConfig(tmpRow, tmpCol, tmpOffset, PointType.Normal) {direction = direction};
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		if (obj == null || GetType() != obj.GetType())
		{
			return false;
		}

		var config = obj as GridCameraPointConfig;
		// Only pos is compared, so row 0 with offset 1 equals row 1 with offset 2, whatever their
		// type.
		return config.pos == pos;
	}

	public override string ToString()
	{
		return "GridCameraPointConfig:" + pos + " " + row + ":" + col +" " + direction;
	}
}
