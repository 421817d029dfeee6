/*
 * Serializable data shapes for achievements: a rule (AchievementConfigItem) holds ordered stages
 * (AchievementConfigItemBase), each with display texts, one award and a list of actions to meet,
 * and each action is read from a JSON object by AchievementActionItem.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

[System.Serializable]
public class AchievementActionItem
{
	public ActionType type;
	public int subType;
	public int num;

	public AchievementActionItem(MTJSONObject json)
	{
		type = (ActionType)json["type"].i;
		subType = json["subType"].i;
		num = json["num"].i;
	}	
}

[System.Serializable]
public class AchievementConfigItemBase
{
	public string itemTitle;
	public string itemDes;
	public string itemIcon;
	public string awardImage;
	public string awardDes;
	public SystemAwardItem award;
	public List<AchievementActionItem> actions = new List<AchievementActionItem>();
}

[System.Serializable]
public class AchievementConfigItem
{
	public string key;
	public int unlockLevel;
	public List<AchievementConfigItemBase> items = new List<AchievementConfigItemBase>();
}
