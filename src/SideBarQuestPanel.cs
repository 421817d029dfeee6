/*
 * Side-bar quest panel whose badge counts the showing quest items that are marked completed.
 */
using UnityEngine;

public class SideBarQuestPanel : SideBarPanel
{
	public override void Awake ()
	{
		base.Awake ();
	}
	public override SideBarStatus Status ()
	{
		return SideBarStatus.Quest;
	}

	/// <summary>
	/// Null slots are skipped, so an empty or all-null array gives zero.
	/// </summary>
	public override int NoticeCount()
	{
		QuestModel questModel = GameManager.Instance.User.Quest;
		int count = 0;
		for(int i=0; i<questModel.showingItems.Length; i++)
		{
			if(questModel.showingItems[i] != null 
				&& questModel.showingItems[i].completed)
			{
				count++;
			}
		}
		return count;
	}
}
