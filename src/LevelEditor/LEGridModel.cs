/*
 * Keeps an editable level grid as a set of cell models keyed by row and column, and tracks the
 * smallest box of rows and columns that holds them. Init builds the cells from a level's JSON
 * object; AddCell and DeleteCell then grow or trim that box. Each change to the box raises
 * RangeChanged once, before CellAdded or CellDeleted. Save writes the cells back into the same
 * JSON object, laid out row by row from the box's top-left corner, and also shifts the border
 * entries. The element and collection queries read that saved "cells" list, and border edits
 * change the JSON and the editor's grid view together.
 */
using QuabeRex.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    public class LEGridModel
    {
        public const int MAX_ROWS = 100;
        public const int MAX_COLS = 100;

        /// <summary>
        /// Level JSON passed to Init. Save writes into it, and GetElements and the collection
        /// queries read its "cells" list, so those queries show the state from the last Init or
        /// Save, not edits made since.
        /// </summary>
        private MTJSONObject _data;

        /// <summary>
        /// Inclusive bounds of the occupied area, kept by AddCell and DeleteCell. The empty state
        /// is min 0, max -1 and span 0, so that max - min + 1 gives 0.
        /// </summary>
        private int _rowMin;
        private int _colMin;
        private int _rowMax;
        private int _colMax;

        /// <summary>
        /// Always max - min + 1 after each AddCell or DeleteCell. Save uses it as the width and
        /// height of the saved cell list.
        /// </summary>
        private int _rowSpan;
        private int _colSpan;

        /// <summary>
        /// Set by any private bounds setter whose value really changes. AddCell and DeleteCell read
        /// it and clear it, so RangeChanged fires at most once per call even when several bounds
        /// move.
        /// </summary>
        private bool _isRangeChanged;
        /// <summary>
        /// Keyed by "row_col", for example "3_7" or "-1_2" for negative rows.
        /// </summary>
        private Dictionary<string, LECellModel> _cells;
        /// <summary>
        /// Rows and columns that DeleteCell found to have no cell left. When the bounds shrink they
        /// only step past lines recorded here. AddCell removes a line from its set when a cell
        /// lands on it again.
        /// </summary>
        private HashSet<int> _emptyRows;
        private HashSet<int> _emptyCols;

        public LEGridModel()
        {

        }

        public MTJSONObject data
        {
            get { return _data; }
        }

        public int rowMin
        {
            get { return _rowMin; }
            // Like every bounds setter, it only raises the change flag when the new value differs.
            // Init and Reset write the fields directly, so they never set the flag.
            private set
            {
                if (value != _rowMin)
                {
                    _rowMin = value;
                    _isRangeChanged = true;
                }
            }
        }

        public int colMin
        {
            get { return _colMin; }
            private set
            {
                if (value != _colMin)
                {
                    _colMin = value;
                    _isRangeChanged = true;
                }
            }
        }

        public int rowMax
        {
            get { return _rowMax; }
            private set
            {
                if (value != _rowMax)
                {
                    _rowMax = value;
                    _isRangeChanged = true;
                }
            }
        }

        public int colMax
        {
            get { return _colMax; }
            private set
            {
                if (value != _colMax)
                {
                    _colMax = value;
                    _isRangeChanged = true;
                }
            }
        }

        public int rowSpan
        {
            get { return _rowSpan; }
            private set
            {
                if (value != _rowSpan)
                {
                    _rowSpan = value;
                    _isRangeChanged = true;
                }
            }
        }

        public int colSpan
        {
            get { return _colSpan; }
            private set
            {
                if (value != _colSpan)
                {
                    _colSpan = value;
                    _isRangeChanged = true;
                }
            }
        }

        public event OnCellAction CellAdded;
        public event OnCellAction CellDeleted;
        public event OnRangeChanged RangeChanged;

        /// <summary>
        /// Writes the current grid into _data. The origin is always saved as 0,0, so positions are
        /// stored relative to _rowMin and _colMin. The id key is always written as 1.
        /// </summary>
        public void Save()
        {
            _data.Set("id", 1);
            _data.Set("startRow", 0);
            _data.Set("startCol", 0);
            _data.Set("rowSpan", _rowSpan);
            _data.Set("colSpan", _colSpan);

            // An existing "cells" list is cleared and reused. It is only replaced when it is
            // missing or is not a list.
            MTJSONObject cellsData = _data["cells"];
            if (cellsData == null || !cellsData.isList)
            {
                cellsData = MTJSONObject.CreateList();
                _data.Add("cells", cellsData);
            }
            else
            {
                cellsData.list.Clear();
            }

            // Fills the list with rowSpan * colSpan nulls so that each slot can be assigned by
            // index. Slots with no cell model stay null.
            for (int idx = 0, cnt = _rowSpan * _colSpan; idx < cnt; idx++)
            {
                cellsData.Add(null);
            }

            LEGrid grid = LevelEditorController.current.grid;
            foreach (var pair in _cells)
            {
                LECellModel cell = pair.Value;
                LECellView cellView = grid.GetCell(cell);
                // Each cell's view writes its editor state into the cell's data before that data
                // is stored.
                cellView.Serialize(cell.data, false);

                // Shifts to box-relative, row-major order. For example, with _rowMin -2, _colMin 1
                // and _colSpan 4, a cell at (-1, 3) becomes row 1, col 2, which is index 1 * 4 + 2
                // = 6.
                int row = cell.row - _rowMin;
                int col = cell.col - _colMin;
                // A cell whose view reports isNull is stored as null, the same as a slot with no
                // cell.
                cellsData[row * _colSpan + col] = cellView.isNull ? (MTJSONObject)null : cell.data;
            }

            // Border keys use a doubled coordinate scale, so they shift by twice the minimum. For
            // example, with _rowMin -1 the row key "-2" becomes "0". No shift is needed when the
            // box already starts at 0,0.
            if (_rowMin != 0 || _colMin != 0)
            {
                MTJSONObject bordersData = _data["borders"];
                if (bordersData != null)
                {
                    MTJSONObject newBordersData = MTJSONObject.CreateDict();
                    foreach (var pairRow in bordersData.dict)
                    {
                        int row = int.Parse(pairRow.Key) - _rowMin * 2;
                        // With no column offset, each row's inner dictionary is carried over
                        // unchanged under its new row key.
                        if (_colMin == 0)
                        {
                            newBordersData.Add(row.ToString(), pairRow.Value);
                        }
                        else
                        {
                            MTJSONObject dataRow = MTJSONObject.CreateDict();
                            newBordersData.Add(row.ToString(), dataRow);
                            foreach (var pair in pairRow.Value.dict)
                            {
                                int col = int.Parse(pair.Key) - _colMin * 2;
                                dataRow.Add(col.ToString(), pair.Value);
                            }
                        }
                    }

                    _data.Set("borders", newBordersData);
                }
            }
        }

        /// <summary>
        /// Returns the "element" objects of saved cells whose type matches. A subType of -1 or a
        /// color of None means that filter is skipped. A missing type, subType or color field
        /// counts as 0. The returned objects are the ones stored in _data, not copies.
        /// </summary>
        public List<MTJSONObject> GetElements(ElementType type, int subType = -1, ElementColor color = ElementColor.None)
        {
            List<MTJSONObject> result = new List<MTJSONObject>();

            List<MTJSONObject> cellsData = _data["cells"].list;
            for (int i = 0, cnt0 = cellsData.Count; i < cnt0; i++)
            {
                MTJSONObject cellData = cellsData[i];
                if (cellData == null)
                {
                    continue;
                }

                MTJSONObject elementData = cellData["element"];
                if (elementData == null || elementData.GetInt("type", 0) != (int)type)
                {
                    continue;
                }

                if (subType != -1 && elementData.GetInt("subType", 0) != subType)
                {
                    continue;
                }

                if (color != ElementColor.None && elementData.GetInt("color", 0) != (int)color)
                {
                    continue;
                }

                result.Add(elementData);
            }

            return result;
        }

        /// <summary>
        /// Counts collections by a key made of the type name, the larger span and the smaller span.
        /// Because of that order, a 2x3 and a 3x2 collection of the same type share one key, for
        /// example "Type_3_2".
        /// </summary>
        public Dictionary<string, int> GetCollectionInfo()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            List<MTJSONObject> cellsData = _data["cells"].list;
            for (int i = 0, cnt0 = cellsData.Count; i < cnt0; i++)
            {
                MTJSONObject cellData = cellsData[i];
                if (cellData == null)
                {
                    continue;
                }

                MTJSONObject collectionData = cellData["collection"];
                if (collectionData != null)
                {
                    CollectionType type = (CollectionType)collectionData["type"].i;
                    int rowSpan = collectionData["rowSpan"].i;
                    int colSpan = collectionData["colSpan"].i;

                    string key = null;
                    
                    // Puts the larger side first so that orientation does not split the counts.
                    if(rowSpan >= colSpan)
                    {
                        key = type + "_" + rowSpan + "_" + colSpan;
                    }
                    else
                    {
                        key = type + "_" + colSpan + "_" + rowSpan;
                    }

                    int cnt1;
                    if (result.TryGetValue(key, out cnt1))
                    {
                        result[key] = cnt1 + 1;
                    }
                    else
                    {
                        result.Add(key, 1);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns clones of each saved cell's "collection" object, so callers can change them
        /// without touching _data.
        /// </summary>
        public List<MTJSONObject> GetCollections()
        {
            List<MTJSONObject> result = new List<MTJSONObject>();

            List<MTJSONObject> cellsData = _data["cells"].list;
            for (int i = 0, cnt0 = cellsData.Count; i < cnt0; i++)
            {
                MTJSONObject cellData = cellsData[i];
                if (cellData == null)
                {
                    continue;
                }

                MTJSONObject collectionData = cellData["collection"];
                if (collectionData != null)
                {
                    result.Add(collectionData.Clone());
                }
            }

            return result;
        }

        /// <summary>
        /// Groups cloned collections under the same type_larger_smaller key as GetCollectionInfo.
        /// Each clone gets the row and column of its cell, worked out from the cell's position in
        /// the saved list.
        /// </summary>
        public Dictionary<string, List<MTJSONObject>> GetClassifiedCollections()
        {
            Dictionary<string, List<MTJSONObject>> result = new Dictionary<string, List<MTJSONObject>>();

            List<MTJSONObject> cellsData = _data["cells"].list;
            // Width of the saved layout. It is used to turn a flat list index back into a row and
            // column.
            int colSpan = _data["colSpan"].i;

            for (int i = 0, cnt0 = cellsData.Count; i < cnt0; i++)
            {
                MTJSONObject cellData = cellsData[i];
                if (cellData == null)
                {
                    continue;
                }

                MTJSONObject collectionData = cellData["collection"];
                if (collectionData != null)
                {
                    CollectionType type = (CollectionType)collectionData["type"].i;
                    int rowSpan = collectionData["rowSpan"].i;
                    int colSpan0 = collectionData["colSpan"].i;

                    string key = null;

                    if (rowSpan >= colSpan0)
                    {
                        key = type + "_" + rowSpan + "_" + colSpan0;
                    }
                    else
                    {
                        key = type + "_" + colSpan0 + "_" + rowSpan;
                    }

                    List<MTJSONObject> collections;
                    if (!result.TryGetValue(key, out collections))
                    {
                        collections = new List<MTJSONObject>();
                        result.Add(key, collections);
                    }

                    collectionData = collectionData.Clone();
                    // For example, with a width of 5, index 12 gives row 2 and col 2. These are
                    // positions relative to the saved origin.
                    collectionData.Add("row", i / colSpan);
                    collectionData.Add("col", i % colSpan);

                    collections.Add(collectionData);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns to the empty state with no data. The cell dictionary and empty-line sets become
        /// null, so cell calls need Init before they can be used.
        /// </summary>
        public void Reset()
        {
            _data = null;
            _rowMin = _colMin = 0;
            _rowMax = _colMax = -1;
            _rowSpan = _colSpan = 0;
            _isRangeChanged = false;
            _cells = null;
            _emptyRows = null;
            _emptyCols = null;
        }

        /// <summary>
        /// Loads a level: it takes the spans from the JSON, sets the bounds to 0..span-1, and
        /// builds one cell model for every coordinate. No events are raised here.
        /// </summary>
        public void Init(MTJSONObject data)
        {
            Reset();
            _data = data;

            if (_data["rowSpan"] != null)
            {
                // A missing or negative span is treated as 0, which gives an empty grid.
                _rowSpan = Mathf.Max(0, data["rowSpan"].i);
            }

            if (_data["colSpan"] != null)
            {
                _colSpan = Mathf.Max(0, data["colSpan"].i);
            }

            _rowMax = _rowSpan - 1;
            _colMax = _colSpan - 1;

            // Without a "cells" list, each coordinate gets a blank model with null data.
            if (_data["cells"] == null)
            {
                _cells = new Dictionary<string, LECellModel>();

                for (int row = 0; row < _rowSpan; row++)
                {
                    for (int col = 0; col < _colSpan; col++)
                    {
                        string key = row + "_" + col;

                        LECellModel cell = new LECellModel();
                        cell.Init(row, col, null);

                        _cells.Add(key, cell);
                    }
                }
            }
            else
            {
                _cells = new Dictionary<string, LECellModel>();
                List<MTJSONObject> cellsData = _data["cells"].list;

                for (int row = 0; row < _rowSpan; row++)
                {
                    for (int col = 0; col < _colSpan; col++)
                    {
                        // The saved list is read row-major, using the same layout Save writes.
                        MTJSONObject cellData = cellsData[row * colSpan + col];
                        // A null slot becomes a placeholder that is marked disabled, so every
                        // coordinate still gets a model and the bounds stay rectangular.
                        if (cellData == null || cellData.isNull)
                        {
                            cellData = MTJSONObject.CreateDict();
                            cellData.Add("enable", false);
                        }

                        string key = row + "_" + col;

                        LECellModel cell = new LECellModel();
                        cell.Init(row, col, cellData);

                        _cells.Add(key, cell);
                    }
                }
            }

            _emptyRows = new HashSet<int>();
            _emptyCols = new HashSet<int>();
        }

        /// <summary>
        /// Adds every cell in the rectangle that starts at rowStart,colStart with the given spans.
        /// Positions that already hold a cell are skipped. Only the newly created models are
        /// returned, and each addition raises its own events.
        /// </summary>
        public LECellModel[] AddGrid(int rowStart, int colStart, int rowSpan, int colSpan)
        {
            List<LECellModel> cellsAdded = new List<LECellModel>();

            int rowEnd = rowStart + rowSpan;
            int colEnd = colStart + colSpan;

            for (int row = rowStart; row < rowEnd; row++)
            {
                for (int col = colStart; col < colEnd; col++)
                {
                    LECellModel cell = AddCell(row, col);
                    if (cell != null)
                    {
                        cellsAdded.Add(cell);
                    }
                }
            }

            return cellsAdded.ToArray();
        }

        /// <summary>
        /// Returns the cells outside the half-open rectangle rows [rowStart, rowStart + rowSpan)
        /// and columns [colStart, colStart + colSpan).
        /// </summary>
        public LECellModel[] GetCellsNotInRange(int rowStart, int colStart, int rowSpan, int colSpan)
        {
            List<LECellModel> cellsNotInRange = new List<LECellModel>();

            int rowEnd = rowStart + rowSpan;
            int colEnd = colStart + colSpan;

            foreach (var pair in _cells)
            {
                LECellModel cell = pair.Value;
                if (cell.row < rowStart || cell.row >= rowEnd || cell.col < colStart || cell.col >= colEnd)
                {
                    cellsNotInRange.Add(cell);
                }
            }

            return cellsNotInRange.ToArray();
        }

        public bool HasCell(int row, int col)
        {
            return GetCell(row, col) != null;
        }

        /// <summary>
        /// Returns null when no cell exists at that position.
        /// </summary>
        public LECellModel GetCell(int row, int col)
        {
            string key = row + "_" + col;

            LECellModel cell = null;
            _cells.TryGetValue(key, out cell);

            return cell;
        }

        /// <summary>
        /// Creates a blank model for the position and hands it to the overload below. Returns null
        /// without creating anything if the position is already taken.
        /// </summary>
        public LECellModel AddCell(int row, int col)
        {
            string key = row + "_" + col;
            if (_cells.ContainsKey(key))
            {
                return null;
            }

            LECellModel cell = new LECellModel();
            cell.Init(row, col, null);

            return AddCell(cell);
        }

        /// <summary>
        /// Adds a prepared model at its own row and column. It widens the bounds, raises
        /// RangeChanged if they moved, then raises CellAdded. Returns null and does nothing if the
        /// position is already taken.
        /// </summary>
        public LECellModel AddCell(LECellModel cell)
        {
            int row = cell.row;
            int col = cell.col;

            string key = row + "_" + col;
            if (_cells.ContainsKey(key))
            {
                return null;
            }

            _cells.Add(key, cell);

            if (_emptyRows.Contains(row))
            {
                _emptyRows.Remove(row);
            }

            if (_emptyCols.Contains(col))
            {
                _emptyCols.Remove(col);
            }

            // A count above 1 means other cells were already present, so the bounds only widen.
            // The else-if is enough because min is never above max. For example, with rows 2..4,
            // adding row 6 sets rowMax to 6 and the span to 5.
            if (_cells.Count > 1)
            {
                if (row < _rowMin)
                {
                    rowMin = row;
                }
                else if (row > _rowMax)
                {
                    rowMax = row;
                }

                if (col < _colMin)
                {
                    colMin = col;
                }
                else if (col > _colMax)
                {
                    colMax = col;
                }
            }
            else
            {
                // For the first cell, the bounds collapse onto it, however stale the old values
                // were.
                rowMax = rowMin = row;
                colMax = colMin = col;
            }

            rowSpan = _rowMax - _rowMin + 1;
            colSpan = _colMax - _colMin + 1;

            // Fires RangeChanged before CellAdded, so listeners resize for the new range before
            // they see the cell.
            if (_isRangeChanged)
            {
                if (RangeChanged != null)
                {
                    RangeChanged(new GridRange(_rowMin, _colMin, _rowSpan, _colSpan));
                }

                _isRangeChanged = false;
            }

            if (CellAdded != null)
            {
                CellAdded(cell);
            }

            return cell;
        }

        /// <summary>
        /// Removes a cell and trims the bounds past any edge row or column that has become empty.
        /// It raises RangeChanged if the bounds changed, then CellDeleted. Returns null if no cell
        /// is there.
        /// </summary>
        public LECellModel DeleteCell(int row, int col)
        {
            string key = row + "_" + col;
            LECellModel cell = null;
            _cells.TryGetValue(key, out cell);
            if (cell == null)
            {
                return null;
            }

            _cells.Remove(key);

            if (_cells.Count > 0)
            {
                // Looks for any other cell left in the deleted cell's row, within the current
                // column bounds. If none is found, the row is recorded as empty.
                int col0 = _colMin;
                for (; col0 <= _colMax; col0++)
                {
                    key = row + "_" + col0;

                    if (_cells.ContainsKey(key))
                    {
                        break;
                    }
                }

                if (col0 > _colMax)
                {
                    _emptyRows.Add(row);
                }

                // Trims inward from each edge while the edge row is recorded as empty. For
                // example, with cells at (0,0), (1,0) and (2,0), deleting (2,0) empties row 2 and
                // rowMax drops to 1.
                while (_emptyRows.Contains(_rowMin))
                {
                    _emptyRows.Remove(_rowMin);
                    rowMin++;
                }

                while (_emptyRows.Contains(_rowMax))
                {
                    _emptyRows.Remove(_rowMax);
                    rowMax--;
                }

                // The column check uses the row bounds that were just trimmed, so rows dropped
                // above are not scanned.
                int row0 = _rowMin;
                for (; row0 <= _rowMax; row0++)
                {
                    key = row0 + "_" + col;
                    if (_cells.ContainsKey(key))
                    {
                        break;
                    }
                }

                if (row0 > _rowMax)
                {
                    _emptyCols.Add(col);
                }

                while (_emptyCols.Contains(_colMin))
                {
                    _emptyCols.Remove(_colMin);
                    colMin++;
                }

                while (_emptyCols.Contains(_colMax))
                {
                    _emptyCols.Remove(_colMax);
                    colMax--;
                }

                rowSpan = _rowMax - _rowMin + 1;
                colSpan = _colMax - _colMin + 1;
            }
            else
            {
                // Deleting the last cell returns the bounds to the empty state.
                colMin = rowMin = 0;
                colMax = rowMax = -1;
                colSpan = rowSpan = 0;
            }

            if (_isRangeChanged)
            {
                if (RangeChanged != null)
                {
                    RangeChanged(new GridRange(_rowMin, _colMin, _rowSpan, _colSpan));
                }

                _isRangeChanged = false;
            }

            if (CellDeleted != null)
            {
                CellDeleted(cell);
            }

            return cell;
        }

        /// <summary>
        /// Border data is a "borders" dictionary of row-key objects, each holding column-key border
        /// objects. This checks both levels, and it is false when either level is missing.
        /// </summary>
        public bool HasCellBorder(int row, int col)
        {
            MTJSONObject bordersData = _data["borders"];
            if (bordersData != null)
            {
                MTJSONObject borderRowData = bordersData[row.ToString()];
                if (borderRowData != null)
                {
                    return borderRowData[col.ToString()] != null;
                }
            }

            return false;
        }

        public MTJSONObject GetCellBorder(int row, int col)
        {
            if (HasCellBorder(row, col))
            {
                return _data["borders"][row.ToString()][col.ToString()];
            }

            return null;
        }

        /// <summary>
        /// Adds a border and also creates it in the editor grid view. Returns null and changes
        /// nothing if a border already exists there. Missing "borders" and row dictionaries are
        /// created as needed.
        /// </summary>
        public MTJSONObject AddCellBorder(int row, int col, bool isSteady = true, int hp = 0)
        {
            if (HasCellBorder(row, col))
            {
                return null;
            }

            MTJSONObject bordersData = _data["borders"];
            if (bordersData == null)
            {
                bordersData = MTJSONObject.CreateDict();
                _data.Add("borders", bordersData);
            }

            MTJSONObject borderRowData = bordersData[row.ToString()];
            if (borderRowData == null)
            {
                borderRowData = MTJSONObject.CreateDict();
                bordersData.Add(row.ToString(), borderRowData);
            }

            MTJSONObject borderData = MTJSONObject.CreateDict();
            borderData.Add("isSteady", isSteady);

            // hp is stored only for borders that are not steady.
            if (!isSteady)
            {
                borderData.Add("hp", hp);

            }

            borderRowData.Add(col.ToString(), borderData);

            LevelEditorController.current.grid.AddCellBorder(row, col, borderData);

            return borderData;
        }

        /// <summary>
        /// Copies isSteady and hp from a border object into a new one. A missing isSteady counts as
        /// true and a missing hp as 0.
        /// </summary>
        public MTJSONObject AddCellBorder(int row, int col, MTJSONObject data)
        {
            bool isSteady = data.GetBool("isSteady", true);
            int hp = data.GetInt("hp", 0);

            return AddCellBorder(row, col, isSteady, hp);
        }

        /// <summary>
        /// Removes the border from the data and from the grid view, and returns the removed object.
        /// The row's dictionary stays in place even when it becomes empty.
        /// </summary>
        public MTJSONObject DeleteCellBorder(int row, int col)
        {
            if (HasCellBorder(row, col))
            {
                MTJSONObject borderData = _data["borders"][row.ToString()][col.ToString()];
                _data["borders"][row.ToString()].Remove(col.ToString());
                LevelEditorController.current.grid.DeleteCellBorder(row, col);

                return borderData;
            }

            return null;
        }

        #region event binding

        /// <summary>
        /// Handler types for CellAdded and CellDeleted, and for RangeChanged with the new origin
        /// and spans.
        /// </summary>
        public delegate void OnCellAction(LECellModel cellModel);
        public delegate void OnRangeChanged(GridRange newRange);

        #endregion
    }
}
