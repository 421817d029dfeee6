/*
 * Holds a border's hit points and steady flag, read from and written to a JSON object under the
 * keys isSteady and hp.
 */
using QuabeRex.Utils;
using UnityEngine;

[System.Serializable]
public class BorderConfig
{
	// 这个默认数值很重要，千万不能改
	public int hp = 0;
	// 是否固定
	public bool isSteady = true; 

	public BorderConfig() { }

	public void Deserialize(MTJSONObject json)
	{
		/**
		 * [
				{"isSteady":true},
				{"hp":100},
			]
		 */
		isSteady = json.GetBool("isSteady", true);
		// A missing hp key gives 0, the field's default.
		hp = json.GetInt("hp", 0);
	}

	public void Serialize(MTJSONObject json)
	{
		json.Set("isSteady", isSteady);
		json.Set("hp", hp);
	}
}
