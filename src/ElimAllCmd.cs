/*
 * Clears the grid in square rings spreading from a center cell. Start shows an explosion effect.
 * Update waits 1.1 s, then StartEliminate resets the timer and computes how many rings are needed.
 * Rings are then eliminated at twelve per second until all are done and at least 1.2 s have
 * passed.
 */
using System;

public class ElimAllCmd : BaseCommand {
    private GridModel _gridModel;
    private Grid _gridView;

    private float _timeCount;
    private bool _isElimStart;
    private int _maxRange;
    private int _elimRange;
    private int _centerRow;
    private int _centerCol;
    private int _damage;

    private CellModel _jamSourceCell;

    public ElimAllCmd(int row, int col, int damage = 1) {
        _gridModel = LevelController.Current.level.currentGrid;
        _gridView = LevelController.Current.currGridView;
        _centerRow = row;
        _centerCol = col;
        _damage = damage;
    }

    public override ElementColor GetColor(int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount() {
        return 1;
    }

    public override void Start() {
        base.Start();
        _timeCount = 0;
        _isElimStart = false;

        var pos = new UnityEngine.Vector3(_centerCol, _centerRow, 0);
        EffectController.Current.ShowColorWithColorExplosion(pos);
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);
        _timeCount += deltaTime;
        if (!_isElimStart) {
            if (_timeCount >= 1.1f) {
                StartEliminate();
            } else {
                return;
            }
        }

        // Number of rings due by now: at t=0 one ring (the center), at t=0.25 four rings (radii 0
        // to 3).
        int curr = (int) (_timeCount * 12f) + 1;

        while (_elimRange < curr) {
            ElimCurrRange();
            // Stops once the outermost ring is done, even if more are due.
            if (_elimRange > _maxRange) {
                break;
            }
        }
        if (_elimRange <= _maxRange) {
            return;
        }
        if (_timeCount >= 1.2f) {
            Done();
        }
    }

    protected override void Done() {
        base.Done();
    }

    private void StartEliminate() {
        var row = _centerRow;
        var col = _centerCol;
        var range = _gridModel.activeRange;
        // Ring radius needed to reach the farthest edge of the active range. For example, center
        // row 4, col 3 in rows and cols 0..8 gives dr 4 and dc 5, so 5 rings beyond the center.
        var dr = Math.Max(row - range.minRow, range.maxRow - row);
        var dc = Math.Max(col - range.minCol, range.maxCol - col);
        _maxRange = Math.Max(dr, dc);
        _timeCount = 0;
        _isElimStart = true;
        _elimRange = 0;
    }

    private void ElimCurrRange() {
        int row = _centerRow;
        int col = _centerCol;
        if (_elimRange == 0) {
            ElimCellAt(row, col);
        } else {
            // Visits only the perimeter of the square of this radius; positions outside the active
            // grid are skipped by ElimCellAt.
            int rowDown = row - _elimRange;
            int rowUp = row + _elimRange;
            int colLeft = col - _elimRange;
            int colRight = col + _elimRange;

            for (int r = rowDown; r <= rowUp; r++) {
                for (int c = colLeft; c <= colRight; c++) {
                    if (r == rowDown || r == rowUp || c == colLeft || c == colRight) {
                        ElimCellAt(r, c);
                    }
                }
            }

        }
        Engine.Instance.StartSideEliminate();
        _elimRange++;
    }

    private void ElimCellAt(int row, int col) {
        CellModel cell = _gridModel.GetActiveCellAt(row, col);
        if (cell == null) {
            return;
        }
        // Read before elimination so the score popup uses the color the cell showed.
        ElementColor color = cell.showedColor;
        Engine eg = Engine.Instance;
        var score = eg.EliminateCell(this, cell, _jamSourceCell, false, false, true, false, false, _damage);
        // A delay of 1.2 minus the timer gives every cleared cell the same end time, timer 1.2,
        // whichever ring it was in.
        Engine.Instance.SetCellRecvDelayTime(cell, 1.2f - _timeCount);

        EffectController.Current.ShowElimScore(cell.row, cell.col, score, color);
    }
}
