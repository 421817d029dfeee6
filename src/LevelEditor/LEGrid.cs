/*
 * Rebuilds the board whenever the level model starts or finishes setting up a grid, then follows
 * that grid's cell and range events until the next Reset. Views are found by a "row_col" key, and
 * a per-type count of properties on the board's own views tells which kinds are in use. Validate
 * and UpdateAllCellDirections pass over every cell view to repair dependencies and spread fall
 * directions; the size code fits the board into the editor's board area, and Update turns
 * left-button strokes into start, brushing and end calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

namespace LevelEditor
{
    /// <summary>
    /// The editor board: one LECellView per cell of the level model's grid at local (col, row),
    /// so row + 1 is up, plus the cell borders (doubled coordinates, placed at half steps) and the
    /// start flags of multi-cell collections. Strokes of the pointer over the board go to the
    /// OperationManager.
    /// </summary>
    public class LEGrid : MonoBehaviour
    {
        public Texture2D tilesTexture;

        private LEGridModel _model;
        private readonly Dictionary<string, LECellView> _cells = new Dictionary<string, LECellView>();
        private readonly Dictionary<string, LECellBorder> _borders = new Dictionary<string, LECellBorder>();
        private readonly Dictionary<string, GameObject> _collectionFlags = new Dictionary<string, GameObject>();
        /// <summary>
        /// Counts properties per type over views registered in _cells only; a type's entry is
        /// removed when its count drops to zero, so HasProperty is just a key lookup.
        /// </summary>
        private readonly Dictionary<Type, int> _propertyCounts = new Dictionary<Type, int>();
        /// <summary>
        /// Used until InitScaleRange sets both from the board area.
        /// </summary>
        private float _minScale = 0.01f;
        private float _maxScale = 100f;

        /// <summary>
        /// Stroke state: whether the left button went down over the board, the last cell reached
        /// (rounded) and the last pointer position in board space.
        /// </summary>
        private bool _isBrushing;
        private int _lastRow;
        private int _lastCol;
        private Vector2 _lastPos;

        public LEGridModel model { get { return _model; } }

        /// <summary>
        /// Awake and Start both call Listen; this keeps the level model's events from being
        /// subscribed twice.
        /// </summary>
        private bool _isListening;

        private void Awake()
        {
            Listen();
        }

        /// <summary>
        /// The controller may wake after this board; the level it opened meanwhile is shown here.
        /// </summary>
        private void Start()
        {
            Listen();
            // Init runs here only when no grid is bound yet, so a grid already received through
            // GridInitEnd isn't built a second time.
            var levelModel = LevelEditorController.levelModel;
            if (_model == null && levelModel != null && levelModel.isValid) Init(levelModel.grid);
        }

        private void Listen()
        {
            var levelModel = LevelEditorController.levelModel;
            if (_isListening || levelModel == null) return;
            levelModel.GridInitStart += OnGridInitStart;
            levelModel.GridInitEnd += Init;
            _isListening = true;
        }

        private void OnDestroy()
        {
            var levelModel = LevelEditorController.levelModel;
            if (_isListening && levelModel != null)
            {
                levelModel.GridInitStart -= OnGridInitStart;
                levelModel.GridInitEnd -= Init;
            }
            Unbind();
        }

        private void OnGridInitStart(LEGridModel gridModel)
        {
            Reset(true);
        }

        public void Init(LEGridModel gridModel)
        {
            // Reset also unbinds the previous model, so its cell events stop reaching this board
            // before the new model's handlers are added.
            Reset(true);
            _model = gridModel;
            _model.CellAdded += OnCellAdded;
            _model.CellDeleted += OnCellDeleted;
            _model.RangeChanged += OnRangeChanged;

            // Walks the model's whole row and column range, inclusive at both ends, building a
            // view for each cell that exists.
            for (int row = _model.rowMin; row <= _model.rowMax; row++)
            {
                for (int col = _model.colMin; col <= _model.colMax; col++)
                {
                    var cell = _model.GetCell(row, col);
                    if (cell != null) OnCellAdded(cell);
                }
            }
            // borders maps row keys to column keys to one border's data, in doubled coordinates;
            // int.Parse throws on a key that isn't an integer.
            var borders = _model.data["borders"];
            if (borders != null)
            {
                foreach (var rowPair in borders.dict)
                {
                    foreach (var colPair in rowPair.Value.dict)
                    {
                        AddCellBorder(int.Parse(rowPair.Key), int.Parse(colPair.Key), colPair.Value);
                    }
                }
            }

            // The scale limits must be set before InitSizeAndPosition clamps against them.
            // StartCoroutine runs the direction pass at once up to its first yield, which is its
            // end, so facings are set before Init returns.
            InitScaleRange();
            InitSizeAndPosition();
            StartCoroutine(UpdateAllCellDirections());
        }

        /// <summary>
        /// Drops every view and lets go of the model; keepScale leaves the board's scale as it is.
        /// </summary>
        public void Reset(bool keepScale)
        {
            Unbind();
            foreach (var cellView in new List<LECellView>(_cells.Values))
            {
                cellView.RemoveAllProperties(true, true);
                Destroy(cellView.gameObject);
            }
            _cells.Clear();
            foreach (var border in _borders.Values) Destroy(border.gameObject);
            _borders.Clear();
            foreach (var flag in _collectionFlags.Values) Destroy(flag);
            _collectionFlags.Clear();
            _propertyCounts.Clear();
            // A stroke in progress is dropped without OnBrushEnd being sent.
            _isBrushing = false;
            if (!keepScale) transform.localScale = Vector3.one;
        }

        private void Unbind()
        {
            if (_model == null) return;
            _model.CellAdded -= OnCellAdded;
            _model.CellDeleted -= OnCellDeleted;
            _model.RangeChanged -= OnRangeChanged;
            _model = null;
        }

        #region Cells

        private static string Key(int row, int col)
        {
            // The underscore keeps pairs apart: (1, 23) gives "1_23" and (12, 3) gives "12_3";
            // negative indexes work too, as in "3_-1".
            return row + "_" + col;
        }

        public LECellView GetCell(LECellModel cell)
        {
            return cell == null ? null : GetCell(cell.row, cell.col);
        }

        public LECellView GetCell(int row, int col)
        {
            LECellView cellView;
            _cells.TryGetValue(Key(row, col), out cellView);
            return cellView;
        }

        public bool HasVisibleCell(int row, int col)
        {
            var cellView = GetCell(row, col);
            return cellView != null && cellView.isVisible;
        }

        private void OnCellAdded(LECellModel cell)
        {
            var go = new GameObject("Cell_" + Key(cell.row, cell.col));
            go.transform.SetParent(transform, false);
            // One local unit per cell, with cell centres on integer positions; ScreenToGrid and
            // the rounding in Update rely on this.
            go.transform.localPosition = new Vector3(cell.col, cell.row, 0);
            var cellView = go.AddComponent<LECellView>();
            cellView.model = cell;
            // The view is registered before its data is read, so IsGridCell already accepts it
            // when properties are added during Deserialize.
            _cells[Key(cell.row, cell.col)] = cellView;
            // The saved properties are read at once, so a save in the same frame keeps them.
            cellView.Deserialize(cell.data);
        }

        private void OnCellDeleted(LECellModel cell)
        {
            var key = Key(cell.row, cell.col);
            LECellView cellView;
            if (_cells.TryGetValue(key, out cellView))
            {
                cellView.RemoveAllProperties(true, true);
                _cells.Remove(key);
                Destroy(cellView.gameObject);
            }
        }

        private void OnRangeChanged(GridRange newRange)
        {
            // Only the scale limits change; the board keeps its size and position until
            // InitSizeAndPosition runs again.
            InitScaleRange();
        }

        #endregion

        #region Properties

        public void OnPropertyAddToCell(LECellProperty property, LECellView cellView)
        {
            // Properties on views that aren't the board's view for their model cell are not
            // counted.
            if (!IsGridCell(cellView)) return;
            var type = property.GetType();
            int count;
            _propertyCounts.TryGetValue(type, out count);
            _propertyCounts[type] = count + 1;
        }

        public void OnPropertyRemoveFromCell(LECellProperty property, LECellView cellView)
        {
            if (!IsGridCell(cellView)) return;
            var type = property.GetType();
            int count;
            if (_propertyCounts.TryGetValue(type, out count))
            {
                if (count > 1) _propertyCounts[type] = count - 1;
                else _propertyCounts.Remove(type);
            }
        }

        private bool IsGridCell(LECellView cellView)
        {
            return cellView != null && cellView.model != null && GetCell(cellView.model) == cellView;
        }

        public bool HasProperty(Type propertyType)
        {
            return _propertyCounts.ContainsKey(propertyType);
        }

        public bool HasProperty<T>() where T : LECellProperty
        {
            return HasProperty(typeof(T));
        }

        /// <summary>
        /// The property types on the board, in the layer order of the cell view manager.
        /// </summary>
        public Type[] GetUsedPropertyTypes()
        {
            var result = new List<Type>();
            var types = LECellViewManager.Current.GetAllPropertyTypes();
            for (int i = 0; i < types.Length; i++)
            {
                if (HasProperty(types[i])) result.Add(types[i]);
            }
            return result.ToArray();
        }

        public void SetPropertyVisible(Type propertyType, bool visible)
        {
            foreach (var cellView in _cells.Values) cellView.SetPropertyVisible(propertyType, visible);
        }

        /// <summary>
        /// Completes what properties need on their cell (a generator its direction) and removes
        /// what still lacks it. Returns before/after pairs of the changed cells, or null.
        /// </summary>
        public MTJSONObject[] Validate()
        {
            // The result holds pairs: entry 2k is a changed cell's data before the pass, entry 2k
            // + 1 the same cell after it.
            var changes = new List<MTJSONObject>();
            foreach (var cellView in _cells.Values)
            {
                MTJSONObject before = null;
                // The property array is taken once, so removing a property inside the loop doesn't
                // change what is iterated.
                var properties = cellView.GetProperties(true);
                for (int i = 0; i < properties.Length; i++)
                {
                    var property = properties[i];
                    if (property.CheckDependencies()) continue;
                    // The cell is serialized once, at its first failing property, so the before
                    // state holds every property the pass may change.
                    if (before == null) before = cellView.Serialize(null, true);
                    property.ValidateDependencies();
                    // A property still failing after trying to meet its needs is taken off the
                    // cell.
                    if (!property.CheckDependencies()) cellView.RemoveProperty(property.GetType());
                }
                if (before != null)
                {
                    changes.Add(before);
                    changes.Add(cellView.Serialize(null, true));
                }
            }
            return changes.Count > 0 ? changes.ToArray() : null;
        }

        /// <summary>
        /// A cell with an LEDirection faces that way; the cells its content flows into take the
        /// same facing up to the next assigned cell; every other cell faces down.
        /// </summary>
        public IEnumerator UpdateAllCellDirections()
        {
            var directions = new Dictionary<LECellView, Direction>();
            foreach (var cellView in _cells.Values)
            {
                var dir = cellView.assignedDirection;
                if (dir == Direction.None || directions.ContainsKey(cellView)) continue;
                directions[cellView] = dir;
                // With Right as (1, 0): a Right cell in column 0, plain cells in columns 1 and 2
                // and a Down cell in column 3 give Right to columns 0 to 2, while column 3 keeps
                // Down from its own pass.
                var delta = DirectionUtil.dirToV2(dir);
                int row = cellView.model.row, col = cellView.model.col;
                while (true)
                {
                    row += (int)delta.y;
                    col += (int)delta.x;
                    var next = GetCell(row, col);
                    // The walk stops at a position with no view, at a cell with its own direction,
                    // or at a cell already reached, so where two flows meet the one met first in
                    // _cells order wins.
                    if (next == null || next.assignedDirection != Direction.None || directions.ContainsKey(next)) break;
                    directions[next] = dir;
                }
            }
            foreach (var cellView in _cells.Values)
            {
                Direction dir;
                cellView.direction = directions.TryGetValue(cellView, out dir) ? dir : Direction.Down;
            }
            yield break;
        }

        #endregion

        #region Borders and flags

        public void AddCellBorder(int row, int col, MTJSONObject data)
        {
            // Any border already at this key is destroyed first, so the dictionary holds one per
            // position.
            DeleteCellBorder(row, col);
            var go = new GameObject("CellBorder_" + Key(row, col));
            go.transform.SetParent(transform, false);
            // Doubled (3, 4) halves to (2, 1.5), between rows 1 and 2 in column 2; its z sits 0.5
            // below the top-most property layer and 0.25 below the flags.
            go.transform.localPosition = new Vector3(col * 0.5f, row * 0.5f, LECellViewManager.Current.GetTopMostPropertyZOrder() - 0.5f);
            // An odd row lies between two rows, so that border runs along the row.
            go.transform.localEulerAngles = new Vector3(0, 0, row % 2 != 0 ? 0 : 90);
            var border = go.AddComponent<LECellBorder>();
            border.Deserialize(data);
            _borders[Key(row, col)] = border;
        }

        public void DeleteCellBorder(int row, int col)
        {
            LECellBorder border;
            if (_borders.TryGetValue(Key(row, col), out border))
            {
                _borders.Remove(Key(row, col));
                Destroy(border.gameObject);
            }
        }

        public void AddCollectionStartFlag(int row, int col, int rowSpan, int colSpan)
        {
            DeleteCollectionStartFlag(row, col);
            var flag = new GameObject("CollectionFlag_" + Key(row, col));
            flag.transform.SetParent(transform, false);
            // Start (row 2, col 1) with rowSpan 2 and colSpan 3 sits at (2, 2.5) with scale (3,
            // 2), covering columns 1 to 3 and rows 2 to 3.
            flag.transform.localPosition = new Vector3(col + (colSpan - 1) * 0.5f, row + (rowSpan - 1) * 0.5f, LECellViewManager.Current.GetTopMostPropertyZOrder() - 0.25f);
            flag.transform.localScale = new Vector3(colSpan, rowSpan, 1);
            flag.AddComponent<SpriteRenderer>().sprite = LEAssets.current.GetSprite("LECollectionFlag");
            _collectionFlags[Key(row, col)] = flag;
        }

        public void DeleteCollectionStartFlag(int row, int col)
        {
            GameObject flag;
            if (_collectionFlags.TryGetValue(Key(row, col), out flag))
            {
                _collectionFlags.Remove(Key(row, col));
                Destroy(flag);
            }
        }

        public void OnTakePhotoStart()
        {
            foreach (var flag in _collectionFlags.Values) flag.SetActive(false);
        }

        public void OnTakePhotoEnd()
        {
            foreach (var flag in _collectionFlags.Values) flag.SetActive(true);
        }

        #endregion

        #region Size and position

        /// <summary>
        /// From the biggest board (MAX_ROWS x MAX_COLS) down to three cells across the board area.
        /// </summary>
        public void InitScaleRange()
        {
            var rect = LevelEditorController.current.gridCameraRect;
            // A board area 900 wide allows a scale of at most 300, when three cells fill the
            // width.
            _maxScale = rect.width / 3f;
            // The smaller of the two fits leaves room for the largest grid plus a one-cell margin
            // on each side in both directions.
            _minScale = Mathf.Min(rect.width / (LEGridModel.MAX_COLS + 2), rect.height / (LEGridModel.MAX_ROWS + 2));
        }

        /// <summary>
        /// Fits the board with a one-cell margin into the board area and centres it there.
        /// </summary>
        public void InitSizeAndPosition()
        {
            if (_model == null) return;
            var rect = LevelEditorController.current.gridCameraRect;
            int rowSpan = Mathf.Max(1, _model.rowSpan), colSpan = Mathf.Max(1, _model.colSpan);
            // An 800 x 600 area and a 6 x 4 board give min(800 / 8, 600 / 6) = 100, then clamped
            // to the scale limits.
            float scale = Mathf.Clamp(Mathf.Min(rect.width / (colSpan + 2), rect.height / (rowSpan + 2)), _minScale, _maxScale);
            transform.localScale = new Vector3(scale, scale, 1);
            var centre = new Vector2(_model.colMin + (colSpan - 1) * 0.5f, _model.rowMin + (rowSpan - 1) * 0.5f);
            // Continuing with colMin and rowMin 0 and the area centre at (400, 300): the board
            // centre (2.5, 1.5) times 100 is (250, 150), so the board goes to (150, 150).
            transform.localPosition = new Vector3(rect.center.x - centre.x * scale, rect.center.y - centre.y * scale, transform.localPosition.z);
        }

        #endregion

        #region Brush

        private void Update()
        {
            // No input is taken while no grid is bound or there is no operation manager.
            if (_model == null || OperationManager.Current == null) return;
            var operations = OperationManager.Current;
            if (Input.GetMouseButtonDown(0))
            {
                // A press outside the board's screen area starts no stroke.
                if (!LevelEditorController.current.gridScreenRect.Contains(Input.mousePosition)) return;
                _lastPos = ScreenToGrid(Input.mousePosition);
                // Rounding finds the nearest cell centre, e.g. 2.4 gives 2 and 2.6 gives 3;
                // Mathf.RoundToInt sends an exact half to the even integer, so 2.5 gives 2.
                _lastRow = Mathf.RoundToInt(_lastPos.y);
                _lastCol = Mathf.RoundToInt(_lastPos.x);
                _isBrushing = true;
                operations.OnBrushStart(_lastRow, _lastCol);
                operations.OnBrushing(_lastPos.y, _lastPos.x, _lastRow, _lastCol, Direction.None, false);
            }
            else if (_isBrushing && Input.GetMouseButton(0))
            {
                var pos = ScreenToGrid(Input.mousePosition);
                if (pos == _lastPos) return;
                int row = Mathf.RoundToInt(pos.y), col = Mathf.RoundToInt(pos.x);
                var dir = Direction.None;
                if (row != _lastRow || col != _lastCol)
                {
                    // A step to a side neighbour gives the stroke's direction: the cell left is
                    // told where its content goes out, the cell entered where it comes in.
                    if (Mathf.Abs(row - _lastRow) + Mathf.Abs(col - _lastCol) == 1)
                    {
                        dir = row > _lastRow ? Direction.Up : row < _lastRow ? Direction.Down : col > _lastCol ? Direction.Right : Direction.Left;
                        operations.OnBrushing(pos.y, pos.x, _lastRow, _lastCol, dir, true);
                    }
                    // A diagonal or longer jump still moves the last cell, but with no direction
                    // sent.
                    _lastRow = row;
                    _lastCol = col;
                }
                // The cell under the pointer gets a call each frame the pointer moves, carrying a
                // direction only on the frame it was entered.
                operations.OnBrushing(pos.y, pos.x, row, col, dir, false);
                _lastPos = pos;
            }
            else if (_isBrushing)
            {
                // Any frame where the button is neither pressed nor held ends the stroke at the
                // last cell reached.
                _isBrushing = false;
                operations.OnBrushEnd(_lastRow, _lastCol);
            }
        }

        private Vector2 ScreenToGrid(Vector3 screenPosition)
        {
            var cam = Camera.main;
            // The z distance from the camera to the board's plane makes ScreenToWorldPoint land on
            // that plane; the point is then taken into board space, where cells sit on integers.
            screenPosition.z = transform.position.z - cam.transform.position.z;
            var local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(screenPosition));
            return new Vector2(local.x, local.y);
        }

        #endregion
    }
}
