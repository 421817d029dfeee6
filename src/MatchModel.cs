/*
 * Holds one match's type, colour and cell list, with a cell count and a grid range derived from
 * the cells for ToString.
 */
using System.Collections.Generic;

public class MatchModel
{
	private MatchType _type;

	private ElementColor _color;

	private List<CellModel> _cells;

	public MatchModel(MatchType type, ElementColor color, List<CellModel> cells)
	{
		this._type = type;
		this._color = color;
		this._cells = cells;
	}

	public MatchType type
	{
		get
		{
			return this._type;
		}
	}

	public ElementColor color
	{
		get
		{
			return this._color;
		}
	}

	public List<CellModel> cells
	{
		get
		{
			return this._cells;
		}
	}

	public int count
	{
		get
		{
			// A null list counts as zero.
			return (this._cells == null) ? 0 : this._cells.Count;
		}
	}

	public GridRange range
	{
		get
		{
			int count = this._cells.Count;
			if (count > 0)
			{
				// The range spans the first to the last listed cell; an empty list gives
				// GridRange.invalid.
				return GridRange.Get(this._cells[0].pos, this._cells[count - 1].pos);
			}
			return GridRange.invalid;
		}
	}

	public override string ToString()
	{
		return string.Format("[MatchModel: type={0}, color={1}, count={2}, range={3}]", new object[]
		{
			this.type,
			this.color,
			this.count,
			this.range
		});
	}
}
