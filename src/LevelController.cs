/*
 * Runs one match-three level scene, from loading its config to handling its end. Awake builds the
 * LevelModel from the config and a seed, initialises the Engine with it, and creates one Grid view
 * per grid model along with the background, customers and top-bar target slots. Start wires the
 * tutorial objects and the opening effects. Touch callbacks on the TouchSimulator turn taps and
 * drags into an active/passive cell pair. DoSwap animates that pair and hands it to the Engine,
 * and OnSwapDone then either spends a move or plays the swap back. The Engine's StateChangeEvent
 * reaches OnEngineStateChange, which at each round end picks win handling, a shuffle, the
 * add-moves box or the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Spine.Unity;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Other components reach the live instance through the static Current, which Awake sets and
/// OnDestroy clears. View lookups go through currGridView, which indexes _grids by the id of the
/// level's current grid. The grids must therefore be built (InitBoard, called from Awake) before
/// any touch, hint or camera handler runs.
/// </summary>
public class LevelController : MonoBehaviour {

	//一个level只充许同时只有一个
    private static LevelController current;

    public Transform bgHolder;
    public Transform board;          //棋盘Euqipment
    public GridMask gridMask;
    public GridBorder gridBorder;
    public Transform gridsHolder;    //Root/Level/Grids
    public GridCamera gridCamera;
    public LevelTopBar topBar;
	public LevelBottomBar bottomBar;
    public AlternateFlyMobPlatform alternateFlyMobPlatform;
    public Transform freeGiftPos;
    public LevelGiftBoxView giftBoxView;

    /// <summary>
    /// Taken from the main camera in Awake. Its design height, camera size and pixels-per-unit give
    /// _uiYOffset.
    /// </summary>
    private QuabeRex.CameraAdapter _cameraAdapter;
    private GameObject freeGiftBox;

    /// <summary>
    /// Design height minus the camera height in pixels (cameraSize.height × pixelsPerUnit). It is
    /// added to the Y of every top-bar require slot so the slots follow the real screen. Example: a
    /// design height of 1136 and a camera 10 units tall at 100 pixels per unit give 136.
    /// </summary>
    private float _uiYOffset;
    private Engine _engine;
    private LevelConfig _conf;
    private LevelModel _level;
    /// <summary>
    /// Grid views keyed by GridModel.id, filled once by InitGrids. currGridView and GetGridViewById
    /// use the indexer, so an id without a view throws instead of returning null.
    /// </summary>
    private Dictionary<int, Grid> _grids;

    // visuals
    private CustomersManager _customerManager;
    /// <summary>
    /// Created here and passed by reference to CustomersManager in InitLevelRequires before any
    /// customer is added. The fox or mixed-customer setup fills it afterwards, so the manager sees
    /// the same list.
    /// </summary>
    private List<CartoonCustomerView> _mixedCartoonCustomers = new List<CartoonCustomerView>();
    public Transform bottomPos;
    public Transform windowsBarCenterPos;
    /// <summary>
    /// Set false in Start and true at the end of DoStart. IsOperableBasically, Update and
    /// OnApplicationPause all need it, so the board ignores input until the opening has finished.
    /// </summary>
    private bool _isStartDone;
    /// <summary>
    /// Makes the pre-level luck wheel box show at most once per level, even though the round-end
    /// branch that checks it runs many times.
    /// </summary>
    private bool hasShownLuckWheelBeforeLevelBox = false;

    // swapping
    private SwapablePair _swapHintPair;
    /// <summary>
    /// Parallel to _swapHintElems: entry i is the obstacle on the cell of element i, or null.
    /// HideSwapHintAim walks both lists by the same index.
    /// </summary>
    private List<Obstacle> _swapHintObstacleViews = new List<Obstacle>();
    private List<Element> _swapHintElems = new List<Element>();
    /// <summary>
    /// Handle for the CheckSwapHint loop, kept so StopSwapHint can stop that exact coroutine before
    /// a new one starts.
    /// </summary>
    private IEnumerator _swapHintCoroutine;
    private MusicCustomerView _musicCustomer;
    private CollectionCustomerView _collectionCustomer;
    private WalkCustomerView _walkCustomer;
    private JamCustomerView _jamCustomer;

    private LevelModeInfo _modeInfo;

    private GameObject _selectAnim;

    /// <summary>
    /// The first selected cell and its neighbour. Both must be non-null when DoSwap runs. They are
    /// set to null once a swap commits, plays back, or is blocked.
    /// </summary>
    private CellModel _swapActiveCell;
    private CellModel _swapPassiveCell;
    /// <summary>
    /// Result of Engine.TrySwapping for the current pair. Null means the swap forms no match, so
    /// OnSwapDone plays it back instead of committing it.
    /// </summary>
    private SwapablePair _currPair;
    /// <summary>
    /// True from DoSwap until OnSwapDone finishes committing or reversing. isMoveAble reads it, so
    /// no second swap can start while pieces are sliding.
    /// </summary>
    private bool _isSwapping;
    private Vector2 _swapDirection;

    /// <summary>
    /// Set by OnLevelSucceed. isMoveAble, Update and OnApplicationPause check it, so input and the
    /// quit box stay blocked from then on.
    /// </summary>
    public bool isWinAnimPlaying = false;
    /// <summary>
    /// Non-null while a shuffle animation runs (set by DoShuffle, cleared by OnShuffleFinished).
    /// isMoveAble treats that time as not operable.
    /// </summary>
    private ShuffleCmd _shuffleCmd = null;
    /// <summary>
    /// Set at the end of OnLevelSucceed. Later round ends then go to the leftover-bomb and
    /// congratulation branch instead of calling OnLevelSucceed again.
    /// </summary>
    public bool isWinningPlayed = false;

    private GameObject _comboAnim;

    private bool _isShowTutor = false;
    /// <summary>
    /// OnLongPressed does nothing while this is above zero. Code outside this class raises and
    /// lowers it through TutorReferenceCount.
    /// </summary>
    private int _tutorReferenceCount = 0;

    private int _buyAddFiveCount = 0;

    /// <summary>
    /// Stores an absolute Time.time deadline, not a duration. The jammingTimeDelay setter explains
    /// how it is set.
    /// </summary>
    private float _jammingTimeDelay = 0f;

    public LevelLog levelLog;

    /// <summary>
    /// Element view enlarged by a long press. OnTouchMoved and OnTouchEnded restore it from the two
    /// saved values below and then set it to null.
    /// </summary>
    private Element _enlargedElement;
    private Vector3 _enlargedElementOrigScale = new Vector3(1, 1, 1);
    private Vector3 _enlargedElementOrigPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// Amount subtracted from the enlarged element's local z so the enlarged piece is moved out of
    /// the board's own depth.
    /// </summary>
    private float _enlargeOffZ = 2f;
    
    /// <summary>
    /// Depth step between layers inside a grid. InitGridViewInfo computes it from the mask and
    /// border z values. GetGridZ and UpView multiply it.
    /// </summary>
    private float _gridHolderZInterval = 1f;

    private const string TUTOR_LEVEL_NAME = "level";
    public GridRange activeRangeBeforeCameraMove;
    /// <summary>
    /// World-space rectangle of the visible board area, rebuilt by RefreshActiveRange and drawn by
    /// OnDrawGizmos in the editor.
    /// </summary>
    public Rect visibilityRange = new Rect(Vector2.zero, Vector2.zero);

	/// <summary>
	/// Static, so it outlives the scene. Start and OnDestroy reset it to zero.
	/// </summary>
	public static int _inLvTutorIndex = 0;
	public static int _inLvActivityTutorIndex = 0;

    #region Control Interface

    //Observer properties
    public static LevelController Current
    {
        get
        {
            return current;
        }
    }

    public static DiffController diffCtrler
    {
        get
        {
            return _diffCtrler;
        }
    }

    private LevelLaunchSource _levelLaunchSource = LevelLaunchSource.Normal;
    public LevelLaunchSource levelLaunchSource {
        get {
            return _levelLaunchSource;
        }
    }

    public LevelConfig conf
    {
        get
        {
            return _conf;
        }
    }

    public LevelModel level
    {
        get
        {
            return _level;
        }
    }

    public Grid currGridView
    {
        get
        {
            // Throws while _level is still null (before InitLevelData) or when the current grid
            // has no view, so it must only be used after Awake has finished.
            return _grids[level.currentGrid.id];
        }
    }

    private float _boardScale = 1.0f;
    public float boardScale {
        get {
            return _boardScale;
        }
    }

    public QuabeRex.CameraAdapter cameraAdapter
    {
        get
        {
            return _cameraAdapter;
        }
    }

    public float uiYOffset
    {
        get
        {
            return _uiYOffset;
        }
    }

    public LevelModeInfo mode
    {
        get
        {
            return _modeInfo;
        }
    }

    public CustomersManager customerManager
    {
        get
        {
            return _customerManager;
        }
    }

    //for tutor
    public bool IsShowTutor
    {
        get
        {
            return _isShowTutor;
        }
        set
        {
            _isShowTutor = value;
        }
    }

    public int TutorReferenceCount
    {
        get
        {
            return _tutorReferenceCount;
        }
        set
        {
            _tutorReferenceCount = value;
        }
    }

    public int BuyAddFiveCount
    {
        get
        {
            return _buyAddFiveCount;
        }
        set
        {
            _buyAddFiveCount = value;
        }
    }

    public float jammingTimeDelay
    {
        get
        {
            return _jammingTimeDelay;
        }
        set
        {
            // The setter takes a duration and stores Time.time plus that duration, but it never
            // moves an existing deadline earlier. Example: at Time.time 10 with 11.2 stored,
            // setting 0.3 keeps max(10.3, 11.2) = 11.2, while setting 1.433 gives 11.433. The
            // getter returns the stored absolute time, not the value that was set.
            _jammingTimeDelay = Mathf.Max(value + Time.time, _jammingTimeDelay);
        }
    }

    /// <summary>
    /// Passes the view's local z plus count depth steps to SetPositionZ. Swaps and hints use it to
    /// push moving pieces onto a separate layer, and Grid.ResetItemZOrder later puts them back.
    /// </summary>
    public void UpView(Transform view, int count)
    {
        view.SetPositionZ(_gridHolderZInterval * count + view.localPosition.z);
    }

    public float GridZInterval { get { return _gridHolderZInterval / 10000f; } }

    public float GetGridZ(BelowGridBorderType type)
    {
        // Depth of a layer below the grid border: the mask's z plus one interval per enum ordinal.
        // Example: mask at z 0, interval 0.5 and a type with value 3 give 1.5.
        return gridMask.transform.position.z + _gridHolderZInterval * (int)type;
    }

    public float GetGridZ(AboveGridBorderType type)
    {
        return gridBorder.transform.position.z + _gridHolderZInterval * (int)type;
    }

    // 计算Grid内的z层级间隔
    private void InitGridViewInfo()
    {
        float minZ = gridMask.transform.position.z;
        float maxZ = gridBorder.transform.position.z;
        _gridHolderZInterval = (maxZ - minZ) / Enum.GetValues(typeof(BelowGridBorderType)).Length;
    }

    /// <summary>
    /// Clears isDelayShowing, which the win branch of OnEngineStateChange sets while leftover bombs
    /// go off or the win window is pending. This lets isMoveAble pass again.
    /// </summary>
    public void BackToControl()
    {
        isDelayShowing = false;
    }

    #endregion

    #region Unity Methods

    // Use this for initialization
    void Awake ()
    {
        // Assigned first so that views and helpers created during the rest of Awake can already
        // reach this instance through Current.
        current = this;
        _cameraAdapter = Camera.main.GetComponent<QuabeRex.CameraAdapter>();
        _uiYOffset = _cameraAdapter.designHeight - _cameraAdapter.cameraSize.height * _cameraAdapter.pixelsPerUnit;
        PopupPanelManager.Current.Reset();
        // reset tutor index to zero .
        TutorManager.CurrentSceneTutor = 0;
        if (Singleton<TutorManager>.Instance != null)
        {
            Singleton<TutorManager>.Instance.InTutor = false;
        }

        InitGridViewInfo();
        InitLevelData();
        InitEngine();
        InitLevelView();
        gridCamera.Init(level.currentGrid.cameraRowCount, level.currentGrid.cameraColCount, boardScale);
        gridMask.Init();
        bottomBar.Init();
        // Keeps _isDelayDone false for the first half second, so IsOperableBasically rejects
        // touches while the scene settles.
        BlockBackBtn(0.5f);
        InitItween();
        // Each of these bindings has a matching unbind in OnDestroy, so a destroyed controller no
        // longer receives model updates.
        ModelBinder.BindProp(ModelPropKey.LevelMoves.ToString(), OnMoveChanged);
        ModelBinder.BindProp(ModelPropKey.LevelWeeksTargets.ToString(), OnLevelWeeksTargetChanged);
        ModelBinder.BindProp(ModelPropKey.OnGridCameraMove.ToString(), OnGridCameraMove);
        EventManager.RegisterEvent<PropsType>(TTEvent.OnUseProp.ToString(), OnUseProp);
        Tracker.Instance.TrackLevelStart(_levelLaunchSource);

        //刷新启动道具
        Singleton<GameManager>.Instance.User.luckWheelModelData.ReSetLevelData();
    }

    // Use this for initialization
    void Start () {

        LoadingTips.Instance.Hide();
        _inLvTutorIndex = 0;
        
        _engine.grid = _level.currentGrid;
        GridCamera.current.LookAtGridInitPoint();
        // Must come after LookAtGridInitPoint because the active range is taken from the camera
        // viewport.
        RefreshActiveRange();
        InitAlternateFlyMobs();
        InitRequirePreview();
        // Runs after InitLevelRequires in Awake. For collection levels that step has already
        // rebuilt _level.targets, and the mode is derived from the rebuilt list.
        InitLevelMode();

        _engine.InitFishTargetFinders();

        TutorObj _tutor = new TutorObj(TUTOR_LEVEL_NAME);
        Singleton<TutorManager>.Instance.Register(TUTOR_LEVEL_NAME, _tutor);
        GameObject moveGo = LevelTopBar.Current.GetMoveTextObj();
        GameObject targetGo = LevelTopBar.Current.GetTargetObj();
        GameObject targetGo1 = LevelTopBar.Current.GetTargetObjFirst();
        GameObject propSpoon = LevelBottomBar.Current.GetItem(PropsType.Spoon);
        GameObject propCross = LevelBottomBar.Current.GetItem(PropsType.Cross);
        GameObject propColor = LevelBottomBar.Current.GetItem(PropsType.ColorBomb);
	    
        Transform redGreenPower=LevelBottomBar.Current.redGreenPower.transform.Find("RedGreenPower/CircleBg");

        
        
        _tutor.AddObject("move", moveGo);
        _tutor.AddObject("target", targetGo);
        _tutor.AddObject("target1", targetGo1);
        _tutor.AddObject("propSpoon", propSpoon);
        _tutor.AddObject("propCross", propCross);
        _tutor.AddObject("propColor", propColor);

        _tutor.AddObject("redGreenPower", redGreenPower.gameObject);

        // Input stays blocked until DoStart sets this to true after the opening window has gone.
        _isStartDone = false;

        GamePlayTracker.Instance.StartTrackGamePlay();

        StartCoroutine(DelayShowInterstitialAd());
        
        // 道具
        InitStartProps();
        
        // 更新每关监狱奖励数据
        Singleton<GameManager>.Instance.User.levelAwardDiamonds = 0;
    }

    /// <summary>
    /// When the Weeks prop is used, the selection arrow is hidden so it does not stay on a cell the
    /// prop is about to change.
    /// </summary>
    private void OnUseProp(PropsType type) {
        // 如果是提示道具，关掉箭头
        if (type == PropsType.Weeks) {
            _selectAnim.SetActive(false);
        }
    }

    /// <summary>
    /// Waits the configured in-level delay, then raises OnAdShow only if the in-level interstitial
    /// slot is open in the ad config.
    /// </summary>
    private IEnumerator DelayShowInterstitialAd()
    {
        yield return new WaitForSeconds(CommonConfig.interstitialAdInLevelTime);
        AdConfig config = Singleton<AdManager>.Instance.GetAdConfig(AdSlot.interstitialInLevel);
        if (config.Open)
        {
            EventManager.ExecuteEvent<AdEntry>(TTEvent.OnAdShow.ToString(), AdEntry.interstitialAd_InLevel);
        }
    }

    /// <summary>
    /// Starts play after the opening. It registers the camera handlers, and if the current grid has
    /// a begin sequence with more than one camera point, it plays every point after the first and
    /// defers DoStart until that move completes. The first point is skipped by
    /// LookAtSequenceExceptFirst, so a one-point sequence leaves nothing to play and DoStart runs
    /// at once.
    /// </summary>
    public void LevelDoStart()
    {
        RegistCameraMove();
        if (_level.currentGrid.cameraSequenceLevelBegin != null && _level.currentGrid.cameraSequenceLevelBegin.Length > 1)
        {
            GridCamera.current.LookAtSequenceExceptFirst(_level.currentGrid.cameraSequenceLevelBegin);
            // The camera handlers registered just above also fire during this move. This extra
            // handler removes itself on completion so later moves do not restart the level.
            GridCamera.current.MoveCompleteEvent += DoStartAfterCameraSequenceOver;
        }
        else
        {
            StartCoroutine(DoStart());
        }
    }

    public void OnTutorFinished(bool startGuide)
    {
        Debug.Log("TutorFinished playStartGuide:" + startGuide);
        if (startGuide)
        {
            StartGuideActions();
        }
    }

    public void GrandMaHappy()
    {
        if (_walkCustomer != null)
        {
            _walkCustomer.OnRoadCleaned();
        }
        else
        {
            Debug.LogError("GrandMa is null");
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Each call adds another subscription to the camera events. LevelDoStart is the caller that
    /// does this once per level.
    /// </summary>
    public void RegistCameraMove()
    {
        GridCamera.current.MoveStartEvent += OnCameraMoveBegin;
        GridCamera.current.MovingEvent += OnCameraMove;
        GridCamera.current.MoveCompleteEvent += OnCameraMoveDone;
    }

    /// <summary>
    /// Marks the round as having moved the camera and saves the active range for
    /// DeleteBubbleMoveOutScreen. It masks every piece so nothing draws outside the board window
    /// while sliding, hides the nozzles, and stops hints that would point at cells about to leave
    /// the view.
    /// </summary>
    void OnCameraMoveBegin(Vector3 position)
    {
        _engine.round.isCameraMoved = true;
        activeRangeBeforeCameraMove = _level.currentGrid.activeRange;
        MaskUnMaskedItems();
        HideAllNozzles();
        StopGuideActions();
    }

    /// <summary>
    /// Recomputes the active range on every step of the move, so visibilityRange follows the
    /// camera.
    /// </summary>
    void OnCameraMove(Vector3 position)
    {
        RefreshActiveRange();
    }

    /// <summary>
    /// The range is refreshed first because unmasking, bubble removal, conveyor refresh and nozzle
    /// display all read the new active range or viewport. Hints restart last, once the board shows
    /// the new area.
    /// </summary>
    void OnCameraMoveDone(Vector3 position)
    {
        RefreshActiveRange();
        UnMaskItemsMaskedWhenCameraMoveDone();
        DeleteBubbleMoveOutScreen();
        level.currentGrid.RefreshConveyorBelts();
        ShowActiveNozzles();
        StartGuideActions();
    }

    /// <summary>
    /// Builds a GridRange from the viewport start and the end−start differences, intersects it with
    /// the grid's full range, and stores the result as activeRange. visibilityRange covers the same
    /// area in board units: it reaches one cell further left and down, extends the bottom by 2
    /// units, and shrinks each side by eps. Example: an intersection at minCol 0, minRow 0 with 8×8
    /// spans at boardScale 1 gives x ≈ -1, y ≈ -3 and width and height ≈ 9.
    /// </summary>
    void RefreshActiveRange()
    {
        GridPosition start = GridCamera.current.viewport.start;
        GridPosition end = GridCamera.current.viewport.end;
        GridRange viewGridRange = new GridRange(start.row, start.col, end.row - start.row, end.col - start.col);
        GridRange currGridRange = Current.level.currentGrid.range;
        GridRange intersection = currGridRange .intersection(viewGridRange);
        _level.currentGrid.activeRange = intersection;

        const float borderBottom = -2f;

        float eps = 0.00001f;

        visibilityRange = new Rect(
            (intersection.minCol - 1) * boardScale + eps, 
            (intersection.minRow - 1) * boardScale + borderBottom + eps,
            (intersection.colSpan + 1) * boardScale - eps * 2, 
            (intersection.rowSpan + 1) * boardScale - eps * 2);
    }

    /// <summary>
    /// After the opening camera sequence has finished, removes Bubble obstacles from cells that
    /// were active before the move and are inactive now. Each one has its hp set to 0, is removed
    /// from its cell model, and has its view destroyed. Nothing happens during the begin sequence
    /// or when the range did not change.
    /// </summary>
    private void DeleteBubbleMoveOutScreen()
    {
        if (gridCamera.isLevelBeginSequenceOver == false)
        {
            return;
        }
        if (activeRangeBeforeCameraMove == level.currentGrid.activeRange)
        {
            return;
        }

        for (int i = activeRangeBeforeCameraMove.minRow; i <= activeRangeBeforeCameraMove.maxRow; i++)
        {
            for (int j = activeRangeBeforeCameraMove.minCol; j <= activeRangeBeforeCameraMove.maxCol; j++)
            {
                if (level.currentGrid.IsActiveCell(i, j) == false)
                {
                    CellModel cellModel = level.currentGrid.GetCellAt(i, j);
                    if (cellModel != null && cellModel.HasObstacle())
                    {
                        if (cellModel.obstacle.type == ObstacleType.Bubble)
                        {
                            ObstacleModel obstacleModel = cellModel.obstacle;
                            obstacleModel.hp = 0;
                            cellModel.RemoveObstacle();

                            // Destroy grid View
                            Obstacle ob = currGridView.GetObstacle(obstacleModel);
                            currGridView.DestroyItem(ob);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flags every element (except those with IsGridUnMasked) and every obstacle on the current
    /// grid as grid-masked. It also masks the OutElements and DyeRug holders of all grids, so
    /// pieces stay hidden outside the mask while the camera slides.
    /// UnMaskItemsMaskedWhenCameraMoveDone undoes this per cell once the move ends.
    /// </summary>
    private void MaskUnMaskedItems()
    {
        List<List<CellModel>> cells = level.currentGrid.cells;
        for (int i = 0; i < cells.Count; i++) {
            List<CellModel> row  = cells[i];
            for (int j = 0; j < row.Count; j++) {
                CellModel cell  = row[j];
                if (cell != null) 
                {
                    if (cell.element != null && !cell.element.IsGridUnMasked) {
                        
                        Element elementView = currGridView.GetElement(cell.element);
                        //mask for the elements
                        elementView.isGridMasked = true;
                    }
                    
                    if (cell.obstacle != null) {
                        Obstacle obstacleView = currGridView.GetObstacle(cell.obstacle);
                        obstacleView.isGridMasked = true;
                    }
                }
            }
        }

        //mask unused elements
        foreach (KeyValuePair<int, Grid> pair in _grids) {
            Transform holder = pair.Value.GetHolder(AboveGridBorderType.OutElements, 0);
            if (holder != null) {
                gridMask.MaskGameObject(holder.gameObject);
            }

            holder = pair.Value.GetHolder(BelowGridBorderType.DyeRug, 0);
            if (holder != null) {
                gridMask.MaskGameObject(holder.gameObject);
            }
        }
    }

    /// <summary>
    /// Sets each piece's mask flag from the new viewport: a cell in sight is unmasked and a cell
    /// out of sight stays masked. Elements with IsGridUnMasked are not touched. The OutElements
    /// holder is unmasked again, and the DyeRug holder is masked.
    /// </summary>
    private void UnMaskItemsMaskedWhenCameraMoveDone()
    {
        List<List<CellModel>> cells = level.currentGrid.cells;
        for (int i = 0; i < cells.Count; i++) {
            List<CellModel> row  = cells[i];
            for (int j = 0; j < row.Count; j++) {
                CellModel cell  = row[j];
                if (cell != null) 
                {
                    bool isInSight = GridCamera.current.viewport.IsIn(cell.row, cell.col);
                    if (cell.element != null && !cell.element.IsGridUnMasked) {
                        
                        Element elementView = currGridView.GetElement(cell.element);
                        //mask for the elements
                        elementView.isGridMasked = !isInSight;
                    }
                    
                    if (cell.obstacle != null) {
                        Obstacle obstacleView = currGridView.GetObstacle(cell.obstacle);
                        obstacleView.isGridMasked = !isInSight;
                    }
                }
            }
        }

        //mask unused elements
        foreach (KeyValuePair<int, Grid> pair in _grids) {
            Transform holder = pair.Value.GetHolder(AboveGridBorderType.OutElements, 0);
            if (holder != null) {
                gridMask.UnmaskGameObject(holder.gameObject);
            }

            holder = pair.Value.GetHolder(BelowGridBorderType.DyeRug, 0);
            if (holder != null) {
                gridMask.MaskGameObject(holder.gameObject);
            }
        }
    }

    /// <summary>
    /// Editor-only debug drawing: two small yellow spheres at z 0 mark the lower-left and
    /// upper-right corners of visibilityRange.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(new Vector3(visibilityRange.xMin, visibilityRange.yMin, 0), 0.1f);
        Gizmos.DrawSphere(new Vector3(visibilityRange.xMax, visibilityRange.yMax, 0), 0.1f);
    }

    /// <summary>
    /// Removes itself before starting DoStart, so only the move that ends the begin sequence starts
    /// the level.
    /// </summary>
    void DoStartAfterCameraSequenceOver(Vector3 position)
    {
        GridCamera.current.MoveCompleteEvent -= DoStartAfterCameraSequenceOver;
        StartCoroutine(DoStart());
    }

    /// <summary>
    /// Polls once per frame until the Window object under bgHolder is inactive. OpenWindow hides it
    /// after its slide, and InitBasicViews hides it at once on walk levels. It then clears the
    /// engine's stable flag and sets _isStartDone, which lets touches through. The do/while yields
    /// at least one frame even if the window is already hidden.
    /// </summary>
    IEnumerator DoStart()
    {
        var window = this.bgHolder.Find("Window").gameObject;
        do
        {
            yield return null;
        } while (window.activeSelf);

        Engine.Instance.isStable = false;
        _isStartDone = true;

        if (LevelRobot.IsTesting) {
            LevelRobot.Instance.OnLevelStart();
        }
    }

    #endregion

    #region Util Methods
    /// <summary>
    /// Maps a cell position on the current grid to its Element view. The cell is used without a
    /// null check, so row and col must name an existing cell.
    /// </summary>
    public Element GetElementView(int row, int col)
    {
        CellModel cell = currGridView.model.GetCellAt(row, col);
        ElementModel eleM = cell.element;
        Element ele = currGridView.GetElement(eleM);
        return ele;
    }

    public Obstacle GetObstacleView(int row, int col)
    {
        CellModel cell = currGridView.model.GetCellAt(row, col);
        ObstacleModel eleM = cell.obstacle;
        Obstacle obs = currGridView.GetObstacle(eleM);
        return obs;
    }
    
    public Addition GetAdditionView(int row, int col)
    {
        CellModel cell = currGridView.model.GetCellAt(row, col);
        AdditionModel eleM = cell.addition;
        Addition obs = currGridView.GetAddition(eleM);
        return obs;
    }
    
    public JamView GetJamView(int row, int col)
    {
        CellModel cell = currGridView.model.GetCellAt(row, col);
        JamView jam = currGridView.GetJamView(cell);
        return jam;
    }

    #endregion

    #region Init
    
    private void InitItween()
    {
        Guid.NewGuid().ToString();
        var mappings = EventParamMappings.mappings;
        mappings.Equals(null);
    }


    /// <summary>
    /// Rebuilt from the targets each time it runs. TargetCompeleteInRange and the round-end logic
    /// read the modes it holds.
    /// </summary>
    private void InitLevelMode()
    {
        _modeInfo = new LevelModeInfo();
        DetermineLevelModeByTargets(_level.targets);

        Debug.Log(_modeInfo);
    }

    /// <summary>
    /// Adds one mode per target. Jam targets give SprawlJam and Collection targets give
    /// FindCollections. Element targets with subtype 6, 111, 13 or 113 give ExitMusicNote,
    /// ReachLollipop, Weeks or Rabbit. Every other target, including other element subtypes and
    /// other item types, gives CollectItems. A level with mixed targets therefore holds several
    /// modes.
    /// </summary>
    private void DetermineLevelModeByTargets(List<TargetModel> targets)
    {
        for (int i = 0; i < targets.Count; i++)
        {
            TargetModel curModel = targets[i];
            if (curModel.type == ItemType.Jam)
            {
                _modeInfo.AddType(LevelModeType.SprawlJam);
                continue;
            }
            if (curModel.type == ItemType.Collection)
            {
                _modeInfo.AddType(LevelModeType.FindCollections);
                continue;
            }
            if (curModel.type == ItemType.Element)
            {
                if (curModel.subType == 6)
                {
                    _modeInfo.AddType(LevelModeType.ExitMusicNote);
                    continue;
                }
                if (curModel.subType == 111)
                {
                    _modeInfo.AddType(LevelModeType.ReachLollipop);
                    continue;
                }
                if (curModel.subType == 13)
                {
                    _modeInfo.AddType(LevelModeType.Weeks);
                    continue;
                }
                if (curModel.subType == 113)
                {
                    _modeInfo.AddType(LevelModeType.Rabbit);
                    continue;
                }
            }
            _modeInfo.AddType(LevelModeType.CollectItems);
        }
    }
    
    private void InitRequirePreview()
    {
        PopupPanelManager.Current.ShowLevelRequirePreviewBox();
        StartCoroutine(ShowFairyEnterEffect());
    }
    
    /// <summary>
    /// Undoes the Awake bindings and clears current, so the static StopHint and other Current users
    /// see null once the scene is gone.
    /// </summary>
    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.LevelMoves.ToString(), OnMoveChanged);
        ModelBinder.UnbindProp(ModelPropKey.LevelWeeksTargets.ToString(), OnLevelWeeksTargetChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnGridCameraMove.ToString(), OnGridCameraMove);
        EventManager.UnregisterEvent<PropsType>(TTEvent.OnUseProp.ToString(), OnUseProp);
        _level.OnDestroy();
        current = null;
        _inLvTutorIndex = 0;
    }

    public Grid GetGridViewById(int id) {
        return _grids[id];
    }

    /// <summary>
    /// For each collection in cleanCollections, adds rows × cols × Toy to the score, tells the
    /// engine, starts the fly-away animation, and removes the collection from the grid's
    /// _collections. Example: a 2×3 toy adds 6 × Toy points.
    /// </summary>
    public void PlayCleanCollection()
    {
        List<CollectionModel> collections = level.currentGrid.cleanCollections;
        if (collections.Count > 0) {
            for(int i = 0; i < collections.Count; i++) {
                CollectionModel col = collections[i];
                int sumScore = col.rowSpan * col.colSpan;
                Engine.Instance.AddScore(sumScore * CommonConfig.Toy);
                Engine.Instance.OnCleanCollectionModel(col);
                PlayCollectionAnim(collections[i]);
                level.currentGrid._collections.Remove(collections[i]);
            }
        }
    }

    /// <summary>
    /// Shows the score at the collection's centre: row + (rows−1)/2 and col + (cols−1)/2, so a 2×2
    /// toy at (3,4) centres at (3.5, 4.5). The highlight value passed is the smallest of 6, rows
    /// and cols. The view is then moved under the UI effects holder on the EffectAboveUI layer and
    /// unmasked so it draws over the UI. A flying-target particle is spawned at its spot, both
    /// shake, and then both fly to the top-bar slot of the matching target.
    /// </summary>
    public void PlayCollectionAnim(CollectionModel curColModel)
    {
        if (curColModel == null)
        {
            return;
        }

        int rn = curColModel.rowSpan;
        int cn = curColModel.colSpan;

        float po_x = curColModel.row + (rn - 1f) / 2;
        float po_y = curColModel.col + (cn - 1f) / 2;
        int ndScore = rn * cn * CommonConfig.Toy;
        int highScore = Mathf.Min(new int[] { 6, rn, cn });

        /******************************
         * eliminate score
         * ****************************/
        EffectController.Current.ShowElimScore(po_x, po_y, ndScore, ElementColor.None, highScore);

        //播放玩具特效
        //color factory anim
        Collection collectionView = currGridView.GetCollection(curColModel);
        if (collectionView == null)
        {
            Debug.LogWarning("LevelController::PlayCollectionAnim: collection shouldn't be null");
            return;
        }

        SpriteRenderer spriteRender = collectionView.GetComponent<SpriteRenderer>();
        if (spriteRender != null)
        {
            spriteRender.sortingLayerName = "EffectAboveUI";
        }

        gridMask.UnmaskGameObject(collectionView.gameObject);

        Collection ToyView = collectionView;
        EffectController.Current.uiEffectsHolder.AddChild(ToyView.transform, true);
        ToyView.transform.SetPositionZ(0, true);

        GameObject flyingTar = AssetUtility.InstantiatePrefab("Effects/Particle/target/target_flying");
        flyingTar.transform.SetParent(ToyView.transform.parent);
        flyingTar.transform.localPosition = ToyView.transform.localPosition;

        float startIdleDelay = 0.1f;
        float shakeDuration = 0.4f;
        float shakeDuration2 = 0.2f;
        float originalScale = ToyView.transform.localScale.x;
        int defaultAngle = 0;
        if (curColModel.type == CollectionType.ToyDuck)//配合动画资源计算
        {
            defaultAngle = -90;
        }
        // Six rotate-and-scale steps relative to the original scale: angles 100, 75, 95, 80, 90,
        // 85 (plus the duck offset) and scales 1.8, 1.0, 1.5, 1.15, 1.4, 1.2. The first step lasts
        // 0.4 s and the rest 0.2 s each, so with the 0.1 s idle the toy flies off after 1.5 s.
        MTSpawn action1 = CreateCollectionShake(100 + defaultAngle, shakeDuration, 1.8f * originalScale);
        MTSpawn action2 = CreateCollectionShake(75 + defaultAngle, shakeDuration2, 1.0f * originalScale);
        MTSpawn action3 = CreateCollectionShake(95 + defaultAngle, shakeDuration2, 1.5f * originalScale);
        MTSpawn action4 = CreateCollectionShake(80 + defaultAngle, shakeDuration2, 1.15f * originalScale);
        MTSpawn action5 = CreateCollectionShake(90 + defaultAngle, shakeDuration2, 1.4f * originalScale);
        MTSpawn action6 = CreateCollectionShake(85 + defaultAngle, shakeDuration2, 1.2f * originalScale);
        List<TargetModel> targets = _level.targets;
        int curIndex = 0;
        // Finds the index of the target whose Collection subtype equals this collection's type. If
        // several match, the last one wins; with no match it stays 0. The index picks the top-bar
        // slot to fly to.
        for (int i = 0; i < targets.Count; ++i)
        {
            TargetModel model = targets[i];
            if (model.type == ItemType.Collection && model.subType == (int)curColModel.type)
            {
                curIndex = i;
            }
        }

        MTSequence sequenceAction = new MTSequence(new MTFiniteTimeAction[]
        {
            new MTDelayTime(startIdleDelay), action1, action2, action3, action4, action5, action6
        });

        collectionView.RunActions(
            sequenceAction,
            new MTCallFunc(() =>
            {
				Debug.Log ("[CollectionFlyToTargetByAnimCurve] curIndex : " + curIndex);
                EffectController.Current.CollectionFlyToTargetByAnimCurve(collectionView.gameObject, curIndex, true);
                EffectController.Current.CollectionFlyToTargetByAnimCurve(flyingTar, curIndex);
            })
            );

        //播放玩具音效
        SoundManager.Instance.CollectToy();
    }

    /// <summary>
    /// Runs a z-axis rotation to the angle and a uniform scale at the same time over the given
    /// duration.
    /// </summary>
    MTSpawn CreateCollectionShake(int angle, float duration, float scale)
    {
        MTRotateTo action0 = new MTRotateTo(duration, Vector3.forward * angle);
        MTScaleTo action1 = new MTScaleTo(duration, scale);
        MTSpawn action5 = new MTSpawn(action0, action1);
        return action5;
    }

    /// <summary>
    /// Chooses the config and seed. In editor test mode both come from LevelEditorController.
    /// Otherwise the config comes from GameConfig by the current level id, and the seed from the
    /// DiffController. If the config lookup fails, the component is disabled and the method returns
    /// before _level is built.
    /// </summary>
    private void InitLevelData()
    {
        EventManager.ExecuteEvent(TTEvent.OnLevelStart.ToString());
        _levelLaunchSource = Singleton<GameManager>.Instance.levelPlaySource;
        UserModel user = Singleton<GameManager>.Instance.User;
        int seed = 0;

        {
            //1.设置level
            int levelId = Singleton<GameManager>.Instance.currLevel;
            if (LevelEditor.LevelEditorController.testLevelConf != null)
            {
                // in editor
                _conf = LevelEditor.LevelEditorController.testLevelConf;
                seed = LevelEditor.LevelEditorController.testLevelSeed;
            }
            else
            {
                _conf = Singleton<GameConfig>.Instance.GetLevel(levelId);
                if (_conf == null)
                {
                    Debug.LogErrorFormat("LevelController::InitLevelData: Init level<{0}> failed. The level config is not exist. Please launch game from the <Launcher> scene.", new object[] { levelId });
                    enabled = false;
                    return;
                }
                int currFailedCount = 0;
                if (_levelLaunchSource == LevelLaunchSource.Normal) {
                    // The value passed to GetLevelSeed is the level's PlayCountTotal for Normal
                    // launches and 0 for every other source.
                    currFailedCount = user.GetLevelStatus(levelId).PlayCountTotal();
                }

                seed = _diffCtrler.GetLevelSeed(levelId, currFailedCount, _conf.DiffConf);
            }
          
            _level = new LevelModel(_conf, seed);
        }
        
        {
            int highestScore = 0;
            int currPlayCount = 0;
            if (_levelLaunchSource == LevelLaunchSource.Normal) {
                LevelStatus levelStatus = user.GetLevelStatus(Singleton<GameManager>.Instance.currLevel);
                // This increment runs after the seed was taken above, so the seed is based on the
                // count before this attempt.
                levelStatus.PlayCountVariation++;
                highestScore = levelStatus.Score;
                currPlayCount = levelStatus.PlayCountTotal();
            }
            // Builds the LevelLog for this attempt. Best score and play count come only from
            // Normal launches and stay 0 otherwise. Circus and Halloween also copy their activity
            // and group ids. The log is published as GameManager.lastLevelLog so other screens
            // read the same object.
            user.AddTodayPlayCount();
            user.freeGiftDataStatus.InitLevelFreeGift();
            levelLog = new LevelLog();
            levelLog.source = Singleton<GameManager>.Instance.levelPlaySource;
            levelLog.level = Singleton<GameManager>.Instance.currLevel;
            levelLog.lastScore = highestScore;
            levelLog.seed = seed;
            levelLog.playCount = currPlayCount;
            // Both start at the level's move count. OnMoveChanged keeps currMoves in step from
            // then on.
            levelLog.initMoves = levelLog.currMoves = _level.moves;
            if (levelLaunchSource == LevelLaunchSource.Circus)
            {
                TastyCircusLevelGroupConfigItem levelGroupConfig = user.TastyCircus.GetCurrentLevelGroupConfigItem();
                if (levelGroupConfig != null)
                {
                    levelLog.activityLevelGroupId = levelGroupConfig.levelGroupId;
                }
                levelLog.activityId = user.TastyCircus.LastOpenedActivityId;
                levelLog.groupIndex = user.TastyCircus.GroupCount;
            }else if(levelLaunchSource == LevelLaunchSource.Halloween)
            {
                HalloweenLevelGroupConfigItem levelGroupConfig = user.Halloween.GetCurrentLevelGroupConfigItem();
                if (levelGroupConfig != null)
                {
                    levelLog.activityLevelGroupId = levelGroupConfig.levelGroupId;
                }
                levelLog.activityId = user.Halloween.LastOpenedActivityId;
                levelLog.groupIndex = user.Halloween.GroupCount;
            }
            Singleton<GameManager>.Instance.lastLevelLog = levelLog;
        }

        // Later Awake steps (InitEngine, InitBoard, gridCamera.Init) read level.currentGrid, so
        // grid 0 must be selected here.
        _level.SetCurrentGrid(0);
        InitDiamondBoxes();
    }

    /// <summary>
    /// Picks a count from diamondBoxPerLevelGet[0] to diamondBoxPerLevelGet[1] inclusive (the int
    /// Random.Range excludes its upper bound, hence the +1). The count is capped at the number of
    /// DiamondBox elements on all grids. That many distinct boxes are drawn by removing each pick
    /// from the candidates, and each gets diamondsCount 1. Example: a range of [1,2] with three
    /// boxes on the board marks one or two of them.
    /// </summary>
    void InitDiamondBoxes()
    {
        int count = UnityEngine.Random.Range(CommonConfig.diamondBoxPerLevelGet[0], CommonConfig.diamondBoxPerLevelGet[1] + 1);
        List<ElementModel> elements = GetElementsByType(ElementType.DiamondBox);
        int limitCount = Mathf.Min(count, elements.Count);
        List<ElementModel> gottenElements = new List<ElementModel>();
        for (int i = 0; i < limitCount; i++)
        {
            int index = UnityEngine.Random.Range(0, elements.Count);
            gottenElements.Add(elements[index]);
            elements.RemoveAt(index);
        }
        for (int i = 0; i < gottenElements.Count; i++)
        {
            gottenElements[i].diamondsCount = 1;
        }
    }

    /// <summary>
    /// Collects element models of the given type from every grid, skipping null grids and null
    /// cells, in grid, row and column order.
    /// </summary>
    List<ElementModel> GetElementsByType(ElementType type)
    {
        List<ElementModel> elements = new List<ElementModel>();
        for (int i = 0; i < level.grids.Count; i++)
        {
            GridModel gridModel = level.grids[i];
            if (gridModel == null)
            {
                continue;
            }

            List<List<CellModel>> cells = gridModel.cells;
            for (int j = 0; j < cells.Count; ++j) {
                List<CellModel> row = cells[j];
                for (int k = 0; k < row.Count; ++k) {
                    CellModel cell = row[k];
                    if (cell != null) {
                        if (cell.HasElement(ElementType.None) && cell.element.type == type)
                        {
                            elements.Add(cell.element);
                        }
                    }
                }
            }
        }
        return elements;
    }

    public List<CellModel> GetAvailiableCellList()
    {
        GridModel curGrid = level.currentGrid;
        return GetCellListByGrid(curGrid);
    }

    /// <summary>
    /// Returns cells for start props. A cell qualifies if it is active, non-null, and holds a
    /// coloured element that is not a bomb, music note, fish, fly mob or MagicMirror piece. Cells
    /// without an obstacle come first in random order, followed by the cells with an obstacle, also
    /// shuffled, so props land on open cells while any are left. A null grid gives an empty list.
    /// </summary>
    List<CellModel> GetCellListByGrid(GridModel curGrid)
    {
        List<CellModel> letIntoTheRoomCell = new List<CellModel>();
        if (curGrid != null)
        {
            List<CellModel> lockCellList = new List<CellModel>();
            List<List<CellModel>> cells = curGrid.cells;
            for (int i = 0; i < cells.Count; ++i) {
                List<CellModel> row = cells[i];
                for (int j = 0; j < row.Count; ++j) {
                    CellModel cell = row[j];
                    if (!this._level.currentGrid.IsActiveCell(i, j))
                    {
                        continue;
                    }
                    if (cell == null)
                    {
                        continue;
                    }
                    if (cell.element == null)
                    {
                        continue;
                    }
                    if (cell.element.color == ElementColor.None)
                    {
                        continue;
                    }
                    if (cell.element.type == ElementType.Bomb || cell.element.type == ElementType.MusicNote || 
                        cell.element.isFish || cell.element.isFlyMob || cell.element.color == ElementColor.MagicMirror)
                    {
                        continue;
                    }
                    if (cell.obstacle == null)
                    {
                        letIntoTheRoomCell.Add(cell);
                    }
                    else
                    {
                        lockCellList.Add(cell);
                    }
                }
            }
            
            letIntoTheRoomCell.RandomShuffle();
            lockCellList.RandomShuffle();
            letIntoTheRoomCell.AddRange(lockCellList);
        }
        return letIntoTheRoomCell;
    }

    /// <summary>
    /// Builds the element that replaces a start-prop cell. ColorBomb gives Bomb subtype 4 with no
    /// colour. Stripe gives Bomb subtype 1 or 2 with even odds, keeping the old colour. Square
    /// gives Bomb subtype 3 and Butterfly gives Fish subtype 0, both keeping the old colour. Any
    /// other type returns null, which every caller treats as nothing to place.
    /// </summary>
    private ElementModel GetStartPropModel(ElementColor oldColor, StartPropType type)
    {
        ElementModel model = null;
        switch (type) {
            case StartPropType.ColorBomb:
                model = new ElementModel(ElementType.Bomb, 4, ElementColor.None,1, 1, 1, false, 0);
                break;
            case StartPropType.Stripe:
                int subType = 0;
                if (UnityEngine.Random.Range(0f, 1f) < 0.5f) {
                    subType = 1;
                } else {
                    subType = 2;
                }
                model = new ElementModel(ElementType.Bomb, subType, oldColor,1, 1, 1, false, 0);
                break;
            case StartPropType.Square:
                model = new ElementModel(ElementType.Bomb, 3, oldColor,1, 1, 1, false, 0);
                break;
            case StartPropType.Butterfly:
                model = new ElementModel(ElementType.Fish, 0, oldColor,1, 1, 1, false, 0);
                break;
            default:
                break;  
        }
        return model;
    }

    /// <summary>
    /// Expands the dictionary into one entry per unit in its enumeration order, so {Stripe: 2,
    /// Square: 1} becomes Stripe, Stripe, Square. It asks the engine for that many replaceable
    /// cells (the second argument is 9) and swaps each cell's element for the prop. The delays grow
    /// by 0.5 s per placed prop: 0.5, 1.0, 1.5. If fewer cells come back, the extra props are
    /// dropped.
    /// </summary>
    public void ReplaceStartProps(Dictionary<StartPropType, int> props, bool start = true)
    {
        List<StartPropType> startPropsList = new List<StartPropType>();
        
        foreach (KeyValuePair<StartPropType, int> item in props)
        {
            for (int i = 0; i < item.Value; i++)
            {
                startPropsList.Add(item.Key);
            }
        }
        
        CellModel[] sprites = Engine.Instance.GetReplaceableCells(startPropsList.Count, 9, CellModel.VerifySpawnBomb);
        float allDelayTime = 0;
        if (sprites != null) {
            for (int i = 0; i < sprites.Length && i < startPropsList.Count;  i++) {
                CellModel cell = sprites[i];
                ElementModel model = GetStartPropModel(cell.element.color, startPropsList[i]);
                if (model != null)
                {
                    allDelayTime += 0.5f;
                    // The command gets the old model, while the cell holds the new one from here
                    // on. The engine's stable flag is then cleared so the changed board is
                    // processed.
                    Engine.Instance.commander.AddCommand( new JammingTimeCmd(cell.element, model, allDelayTime, false));
                    cell.element = model;
                }
            }
            Engine.Instance.isStable = false;
        }
        if (start)
        {
            RoundStart();
        }
    }


    public void FlyStartProps(Vector3 startPos, Dictionary<StartPropType, int> props)
    {
        FlyStartPropToRandomCell(startPos, props);
        RoundStart();
    }
    
    /// <summary>
    /// Uses the same expansion and cell pick as ReplaceStartProps, but shows each prop flying in
    /// from startPos. By default a new Element view on the EffectAboveUI layer follows the given
    /// path. With redGreenPower, a particle object flies with scales 0.8, 1 and 1.2, and a burst
    /// spawns at the cell once the flight ends and is handed back to the pool after 2 s. Returns
    /// the number of props placed and clears isStable only when that number is above zero.
    /// </summary>
    public int FlyStartPropToRandomCell(Vector3 startPos, Dictionary<StartPropType, int> props, string path = "Effects/Path/flying_GameObject_1", bool redGreenPower = false)
    {
        List<StartPropType> startPropsList = new List<StartPropType>();
        
        foreach (KeyValuePair<StartPropType, int> item in props)
        {
            for (int i = 0; i < item.Value; i++)
            {
                startPropsList.Add(item.Key);
            }
        }
        CellModel[] models = Engine.Instance.GetReplaceableCells(startPropsList.Count, 9, CellModel.VerifySpawnBomb);
        int generatedCount = 0;
        float maxDelay = 0f;
        if (models != null) {
            for (int i = 0; i < models.Length && i < startPropsList.Count; i++)
            {
                CellModel cell = models[i];
                ElementModel elementModel = GetStartPropModel(cell.element.color, startPropsList[i]);
                if (elementModel != null)
                {
                    float delay = 0f;

                    if (!redGreenPower)
                    {
                        Element ele = AssetUtility.CreateElement(elementModel);
                        SkeletonRenderer eleEffectSpine = ele.gameObject.GetComponentInChildren<SkeletonRenderer>();
                        eleEffectSpine.SetSortingLayer("EffectAboveUI");

                        delay = EffectController.Current.PlayTriggerFlyAnim(startPos, cell.pos, ele.gameObject, "flying_path1", new Vector3(), true, path);
                    }
                    else
                    {
                        GameObject RedGreenPower = AssetUtility.InstantiatePrefab("Effects/Particle/color_Christmas/redGreenBomb");
                        Transform childColorTra = RedGreenPower.transform.Find("brick_color");
                        Element ele = Current.currGridView.GetElement(cell.element);
                        Vector3 end = ele.transform.position;

                        GameObject RedGreenPowerXunhuan = AssetUtility.InstantiatePrefab("Effects/Particle/color_Christmas/color_xunhuan");
                        RedGreenPowerXunhuan.transform.SetParent(childColorTra.transform);
                        RedGreenPowerXunhuan.transform.localPosition = Vector3.zero;
                        delay = EffectController.Current.StartFlyToTarget(RedGreenPower, startPos, end, new List<string>(){"RedGreenPowerA", "RedGreenPowerB", "RedGreenPowerC"}, new List<float>(){0.8f,1f,1.2f}, null,
                         true, 0.1f, true);
                        
                        this.gameObject.RunAction(new MTSequence(
                            new MTDelayTime(delay),
                            new MTCallFunc(() =>
                            {
                                GameObject RedGreenPowerBaoKai = AssetUtility.InstantiatePrefab("Effects/Particle/color_Christmas/color_baokai");
                                RedGreenPowerBaoKai.transform.position = end;
                                ObjectPool.PoolDestroy(RedGreenPowerBaoKai,2f);
                            })
                        ));
                    }

                    maxDelay = Mathf.Max(maxDelay, delay);

                    // The flight time becomes the command's delay, so each cell's change lines up
                    // with its own flight.
                    Engine.Instance.commander.AddCommand(new JammingTimeCmd(cell.element, elementModel, delay, false));
                    cell.element = elementModel;
                    generatedCount++;
                }
            }
        }
        
        if (generatedCount > 0)
        {
            Engine.Instance.isStable = false;
        }

        return generatedCount;
    }
    
    /// <summary>
    /// Particle variant: for each prop, a new element view and a particle effect fly together from
    /// startPos to the cell. Both use one randomly chosen animation name out of three and a random
    /// scale between 0.5 and 1. The element's flight time is the command's delay. This variant
    /// neither clears isStable nor returns a count.
    /// </summary>
    public void FlyStartPropByParticle(Vector3 startPos, Dictionary<StartPropType, int> props)
    {
        List<StartPropType> startPropsList = new List<StartPropType>();
        
        foreach (KeyValuePair<StartPropType, int> item in props)
        {
            for (int i = 0; i < item.Value; i++)
            {
                startPropsList.Add(item.Key);
            }
        }
        CellModel[] models = Engine.Instance.GetReplaceableCells(startPropsList.Count, 9, CellModel.VerifySpawnBomb);
        if (models != null) {
            for (int i = 0; i < models.Length && i <  startPropsList.Count; i++)
            {
                CellModel cell = models[i];
                ElementModel elementModel = GetStartPropModel(cell.element.color, startPropsList[i]);
                if (elementModel != null)
                {
                    float delay = 0f;
                    Element ele = AssetUtility.CreateElement(elementModel);
                    ele.transform.localScale = Vector3.one;
                    
                    GameObject effect = AssetUtility.InstantiatePrefab("Effects/Particle/color_Christmas/fly_colorNengliang");
                    effect.transform.localScale = Vector3.one;
                    effect.transform.GetChild(0).transform.localPosition = new Vector3(-0.08f, -0.7f, 0f);
                    
                    SkeletonRenderer eleEffectSpine = ele.gameObject.GetComponentInChildren<SkeletonRenderer>();
                    eleEffectSpine.SetSortingLayer("EffectAboveUI");

                    Element eleView = Current.currGridView.GetElement(cell.element);

                    var end = eleView.transform.position;
                    string[] animNames = {"StartPropA", "StartPropB", "StartPropC"};
                    int nameIndex = UnityEngine.Random.Range(0, animNames.Length);
                    float scale = UnityEngine.Random.Range(0.5f, 1f);
                    delay = EffectController.Current.StartFlyToTarget(ele.gameObject, startPos, end, new List<string>(){animNames[nameIndex]}, new List<float>(){scale}, null, 
                        true, 0.1f);
                    EffectController.Current.StartFlyToTarget(effect, startPos, end, new List<string>(){animNames[nameIndex]}, new List<float>(){scale}, null,
                        false,0.1f);
                    Engine.Instance.commander.AddCommand(new JammingTimeCmd(cell.element, elementModel, delay, false));
                    cell.element = elementModel;
                }
            }
        }
    }

    private List<StartPropType> startProps = new List<StartPropType>();
    /// <summary>
    /// Fills startProps with one entry per selected prop unit and tells GameManager the selection
    /// is used. It then appends every StartProp-type item from the limited-time prop models.
    /// Nothing is placed here; UseStartProps does that.
    /// </summary>
    public void InitStartProps()
    {
        startProps.Clear();
        
        Dictionary<StartPropType, int> startPropsInLevel = Singleton<GameManager>.Instance.SelectedStartPropDict;
        foreach (KeyValuePair<StartPropType, int> item in startPropsInLevel)
        {
            for (int i = 0; i < item.Value; i++)
            {
                startProps.Add(item.Key);
            }
        }

        Singleton<GameManager>.Instance.UseSelectedStartProp();

        // 限时道具
        for (int i = 0; i < LimitedPropMgr.LimitedPropModels.Count; i++)
        {
            LimitedPropModel model = LimitedPropMgr.LimitedPropModels[i];
            for (int j = 0; j < model.props.Count; j++)
            {
                SystemAwardItem prop = model.props[j];
                if (prop.type == SysteItemType.StartProp)
                {
                    for (int k = 0; k < prop.num; k++)
                    {
                        startProps.Add((StartPropType)prop.subType);
                    }
                }
            }
        }
    }

    //添加启动道具
    private void UseStartProps()
    {
        float allShowTime = 0f;
        float delayTime = 0.1f;
        float startDelay = 0f;
        List<CellModel> cellList = GetCellListByGrid(level.currentGrid);
        int waitCount = Mathf.Min(startProps.Count, cellList.Count);
        
        for (int i = 0; i < waitCount; i++) {
            StartPropType propType = startProps[i];

            CellModel cell = cellList[i];
            ElementModel target = cell.element;
            ElementModel model = GetStartPropModel(target.color, propType);
            levelLog.AddStartPropUsed(propType, 1);
            if (model != null)
            {
                Engine.Instance.ReplaceElementWithEffect(target, model, startDelay, delayTime * i);
                allShowTime += delayTime * i;
            }
        }
        // delay for start.
        _usingStartProps = true;
        startProps.Clear();
        float delay = allShowTime + startDelay + 0.1f;
        StartCoroutine(DoneUseStartProps(delay));
    }

    IEnumerator DoneUseStartProps(float delay)
    {
        yield return new WaitForSeconds(delay);
        _usingStartProps = false;
    }

    /// <summary>
    /// The engine is a shared singleton initialised with this level. Its StateChangeEvent drives
    /// the whole round flow through OnEngineStateChange.
    /// </summary>
    private void InitEngine()
    {
        _engine = Engine.Instance;
        _engine.Init(_level);
        _engine.StateChangeEvent += OnEngineStateChange;
    }

    /// <summary>
    /// InitLevelRequires runs before InitBasicViews because the latter checks _walkCustomer to
    /// choose between the curtains and hiding the window.
    /// </summary>
    private void InitLevelView()
    {
        AddBackground();
        InitBoard();              //初始化棋盘   (关键时钟)
        InitLevelRequires();
        InitBasicViews();
    }

    /// <summary>
    /// Picks the window sprite by launch source. Normal levels cycle through 8 backgrounds every 15
    /// levels: (level − 1) / 15 % 8 + 1. Levels 1–15 give 1, level 16 gives 2, and level 121 gives
    /// 1 again. The grid background is grid_bg1 for every source. The holder is then placed at
    /// minus the camera's orthographic half-height.
    /// </summary>
    private void AddBackground()
    {
        GameObject window = null;

        switch (Singleton<GameManager>.Instance.levelPlaySource) {
        case LevelLaunchSource.Weeks:
            window = ResourceUtils.Load<GameObject>("Level/Bgs/window_bg_weekrace");
            break;
        case LevelLaunchSource.Circus:
            window = ResourceUtils.Load<GameObject>("Level/Bgs/window_bg_circus");
            break;
        case LevelLaunchSource.Halloween:
            window = ResourceUtils.Load<GameObject>("Level/Bgs/window_bg_halloween");
            break;
        case LevelLaunchSource.Christmas:
            window = ResourceUtils.Load<GameObject>("Level/Bgs/" + Singleton<GameManager>.Instance.User.GetDataModel<ChristmasDataModel>().GetCurrentLevelBg());
            break;
        default: {
                int bgType = (Singleton<GameManager>.Instance.currLevel - 1) / 15 % 8 + 1;
                window = ResourceUtils.Load<GameObject>("Level/Bgs/window_bg" + bgType);
            }
            break;
        }

        GameObject grid = ResourceUtils.Load<GameObject>("Level/Bgs/grid_bg" + (1));
        GameObject backWin = bgHolder.Find("WindowBg").gameObject;
        backWin.GetComponent<SpriteRenderer>().sprite = window.GetComponent<SpriteRenderer>().sprite;
        GameObject backGrid = bgHolder.Find("GridBg").gameObject;
        backGrid.GetComponent<SpriteRenderer>().sprite = grid.GetComponent<SpriteRenderer>().sprite;

        bgHolder.transform.SetPositionY(-Camera.main.orthographicSize);
    }

    /// <summary>
    /// The board's x scale becomes boardScale, which RefreshActiveRange and AddGrid use. The board
    /// keeps its authored y offset on top of minus the camera half-height. The grids must exist
    /// before the select arrow and direction guide are attached.
    /// </summary>
    private void InitBoard()
    {
        _boardScale = board.localScale.x;
        board.SetPositionY(-Camera.main.orthographicSize + board.localPosition.y);
        this.InitGrids();
        this.InitSelectAnim();
        this.InitDirection();
    }

    /// <summary>
    /// The target and moves panels start hidden; ShowLevelTargetIcons and ShowMovesPanel reveal
    /// them during the opening. The fairy's local y is minus the holder's own y, less 0.4, which
    /// cancels the holder offset. Curtains are added only when there is no walk customer and
    /// GetOptMemory is off. Walk levels hide the window at once, so DoStart does not wait for
    /// OpenWindow.
    /// </summary>
    private void InitBasicViews()
    {
        LevelTopBar.Current.GetTargetObj().SetActive(false);
        LevelTopBar.Current.GetMovesPanel().SetActive(false);

        GameObject fairyEnter = AssetUtility.CreateFairyEnter();
        fairyEnter.name = "fairyEnter";
        bgHolder.AddChild(fairyEnter.transform);
        float offY = -0.4f;
        fairyEnter.transform.localPosition = new Vector3(0, -bgHolder.transform.localPosition.y + offY, 0);
        fairyEnter.SetActive(false);

        if (_walkCustomer == null) {
            if (!Singleton<GameConfig>.Instance.GetOptMemory()) {
                GameObject curtains = AssetUtility.CreateLevelBgCurtains();
                curtains.name = "CurtainView";
                bgHolder.AddChild(curtains.transform);
            }
        } else {
            GameObject windows = bgHolder.Find("Window").gameObject;
            windows.SetActive(false);
        }
    }
    
    /// <summary>
    /// Hides the three top-bar slots and then tries each level kind in a fixed order, stopping at
    /// the first that claims the targets: fox, music note, jam, collection, collection-ex, walk,
    /// then mixed customers. Several checks read only the first target, so the order decides which
    /// setup a level with overlapping targets gets. With no targets, only the customers manager is
    /// created.
    /// </summary>
    private void InitLevelRequires()
    {
        _customerManager = new CustomersManager(_mixedCartoonCustomers);
        for (int i = 0; i < 3; i++)
        {
            LevelTopBar.Current.GetRequireObj(i).SetActive(false);
        }

        var targetModels = _level.targets;
        if (targetModels.Count == 0)
        {
            return;
        }

        var customerHolder = bgHolder.Find("Customers");
        var firstTarget = targetModels[0];
        if (this.InitFoxCustomersLevel(targetModels, customerHolder)) { return; }
        if (this.InitMusicNoteLevel(firstTarget, customerHolder)) { return; }
        if (this.InitJamLevel(firstTarget, customerHolder)) { return; }
        if (this.InitCollectionLevel(firstTarget, customerHolder)) { return; }
        if (this.InitCollectionLevelEx(targetModels, customerHolder)) { return; }
        if (this.InitWalkLevel(firstTarget, customerHolder)) { return; }
        if (this.InitMixedCustomersLevel(targetModels, customerHolder)) { return; }
    }

    /// <summary>
    /// Claims the level when the first target is an Element with subtype 6. It adds the music
    /// customer and uses slot 0, mirrored by ReverseUI, at scale 1.1 and (48, uiYOffset − 35).
    /// </summary>
    private bool InitMusicNoteLevel(TargetModel firstTarget, Transform customerHolder)
    {
        //音符关卡
        if (firstTarget.type != ItemType.Element || firstTarget.subType != 6)
        {
            return false;
        }
        
        _musicCustomer = AssetUtility.CreateMusicCustomer();
        customerHolder.AddChild(_musicCustomer.transform);
        GameObject requireObject = LevelTopBar.Current.GetRequireObj(0);
        requireObject.SetActive(true);
        Require require = requireObject.GetComponent<Require>();
        require.InitView(RequireType.LevelTopBar, firstTarget);
        require.ReverseUI();
        requireObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
        requireObject.transform.SetPositionXY(48f, -35f + uiYOffset);
        return true;
    }

    /// <summary>
    /// Claims the level when the first target is Jam. The jam customer sits 0.4 units left of the
    /// holder, and slot 0 goes to (−150, uiYOffset − 35) without mirroring.
    /// </summary>
    private bool InitJamLevel(TargetModel firstTarget, Transform customerHolder)
    {
        //制造果酱的关卡
        if (firstTarget.type != ItemType.Jam)
        {
            return false;
        }
        
        _jamCustomer = AssetUtility.CreateJamCustomer();
        customerHolder.AddChild(_jamCustomer.transform);
        _jamCustomer.transform.localPosition = new Vector3(-0.4f, 0, 0);
        GameObject requireObject = LevelTopBar.Current.GetRequireObj(0);
        requireObject.SetActive(true);
        Require require = requireObject.GetComponent<Require>();
        require.InitView(RequireType.LevelTopBar, firstTarget);
        requireObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
        requireObject.transform.SetPositionXY(-150f, -35f + uiYOffset);
        return true;
    }

    /// <summary>
    /// Rebuilds the targets for collection levels. It counts the current grid's collections per
    /// CollectionType and replaces the target list with one Collection target per type, each
    /// needing as many as exist. Example: three of one type and one of another give targets needing
    /// 3 and 1. targetModels is the list held by _level, so Clear empties it directly before the
    /// new list is assigned back.
    /// </summary>
    private bool InitCollectionLevelEx(List<TargetModel> targetModels, Transform customerHolder)
    {
        // 拼图关卡
        if (targetModels[0].type != ItemType.Collection)
        {
            return false;
        }

        var collections = level.currentGrid._collections;
        var subTypeCountMap = new Dictionary<CollectionType, int>();
        for (int i = 0; i < collections.Count; ++i)
        {
            var type = collections[i].type;
            if(subTypeCountMap.ContainsKey(type))
                ++subTypeCountMap[type];
            else
                subTypeCountMap.Add(type, 1);
        }

        targetModels.Clear();
        foreach (var item in subTypeCountMap)
        {
            var targetConfig = new TargetConfig(ItemType.Collection, (int)item.Key, item.Value);
            targetConfig.GetResourceURL();
            var targetModel = new TargetModel(targetConfig);
            targetModels.Add(targetModel);
        }
        _level.targets = targetModels;
        
        this._collectionCustomer = AssetUtility.CreateCollectionCustomer();
        customerHolder.AddChild(_collectionCustomer.transform);
        for (int i = 0; i < targetModels.Count; i++)
        {
            GameObject requireObject = LevelTopBar.Current.GetRequireObj(i);
            requireObject.SetActive(true);
            Require require1 = requireObject.GetComponent<Require>();
            require1.InitView(RequireType.LevelTopBar, targetModels[i]);
            require1.ReverseUI();
            requireObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
            // Slots are laid out right to left from x = −99, each 139 × 1.1 apart. With two
            // targets, slot 0 sits at −99 − 152.9 = −251.9 and slot 1 at −99.
            int originInterval = targetModels.Count - 1 - i;
            requireObject.transform.SetPositionXY(-99f - 139 * originInterval * 1.1f, -45f + uiYOffset * 0.95f);
            require1.num = targetModels[i].numReq;
            require1.itemRenderBg.sprite = LevelTopBar.Current.mbkBackCollectionImage;
        }
        return true;
    }

    private bool InitCollectionLevel(TargetModel firstTarget, Transform customerHolder)
    {
        return false;
    }

    /// <summary>
    /// Claims the level when the first target is an Element with subtype 111. It adds the walk
    /// customer, which GrandMaHappy and the failure handling use, and places slot 0 mirrored at
    /// (−59, uiYOffset − 35).
    /// </summary>
    private bool InitWalkLevel(TargetModel firstTarget, Transform customerHolder)
    {
        //大奶奶出门的关卡
        if (firstTarget.type != ItemType.Element || firstTarget.subType != 111)
        {
            return false;
        }

        _walkCustomer = AssetUtility.CreateWalkCustomer();
        customerHolder.AddChild(_walkCustomer.transform);
        GameObject requireObject = LevelTopBar.Current.GetRequireObj(0);
        requireObject.SetActive(true);
        Require require = requireObject.GetComponent<Require>();
        require.InitView(RequireType.LevelTopBar, firstTarget);
        require.ReverseUI();
        requireObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
        requireObject.transform.SetPositionXY(-59f, -35f + uiYOffset);
        return true;
    }

    /// <summary>
    /// Claims the level when the first target is an Element with subtype 113. It creates a single
    /// fox customer at 1.2 scale, one unit right of the holder, with its prop hidden until
    /// ShowCustomerProp. The slot is flipped to face the other way: the number background's x is
    /// negated and the item background's x scale is negated.
    /// </summary>
    private bool InitFoxCustomersLevel(List<TargetModel> targetModels, Transform customerHolder)
    {
        // 一行狐狸的关卡
        TargetModel firstTarget = targetModels[0];
        if (firstTarget.type != ItemType.Element || firstTarget.subType != 113)
        {
            return false;
        }
        
        _mixedCartoonCustomers.Clear();
        MixedCustomerType customerType = MixedCustomerType.Fox;
        CartoonCustomerView cartoonCustomer = AssetUtility.CreateMixedCartoonCustomer(customerType);
        customerHolder.AddChild(cartoonCustomer.transform);
        _mixedCartoonCustomers.Add(cartoonCustomer);
        GameObject propGo = AssetUtility.CreateMixedCartoonCustomerProp(customerType);
        propGo.transform.localPosition = new Vector3(0f, 0f, -0.2f);
        cartoonCustomer.gameObject.transform.AddChild(propGo.transform);
        propGo.SetActive(false);
        cartoonCustomer.Init(firstTarget, customerType, propGo);
          
        cartoonCustomer.transform.localPosition = new Vector3(1f, 0f, 0f);
        cartoonCustomer.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        GameObject requireObject = LevelTopBar.Current.GetRequireObj(0);
        requireObject.SetActive(true);
        requireObject.transform.SetPositionXY(-280f, uiYOffset - 120f);
        Require require = requireObject.GetComponent<Require>();
        require.InitView(RequireType.LevelTopBar, firstTarget);
        Vector2 numBgPos = require.numBg.rectTransform.anchoredPosition;
        numBgPos.x = -numBgPos.x;
        require.numBg.rectTransform.anchoredPosition = numBgPos;
        Vector3 itemrenderPos = require.itemRenderBg.transform.localScale;
        itemrenderPos.x = -itemrenderPos.x;
        require.itemRenderBg.transform.localScale = itemrenderPos;
        return true;
    }

    /// <summary>
    /// Creates one cartoon customer per target whose type maps to something other than Fairy;
    /// targets mapped to Fairy get neither a customer nor an active slot. Weeks levels load prop
    /// variants with a _weeks suffix. Returns false when no customer was made, which includes every
    /// level while GetOptMemory is on.
    /// </summary>
    private bool InitMixedCustomersLevel(List<TargetModel> targetModels, Transform customerHolder)
    {
        // 非拼邻关卡
        
        
        List<GameObject> parentObjs = new List<GameObject>();
        _mixedCartoonCustomers.Clear();
        for (int i = 0; i < targetModels.Count; i++)
        {
            // Customer
            TargetModel model = targetModels[i];
            
            var customerType = this.GetMixedCustomerType(model);
            if (MixedCustomerType.Fairy == customerType) // 表示出无类型，直接丢弃
                continue;
            
            CartoonCustomerView cartoonCustomer = AssetUtility.CreateMixedCartoonCustomer(customerType);
            customerHolder.AddChild(cartoonCustomer.transform);
            _mixedCartoonCustomers.Add(cartoonCustomer);
           
            string subfix = "";
            if (Singleton<GameManager>.Instance.levelPlaySource == LevelLaunchSource.Weeks) {
                subfix = "_weeks";
            }
            
            GameObject propGo = AssetUtility.CreateMixedCartoonCustomerProp(customerType, subfix);
            propGo.transform.localPosition = new Vector3(0f, 0f, -0.2f);
            cartoonCustomer.gameObject.transform.AddChild(propGo.transform);
            propGo.SetActive(false);
            cartoonCustomer.Init(model, customerType, propGo);
           
            
            // Target
            GameObject requireObject = LevelTopBar.Current.GetRequireObj(i);
            requireObject.SetActive(true);
            Require require = requireObject.GetComponent<Require>();
            require.InitView(RequireType.LevelTopBar, model);
            parentObjs.Add(requireObject);
        }

        Vector3 objectScaling = Vector3.one;
        if (_mixedCartoonCustomers.Count == 0)
        {
            return false;
        }
       
        if (_mixedCartoonCustomers.Count == 1)
        {
            objectScaling = new Vector3(1.2f, 1.2f, 1f);
        }
        else if (_mixedCartoonCustomers.Count == 2)
        {
            objectScaling = new Vector3(1.1f, 1.1f, 1);
        }

        // Layout in hundredths of a unit. One customer: x 0, scale 1.2, slot offset 110. Two:
        // offsetY 400 halved gives customers at x −2 and 2 with scale 1.1, and slots at −115 and
        // 285. Three: customers at 0, −3 and 3 with scale 1, and slot offset 60.
        float offsetY = 300f;
        float offsetX = 60f;

        if (_mixedCartoonCustomers.Count == 2)
        {
            offsetY = 400f;
            offsetX = 85f;
        }
        else if (_mixedCartoonCustomers.Count == 1)
        {
            offsetX = 110f;
        }
        
        float[] rowCartoonAtGridStar = new float[3];
        if (_mixedCartoonCustomers.Count == 3)
        {
            rowCartoonAtGridStar[1] = -offsetY;
            rowCartoonAtGridStar[2] = offsetY;
        } 
        else if (_mixedCartoonCustomers.Count == 2)
        {
            rowCartoonAtGridStar[0] = -offsetY / 2f;
            rowCartoonAtGridStar[1] = offsetY / 2f;
        }

        for (int i = 0; i < _mixedCartoonCustomers.Count; ++i)
        {
            //窗口上卡通主角和目标物体位置的设定
            _mixedCartoonCustomers[i].transform.localPosition =
                new Vector3(rowCartoonAtGridStar[i] / 100f, 0, 0);
            _mixedCartoonCustomers[i].transform.localScale = objectScaling;
        }

        for (int i = 0; i < parentObjs.Count; i++)
        {
            // Slot i is positioned from the customer index i, while the slot object itself was
            // taken by target index.
            parentObjs[i].transform.localPosition = new Vector3(rowCartoonAtGridStar[i] + offsetX, -75 + uiYOffset, 0);
        }

        return true;
    }

    /// <summary>
    /// Returns Fairy whenever GetOptMemory is on, so no cartoon customers are created. Otherwise
    /// Jelly targets map by colour, and CupCake, Waffle, Rabbit, FireWork, Pumpkin and Maize each
    /// map to one customer. Honey additions map to Bear. Everything else, including unlisted Jelly
    /// colours and WeeksCollection, falls back to Fairy, which the caller skips.
    /// </summary>
    private MixedCustomerType GetMixedCustomerType(TargetModel model)
    {
        if (Singleton<GameConfig>.Instance.GetOptMemory())
        {
            return MixedCustomerType.Fairy;
        }

        //精灵种类 解释Element和Addition分别对应 « Texture/Table/Element  和  Texture/Table/Addition
        if (model.type == ItemType.Element)
        {
            ElementType type = (ElementType)model.subType;
            if (type == ElementType.Jelly)
            {
                switch (model.color)
                {
                    case ElementColor.Brown:
                        return MixedCustomerType.Monkey;
                    case ElementColor.Red:
                        return MixedCustomerType.Rabbit;
                    case ElementColor.Blue:
                        return MixedCustomerType.Dog;
                    case ElementColor.Purple:
                        return MixedCustomerType.Cat;
                    case ElementColor.Yellow:
                        return MixedCustomerType.Parrot;
                    case ElementColor.Green:
                        return MixedCustomerType.Deer;
                    case ElementColor.Popcorn:
                        return MixedCustomerType.Sheep;
                    default:
                        break;
                }
            }
            else if (type == ElementType.CupCake)
            {
                return MixedCustomerType.Lady;
            }
            else if (type == ElementType.Waffle)
            {
                return MixedCustomerType.Schnauzer;
            }
            else if (type == ElementType.WeeksCollection)
            {
                return MixedCustomerType.Fairy;
            }
            else if (type == ElementType.Rabbit)
            {
                return MixedCustomerType.Fox;
            }
            else if (type == ElementType.FireWork)
            {
                return MixedCustomerType.BirdMom;
            } else if (type == ElementType.Pumpkin)
            {
                return MixedCustomerType.Vampire;
            }
            else if (type == ElementType.Maize)
            {
                return MixedCustomerType.Maize;
            }
        }

        if (model.type == ItemType.Addition)
        {
            AdditionType type = (AdditionType)model.subType;
            if (type == AdditionType.Honey)
            {
                return MixedCustomerType.Bear;
            }
        }

        return MixedCustomerType.Fairy;
    }

    /// <summary>
    /// Outside Weeks levels, returns true while any cartoon customer has not finished its satisfied
    /// animation. Once all have finished, or on Weeks levels, returns true until the win sequence
    /// has played.
    /// </summary>
    public bool HasAnyCusotmerNotFinishSatisfiedAnim()
    {
        if(_levelLaunchSource != LevelLaunchSource.Weeks){
            for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
            {
                if (_mixedCartoonCustomers[i].HasCompleteSatisfiedAnim == false)
                {
                    return true;
                }
            }
        }
        return isWinningPlayed == false;
    }

    public CartoonCustomerView GetSpecificMixedCustomer(MixedCustomerType type)
    {
        for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
        {
            if (_mixedCartoonCustomers[i].CustomerType == type)
            {
                return _mixedCartoonCustomers[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// A negative index would throw, so callers must pass zero or more. An index past the end
    /// returns null.
    /// </summary>
    public CartoonCustomerView GetSpecificMixedCustomer(int index)
    {
        if (index < _mixedCartoonCustomers.Count)
        {
            return _mixedCartoonCustomers[index];
        }

        return null;
    }

    public Transform GetCustomerProp(int index)
    {
        if (index < _mixedCartoonCustomers.Count)
        {
            return _mixedCartoonCustomers[index].Prop;
        }

        return null;
    }

    //初始化Alternate飞行机器人
    private void InitAlternateFlyMobs()
    {
        if (_engine.alternateFlyMobs.Count > 0)
        {
            alternateFlyMobPlatform.Init();
            _engine.AlternateFlyMobsShow(_engine.alternateFlyMobs);
            
            
        }
        else
        {
            alternateFlyMobPlatform.Init(false);
        }
    }

    /// <summary>
    /// One view per grid model, keyed by model.id. A repeated id keeps the view created last.
    /// </summary>
    private void InitGrids()
    {
        _grids = new Dictionary<int, Grid>();
        List<GridModel> models = _level.grids;
        for (int i = 0; i < models.Count; i++)
        {
            GridModel model = models[i];
            _grids[model.id] = this.AddGrid(model);
        }
    }

    private void InitSelectAnim()
    {
        _selectAnim = AssetUtility.CreateSelectAnim();
        _selectAnim.SetActive(false);
    }

    /// <summary>
    /// Places a Grid prefab at (minCol, minRow) under gridsHolder. It sizes the shared
    /// TouchSimulator collider to the current grid's camera window: size is cols × rows, the offset
    /// is half of that, and the transform is scaled by boardScale and moved back by half the scaled
    /// window so it is centred. Example: a 9×9 window at scale 0.8 gives size (9,9), offset
    /// (4.5,4.5) and position (−3.6, −3.6). The touch callbacks are registered here too.
    /// </summary>
    private Grid AddGrid(GridModel model)
    {
        GameObject gridObject = AssetUtility.InstantiatePrefab("Level/Grid/Grid");
        Transform grid = gridObject.transform;

        grid.localPosition = new Vector3(model.range.minCol,model.range.minRow);
        gridsHolder.AddChild(grid);

        TouchSimulator toucher = UnityEngine.Object.FindObjectOfType<TouchSimulator>();
        BoxCollider2D collider = toucher.GetComponent<BoxCollider2D>();
        collider.transform.localScale = Vector3.one * _boardScale;
        collider.transform.localPosition = new Vector3(- level.currentGrid.cameraColCount * 0.5f * _boardScale,-level.currentGrid.cameraRowCount * 0.5f * _boardScale,collider.transform.localPosition.z);
        collider.size = new Vector2(level.currentGrid.cameraColCount, level.currentGrid.cameraRowCount);
        collider.offset = new Vector2(level.currentGrid.cameraColCount * 0.5f, level.currentGrid.cameraRowCount * 0.5f);
        toucher.RegisterEventHandler (OnTouchBegan, OnTouchMoved, OnTouchEnded, OnLongPressed);

        Grid gridView = gridObject.GetComponent<Grid>();
        gridView.model = model;
        gridView.collider = collider;
        gridView.toucher = toucher;

        return gridView;
    }

    private const string directionControllerName = "DirectionController";
    private DirectionGuide _dirGuide;
    /// <summary>
    /// The direction guide exists only when the level asks for it. StartDirGuide and StopDirGuide
    /// do nothing without it.
    /// </summary>
    private void InitDirection(){
        if(_level.isShowDirection){
            GameObject directionControllerGameObject = new GameObject(directionControllerName);
            _dirGuide = directionControllerGameObject.AddComponent<DirectionGuide>();
            board.AddChild(directionControllerGameObject.transform);
        }
    }

    public void StartDirGuide(){
        if(_dirGuide != null){
            _dirGuide.Resume();
        }
    }

    public void StopDirGuide()
    {
        if (_dirGuide != null)
        {
            _dirGuide.Pause();
        }
    }

    // 这个函数只在编辑器中供测试人员使用
    public void CheatShowDirection()
    {
        if (_dirGuide == null)
        {
            GameObject directionControllerGameObject = new GameObject(directionControllerName);
            _dirGuide = directionControllerGameObject.AddComponent<DirectionGuide>();
            board.AddChild(directionControllerGameObject.transform);
			Debug.Log("ForceToCreateDirGuide!!!");
        }
        _dirGuide.CheatShowDirection();
	}

    /// <summary>
    /// 没有交换者能匹配Ｏｒ有匹配保险交换
    /// </summary>
    public void DoSimSwap()
    {
        List<SwapablePair> pairs = _engine.GetAllSwapablePairs(_level.currentGrid.activeRange);
        if (pairs != null && pairs.Count > 0)
        {
            bool isPerfectSwapExist = false;
            // Pairs of type Color_Color or higher come first in the list. If the first pair is
            // one of those, it is used directly, with no search and no random pick.
            if (pairs[0].type < SwapType.Color_Color)
            {
                for (int i = 0; i < pairs.Count; i++)
                {
                    var model = pairs[i];
                    if (model.activeMatchInfo != null)
                    {
                        var activeMatched = model.activeMatchInfo.matchCells;
                        if (QuabeRex.Singleton<AI>.Instance.EstimateEliminateResult(activeMatched, level) != EliminateResult.None)
                        {
                            isPerfectSwapExist = true;
                        }
                    }
                    if (model.passiveMatchInfo != null)
                    {
                        var passiveMatched = model.passiveMatchInfo.matchCells;
                        if (QuabeRex.Singleton<AI>.Instance.EstimateEliminateResult(passiveMatched, level) != EliminateResult.None)
                        {
                            isPerfectSwapExist = true;
                        }
                    }
                    if (isPerfectSwapExist)
                    {
                        _swapActiveCell = model.activeCell;
                        _swapPassiveCell = model.passiveCell;
                        DoSwap();
                        break;
                    }
                }
            }

            if (isPerfectSwapExist == false)
            {
                int randomPairIndex = 0;
                if (pairs[0].type < SwapType.Color_Color) {
                    randomPairIndex = UnityEngine.Random.Range(0, pairs.Count);
                }
                _swapHintPair = pairs[randomPairIndex];
                _swapActiveCell = _swapHintPair.activeCell;
                _swapPassiveCell = _swapHintPair.passiveCell;
                DoSwap();
            }
        }
    }

    #endregion

    #region Swapping

    private bool _usingStartProps = false;

    // All moveable
    private bool isDelayShowing = false;

    private bool _isDelayDone;

    /// <summary>
    /// Input is allowed when the basic checks pass and moves are left; a null level counts as
    /// having moves. With isSimulatingCheck, the level robot's test mode also blocks player input.
    /// </summary>
    public bool IsOperatable(bool isSimulatingCheck = true)
    {
        bool isMovable = IsOperableBasically() && (_level == null || _level.moves > 0);
        if (isSimulatingCheck) {
            isMovable &= !LevelRobot.IsTesting;
        }
        return isMovable;
    }

    public bool IsOperableBasically() {
        // Needs a stable engine with no swap, win animation, shuffle or delayed win window in
        // progress. The opening must also be done, the BlockBackBtn delay over, and no start props
        // being placed.
        return isMoveAble() && _isStartDone && _isDelayDone && !_usingStartProps;
    }

    private bool isMoveAble()
    {
        const bool b = true;
        return _engine.isStable && !_isSwapping && !isWinAnimPlaying && _shuffleCmd == null && !(isDelayShowing == b);
    }

    /// <summary>
    /// True only for orthogonal neighbours: same row with columns one apart, or same column with
    /// rows one apart. Diagonal cells and the same cell give false.
    /// </summary>
    private bool IsNeighborCell(CellModel cellA, CellModel cellB)
    {
        return (cellA.row == cellB.row && Mathf.Abs(cellA.col - cellB.col) == 1)
            || (cellA.col == cellB.col && Mathf.Abs(cellA.row - cellB.row) == 1);
    }

    /// <summary>
    /// Same test as IsNeighborCell against a raw position. Note the column-before-row parameter
    /// order.
    /// </summary>
    private bool IsNeighborCellByPos(CellModel cell, int col, int row)
    {
        return (cell.row == row && Mathf.Abs(cell.col - col) == 1)
            || (cell.col == col && Mathf.Abs(cell.row - row) == 1);
    }

    //动画播放完后，全局处理是否可点击
    public void BlockBackBtn(float delay = 0.5f) {
        _isDelayDone = false;
        StartCoroutine(DelayDone(delay));
    }

    IEnumerator DelayDone(float delay)
    {
        yield return new WaitForSeconds(delay);
        _isDelayDone = true;
    }

    /// <summary>
    /// Direction is passive minus active in (col, row). The active element and its obstacle play a
    /// bump toward the blocked neighbour. The cells stay selected here; the caller clears them.
    /// </summary>
    private void ShowBoardBlockAnim()
    {
        _swapDirection = new Vector2(_swapPassiveCell.col - _swapActiveCell.col, _swapPassiveCell.row - _swapActiveCell.row);
        Element element = currGridView.GetElement(_swapActiveCell.element);
        Obstacle obstacle = currGridView.GetObstacle(_swapActiveCell.obstacle);
        element.ShowBorderBlockAnim(_swapDirection);
        if (obstacle != null)
        {
            obstacle.ShowBorderBlockAnim(_swapDirection);
        }
        SoundManager.Instance.SwapFail();
    }

    private void ShowBoardBlockAnimByPos(int targetCol, int targetRow)
    {
        _swapDirection = new Vector2(targetCol - _swapActiveCell.col, targetRow - _swapActiveCell.row);
        Element element = currGridView.GetElement(_swapActiveCell.element);
        Obstacle obstacle = currGridView.GetObstacle(_swapActiveCell.obstacle);
        element.ShowBorderBlockAnim(_swapDirection);
        if (obstacle != null)
        {
            obstacle.ShowBorderBlockAnim(_swapDirection);
        }
        SoundManager.Instance.SwapFail();
    }

    #endregion

    #region Call Backs

    /// <summary>
    /// Tap handling, after the input, tutorial and prop checks. A tap on a swapable cell becomes
    /// the passive cell if it is an orthogonal neighbour of the active cell, and otherwise the new
    /// active cell. A tap on an unswapable neighbour, or on an empty position next to the
    /// selection, plays the blocked bump and clears the selection. The swap itself runs later, in
    /// OnTouchMoved or OnTouchEnded.
    /// </summary>
    private void OnTouchBegan(Vector2 point)
    {
        if (!IsOperatable())
        {
            return;
        }
        if (_isShowTutor)
        {
            return;
        }

        GridPosition pos = currGridView.TouchPointToGridPos(point);
        int rowIndex = pos.row;
        int colIndex = pos.col;
        CellModel cellModel = _level.currentGrid.GetActiveCellAt(rowIndex,colIndex);
        if (Singleton<TutorManager>.Instance.IsAllwoMove(cellModel) == false)
        {
            return;
        }
        // When the bottom bar is applying a prop, the tap goes to the prop and not to selection.
        if (LevelBottomBar.Current.UsingProps(cellModel)) {
            return;
        }
        Singleton<TutorManager>.Instance.TryDone();
        _selectAnim.SetActive(false);
        if (cellModel != null)
        {
            if (cellModel.swapable)
            {
                if (_swapActiveCell != null && ((_swapActiveCell.row == cellModel.row && Mathf.Abs(_swapActiveCell.col - cellModel.col) == 1)
                        || (_swapActiveCell.col == cellModel.col && Mathf.Abs(_swapActiveCell.row - cellModel.row) == 1)))
                {
                    _swapPassiveCell = cellModel;
                }
                else
                {
                    _swapActiveCell = cellModel;
                }
            }
            else
            {
                if (_swapActiveCell != null && IsNeighborCell(_swapActiveCell, cellModel))
                {
                    _swapPassiveCell = cellModel;
                    ShowBoardBlockAnim();
                    _swapActiveCell = null;
                    _swapPassiveCell = null;

                    StartGuideActions();
                }

                Tracker.Instance.TrackerElimination(cellModel.row, cellModel.col, cellModel.row, cellModel.col, TrackEliminationResult.Unswapable, levelLog);
            }
        } else
        {
            // 如果点击一个无物体的cell，
            if (_swapActiveCell != null && IsNeighborCellByPos(_swapActiveCell, colIndex, rowIndex))
            {
                _swapPassiveCell = cellModel;
                ShowBoardBlockAnimByPos(colIndex, rowIndex);
                StartGuideActions();
            }
            _swapActiveCell = null;
        }
    }

    /// <summary>
    /// Drag handling. The reference cell is the passive cell if there is one, else the active cell.
    /// The target is pulled to one step from it, with vertical movement checked first: from (4,4),
    /// dragging to (6,5) targets (5,4). Moving within the same cell does nothing. When a passive
    /// cell already exists, it becomes the active one and the stepped cell the passive one before
    /// DoSwap. Cells the tutorial forbids are treated as empty.
    /// </summary>
    private void OnTouchMoved(Vector2 point)
    {
        //屏蔽滑动放大“彩球”
        if (_enlargedElement != null)
        {
            _enlargedElement.transform.localScale = _enlargedElementOrigScale;
            _enlargedElement.transform.localPosition = _enlargedElementOrigPosition;
            _enlargedElementOrigScale = new Vector3(1, 1, 1);
            _enlargedElement = null;
        }
        if (!IsOperatable() || _swapActiveCell == null)
        {
            return;
        }
        if (_isShowTutor)
        {
            return;
        }
        GridPosition glocalPos = currGridView.TouchPointToGridPos(point);
        int row = glocalPos.row;
        int col = glocalPos.col;
        if (_level.currentGrid.IsActiveCell(row,col) == false)
        {
            return;
        }
        var standardCell = _swapPassiveCell != null ? _swapPassiveCell : _swapActiveCell;
        int ridx = standardCell.row;
        int cidx = standardCell.col;
        if (Mathf.Abs(row - ridx) > 0)
        {
            row = ridx + (row > ridx ? 1 : -1);
            col = cidx;
        } else if (Mathf.Abs(col - cidx) > 0) {
            row = ridx;
            col = cidx + (col > cidx ? 1 : -1);
        } else {
            return;
        }

        var cell = _level.currentGrid.GetCellAt(row, col);
        if (Singleton<TutorManager>.Instance.IsAllwoMove(cell) == false)
        {
            cell = null;
        }

        if (cell != null)
        {
            if (cell.swapable)
            {
                if (_swapPassiveCell != null)
                {
                    _swapActiveCell = _swapPassiveCell;
                    _swapPassiveCell = cell;
                }
                else
                {
                    _swapPassiveCell = cell;
                }

                DoSwap();
            }
            else
            {
                //非法交换,只要两cell相邻,画出方向即可。
                if (_swapActiveCell != null && IsNeighborCell(_swapActiveCell, cell))
                {
                    _swapPassiveCell = cell;
                    ShowBoardBlockAnim();
                    _swapActiveCell = null;
                    _swapPassiveCell = null;
                    StartGuideActions();
                }
                Tracker.Instance.TrackerElimination(standardCell.row, standardCell.col, cell.row, cell.col, TrackEliminationResult.Unswapable, levelLog);
            }
        }
        else
        {
            if (_swapActiveCell != null && IsNeighborCellByPos(_swapActiveCell, col, row))
            {
                _swapPassiveCell = cell;
                ShowBoardBlockAnimByPos(col, row);
                StartGuideActions();
            }
            _swapActiveCell = null;
        }
    }

    /// <summary>
    /// With a passive cell from a second tap, the swap runs now. With only an active cell, the
    /// select arrow is parented under the current grid's Guides holder and shown at x = col, y =
    /// row.
    /// </summary>
    private void OnTouchEnded(Vector2 point)
    {
        //屏蔽滑动放大“彩球”
        if (_enlargedElement != null)
        {
            _enlargedElement.transform.localScale = _enlargedElementOrigScale;
            _enlargedElement.transform.localPosition = _enlargedElementOrigPosition;
            _enlargedElementOrigScale = new Vector3(1, 1, 1);
            _enlargedElement = null;
        }

        if (!IsOperatable() || _swapActiveCell == null)
        {
            return;
        }
        if (_isShowTutor)
        {
            return;
        }
        if (_swapPassiveCell != null)
        {
            DoSwap();
        }
        else
        {
            _selectAnim.transform.SetPositionXY(_swapActiveCell.col, _swapActiveCell.row);
            if (_selectAnim.transform.parent != currGridView.GetHolder(AboveGridBorderType.Guides, 0))
            {
                currGridView.GetHolder(AboveGridBorderType.Guides, 0).AddChild(_selectAnim.transform);
            }
            _selectAnim.SetActive(true);
        }
    }

    /// <summary>
    /// Enlarges the pressed swapable element to scale 2 and moves its z by −_enlargeOffZ, after
    /// saving its original scale and position. The next move or release restores them. It is
    /// ignored while any tutorial reference is held.
    /// </summary>
    private void OnLongPressed(Vector2 point)
    {
        if (!IsOperatable())
        {
            return;
        }

        if (_isShowTutor)
        {
            return;
        }
        if (_tutorReferenceCount > 0)
        {
            return;
        }
        GridPosition pos = currGridView.TouchPointToGridPos(point);
        int rowIndex = pos.row;
        int colIndex = pos.col;
        CellModel cell = _level.currentGrid.GetActiveCellAt(rowIndex, colIndex);
        if (Singleton<TutorManager>.Instance.IsAllwoMove(cell) == false)
        {
            return;
        }
        if (LevelBottomBar.Current.UsingProps(cell)) {
            return;
        }
        if (cell != null && cell.swapable)
        {
            Element ele = GetElementView(rowIndex, colIndex);
            if (ele != null)
            {
                _enlargedElement = ele;
                _enlargedElementOrigScale = ele.transform.localScale;
                _enlargedElementOrigPosition = ele.transform.localPosition;
                ele.transform.localScale = new Vector3(2, 2, 1);
                ele.transform.localPosition = new Vector3(_enlargedElementOrigPosition.x, _enlargedElementOrigPosition.y, _enlargedElementOrigPosition.z - _enlargeOffZ);
            }
        }
    }
    #endregion

    #region helper

    /// <summary>
    /// Requires both cells to be set. If the grid border blocks the pair, it plays the bump, tracks
    /// it as unswapable, and clears the selection. Otherwise it stops any hint and asks the engine
    /// for a matching pair; a null result means the swap matches nothing. It then slides both
    /// pieces toward each other, with the active one's views pushed a z-level, and calls
    /// OnSwapDone(false) after 0.167 s. Tracking and sound record whether the swap matched.
    /// </summary>
    private void DoSwap()
    {
        _swapDirection = new Vector2(_swapPassiveCell.col - _swapActiveCell.col, _swapPassiveCell.row - _swapActiveCell.row);
        Element ele0 = currGridView.GetElement(_swapActiveCell.element);
        Element ele1 = currGridView.GetElement(_swapPassiveCell.element);
        Obstacle obs0 = currGridView.GetObstacle(_swapActiveCell.obstacle);
        Obstacle obs1 = currGridView.GetObstacle(_swapPassiveCell.obstacle);
        if (_engine.grid.IsBorderBlock(_swapActiveCell, _swapPassiveCell))
        {
            Tracker.Instance.TrackerElimination(_swapActiveCell.row, _swapActiveCell.col, _swapPassiveCell.row, _swapPassiveCell.col, TrackEliminationResult.Unswapable, levelLog);

            ele0.ShowBorderBlockAnim(_swapDirection);
            if (obs0 != null)
            {
                obs0.ShowBorderBlockAnim(_swapDirection);
            }
            SoundManager.Instance.SwapFail();

            
            this._swapActiveCell = null;
            this._swapPassiveCell = null;
        }
        else
        {
            Singleton<TutorManager>.Instance.TutoDone();
            HideSwapHintAim();

            // Stays true until OnSwapDone commits or reverses, so touches during the slide are
            // ignored.
            _isSwapping = true;
            _currPair = _engine.TrySwapping(_swapActiveCell, _swapPassiveCell);

            ele0.ShowMoveAnim(true, _swapDirection);

            UpView(ele0.transform, 1);
            if (obs0 != null)
            {
                obs0.ShowMoveAnim(true, _swapDirection);
				UpView(obs0.transform, 1);
            }
            ele1.ShowMoveAnim(false, -_swapDirection);
            if (obs1 != null)
            {
                obs1.ShowMoveAnim(false, -_swapDirection);
            }

            gameObject.RunActions(
                new MTDelayTime(0.167f),
                new MTCallFuncO(OnSwapDone, false));

            if (_currPair != null)
            {
                GamePlayTracker.Instance.TrackExchangeOperation
                    (_swapActiveCell.row, _swapActiveCell.col, _swapPassiveCell.row, _swapPassiveCell.col, true);
                SoundManager.Instance.SwapAction();
            }
            else
            {
                GamePlayTracker.Instance.TrackExchangeOperation
                    (_swapActiveCell.row, _swapActiveCell.col, _swapPassiveCell.row, _swapPassiveCell.col, false);
                SoundManager.Instance.SwapFail();
            }

        }
    }

    /// <summary>
    /// The forward call (reverse false) exchanges the two elements' XY positions and snaps each
    /// obstacle onto its element. With a pair, the engine applies the swap, SuccessfulSwitch fires,
    /// and one move is spent. Without one, the pieces slide back and the method runs again after
    /// 0.167 s with reverse true. That second call swaps the positions back, resets z order,
    /// re-shows the hint and releases input. The early return covers calls after the selection was
    /// cleared.
    /// </summary>
    private void OnSwapDone(object reverse)
    {
        if (_swapActiveCell == null || _swapPassiveCell == null)
        {
            return;
        }

        Element ele0 = currGridView.GetElement(_swapActiveCell.element);
        Element ele1 = currGridView.GetElement(_swapPassiveCell.element);
        Obstacle obs0 = currGridView.GetObstacle(_swapActiveCell.obstacle);
        Obstacle obs1 = currGridView.GetObstacle(_swapPassiveCell.obstacle);

        ele0.transform.SwapPositionXY(ele1.transform);
        if (obs0 != null)
        {
            Vector3 original = ele0.transform.localPosition;
            obs0.transform.SetPositionXY(original.x, original.y);
        }
        if (obs1 != null)
        {
            Vector3 original = ele1.transform.localPosition;
            obs1.transform.SetPositionXY(original.x, original.y);
        }

        if ((bool)reverse)
        {
            ele0.ShowStillAnim();
            if (obs0 != null)
            {
                obs0.ShowStillAnim();
            }

            currGridView.ResetItemZOrder(ele1);
            ele1.ShowStillAnim();
            if (obs1 != null)
            { 
                currGridView.ResetItemZOrder(obs1);
                obs1.ShowStillAnim();
            }

            ShowSwapHintAnim();

            this._swapActiveCell = null;
            this._swapPassiveCell = null;

            _isSwapping = false;
        }
        else
        {
            if (_currPair != null)
            {
                ele0.ShowStillAnim();
                if (obs0 != null)
                {
                    obs0.ShowStillAnim();
                }
                ele1.ShowStillAnim();
                if (obs1 != null)
                {
                    obs1.ShowStillAnim();
                }
                _engine.DoSwapping(_currPair);

                ModelBinder.OnPropChanged(ModelPropKey.SuccessfulSwitch.ToString());
                _currPair = null;
                this._swapActiveCell = null;
                this._swapPassiveCell = null;
                _isSwapping = false;

                // Moves are spent only here, on a swap that matched. Reversed swaps and blocked
                // attempts cost nothing.
                _level.moves--;

                _level.costMoves++;
                // costMoves counts successful swaps and is what the free-gift check is based on.
                CheckFreeGift(_level.costMoves, ele0.transform.position);
            }
            else
            {
                currGridView.ResetItemZOrder(ele0);
                ele0.ShowMoveAnim(false, -_swapDirection);
                if (obs0 != null)
                {
                    currGridView.ResetItemZOrder(obs0);
                    obs0.ShowMoveAnim(false, -_swapDirection);
                }

                ele1.ShowMoveAnim(true, _swapDirection);
                    
                UpView(ele1.transform, 1);
                if (obs1 != null)
                {
                    obs1.ShowMoveAnim(true, _swapDirection);
					UpView(obs1.transform, 1);
                }

                gameObject.RunActions(
                    new MTDelayTime(0.167f),
                    new MTCallFuncO(OnSwapDone, true));

                Tracker.Instance.TrackerElimination(
                    _swapActiveCell.row,
                    _swapActiveCell.col,
                    _swapPassiveCell.row,
                    _swapPassiveCell.col,
                    TrackEliminationResult.Unmatchable,
                    levelLog);
            }
        }
    }

    #endregion

    #region Hint

    /// <summary>
    /// Restarts the hint poller from scratch; during a tutorial none is started.
    /// </summary>
    private void StartSwapHint()
    {
        StopSwapHint();
        if (TutorManager.isTutorAct())
        {
            return;
        }
        _swapHintCoroutine = CheckSwapHint();
        StartCoroutine(_swapHintCoroutine);
    }

    public static void StopHint()
    {
        if (Current != null)
        {
            Current.StopSwapHint();
        }
    }

    public void StopSwapHint()
    {
        if (_swapHintCoroutine != null)
        {
            StopCoroutine(_swapHintCoroutine);
            _swapHintCoroutine = null;
        }
        HideSwapHintAim();
        _swapHintPair = null;
    }

    /// <summary>
    /// The old hint is hidden first because HideSwapHintAim works on whatever _swapHintPair holds
    /// at that moment.
    /// </summary>
    public void ShowSwapHintAnim(SwapablePair pair)
    {
        HideSwapHintAim();
        _swapHintPair = pair;
        ShowSwapHintAnim();
    }

    /// <summary>
    /// Every HINT_INTERVAL seconds, if no hint is showing and input is allowed, the first swapable
    /// pair in the active range is shown. _swapHintPair stays set after that, so no new pair is
    /// picked until StopSwapHint clears it. The loop runs until the coroutine is stopped.
    /// </summary>
    private IEnumerator CheckSwapHint()
    {
        while (true)
        {
            yield return new WaitForSeconds(GameConfig.HINT_INTERVAL);
            if (_swapHintPair == null && IsOperatable(true))
            {
                List<SwapablePair> pairs = _engine.GetAllSwapablePairs(_level.currentGrid.activeRange);
                if (pairs != null && pairs.Count > 0)
                {
                    _swapHintPair = pairs[0];
                    ShowSwapHintAnim();
                }
            }
        }
    }


    /// <summary>
    /// The active piece and its obstacle nudge toward the partner. Without active match info only
    /// the passive piece pulses. Otherwise every element in the active match except the passive one
    /// pulses once, duplicates skipped, each with the obstacle of its cell at the same list index.
    /// Every animated view is pushed a z-level, which HideSwapHintAim resets.
    /// </summary>
    private void ShowSwapHintAnim()
    {
        if (_swapHintPair == null)
        {
            return;
        }

        CellModel cell1 = _swapHintPair.activeCell;
        CellModel cell2 = _swapHintPair.passiveCell;
        Element ele1 = currGridView.GetElement(cell1.element);
        Element ele2 = currGridView.GetElement(cell2.element);
        Obstacle obs1 = currGridView.GetObstacle(cell1.obstacle);
        Obstacle obs2 = currGridView.GetObstacle(cell2.obstacle);
        Vector2 direction = new Vector2(cell2.col - cell1.col, cell2.row - cell1.row);
        _swapHintElems.Clear();
        _swapHintObstacleViews.Clear();
        if (_swapHintPair.activeMatchInfo == null)
        {
            _swapHintElems.Add(ele2);
            _swapHintObstacleViews.Add(obs2);
        }
        else
        {
            List<CellModel> cells = _swapHintPair.activeMatchInfo.matchCells;
            for (int i = 0; i < cells.Count; i++)
            {
                CellModel cell = cells[i];
                Element ele = currGridView.GetElement(cell.element);
                if (!_swapHintElems.Contains(ele) && ele != ele2)
                {
                    _swapHintElems.Add(ele);
                    _swapHintObstacleViews.Add(currGridView.GetObstacle(cell.obstacle));
                }
            }
        }

        ele1.ShowHintAnim(direction);
		UpView(ele1.transform, 1);
        if (obs1 != null)
        {
            obs1.ShowHintAnim(direction);
			UpView(obs1.transform, 1);
        }
            
        for (int i = 0; i < _swapHintElems.Count; i++)
        {
            Element ele = _swapHintElems[i];
            ele.ShowHintAnim(Vector2.zero);
			UpView(ele.transform, 1);
            Obstacle obs = _swapHintObstacleViews[i];
            if (obs != null)
            {
                obs.ShowHintAnim(Vector2.zero);
                UpView(obs.transform, 1);
            }
        }
    }

    /// <summary>
    /// Returns the hinted views to still and resets their z order. It leaves _swapHintPair set;
    /// StopSwapHint and ShowSwapHintAnim(pair) replace or clear it.
    /// </summary>
    private void HideSwapHintAim()
    {
        if (_swapHintPair == null)
        {
            return;
        }

        CellModel cell1 = _swapHintPair.activeCell;
        Element ele1 = currGridView.GetElement(cell1.element);
        Obstacle obs1 = currGridView.GetObstacle(cell1.obstacle);
        if (ele1 != null)
        {
            ele1.ShowStillAnim();
            currGridView.ResetItemZOrder(ele1);
        }
        if (obs1 != null)
        {
            obs1.ShowStillAnim();
            currGridView.ResetItemZOrder(obs1);
        }
        for (int i = 0; i < _swapHintElems.Count; i++)
        {
            Element ele = _swapHintElems[i];
            if (ele != null)
            {
                ele.ShowStillAnim();
                currGridView.ResetItemZOrder(ele);
            }
            Obstacle obs = _swapHintObstacleViews[i];
            if (obs != null)
            {
                obs.ShowStillAnim();
                currGridView.ResetItemZOrder(obs);
            }
        }
    }

    #endregion

    #region CheatFunctions

    /// <summary>
    /// Forces the level model into a win, ends the round, and runs the round-end handling at once,
    /// so the normal win path (OnLevelSucceed) plays.
    /// </summary>
    public void CheatShowJammingWin()
    {
        _level.CheatWin();
        _engine.setCheatRoundEnd();
        InformCustomersCheatWin();
        OnEngineStateChange(EngineState.RoundEnded);
    }

    /// <summary>
    /// Skips the win animation: sets the result to Win and shows the congratulation tip on the next
    /// frame. delay_win_time stays 0 afterwards, so later DelayShowWindow calls also wait 0.
    /// </summary>
    public void CheatWin(){
        Singleton<GameManager>.Instance.lastLevelResult = LevelResult.Win;
        _level.CheatWin();
        _engine.setCheatRoundEnd();
        InformCustomersCheatWin();
        delay_win_time = 0;
        StartCoroutine(DelayShowWindow());
    }

    /// <summary>
    /// Default wait between the last bonus round and the congratulation tip.
    /// </summary>
    private float delay_win_time = 0.8f;
    private IEnumerator DelayShowWindow()
    {
        yield return new WaitForSeconds(delay_win_time);
        PopupPanelManager.Current.ShowCongratulationTip();
    }

    /// <summary>
    /// 由ModalPanel的回调统一调用
    /// </summary>
    public void OnHideCongratulationTip()
    {
        Current.LevelSuccOrFail(LevelLogResult.Succ);
        StartCoroutine(SaveSuccessfulLevelData());
    }

    /// <summary>
    /// Normal launches update the user's stored LevelStatus; every other source works on a fresh
    /// LevelStatus object. Outside Weeks, the share type is set by the first matching condition: a
    /// failed streak over 9, any colour-with-colour swap, more than 4 bombs made in a row, more
    /// than 2 colour bombs triggered, then zero moves left. Normal, Instance and Monopoly launches
    /// earn one energy.
    /// </summary>
    private IEnumerator SaveSuccessfulLevelData()
    {
        int currLevelId = Singleton<GameManager>.Instance.currLevel;
        UserModel user = Singleton<GameManager>.Instance.User;
		LevelStatus levelStatus = null;
		if(_levelLaunchSource == LevelLaunchSource.Normal) {
        	levelStatus = user.GetLevelStatus(currLevelId);
		} else {
			levelStatus = new LevelStatus(false, currLevelId);
		}
        if (_levelLaunchSource != LevelLaunchSource.Weeks) {
            if(levelStatus.ContinuityFailedCountVariation > 9)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.NeverGiveUp;
            }
            else if (levelLog.ColorSwapColorCount > 0)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.LuckyBaby;
            }
            else if (levelLog.ContinuityMakeBombMaxCount > 4)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.BombMaker;
            }
            else if (levelLog.TriggerColorCount > 2)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.ColorBombTrigger;
            }
            else if (levelLog.moveStepLeft == 0)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.ThrillingPass;
            }
        }

        if (_levelLaunchSource == LevelLaunchSource.Normal ||
            _levelLaunchSource == LevelLaunchSource.Instance ||
            _levelLaunchSource == LevelLaunchSource.Monopoly)
        {
            user.EnergyStatus.AddEnergy(1, EnergyGainType.FinishLevel);
        }
        levelStatus.ContinuityFailedCountVariation = -levelStatus.ContinuityFailedCount;

        yield return new WaitForSeconds(0.3f);

        LevelTopBar topBar = LevelTopBar.Current;
        // At least one star is reported. If the score is below the first star threshold, the star
        // bar is moved up to that threshold, but info.score keeps the real score.
        int stars = Mathf.Max(1, topBar.getStar());
        int score = topBar.Score;
        if (score < topBar.GetStarScore(0))
        {
            topBar.UpdateStarViews(topBar.GetStarScore(0));
        }

        LevelSuccInfo info = new LevelSuccInfo(currLevelId);
        info.beforeScore = levelStatus.Score;
        levelStatus.Score = Mathf.Max(levelStatus.Score, score);
        info.score = score;
        info.stars = stars;
        info.highscore = levelStatus.Score;
        // On the first clear of a Normal level (Stars ≤ 0), it marks the level as newly closed,
        // resets the max-level fail count, and credits all stars plus one level to Quest. A replay
        // credits only the improvement: going from 1 to 3 stars adds 2. The first time a level
        // reaches 3 stars also fires FirstThreeStar.
        if (_levelLaunchSource == LevelLaunchSource.Normal)
        {
            if (levelStatus.Stars <= 0)
            {
                Singleton<GameManager>.Instance.lastLevelIsClosed = true;
                user.LtsStatus.CurrMaxLevelFailCount = 0;
                user.Quest.AddStars(stars);
                user.Quest.AddLevel();
            }
            else
            {
                //添加关卡星级等级的星星数
                if (stars > levelStatus.Stars)
                {
                    user.Quest.AddStars(stars - levelStatus.Stars);
                }
                Singleton<GameManager>.Instance.lastLevelIsClosed = false;
            }
            if (levelStatus.Stars < stars)
            {
                if (stars == 3) {
                    Singleton<GameManager>.Instance.EvtelorHelper.FirstThreeStar(currLevelId);
                }
                levelStatus.Stars = stars;
            }
        }
        else if (_levelLaunchSource == LevelLaunchSource.Instance)
        {
            if (levelStatus.Stars <= 0)
            {
                Singleton<GameManager>.Instance.lastLevelIsClosed = true;
            }
            else
            {
                Singleton<GameManager>.Instance.lastLevelIsClosed = false;
            }
            Singleton<InstanceZoneActivityHelper>.Instance.OnInstanceLevelFinished(currLevelId);
            PopupPanelManager.Current.ShowInstanceLevelSuccBox();
            yield break;
        }
        else if (_levelLaunchSource == LevelLaunchSource.Weeks)
        {
            WeekRaceStatusModel status = user.WeekRaceStatus;
            WeekRaceData weekData = user.WeekRaceData;
            //Level舍弃最后一个万能柠檬作为分数
            int ele23 = _level.CheckThenGetRemainNumOfTarget(ItemType.Element, 13, ElementColor.None);

            // The Weeks result replaces the score in info. Two share types depend on the stored
            // highest score: a first lemon when both the highest and total scores are 0, or a
            // first time beating a positive highest score, which is then flagged as done.
            Singleton<InstanceWeekRaceActivityHelper>.Instance.UpdateScore(ele23);
            
            info.score = ele23;
            info.highscore = status.HighestScore;
            
            //第一次升级超越原本最高分时会给玩家一个特殊的图片用来分享，前置条件是玩家曾经进入过周赛活动且在周赛关第一次获得了柠檬（HighestScore = 0）
            if (status.HighestScore == 0 && status.TotalScore == 0 && info.score > 0)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.WeekRaceFirstGetLemon;
            }
            else if (status.HighestScore > 0 && info.score > status.HighestScore && !weekData.FirstSurpassSelf)
            {
                Singleton<GameManager>.Instance.shareType = ShareType.WeekRaceFirstSurpassSelf;
                weekData.FirstSurpassSelf = true;
            }
        }
        else if (_levelLaunchSource == LevelLaunchSource.Monopoly)
        {
            Singleton<GameManager>.Instance.User.monopolyModel.PassLevel();
            Singleton<GameManager>.Instance.GotoMapScene();
            yield break;
        }
        else if (_levelLaunchSource == LevelLaunchSource.Circus)
        {
            PopupPanelManager.Current.ShowCircusLevelSuccBox();
            yield break;
        } else if (_levelLaunchSource == LevelLaunchSource.Halloween)
        {
            PopupPanelManager.Current.ShowHalloweenLevelSuccBox();
            yield break;
        } else if (_levelLaunchSource == LevelLaunchSource.Christmas)
        {
            PopupPanelManager.Current.ShowChristmasLevelSuccBox();
            yield break;
        } else if (_levelLaunchSource == LevelLaunchSource.FiveLevelsZone)
        {
            PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneBox>(PopupPanelWayType.Normal, true);
            yield break;
        } else if (_levelLaunchSource == LevelLaunchSource.EightLevelsZone)
        {
            EightLevelsZoneManager.Instance.LevelSuccess(true);
            yield break;
        }

        // The hat-lottery box replaces the end box on hat levels, except in editor test runs.
        if (HalloweenHatLevelMgr.IsHatLevel(level.id, HalloweenHatLevelMgr.HatLevelJudgmentType.Success)
            && LevelEditor.LevelEditorController.testLevelConf == null)
        {
            PopupPanelManager.Current.ShowHalloweenHatLevelLotteryBox(info);
        }
        else
        {
            PopupPanelManager.Current.ShowEndWinBox(info);
        }
    }


    private void OnUpdateWeekRaceScore(int ret, GameServerRequestItem requstItem, QuabeRex.Utils.MTJSONObject res)
    {
        if (this == null || res == null)
        {
            // View is destroyed.
            return;
        }

        if (ret != 0)
        {
            if (ret == -1)
            {
                Debug.Log("[WeekRace] : Week race is not active yet");
            }
            else if (ret == -2)
            {
                Debug.Log("[WeekRace] : Week race has already over");
            }
        }
        else
        {
            Debug.Log("[WeekRace] : Updated score");
            Singleton<InstanceWeekRaceActivityHelper>.Instance.retryTime = 0;
            Singleton<InstanceWeekRaceActivityHelper>.Instance.GetWeekRaceActivityInfo();
        }
    }
    #endregion Cheat

    #region Event (Grid/Cell)

    /// <summary>
    /// Drives the round flow. While a round runs, it clears the screen info, stops hints and sets
    /// up the generators. At round end there are two paths. Win handling runs if the level is
    /// complete, already won, or, on Weeks levels, the camera path is at its end and
    /// TargetCompeleteCurrentScreen returns 2. Otherwise it checks for a dead board and for
    /// remaining moves.
    /// </summary>
    private void OnEngineStateChange(EngineState state)
    {
        if (_engine.isRoundRunning)
        {
            LevelTopBar.Current.CleanScreenInfo();
            StopGuideActions();
            _level.SetupGenerators(_engine.round.isSwapDoneThisRound, _isStartDone);
        }
        else if (_engine.isRoundEnded)
        {
            if (_level.isComplete || Singleton<GameManager>.Instance.lastLevelResult == LevelResult.Win ||
                (levelLaunchSource == LevelLaunchSource.Weeks && CameraTrackPath.instance.IsEndRange &&
                 Current.TargetCompeleteCurrentScreen() > 1))
            {
                // The bomb search runs on every win-path round end. The first such round end
                // (isWinningPlayed false) calls OnLevelSucceed. After that, while bombs are found,
                // isDelayShowing blocks input and they are triggered, which produces another
                // round. When none remain, the robot receives the result, or, if the Weeks prop is
                // not used, the congratulation tip is shown after delay_win_time.
                bool existedBomb = Engine.Instance.FindExistBombAndTrigger();
                //生成落地效果中，包含炸弹出现的话，就触发炸弹
                if (isWinningPlayed && existedBomb)
                {
                    isDelayShowing = true;
                    Engine.Instance.TriggerBomb();
                }
                else if (isWinningPlayed && !existedBomb)
                {
                    if (LevelRobot.IsTesting) {
                        LevelRobot.Instance.OnLevelEnd(true, _level.moves);
                    } else {
                        if (LevelWeeksProp.Current.TryUseWeeksProp() == false) {
                            StartCoroutine(DelayShowWindow());
                            isDelayShowing = true;
                        }
                    }
                }
                else
                {
                    OnLevelSucceed();
                }
            }
            else
            {
                //最终状态
                bool isShuffled = !_engine.CheckSwappable();
                if (isShuffled)
                {
                    bool suc = DoShuffle();
                    if (suc)
                    {
                        isShuffled = false;
                    } else {
                        if (LevelRobot.IsTesting) {
                            LevelRobot.Instance.OnLevelEnd(false, _level.moves);
                        } else {
                            OnLevelFailed();
                        }
                    }
                }
                if (isShuffled == false)
                {
                    // Out of moves leads to the add-moves flow through
                    // FailedToPassLevelOnFirstTry; the test robot just stops here.
                    if (_level.moves <= 0)
                    {
                        if (LevelRobot.IsTesting) {
                            return;
                        }
                        Singleton<GameManager>.Instance.User.Quest.ClearNegativeCount();
                        StartCoroutine(FailedToPassLevelOnFirstTry());
                    }
                    else
                    {
                        // The luck wheel shows once per level on qualifying Circus and Halloween
                        // levels. The add-start-prop box shows once on qualifying Christmas
                        // levels: start props are placed now and RoundStart is left to the box.
                        // Any other round end calls RoundStart directly.
                        if (!hasShownLuckWheelBeforeLevelBox && NeedShowLuckWheel)
                        {
                            hasShownLuckWheelBeforeLevelBox = true;
                            PopupPanelManager.Current.ShowLuckWheelBeforeLevelBox();
                        }
                        if (!_hasShowAddStartProp && NeedShowAddStartProp)
                        {
                            UseStartProps();
                            _hasShowAddStartProp = true;
                            _isAddStartPropShowing = true;
                            PopupPanelManager.Current.ShowGeneralBox<AddStartPropBox>(PopupPanelWayType.SLIDE_UP);
                        }
                        else
                        {
                            //开始正常状态
                            RoundStart();
                        }
                    }
                }
            }
        }
    }

    private bool NeedShowLuckWheel
    {
        get
        {
            switch (Singleton<GameManager>.Instance.levelPlaySource)
            {
                case LevelLaunchSource.Circus:
                    return Singleton<GameManager>.Instance.User.TastyCircus.GroupCount >= TastyCircusConfig.tastyCircusOpenWheelStartGroup;
                case LevelLaunchSource.Halloween:
                    return Singleton<GameManager>.Instance.User.Halloween.GroupCount >= HalloweenConfig.halloweenOpenWheelStartGroup;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// False whenever the luck wheel applies. True only on Christmas launches once the Christmas
    /// max level reaches the booster open level minus one: an open level of 5 qualifies from max
    /// level 4.
    /// </summary>
    public bool NeedShowAddStartProp
    {
        get
        {
            if (NeedShowLuckWheel)
            {
                return false;
            }
            int maxLevel = Singleton<GameManager>.Instance.User.GetDataModel<ChristmasDataModel>().MaxLevel;
            if (levelLaunchSource == LevelLaunchSource.Christmas && maxLevel >= ChristmasConfig.christmasStartBoosterOpenLevel - 1)
            {
                return true;
            }
            return false;
        }
    }

    private bool _isAddStartPropShowing = false;
    private bool _hasShowAddStartProp = false;
    /// <summary>
    /// Called at every ordinary round end. UseStartProps runs each time, but after the first call
    /// its list is empty, so only the first round places props.
    /// </summary>
    public void RoundStart(){
        _isAddStartPropShowing = false;
        UseStartProps();
        EventManager.ExecuteEvent(TTEvent.OnRoundStart.ToString());
        StartGuideActions();
    }

    public void NotifyCustomersRoundEnded()
    {
        if (_musicCustomer != null) _musicCustomer.OnMovesChanged(_level.moves);
        if (_collectionCustomer != null) _collectionCustomer.OnMovesChanged(_level.moves);
        if (_walkCustomer != null) _walkCustomer.OnMovesChanged(_level.moves);
        if (_jamCustomer != null) _jamCustomer.OnMovesChanged(_level.moves);
        for (int i = 0; i < _mixedCartoonCustomers.Count; i++) _mixedCartoonCustomers[i].OnMovesChanged(_level.moves);
        _customerManager.OnMovesChanged(_level.moves);
    }

    /// <summary>
    /// On a non-Weeks win, a single cheers variant, 0 or 1 (the int Random.Range excludes 2), is
    /// drawn once and shared so all customers play the same one. Weeks wins play the drink
    /// animation instead. A loss tells each cartoon customer the level failed.
    /// </summary>
    public void InformCustomersLevelComplete(bool win)
    {
        if (win)
        {
            //weeks 特殊处理
            if (Singleton<GameManager>.Instance.levelPlaySource == LevelLaunchSource.Weeks)
            {
                for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
                {
                    _mixedCartoonCustomers[i].ShowDrinkAnim();
                }
            }
            else
            {
                int idx = UnityEngine.Random.Range(0, 2);
                for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
                {
                    _mixedCartoonCustomers[i].ShowCheersAnim(idx);
                }
            }
        }
        else
        {
            for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
            {
                _mixedCartoonCustomers[i].OnLevelFailed();
            }
        }
    }

    private void InformCustomersCheatWin()
    {
        for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
        {
            _mixedCartoonCustomers[i].OnCheatWin();
        }
    }

    #endregion

    #region Level Logic

    /// <summary>
    /// Builds targetInfo as comma-separated "type.a.b" entries with the trailing comma removed. For
    /// subtype-111 targets, a and b are the fairy's row and column. Otherwise they are the
    /// eliminated and required counts, where a complete target reports required/required. Example:
    /// an incomplete target at 5 of 20 gives "&lt;type&gt;.5.20". A success records at least one
    /// star, and a Weeks success with zero moves left is logged as Failed.
    /// </summary>
    public void UpdateLevelLogInfo(LevelLogResult result)
    {
        if (levelLog == null)
        {
            return;
        }
        
        string info = String.Empty;
        List<TargetModel> targets = _level.targets;
        for (int i = 0; i < targets.Count; i++)
        {
            TargetModel target = targets[i];
            if (target.type == ItemType.Element && target.subType == 111)
            {
                ElementModel fairy = currGridView.model.fairy;
                if (fairy == null)
                {
                    Debug.LogError("target set to lollipop, but no fairy on the grid!");
                }
                else
                {
                    info += string.Format("{0}.{1}.{2},", (int)target.type, fairy.row, fairy.col);
                }
            }
            else if (!target.isComplete)
            {
                info += String.Format("{0}.{1}.{2},", (int) target.type, target.numElim, target.numReq);
            }
            else
            {
                info += String.Format("{0}.{1}.{2},", (int) target.type, target.numReq, target.numReq);
            }
        }
        if (info.Length > 0)
        {
            info = info.Substring(0, info.Length - 1);
        }

        levelLog.targetInfo = info;

        LevelTopBar view = LevelTopBar.Current;
        levelLog.stars = view.getStar();
        levelLog.score = view.Score;
        levelLog.result = result;
        if (result == LevelLogResult.Succ) {
            levelLog.stars = Mathf.Max(levelLog.stars, 1);
            if (levelLog.source == LevelLaunchSource.Weeks) {
                levelLog.weeksId = Singleton<InstanceWeekRaceActivityHelper>.Instance.weekRaceStatus.ID;
                levelLog.weeksLoopId = Singleton<InstanceWeekRaceActivityHelper>.Instance.weekRaceStatus.CycleIndex;
                if (levelLog.moveStepLeft == 0) {
                    levelLog.result = LevelLogResult.Failed;
                }
            }
        }
    }
    
    public void OnMoveChanged(System.Object value)
    {
        if (levelLog != null)
        {
            levelLog.currMoves = _level.moves;
        }
    }

    public void OnLevelWeeksTargetChanged(System.Object value)
    {
        if (levelLog != null)
        {
            levelLog.collectCount = (int)value;
        }
    }
    
    public void OnGridCameraMove(System.Object value)
    {
        if (levelLog != null)
        {
            levelLog.curRangeIndex = (int)value;
        }
    }

    /// <summary>
    /// The result is set to Failed first and overwritten with Win on success, which also pays out
    /// the level's diamond reward. On Normal launches, a success resets the first-pay and fail-ad
    /// counters, while a failure raises them only when this is the level right after CurrMaxLevel.
    /// The log is then sent to the event listeners and trackers and marked as sent.
    /// </summary>
    public void LevelSuccOrFail(LevelLogResult result)
    {
        UpdateLevelLogInfo(result);
        Singleton<GameManager>.Instance.lastLevelResult = LevelResult.Failed;
        if (result == LevelLogResult.Succ) {
            Singleton<GameManager>.Instance.lastLevelResult = LevelResult.Win;
            
            //关卡成功，发钻
            UserModel userModel = Singleton<GameManager>.Instance.User;
            userModel.AddCash(userModel.levelAwardDiamonds, true, GotCashSourceType.LevelDiamondBox);
        }

        if (_levelLaunchSource == LevelLaunchSource.Normal) {
            if (result == LevelLogResult.Succ) {
                FirstPayMgr.failCount = 0;
                LevelFailAdMgr.failCount = 0;
                LevelFailAdMgr.firstPassed = false;
            } else if (level.id == Singleton<GameManager>.Instance.User.CurrMaxLevel + 1) {
                ++ FirstPayMgr.failCount;
                ++ LevelFailAdMgr.failCount;
            }
        }

        EventManager.ExecuteEvent<LevelLogResult, LevelModel>(TTEvent.OnLevelSuccOrFail.ToString(), result, level);
        Singleton<GameManager>.Instance.EvtelorHelper.LevelEnd(levelLog);
        Tracker.Instance.TrackLevelEnd(levelLog);
	levelLog.HasSendEndTrack = true;
    }

    /// <summary>
    /// 必须保证有解的情况下才能Shuffle
    /// </summary>
    public bool DoShuffle()
    {
        // The engine returns the cells it moved. Null or empty means no shuffle was possible, and
        // the caller treats that as a loss. _shuffleCmd blocks input until its DoneEvent arrives.
        List<CellModel> cellList = _engine.Shuffle();
        if (cellList != null && cellList.Count > 0)
        {
            _shuffleCmd = new ShuffleCmd(cellList);
            _shuffleCmd.DoneEvent += OnShuffleFinished;
            _shuffleCmd.Start();
            
            levelLog.shuffleCount++;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Clears the shuffle lock and refreshes the swap-pair counts and grid state in the log and
    /// tracker for the new layout.
    /// </summary>
    public void OnShuffleFinished(BaseCommand cmd)
    {
        _shuffleCmd = null;
        _engine.GetAllSwapableInfo(_engine.grid.activeRange, out LevelController.Current.levelLog.roundSwapPairCount, out LevelController.Current.levelLog.roundSwapPairBombCount);
        GamePlayTracker.Instance.TrackGridState(_engine.grid, _level);
    }

    #endregion


    #region Comb
    public void ShowCombAnim(string animName)
    {
        // Through the setter this pushes the jamming deadline at least this far past now and never
        // shortens it.
        jammingTimeDelay = 1.433f;     //播放combo动画时间
        //Combo
        if (_comboAnim == null)
        {
            _comboAnim = AssetUtility.CreateComboAnim();
        }

        _comboAnim.transform.SetPositionXY(gridCamera.viewport.centerX, gridCamera.viewport.centerY);
        _comboAnim.transform.SetPositionZ(0);

        EffectController.Current.gridEffectsHolder.AddChild(_comboAnim.transform);

        //固定大小为0.45
        _comboAnim.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
        _comboAnim.SetActive(true);

        SkeletonAnimation skeletonAnimation = _comboAnim.GetComponentInChildren<SkeletonAnimation>();
        if (skeletonAnimation == null)
        {
            return;
        }
        skeletonAnimation.Initialize(true);
        skeletonAnimation.Skeleton.SetSkin(animName);
        skeletonAnimation.state.End += delegate
        {
			_comboAnim.transform.SetParent(ObjectPool.Instance.transform);
			_comboAnim.SetActive(false);
        };
    }

    #endregion


    #region Update & Input
    /// <summary>
    /// Escape opens the quit confirmation only when EscapeTraverse reports nothing else to close,
    /// no win sequence or tutorial is active, the opening is done, and input is allowed.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (!EscapeTraverse.CanEscape() && !isWinAnimPlaying && !isWinningPlayed && !TutorManager.isTutorAct() && 
                _isStartDone && _isDelayDone)
            {
                if (IsOperatable())
                {
                    PopupPanelManager.Current.ShowQuitConfirmBox();
                }
            }
        }
    }

    /// <summary>
    /// On returning from pause, shows the quit confirmation under the same conditions as Escape. It
    /// skips this while the add-start-prop box is up, while any popup is open, or when the quit box
    /// is already active.
    /// </summary>
    void OnApplicationPause(bool isPause)
    {
        if (!isPause)
        {
            if (_isAddStartPropShowing)
            {
                return;
            }
            if (!isWinAnimPlaying && !isWinningPlayed && !TutorManager.isTutorAct() && _isStartDone && _isDelayDone)
            {
                if (IsOperatable()) {
                    if (PopupPanelManager.openedBoxes.Count > 0) {
                        return;
                    }
                    QuitConfirm obj = UIManager.Instance.GetCacheGameObject<QuitConfirm>();
                    if (obj == null || !obj.gameObject.activeSelf) {
                        PopupPanelManager.Current.ShowQuitConfirmBox();
                    }
                }
            }
        }
    }

    #endregion

    #region For Add Five and Weeks Props
    /// <summary>
    /// Runs when the add-moves box closes. If moves were bought, the customers refresh and hints
    /// restart. With none, a Weeks level counts as a success and any other level as a failure.
    /// </summary>
    public void OnAddFiveLevelHide()
    {
        if (_level.moves > 0) {
            if (_musicCustomer != null)
            {
                _musicCustomer.Refresh();
            }
            if (_collectionCustomer != null)
            {
                _collectionCustomer.Refresh();
            }
            if (_jamCustomer != null)
            {
                _jamCustomer.Refresh();
            }
            for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
            {
                _mixedCartoonCustomers[i].Refresh();
            }
            StartGuideActions();
        }
        else if (_levelLaunchSource == LevelLaunchSource.Weeks) {
            OnLevelSucceed();
        }
        else
        {
            OnLevelFailed();
        }
    }
    #endregion

    #region Windows's Action
    /// <summary>
    /// 隐藏所有已经创建的水泡泡出口
    /// </summary>
    public void HideAllNozzles()
    {
        List<OutBubbleNozzleModel> nozzles = level.currentGrid.outBubbleNozzles;
        if (nozzles == null || nozzles.Count == 0)
        {
            return;
        }
        foreach (OutBubbleNozzleModel model in nozzles)
        {
            OutBubbleNozzle view = currGridView.GetOutBubbleNozzle(model);
            if (view != null)
            {
                view.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 显示所有可见水泡泡出口
    /// </summary>
    private void ShowActiveNozzles()
    {
        List<OutBubbleNozzleModel> nozzles = level.currentGrid.outBubbleNozzles;
        if (nozzles == null || nozzles.Count == 0)
        {
            return;
        }
        foreach (OutBubbleNozzleModel model in nozzles)
        {
            OutBubbleNozzle view = currGridView.GetOutBubbleNozzle(model);
            if (view != null)
            {
                if (level.currentGrid.IsActiveCell(model.targetPos.row, model.targetPos.col))
                {
                    view.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Opening timeline once the preview leaves: fairy exit and curtains at once, window slide and
    /// background scale at 0.2 s, customers at 0.3 s, target icons and customer props at 0.9 s, and
    /// the moves panel at 1.0 s.
    /// </summary>
    public void OnLevelPreviewMoveOut()
    {
        StartOpenningEffect();
    }

    private void StartOpenningEffect()
    {
        ShowFairyLeftEffect();
        StartCoroutine(PullCurtain());
        StartCoroutine(OpenWindow());
        StartCoroutine(ScaleWindowBg());
        StartCoroutine(ShowLevelTargetIcons());
        StartCoroutine(ShowCustomers());
        StartCoroutine(ShowCustomerProp());
        StartCoroutine(ShowMovesPanel());
    }

    IEnumerator PullCurtain()
    {
        Transform curtains = bgHolder.Find("CurtainView");
        if (curtains != null)
        {
            for (int i = 0; i < curtains.childCount; i++) {
                var skeletonAnim = curtains.GetChild(i).GetComponent<Spine.Unity.SkeletonAnimation>();
                skeletonAnim.state.SetAnimation(0, "open", false);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Slides the window up to y = 2 × half-height + 5 over 0.5 s and then deactivates it, which
    /// ends DoStart's wait. Walk levels skip this because their window is already hidden.
    /// </summary>
    IEnumerator OpenWindow()
    {
        float openDelay = 0.2f;
        yield return new WaitForSeconds(openDelay);
        if (this._walkCustomer == null)
        {
            GameObject window = bgHolder.Find("Window").gameObject;
            Vector3 toPos = window.transform.localPosition;
            toPos.y = Camera.main.orthographicSize * 2 + 2.5f * 2;
            float actionTime = 0.5f;
            window.RunActions(new MTMoveTo(actionTime, toPos),
                new MTCallFunc(() =>
                {
                    window.SetActive(false);
                }));
        }
    }

    IEnumerator ScaleWindowBg()
    {
        float openDelay = 0.2f;
        yield return new WaitForSeconds(openDelay);
        GameObject winBg = bgHolder.Find("WindowBg").gameObject;
        Vector3 toScale = new Vector3(1.06f, 1.25f, 1);
        float actionTime = 0.9f;
        winBg.RunAction(new MTEaseSineOut(new MTScaleTo(actionTime, toScale)));
    }

    /// <summary>
    /// Each active slot pops from scale 0 to 1.2, then 0.9, then back to its original scale, over
    /// 0.4 s in total.
    /// </summary>
    IEnumerator ShowLevelTargetIcons()
    {
        float openDelay = 0.9f;
        yield return new WaitForSeconds(openDelay);
        LevelTopBar.Current.GetTargetObj().SetActive(true);
        for (int i = 0; i < 3; i++)
        {
            GameObject requireGo = LevelTopBar.Current.GetRequireObj(i);
            if (!requireGo.activeSelf) { continue; }
            Vector3 oriScale = requireGo.transform.localScale;
            requireGo.transform.localScale = new Vector3(0f, 0f, 1f);
            requireGo.RunActions(new MTScaleTo(0.2f, 1.2f, 1.2f, 1.0f),
                                 new MTScaleTo(0.1f, 0.9f, 0.9f, 1.0f),
                                 new MTScaleTo(0.1f, oriScale));
        }
    }

    IEnumerator ShowCustomers()
    {
        float openDelay = 0.3f;
        yield return new WaitForSeconds(openDelay);
        for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
        {
            _mixedCartoonCustomers[i].ShowCustomer();
        }
        if (_musicCustomer != null)
        {
            _musicCustomer.ShowCustomer();
        }
        if (_collectionCustomer != null)
        {
            _collectionCustomer.ShowCustomer();
        }
        if (_jamCustomer != null)
        {
            _jamCustomer.ShowCustomer();
        }
    }

    IEnumerator ShowCustomerProp()
    {
        float openDelay = 0.9f;
        yield return new WaitForSeconds(openDelay);
        for (int i = 0; i < _mixedCartoonCustomers.Count; i++)
        {
            _mixedCartoonCustomers[i].ShowProp();
        }
    }

    /// <summary>
    /// The panel starts turned 90°, swings to 352° and back to 0. Its pivot then moves to the
    /// top-right corner, and x shifts by its width to make up for it. A small 3.3° wobble follows
    /// around that corner, and the rotation finally resets to zero.
    /// </summary>
    IEnumerator ShowMovesPanel()
    {
        float openDelay = 1f;
        yield return new WaitForSeconds(openDelay);
        GameObject movesPanel = LevelTopBar.Current.GetMovesPanel();
        RectTransform rt = movesPanel.transform as RectTransform;
        rt.rotation = Quaternion.Euler(0, 0, 90);
        movesPanel.SetActive(true);
        movesPanel.RunActions(new MTRotateTo(0.25f, new Vector3(0, 0, 360 - 8)),
                              new MTRotateTo(0.08f, Vector3.zero),
                              new MTCallFunc(() =>
                              {
                                  rt.localPosition = new Vector3(rt.localPosition.x + rt.rect.width, rt.localPosition.y, rt.localPosition.z);
                                  rt.pivot = new Vector2(1f, 1f);
                              }),
                              new MTRotateTo(0.1f, new Vector3(0, 0, 3.3f)),
                              new MTRotateTo(0.1f, Vector3.zero),
                              new MTCallFunc(()=>
                                             {
                                                 rt.rotation = Quaternion.Euler(Vector3.zero);
                                             }));
    }

    /// <summary>
    /// 0.1 s after the preview appears, plays "enter1" and applies it at once with Update(0), so
    /// the first rendered frame already shows the pose. Its renderer goes on the EffectAboveUI
    /// layer.
    /// </summary>
    IEnumerator ShowFairyEnterEffect()
    {
        yield return new WaitForSeconds(0.1f);
        Transform fairyEnter = bgHolder.Find("fairyEnter");
        if (fairyEnter != null)
        {
            fairyEnter.gameObject.SetActive(true);
            var skeletonAnimation = fairyEnter.GetComponent<Spine.Unity.SkeletonAnimation>();
            skeletonAnimation.state.SetAnimation(0, "enter1", false);
            skeletonAnimation.Update(0f);
            var skeletonRenderer = fairyEnter.GetComponentInChildren<SkeletonRenderer>();
            if (skeletonRenderer != null) {
                var renderer = skeletonRenderer.gameObject.GetComponentInChildren<Renderer>();
                if (renderer != null) {
                    renderer.sortingLayerName = "EffectAboveUI";
                }
            }
        }
    }
    
    /// <summary>
    /// Plays "enter2" and destroys the fairy two seconds later. A second call finds no fairy and
    /// does nothing.
    /// </summary>
    private void ShowFairyLeftEffect()
    {
        Transform fairyEnter = bgHolder.Find("fairyEnter");
        if (fairyEnter != null)
        {
            fairyEnter.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "enter2", false);
            fairyEnter.gameObject.RunActions(
                new MTDelayTime(2), 
                new MTDestroy());
        }
    }
    #endregion

    #region Level Failed Handle
    /// <summary>
    /// After 0.5 s, the first customer kind present plays its failure reaction. Every kind except
    /// jam then waits another 1.2 s before the add-moves box, so with cartoon customers the box
    /// opens 1.7 s after the call.
    /// </summary>
    private IEnumerator FailedToPassLevelOnFirstTry()
    {
        yield return new WaitForSeconds(0.5f);
        float showEndBoxDelay = 0;
        if (_mixedCartoonCustomers.Count > 0)
        {
            InformCustomersLevelComplete(false);
            showEndBoxDelay = 1.2f;
        }
        else if (_musicCustomer != null)
        {
            _musicCustomer.OnLevelFailed();
            showEndBoxDelay = 1.2f;
        }
        else if (_collectionCustomer != null)
        {
            _collectionCustomer.OnLevelFailed();
            showEndBoxDelay = 1.2f;
        }
        else if (_walkCustomer != null)
        {
            _walkCustomer.OnLevelFailed();
            showEndBoxDelay = 1.2f;
        }
        else if (_jamCustomer != null)
        {
            _jamCustomer.OnLevelFailed();
        }
        
        yield return new WaitForSeconds(showEndBoxDelay);
        PopupPanelManager.Current.ShowAdd5Box();
    }

    #endregion

    #region Level Successed Handle
    /// <summary>
    /// Starts the win sequence. It records the Win, blocks input through isWinAnimPlaying, and
    /// holds the jamming deadline at least 0.3 s ahead. It then starts jelly time if the level has
    /// a generator manager, or averages colours if not, and plays the engine's win effect.
    /// isWinningPlayed sends later round ends to the leftover-bomb and window branch.
    /// </summary>
    public void OnLevelSucceed()
    {
        Singleton<GameManager>.Instance.lastLevelResult = LevelResult.Win;
        isWinAnimPlaying = true;
        jammingTimeDelay = 0.3f;
        ItemGeneratorManager generatorManager = level.ItemGeneratorManager;
        if (generatorManager != null)
        {
			Current.level.ItemGeneratorManager.OnJellyTimeBegin();
        } else
        {
            level.AverageColors();
        }
        Singleton<GameManager>.Instance.User.Quest.ClearNegativeCount();
        Engine.Instance.ShowWin();
        isWinningPlayed = true;
        
        GamePlayTracker.Instance.UploadGamePlayTrack(GameResult.Pass);
        GamePlayTracker.Instance.SaveGamePlayTrackToFile(GameResult.Pass);
    }
    #endregion

    #region Level Failed Handle
    /// <summary>
    /// Monopoly, Instance, Circus, Halloween and both zone sources log the failure here and show
    /// their own outcome. The remaining branches are tried in order: the fail ad (not on
    /// Christmas), a pending free gift, the Christmas retry box, then the standard end box. None of
    /// those call LevelSuccOrFail.
    /// </summary>
    private void OnLevelFailed()
    {
        GamePlayTracker.Instance.UploadGamePlayTrack(GameResult.Fail);
        GamePlayTracker.Instance.SaveGamePlayTrackToFile(GameResult.Fail);

        UserModel user = Singleton<GameManager>.Instance.User;
        if (_levelLaunchSource == LevelLaunchSource.Normal)
        {
            user.OnLevelFailed(Singleton<GameManager>.Instance.currLevel);
        }

        if (_levelLaunchSource == LevelLaunchSource.Monopoly)
        {
            if (Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift)
            {
                Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
                PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelFailedGift));
                HideFreeGiftBox();
                HideFreeGiftBoxView();
            }
            else
            {
                Singleton<GameManager>.Instance.GotoMapScene();
            }
            Current.LevelSuccOrFail(LevelLogResult.Failed);
        }
        else if (_levelLaunchSource == LevelLaunchSource.Instance)
        {
            Current.LevelSuccOrFail(LevelLogResult.Failed);
            PopupPanelManager.Current.ShowInstanceLevelFailBox();
        }
        else if (_levelLaunchSource == LevelLaunchSource.Circus || _levelLaunchSource == LevelLaunchSource.Halloween)
        {
            Current.LevelSuccOrFail(LevelLogResult.Failed);
            Singleton<GameManager>.Instance.GotoMapScene();
        }
        else if (_levelLaunchSource == LevelLaunchSource.FiveLevelsZone)
        {
            PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneBox>(PopupPanelWayType.Normal, false);
            Current.LevelSuccOrFail(LevelLogResult.Failed);
        }
        else if (_levelLaunchSource == LevelLaunchSource.EightLevelsZone)
        {
            EightLevelsZoneManager.Instance.LevelSuccess(false);
            Current.LevelSuccOrFail(LevelLogResult.Failed);
        }
        else if (LevelFailAdMgr.NeedShow && _levelLaunchSource != LevelLaunchSource.Christmas)
        {
            LevelFailAdMgr.failCount = 0;
            PopupPanelManager.Current.ShowFailAdBox();
        }
        else if (user.freeGiftDataStatus.CouldGainLevelFreeGift)
        {
            user.freeGiftDataStatus.CouldGainLevelFreeGift = false;
            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelFailedGift));
            HideFreeGiftBox();
            HideFreeGiftBoxView();
        }
        else if (_levelLaunchSource == LevelLaunchSource.Christmas)
        {
            user.GetDataModel<ChristmasDataModel>().FailTimes++;
            PopupPanelManager.Current.ShowChristmasLevelRetryBox();
        }
        else
        {
            PopupPanelManager.Current.ShowEndBox(StartPropType.None);
        }
    }
    #endregion

    #region 
    public int TargetCompeleteCurrentScreen(List<GridCameraPointConfig> points = null, int index = 0)
    {
        GridModel model = currGridView.model;
        return TargetCompeleteInRange(model.activeRange, points, index);
    }

    /// <summary>
    /// Returns −1 when the level has none of the five checked modes, or when a target piece is
    /// still in range. Jam needs jam on every non-null cell. Weeks starts at 2: a RewardObstacle
    /// anywhere gives −1, and a WeeksCollection or subtype-1 Waffle gives 1 in the range's first
    /// two rows and −1 further on. Example: with rows 3–10, such a piece at row 4 gives 1 and at
    /// row 5 gives −1.
    /// </summary>
    public int TargetCompeleteInRange(GridRange range, List<GridCameraPointConfig> points = null, int index = 0)
    {
        bool isMusicNoteTarget = _modeInfo.HasType(LevelModeType.ExitMusicNote);
        bool isCollectionTarget = _modeInfo.HasType(LevelModeType.FindCollections);
        bool isJamTarget = _modeInfo.HasType(LevelModeType.SprawlJam);
        bool isWeeksTarget = _modeInfo.HasType(LevelModeType.Weeks);
        bool isRabbitTarget = _modeInfo.HasType(LevelModeType.Rabbit);

        if (!isMusicNoteTarget && !isCollectionTarget && !isJamTarget && !isWeeksTarget && !isRabbitTarget)
        {
            return -1;
        }
        GridModel model = currGridView.model;
        int minRowIndex = range.minRow;
        int maxRowIndex = range.maxRow;
        int minColIndex = range.minCol;
        int maxColIndex = range.maxCol;

        int reward = isWeeksTarget ? 2 : 1;
        
        for (int i = minRowIndex; i <= maxRowIndex; i++)
        {
            for (int j = minColIndex; j <= maxColIndex; j++)
            {
                CellModel cell = model.GetCellAt(i,j);

                if (cell != null)
                {
                    if (isMusicNoteTarget && cell.HasElement(ElementType.None) && cell.element.type == ElementType.MusicNote)
                    {
                        return -1;
                    }
                    if (isCollectionTarget && cell.HasCollection() && !cell.collectionModel.isCollected &&
                        cell.HasAddition())
                    {
                        return -1;
                    }
                    if (isJamTarget && !cell.hasJam)
                    {
                        return -1;
                    }
                    if (isWeeksTarget)
                    {
                        if (i - minRowIndex > 1)
                        {
                            if (cell.HasElement(ElementType.None))
                            {
                                if (cell.element.type == ElementType.WeeksCollection ||
                                    (cell.element.type == ElementType.Waffle && cell.element.subType == 1) ||
                                    (cell.element.type == ElementType.RewardObstacle))
                                {
                                    return -1;
                                }
                            }
                        }
                        else
                        {
                            if (cell.HasElement(ElementType.None))
                            {
                                if (cell.element.type == ElementType.RewardObstacle)
                                {
                                    return -1;
                                }
                                if (cell.element.type == ElementType.WeeksCollection || (cell.element.type == ElementType.Waffle && cell.element.subType == 1))
                                {
                                    reward = 1;
                                }   
                            }
                        }
                    }
                    if (isRabbitTarget && cell.HasElement(ElementType.None) && cell.element.type == ElementType.Rabbit)
                    {
                        return -1;
                    }
                }
            }
        }
        return reward;
    }

    #endregion
    
    

    // __region GuideActions
    public void StartGuideActions()
    {
        this.StartSwapHint();
        this.StartDirGuide();
    }

    public void StopGuideActions()
    {
        this.StopSwapHint();
        this.StopDirGuide();
    }
    // __endregion

    #region idel hint
    private IEnumerator _partlyIdle, _fullyIdle;
    /// <summary>
    /// Runs two independent idle loops, one for jelly pieces and one for button pieces. During a
    /// tutorial neither starts.
    /// </summary>
    public void StartIdleHint()
    {
        StopIdleHint();
        if (TutorManager.isTutorAct())
        {
            return;
        }
        
        this.StartPartlyIdleHint();
        this.StartFullyIdleHint();
    }

    private void StartPartlyIdleHint()
    {
        _partlyIdle = this.CheckAndMakeIdleHint("partly"); 
        StartCoroutine(_partlyIdle);
    }
    
    private void StartFullyIdleHint()
    {
        _fullyIdle = this.CheckAndMakeIdleHint("fully"); 
        StartCoroutine(_fullyIdle);
    }

    /// <summary>
    /// Collects the matching active cells once at the start. Every second there is a 30% chance
    /// that the next cell, counted from the end of the array, plays its idle animation. The loop
    /// ends after each cell has played once, so 10 cells take about 33 s on average. Cells whose
    /// view is gone are skipped but still counted.
    /// </summary>
    private IEnumerator CheckAndMakeIdleHint(string type)
    {
        CellModel[] cells = null;
		if (type == "partly")
		{
            cells = Engine.Instance.GetActiveCells(level.currentGrid, new Engine.CellFilter(VerifyPartlyIdle), true, int.MaxValue);
        }
        else if (type == "fully")
        {
            cells = Engine.Instance.GetActiveCells(level.currentGrid, new Engine.CellFilter(VerifyFullyIdle), true, int.MaxValue);
        }

        if (cells != null)
        {
            float waitInterval = 1.0f;
            int index = cells.Length - 1;
            while (index > -1)
            {
                yield return new WaitForSeconds(waitInterval);
                if (UnityEngine.Random.Range(0, 100) < 30)
                {
                    CellModel cell = cells[index--];
                    Element ele = currGridView.GetElement(cell.element);
                    if (ele != null)
                    {
                        ele.ShowIdleAnim();
                    }
                }
            }
        }
    }

    bool VerifyPartlyIdle(CellModel cell){
        if (cell.available && cell.HasElement(ElementType.None) && !cell.HasObstacle() && cell.element.isJelly)
        {
            return true;
        }
        return false;
    }

    bool VerifyFullyIdle(CellModel cell) {
        if (cell.available && cell.HasElement(ElementType.None) && !cell.HasObstacle() && cell.element.isButton)
        {
            return true;
        }
        return false;

    }

    public void StopIdleHint()
    {
        StopPartlyIdleHint();
        StopFullyIdleHint();
    }

    private void StopPartlyIdleHint()
    {
        if (_partlyIdle != null)
        {
            StopCoroutine(_partlyIdle);
            _partlyIdle = null;
        }
    }
    private void StopFullyIdleHint()
    {
        if (_fullyIdle != null)
        {
            StopCoroutine(_fullyIdle);
            _fullyIdle = null;
        }
    }
    #endregion
    #region Limitive Free Gift

    /// <summary>
    /// Editor test levels never spawn the gift. When the step count qualifies, a gift box is
    /// created at the swapped piece, flies off, and is marked as claimable.
    /// </summary>
    private void CheckFreeGift(int step, Vector3 pos)
    {
        if (LevelEditor.LevelEditorController.testLevelConf != null) {
            return;
        }
        if (Singleton<GameManager>.Instance.User.freeGiftDataStatus.ShouldShowLevelFreeGift(step))
        {
            freeGiftBox = AssetUtility.CreateFreeGift(pos);
            EffectController.Current.LevelFreeGiftBoxFlyByAnimCurve(freeGiftBox);
            Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = true;
        }
    }
    
    /// <summary>
    /// Destroys the gift box at once if it exists and clears the claimable flag in every case.
    /// </summary>
    public void HideFreeGiftBox()
    {
        if (freeGiftBox != null)
        {
            freeGiftBox.SetActive(false);
            DestroyImmediate(freeGiftBox);
            freeGiftBox = null;
        }
        Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
    }
    
    public void HideFreeGiftBoxView()
    {
        giftBoxView.gameObject.SetActive(false);
    }
    #endregion
    
    /// <summary>
    /// Scans the active range row by row and returns one cell per distinct element model of the
    /// given type. An element that covers several cells is returned once, through the first of its
    /// cells scanned.
    /// </summary>
    public List<CellModel> GetCurGridCells(ElementType elementType)
    {
        List<CellModel> cells = new List<CellModel>();
        HashSet<ElementModel> models = new HashSet<ElementModel>();
        var model = currGridView.model;
        for (int i = model.activeRange.minRow; i <= model.activeRange.maxRow; ++i)
        {
            for (int j = model.activeRange.minCol; j <= model.activeRange.maxCol; ++j)
            {
                var cell = model.GetActiveCellAt(i, j);
                if (cell != null && cell.HasElement(ElementType.None) && cell.element.type == elementType && !models.Contains(cell.element))
                {
                    models.Add(cell.element);
                    cells.Add(cell);
                }
            }
        }
        
        return cells;
    }
    /// <summary>
    /// Static, so it is shared by every level instance. InitLevelData uses it to pick the seed.
    /// </summary>
    private static DiffController _diffCtrler = new DiffController();
}
