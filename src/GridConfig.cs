/*
 * Describes one rectangular grid of a level: its placement and size, per-cell configs, borders,
 * collections, bubble nozzles and camera targets. The dictionary constructor reads a JSON tree. It
 * derives nozzles, extra collections and camera targets from the cells as it walks them in
 * row-major order. GetJsonData writes the tree back in the same flat layout. ChangeSize rebuilds
 * the cell grid to new dimensions through GetCell, which supplies a fresh CellConfig wherever no
 * stored cell exists.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class GridConfig
{
    public int id;

    public int startRow;

    public int startCol;

    public int rowSpan;

    public int colSpan;

    public List<CollectionConfig> collections;

    public List<OutBubbleNozzleConfig> outBubbleNozzles;

    public int maxActiveBubbleNum;

    public int maxActiveFlyMobNum;

    public int maxRandomBearBiscuitNum;

    public int cameraRowCount;

    public int cameraColCount;

    public int maxHoneyNum;

    public string cameraMoveSequenceLevelBegin = string.Empty;

    public CameraTrackType cameraTrackType;

    public int backLines;

    public List<List<CellConfig>> cells;

	/// <summary>
	/// Border configs keyed first by row, then by column; the JSON stores both keys as strings.
	/// </summary>
	public Dictionary<int, Dictionary<int, BorderConfig>> borders;

	/// <summary>
	/// Camera target points keyed by each cell's positive cameraTarget value.
	/// </summary>
	public Dictionary<int, GridCameraPointConfig> gridTargets;

    /// <summary>
    /// Camera counts start at 0 here, while the JSON constructor uses 9 for absent keys.
    /// GetJsonData leaves out 0, so a grid built here reloads with 9.
    /// </summary>
    public GridConfig()
    {
        id = 0;
        startRow = 0;
        startCol = 0;
        rowSpan = 0;
        colSpan = 0;
        collections = new List<CollectionConfig>();
        outBubbleNozzles = new List<OutBubbleNozzleConfig>();
        maxActiveBubbleNum = 0;
        maxActiveFlyMobNum = 0;
        cameraRowCount = 0;
        cameraColCount = 0;
        maxHoneyNum = 0;
        cameraMoveSequenceLevelBegin = string.Empty;
        cameraTrackType = CameraTrackType.None;
        backLines = 0;
        cells = new List<List<CellConfig>>();
		borders = new Dictionary<int, Dictionary<int, BorderConfig>>();
		gridTargets = new Dictionary<int, GridCameraPointConfig>();
    }

    public GridConfig(Dictionary<string, MTJSONObject> json)
    {
        // These keys and cells are required: the dictionary indexer throws KeyNotFoundException
        // when one is missing. The settings below fall back to defaults instead.
        id = json["id"].i;
        startRow = json["startRow"].i;
        startCol = json["startCol"].i;
        rowSpan = json["rowSpan"].i;
        colSpan = json["colSpan"].i;
		gridTargets = new Dictionary<int, GridCameraPointConfig>();

        // Runs before the cell loop, which appends collections embedded in cells to the list made
        // here.
        ParseCollection(json);
        outBubbleNozzles = new List<OutBubbleNozzleConfig>();
        if (json.ContainsKey("maxActiveBubbleNum"))
        {
            maxActiveBubbleNum = json["maxActiveBubbleNum"].i;
        }

        if (json.ContainsKey("maxActiveFlyMobNum"))
        {
            maxActiveFlyMobNum = json["maxActiveFlyMobNum"].i;
        }

        if (json.ContainsKey("maxRandomBearBiscuitNum"))
        {
            maxRandomBearBiscuitNum = json["maxRandomBearBiscuitNum"].i;
        }

        if (json.ContainsKey("cameraRowCount"))
        {
            cameraRowCount = json["cameraRowCount"].i;
        }
        else
        {
            // 9 is the value GetJsonData leaves out, so an absent key and 9 read the same.
            cameraRowCount = 9;
        }

        if (json.ContainsKey("cameraColCount"))
        {
            cameraColCount = json["cameraColCount"].i;
        }
        else
        {
            cameraColCount = 9;
        }

        if (json.ContainsKey("maxHoneyNum"))
        {
            maxHoneyNum = json["maxHoneyNum"].i;
        }

        if (json.ContainsKey("cameraMoveSequenceLevelBegin"))
        {
            cameraMoveSequenceLevelBegin = json["cameraMoveSequenceLevelBegin"].s;
        }

        if (json.ContainsKey("cameraTrackType"))
        {
            cameraTrackType = (CameraTrackType)json["cameraTrackType"].i;
        }

        if (json.ContainsKey("backLines"))
        {
            backLines = json["backLines"].i;
        }

        borders = new Dictionary<int, Dictionary<int, BorderConfig>>();
		if (json.ContainsKey("borders"))
		{
			foreach (var rowPair in json["borders"].dict)
			{
				// Row and column keys are strings in JSON and are converted to ints; a non-numeric
				// key makes Convert.ToInt32 throw FormatException.
				int row = Convert.ToInt32(rowPair.Key);
				borders.Add(row, new Dictionary<int, BorderConfig>());
				
				foreach (var colPair in rowPair.Value.dict)
				{
					var border = new BorderConfig();
					border.Deserialize(colPair.Value);
					borders[row].Add(Convert.ToInt32(colPair.Key), border);
				}
			}
		}

        // Cells are a flat row-major list of rowSpan × colSpan entries. With colSpan 5, row 2
        // column 3 is at index 2*5+3 = 13. A shorter list makes the indexer throw.
        List<MTJSONObject> cellsJson = json["cells"].list;
        cells = new List<List<CellConfig>>(this.rowSpan);
        for (int i = 0; i < this.rowSpan; i++)
        {
            List<CellConfig> rows = new List<CellConfig>(this.colSpan);
            for (int j = 0; j < this.colSpan; j++)
            {
                MTJSONObject cell = cellsJson[i * this.colSpan + j];
                // Null entries keep their slot as a null cell so later indexes stay aligned.
                if (cell == null || cell.isNull)
                {
                    rows.Add(null);
                    continue;
                }

                MTJSONObject collect = cell["collection"];
                if (collect != null)
                {
                    // Collections stored inside a cell get that cell's row and column, unlike
                    // top-level ones, which get -1.
                    CollectionConfig collectionConf = new CollectionConfig(collect.dict, i, j);
                    collections.Add(collectionConf);
                }

                CellConfig cellConf = new CellConfig(cell.dict);
                rows.Add(cellConf);

                // A nozzle on a cell produces an out-bubble nozzle on the neighbouring cell its
                // position points to.
                if (cellConf.nozzle.notNull)
                {
                    
                    AddOutBubbleNozzle(i, j, cellConf.nozzle.position);
                }

				if(cellConf.cameraTarget>0)
				{
					// The first cell in row-major order with a given id keeps it; later duplicates
					// are logged and skipped.
					if(gridTargets.ContainsKey(cellConf.cameraTarget))
					{
						Debug.LogError("there is more than one cell have the same IdForCamera value:"+cellConf.cameraTarget);
					}
					else
						gridTargets.Add(cellConf.cameraTarget,new GridCameraPointConfig(i,j,cellConf.cameraTargetOffset,GridCameraPointConfig.PointType.Turn));
				}
            }

            cells.Add(rows);
        }
    }

    /// <summary>
    /// Replaces the collections list either way, so any earlier entries are dropped. Top-level
    /// entries carry row and column -1.
    /// </summary>
    public void ParseCollection(Dictionary<string, MTJSONObject> json)
    {
        if (json.ContainsKey("collections"))
        {
            List<MTJSONObject> colls = json["collections"].list;
            collections = new List<CollectionConfig>(colls.Count);
            for (int i = 0; i < colls.Count; i++)
            {
                CollectionConfig collectionConf = new CollectionConfig(colls[i].dict, -1, -1);
                collections.Add(collectionConf);
            }

        }
        else
        {
            collections = new List<CollectionConfig>();
        }

    }

    private void AddOutBubbleNozzle(int row, int col, int position)
    {
        // Up adds 1 to the row, Down subtracts 1, and Left and Right shift the column; any other
        // direction leaves the coordinates unchanged. A nozzle at (4, 2) pointing Left yields (4,
        // 1).
        Direction dir = DirectionUtil.intToDir(position);

        switch (dir)
        {
            case Direction.Up:
                row = row + 1;
                break;

            case Direction.Down:
                row = row - 1;
                break;

            case Direction.Left:
                col = col - 1;
                break;

            case Direction.Right:
                col = col + 1;
                break;
        }

        // The out-bubble nozzle gets the negated vector of the cell nozzle's position.
        Vector2 q =  -DirectionUtil.intToV2(position);
        OutBubbleNozzleConfig outNozzleConf = new OutBubbleNozzleConfig(row, col, q);
        outBubbleNozzles.Add(outNozzleConf);
    }

    public void ChangeSize(int rows, int cols)
    {
        // Collections whose cell falls outside the new bounds are removed only when a dimension
        // shrinks. Top-level ones with row and column -1 always pass the check and stay.
        if (rows < this.rowSpan || cols < this.colSpan)
        {
            for (int i = this.collections.Count - 1; i >= 0; i--)
            {
                CollectionConfig coll = this.collections[i];
                if (coll.row >= rows || coll.col >= cols)
                {
                    this.collections.Remove(coll);
                }
            }
        }

        // Cells inside both old and new bounds keep their objects, and new or null slots get fresh
        // CellConfig instances from GetCell. Shrinking 3×3 to 2×4 keeps rows 0–1 and columns 0–2
        // and creates column 3.
        List<List<CellConfig>> cs = new List<List<CellConfig>>();
        for (int i = 0; i < rows; i++)
        {
            List<CellConfig> row = new List<CellConfig>(cols);
            for (int j = 0; j < cols; j++)
            {
                CellConfig cell = this.GetCell(i, j);
                row.Add(cell);
            }

            cs.Add(row);
        }

        this.cells = cs;
        this.rowSpan = rows;
        this.colSpan = cols;
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject jsonData = MTJSONObject.CreateDict();
        jsonData.Add("id", (int)this.id);
        jsonData.Add("startRow", (int)this.startRow);
        jsonData.Add("startCol", (int)this.startCol);
        jsonData.Add("rowSpan", (int)this.rowSpan);
        jsonData.Add("colSpan", (int)this.colSpan);

        // Optional settings are written only when they differ from what the constructor assumes
        // for an absent key.
        if (this.maxActiveBubbleNum > 0)
        {
            jsonData.Add("maxActiveBubbleNum", (int)this.maxActiveBubbleNum);
        }

        if (!string.IsNullOrEmpty(this.cameraMoveSequenceLevelBegin))
        {
            jsonData.Add("cameraMoveSequenceLevelBegin", this.cameraMoveSequenceLevelBegin);
        }

        if (this.cameraTrackType != CameraTrackType.None)
        {
            jsonData.Add("cameraTrackType", (int)this.cameraTrackType);
        }

        if (this.backLines > 0)
        {
            jsonData.Add("backLines", (int)this.backLines);
        }

        if (this.maxActiveFlyMobNum > 0)
        {
            jsonData.Add("maxActiveFlyMobNum", (int)this.maxActiveFlyMobNum);
        }

        if (this.maxRandomBearBiscuitNum > 0)
        {
            jsonData.Add("maxRandomBearBiscuitNum", (int)this.maxRandomBearBiscuitNum);
        }

        // 9 is skipped because the constructor restores it for an absent key.
        if (this.cameraRowCount > 0 && this.cameraRowCount != 9)
        {
            jsonData.Add("cameraRowCount", (int)this.cameraRowCount);
        }

        if (this.cameraColCount > 0 && this.cameraColCount != 9)
        {
            jsonData.Add("cameraColCount", (int)this.cameraColCount);
        }

        if (this.maxHoneyNum > 0)
        {
            jsonData.Add("maxHoneyNum", (int)this.maxHoneyNum);
        }

        var listColls = MTJSONObject.CreateList();
        jsonData.Add("collections", listColls);
        for (int i = 0; i < this.collections.Count; i++)
        {
            listColls.Add(this.collections[i].GetJsonData());
        }

        var items = MTJSONObject.CreateList();
        // An empty items list is always written.
        jsonData.Add("items", items);

        if (this.borders.Count > 0)
        {
            jsonData.Add("borders", MTJSONObject.CreateDict());
            foreach (var rowPair in this.borders)
            {
                // Rows with no entries and null column entries are skipped. The borders dictionary
                // itself is still written when only empty rows exist.
                if (rowPair.Value.Count <= 0)
                {
                    continue;
                }

                string rowKey = rowPair.Key.ToString();
                jsonData["borders"].Add(rowKey, MTJSONObject.CreateDict());
                foreach (var colPair in rowPair.Value)
                {
                    if (colPair.Value == null)
                    {
                        continue;
                    }

                    MTJSONObject colData = MTJSONObject.CreateDict();
                    colPair.Value.Serialize(colData);

                    jsonData["borders"][rowKey].Add(colPair.Key.ToString(), colData);
                }
            }
        }

        var cellsJson = MTJSONObject.CreateList();
        jsonData.Add("cells", cellsJson);

        // Writes cells back in the row-major order the constructor reads with i * colSpan + j,
        // adding null for empty slots. This assumes cells holds rowSpan rows of colSpan entries.
        for (int i = 0; i < this.rowSpan; i++)
        {

            for (int j = 0; j < this.colSpan; j++)
            {
                if (this.cells[i][j] != null)
                {
                    cellsJson.Add(this.cells[i][j].GetJsonData());
                }
                else
                {
                    cellsJson.Add(null);
                }

            }
        }

        return jsonData;
    }


	/// <summary>
	/// Only upper bounds are checked. Outside them, or for a null slot, a new unstored CellConfig
	/// is returned, so the result is never null.
	/// </summary>
	public CellConfig GetCell(int row, int col)
	{
		CellConfig cell = null;
		if (row < this.rowSpan && col < this.colSpan)
			cell = this.cells[row][col];

        if (cell == null)
            cell = new CellConfig();

		return cell;
	}
}
