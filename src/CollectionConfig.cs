/*
 * A placed collectible's type, facing, cell and span, built from defaults, explicit values or a
 * JSON dict, and written back under the same keys. Direction is stored in JSON as an int and
 * converted through DirectionUtil. The static key helper gives the type and span key that
 * CollectRandomConfig counts by.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public class CollectionConfig {

    public CollectionType type;
    public Vector2 dir;
    public int row;
    public int col;
    public int rowSpan;
    public int colSpan;

    public CollectionConfig()
    {
        type = CollectionType.None;
        dir = Vector2.up;
        row = 0;
        col = 0;
        rowSpan = 0;
        colSpan = 0;
    }

    public CollectionConfig(CollectionType type, Vector2 curDir, int row, int col, int rowSpan, int colSpan)
    {
        this.type = type;
        this.dir = curDir;
        this.row = row;
        this.col = col;
        this.rowSpan = rowSpan;
        this.colSpan = colSpan;
    }

    /// <summary>
    /// A row or col of -1 means take it from the JSON; any other value overrides the JSON.
    /// </summary>
    public CollectionConfig(Dictionary<string, MTJSONObject> json, int row = -1, int col = -1) 
	{
        type = (CollectionType)json["type"].i;
		dir = DirectionUtil.intToV2(json["direction"].i);
		this.row = row == -1 ? json["row"].i : row;
		this.col = col == -1 ? json["col"].i : col;
		rowSpan = json["rowSpan"].i;
		colSpan = json["colSpan"].i;
	}

    public static string GetKeyByTypeAndSpan(CollectionConfig config)
    {
        return GetKeyByTypeAndSpan(config.type, config.rowSpan, config.colSpan);
    }

    /// <summary>
    /// Orders the spans larger first so both orientations share a key: type T with rowSpan 1 and
    /// colSpan 3 gives T_3_1.
    /// </summary>
    public static string GetKeyByTypeAndSpan(CollectionType type_, int rowSpan_, int colSpan_)
    {
        int max = Mathf.Max(rowSpan_, colSpan_);
        int min = Mathf.Min(rowSpan_, colSpan_);
        return type_.ToString() + "_" + max + "_" + min;
    }

	public MTJSONObject GetJsonData()
	{
		MTJSONObject jo = MTJSONObject.CreateDict();
		jo.Add("type", (int)type);
		jo.Add("direction", DirectionUtil.v2ToInt(dir));
		jo.Add("row", row);
		jo.Add("col", col);
		jo.Add("rowSpan", rowSpan);
		jo.Add("colSpan", colSpan);
		return jo;
	}
}
