/*
 * Holds an obstacle's type and hit points and converts them to and from a JSON dictionary. A
 * missing "hp" key reads as 1, while the parameterless constructor gives None and 0.
 */
using QuabeRex.Utils;
using System.Collections.Generic;

public class ObstacleConfig
{
	public ObstacleType type;
	public int hp;
	
	
	public ObstacleConfig() : this(ObstacleType.None, 0)
	{
		
	}
	
	public ObstacleConfig(ObstacleType type, int hp)
	{
		this.type = type;
		this.hp = hp;
	}
	
	public ObstacleConfig(Dictionary<string, MTJSONObject> json)
	{
		this.type = (ObstacleType)json["type"].i;
		if (json.ContainsKey("hp")) {
			this.hp = json["hp"].i;
		} else {
			this.hp = 1;
		}
	}
	
	public MTJSONObject GetJsonData()
	{
		MTJSONObject json = MTJSONObject.CreateDict();
		json.Add("type", (int)this.type);
		json.Add("hp", this.hp);
		return json;
	}
}
