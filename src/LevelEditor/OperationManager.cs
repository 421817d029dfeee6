/*
 * Turns brush strokes and toolbar choices in the level editor into grid edits, and keeps those
 * edits in an undo/redo history. A stroke runs OnBrushStart, then OnBrushing for each cell or edge
 * touched, then OnBrushEnd. During the stroke each change is stored as a before/after pair of JSON
 * snapshots in a working list, and OnBrushEnd commits that list as one history entry. The mode set
 * through OnOperationButtonClick or DoOperation decides whether a touched cell is drawn, pasted
 * into or cleared, and which panel fills the details area. Undo and Redo replay the before or
 * after halves of an entry, and gridChanged compares the static history pointer with the entry
 * recorded at save time.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{
    public class OperationManager : MonoBehaviour
    {
        #region Static Variables

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so Current is null before the component wakes and
        /// after it is destroyed.
        /// </summary>
        private static OperationManager _current;
        /// <summary>
        /// Visibility flag per cell property type. It is static and filled only once, by the first
        /// instance to wake, so the flags outlive the component and every later instance shares
        /// them.
        /// </summary>
        private static Dictionary<Type, bool> _showPropertyInfos = null;

        #endregion


        #region Static Properties

        public static OperationManager Current
        {
            get
            {
                return _current;
            }
        }

        #endregion


        #region Real Variables

        public Button buttonUndo;
        public Button buttonRedo;
        public Button buttonLayers;
        public Button buttonDraw;
        public Button buttonCopy;
        public Button buttonDelete;
        public Button buttonSetGrid;

        /// <summary>
        /// The brush cell: what Draw paints and what Copy pastes. It is cleared or refilled
        /// whenever the mode changes.
        /// </summary>
        [SerializeField]
        private LECellView _currCellView;

        /// <summary>
        /// Toolbar button currently tinted as the active mode, or null when no mode button is
        /// highlighted.
        /// </summary>
        private Button _operationButton;
        /// <summary>
        /// Keys are "row_col" for cells and doubled edge coordinates for borders. Values are the
        /// index of the cell's "after" snapshot in _changedCellDatas, so each cell or edge is
        /// recorded only once per stroke. The map is cleared at the end of every stroke.
        /// </summary>
        private Dictionary<string, int> _brushedCells = new Dictionary<string, int>();
        private OperationType _operationType;
        private bool _isPaste = false;

        /// <summary>
        /// Cell where the stroke began. OnBrushEnd compares it with the end cell to tell a single
        /// click from a drag.
        /// </summary>
        private int _startRow;
        private int _startCol;

        #endregion


        #region Real Properties

        /// <summary>
        /// Both properties look the grid up through the controller on every access, so they follow
        /// whatever grid is currently loaded.
        /// </summary>
        private LEGridModel _gridModel
        {
            get { return LevelEditorController.current.grid.model; }
        }

        private LEGrid _gridView
        {
            get { return LevelEditorController.current.grid; }
        }

        /// <summary>
        /// Compares by reference the current history entry with the entry that was current at the
        /// last save. Undoing or redoing away from that entry reports a change, and stepping back
        /// onto it reports none. With the pointer at -1, the grid counts as changed only if some
        /// entry was current when it was saved.
        /// </summary>
        public bool gridChanged
        {
            get
            {
                if (_historyData.Count == 0)
                    return false;
                if (_historyPointer < 0)
                    return _opDataOnGridSaved != null;
                return _historyData[_historyPointer] != _opDataOnGridSaved;
            }
        }

        #endregion


        #region Unity Methods

        private void Awake()
        {
            // Registers this instance as Current and subscribes to the level model, so that
            // starting a new grid resets history and a save marks the clean point.
            _current = this;

            // event
            LevelEditorController.levelModel.GridInitStart += OnGridInitStart;
            LevelEditorController.levelModel.GridSaved += OnGridSaved;

            InitShowPropertyInfos();
        }

        private void OnDestroy()
        {
            // The subscriptions made in Awake are removed here so that the static events do not
            // keep calling a destroyed component.
            _current = null;

            // event
            LevelEditorController.levelModel.GridInitStart -= OnGridInitStart;
            LevelEditorController.levelModel.GridSaved -= OnGridSaved;
        }

        #endregion


        #region Real Methods

        /// <summary>
        /// Runs when a new grid starts initializing. It drops all history, turns every property
        /// type visible again and leaves the active mode.
        /// </summary>
        public void Reset()
        {
            ResetHistoryData();

            // The keys are copied first because assigning through the indexer while enumerating
            // Keys would invalidate the enumerator.
            var list = new List<Type>(_showPropertyInfos.Keys);
            for (int i = 0, count = list.Count; i < count; i++)
            {
                _showPropertyInfos[list[i]] = true;
            }
            // A null target maps to OperationType.None, which clears the brush and the details
            // panel and removes the button highlight.
            OnOperationButtonClick(null);
        }

        public void OnBrushStart(int row, int col)
        {
            _startRow = row;
            _startCol = col;
        }

        /// <summary>
        /// Applies the current mode to one cell, or to one cell border, touched during a stroke.
        /// When the brush holds a border, the fractional position picks the nearest edge, and that
        /// edge is toggled at most once per stroke. Otherwise the cell at row/col is drawn, pasted
        /// into or cleared once, and later passes over the same cell in Draw mode only update
        /// property directions.
        /// </summary>
        public void OnBrushing(float rowNum, float colNum, int row, int col, Direction dir, bool isOut)
        {
            int index = 0;

            var cellBorder = _currCellView.GetComponentInChildren<LECellBorder>();
            if (cellBorder != null)
            {
                // Borders use doubled coordinates: cells sit at even indices and edges at odd
                // ones. For example rowNum 3.4 rounds to 3, so a horizontal edge gets r = 5, which
                // lies between cell rows 2 and 3.
                var roundedRow = Mathf.RoundToInt(rowNum);
                var roundedCol = Mathf.RoundToInt(colNum);
                // With no drag direction, the axis whose fraction is closer to a whole number
                // wins. For rowNum 2.9 and colNum 4.4 the distances are 0.1 and 0.4, so Right is
                // chosen and a horizontal edge results.
                if (dir == Direction.None)
                {
                    if (Mathf.Abs(roundedRow - rowNum) < Mathf.Abs(roundedCol - colNum))
                        dir = Direction.Right;
                    else
                        dir = Direction.Up;
                }

                var r = 0;
                var c = 0;
                var has = false;
                if (dir == Direction.Left || dir == Direction.Right)
                {
                    r = roundedRow * 2 - 1;
                    c = col * 2;
                    // The edge is only usable if a visible cell lies on at least one side of it,
                    // checked through the two rows that the odd index r falls between.
                    has = _gridView.HasVisibleCell((r + 1) / 2, col) || _gridView.HasVisibleCell((r - 1) / 2, col);
                }
                else
                {
                    r = row * 2;
                    c = roundedCol * 2 - 1;
                    has = _gridView.HasVisibleCell(row, (c + 1) / 2) || _gridView.HasVisibleCell(row, (c - 1) / 2);
                }

                if (has)
                {
                    // An edge already toggled in this stroke is skipped, so dragging across it
                    // again does not flip it back.
                    if (!_brushedCells.TryGetValue(r + "_" + c, out index))
                    {
                        // Snapshots taken around the toggle form the before/after pair. The stored
                        // index points to the "after" half, which is the last entry added.
                        AddChangedCellBorderData(r, c);
                        if (_gridModel.HasCellBorder(r, c))
                            _gridModel.DeleteCellBorder(r, c);
                        else
                            _gridModel.AddCellBorder(r, c, true, 0);
                        AddChangedCellBorderData(r, c);
                        _brushedCells.Add(r + "_" + c, _changedCellDatas.Count - 1);
                    }
                }
                else
                {
                    // An edge with no visible cell on either side is removed without a history
                    // record.
                    if (_gridModel.HasCellBorder(r, c))
                        _gridModel.DeleteCellBorder(r, c);
                }
                return;
            }

            // Positions outside the grid, or without a cell view, are ignored.
            var newCell = _gridView.GetCell(row, col);
            if (newCell == null)
                return;
            if (_brushedCells.TryGetValue(row + "_" + col, out index))
            {
                // On a revisit in Draw mode, each of the cell's properties that matches a brush
                // property type gets the stroke direction. If any of them changed, the existing
                // "after" snapshot is overwritten, which keeps the pair count even.
                if (_operationType == OperationType.Draw && _currCellView.HasVisibleProperty())
                {
                    var properties = _currCellView.GetProperties();
                    var changed = false;
                    for (int i = 0, count = properties.Length; i < count; i++)
                    {
                        var baseType = properties[i].GetType();
                        var property = newCell.GetProperty(baseType);
                        if (property != null && property.UpdateDirection(dir, isOut) && !changed)
								changed = true;
                    }
                    if (changed)
						UpdateChangedCellDataAt(newCell, index);
                }
            }
            else
            {
                switch (_operationType)
                {
                    // In Copy mode nothing is written until a source cell has been picked up
                    // (_isPaste). Before that, the cell is only marked as visited.
                    case OperationType.Copy:
                        if (_isPaste)
                        {
                            if (_currCellView.HasVisibleProperty())
                            {
                                AddChangedCellData(newCell);
                                newCell.CopyFrom(_currCellView, false);
                                AddChangedCellData(newCell);
                            }
                        }
                        break;
                    case OperationType.Draw:
                        if (_currCellView.HasVisibleProperty())
                        {
                            AddChangedCellData(newCell);
                            newCell.DrawFrom(_currCellView, dir);
                            AddChangedCellData(newCell);
                        }
                        break;
                    case OperationType.Delete:
                        if (newCell.HasVisibleProperty())
                        {
                            AddChangedCellData(newCell);
                            // Each case saves a snapshot before and after its edit, so in cell
                            // history entries the even indices hold "before" states and the odd
                            // indices hold "after" states, which is what Undo and Redo rely on.
                            newCell.RemoveAllProperties(false, newCell.isNull);
                            AddChangedCellData(newCell);
                        }
                        break;
                }
                // Count - 1 is the index of the "after" snapshot just added. It is only used later
                // by the Draw revisit path.
                _brushedCells.Add(row + "_" + col, _changedCellDatas.Count - 1);
            }
        }

        /// <summary>
        /// Closes a stroke. If anything was recorded it becomes one history entry, and any
        /// corrections made by grid validation become a second entry of type Validate, so undoing
        /// such a stroke takes two steps. A plain click in Copy mode before a source is held picks
        /// up that cell instead.
        /// </summary>
        public void OnBrushEnd(int row, int col)
        {
            if (_changedCellDatas.Count > 0)
            {
                EndCurrentOperation();

                var datas = _gridView.Validate();
                if (datas != null && datas.Length > 0)
                {
                    // The mode is swapped to Validate only while that entry is created, because
                    // EndCurrentOperation stamps the entry with the current _operationType.
                    var opType = _operationType;
                    _operationType = OperationType.Validate;
                    _changedCellDatas.AddRange(datas);
                    EndCurrentOperation();
                    _operationType = opType;
                }

                StartCoroutine(_gridView.UpdateAllCellDirections());
                // After drawing with a disable property, visibility is switched back on for the
                // disable type and for every property type the grid no longer uses, so these are
                // not left hidden.
                if (_currCellView.HasProperty<LEDisable>())
                {
                    var list = new List<Type>(_showPropertyInfos.Keys);
                    var type = typeof(LEDisable);
                    for (int i = 0, count = list.Count; i < count; i++)
                    {
                        var propertyType = list[i];
                        if (propertyType == type || !_gridView.HasProperty(propertyType))
                        {
                            _showPropertyInfos[propertyType] = true;
                        }
                    }
                }
            }
            else if (_operationType == OperationType.Copy && !_isPaste 
                     && row == _startRow && col == _startCol)
            {
                var cellView = _gridView.GetCell(row, col);
                if (cellView != null)
                {
                    _currCellView.CopyFrom(cellView, false);
                    SetCurrCellInfoView();
                    _isPaste = true;
                }
            }
            // Cleared on every path, so the next stroke starts with no visited cells.
            _brushedCells.Clear();
        }

        /// <summary>
        /// Undo and Redo act on the history without changing the mode. Choosing the mode that is
        /// already active does nothing, except that in Copy mode with a held cell it drops the held
        /// cell and returns to pickup. Choosing a different mode always leaves paste state, and
        /// then either loads the brush (Draw) or clears it and builds the panel for that mode.
        /// </summary>
        public void DoOperation(OperationType type)
        {
            if (type == OperationType.Undo)
                Undo();
            else if (type == OperationType.Redo)
                Redo();
            else
            {
                if (_operationType == type)
                {
                    if (_operationType == OperationType.Copy && _isPaste)
                    {
                        _isPaste = false;
                        _currCellView.Clear();
                        SetCurrCellInfoView();
                    }

                    return;
                }

                _isPaste = false;
                _operationType = type;
                if (_operationType == OperationType.Draw)
                {
                    // Draw loads the UI's currently selected draw cell as the brush.
                    DrawItem(LevelEditorController.current.mainUI.selectedDrawCell);
                }
                else
                {
                    _currCellView.Clear();
                    switch (_operationType)
                    {
                        case OperationType.Layers:
                        case OperationType.Delete:
                            SetLayersInfoView();
                            break;
                        case OperationType.Copy:
                            SetCurrCellInfoView();
                            break;
                        case OperationType.SetGrid:
                            SetSetGridInfoView();
                            break;
                        default:
                            ClearInfoView();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Types that are not registered count as hidden.
        /// </summary>
        public bool IsPropertyVisible(Type propertyType)
        {
            bool visible = false;
            if (_showPropertyInfos.TryGetValue(propertyType, out visible))
                return visible;
            return false;
        }

        /// <summary>
        /// Used when a palette cell is picked. In Draw mode the brush becomes a copy of view, or is
        /// cleared for null, and its panel is shown including hidden properties. Outside Draw mode
        /// the passed view is not used: the click switches to Draw, and DoOperation then loads the
        /// UI's selected draw cell.
        /// </summary>
        public void DrawItem(LECellView view)
        {
            if (_operationType == OperationType.Draw)
            {
                if (view != null)
                {
                    _currCellView.CopyFrom(view, true);
                }
                else
                {
                    _currCellView.Clear();
                }
                SetCurrCellInfoView(true);
            }
            else
            {
                OnOperationButtonClick(buttonDraw);
            }
        }

        /// <summary>
        /// Maps the clicked button to an operation. Anything that is not a toolbar button becomes
        /// None with a null target.
        /// </summary>
        public void OnOperationButtonClick(Button target)
        {
            var type = OperationType.None;
            if (target == buttonUndo)
                type = OperationType.Undo;
            else if (target == buttonRedo)
                type = OperationType.Redo;
            else if (target == buttonLayers)
                type = OperationType.Layers;
            else if (target == buttonDraw)
                type = OperationType.Draw;
            else if (target == buttonCopy)
                type = OperationType.Copy;
            else if (target == buttonDelete)
                type = OperationType.Delete;
            else if (target == buttonSetGrid)
                type = OperationType.SetGrid;
            else
                target = null;

            DoOperation(type);
            // The highlight moves only when the mode actually became type. Undo and Redo never set
            // _operationType to their own type, so their buttons are never tinted.
            if (_operationType == type && _operationButton != target)
            {
                if (_operationButton != null)
                    _operationButton.gameObject.GetComponent<Image>().color = Color.white;
                _operationButton = target;
                if (_operationButton != null)
                    _operationButton.gameObject.GetComponent<Image>().color = new Color(1, 235.0f / 255, 0);
            }
        }

        #endregion


        #region Undo Redo Controlers

        /// <summary>
        /// One history step. For cell edits, cellDatas holds before/after snapshot pairs. For
        /// SetGrid it holds removed cell and border snapshots, a null separator, and then the
        /// snapshots of the added cells.
        /// </summary>
        private class OperationData
        {
            public OperationType type;
            public MTJSONObject[] cellDatas;
        }

        /// <summary>
        /// Static fields, so the history and its pointer outlive this component and are shared by
        /// every instance. _historyPointer is the index of the last applied entry, and -1 means
        /// everything has been undone.
        /// </summary>
        private static List<OperationData> _historyData = new List<OperationData>();
        private static int _historyPointer = -1;
        private static OperationData _opDataOnGridSaved = null;

        private void ResetHistoryData()
        {
            _historyData.Clear();
            _historyPointer = -1;
        }

        private void OnGridInitStart(LEGridModel gridModel)
        {
            Reset();
        }

        /// <summary>
        /// Records which entry was current at save time; gridChanged compares against it. With no
        /// applied entry it stores null.
        /// </summary>
        private void OnGridSaved(LEGridModel gridModel)
        {
            if (_historyData.Count > 0 && _historyPointer >= 0)
                _opDataOnGridSaved = _historyData[_historyPointer];
            else
                _opDataOnGridSaved = null;
        }

        // private function

        private List<MTJSONObject> _changedCellDatas = new List<MTJSONObject>();

        /// <summary>
        /// Appends to the working list of snapshots for the operation in progress
        /// (_changedCellDatas). A null view appends a null entry, which SetGrid uses as its
        /// separator between removed and added cells.
        /// </summary>
        private void AddChangedCellData(LECellView cellView)
        {
            if (cellView == null)
                _changedCellDatas.Add(null);
            else
                _changedCellDatas.Add(cellView.Serialize(null, true));
        }

        /// <summary>
        /// Replaces the snapshot at index with a fresh one, reusing the append path and then moving
        /// the new entry into place, so the list length does not change.
        /// </summary>
        private void UpdateChangedCellDataAt(LECellView cellView, int index)
        {
            AddChangedCellData(cellView);
            var lastIndex = _changedCellDatas.Count - 1;
            _changedCellDatas[index] = _changedCellDatas[lastIndex];
            _changedCellDatas.RemoveAt(lastIndex);
        }

        /// <summary>
        /// A border snapshot is the border's stored data, cloned so later edits do not alter it,
        /// plus type, row and col. A missing border gives just those three keys, which is why Undo
        /// and Redo treat count &gt; 3 as "border exists".
        /// </summary>
        private void AddChangedCellBorderData(int row, int col)
        {
            var data = _gridModel.GetCellBorder(row, col);
            if (data == null)
                data = MTJSONObject.CreateDict();
            else
                data = data.Clone();
            data.Add("type", "LECellBorder");
            data.Add("row", row);
            data.Add("col", col);
            _changedCellDatas.Add(data);
        }

        /// <summary>
        /// Same in-place replacement as UpdateChangedCellDataAt, using a border snapshot.
        /// </summary>
        private void UpdateChangedCellBorderDataAt(int row, int col, int index)
        {
            AddChangedCellBorderData(row, col);
            var lastIndex = _changedCellDatas.Count - 1;
            _changedCellDatas[index] = _changedCellDatas[lastIndex];
            _changedCellDatas.RemoveAt(lastIndex);
        }

        /// <summary>
        /// Commits the working list as a new entry. Entries after the pointer, which are steps
        /// already undone, are discarded first, so a new edit ends the redo chain. The pointer then
        /// moves to the new last entry.
        /// </summary>
        private void EndCurrentOperation()
        {
            if (_historyPointer >= -1)  // delete disabled operation
            {
                for (var i = _historyData.Count - 1; _historyPointer < i; i--)
                {
                    _historyData.RemoveAt(i);
                }
            }

            var historyData = new OperationData();
            historyData.type = _operationType;
            // ToArray copies the list, so clearing the working list below does not empty the
            // stored entry.
            historyData.cellDatas = _changedCellDatas.ToArray();
            _historyData.Add(historyData);
            _historyPointer = _historyData.Count - 1;

            _changedCellDatas.Clear();
        }

        /// <summary>
        /// Reverts the entry at the pointer and then steps the pointer back. Cell edits are
        /// reverted by applying the even-index "before" snapshots.
        /// </summary>
        private void Undo()
        {
            if (_historyPointer >= 0 && _historyPointer < _historyData.Count)
            {
                var historyData = _historyData[_historyPointer];
                switch (historyData.type)
                {
                    case OperationType.Draw:
                    case OperationType.Copy:
                    case OperationType.Delete:
                    case OperationType.Validate:
                        // Stepping by 2 from 0 visits only "before" snapshots. For example, with 4
                        // entries, indices 0 and 2 are applied.
                        for (int i = 0, count = historyData.cellDatas.Length; i < count; i += 2)
                        {
                            var json = historyData.cellDatas[i];
                            var row = json["row"].i;
                            var col = json["col"].i;
                            if (json.GetString("type", string.Empty) == "LECellBorder")
                            {
                                if (json.count > 3)
                                    _gridModel.AddCellBorder(row, col, json);
                                else
                                    _gridModel.DeleteCellBorder(row, col);
                            }
                            else
                            {
                                var cell = _gridView.GetCell(row, col);
                                cell.Deserialize(json);
                            }
                        }
                        break;
                    // Reverses a resize. Everything before the null separator was removed, so it
                    // is added back; everything after the separator was created, so it is deleted.
                    case OperationType.SetGrid:
                        var startIndex = 0;
                        for (int i = 0, count = historyData.cellDatas.Length; i < count; i++)
                        {
                            var json = historyData.cellDatas[i];
                            if (json != null)
                            {
                                var row = json["row"].i;
                                var col = json["col"].i;
                                if (json.GetString("type", string.Empty) == "LECellBorder")
                                    _gridModel.AddCellBorder(row, col, json);
                                else
                                {
                                    var model = new LECellModel();
                                    // row and col are stripped from a clone so the stored snapshot
                                    // stays whole for later redo, and the cell model receives
                                    // position through Init instead.
                                    json = json.Clone();
                                    json.Remove("row");
                                    json.Remove("col");
                                    model.Init(row, col, json);
                                    _gridModel.AddCell(model);
                                }
                                continue;
                            }
                            startIndex = i;
                            break;
                        }
                        for (int i = startIndex + 1, count = historyData.cellDatas.Length; i < count; i++)
                        {
                            var json = historyData.cellDatas[i];
                            _gridModel.DeleteCell(json["row"].i, json["col"].i);
                        }
                        // The grid's bounds changed, so the view is re-laid out.
                        _gridView.InitSizeAndPosition();
                        break;
                }
                _historyPointer--;
            }
        }

        /// <summary>
        /// Moves the pointer forward first and then applies that entry. This mirrors Undo: the
        /// odd-index "after" snapshots for cell edits, and for SetGrid the removals before the
        /// separator and the re-creation of the cells after it.
        /// </summary>
        private void Redo()
        {
            if (_historyPointer >= -1 && _historyPointer < _historyData.Count - 1)
            {
                _historyPointer++;
                var historyData = _historyData[_historyPointer];
                switch (historyData.type)
                {
                    case OperationType.Draw:
                    case OperationType.Copy:
                    case OperationType.Delete:
                    case OperationType.Validate:
                        // Starting at 1 and stepping by 2 visits only "after" snapshots.
                        for (int i = 1, count = historyData.cellDatas.Length; i < count; i += 2)
                        {
                            var json = historyData.cellDatas[i];
                            var row = json["row"].i;
                            var col = json["col"].i;
                            if (json.GetString("type", string.Empty) == "LECellBorder")
                            {
                                if (json.count > 3)
                                    _gridModel.AddCellBorder(row, col, json);
                                else
                                    _gridModel.DeleteCellBorder(row, col);
                            }
                            else
                            {
                                var cell = _gridView.GetCell(row, col);
                                cell.Deserialize(json);
                            }
                        }
                        break;
                    case OperationType.SetGrid:
                        var startIndex = 0;
                        for (int i = 0, count = historyData.cellDatas.Length; i < count; i++)
                        {
                            var json = historyData.cellDatas[i];
                            if (json != null)
                            {
                                var row = json["row"].i;
                                var col = json["col"].i;
                                if (json.GetString("type", string.Empty) == "LECellBorder")
                                    _gridModel.DeleteCellBorder(row, col);
                                else
                                    _gridModel.DeleteCell(row, col);
                                continue;
                            }
                            startIndex = i;
                            break;
                        }
                        for (int i = startIndex + 1, count = historyData.cellDatas.Length; i < count; i++)
                        {
                            var json = historyData.cellDatas[i];
                            var model = new LECellModel();

                            json = json.Clone();
                            int row = json["row"].i;
                            int col = json["col"].i;
                            json.Remove("row");
                            json.Remove("col");
                            model.Init(row, col, json);
                            _gridModel.AddCell(model);
                        }
                        _gridView.InitSizeAndPosition();
                        break;
                }
            }
        }

        #endregion


        #region Input Window Controlers

        /// <summary>
        /// Initializes the show property infos.
        /// </summary>
        private void InitShowPropertyInfos()
        {
            // Filled only once; the static map is kept by later instances. Every known property
            // type starts as visible.
            if (_showPropertyInfos == null)
            {
                var array = LECellViewManager.Current.GetAllPropertyTypes();
                _showPropertyInfos = new Dictionary<Type, bool>(array.Length);
                for (int i = 0, count = array.Length; i < count; i++)
                {
                    _showPropertyInfos.Add(array[i], true);
                }
            }
        }

        private void ClearInfoView()
        {
            LevelEditorController.current.mainUI.SetOperationDetailsContent(null);
        }

        /// <summary>
        /// Builds the Layers/Delete panel: a title, an "All" toggle, and one toggle per property
        /// type used in the grid. Each per-type toggle updates the shared visibility flag and the
        /// grid view.
        /// </summary>
        private void SetLayersInfoView()
        {
            var list = new List<RectTransform>();
            // title view
            var titleView = PropertyViewManager.Current.CreatePropertyTitleView(_operationType.ToString());
            list.Add(titleView.transform as RectTransform);

            // toggles view
            var toggles = null as Toggle[];

            // toggle all
            var toggleView = PropertyViewManager.Current.CreateToggleView();
            var toggleEvent = new Toggle.ToggleEvent();
            // The toggles array is assigned later in this method and read through the closure when
            // "All" changes. Setting each toggle's isOn runs its own listener, so the flags and
            // the grid are updated per type.
            toggleEvent.AddListener(isOn =>
            {
                if (toggles != null)
                {
                    for (int i = 0, count = toggles.Length; i < count; i++)
                    {
                        toggles[i].isOn = isOn;
                    }
                }
            });
            // "All" starts on only if every registered type is visible, including types the grid
            // does not use.
            var isAllOn = true;
            var enumerator = _showPropertyInfos.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (!enumerator.Current.Value)
                {
                    isAllOn = false;
                    break;
                }
            }
            toggleView.SetView("All", isAllOn, toggleEvent);
            list.Add(toggleView.transform as RectTransform);

            // toggle each
            if (_gridView != null)
            {
                var array = _gridView.GetUsedPropertyTypes();
                toggles = new Toggle[array.Length];
                for (int i = 0, count = array.Length; i < count; i++)
                {
                    toggleView = PropertyViewManager.Current.CreateToggleView();
                    toggleEvent = new Toggle.ToggleEvent();
                    // Copied into a local inside the loop so each listener captures its own type.
                    var propertyType = array[i];
                    toggleEvent.AddListener(isOn =>
                    {
                        _showPropertyInfos[propertyType] = isOn;
                        _gridView.SetPropertyVisible(propertyType, isOn);
                    });
                    var name = LECellViewManager.Current.GetPropertyName(propertyType);
                    toggleView.SetView(name, _showPropertyInfos[propertyType], toggleEvent);
                    list.Add(toggleView.transform as RectTransform);
                    toggles[i] = toggleView.toggle;
                }
            }
            LevelEditorController.current.mainUI.SetOperationDetailsContent(list.ToArray());
        }

        private void SetCurrCellInfoView(bool showHiddenProperties = false)
        {
            var list = _currCellView.GetPropertyInfoView(showHiddenProperties);
            LevelEditorController.current.mainUI.SetOperationDetailsContent(list.ToArray());
        }

        /// <summary>
        /// Builds the SetGrid panel: row and column count inputs, a direction dropdown for each,
        /// and a button that resizes the grid. The counts default to 9 when no grid model exists,
        /// and are otherwise the current spans.
        /// </summary>
        private void SetSetGridInfoView()
        {
            var list = new List<RectTransform>();
            // title view
            var titleView = PropertyViewManager.Current.CreatePropertyTitleView(_operationType.ToString());
            list.Add(titleView.transform as RectTransform);

            var titles = new[]{ "Row Number", "Col Number" };
            var numbers = new[] { 9, 9 };
            if (_gridModel != null)
            {
                numbers[0] = _gridModel.rowSpan;
                numbers[1] = _gridModel.colSpan;
            }
            var inputs = new PropertyInputView[titles.Length];
            var dirs = new PropertyDropdownView[2];
            for (int i = 0, count = titles.Length; i < count; i++)
            {
                var inputView = PropertyViewManager.Current.CreateInputView();
                inputView.SetView(titles[i], numbers[i].ToString(), true);
                list.Add(inputView.transform as RectTransform);
                inputs[i] = inputView;

                if (i < dirs.Length)
                {
                    var dirView = PropertyViewManager.Current.CreateDropdownView();
                    if (i == 0)
                        dirView.SetView("Row Direction", new []{ Direction.Up.ToString(), Direction.Down.ToString() });
                    else if (i == 1)
                        dirView.SetView("Col Direction", new[] { Direction.Right.ToString(), Direction.Left.ToString() });
                    list.Add(dirView.transform as RectTransform);
                    dirs[i] = dirView;
                }
            }

            var buttonView = PropertyViewManager.Current.CreateButtonView();
            // Validates the counts (1 to 100), then resizes. Cells falling outside the new range
            // are snapshotted and deleted, border edges of those cells with no visible neighbour
            // are snapshotted and deleted, a null separator is written, and the new cells are
            // snapshotted. All of this is committed as one SetGrid entry.
            Action action = () =>
            {
                if (_gridModel == null)
                    return;

                var rowNumber = inputs[0].numberValue;
                var rowDir = DataUtil.ParseEnum<Direction>(dirs[0].dropdown.captionText.text);
                var colNumber = inputs[1].numberValue;
                var colDir = DataUtil.ParseEnum<Direction>(dirs[1].dropdown.captionText.text);

                if (rowNumber < 1 || rowNumber > 100)
                {
                    LEAlertPanel.current.Show(String.Format("The Row Number must be in [1, {0}].", 100));
                    return;
                }
                if (colNumber < 1 || colNumber > 100)
                {
                    LEAlertPanel.current.Show(String.Format("The Col Number must be in [1, {0}].", 100));
                    return;
                }

                // Down or Left anchors the opposite end, so growing or shrinking happens at the
                // minimum side. For example rowMin 0, rowSpan 5 and a new count of 8 with Down
                // gives minRow -3, adding three rows below the old start.
                var minRow = _gridModel.rowMin;
                if (rowDir == Direction.Down)   // move start away
                    minRow -= (rowNumber - _gridModel.rowSpan);
                var minCol = _gridModel.colMin;
                if (colDir == Direction.Left)   // move start away
                	minCol -= (colNumber - _gridModel.colSpan);
                // The out-of-range cells are collected before AddGrid runs, while the old cells
                // still exist.
                var cellsNotInRange = _gridModel.GetCellsNotInRange(minRow, minCol, rowNumber, colNumber);
                var newCells = _gridModel.AddGrid(minRow, minCol, rowNumber, colNumber);

                // If the size is unchanged, nothing is recorded and the panel stays open.
                if (cellsNotInRange.Length > 0 || newCells.Length > 0)
                {
                    // remove cells and cell borders
                    for (int i = 0, count = cellsNotInRange.Length; i < count; i++)
                    {
                        var cell = cellsNotInRange[i];
                        var cellView = _gridView.GetCell(cell);
                        // add change
                        AddChangedCellData(cellView);
                        _gridModel.DeleteCell(cell.row, cell.col);
                    }

                    // we remove cell borders that isn't contained in the inner area of the grid
					// array must be the same order as: <row up, row down, col right, col left>
                    var offsets = new[]{ -1, 0, 1, 0, 0, -1, 0, 1 };
                    for (int j = 0, length = cellsNotInRange.Length; j < length; j++)
                    {
                        int row = cellsNotInRange[j].row;
                        int col = cellsNotInRange[j].col;
                        for (int i = 0, count = offsets.Length; i < count; i += 2)
                        {
                            var offsetRow = offsets[i];
                            var offsetCol = offsets[i + 1];
                            var doubledRow = row * 2 + offsetRow;
                            var doubledCol = col * 2 + offsetCol;
                            if (!_gridModel.HasCellBorder(doubledRow, doubledCol))
                                continue;
							// The removed cell has already been deleted, so an edge is kept only
							// if the neighbour across it is still visible.
							if (!_gridView.HasVisibleCell(row + offsetRow, col + offsetCol))
                            {
                                // add change
                                AddChangedCellBorderData(doubledRow, doubledCol);
	                            _gridModel.DeleteCellBorder(doubledRow, doubledCol);
                            }
                        }
                    }

                    // create new cell flag
                    AddChangedCellData(null);

                    // add new cells
                    for (int i = 0, count = newCells.Length; i < count; i++)
                    {
                        var cell = newCells[i];
                        var cellView = _gridView.GetCell(cell);
                        // add change
                        AddChangedCellData(cellView);
                    }

                    // end current operation
                    EndCurrentOperation();

                    _gridView.InitSizeAndPosition();
                    LevelEditorController.current.mainUI.HideOperationDetails();
                }
            };
            buttonView.SetView("Set Size", action);
            list.Add(buttonView.transform as RectTransform);

            LevelEditorController.current.mainUI.SetOperationDetailsContent(list.ToArray());
        }

        #endregion
    }
}
