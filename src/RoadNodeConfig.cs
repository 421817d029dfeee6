/*
 * Holds one road node's settings: node type, next cell, entry and exit sides, camera target, force
 * flags and teleport ids. It can be built from a JSON dictionary in which every key except
 * nodeType is optional. GetJsonData writes it back and emits the optional flag and teleport keys
 * only when they are set.
 */
using QuabeRex.Utils;
using UnityEngine;
using System.Collections.Generic;

public class RoadNodeConfig
{
	public int teleInId;
	public int teleOutId;
	public readonly int nextCellRow;
	public readonly int nextCellCol;
	public readonly RoadNodeModel.NextRoadNodeDirection entrySide;
	public readonly RoadNodeModel.NextRoadNodeDirection exitSide;
	public readonly int cameraTarget;
	public readonly RoadNodeModel.RoadNodeType roadNodeType;
	public readonly int cameraMoveTargetId;
	
	public bool forceEntry;
	public bool forceExit;
	
	
	/// <summary>
	/// Only the teleport ids get -1 here; all other fields keep their default values.
	/// </summary>
	public RoadNodeConfig()
	{
		teleInId = -1;
		teleOutId = -1;
	}
	
	/// <summary>
	/// Here the teleport ids stay 0 rather than -1, and entrySide keeps its default value.
	/// </summary>
	public RoadNodeConfig(int nextCellRow, int nextCellCol, RoadNodeModel.NextRoadNodeDirection direction, RoadNodeModel.RoadNodeType roadNodeType)
	{
		this.nextCellRow = nextCellRow;
		this.nextCellCol = nextCellCol;
		this.exitSide = direction;
		this.roadNodeType = roadNodeType;
	}
	
	public RoadNodeConfig(Dictionary<string, MTJSONObject> json)
	{
		// nodeType is required; a missing key throws from the indexer.
		roadNodeType = (RoadNodeModel.RoadNodeType)json["nodeType"].i;
		
		if (json.ContainsKey("nextCellRow")) {
			nextCellRow = json["nextCellRow"].i;
		} else {
			nextCellRow = -1;
		}
		
		if (json.ContainsKey("nextCellCol")) {
			nextCellCol = json["nextCellCol"].i;
		} else {
			nextCellCol = -1;
		}
		
		if (json.ContainsKey("entrySide")) {
			entrySide = (RoadNodeModel.NextRoadNodeDirection)json["entrySide"].i;
		} else {
			entrySide = RoadNodeModel.NextRoadNodeDirection.None;
		}
		
		if (json.ContainsKey("exitSide")) {
			exitSide = (RoadNodeModel.NextRoadNodeDirection)json["exitSide"].i;
		} else {
			exitSide = RoadNodeModel.NextRoadNodeDirection.None;
		}
		
		if (json.ContainsKey("cameraTarget")) {
			cameraTarget = json["cameraTarget"].i;
		} else {
			cameraTarget = 0;
		}
		
		// 强制入路口节点的时候会发生的操作都不会发生
		if (json.ContainsKey("forceEntry")) {
			forceEntry = json["forceEntry"].b;
		} else {
			forceEntry = false;
		}
		
		// 强制出路口节点的时候会发生的操作都不会发生
		if (json.ContainsKey("forceExit")) {
			forceExit = json["forceExit"].b;
		} else {
			forceExit = false;
		}
		
		if (json.ContainsKey("teleInId")) {
			teleInId = json["teleInId"].i;
		} else {
			teleInId = -1;
		}
		
		if (json.ContainsKey("teleOutId")) {
			teleOutId = json["teleOutId"].i;
		} else {
			teleOutId = -1;
		}
	}
	
	public MTJSONObject GetJsonData()
	{
		MTJSONObject json = MTJSONObject.CreateDict();
		json.Add("nextCellRow", this.nextCellRow);
		json.Add("nextCellCol", this.nextCellCol);
		json.Add("exitSide", (int)this.exitSide);
		json.Add("entrySide", (int)this.entrySide);
		json.Add("cameraTarget", this.cameraTarget);
		json.Add("nodeType", (int)roadNodeType);
		// Force flags are written only when true, and teleport ids only when above 0. A saved node
		// without them therefore reads back as false and -1, and an id of 0 also comes back as -1.
		if (forceEntry) {
			json.Add("forceEntry", forceEntry);
		}
		if (forceExit) {
			json.Add("forceExit", forceExit);
		}
		if (teleInId > 0) {
			json.Add("teleInId", teleInId);
		}
		if (teleOutId > 0) {
			json.Add("teleOutId", teleOutId);
		}
		return json;
	}
}
