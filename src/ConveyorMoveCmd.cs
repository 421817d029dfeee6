/*
 * Shifts the contents of conveyor cells one step along each active belt and animates it.
 * ConveyorMoveCmd makes one ConveyorMoveInfo per source/target pair. In Start each info detaches
 * its source's element, obstacle, conveyable addition, jam, dye rug and road node from the model
 * but keeps their views. Update slides those views until each info reports arrival, and Done
 * attaches the models to the targets. Since all sources are emptied in Start before any target is
 * filled in Done, a closed loop rotates without overwriting. Teleport-in moves add fake copies
 * that move in the source's out direction while the real views enter along the target's in
 * direction.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// Moves one cell's contents to one target cell: OnStart detaches them, OnUpdate animates until
/// arrival, OnDone re-attaches them to the target. The owner calls these in that order and skips
/// OnUpdate once Finished is set.
/// </summary>
public class ConveyorMoveInfo {
    private Grid _gridView;
    private ElementModel _element;
    private ObstacleModel _obstalce;
    private AdditionModel _addition;
    private JamView _jamView;
    private DyeRug _dyeRug;
    private RoadNodeModel _roadNodeModel;

    /// <summary>
    /// Real views of the detached items, in the order OnStart found them; _localZSaved is
    /// index-aligned with this list.
    /// </summary>
    private List<Transform> _viewsTransform;
    /// <summary>
    /// Created only for teleport-in moves; holds the fake copies, which go back to the pool in
    /// OnDone.
    /// </summary>
    private List<Transform> _fakeViewsTransform;
    private CellModel _fromCell;
    private CellModel _targetCell;
    /// <summary>
    /// Target cell as (col, row), which is the local x/y a view has when it sits on that cell.
    /// </summary>
    private Vector2 _targetPos;
    //set targets minPosWeight dictionary if target cell has element
    private Dictionary<CellModel, int> _targetMinPosWeights;
    /// <summary>
    /// Views that HandleTeleCross masked because they were not masked before; Arrived unmasks only
    /// these and leaves already-masked views as they were.
    /// </summary>
    private List<ItemView> temporaryMaskedObjects;

    private Vector2 _conveyorDirection;
    /// <summary>
    /// Per-axis step sign used by MoveViews; it starts as the source's out direction and is
    /// replaced by the target's in direction for teleport-in moves.
    /// </summary>
    private int _dirRow;
    private int _dirCol;
    private bool _isTeleIn;
    private bool _isLowered;
    /// <summary>
    /// Makes HandleTeleCross run once, on the first OnUpdate rather than in OnStart.
    /// </summary>
    private bool _firstUpdateFlag;

    private List<float> _localZSaved;

    private bool _finished;
    public bool Finished {
        get { return _finished; }
    }

    public ConveyorMoveInfo(CellModel fromCell, CellModel toCell, Grid gridView) {
        _finished = false;
        _gridView = gridView;
        _viewsTransform = new List<Transform>();
       
        _conveyorDirection = fromCell.conveyor.outDirection;
        _isTeleIn = fromCell.conveyor.isTeleIn;
        _isLowered = fromCell.conveyor.isLowered;
        _targetPos = new Vector2(toCell.col, toCell.row);
        _targetCell = toCell;
        _fromCell = fromCell;

        _dirCol = (int)_conveyorDirection.x;
        _dirRow = (int)_conveyorDirection.y;
    }

    /// <summary>
    /// Returns true when the source cell held nothing to move; the info is then already finished
    /// and OnUpdate is skipped.
    /// </summary>
    public bool OnStart() {
        // Copied now because another info may empty the target later in Start. If the target is
        // already empty, as for a belt's wrap-around pair whose target cell was processed first,
        // this stays null and OnDone recomputes the weights.
        if (_targetCell.element != null &&  _targetCell.element.MinPosWeight != null) {
            _targetMinPosWeights = new Dictionary<CellModel, int>();
            foreach (var pair in _targetCell.element.MinPosWeight) {
                _targetMinPosWeights.Add(pair.Key, pair.Value);
            }
        }
       
       
        var fcell = _fromCell;
        var grid = _gridView;
        // Each kind of content is moved from the cell into this info and its view collected;
        // clearing the source field keeps the cell empty for whichever info targets it.
        if (fcell.element != null) {
            _element = fcell.element;
            _viewsTransform.Add(grid.GetElement(_element).transform);
            fcell.ReplaceElement(null);
        }
        if (fcell.obstacle != null) {
            _obstalce = fcell.obstacle;
            _viewsTransform.Add(grid.GetObstacle(_obstalce).transform);
            fcell.obstacle = null;
        }
        // Additions that are not IsConvey stay on the source cell.
        if (fcell.addition != null && fcell.addition.IsConvey) {
            _addition = fcell.addition;
            _viewsTransform.Add(grid.GetAddition(_addition).transform);
            fcell.addition = null;
        }
        if (fcell.hasJam) {
            _jamView = grid.GetJamView(fcell);
            _viewsTransform.Add(_jamView.transform);
            fcell.hasJam = false;
            // The jam view itself is kept in _jamView and handed back to the grid for the target
            // cell in OnDone.
            grid.RemoveJamView(fcell, false);
        }
        if (fcell.dyeRug != null) {
            _dyeRug = fcell.dyeRug;
            _viewsTransform.Add(grid.GetDyeRugView(_dyeRug).transform);
            fcell.dyeRug = null;
        }
        if (fcell.HasRoadNode()) {
            _roadNodeModel = fcell.roadNodeModel;
            _viewsTransform.Add(grid.GetRoadNodeView(_roadNodeModel).transform);
            fcell.roadNodeModel = null;
        }
        if (_viewsTransform.Count == 0) {
            _finished = true;
            return true;
        }
        // For a teleport the real views travel along the target's in direction. Fake copies built
        // here from the models keep the source's out direction, each parented to the holder for
        // its kind.
        if (_isTeleIn) {
            _dirCol = (int)_targetCell.conveyor.inDirection.x;
            _dirRow = (int)_targetCell.conveyor.inDirection.y;

            _fakeViewsTransform = new List<Transform>();
            if (_element != null) {
                var tView = AssetUtility.CreateElement(_element, true);
                AddFakeItem(tView.transform, _gridView.GetHolder(BelowGridBorderType.Cells, 0));

                if (_element != null && _element.isFlyMob) {
                    CheckThenHandleFlyMob(tView as Element);
                }
            }
            
            if (_obstalce != null) {
                var tView = AssetUtility.CreateObstacle(_obstalce, true);
                AddFakeItem(tView.transform, _gridView.GetHolder(BelowGridBorderType.Cells, 1));
            }
                
            if (_addition != null) {
                var tView = AssetUtility.CreateAddition(_addition, true);
                AddFakeItem(tView.transform, _gridView.GetHolder(BelowGridBorderType.Additions, 0));
            }
                
            if (_jamView != null) {
                var tView = AssetUtility.CreateJamView(_fromCell, true);
                AddFakeItem(tView.transform, _gridView.GetHolder(BelowGridBorderType.Jams, 0));
            }
                
            if (_dyeRug != null) {
                var tView = AssetUtility.CreateDyeRug(_dyeRug, true);
                AddFakeItem(tView.transform, _gridView.GetHolder(BelowGridBorderType.DyeRug, 0));
            }
            if (_roadNodeModel != null)
            {
                var view = AssetUtility.CreateRoadNodeView(_roadNodeModel);
                AddFakeItem(view.transform, _gridView.GetHolder(BelowGridBorderType.Road, 0));
            }
        
            // On a lowered conveyor the fakes take on the conveyor holder's depth.
            if (_isLowered) {
                TemporarilyChangeZ(_fakeViewsTransform);
            }
        }
        return false;
    }

    /// <summary>
    /// Records each real view's local z so LoadZ can undo TemporarilyChangeZ after arrival.
    /// </summary>
    private void SaveZ() {
        _localZSaved = new List<float>();
        for (int i = 0; i < _viewsTransform.Count; i++) {
            _localZSaved.Add(_viewsTransform[i].localPosition.z);
        }
    }

    private void LoadZ() {
        for (int i = 0; i < _viewsTransform.Count; i++) {
            var t = _viewsTransform[i].localPosition;
            _viewsTransform[i].localPosition = new Vector3(t.x, t.y, _localZSaved[i]);
        }
    }

    /// <summary>
    /// Advances one view 6 units per second and returns how far it has passed the target on the
    /// moving axis: negative while approaching, zero or more once reached. Example: moving right
    /// toward x=3 from x=2.9 with deltaTime 0.02 gives 2.9+0.12=3.02 and returns 0.02, which counts
    /// as arrived.
    /// </summary>
    private float MoveViews(Transform viewTransform, float deltaTime) {
        float distance = 6f * deltaTime;
        var pos = (Vector2)viewTransform.localPosition;
        float arriving = -1;
        if (_dirCol != 0) {
            pos.x += _dirCol * distance;
            arriving = (pos.x - _targetPos.x) * _dirCol;
        }
        if (_dirRow != 0) {
            pos.y += _dirRow * distance;
            arriving = (pos.y - _targetPos.y) * _dirRow;
        }
        viewTransform.SetPositionXY(pos.x, pos.y);
        return arriving;
    }

    /// <summary>
    /// Fakes move at the same speed but never test for arrival; they stop moving because the info
    /// finishes when the real views arrive.
    /// </summary>
    private void MoveFakeItemView(Transform viewTransform, float deltaTime) {
        float distance = 6f * deltaTime;
        var pos = (Vector2)viewTransform.localPosition;
        pos += _conveyorDirection * distance;
        viewTransform.SetPositionXY(pos.x, pos.y);
    }

    /// <summary>
    /// Puts the real views one cell before the target, against its in direction, so they slide in
    /// from the entry side; e.g. target (5,2) with in direction (1,0) starts them at (4,2).
    /// </summary>
    private void HandleTeleCross() {
        var pos = _targetPos + _targetCell.conveyor.inDirection * -1f;
        for (int i = 0; i < _viewsTransform.Count; i++) {
            _viewsTransform[i].SetPositionXY(pos.x, pos.y);
            var itemView = _viewsTransform[i].gameObject.GetComponent<ItemView>();
            if (itemView != null && CheckThenMaskItemView(itemView)) {
                if (temporaryMaskedObjects == null) {
                    temporaryMaskedObjects = new List<ItemView>();
                }
                temporaryMaskedObjects.Add(itemView);
            }
        }
        if (_fakeViewsTransform != null) {
            // Fake views are masked but not recorded, since they are pooled away in OnDone.
            for (int i = 0; i < _fakeViewsTransform.Count; i++) {
                var itemView = _fakeViewsTransform[i].gameObject.GetComponent<ItemView>();
                if (itemView != null) {
                    CheckThenMaskItemView(itemView);
                }
            }
        }
        // SaveZ must come before TemporarilyChangeZ so Arrived can restore the original depths.
        if (_isLowered) {
            SaveZ();
            TemporarilyChangeZ(_viewsTransform);
        }
        if (_element != null && _element.isFlyMob) {
            CheckThenHandleFlyMob(_gridView.GetElement(_element));
        }
    }

    private bool CheckThenMaskItemView(ItemView view) {
        if (!view.isGridMasked) {
            view.isGridMasked = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves all views one frame and returns true on the frame of arrival. Arrival is judged from
    /// the last real view in the list, since all real views move by the same step.
    /// </summary>
    public bool OnUpdate(float deltaTime) {
        if (_isTeleIn && !_firstUpdateFlag) {
            HandleTeleCross();
            _firstUpdateFlag = true;
        }
        float arriving = -1;
        for (int i = 0; i < _viewsTransform.Count; i++) {
            arriving = MoveViews(_viewsTransform[i], deltaTime);
        }
        if (_fakeViewsTransform != null) {
            for (int i = 0; i < _fakeViewsTransform.Count; i++) {
                MoveFakeItemView(_fakeViewsTransform[i], deltaTime);
            }
        }

        if (arriving >= 0) {
            Arrived();
            _finished = true;
        }
        return _finished;
    }

    /// <summary>
    /// Snaps every real view exactly onto the target to remove overshoot, then undoes the temporary
    /// masking and, for lowered teleports, restores the saved z.
    /// </summary>
    private void Arrived() {
        for (int i = 0; i < _viewsTransform.Count; i++) {
            _viewsTransform[i].SetPositionXY(_targetPos.x, _targetPos.y);
        }
        if (temporaryMaskedObjects != null) {
            for (int i = 0; i < temporaryMaskedObjects.Count; i++) {
                temporaryMaskedObjects[i].isGridMasked = false;
            }
        }
        if (_localZSaved != null) {
            LoadZ();
        }
    }

    /// <summary>
    /// Attaches each carried model to the target cell with its new row and column. This runs for
    /// every info, including ones that carried nothing, so ResetCellReceiveModeOnStable and the
    /// honey refresh still reach those targets.
    /// </summary>
    public void OnDone() {
        int row = _targetCell.row;
        int col = _targetCell.col;
        if (_element != null) {
            _element.SetPosition(row, col);

            // The weights copied in OnStart are reused when present; otherwise they are recomputed
            // from the target cell.
            if (_targetMinPosWeights != null) {
                _element.MinPosWeight = _targetMinPosWeights;
            } else {
                _element.UpdateMinPosWeight(_targetCell);
            }

            _targetCell.AddElement(_element);

            // Teleported fly mobs had their animation stopped earlier; this shows the still
            // animation on the real view.
            if (_isTeleIn && _element.isFlyMob) {
                _gridView.GetElement(_element).ShowStillAnim(false);
            }
        }
        if (_obstalce != null) {
            _obstalce.SetPosition(row, col);
            _targetCell.obstacle = _obstalce;
        }
        if (_addition != null) {
            _addition.SetPosition(row, col);
            _targetCell.addition = _addition;
            _addition.cellModel = _targetCell;
        }
        if (_dyeRug != null) {
            _dyeRug.SetPosition(row, col);
            _targetCell.dyeRug = _dyeRug;
        }
        if (_roadNodeModel != null) {
            _roadNodeModel.SetPosition(row, col);
            _targetCell.roadNodeModel = _roadNodeModel;
        }
        if (_jamView != null) {
            _gridView.AddJamView(_targetCell, _jamView);
            _jamView.model = _targetCell;
            _targetCell.hasJam = true;
        }
        _targetCell.ResetCellReceiveModeOnStable();
        // Fakes are returned to the object pool only now, after the real views have arrived.
        if (_fakeViewsTransform != null) {
            for (int i = 0; i < _fakeViewsTransform.Count; i++) {
                ObjectPool.PoolDestroy(_fakeViewsTransform[i].gameObject, 0);
            }
        }
        if (_targetCell.addition != null && _targetCell.addition.isHoney) {
            LevelController.Current.currGridView.GetAddition(_targetCell.addition).UpdateView();
        }
    }

    private void CheckThenHandleFlyMob(Element flyMob) {
        flyMob.StopAnim();
    }

    private void AddFakeItem(Transform t, Transform holder) {
        TransformUtil.AddChild(holder, t);
        _fakeViewsTransform.Add(t);
    }

    /// <summary>
    /// For each transform this moves it to the conveyor holder's world position, keeps the old
    /// local x and y, and takes the local z found there plus 0.05, so only depth changes.
    /// </summary>
    private void TemporarilyChangeZ(List<Transform> tList) {
        var belowHolder = _gridView.GetHolder(BelowGridBorderType.Conveyors, 0);
        for (int i = 0; i < tList.Count; i++)
        {
            var tran = tList[i];
            Vector3 pos = tran.localPosition;
            tran.position = belowHolder.position;
            //have to avoid some mask error
            float newZ = tran.localPosition.z + 0.05f;
            tran.localPosition = new Vector3(pos.x, pos.y, newZ);
        }
    }
}

/// <summary>
/// Builds move infos for every cell of every active belt and starts them together. Each frame it
/// updates the unfinished ones, and it finishes once all have arrived and a minimum wait has
/// passed.
/// </summary>
public class ConveyorMoveCmd : BaseCommand {
    public static readonly float CONVEYOR_MOVE_START_DELAY = 0.5f;

    private Grid _gridView;
    private List<ConveyorMoveInfo> _moveInfos;
    private int _unfinishedConvey;

    private float conveyWaitTime;
    /// <summary>
    /// Pairs each cell with the next one on its belt, wrapping the last to the first: a three-cell
    /// belt yields 0→1, 1→2, 2→0. This order makes the wrap-around pair see an already emptied
    /// target in OnStart.
    /// </summary>
    public ConveyorMoveCmd(List<ConveyorBelt> activeBelts) {
        _gridView = LevelController.Current.currGridView;
        _moveInfos = new List<ConveyorMoveInfo>();
        //activeBelts all convey cells
        for (int belt = 0; belt < activeBelts.Count; belt++) {
            var beltCell = activeBelts[belt];
            var list = beltCell.conveyorCells;
            var count = list.Count;
            for (int i = 0; i < count; i++) {
                var fromCell = list[i];
                var toCell = list[(i + 1) % count];
                _moveInfos.Add(new ConveyorMoveInfo(fromCell, toCell, _gridView));
            }
        }
        // Count of infos still moving; Start decrements it for empty sources and Update on each
        // arrival.
        _unfinishedConvey = _moveInfos.Count;

        // Minimum duration of 1/6 second, the time one cell takes at the 6 units per second
        // MoveViews uses.
        conveyWaitTime = 0.16666667f;
    }

    public override ElementColor GetColor(int idx) { return ElementColor.None; }

    public override int GetElimCount() { return 0; }

    public override void Start() {
        
        for (int i = 0; i < _moveInfos.Count; i++) {
            if (_moveInfos[i].OnStart()) {
                _unfinishedConvey--;
            }
        }
        SoundManager.Instance.ConveyorMove();
    }

    public override void Update(float deltaTime) {
        conveyWaitTime -= deltaTime;
        // The done check comes before moving, so Done runs on the frame after the last arrival,
        // and never before the wait has elapsed.
        if (_unfinishedConvey <= 0 && conveyWaitTime < 0) {
            Done();
            return;
        }

        for (int i = 0; i < _moveInfos.Count; i++) {
            if (_moveInfos[i].Finished) continue;
            if (_moveInfos[i].OnUpdate(deltaTime)) {
                _unfinishedConvey--;
            }
        }
    }

    /// <summary>
    /// All infos re-attach their models here, only after every view has finished moving.
    /// </summary>
    protected override void Done() {
        for (int i = 0; i < _moveInfos.Count; i++)
        {
            _moveInfos[i].OnDone();
        }
        base.Done();
    }
}
