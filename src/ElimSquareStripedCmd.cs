/*
 * Plays the combination of two elements into a square-striped blast, then sweeps eliminations
 * across three adjacent rows and afterwards three adjacent columns centred on the first element.
 * Start shrinks both views and spawns a temporary horizontal-bomb sprite; that sprite's callback
 * plays the row explosion effects and spawns a delayed vertical-bomb sprite. Update drives the
 * sweeps on a timer: after 0.2 s it runs ElimCurrHStep at about 19 steps per second until both row
 * ends pass the active range, waits until 0.6 s after the horizontal start, runs ElimCurrVStep the
 * same way, and calls Done 0.4 s after the vertical start. Each lane carries its own jam source
 * cell, which UpdateJamSourceCell moves along behind the sweep front.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;

public class ElimSquareStripedCmd : BaseCommand
{
    private GridModel _gridModel;
    private Grid _gridView;
    private ElementModel _element1;
    private ElementModel _element2;
    private Element _view1;
    private Element _view2;
    /// <summary>
    /// Jam source supplied by the caller; it is used for every lane only when it is non-null and
    /// has jam.
    /// </summary>
    private CellModel _jamSourceCell;
    /// <summary>
    /// The minus fields serve the lanes sweeping toward lower indices and the plus fields the lanes
    /// sweeping toward higher indices; suffixes 1, 2 and 3 are the row or column before, at and
    /// after the first element, and both sweeps reuse these fields.
    /// </summary>
    private CellModel _minus1JamSourceCell;
    private CellModel _minus2JamSourceCell;
    private CellModel _minus3JamSourceCell;
    private CellModel _plus1JamSourceCell;
    private CellModel _plus2JamSourceCell;
    private CellModel _plus3JamSourceCell;
    /// <summary>
    /// Starting jam sources for the three vertical lanes, kept apart because the horizontal sweep
    /// overwrites the shared minus and plus fields; Update copies them back when the vertical sweep
    /// begins.
    /// </summary>
    private CellModel _vLane1JamSourceCell;
    private CellModel _vLane2JamSourceCell;
    private CellModel _vLane3JamSourceCell;
    /// <summary>
    /// Seconds since the last phase change; reset when each sweep starts.
    /// </summary>
    private float _timeCount;
    private bool _startHElim;
    private bool _startVElim;
    /// <summary>
    /// Number of sweep steps already run in the current phase; step k reaches k cells away from the
    /// first element on each side.
    /// </summary>
    private int _elimStep;
    private bool _elimHDone;
    private bool _elimVDone;
    /// <summary>
    /// A lane is done once it has hit a blocking cell or, for lane 1 of the horizontal sweep, lies
    /// below the active minimum row; done lanes stop eliminating cells and borders.
    /// </summary>
    private bool _minus1Done;
    private bool _minus2Done;
    private bool _minus3Done;
    private bool _plus1Done;
    private bool _plus2Done;
    private bool _plus3Done;

    /// <summary>
    /// Both element views are looked up here, so later steps use the views found at construction
    /// time.
    /// </summary>
    public ElimSquareStripedCmd(ElementModel element1, ElementModel element2, CellModel jamSourceCell)
    {
        _gridModel = LevelController.Current.level.currentGrid;
        _gridView = LevelController.Current.currGridView;
        _element1 = element1;
        _element2 = element2;
        _view1 = _gridView.GetElement(_element1);
        _view2 = _gridView.GetElement(_element2);
        _jamSourceCell = jamSourceCell;
    }

    /// <summary>
    /// Index 0 and 1 give the two combined elements' colors; any other index gives None.
    /// </summary>
    public override ElementColor GetColor(int idx)
    {
        if (idx == 0)
        {
            return _element1.color;
        }
        else if (idx == 1)
        {
            return _element2.color;
        }
        else
        {
            return ElementColor.None;
        }
    }

    /// <summary>
    /// Reports two eliminations once the horizontal sweep has finished, one before.
    /// </summary>
    public override int GetElimCount()
    {
        return _elimHDone ? 2 : 1;
    }

    public override void Start()
    {
        base.Start();
        _timeCount = 0;
        _startHElim = _startVElim = false;
        _elimHDone = _elimVDone = false;
        Combine();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        _timeCount += deltaTime;
        // Phase 1: hold for 0.2 s while the combine animation plays, then reset the step counter
        // and lane flags for the horizontal sweep.
        if (!_startHElim)
        {
            if (_timeCount >= 0.2f)
            {
                _startHElim = true;
                _timeCount = 0;
                _elimStep = 0;
                _minus1Done = _minus2Done = _minus3Done = false;
                _plus1Done = _plus2Done = _plus3Done = false;
            }
            else
            {
                return;
            }
        }

        if (!_elimHDone)
        {
            // Steps owed so far are floor(time × 19) + 1, so the centre step runs on the first
            // frame, and at 0.25 s steps 0 through 4 have run; a long frame catches up with
            // several steps in one call.
            int newElimCount = (int)(_timeCount * 19f) + 1;
            while (_elimStep < newElimCount)
            {
                ElimCurrHStep();
                if (_elimHDone)
                {
                    break;
                }
            }
        }

        // The vertical phase must not begin until every horizontal step is done.
        if (!_elimHDone)
        {
            return;
        }

        if (!_startVElim)
        {
            // The timer is not reset when the horizontal sweep ends, so this waits until 0.6 s
            // after the horizontal sweep began, or passes at once if the sweep took longer.
            if (_timeCount >= 0.6f)
            {
                _startVElim = true;
                _timeCount = 0;
                // Restore the vertical lanes' starting jam sources saved by FormVBomb, since the
                // horizontal sweep has moved these fields.
                _minus1JamSourceCell = _plus1JamSourceCell = _vLane1JamSourceCell;
                _minus2JamSourceCell = _plus2JamSourceCell = _vLane2JamSourceCell;
                _minus3JamSourceCell = _plus3JamSourceCell = _vLane3JamSourceCell;
                _elimStep = 0;
                _minus1Done = _minus2Done = _minus3Done = false;
                _plus1Done = _plus2Done = _plus3Done = false;
            }
            else
            {
                return;
            }
        }

        if (!_elimVDone)
        {
            int newElimCount = (int)(_timeCount * 19f) + 1;
            while (_elimStep < newElimCount)
            {
                ElimCurrVStep();
                if (_elimVDone)
                {
                    break;
                }
            }
        }

        if (!_elimVDone)
        {
            return;
        }

        // Finish 0.4 s after the vertical sweep started, or at once if it ran longer.
        if (_timeCount >= 0.4f)
        {
            Done();
        }

    }

    /// <summary>
    /// Removes both combined element views before the base completion.
    /// </summary>
    protected override void Done()
    {
        _gridView.DestroyItem(_view1);
        _gridView.DestroyItem(_view2);
        base.Done();
    }

    /// <summary>
    /// Element 1 grows to 1.5 over 0.2 s then vanishes instantly, while element 2 shrinks away over
    /// 0.2 s; the combination effect takes x from the column and y from the row.
    /// </summary>
    private void Combine()
    {
        _view1.RunActions(
            new MTScaleTo(0.2f, 1.5f),
            new MTScaleTo(0f, 0f)
        );
        _view2.RunAction(
            new MTScaleTo(0.2f, 0f)
        );
        Vector3 pos = new Vector3(_element1.col, _element1.row, 0f);
        EffectController.Current.ShowCommonCombination(pos);
        FormHBomb();
    }

    private void FormHBomb()
    {
        // Without a jammed caller cell, each horizontal lane starts from its own row's cell at the
        // first element's column (rows row-1, row, row+1); otherwise every lane uses the caller's
        // cell.
        if (_jamSourceCell == null || !_jamSourceCell.hasJam)
        {
            _minus1JamSourceCell = _plus1JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row - 1, _element1.col);
            _minus2JamSourceCell = _plus2JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row, _element1.col);
            _minus3JamSourceCell = _plus3JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row + 1, _element1.col);
        }
        else
        {
            _minus1JamSourceCell = _minus2JamSourceCell = _minus3JamSourceCell = _plus1JamSourceCell =
                _plus2JamSourceCell = _plus3JamSourceCell = _jamSourceCell;
        }
        var hBombModel = ElementModel.CreateBomb(BombType.Horizontal, _element1.color);
        hBombModel.SetPosition(_element1.row, _element1.col);
        Element hBomb = AssetUtility.CreateElement(hBombModel);
        hBomb.SetSortingLayer("EffectAboveUI");
        hBomb.gameObject.SetAlpha(0);
        // The bomb sprite starts invisible on a layer above the UI, snaps to scale 1.3, then fades
        // in while growing to 2.4 over 0.2 s; only after that does the callback play the
        // explosion, fire the row effects and start the vertical bomb, and the sprite is destroyed
        // 0.4 s later.
        MTSpawn spawn1 = new MTSpawn(new MTSpineFadeIn(0.2f), new MTScaleTo(0.2f, 2.4f));
        hBomb.RunActions(
            new MTScaleTo(0f, 1.3f),
            spawn1,
            new MTCallFunc(() =>
            {
                hBomb.ShowAnim("explode", false);
                HBombExplode();
                FormVBomb();
            }),
            new MTDelayTime(0.4f),
            new MTDestroy()
        );
    }

    /// <summary>
    /// One horizontal bomb effect per swept row, in the first element's color, with the explosion
    /// sound.
    /// </summary>
    private void HBombExplode()
    {
        SoundManager.Instance.SquareStripedBombExplode();
        EffectController.Current.ShowHBombEffect(_element1.color, _element1.row, _element1.col, 1f);
        EffectController.Current.ShowHBombEffect(_element1.color, _element1.row + 1, _element1.col, 1f);
        EffectController.Current.ShowHBombEffect(_element1.color, _element1.row - 1, _element1.col, 1f);
    }

    private void FormVBomb()
    {
        // Same choice as FormHBomb, but for columns col-1, col and col+1 at the first element's
        // row.
        if (_jamSourceCell == null || !_jamSourceCell.hasJam)
        {
            _minus1JamSourceCell = _plus1JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row, _element1.col - 1);
            _minus2JamSourceCell = _plus2JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row, _element1.col);
            _minus3JamSourceCell = _plus3JamSourceCell = Engine.Instance.grid.GetCellAt(_element1.row, _element1.col + 1);
        }
        else
        {
            _minus1JamSourceCell = _minus2JamSourceCell = _minus3JamSourceCell = _plus1JamSourceCell =
                _plus2JamSourceCell = _plus3JamSourceCell = _jamSourceCell;
        }
        // Saves the vertical starting sources so Update can restore them when the vertical sweep
        // starts.
        _vLane1JamSourceCell = _minus1JamSourceCell;
        _vLane2JamSourceCell = _minus2JamSourceCell;
        _vLane3JamSourceCell = _minus3JamSourceCell;
        var vBombModel = ElementModel.CreateBomb(BombType.Vertical, _element1.color);
        vBombModel.SetPosition(_element1.row, _element1.col);
        Element vBomb = AssetUtility.CreateElement(vBombModel);
        vBomb.SetSortingLayer("EffectAboveUI");
        vBomb.gameObject.SetAlpha(0);
        MTSpawn spawn1 = new MTSpawn(new MTSpineFadeIn(0.2f), new MTScaleTo(0.2f, 2.4f));
        // Waits 0.4 s before the same grow-and-fade sequence as the horizontal bomb, so the column
        // explosion follows the row explosion.
        vBomb.RunActions(
            new MTDelayTime(0.4f),
            new MTScaleTo(0f, 1.3f),
            spawn1,
            new MTCallFunc(() =>
            {
                vBomb.ShowAnim("explode", false);
                VBombExplode();
            }),
            new MTDelayTime(0.4f),
            new MTDestroy()
        );
    }

    /// <summary>
    /// One vertical bomb effect per swept column.
    /// </summary>
    private void VBombExplode()
    {
        EffectController.Current.ShowVBombEffect(_element1.color, _element1.row, _element1.col, 1f);
        EffectController.Current.ShowVBombEffect(_element1.color, _element1.row, _element1.col + 1, 1f);
        EffectController.Current.ShowVBombEffect(_element1.color, _element1.row, _element1.col - 1, 1f);
    }

    /// <summary>
    /// Step 0 handles only the first element's column; step k handles column col-k on the left and
    /// col+k on the right, each lane clearing its cell and its outer border. With the element at
    /// column 2 and columns 0 to 8 active, step 3 reaches column -1 on the left while the right is
    /// at 5, and the phase ends at step 7 when the right reaches 9.
    /// </summary>
    private void ElimCurrHStep()
    {
        // The end flags are recomputed on each call, so the phase only ends in a step where both
        // sides are out of range at once; on step 0 the right side is never checked, so the phase
        // cannot end there.
        bool endCol1 = false;
        bool endCol2 = false;
        int col = _element1.col - _elimStep;
        endCol1 = endCol1 || col < _gridModel.activeRange.minCol;
        int row = _element1.row - 1;
        if (!endCol1)
        {
            // Lane 1 (row-1) is marked done when that row lies below the active minimum row; lanes
            // 2 and 3 get no such check.
            if (row < LevelController.Current.level.currentGrid.activeRange.minRow)
            {
                _minus1Done = true;
            }
            if (!_minus1Done)
            {
                // ElimCellAt returns false on a blocking cell, which ends this lane. On step 0 the
                // starting jam source is used as is; later steps first move it to the cell just
                // swept at col+1 if that cell exists, is not a shaft and is enabled.
                _minus1Done = !ElimCellAt(_element1.row - 1, col, 0, 1,
                    _elimStep == 0 ? _minus1JamSourceCell : UpdateJamSourceCell(ref _minus1JamSourceCell, row, col + 1));
            }
            if (!_minus2Done)
            {
                _minus2Done = !ElimCellAt(_element1.row, col, 0, 1,
                    _elimStep == 0 ? _minus2JamSourceCell : UpdateJamSourceCell(ref _minus2JamSourceCell, _element1.row, col + 1));
            }
            if (!_minus3Done)
            {
                _minus3Done = !ElimCellAt(_element1.row + 1, col, 0, 1,
                    _elimStep == 0 ? _minus3JamSourceCell : UpdateJamSourceCell(ref _minus3JamSourceCell, _element1.row + 1, col + 1));
            }
        }
        // Left borders are cleared only for lanes still running after this step's cell.
        if (!_minus1Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row - 1, col, Direction.Left));
        }
        if (!_minus2Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row, col, Direction.Left));
        }
        if (!_minus3Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row + 1, col, Direction.Left));
        }

        // The right side begins at step 1 so the centre column is not swept twice.
        if (_elimStep > 0)
        {
            col = _element1.col + _elimStep;
            endCol2 = endCol2 || col > _gridModel.activeRange.maxCol;
            if (!endCol2)
            {
                // Same row-1 range check as the left side, applied to the right lanes' flags.
                if (row < LevelController.Current.level.currentGrid.activeRange.minRow)
                {
                    _plus1Done = true;
                }
                if (!_plus1Done)
                {
                    // Right lanes move their jam source to the cell at col-1, the one swept on the
                    // previous step.
                    _plus1Done = !ElimCellAt(_element1.row - 1, col, 0, -1,
                    UpdateJamSourceCell(ref _plus1JamSourceCell, row, col - 1));
                }
                if (!_plus2Done)
                {
                    _plus2Done = !ElimCellAt(_element1.row, col, 0, -1,
                    UpdateJamSourceCell(ref _plus2JamSourceCell, _element1.row, col - 1));
                }
                if (!_plus3Done)
                {
                    _plus3Done = !ElimCellAt(_element1.row + 1, col, 0, -1,
                    UpdateJamSourceCell(ref _plus3JamSourceCell, _element1.row + 1, col - 1));
                }
            }
        }
        // On step 0 col is still the centre column, so the left lanes' flags decide whether the
        // centre cells' right borders are cleared; from step 1 on, the right lanes' flags decide,
        // at col+k.
        if ((!_plus1Done && _elimStep > 0) || (!_minus1Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row - 1, col, Direction.Right));
        }
        if ((!_plus2Done && _elimStep > 0) || (!_minus2Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row, col, Direction.Right));
        }
        if ((!_plus3Done && _elimStep > 0) || (!_minus3Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(_element1.row + 1, col, Direction.Right));
        }
        // Starts the side eliminations and shakes gathered during this step.
        Engine.Instance.StartSideEliminate();
        Engine.Instance.StartSideShake();

        if (endCol1 && endCol2)
        {
            _elimHDone = true;
        }
        else
        {
            _elimStep++;
        }
    }

    /// <summary>
    /// Vertical counterpart of ElimCurrHStep over columns col-1, col and col+1: step 0 handles the
    /// first element's row, and step k handles row-k with Down borders and row+k with Up borders.
    /// Jam sources trail one row behind toward the centre, and the phase ends when row-k &lt;
    /// minRow and row+k &gt; maxRow in the same step.
    /// </summary>
    private void ElimCurrVStep()
    {
        bool endRow1 = false;
        bool endRow2 = false;
        int row = _element1.row - _elimStep;
        endRow1 = row < _gridModel.activeRange.minRow;
        if (!endRow1)
        {
            if (!_minus1Done)
            {
                _minus1Done = !ElimCellAt(row, _element1.col - 1, 1, 0,
                    _elimStep == 0 ? _minus1JamSourceCell : UpdateJamSourceCell(ref _minus1JamSourceCell, row + 1, _element1.col - 1));
            }
            if (!_minus2Done)
            {
                _minus2Done = !ElimCellAt(row, _element1.col, 1, 0,
                    _elimStep == 0 ? _minus2JamSourceCell : UpdateJamSourceCell(ref _minus2JamSourceCell, row + 1, _element1.col));
            }
            if (!_minus3Done)
            {
                _minus3Done = !ElimCellAt(row, _element1.col + 1, 1, 0,
                    _elimStep == 0 ? _minus3JamSourceCell : UpdateJamSourceCell(ref _minus3JamSourceCell, row + 1, _element1.col + 1));
            }
        }
        if (!_minus1Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col - 1, Direction.Down));
        }
        if (!_minus2Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col, Direction.Down));
        }
        if (!_minus3Done)
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col + 1, Direction.Down));
        }

        if (_elimStep > 0)
        {
            row = _element1.row + _elimStep;
            endRow2 = row > _gridModel.activeRange.maxRow;
            if (!endRow2)
            {
                if (!_plus1Done)
                {
                    _plus1Done = !ElimCellAt(row, _element1.col - 1, -1, 0,
                        UpdateJamSourceCell(ref _plus1JamSourceCell, row - 1, _element1.col - 1));
                }
                if (!_plus2Done)
                {
                    _plus2Done = !ElimCellAt(row, _element1.col, -1, 0,
                        UpdateJamSourceCell(ref _plus2JamSourceCell, row - 1, _element1.col));
                }
                if (!_plus3Done)
                {
                    _plus3Done = !ElimCellAt(row, _element1.col + 1, -1, 0,
                        UpdateJamSourceCell(ref _plus3JamSourceCell, row - 1, _element1.col + 1));
                }
            }
        }
        if ((!_plus1Done && _elimStep > 0) || (!_minus1Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col - 1, Direction.Up));
        }
        if ((!_plus2Done && _elimStep > 0) || (!_minus2Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col, Direction.Up));
        }
        if ((!_plus3Done && _elimStep > 0) || (!_minus3Done && _elimStep == 0))
        {
            Engine.Instance.EliminateBorder(Engine.Instance.grid.GetBorder(row, _element1.col + 1, Direction.Up));
        }
        Engine.Instance.StartSideEliminate();
        Engine.Instance.StartSideShake();

        if (endRow1 && endRow2)
        {
            _elimVDone = true;
        }
        else
        {
            _elimStep++;
        }
    }

    /// <summary>
    /// Eliminates one cell of a lane and reports whether the lane may go on. Cells one column or
    /// one row from the first element get a side shake even where no cell exists, directed from the
    /// first element across the sweep: (column offset, 0) in the vertical sweep, (0, row offset) in
    /// the horizontal one.
    /// </summary>
    private bool ElimCellAt(int row, int col, int rowDir, int colDir, CellModel jamSourceCell)
    {
        GridModel model = Engine.Instance.grid;
        CellModel cell = model.GetCellAt(row, col);

        if (Mathf.Abs(col - _element1.col) == 1 || Mathf.Abs(row - _element1.row) == 1)
        {
            float dx = colDir == 0 ? (float)(col - _element1.col) : 0f;
            float dy = rowDir == 0 ? (float)(row - _element1.row) : 0f;
            Vector2[] dirs = new Vector2[]{
                new Vector2(dx, dy),
            };
            Engine.Instance.TryAddSideShake(new GridPosition(row, col), dirs);
        }

        // A missing cell does not stop the lane.
        if (cell == null) return true;

        // A blocking striped cell is still eliminated but ends its lane.
        bool returnValue = !cell.isBlockStripedBomb;
        // The color is read before EliminateCell runs and is used for the score popup.
        ElementColor showedColor = cell.showedColor;
        int score = Engine.Instance.EliminateCell(this, cell, jamSourceCell, false, false, true);
        EffectController.Current.ShowElimScore(cell.row, cell.col, score, showedColor);

        // During the horizontal sweep, cells inside the 3x3 block around the first element get a
        // longer receive delay; all other cells, and every cell of the vertical sweep, get 0.4 s.
        if (_elimHDone || row < _element1.row - 1 || row > _element1.row + 1 ||
            col < _element1.col - 1 || col > _element1.col + 1)
        {
            Engine.Instance.SetCellRecvDelayTime(cell, 0.4f);
        }
        else
        {
            Engine.Instance.SetCellRecvDelayTime(cell, 0.70526314f);
        }
        return returnValue;
    }

    /// <summary>
    /// Moves a lane's jam source to the given cell when it exists, is not a shaft and is enabled,
    /// otherwise keeps the old one; the field is updated through ref and also returned so the call
    /// can be passed straight to ElimCellAt.
    /// </summary>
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
