/*
 * Performs one square explosion around a cell within a single Update. It clears the borders of the
 * 3×3 block centred there, eliminates the cell and its adjacent cells with the given jam source,
 * and sets a 0.5 s receive delay on each of them. It then shows the total score and starts side
 * elimination.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 주어진 cell을 중심으로 1칸 간격으로 한 번만 Square Bomb를 트리거한다.
/// </summary>
public class ElimSquareOnceCmd : BaseCommand
{
	private CellModel _jamSourceCell;
    private CellModel _cell;
	private ElementColor _bombColor;
	private bool _firedByFish;

    /// <summary>
    /// 주어진 cell을 중심으로 1칸 간격으로 한 번만 Square Bomb를 트리거한다.
    /// </summary>
	public ElimSquareOnceCmd(CellModel cell, ElementColor bombColor = ElementColor.None, CellModel jamSource = null, bool firedByFish = false, int power = 1)
	{
		_cell = cell;
		_bombColor = bombColor;
		_jamSourceCell = jamSource;
        _firedByFish = firedByFish;
	}


    public bool firedByFish 
    {
        get {
            return _firedByFish;
        }
    }

    public GridPosition startPos
    {
        get
        {
            return _cell.pos;
        }
    }

	public override ElementColor GetColor(int idx)
	{
		return (idx == 0) ? _bombColor : ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 1;
	}
	
	/// <summary>
	/// Boom and Done run in the same call, so the command completes on its first Update.
	/// </summary>
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		
		Boom();
		Done();
	}

	private void Boom()
	{
		// Play
		PlayEffect();
        // Eliminate
		int score = 0;
		// The color is read before elimination so the score popup keeps the cell's original color.
		ElementColor repColor = _cell.showedColor;
		
		Engine engine = Engine.Instance;
		// For example, centre (4, 4) covers rows 3 to 5 and columns 3 to 5.
		var borders = engine.grid.GetRectBorders(_cell.row - 1, _cell.row + 1, _cell.col - 1, _cell.col + 1);
		for (int i = 0; i < borders.Count; i++)
		{
			engine.EliminateBorder(borders[i]);
		}
        List<CellModel> adjCells = Engine.Instance.GetAdjacentCells(_cell.row, _cell.col);
        // The centre is appended so it is eliminated and scored along with its neighbours.
        adjCells.Add(_cell);

        for ( int i = 0, cnt = adjCells.Count; i < cnt; i++ )
        {
            CellModel cell = adjCells[i];
            score += Engine.Instance.EliminateCell(this, cell, _jamSourceCell, false, false, true, false, false, 1, true);
            Engine.Instance.SetCellRecvDelayTime(cell, 0.5f);
        }
		EffectController.Current.ShowElimScore(_cell.row, _cell.col, score, repColor, 6);
		Engine.Instance.StartSideEliminate();
	}
	
	private void PlayEffect()
	{
		EffectController.Current.ShowSBombEffect(_bombColor, _cell.row, _cell.col);
		SoundManager.Instance.QuadSquareBombExplode();
    }
}
