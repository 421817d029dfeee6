/*
 * Records snapshots of a puzzle grid and the player's actions during a level, packs them into a
 * JSON tree and sends it through Tracker, and can also download a recorded round from a server and
 * rebuild the same lists for replay. StartTrackGamePlay resets the session, then TrackGridState
 * and the Track*Operation methods append grid snapshots and operations. Snapshots and operations
 * share one increasing round counter, so their roundIds interleave in call order.
 * UploadGamePlayTrack ends the session and serializes through GetJSONData, whose key names and
 * byte packing ParseJSONData reverses when replay data arrives. Per-cell elimination counters and
 * swap coordinates are kept beside these lists and written into a separate record dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;


/// <summary>
/// The recorded lists and the downloaded replay lists are the same fields, so on one instance
/// GetReplayDataFromServer replaces whatever a live session has recorded.
/// </summary>
public class GamePlayTracker:MonoBehaviour
{

    /// <summary>
    /// Counter shared by snapshots and operations; it is reset to 0 on start and incremented before
    /// use, so the first recorded entry gets roundId 1.
    /// </summary>
    private int _roundId;
    /// <summary>
    /// Session start from TimeUtil.GetTimeStamp(false); every stored time is an offset from this
    /// value.
    /// </summary>
    private long _startTimeStamp;
    /// <summary>
    /// Set by StartTrackGamePlay and cleared by UploadGamePlayTrack; while false the snapshot and
    /// operation methods record nothing.
    /// </summary>
    private bool _bTracking;

    MTJSONObject _replayListJObj;
    MTJSONObject _replayDataJObj;

    /// <summary>
    /// Size of the active range at the last snapshot, or as read back from replay data; written to
    /// the JSON root as "row" and "col".
    /// </summary>
    private int _gridRangeRow;
    private int _gridRangeCol;
    /// <summary>
    /// Top-left corner of the active range at the last snapshot; exchange coordinates are stored
    /// relative to it, and it stays 0 until TrackGridState has run.
    /// </summary>
    private int _startRow;
    private int _startCol;

    GameResult _result;
    [HideInInspector]
    public int groudId;
    [HideInInspector]
    public int seedId;
    int _version;
    string _target;
    private int _rowSpan;
    private int _colSpan;
    /// <summary>
    /// Counters sized to the full grid range: -1 for cells that were null or disabled at start, 0
    /// for playable cells, then raised by TrackEliminate and TrackSideEliminate.
    /// </summary>
    private int[,] _eliminateRecord;
    private int[,] _sideEliminateRecord; 
    public bool active = true;
    /// <summary>
    /// Number of TrackShuffle calls this session, appended in parentheses to the upload summary
    /// string.
    /// </summary>
    private int _suffleNum;
    private List<GridStateItem> _gridStateList = new List<GridStateItem>();
    private List<OperationItem> _operationList = new List<OperationItem>();
    private string _replayListUrl = ServerSettings.TrackUrl + "playback.do/list";
    private string _replayDataUrl = ServerSettings.TrackUrl + "playback.do/snapshot";

    /// <summary>
    /// Holds two entries per successful exchange, each (row, col) in absolute grid coordinates
    /// stored as x and y; GetJSONData reads them in pairs.
    /// </summary>
    private List<Vector2> _exchangeRecord = new List<Vector2>();

    public GamePlayTracker()
    {
		
    }

    public static GamePlayTracker Instance
    {
        get
        {
            return SingleObject.Get<GamePlayTracker>();
        }
    }

    int CurrentLevel
    {
        get
        {
            return GameManager.Instance.currLevel;
        }
    }

    int UserLevel
    {
        get
        {
            return GameManager.Instance.User.CurrMaxLevel;
        }
    }
    public MTJSONObject ReplayListJObj
    {
        get
        {
            return _replayListJObj;
        }
    }

    public MTJSONObject ReplayDataJObj
    {
        get
        {
            return _replayDataJObj;
        }
    }

    public List<GridStateItem> ReplayDataGridState
    {
        get
        {
            return _gridStateList;
        }
    }

    public List<OperationItem> ReplayDataOperation
    {
        get
        {
            return _operationList;
        }
    }

    public int GridRangeRow
    {
        get
        {
            return _gridRangeRow;
        }
    }

    public int GridRangeCol
    {
        get
        {
            return _gridRangeCol;
        }
    }

    public GameResult Result
    {
        get
        {
            return _result;
        }
    }

    /// <summary>
    /// Must run before the tracking methods and before TrackEliminate, because it allocates the
    /// elimination arrays from the current level's grid range.
    /// </summary>
    public void StartTrackGamePlay()
    {
        if (!active)
        {
            return;
        }

        _roundId = 0;
        _startTimeStamp = TimeUtil.GetTimeStamp(false);
        _bTracking = true;
        _gridStateList.Clear();
        _operationList.Clear();
        groudId = GameConfig.Instance.groupID;

        _exchangeRecord.Clear();
        _rowSpan = LevelController.Current.level.currentGrid.range.rowSpan;
        _colSpan = LevelController.Current.level.currentGrid.range.colSpan;

        // Every slot starts at -1, and only cells present and enabled in the current grid are
        // raised to 0 below; for a 9x9 range with a null corner cell, that corner stays -1.
        _eliminateRecord = new int[_rowSpan, _colSpan];
        _sideEliminateRecord = new int[_rowSpan, _colSpan];
        for (var i = 0; i < _rowSpan; ++i)
        {
            for (var j = 0; j < _colSpan; ++j)
            {
                _eliminateRecord[i, j] = -1;
                _sideEliminateRecord[i, j] = -1;
            }
        }
        var tmpCells = LevelController.Current.level.currentGrid.cells;
        // Indexes the arrays with the cells list positions, so the list is treated as starting at
        // row 0, column 0 of the range.
        for (var i = 0; i < tmpCells.Count; ++i)
        {
            var tmpRows = tmpCells[i];
            for (var j = 0; j < tmpRows.Count; ++j)
            {
                if (tmpRows[j] != null && tmpRows[j].enable)
                {
                    _eliminateRecord[i, j] = 0;
                    _sideEliminateRecord[i, j] = 0;
                }
            }
        }
        _suffleNum = 0;
    }

    /// <summary>
    /// Appends one snapshot of the active range: a packed ulong per cell, the collections, the
    /// level targets and the currently swappable pairs.
    /// </summary>
    public void TrackGridState(GridModel grid, LevelModel level)
    {
        if (!active)
        {
            return;
        }
        if (_bTracking && grid != null)
        {
            _gridRangeRow = grid.activeRange.rowSpan;
            _gridRangeCol = grid.activeRange.colSpan;

            List<List<CellModel>> cells = grid.cells;
            GridStateItem gridItem = new GridStateItem();
            // Takes the next shared round id, so a snapshot taken after the exchange numbered 4
            // gets 5.
            _roundId++;
            gridItem.roundId = _roundId;
            for (int r = 0; r < _gridRangeRow; r++)
            {
                for (int c = 0; c < _gridRangeCol; c++)
                {
                    // Refreshed on every pass with the same values; the last snapshot's corner is
                    // what later exchange records are offset by.
                    _startRow = grid.activeRange.minRow;
                    _startCol = grid.activeRange.minCol;
                    var cell = cells[_startRow + r][_startCol + c];

                    // Every present cell sets bit 0 below, so a 0 slot means there is no cell
                    // there.
                    if (cell == null)
                    {
                        var sr = r + grid.range.minRow;
                        var sc = c + grid.range.minCol;
                        gridItem.State[sr * GridStateItem.MAX_COL + sc] = 0ul;
                        continue;
                    }

                    var cellRow = cell.pos.row - _startRow;
                    var cellCol = cell.pos.col - _startCol;
                    // Bit layout: 0 present, 1 uncollected collection, 2 conveyor, 3 dye rug, 4
                    // and up addition hp, 8 ice, 10 pretzel, 11 bubble, 12 element code, 20 color,
                    // 24 subType, 28 road node, 29 jam, 30 honey, 31 cloud, 32 and up element hp.
                    ulong value = 0ul;
                    value |= 0x1ul;
                    if (cell.HasCollection() && !cell.collectionModel.isCollected)
                    {
                        value |= 0x2ul;
                    }
                    if (cell.HasConveyor())
                    {
                        value |= 0x4ul;
                    }
                    if (cell.HasDyeRug())
                    {
                        value |= 0x8ul;
                    }
                    if (cell.hasJam)
                    {
                        value |= 0x20000000ul;
                    }
                    if (cell.HasAddition())
                    {
                        AdditionModel addition = cell.addition;
                        if (addition.isIceLayer)
                        {
                            value |= 0x100ul;
                        }
                        else if (addition.isHoney)
                        {
                            value |= 0x40000000ul;
                        }
                        else if (addition.isCloudLayer)
                        {
                            value |= 0x80000000ul;
                        }
                        // The hp is OR-ed in at bit 4; an ice layer with hp 2 on an otherwise
                        // empty cell gives 0x1 | 0x100 | 0x20 = 0x121.
                        if (addition.hp > 0)
                        {
                            value |= (ulong)addition.hp << 4;
                        }
                    }
                    if (cell.HasObstacle())
                    {
                        ObstacleModel obstacle = cell.obstacle;
                        if (obstacle.type == ObstacleType.Pretzel)
                        {
                            value |= 0x400ul;
                        }
                        else if (obstacle.type == ObstacleType.Bubble)
                        {
                            value |= 0x800ul;
                        }
                    }
                    // Element data is packed only when HasElement(ElementType.None) returns true
                    // for this cell.
                    if (cell.HasElement(ElementType.None))
                    {
                        ulong elementType = 0ul;
                        var type = cell.element.type;
                        // Types whose integer value lies in 1..14 keep it as their code; otherwise
                        // the listed types map to 11 through 17, and any other type leaves the
                        // code 0.
                        if ((int)type > 0 && (int)type < 15)
                        {
                            elementType = (ulong)(int)type;
                        }
                        else if (type == ElementType.FireWork)
                        {
                            elementType = 11ul;
                        }
                        else if (type == ElementType.Candy)
                        {
                            elementType = 12ul;
                        }
                        else if (type == ElementType.FlyMob)
                        {
                            elementType = 13ul;
                        }
                        else if (type == ElementType.Fish)
                        {
                            elementType = 14ul;
                        }
                        else if (type == ElementType.Mob)
                        {
                            elementType = 15ul;
                        }
                        else if (type == ElementType.Fairy)
                        {
                            elementType = 16ul;
                        }
                        else if (type == ElementType.Lollipop)
                        {
                            elementType = 17ul;
                        }
                        // For element code 3, color 2, no subType and hp 0, the cell value becomes
                        // 0x1 | 0x3000 | 0x200000 = 0x203001.
                        value |= elementType << 12;

                        ulong color = (ulong)(int)cell.element.color;
                        if (color > 0ul)
                        {
                            value |= color << 20;
                        }
                        ulong subType = (ulong)cell.element.subType;
                        if (subType > 0ul)
                        {
                            value |= subType << 24;
                        }
                        if (cell.element.hp > 0)
                        {
                            ulong hp = (ulong)cell.element.hp;
                            value |= hp << 32;
                        }
                    }
                    if (cell.HasRoadNode())
                    {
                        value |= 0x10000000ul;
                    }

                    // Row-major slot with a stride of MAX_COL; cellRow 2, cellCol 3 lands at 2 *
                    // MAX_COL + 3.
                    gridItem.State[cellRow * GridStateItem.MAX_COL + cellCol] = value;
                }
            }

            long unixNow = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
            gridItem.time = unixNow - _startTimeStamp;

            // Collections are copied into each snapshot, so every round carries its own list.
            List<CollectionModel> collections = grid._collections;
            for (int i = 0; i < collections.Count; i++)
            {
                CollectionModel model = collections[i];
                CollectionItem item = new CollectionItem();
                item.row = model.row;
                item.col = model.col;
                item.rowSpan = model.rowSpan;
                item.colSpan = model.colSpan;
                item.type = (int)model.type;
                gridItem.collection.Add(item);
            }
            // Targets are copied with their current counts, and seedId is refreshed from the level
            // on every snapshot that has one.
            if (level != null && level.targets != null)
            {
                for (int i = 0; i < level.targets.Count; i++)
                {
                    TargetItem item = new TargetItem();
                    TargetModel model = level.targets[i];
                    item.type = model.type;
                    item.subType = model.subType;
                    item.color = model.color;
                    item.numReq = model.numReq;
                    item.numElim = model.numElim;
                    gridItem.targets.Add(item);
                }
                seedId = level.seedId;
            }

            //track cell.swapable
            List<SwapablePair> pairs = Engine.Instance.GetAllSwapablePairs(grid.activeRange);
            // Each swappable pair adds two entries, active cell then passive cell, each with the
            // column as Key and the row as Value.
            if (pairs != null)
            {
                for (int i = 0; i < pairs.Count; ++i)
                {
                    KeyValuePair<int, int> pair1 = new KeyValuePair<int, int>(pairs[i].activeCell.col, pairs[i].activeCell.row);
                    KeyValuePair<int, int> pair2 = new KeyValuePair<int, int>(pairs[i].passiveCell.col, pairs[i].passiveCell.row);
                    gridItem.swapable.Add(pair1);
                    gridItem.swapable.Add(pair2);
                }
            }
            _gridStateList.Add(gridItem);
        }
    }

    /// <summary>
    /// Exchange coordinates are stored relative to the last snapshot's active range, and successful
    /// swaps are also logged in absolute form for the record dictionary.
    /// </summary>
    public void TrackExchangeOperation(int r1, int c1, int r2, int c2, bool success)
    {
        if (!active)
        {
            return;
        }
        if (_bTracking)
        {
            OperationItem item = new OperationItem();
            item.OperType = (int)OperationType.Exchange;
            _roundId++;
            item.roundId = _roundId;
            // With _startRow 2, a swap at absolute row 5 is stored as row 3.
            item.r1 = r1 - _startRow;
            item.c1 = c1 - _startCol;
            item.r2 = r2 - _startRow;
            item.c2 = c2 - _startCol;
            item.success = success;
            long unixNow = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
            item.time = unixNow - _startTimeStamp;
            _operationList.Add(item);
            // Only successful swaps add to the exchange record, always as two entries, which the
            // pairwise read in GetJSONData depends on.
            if (success)
            {
                TrackExchangeRecord(_roundId, r1, c1);
                TrackExchangeRecord(_roundId, r2, c2);
            }
        }
    }

    /// <summary>
    /// Unlike exchanges, the prop's row and column are stored as given without the active-range
    /// offset, and r2 and c2 keep their defaults.
    /// </summary>
    public void TrackUsePropOperation(PropsType type, int row, int col)
    {
        if (!active)
        {
            return;
        }
        if (_bTracking)
        {
            OperationItem item = new OperationItem();
            item.OperType = (int)OperationType.UseProp;
            _roundId++;
            item.roundId = _roundId;
            item.propIdx = type;
            item.r1 = row;
            item.c1 = col;
            long unixNow = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
            item.time = unixNow - _startTimeStamp;
            _operationList.Add(item);
        }
    }

    /// <summary>
    /// Logs a shuffle as an operation with only its round id and time, and counts it for the upload
    /// summary.
    /// </summary>
    public void TrackShuffle()
    {
        if (!active)
        {
            return;
        }
        if (_bTracking)
        {
            OperationItem item = new OperationItem();
            item.OperType = (int)OperationType.Shuffle;
            _roundId++;
            item.roundId = _roundId;
            long unixNow = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
            item.time = unixNow - _startTimeStamp;
            _operationList.Add(item);
            _suffleNum++;
        }
    }

    /// <summary>
    /// Ends the session and sends the serialized track, the elapsed time and a summary string; the
    /// summary needs at least one snapshot.
    /// </summary>
    public void UploadGamePlayTrack(GameResult result = GameResult.Pass)
    {
        if (!active)
        {
            return;
        }
        if (_bTracking)
        {
            // Tracking is cleared before the empty check, so a session with no snapshots ends
            // without sending and a second call does nothing.
            _bTracking = false;
            if (_gridStateList.Count == 0)
            {
                return;
            }
            _result = result;
            MTJSONObject dict = GetJSONData(result);
            // The elapsed offset is divided by 1000 before it is sent.
            long endTime = QuabeRex.Utils.TimeUtil.GetTimeStamp(false) - _startTimeStamp;
            endTime = endTime/1000;
            // The summary uses the targets of the last snapshot, the latest counts recorded.
            GridStateItem endState = _gridStateList[_gridStateList.Count - 1];
            if (result == GameResult.Pass)
            {
                _target = "1";
            }
            else
            {
                _target = "0";
            }
            // A pass with targets 5 of 10 and 3 of 3 and two shuffles builds "1(5/10 , 3/3 ,
            // )(2)".
            _target += "(";
            for (int i = 0; i < endState.targets.Count; i++)
            {
                _target = _target + ((TargetItem)endState.targets[i]).numElim;
                _target += "/";
                _target = _target + ((TargetItem)endState.targets[i]).numReq;
				_target += " , ";
            }
			_target += ")";
			_target += "(";
			_target += _suffleNum.ToString();
			_target += ")";

			// Sends the event "playback" for the current level with four strings: the JSON tree,
			// the elapsed value, _version and the summary.
			Tracker.Instance.Track("playback", CurrentLevel, new string[]{ dict.ToString(), endTime.ToString(), _version.ToString(), _target });
        }
    }

    public void SaveGamePlayTrackToFile(GameResult result = GameResult.Pass)
    {
        if (!active)
        {
            return;
        }
    }

    /// <summary>
    /// Builds the root with sizes, result, group and seed, plus gridStateDict, operationDict and
    /// RecordDict; ParseJSONData reads back all but RecordDict.
    /// </summary>
    public MTJSONObject GetJSONData(GameResult result = GameResult.Pass)
    {
        MTJSONObject rootDict = MTJSONObject.CreateDict();

        rootDict.Add("row", _gridRangeRow);
        rootDict.Add("col", _gridRangeCol);
        rootDict.Add("r", (int)result);
        rootDict.Add("g", groudId);
        rootDict.Add("s", seedId);

        MTJSONObject gridStateDict = MTJSONObject.CreateDict();

        for (int i = 0; i < _gridStateList.Count; i++)
        {
            MTJSONObject itemDict = MTJSONObject.CreateDict();

            GridStateItem gridItem = _gridStateList[i];
            itemDict.Add("r", gridItem.roundId);
            itemDict.Add("t", gridItem.time);

            // Each ulong takes 8 bytes: the low 32 bits high byte first, then the high 32 bits low
            // byte first; 0x0000000200203001 becomes 00 20 30 01 02 00 00 00.
            ulong[] state = gridItem.State;
            byte[] byteData = new byte[state.Length * 8];
            for (int k = 0; k < state.Length; k++)
            {
                byteData[k * 8] = (byte)((state[k] >> 24) & 0xFF);
                byteData[k * 8 + 1] = (byte)((state[k] >> 16) & 0xFF);
                byteData[k * 8 + 2] = (byte)((state[k] >> 8) & 0xFF);
                byteData[k * 8 + 3] = (byte)(state[k] & 0xFF);
                byteData[k * 8 + 4] = (byte)((state[k] >> 32) & 0xFF);
                byteData[k * 8 + 5] = (byte)((state[k] >> 40) & 0xFF);
                byteData[k * 8 + 6] = (byte)((state[k] >> 48) & 0xFF);
                byteData[k * 8 + 7] = (byte)((state[k] >> 56) & 0xFF);
            }

            string dataString = Convert.ToBase64String(byteData);

            itemDict.Add("state", dataString);

            // Keys are numbered collect0, collect1 and so on, and the parser stops at the first
            // missing index, so numbering must stay contiguous.
            for (int j = 0; j < gridItem.collection.Count; j++)
            {
                CollectionItem col = (CollectionItem)gridItem.collection[j];
                MTJSONObject childDict = MTJSONObject.CreateDict();
                childDict.Add("r", col.row);
                childDict.Add("c", col.col);
                childDict.Add("rs", col.rowSpan);
                childDict.Add("cs", col.colSpan);
                childDict.Add("t", col.type);
                itemDict.Add("collect" + j, childDict);
            }
            for (int j = 0; j < gridItem.targets.Count; j++)
            {
                TargetItem tar = (TargetItem)gridItem.targets[j];
                MTJSONObject childDict = MTJSONObject.CreateDict();
                childDict.Add("t", (int)tar.type);
                childDict.Add("st", tar.subType);
                childDict.Add("c", (int)tar.color);
                childDict.Add("nr", tar.numReq);
                childDict.Add("ne", tar.numElim);
                itemDict.Add("ta" + j, childDict);
            }

            // Entries are read in pairs j and j+1 and flattened to four ints at j*2, giving 2 ints
            // per entry; two pairs (four entries) fill 8 ints as col,row repeated, and swNum holds
            // the entry count, not the pair count.
            int[] swapabledata = new int[gridItem.swapable.Count * 2];
            for (int j = 0; j < gridItem.swapable.Count; j += 2)
            {
                swapabledata[j * 2] = gridItem.swapable[j].Key;
                swapabledata[j * 2 + 1] = gridItem.swapable[j].Value;

                swapabledata[j * 2 + 2] = gridItem.swapable[j + 1].Key;
                swapabledata[j * 2 + 3] = gridItem.swapable[j + 1].Value;
            }
            itemDict.Add("swNum", gridItem.swapable.Count);
            itemDict.Add("swData", swapabledata);

            gridStateDict.Add("gridState" + i, itemDict);
        }

        MTJSONObject operationDict = MTJSONObject.CreateDict();
        // Every operation writes all fields, so kinds that do not set some of them carry their
        // default values.
        for (int i = 0; i < _operationList.Count; i++)
        {
            MTJSONObject childDict = MTJSONObject.CreateDict();

            OperationItem operationItem = _operationList[i];
            childDict.Add("OperType", operationItem.OperType);

            childDict.Add("r1", operationItem.r1);
            childDict.Add("c1", operationItem.c1);
            childDict.Add("r2", operationItem.r2);
            childDict.Add("c2", operationItem.c2);
            childDict.Add("success", operationItem.success);
            childDict.Add("r", operationItem.roundId);
            childDict.Add("p", (int)operationItem.propIdx);
            childDict.Add("t", operationItem.time);
            operationDict.Add("operation" + i, childDict);
        }

        rootDict.Add("gridStateDict", gridStateDict);
        rootDict.Add("operationDict", operationDict);

        MTJSONObject recordDict = MTJSONObject.CreateDict();
        recordDict.Add("rowSpan", _rowSpan);
        recordDict.Add("colSpan", _colSpan);
        MTJSONObject exchangeRecordList = MTJSONObject.CreateList();
        // Each successful exchange becomes [step, row1, col1, row2, col2], with step = i/2, so the
        // second exchange is step 1.
        for (var i = 0; i < _exchangeRecord.Count; i += 2)
        {
            MTJSONObject onceExchange = MTJSONObject.CreateList();
            var step = i/2;
            onceExchange.Add(step);
            onceExchange.Add(_exchangeRecord[i].x);
            onceExchange.Add(_exchangeRecord[i].y);
            onceExchange.Add(_exchangeRecord[i + 1].x);
            onceExchange.Add(_exchangeRecord[i + 1].y);
            exchangeRecordList.Add(onceExchange);
        }
        recordDict.Add("exchangeRecordList", exchangeRecordList);

        // Flattened row-major over the full range, each cell as [eliminate count, side-eliminate
        // count]; -1 marks cells that were not playable at start.
        MTJSONObject eliminateRecordList = MTJSONObject.CreateList();
        for (var i = 0; i < _rowSpan; ++i)
        {
            for (var j = 0; j < _colSpan; ++j)
            {
                MTJSONObject item = MTJSONObject.CreateList();
                item.Add(_eliminateRecord[i, j]);
                item.Add(_sideEliminateRecord[i, j]);
                eliminateRecordList.Add(item);
            }
        }
        recordDict.Add("eliminateRecordList", eliminateRecordList);
        rootDict.Add("RecordDict", recordDict);

        return rootDict;
    }

    /// <summary>
    /// Rebuilds the snapshot and operation lists from the first element's "snapshot" in
    /// _replayDataJObj, replacing any recorded data; it does nothing when no replay data is loaded.
    /// </summary>
    public void ParseJSONData()
    {
        if (_replayDataJObj == null)
        {
            return;
        }

        _gridStateList.Clear();
        _operationList.Clear();

        MTJSONObject snapshot = _replayDataJObj.Get(0).Get("snapshot");
        MTJSONObject rootDict = MTJSON.Deserialize(snapshot.ToString(), true);
        Debug.Log(snapshot.ToString());

        MTJSONObject gridStateDict = rootDict.Get("gridStateDict");
        _gridRangeRow = rootDict.Get("row").i;
        _gridRangeCol = rootDict.Get("col").i;
        _result = (GameResult)rootDict.Get("r").i;
        // "g" and "s" are read only when present; otherwise groudId and seedId keep their current
        // values.
        if (rootDict.Get("g") != null)
        {
            groudId = rootDict.Get("g").i;
        }
        if (rootDict.Get("s") != null)
        {
            seedId = rootDict.Get("s").i;
        }

        int i = 0;
        while (true)
        {
            MTJSONObject item = MTJSONObject.CreateDict();
            // Reads gridState0, gridState1 and so on until a key is missing, matching the
            // numbering GetJSONData writes.
            bool success = gridStateDict.dict.TryGetValue("gridState" + i, out item);
            if (!success)
            {
                break;
            }
            GridStateItem gridItem = new GridStateItem();
            gridItem.roundId = item.Get("r").i;
            gridItem.time = item.Get("t").i;

            byte[] byteData = Convert.FromBase64String(item.Get("state").ToString());
            // Reverses the packing in GetJSONData; the loop runs over the full State length, so
            // the decoded data needs 8 bytes per slot.
            for (int k = 0; k < gridItem.State.Length; k++)
            {
                gridItem.State[k] = ((ulong)byteData[k * 8] << 24)
                    | ((ulong)byteData[k * 8 + 1] << 16)
                    | ((ulong)byteData[k * 8 + 2] << 8)
                    | (ulong)byteData[k * 8 + 3]
                    | ((ulong)byteData[k * 8 + 4] << 32)
                    | ((ulong)byteData[k * 8 + 5] << 40)
                    | ((ulong)byteData[k * 8 + 6] << 48)
                    | ((ulong)byteData[k * 8 + 7] << 56);
            }

            int collectIdx = 0;
            while (true)
            {
                MTJSONObject childDict = MTJSONObject.CreateDict();
                bool success1 = item.dict.TryGetValue("collect" + collectIdx, out childDict);
                if (!success1)
                {
                    break;
                }
                CollectionItem col = new CollectionItem();
                col.row = childDict.Get("r").i;
                col.col = childDict.Get("c").i;
                col.rowSpan = childDict.Get("rs").i;
                col.colSpan = childDict.Get("cs").i;
                col.type = childDict.Get("t").i;
                gridItem.collection.Add(col);
                ++collectIdx;
            }
            int tarIdx = 0;
            while (true)
            {
                MTJSONObject childDict = MTJSONObject.CreateDict();
                bool success2 = item.dict.TryGetValue("ta" + tarIdx, out childDict);
                if (!success2)
                {
                    break;
                }
                TargetItem tar = new TargetItem();
                tar.type = (ItemType)childDict.Get("t").i;
                tar.subType = childDict.Get("st").i;
                tar.color = (ElementColor)childDict.Get("c").i;
                tar.numReq = childDict.Get("nr").i;
                tar.numElim = childDict.Get("ne").i;
                gridItem.targets.Add(tar);
                ++tarIdx;
            }

            // swapable data
            int swapnumber = item.Get("swNum").i;
            // swNum is the entry count; each entry reads two ints back into a (col, row) pair.
            if (swapnumber > 0)
            {
                List<MTJSONObject> swDatas = item.Get("swData").list;
                int[] swDatasI = new int[swapnumber * 2];
                for (int j = 0; j < swapnumber; ++j)
                {
                    swDatasI[j * 2] = swDatas[j * 2].i;
                    swDatasI[j * 2 + 1] = swDatas[j * 2 + 1].i;

                    gridItem.swapable.Add(new KeyValuePair<int, int>(swDatasI[j * 2], swDatasI[j * 2 + 1]));
                }
            }

            _gridStateList.Add(gridItem);

            ++i;
        }

        // Operations are read with the same contiguous-key rule as the snapshots.
        MTJSONObject operationDict = rootDict.Get("operationDict");

        int operationIdx = 0;
        while (true)
        {
            MTJSONObject item = MTJSONObject.CreateDict();
            bool success = operationDict.dict.TryGetValue("operation" + operationIdx, out item);
            if (!success)
            {
                break;
            }
            OperationItem operationItem = new OperationItem();
            operationItem.OperType = item.Get("OperType").i;
            operationItem.r1 = item.Get("r1").i;
            operationItem.r2 = item.Get("r2").i;
            operationItem.c1 = item.Get("c1").i;
            operationItem.c2 = item.Get("c2").i;
            operationItem.success = item.Get("success").b;
            operationItem.roundId = item.Get("r").i;
            operationItem.propIdx = (PropsType)item.Get("p").i;
            operationItem.time = item.Get("t").i;
            _operationList.Add(operationItem);
            ++operationIdx;
        }
    }

    /// <summary>
    /// Posts the uid to the list URL and stores the parsed reply in _replayListJObj, which stays
    /// null on timeout or error.
    /// </summary>
    public void GetReplayListFromServer(string uid)
    {
        _replayListJObj = null;
        WWWForm form = new WWWForm();
        form.AddField("uid", uid);
        form.AddField("app", "YOUR_APP_ID");

        WWW www = new WWW(_replayListUrl, form);

        long start = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
        // Blocks the calling thread while polling, and gives up once more than 5000 timestamp
        // units have passed.
        while (!www.isDone)
        {
            //request timeout
            if (QuabeRex.Utils.TimeUtil.GetTimeStamp(false) - start > 5000)
            {
                print("can not get replaylist: " + uid);
                return;
            }
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            print("Error RequestReplayList: " + www.error);
            return;
        }
        string replyListStr = www.text;
        _replayListJObj = MTJSON.Deserialize(replyListStr, true);
        Debug.Log(_replayListJObj.ToString());

    }

    /// <summary>
    /// Posts the uid and time to the snapshot URL, then parses the reply straight into the replay
    /// lists; on timeout or error _replayDataJObj stays null.
    /// </summary>
    public void GetReplayDataFromServer(string uid, int timeStamp)
    {
        _replayDataJObj = null;
        WWWForm form = new WWWForm();
        form.AddField("uid", uid);
        form.AddField("app", "YOUR_APP_ID");
        form.AddField("time", timeStamp);
        
        WWW www = new WWW(_replayDataUrl, form);

        long start = QuabeRex.Utils.TimeUtil.GetTimeStamp(false);
        while (!www.isDone)
        {
            //request timeout
            if (QuabeRex.Utils.TimeUtil.GetTimeStamp(false) - start > 5000)
            {
                print("can not get replay data: " + uid + " " + timeStamp);
                return;
            }
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            print("Error RequestReplayList: " + www.error);
            return;
        }

        string replyDataStr = www.text;

        _replayDataJObj = MTJSON.Deserialize(replyDataStr, true);



        ParseJSONData();
    }


    /// <summary>
    /// Time between a round and the one before it; with round 3 at 4000 and round 2 at 2500 it
    /// returns 1500, and rounds 1 and below return 0.
    /// </summary>
    public long GetRoundTime(int roundIndex)
    {
        if (roundIndex > 1)
        {
            return GetRoundTimeStamp(roundIndex) - GetRoundTimeStamp(roundIndex - 1);
        }
        return 0;
    }

    /// <summary>
    /// Snapshots are searched before operations, and a round id found in neither gives 0.
    /// </summary>
    public long GetRoundTimeStamp(int roundIndex)
    {
        for (int i = 0; i < _gridStateList.Count; i++)
        {
            if (_gridStateList[i].roundId == roundIndex)
            {
                return _gridStateList[i].time;
            }
        }

        for (int i = 0; i < _operationList.Count; i++)
        {
            if (_operationList[i].roundId == roundIndex)
            {
                return _operationList[i].time;
            }
        }
        return 0;
    }

    /// <summary>
    /// Appends one (row, col) entry; TrackExchangeOperation calls it twice per successful swap.
    /// </summary>
    public void TrackExchangeRecord(int round, int row, int col)
    {
        if (!active)
        {
            return;
        }
        _exchangeRecord.Add(new Vector2(row, col));
    }

    /// <summary>
    /// Indices outside the range are ignored; before the first StartTrackGamePlay _rowSpan is 0, so
    /// every call returns early.
    /// </summary>
    public void TrackEliminate(int row, int col)
    {
        if (!active)
        {
            return;
        }
        // No _bTracking check is made, so counts keep rising after an upload until the next
        // StartTrackGamePlay resets them.
        if (row < 0 || col < 0)
        {
            return;
        }
        if (row >= _rowSpan || col >= _colSpan)
        {
            return;
        }
        _eliminateRecord[row, col]++;
    }

    /// <summary>
    /// Same bounds rules as TrackEliminate, applied to the side-elimination counters written as
    /// each cell's second value.
    /// </summary>
    public void TrackSideEliminate(int row, int col)
    {
        if (!active)
        {
            return;
        }
        if (row < 0 || col < 0)
        {
            return;
        }
        if (row >= _rowSpan || col >= _colSpan)
        {
            return;
        }
        _sideEliminateRecord[row, col]++;
    }
}
