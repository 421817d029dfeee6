/*
 * Describes one nozzle by grid row, column and direction vector, and converts it to and from a
 * JSON dictionary. In that dictionary the direction is stored as an int through DirectionUtil.
 */
using QuabeRex.Utils;
using UnityEngine;
using System.Collections.Generic;

public class OutBubbleNozzleConfig
{
	public int row;
	public int col;
	public Vector2 direction;
	
	
	
	/// <summary>
	/// Defaults to row and column -1 and a zero direction vector.
	/// </summary>
	public OutBubbleNozzleConfig() : this(-1, -1, Vector2.zero)
	{
		
	}
	
	public OutBubbleNozzleConfig(int row, int col, Vector2 direction)
	{
		this.row = row;
		this.col = col;
		this.direction = direction;
	}
	
	public OutBubbleNozzleConfig(int row, int col, int direction)
	{
		this.row = row;
		this.col = col;
		this.direction = DirectionUtil.intToV2(direction);
	}
	
	public OutBubbleNozzleConfig(Dictionary<string, MTJSONObject> json)
	{
		this.row = json["row"].i;
		this.col = json["col"].i;
		this.direction = DirectionUtil.intToV2(json["direction"].i);
	}
	
	public MTJSONObject GetJsonData()
	{
		MTJSONObject json = MTJSONObject.CreateDict();
		// bugfix of json.Add unity5, parameter is int will be long.
		json.Add("row", (int)this.row);
		json.Add("col", (int)this.col);
		// The direction is written in the int form that the JSON constructor turns back into a
		// vector with intToV2.
		json.Add("direction", DirectionUtil.v2ToInt(this.direction));
		return json;
	}
}
