/*
 * One count entry per collectible type and span, parsed from a key of the form
 * type_rowSpan_colSpan and its count.
 */
using QuabeRex.Utils;
using UnityEngine;

public class CollectRandomConfigUnit {
	
	public CollectionType type;
	public int rowSpan;
	public int colSpan;
	public int numInConf;

	public CollectRandomConfigUnit(CollectionType type, int rowSpan, int colSpan, int numInConf)
	{
		this.type = type;
		this.rowSpan = rowSpan;
		this.colSpan = colSpan;
		this.numInConf = numInConf;
	}

	public CollectRandomConfigUnit()
	{
		;
	}

	public void ParseConf(string key, int num)
	{
		// A key with fewer than three parts throws on the index below. Keys from CollectionConfig
		// list the larger span first, so rowSpan gets it.
		string[] keyList = key.Split('_');
		// type_rowSpan_colSpan
		
		type = DataUtil.ParseEnum<CollectionType>(keyList[0]);
		rowSpan = StringUtil.TryParseString(keyList[1], 0);
		colSpan = StringUtil.TryParseString(keyList[2], 0);
		numInConf = num;
	}
}
