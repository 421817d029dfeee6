/*
 * Runs the line sweep of a single striped bomb from one cell: a horizontal bomb clears its row, a
 * vertical bomb its column, and a cross bomb both. Start hides the bomb view, plays the effects
 * and sound, and marks the unused axis as finished. Update then calls ElimCurrStep at about 19
 * steps per second, each step reaching one cell further on both sides, and calls Done once every
 * side has ended and 0.4 s have passed since Start. Subclasses can change the bomb type and colors
 * before Start.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;
using System.Collections.Generic;

public class ElimStripedCmd : BaseCommand
{
    protected GridModel _gridModel;
    protected Grid _gridView;
    protected ElementModel _element;
    protected Element _view;
    protected int _row;
    protected int _col;
    protected BombType _bombType;
    protected ElementColor _hColor;
    protected ElementColor _vColor;
    /// <summary>
    /// Per-side jam sources; they start equal, and each trails one cell behind its sweep front.
    /// </summary>
    private CellModel _minusHJamSourceCell;
    private CellModel _plusHJamSourceCell;
    private CellModel _minusVJamSourceCell;
    private CellModel _plusVJamSourceCell;
    protected float _timeCount;
    private int _elimStep;
    private bool _elimDone;
    private bool _minusColDone;
    private bool _plusColDone;
    private bool _minusRowDone;
    private bool _plusRowDone;
    private bool _firedByFish;

    /// <summary>
    /// Keys of the form row_col for cells already handled, so a cell is eliminated at most once
    /// even when both passes of a cross bomb reach the centre on step 0.
    /// </summary>
    private Dictionary<string, int> elimList;

    public bool firedByFish{
        get{
            return _firedByFish;
        }
    }


    public GridPosition startPos{
        get{
            return new GridPosition(_row,_col);
        }
    }

    /// <summary>
    /// Without an explicit color the bomb takes its cell's showed color, falling back to the
    /// engine's major color when that is None; both axes share it. Without a jammed jam source, the
    /// bomb's own cell becomes the source for all four sides.
    /// </summary>
    public ElimStripedCmd(int row, int col, BombType bombType, ElementColor bombColor = ElementColor.None, CellModel jamSourceCell = null,bool firedByFish=false)
    {
        _gridModel = LevelController.Current.level.currentGrid;
        _gridView = LevelController.Current.currGridView;
        _row = row;
        _col = col;
        _bombType = bombType;
        if (bombColor == ElementColor.None)
        {
            bombColor = _gridModel.GetCellAt(_row, _col).showedColor;
            if (bombColor == ElementColor.None)
            {
                bombColor = Engine.Instance.GetMajorColor();
            }
        }
        _hColor = bombColor;
        _vColor = bombColor;
        if (jamSourceCell == null || !jamSourceCell.hasJam)
        {
            jamSourceCell = Engine.Instance.grid.GetCellAt(row, col);
        }
        _minusHJamSourceCell = _plusHJamSourceCell = _minusVJamSourceCell = _plusVJamSourceCell = jamSourceCell;
        _firedByFish = firedByFish;
    }

    /// <summary>
    /// Takes position, bomb type (from subType) and color from the element; the view is looked up
    /// after the chained constructor has set the grid view.
    /// </summary>
    public ElimStripedCmd(ElementModel element)
        : this(element.row, element.col, (BombType)element.subType, element.color)
    {
        _element = element;
        _view = _gridView.GetElement(_element);
    }

    public override ElementColor GetColor(int idx)
    {
        if (idx == 0)
        {
            return _hColor;
        }
        else if (idx == 1)
        {
            return _vColor;
        }
        else
        {
            return ElementColor.None;
        }
    }

    /// <summary>
    /// A striped bomb always counts as one elimination.
    /// </summary>
    public override int GetElimCount()
    {
        return 1;
    }

    public override void Start()
    {
        base.Start();
        _timeCount = 0;
        _elimStep = 0;
        _elimDone = false;
        // A vertical bomb starts with its horizontal sides done and a horizontal bomb with its
        // vertical sides done, so the completion check only waits for the used axis; a cross bomb
        // leaves all four open.
        _minusColDone = _plusColDone = _bombType == BombType.Vertical;
        _minusRowDone = _plusRowDone = _bombType == BombType.Horizontal;
        PlayEffect();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        _timeCount += deltaTime;

        if (!_elimDone)
        {
            // Steps owed are floor(time × 19) + 1, so at 0.1 s steps 0 and 1 have run.
            int newElimCount = (int)(_timeCount * 19f) + 1;
            while (_elimStep < newElimCount)
            {
                ElimCurrStep();
                if (_elimDone)
                {
                    break;
                }
            }
        }

        if (!_elimDone)
        {
            return;
        }

        // _timeCount is never reset, so this is 0.4 s after Start, or immediately if the sweep
        // took longer.
        if (_timeCount >= 0.4f)
        {
            Done();
        }
    }

    /// <summary>
    /// An element flagged notElim keeps its view and becomes a plain Jelly with subType 0 and the
    /// flag cleared; otherwise the bomb view is destroyed.
    /// </summary>
    protected override void Done()
    {
        if (_element == null || !_element.notElim)
        {
            if (_view != null)
                _gridView.DestroyItem(_view);
        }
        if (_element != null && _element.notElim)
        {
            _element.notElim = false;
            _element.type = ElementType.Jelly;
            _element.subType = 0;
        }
        base.Done();
    }

    /// <summary>
    /// Fades out the bomb view after 0.05 s unless it is flagged to stay, then plays the row
    /// effect, the column effect or both, with the matching sound.
    /// </summary>
    protected virtual void PlayEffect()
    {
        if (_element == null || !_element.notElim)
        {
            if (_view != null)
                _view.RunActions(new MTDelayTime(0.05f), new MTSpineFadeOut(0.01f));
        }
        if (_bombType == BombType.Cross)
        {
            EffectController.Current.ShowHBombEffect(_hColor, _row, _col, 1f);
            EffectController.Current.ShowVBombEffect(_vColor, _row, _col, 1f);
            SoundManager.Instance.CrossBombExplode();
        }
        else
        {
            if (_bombType == BombType.Horizontal)
            {
                EffectController.Current.ShowHBombEffect(_hColor, _row, _col, 1f);
            }
            else if (_bombType == BombType.Vertical)
            {
                EffectController.Current.ShowVBombEffect(_vColor, _row, _col, 1f);
            }
            SoundManager.Instance.StripedBombExplode();
        }
    }

    /// <summary>
    /// For each active axis, step 0 eliminates the centre cell and step k the cells k away on both
    /// sides, clearing the outer border of each side still running. A side ends when it leaves the
    /// active range or hits a blocking cell, and the command ends once all four sides are done.
    /// </summary>
    private void ElimCurrStep()
    {
        if (_bombType == BombType.Horizontal || _bombType == BombType.Cross)
        {
            int col = _col - _elimStep;
            _minusColDone = _minusColDone || col < _gridModel.activeRange.minCol;
            if (!_minusColDone)
            {
                _minusColDone = !ElimCellAt(_row, col, 0, 1, _elimStep == 0 ? _minusHJamSourceCell : UpdateJamSourceCell(ref _minusHJamSourceCell, _row, col + 1));
            }
            if (!_minusColDone)
            {
                Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_row, col, Direction.Left));
            }

            if (_elimStep > 0)
            {
                col = _col + _elimStep;

                _plusColDone = _plusColDone || col > _gridModel.activeRange.maxCol;
                if (!_plusColDone)
                {
                    _plusColDone = !ElimCellAt(_row, col, 0, -1, UpdateJamSourceCell(ref _plusHJamSourceCell, _row, col - 1));
                }
            }
            // On step 0 col is the centre, so the centre cell's Right border follows the minus
            // side; from step 1 on it follows the plus side.
            if ((!_plusColDone && _elimStep > 0) || (!_minusColDone && _elimStep == 0))
            {
                Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_row, col, Direction.Right));
            }
        }

        if (_bombType == BombType.Vertical || _bombType == BombType.Cross)
        {
            int row = _row - _elimStep;
            _minusRowDone = _minusRowDone || row < _gridModel.activeRange.minRow;
            if (!_minusRowDone)
            {
                _minusRowDone = !ElimCellAt(row, _col, 1, 0, _elimStep == 0 ? _minusHJamSourceCell : UpdateJamSourceCell(ref _minusVJamSourceCell, row + 1, _col));
            }
            if (!_minusRowDone)
            {
                Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _col, Direction.Down));
            }

            if (_elimStep > 0)
            {
                row = _row + _elimStep;
                _plusRowDone = _plusRowDone || row > _gridModel.activeRange.maxRow;
                if (!_plusRowDone)
                {
                    _plusRowDone = !ElimCellAt(row, _col, -1, 0, UpdateJamSourceCell(ref _plusVJamSourceCell, row - 1, _col));
                }
            }
            if ((!_plusRowDone && _elimStep > 0) || (!_minusRowDone && _elimStep == 0))
            {
                Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _col, Direction.Up));
            }
        }

        Engine.Instance.StartSideEliminate();
        Engine.Instance.StartSideShake();

        if (_minusRowDone && _plusRowDone && _minusColDone && _plusColDone)
        {
            _elimDone = true;
        }
        else
        {
            _elimStep++;
        }
    }

    /// <summary>
    /// Returns true to keep a side going and false when the cell is a blocking striped bomb;
    /// missing cells and cells already handled return true with no effect.
    /// </summary>
    private bool ElimCellAt(int row, int col, int rowDir, int colDir, CellModel jamSourceCell)
    {
        GridModel model = Engine.Instance.grid;
        CellModel cell = model.GetCellAt(row, col);
        if (cell == null) return true;

        if(elimList==null){
            elimList = new Dictionary<string, int>();
        }
        if(elimList.ContainsKey(row+"_"+col))
        {
            return true;
        }
        elimList.Add(row+"_"+col,1);

        bool returnValue = !cell.isBlockStripedBomb;
        // The shake goes both ways along the sweep axis.
        Vector2[] dirs = new Vector2[]{
            new Vector2(rowDir, colDir),
            new Vector2(-rowDir, -colDir)
        };
        Engine.Instance.TryAddSideShake(cell.pos, dirs);
        // A bomb flagged notElim is shaken but not eliminated at its own cell.
        if (_element != null && _element.notElim && row == _row && col == _col)
        {
            return returnValue;
        }

        ElementColor showedColor = cell.showedColor;
        int score = Engine.Instance.EliminateCell(this, cell, jamSourceCell, false, false, true, false, false);
        Engine.Instance.SetCellRecvDelayTime(cell, 0.4f);
        EffectController.Current.ShowElimScore(cell.row, cell.col, score, showedColor);

        return returnValue;
    }

    private CellModel UpdateJamSourceCell(ref CellModel jamSourceCell, int row, int col)
    {
        CellModel cell = Engine.Instance.grid.GetCellAt(row, col);
        if (cell != null && !cell.isShaft && cell.enable)
        {
            jamSourceCell = cell;
        }
        return jamSourceCell;
    }
}
