/*
 * Holds one zone's id, name and first and last level, read from a JSON dict's id, name, start and
 * end keys.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

public class ZoneConfig
{
	public int id;
	public string name;
	public int startLevel;
	public int endLevel;

	public ZoneConfig()
	{

	}

	public ZoneConfig(Dictionary<string, MTJSONObject> jo)
	{
		this.id = (int)jo["id"].i;
		this.name = jo["name"].s;
		this.startLevel = (int)jo["start"].i;
		this.endLevel = (int)jo["end"].i;
	}

}
