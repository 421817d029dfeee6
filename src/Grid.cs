/*
 * Builds and maintains the visuals for one level grid from its GridModel. Start walks the model
 * once and creates tile sprites and views for borders, jams, road nodes, dye rugs, conveyors,
 * collections, portals, exits and items, then sets the item depths. Each view is parented under a
 * named holder Transform. GetHolder creates these holders on first use and caches them by key, so
 * each layer category shares one z depth taken from LevelController. Item views live in one
 * dictionary keyed by model. Borders, jams, road nodes and dye rugs each have their own
 * dictionary, created on first use, with Get/Add/Remove helpers where Add replaces any earlier
 * view for the same model. The model must be assigned before Start, and the toucher before
 * TouchPointToGridPos is called.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;
using DG.Tweening;
using Spine.Unity;
using Object = UnityEngine.Object;

public class Grid : MonoBehaviour
{
    public const int Z_CELL_COUNT = 10000;
    /// <summary>
    /// A 100×100 pixel tile at 100 pixels per unit makes each tile sprite exactly one world unit,
    /// matching one cell placed at integer (col, row).
    /// </summary>
    public const int TILE_WIDTH = 100;
    public const int TILE_HEIGHT = 100;
    public const int TILE_PIXELS_PER_UNIT = 100;
    public const float ELEMENT_Z_SHADOW = -0.1f;
    public const float ELEMENT_Z_TOP = -0.9f;
    public const float CONVEYOR_PIXELS_PER_UNIT = 164f;
    /// <summary>
    /// Atlas that CreateTile cuts 100-pixel tiles from, at offsets of 3 + 104·k pixels.
    /// </summary>
    public Texture2D tilesTexture;
    /// <summary>
    /// Created inactive in Awake; DrawStreaming and DrawArrow return without drawing while this
    /// holder stays inactive.
    /// </summary>
    Transform _debugGuidesHolder;
    /// <summary>
    /// Holder cache keyed by a name that starts with the enum type, so equal value names from the
    /// Below and Above enums never collide.
    /// </summary>
    Dictionary<string, Transform> gridHolders = new Dictionary<string, Transform>();

    /// <summary>
    /// First sets the world z, then zeroes local x and y while keeping the local z that the world
    /// placement produced. The holder sits at the grid origin in the plane but at the requested
    /// world depth, whatever z the grid itself has.
    /// </summary>
    Transform CreateHolder(string name, float z)
    {
        Transform holder = new GameObject().transform;

        holder.SetParent(this.transform, false);
        holder.localScale = Vector3.one;
        holder.position = new Vector3(0, 0, z);
        holder.localPosition = new Vector3(0, 0, holder.localPosition.z);

        holder.name = name;
        return holder;
    }

    public Transform GetHolder(BelowGridBorderType type, int subType = 0)
    {
        // The key depends only on type and subType. z is used only when the holder is first
        // created, so later z changes in LevelController don't move an existing holder.
        string key = "BelowGridBorderType_" + type.ToString();
        float z = LevelController.Current.GetGridZ(type);
        if (type == BelowGridBorderType.Cells)
        {
            key += ((GridCellType)subType).ToString();
            // Cell subtypes are spread evenly inside one GridZInterval. For example, with an
            // interval of 0.4 and four GridCellType values, subType 1 adds 0.1.
            z += LevelController.Current.GridZInterval * subType / Enum.GetValues(typeof(GridCellType)).Length;
        }

        if (!gridHolders.ContainsKey(key))
        {
            gridHolders.Add(key, CreateHolder(key, z));
        }
        return gridHolders[key];
    }

    public Transform GetHolder(AboveGridBorderType type, int subType = 0)
    {
        string key = "AboveGridBorderType_" + type.ToString();
        float z = LevelController.Current.GetGridZ(type);
        if (type == AboveGridBorderType.Cells)
        {
            key += ((GridCellType)subType).ToString();
            // Besides the even spread, each subtype is pulled 0.001 further toward negative z, so
            // subType 1 ends 0.001 below the spread value.
            z += LevelController.Current.GridZInterval * subType / Enum.GetValues(typeof(GridCellType)).Length - subType * 0.001f;
        }

        if (!gridHolders.ContainsKey(key))
        {
            gridHolders.Add(key, CreateHolder(key, z));
        }
        return gridHolders[key];
    }

    GridModel _model;

    public GridModel model
    {
        get { return _model; }
        set { _model = value; }
    }

    BoxCollider2D _collider = null;
    public BoxCollider2D collider
    {
        get { return _collider; }
        set { _collider = value; }
    }

    QuabeRex.TouchSimulator _toucher;

    public QuabeRex.TouchSimulator toucher
    {
        get { return _toucher; }
        set { _toucher = value; }
    }

    /// <summary>
    /// Holds every item kind (elements, additions, obstacles, nozzles) keyed by its model.
    /// AddItemToMap uses Dictionary.Add, so registering a second view for the same model throws.
    /// </summary>
    Dictionary<ItemModel, ItemView> _items;
    public Dictionary<ItemModel, ItemView> items { get { return _items; } }


    /// <summary>
    /// Keyed by the collection's origin as "row_col". GetCollection and CreateCollection build the
    /// same key.
    /// </summary>
    Dictionary<string, Collection> _collections;

    /// <summary>
    /// Filled by InitCells and read by InitExit, so InitCells has to run first.
    /// </summary>
    List<CellModel> _exits;

    /// <summary>
    /// Stays null until the first AddBorderView; the lookup helpers treat null as empty.
    /// </summary>
    Dictionary<BorderModel, BorderView> _borders;

    /// <summary>
    /// Returns null for a null model, before any border has been added, or when the model has no
    /// registered view.
    /// </summary>
    public BorderView GetBorderView(BorderModel model)
    {
        if (model == null || _borders == null)
        {
            return null;
        }
        return _borders.ContainsKey(model) ? _borders[model] : null;
    }

    /// <summary>
    /// Unregisters the view. Its GameObject is destroyed only when the flag is true; otherwise the
    /// caller keeps the object. Returns false when nothing was registered.
    /// </summary>
    public bool RemoveBorderView(BorderModel model, bool destory)
    {
        BorderView view = GetBorderView(model);
        if (view == null)
        {
            return false;
        }
        _borders.Remove(model);
        if (destory)
        {
            Destroy(view.gameObject);
        }
        return true;
    }

    /// <summary>
    /// Replace semantics: any view already stored for this model is removed and destroyed first. A
    /// null view is still stored, so the model maps to null afterwards.
    /// </summary>
    public bool AddBorderView(BorderModel model, BorderView view)
    {
        if (model == null)
        {
            return false;
        }
        RemoveBorderView(model, true);
        if (_borders == null)
        {
            _borders = new Dictionary<BorderModel, BorderView>();
        }
        _borders.Add(model, view);

        // Border views whose model lies next to a missing cell are registered but not parented
        // here.
        if (view != null && !_model.IsBorderHasNullNeighbourCell(model))
        {
            TransformUtil.AddChild(GetHolder(BelowGridBorderType.Borders), view.transform, false);
        }
        return true;
    }

    /// <summary>
    /// Keyed by the cell that holds the jam; same lifecycle rules as the border helpers.
    /// </summary>
    Dictionary<CellModel, JamView> _jams;

    public JamView GetJamView(CellModel model)
    {
        if (model == null || _jams == null)
        {
            return null;
        }
        return _jams.ContainsKey(model) ? _jams[model] : null;
    }

    public bool RemoveJamView(CellModel model, bool destory)
    {
        JamView view = GetJamView(model);
        if (view == null)
        {
            return false;
        }
        _jams.Remove(model);
        if (destory)
        {
            Destroy(view.gameObject);
        }
        return true;
    }

    /// <summary>
    /// Destroys any earlier jam view for the cell, then stores the new one and parents it under the
    /// Jams holder.
    /// </summary>
    public bool AddJamView(CellModel model, JamView view)
    {
        if (model == null)
        {
            return false;
        }
        RemoveJamView(model, true);
        if (_jams == null)
        {
            _jams = new Dictionary<CellModel, JamView>();
        }
        _jams.Add(model, view);

        if (view != null)
        {
            TransformUtil.AddChild(GetHolder(BelowGridBorderType.Jams), view.transform, false);
        }
        return true;
    }

    Dictionary<RoadNodeModel, RoadNodeView> _roadNodeViews;

    public RoadNodeView GetRoadNodeView(RoadNodeModel model)
    {
        if (model == null || _roadNodeViews == null)
        {
            return null;
        }
        return _roadNodeViews.ContainsKey(model) ? _roadNodeViews[model] : null;
    }

    public bool RemoveRoadNodeView(RoadNodeModel model, bool destory)
    {
        RoadNodeView view = GetRoadNodeView(model);
        if (view == null)
        {
            return false;
        }
        _roadNodeViews.Remove(model);
        if (destory)
        {
            Destroy(view.gameObject);
        }
        return true;
    }

    /// <summary>
    /// The model is read from the view before any check, so the view must not be null. A null model
    /// returns false without touching the dictionary.
    /// </summary>
    public bool AddRoadNodeView(RoadNodeView view)
    {
        RoadNodeModel model = view.model;
        if (model == null)
        {
            return false;
        }
        RemoveRoadNodeView(model, true);
        if (_roadNodeViews == null)
        {
            _roadNodeViews = new Dictionary<RoadNodeModel, RoadNodeView>();
        }
        _roadNodeViews.Add(model, view);

        if (view != null)
        {
            TransformUtil.AddChild(GetHolder(BelowGridBorderType.Road), view.transform, false);
        }
        return true;
    }

    Dictionary<DyeRug, DyeRugView> _dyeRugs;

    public DyeRugView GetDyeRugView(DyeRug model)
    {
        if (model == null || _dyeRugs == null)
        {
            return null;
        }
        return _dyeRugs.ContainsKey(model) ? _dyeRugs[model] : null;
    }

    public bool RemoveDyeRug(DyeRug model, bool destory)
    {
        DyeRugView view = GetDyeRugView(model);
        if (view == null)
        {
            return false;
        }
        _dyeRugs.Remove(model);
        if (destory)
        {
            Destroy(view.gameObject);
        }
        return true;
    }

    /// <summary>
    /// Same replace-then-add flow as AddRoadNodeView: the view must be non-null, and a view with a
    /// null model is rejected.
    /// </summary>
    public bool AddDyeRugView(DyeRugView view)
    {
        DyeRug model = view.model;
        if (model == null)
        {
            return false;
        }
        RemoveDyeRug(model, true);
        if (_dyeRugs == null)
        {
            _dyeRugs = new Dictionary<DyeRug, DyeRugView>();
        }
        _dyeRugs.Add(model, view);

        if (view != null)
        {
            TransformUtil.AddChild(GetHolder(BelowGridBorderType.DyeRug), view.transform, false);
        }
        return true;
    }

    /// <summary>
    /// The as cast yields null when the view stored for the model is of another kind. Callers then
    /// get null rather than an exception.
    /// </summary>
    public Element GetElement(ElementModel model)
    {
        if (model == null)
        {
            return null;
        }
        return _items.ContainsKey(model) ? _items[model] as Element : null;
    }

    public Addition GetAddition(AdditionModel model)
    {
        if (model == null)
        {
            return null;
        }
        return _items.ContainsKey(model) ? _items[model] as Addition : null;
    }

    public Obstacle GetObstacle(ObstacleModel model)
    {
        if (model == null)
        {
            return null;
        }
        return _items.ContainsKey(model) ? _items[model] as Obstacle : null;
    }

    /// <summary>
    /// Resolves the fairy through the model's fairy reference and the shared item dictionary.
    /// </summary>
    public ElementFairy GetFairy()
    {
        if (model.fairy == null)
        {
            return null;
        }
        return GetElement(model.fairy) as ElementFairy;
    }

    /// <summary>
    /// Unlike the other lookups, there is no null check here; the model goes straight to
    /// ContainsKey.
    /// </summary>
    public OutBubbleNozzle GetOutBubbleNozzle(OutBubbleNozzleModel model)
    {
        return _items.ContainsKey(model) ? _items[model] as OutBubbleNozzle : null;
    }

    /// <summary>
    /// Linear scan of the model's nozzle list; returns the view of the first nozzle at that cell,
    /// or null.
    /// </summary>
    public OutBubbleNozzle GetOutBubbleNozzle(int row, int col)
    {
        var list = _model.outBubbleNozzles;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].row == row && list[i].col == col)
            {
                return GetOutBubbleNozzle(list[i]);
            }
        }
        return null;
    }

    /// <summary>
    /// Runs before Start. GetHolder reads LevelController.Current, so that controller must exist
    /// when the grid wakes. The item, collection and exit containers are created here and are never
    /// null afterwards.
    /// </summary>
    void Awake()
    {
        GameObject debugGuidesHolder = new GameObject("DebugGuides");
        debugGuidesHolder.SetActive(false);

        _debugGuidesHolder = debugGuidesHolder.transform;
        // The debug guides are given a depth just short of -1 before they are parented under the
        // Guides holder.
        TransformUtil.SetPositionZ(_debugGuidesHolder, -0.9999f, true);
        TransformUtil.AddChild(GetHolder(AboveGridBorderType.Guides), _debugGuidesHolder, false);

        _items = new Dictionary<ItemModel, ItemView>();
        _collections = new Dictionary<string, Collection>();
        _exits = new List<CellModel>();
    }

    void Start()
    {
        // The order matters. InitScapes needs the element views made by InitCells, InitExit needs
        // the exits InitCells collected, and ResetAllItemZOrders must run after every item view
        // exists.
        InitBorders();
        InitCells();
        InitScapes();
        InitCollections();
        InitOutBubbleNozzles();
        InitTeleporters();
        InitDirectionGuide();
        InitExit();
        ResetAllItemZOrders();
    }

    void InitBorders()
    {
        // borders is a nested dictionary; each inner value gets its own view.
        foreach (var item in this._model.borders)
        {
            foreach (var b in item.Value)
            {
                AddBorderView(b.Value, AssetUtility.CreateBorderView(b.Value, true));
            }
        }
    }
    void InitCells()
    {
        GridRange range = _model.selfRange;
        // The range is inclusive on both ends. Every cell in it is visited once.
        for (int row = range.minRow; row <= range.maxRow; row++)
        {
            for (int col = range.minCol; col <= range.maxCol; col++)
            {
                // A hidden cell gets only a floor tile, and only when HasVisableAngle says so. No
                // views are made for it.
                if (!_model.IsVisableAt(row, col))
                {
                    if (_model.HasVisableAngle(row, col))
                    {
                        CreateTile(row, col);
                    }
                    continue;
                }
                CreateTile(row, col);

                // Assumed non-null here because the cell passed the visibility check above.
                CellModel cell = _model.GetCellAt(row, col);

                // True when the cell is inside the camera viewport. It feeds the second argument
                // of the element and obstacle factories in negated form.
                bool inBoard = GridCamera.current.viewport.IsIn(cell.row, cell.col);

                DrawStreaming(cell);

                if (cell.HasAddition())
                {
                    Addition view = AssetUtility.CreateAddition(cell.addition, true);
                    AddItem(view);
                }
                // An element model already registered (for example, reached from an earlier cell)
                // is skipped, so Dictionary.Add in AddItemToMap never sees it twice.
                if (cell.HasElement() && GetElement(cell.element) == null)
                {
                    // The flag is true only when the element is not IsGridUnMasked and its cell
                    // lies outside the viewport.
                    Element view = AssetUtility.CreateElement(cell.element, !cell.element.IsGridUnMasked && !inBoard);
                    AddItem(view);
                }
                if (cell.HasObstacle())
                {
                    Obstacle view = AssetUtility.CreateObstacle(cell.obstacle, !inBoard);
                    AddItem(view);
                }
                if (cell.HasConveyor())
                {
                    InitConveyorView(cell.conveyor);
                }
                if (cell.HasRoadNode())
                {
                    RoadNodeView view = AssetUtility.CreateRoadNodeView(cell.roadNodeModel);
                    AddRoadNodeView(view);
                }
                if (cell.HasDyeRug())
                {
                    DyeRugView view = AssetUtility.CreateDyeRug(cell.dyeRug, true);
                    AddDyeRugView(view);
                }
                if (cell.isExit)
                {
                    //exit
                    _exits.Add(cell);
                }
                if (cell.hasJam)
                {
                    JamView view = AssetUtility.CreateJamView(cell, true);
                    AddJamView(cell, view);
                }
            }
        }
    }

    /// <summary>
    /// For each enabled, non-shaft cell holding a button element, links it to matching buttons in
    /// the next row and next column, then adds a leaf where a 2×2 block matches. "Matching" means a
    /// button with the same subType. Checking only the +1 directions creates each link once.
    /// </summary>
    void InitScapes()
    {
        // GridPosition takes (row, col), so these are "one row up" and "one column right".
        GridPosition[] deltaScape = new GridPosition[] { new GridPosition(1, 0), new GridPosition(0, 1) };
        // The three other corners of the 2×2 block whose lower-left cell is the current one.
        GridPosition[] deltaLeaf = new GridPosition[] { new GridPosition(0, 1), new GridPosition(1, 1), new GridPosition(1, 0) };
        float scale = 0.8f;

        GridRange range = _model.selfRange;
        for (int row = range.minRow; row <= range.maxRow; row++)
        {
            for (int col = range.minCol; col <= range.maxCol; col++)
            {
                CellModel cell = _model.GetCellAt(row, col);
                if (cell == null || !cell.enable || cell.isShaft)
                {
                    continue;
                }
                if (!cell.HasElement() || !cell.element.isButton)
                {
                    continue;
                }
                Element element = GetElement(cell.element);
                for (int i = 0; i < deltaScape.Length; i++)
                {
                    CellModel neighbourCell = _model.GetCellAt(row + deltaScape[i].row, col + deltaScape[i].col);
                    if (neighbourCell == null)
                    {
                        continue;
                    }
                    if (neighbourCell.HasElement() && neighbourCell.element.isButton && neighbourCell.element.subType == cell.element.subType)
                    {
                        GameObject go = AssetUtility.InstantiatePrefab("Level/Elements/SpriteScape");
                        LevelController.Current.gridMask.MaskGameObject(go);
                        go.transform.SetParent(element.transform);
                        float offsetRow = 0.5f * deltaScape[i].row;
                        float offsetCol = 0.5f * deltaScape[i].col;
                        // The link sits halfway to the neighbour. For a button at (2,3) matching
                        // (2,4), the offset is (0.5, 0, 0.1) in the element's local space.
                        go.transform.localPosition = new Vector3(offsetCol, offsetRow, 0.1f);
                        go.transform.localScale = new Vector3(scale, scale, 0);
                        // Sprites for column neighbours are turned 90 degrees; row links keep the
                        // prefab's orientation.
                        if (offsetCol > 0) go.transform.Rotate(0, 0, 90);
                    }
                }

                bool leafEnable = true;
                for (int i = 0; i < deltaLeaf.Length; i++)
                {
                    CellModel neighbourCell = _model.GetCellAt(row + deltaLeaf[i].row, col + deltaLeaf[i].col);
                    // One missing or non-matching corner is enough to cancel the leaf.
                    if (neighbourCell == null || !neighbourCell.HasElement() || !neighbourCell.element.isButton || neighbourCell.element.subType != cell.element.subType)
                    {
                        leafEnable = false;
                        break;
                    }
                }
                if (leafEnable)
                {
                    GameObject go = AssetUtility.InstantiatePrefab("Level/Elements/SpriteLeaf");
                    go.transform.SetParent(element.transform);
                    // Places the leaf at the shared corner of the four cells, half a cell right
                    // and up.
                    go.transform.localPosition = new Vector3(0.5f, 0.5f, 0.2f);
                    go.transform.localScale = new Vector3(0.5f, 0.5f, 0);
                }
            }
        }
    }

    void InitCollections()
    {
        for (int i = 0; i < _model._collections.Count; i++)
        {
            CreateCollection(_model._collections[i]);
        }
    }

    /// <summary>
    /// Creates and registers a view for every nozzle in the model.
    /// </summary>
    void InitOutBubbleNozzles()
    {
        List<OutBubbleNozzleModel> nozzles = _model.outBubbleNozzles;
        for (int i = 0; i < nozzles.Count; i++)
        {
            OutBubbleNozzleModel nozzle = nozzles[i];
            var view = AssetUtility.CreateOutBubbleNozzle(nozzle, false);
            AddItem(view);
            // The nozzle stays hidden when the grid's level-begin camera sequence has more than
            // one entry.
            if (LevelController.Current.level.currentGrid.cameraSequenceLevelBegin != null && LevelController.Current.level.currentGrid.cameraSequenceLevelBegin.Length > 1)
                view.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns Spine animation updates on or off by whether each active view's position lies inside
    /// LevelController's visibility range. Applies to item, border, jam and dye-rug views;
    /// road-node views are not touched.
    /// </summary>
    public void RereshAllCells()
    {
        foreach (var item in _items)
        {
            var view = item.Value;
            if (view != null && view.gameObject != null && view.gameObject.activeInHierarchy)
            {
                if (view is Element)
                {
                    var element = view as Element;
                    var model = element.element;
                    if (model == null)
                    {
                        continue;
                    }
                    // visibility掌握
                    if (model.type == ElementType.FairyDestination || model.type == ElementType.Lollipop || model.type == ElementType.Fairy)
                    {
                        continue;
                    }
                }
                // Nozzle views keep their animation state untouched.
                if (view is OutBubbleNozzle)
                {
                    continue;
                }

                UpdateVisibilityBaseOnPosition(view.anim);
            }
        }
        if (_borders != null)
        {
            foreach (var item in _borders)
            {
                var view = item.Value;
                if (view != null && view.gameObject != null && view.gameObject.activeInHierarchy)
                {
                    UpdateVisibilityBaseOnPosition(view.anim);
                }
            }
        }
        if (_jams != null)
        {
            foreach (var item in _jams)
            {
                var view = item.Value;
                if (view != null && view.gameObject != null && view.gameObject.activeInHierarchy)
                {
                    UpdateVisibilityBaseOnPosition(view.anim);
                }
            }
        }
        if (_dyeRugs != null)
        {
            foreach (var item in _dyeRugs)
            {
                var view = item.Value;
                if (view != null && view.gameObject != null && view.gameObject.activeInHierarchy)
                {
                    UpdateVisibilityBaseOnPosition(view.anim);
                }
            }
        }
    }

    /// <summary>
    /// Only the SkeletonAnimation component is toggled; the GameObject stays active. Views without
    /// an animation return at once.
    /// </summary>
    void UpdateVisibilityBaseOnPosition(SkeletonAnimation anim)
    {
        if (anim == null)
        {
            return;
        }
        Vector3 worldPos = anim.transform.position;
        bool enable = LevelController.Current.visibilityRange.Contains(worldPos);
        anim.enabled = enable;
    }

    /// <summary>
    /// Each portal gets one In view and one Out view, both under the OutElements holder.
    /// </summary>
    void InitTeleporters()
    {
        Dictionary<int, Portal> portals = _model.portals;
        foreach (var key in portals.Keys)
        {
            var portal = portals[key];
            // A portal missing either end is logged with whichever positions exist and gets no
            // view at all.
            if (portal.teleIn == null || portal.teleOut == null)
            {
                string inStr = portal.teleIn != null ? portal.teleIn.pos.ToString() : "null";
                string outStr = portal.teleOut != null ? portal.teleOut.pos.ToString() : "null";
                Debug.LogErrorFormat("Invalid Portal id:{0} in:{1} out:{2}", portal.id, inStr, outStr);
                continue;
            }
            Transform tf;
            tf = AssetUtility.CreatePortal(portal.teleIn, PortalType.In).transform;
            TransformUtil.AddChild(GetHolder(AboveGridBorderType.OutElements), tf, false);

            tf = AssetUtility.CreatePortal(portal.teleOut, PortalType.Out).transform;
            TransformUtil.AddChild(GetHolder(AboveGridBorderType.OutElements), tf, false);
        }
    }

    /// <summary>
    /// Places each exit view 0.6 of a cell past the cell centre in its direction and rotates it to
    /// face that way. For example, an exit at row 5, col 2 facing left lands at (1.4, 5) with
    /// rotation 270. A direction that is not one of the four axes leaves it centred with rotation
    /// 0.
    /// </summary>
    void InitExit()
    {
        if (_exits != null)
        {
            for (int i = 0; i < _exits.Count; i++)
            {
                CellModel exit = _exits[i];
                var tf = AssetUtility.CreateExit(exit).transform;
                TransformUtil.AddChild(GetHolder(AboveGridBorderType.OutElements), tf, false);

                Vector2 dir = exit.direction;
                float width = 0.6f;
                float height = 0.6f;
                float rot = 0f;
                float v = 0.0f;
                if (dir == Vector2.down)
                {
                    v = -height;
                    rot = 0f;
                }
                else if (dir == Vector2.up)
                {
                    v = height;
                    rot = 180f;
                }
                float h = 0f;
                if (dir == Vector2.left)
                {
                    h = -width;
                    rot = 270;
                }
                else if (dir == Vector2.right)
                {
                    h = width;
                    rot = 90;
                }
                tf.localPosition = new Vector3(exit.col + h, exit.row + v, 0);
                tf.localEulerAngles = new Vector3(0, 0, rot);
            }
        }
    }

    void InitDirectionGuide()
    {
    }

    /// <summary>
    /// Draws one checkerboard floor tile. colorCode is 0 or 15, choosing atlas slot (3,3) or
    /// (315,315) for non-negative row+col: 15/4 = 3 and 15%4 = 3, times 104, plus 3. Each call
    /// makes a new Sprite and GameObject.
    /// </summary>
    void CreateTile(int row, int col)
    {
        int colorCode = ((row + col) % 2) * 15;
        Rect rect = new Rect(0, 0, TILE_WIDTH, TILE_HEIGHT);
        rect.x = 3 + ((colorCode / 4) * 104);
        rect.y = 3 + ((colorCode % 4) * 104);
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        Sprite sprite = Sprite.Create(tilesTexture, rect, pivot, TILE_PIXELS_PER_UNIT);
        GameObject go = new GameObject("Tile" + row + "_" + col);
        SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = sprite;
        Transform t = go.transform;
        // The local position is set before AddChild, so the tile keeps its (col, row) coordinates
        // under the tile holder.
        t.localPosition = new Vector3(col, row);
        TransformUtil.AddChild(GetHolder(BelowGridBorderType.Titles), t, false);
        LevelController.Current.gridMask.MaskGameObject(go);
    }

    /// <summary>
    /// Only registers the view in _items. Parenting and depth are handled separately by
    /// UpdateItemHolder.
    /// </summary>
    public void AddItem(ItemView view)
    {
        AddItemToMap(view);
    }

    /// <summary>
    /// Picks the layer for an item view. Elements use Cells subtype 0 and obstacles use subtype 1,
    /// in the Below holder when grid-masked and the Above holder otherwise. Additions go by
    /// IsConvey and whether their cell has a dye rug. Nozzles go to OutElements but keep their own
    /// z. Any other view type is left where it is.
    /// </summary>
    public void UpdateItemHolder(ItemView view)
    {
        Transform t = view.transform;
        bool isValidItem = false;

        if (view is Element)
        {
            isValidItem = true;
            if (view.isGridMasked)
            {
                TransformUtil.AddChild(GetHolder(BelowGridBorderType.Cells, 0), t, false);
            }
            else
            {
                TransformUtil.AddChild(GetHolder(AboveGridBorderType.Cells, 0), t, false);
            }
        }
        else if (view is Obstacle)
        {
            isValidItem = true;
            if (view.isGridMasked)
            {
                TransformUtil.AddChild(GetHolder(BelowGridBorderType.Cells, 1), t, false);
            }
            else
            {
                TransformUtil.AddChild(GetHolder(AboveGridBorderType.Cells, 1), t, false);
            }
        }
        else if (view is Addition)
        {
            isValidItem = true;
            if (((AdditionModel)view.model).IsConvey)
            {
                TransformUtil.AddChild(GetHolder(BelowGridBorderType.Additions), t, false);
            }
            else
            {
                // The cell is looked up through Engine.Instance.grid, not through this grid's
                // _model.
                if (Engine.Instance.grid.GetCellAt(view.model.position).HasDyeRug())
                {
                    TransformUtil.AddChild(GetHolder(BelowGridBorderType.BelowConveyors0), t, false);
                }
                else
                {
                    TransformUtil.AddChild(GetHolder(BelowGridBorderType.BelowConveyors1), t, false);
                }
            }
        }
        else if (view is OutBubbleNozzle)
        {
            TransformUtil.AddChild(GetHolder(AboveGridBorderType.OutElements), t, false);
        }

        if (isValidItem)
        {
            UpdateZOrder(t, view);
        }
    }

    /// <summary>
    /// Depth comes from the model's row and column, while ResetItemZOrder reads the view's own row
    /// and column.
    /// </summary>
    public void UpdateZOrder(Transform t, ItemView view)
    {
        Vector3 o = t.localPosition;
        o.z = GetZOrder(view.model.row, view.model.col);
        t.localPosition = o;
    }

    /// <summary>
    /// Order of teardown: the view's recycle hook runs first, then it leaves _items, then its
    /// GameObject returns to the pool.
    /// </summary>
    public void DestroyItem(ItemView view)
    {
        if (view == null || view.gameObject == null)
        {
            Debug.LogWarning("shouldn't be view");
            return;
        }
        view.OnRecycled();
        RemoveFromMap(view);
        ObjectPool.PoolDestroy(view.gameObject);
    }

    public void AddItemToMap(ItemView view)
    {
        _items.Add(view.model, view);
    }

    /// <summary>
    /// Null views or models only log a warning. Removing a model that is not registered does
    /// nothing.
    /// </summary>
    public void RemoveFromMap(ItemView view)
    {
        if (view == null)
        {
            Debug.LogWarning("view shouldn't be null!");
            return;
        }
        if (view.model == null)
        {
            Debug.LogWarning("view's model shouldn't be null!");
            return;
        }
        if (_items.ContainsKey(view.model))
        {
            _items.Remove(view.model);
        }
    }

    void DestroyCollection(CollectionModel model)
    {
        Collection collection = GetCollection(model);
        if (collection != null)
        {
            Object.Destroy(collection);
        }
    }

    /// <summary>
    /// Returns item and jam views to the object pool when the grid goes away. Border, road-node and
    /// dye-rug views are not pooled here.
    /// </summary>
    void OnDestroy()
    {
        if (items != null)
        {
            foreach (var item in items)
            {
                ItemView view = item.Value;
                if (view != null)
                {
                    ObjectPool.PoolDestroy(view.gameObject);
                }
            }
        }
        if (_jams != null)
        {
            foreach (var item in _jams)
            {
                JamView view = item.Value;
                if (view != null)
                {
                    ObjectPool.PoolDestroy(view.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Only one collection can exist per origin cell. A second at the same row and col would make
    /// Dictionary.Add in CreateCollection throw.
    /// </summary>
    public Collection GetCollection(CollectionModel model)
    {
        string key = model.row + "_" + model.col;
        if (_collections.ContainsKey(key))
        {
            return _collections[key];
        }
        return null;
    }

    void CreateCollection(CollectionModel model)
    {
        string res = model.GetResource();
        string key = model.row + "_" + model.col;
        GameObject go = AssetUtility.CreateCollection(res);
        go.name = res + "." + key;
        Transform t = go.transform;

        // The unit counts are the cell spans that give scale 1. By default that is 1 cell on the
        // scaled x axis and 2 on y; both ToyDuck units are 3, and ToyUnicorn uses 3 and 6.
        float maxUnits = 1;
        float minUnits = 2;
        if (model.type == CollectionType.ToyDuck)
        {
            maxUnits = 3;
            minUnits = 3;
        }
        else if (model.type == CollectionType.ToyUnicorn)
        {
            maxUnits = 3;
            minUnits = 6;
        }
        Vector2 dir = model.dir;
        if (dir == Vector2.left || dir == Vector2.right)
        {
            // For left and right, the spans are swapped onto the axes because the sprite is turned
            // 90 or 270 degrees. The position reduces to the span centre: col + colSpan/2 − 0.5.
            // For col 2 with colSpan 3, that gives 3, the middle of columns 2 to 4.
            t.localScale = new Vector3(model.rowSpan / maxUnits, model.colSpan / minUnits, 1);
            t.localPosition = new Vector3(model.col + model.colSpan / minUnits * (minUnits / 2) - 0.5f, model.row + model.rowSpan / maxUnits * (maxUnits / 2) - 0.5f, 0);
        }
        else
        {
            // A default collection with colSpan 1 and rowSpan 2 gets scale (1, 1). The position is
            // again the centre of the covered cells.
            t.localScale = new Vector3(model.colSpan / maxUnits, model.rowSpan / minUnits, 1);
            t.localPosition = new Vector3(model.col + model.colSpan / maxUnits * (maxUnits / 2) - 0.5f, model.row + model.rowSpan / minUnits * (minUnits / 2) - 0.5f, 0);
        }
        int rot = 0;
        if (dir == Vector2.left)
        {
            rot = 90;
        }
        else if (dir == Vector2.right)
        {
            rot = 270;
        }
        else if (dir == Vector2.down)
        {
            rot = 180;
        }
        t.localRotation = Quaternion.Euler(0, 0, rot);
        TransformUtil.AddChild(GetHolder(BelowGridBorderType.Conveyors), t, false);
        var coll = go.AddComponent<Collection>();
        coll.model = model;
        _collections.Add(key, coll);
    }

    /// <summary>
    /// Creates the conveyor piece for a cell. A lowered tele-in conveyor also gets a second
    /// straight, lowered piece in the neighbouring cell along its out direction. That neighbour
    /// cell must exist.
    /// </summary>
    void InitConveyorView(Conveyor cModel)
    {
        string res = Conveyor.GetConveyorViewResource(cModel.isTurn);
        string key = cModel.pos.row + "_" + cModel.pos.col;

        // The fourth argument is true only for turning pieces that are not clockwise.
        GameObject go = AssetUtility.CreateConveyor(res, cModel.pos, cModel.outDirection, cModel.isTurn && !cModel.isClockWise, cModel.isLowered);
        go.name = res + "." + key;
        TransformUtil.AddChild(GetHolder(BelowGridBorderType.Conveyors), go.transform, false);

        if (cModel.isTeleIn && cModel.isLowered)
        {
            res = Conveyor.GetConveyorViewResource(false);
            CellModel outCell = _model.GetCellByDirection(cModel.pos.row, cModel.pos.col, cModel.outDirection);
            Vector2 outDir = cModel.outDirection;
            GameObject go2 = AssetUtility.CreateConveyor(res, outCell.pos, outDir, false, true);
            go2.name = res + "_under" + outCell.row + "_" + outCell.col;
            TransformUtil.AddChild(GetHolder(BelowGridBorderType.Conveyors), go2.transform, false);
        }
    }

    public void ResetItemZOrder(ItemView view)
    {
        TransformUtil.SetPositionZ(view.transform, GetZOrder(view.row, view.col));
    }

    //越靠上z倒序
    public float GetZOrder(int row, int col)
    {
        // Only the row matters. With maxRow 9, row 9 gets z 0 and row 0 gets −0.09, so lower rows
        // sit at more negative z.
        return -0.01f * (_model.activeRange.maxRow - row);
    }

    /// <summary>
    /// Visits the active range from top row to bottom and gives the addition, element, obstacle and
    /// jam views of each active cell the depth for its row. Cells with nothing on them fall through
    /// because the lookups return null for null models.
    /// </summary>
    public void ResetAllItemZOrders()
    {
        int minRow = _model.activeRange.minRow, maxRow = _model.activeRange.maxRow,
        minCol = _model.activeRange.minCol, maxCol = _model.activeRange.maxCol;

        float z = 0;
        int index = 0;
        for (int row = maxRow; row >= minRow; row--)
        {
            for (int col = minCol; col <= maxCol; col++)
            {
                CellModel cell = _model.GetActiveCellAt(row, col);
                if (cell != null)
                {
                    z = GetZOrder(row, col);

                    Addition addition = GetAddition(cell.addition);
                    Element element = GetElement(cell.element);
                    Obstacle obstacle = GetObstacle(cell.obstacle);
                    if (addition != null)
                    {
                        TransformUtil.SetPositionZ(addition.transform, z);
                    }
                    if (element != null)
                    {
                        TransformUtil.SetPositionZ(element.transform, z);
                    }
                    if (obstacle != null)
                    {
                        TransformUtil.SetPositionZ(obstacle.transform, z);
                    }
                    JamView jam = GetJamView(cell);
                    if (jam != null)
                    {
                        TransformUtil.SetPositionZ(jam.transform, z);
                    }
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Debug view of how items stream through a cell. A generator marker goes at the cell, or half
    /// a cell behind it when a next cell exists. An arrow is drawn from the previous cell, or just
    /// behind a generator that has no previous cell. A tail marker goes half a cell ahead when no
    /// next cell exists.
    /// </summary>
    void DrawStreaming(CellModel cell)
    {
        if (!_debugGuidesHolder.gameObject.activeSelf)
        {
            return;
        }
        int row = cell.row;
        int col = cell.col;
        Vector2 dir = cell.direction;
        if (cell.HasGenerator())
        {
            GameObject go = AssetUtility.InstantiatePrefab("Level/Grid/Debug/genPoint");
            Transform guide = go.transform;
            if (cell.next == null)
            {
                guide.position = new Vector3(col, row, 0);
            }
            else
            {
                guide.position = new Vector3(col - dir.x * 0.5f, row - dir.y * 0.5f, 0);
            }

            TransformUtil.AddChild(_debugGuidesHolder, guide, false);
        }
        if (cell.prev != null)
        {
            // The arrow starts from the previous cell and is pushed half a cell along that cell's
            // direction, so it sits on the shared edge.
            DrawArrow(cell.prev.row, cell.prev.col, cell.prev.direction, 0.5f);
        }
        else if (cell.HasGenerator())
        {
            DrawArrow(cell.row, cell.col, dir, -0.2f);
        }

        if (cell.next == null)
        {
            GameObject go = AssetUtility.InstantiatePrefab("Level/Grid/Debug/tailPoint");
            Transform guide = go.transform;
            guide.position = new Vector3(col + dir.x * 0.5f, row + dir.y * 0.5f, 0);
            TransformUtil.AddChild(_debugGuidesHolder, guide, false);
        }
    }

    /// <summary>
    /// Places an arrow on the axis of its direction, offset from the cell centre. Up gives 180
    /// degrees, down 0, right 90 and left −90. Any other non-zero direction draws at the cell
    /// centre with angle 0.
    /// </summary>
    void DrawArrow(int row, int col, Vector2 direction, float offset)
    {
        if (!_debugGuidesHolder.gameObject.activeSelf)
        {
            return;
        }
        if (direction == Vector2.zero)
        {
            //not draw when is Vector2.zero
            return;
        }
        float x = col;
        float y = row;
        float angle = 0;
        if (direction == Vector2.up || direction == Vector2.down)
        {
            x = col;
            y = row + direction.y * offset;
            angle = 90 + direction.y * 90;
        }
        else if (direction == Vector2.left || direction == Vector2.right)
        {
            x = col + direction.x * offset;
            y = row;
            angle = direction.x * 90;
        }
        GameObject go = AssetUtility.InstantiatePrefab("Level/Grid/Debug/arrow");
        Transform guide = go.transform;
        guide.position = new Vector3(x, y, 0);
        guide.eulerAngles = new Vector3(0, 0, angle);
        TransformUtil.AddChild(_debugGuidesHolder, guide, false);
    }

    /// <summary>
    /// Adds the toucher-to-grid offset, scaled down by boardScale, plus half a cell, then
    /// truncates, so each cell owns the unit square around its centre. With zero offset, (2.3, 4.6)
    /// becomes (2.8, 5.1), which is row 5, col 2. Truncation toward zero also sends values just
    /// below −0.5 to index 0.
    /// </summary>
    public GridPosition TouchPointToGridPos(Vector2 point)
    {
        Vector3 pos = _toucher.transform.position - transform.position;
        point += new Vector2(pos.x, pos.y) / LevelController.Current.boardScale + Vector2.one * 0.5f;
        return new GridPosition((int)point.y, (int)point.x);
    }
}
