/*
 * Builds the achievement side-bar list from the achievement config and the user's progress,
 * reusing pooled row objects and stacking them top to bottom. Awake seeds one pool per top-row
 * prefab and binds five model properties. A change to any of them only raises a flag, and the next
 * Update rebuilds the list once, so several changes in one frame cost a single rebuild.
 * UpdateItems hides every pooled row and fills rows for each unlocked achievement. It then lays
 * out claimable rows first, in-progress rows next, then a divider and the finished rows, and sizes
 * the holder to their total height. The number of claimable rows is the tab's notice count.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;
using UnityEngine.UI;

public class SideBarAchievementPanel : SideBarPanel
{

	/// <summary>
	/// Prefab for each top-row layout: index k serves achievements whose current tier has k+1
	/// actions. Each prefab becomes the first entry of its pool in topItems.
	/// </summary>
	public List<AchievementTopItem> topItemPerfabs = new List<AchievementTopItem> ();
	/// <summary>
	/// Pool of finished-achievement rows. Element 0 is the template cloned when more rows are
	/// needed, and clones are appended here.
	/// </summary>
	public List<AchievementFinishItem> finishItems = new List<AchievementFinishItem> ();
	public GameObject middleItem;
	public RectTransform itemHolder;

	/// <summary>
	/// One pool per entry of topItemPerfabs; pools grow on demand and are never shrunk.
	/// </summary>
	List<List<AchievementTopItem>> topItems = new List<List<AchievementTopItem>>();
	
	/// <summary>
	/// Rebuilt on each UpdateItems pass. Claimable rows and in-progress rows are kept apart so the
	/// claimable ones can be laid out first.
	/// </summary>
	List<GameObject> topAcceptItems = new List<GameObject>();
	List<GameObject> topProgressItems = new List<GameObject>();
	bool _hasAcceptItem;
	/// <summary>
	/// Set by the model-change callback and cleared at the start of UpdateItems, which moves the
	/// rebuild into Update.
	/// </summary>
	bool _update;
	
	public override void Awake ()
	{
		base.Awake ();
		for(int i=0; i<topItemPerfabs.Count; i++)
		{
			topItems.Add(new List<AchievementTopItem>());
			topItems[i].Add(topItemPerfabs[i]);
		}
		UpdateItems ();
		ModelBinder.BindProp (ModelPropKey.UserFriends.ToString (), OnUpdateItems);
		ModelBinder.BindProp (ModelPropKey.UserRecord.ToString (), OnUpdateItems);
		ModelBinder.BindProp (ModelPropKey.FacebookLoginLogout.ToString (), OnUpdateItems);
		ModelBinder.BindProp (ModelPropKey.UserAchievement.ToString (), OnUpdateItems);
		ModelBinder.BindProp (ModelPropKey.UserLevel.ToString (), OnUpdateItems);
	}
	
	public override SideBarStatus Status ()
	{
		return SideBarStatus.Achievement;
	}
	public override int NoticeCount()
	{
		return topAcceptItems.Count;
	}
	/// <summary>
	/// Unbinds the same five keys bound in Awake, so the callbacks do not outlive the panel.
	/// </summary>
	void OnDestroy()
	{
		ModelBinder.UnbindProp (ModelPropKey.UserFriends.ToString (), OnUpdateItems);
		ModelBinder.UnbindProp (ModelPropKey.UserRecord.ToString (), OnUpdateItems);
		ModelBinder.UnbindProp (ModelPropKey.FacebookLoginLogout.ToString (), OnUpdateItems);
		ModelBinder.UnbindProp (ModelPropKey.UserAchievement.ToString (), OnUpdateItems);
		ModelBinder.UnbindProp (ModelPropKey.UserLevel.ToString (), OnUpdateItems);
	}

	void Update()
	{
		if(_update)
		{
			UpdateItems();
		}
	}
	
	public void OnUpdateItems (object changeValue)
	{
		_update = true;
	}

	public void UpdateItems ()
	{
		_update = false;
		AchievementConfig Ac = AchievementConfig.Current;
		UserModel userModel = GameManager.Instance.User;
		// One cursor per pool, counting how many rows of that pool are in use during this pass.
		List<int> index = new List<int>();
		for(int i=0; i<topItems.Count; i++)
		{
			index.Add(0);
			for(int j=0; j<topItems[i].Count; j++)
			{
				topItems[i][j].gameObject.SetActive(false);
			}
		}
		int finishIndex = 0;
		for(int i=0; i<finishItems.Count; i++)
		{
			finishItems[i].gameObject.SetActive(false);
		}
		topAcceptItems.Clear ();
		topProgressItems.Clear ();
		for (int i = 0; i < Ac.orderKeys.Count; i++)
		{
			string key = Ac.orderKeys [i];
			int star = userModel.GetAchievementStar (key);
			AchievementConfigItem config = Ac.items [key];
			// Achievements unlocked above the player's highest level are not shown at all.
			if(config.unlockLevel > userModel.CurrMaxLevel)
			{
				continue;
			}
			// A star count below the tier count means a tier is still open, and star indexes it.
			// For example, with 3 tiers, star 1 shows tier 1, while star 3 falls through to the
			// finished branch.
			if(config.items.Count > star)
			{
				AchievementConfigItemBase configItemBase = config.items[star];
				AchievementTopItem achievementTopItem = null;
				// The pool is chosen by action count, so a tier with 2 actions uses pool 1. The
				// action count must lie between 1 and the number of prefabs.
				int block = configItemBase.actions.Count-1;
				if (index[block] < topItems[block].Count) 
				{
					achievementTopItem = topItems[block][index[block]];
				}
				else
				{
					// When the pool is used up, the pool's first row is cloned under itemHolder
					// (passing false keeps its local layout) and kept for later passes.
					achievementTopItem = Instantiate(topItems[block][0], Vector3.zero, Quaternion.identity) as AchievementTopItem;
					achievementTopItem.transform.SetParent(itemHolder, false);
					topItems[block].Add(achievementTopItem);
				}
				// A true result from SetView marks the row as claimable.
				if(achievementTopItem.SetView(config, star))
				{
					topAcceptItems.Add(achievementTopItem.gameObject);
				}
				else
				{
					topProgressItems.Add(achievementTopItem.gameObject);
				}
				achievementTopItem.gameObject.SetActive(true);
				index[block]++;
			}
			else
			{
				// Finished achievements are shown with their last tier.
				AchievementConfigItemBase configItemBase = config.items[config.items.Count-1];
				AchievementFinishItem finishItem = null;
				if (finishIndex < finishItems.Count) 
				{
					finishItem = finishItems[finishIndex];
				}
				else
				{
					finishItem = Instantiate(finishItems[0], Vector3.zero, Quaternion.identity) as AchievementFinishItem;
					finishItem.transform.SetParent(itemHolder, false);
					finishItems.Add(finishItem);
				}
				finishItem.SetView(configItemBase);
				finishItem.gameObject.SetActive(true);
				finishIndex++;
			}
		}
		// lastYMax is the anchored y for the next row, moving down by each row's height; height
		// accumulates the total.
		float height = 0;
		float lastYMax = 0;
		for(int i=0; i<topAcceptItems.Count; i++)
		{
			AddItem(topAcceptItems[i].GetComponent<RectTransform>(), ref height, ref lastYMax);
		}
		for(int i=0; i<topProgressItems.Count; i++)
		{
			AddItem(topProgressItems[i].GetComponent<RectTransform>(), ref height, ref lastYMax);
		}
		// The divider shows only when at least one finished row exists.
		if(finishIndex > 0)
		{
			middleItem.SetActive(true);
			AddItem(middleItem.GetComponent<RectTransform>(), ref height, ref lastYMax);
		}
		else
		{
			middleItem.SetActive(false);
		}
		for(int i=0; i<finishIndex; i++)
		{
			AddItem(finishItems[i].GetComponent<RectTransform>(), ref height, ref lastYMax);
		}
		Vector2 holderSize = itemHolder.sizeDelta;
		holderSize.y = height;
		itemHolder.sizeDelta = holderSize;
		_hasAcceptItem = topAcceptItems.Count > 0;
	}

	/// <summary>
	/// Sets the row's anchored y to lastYMax, then lowers lastYMax by the row's height and adds
	/// that height to the total. For example, rows of 100 and 80 land at y 0 and -100, leaving
	/// lastYMax at -180 and height at 180. A null RectTransform is skipped.
	/// </summary>
	void AddItem(RectTransform rectTransform, ref float height, ref float lastYMax)
	{
		if(rectTransform != null)
		{
			Vector2 topPos = rectTransform.anchoredPosition;
			float thisHeight = rectTransform.sizeDelta.y;
			topPos.y = lastYMax;
			rectTransform.anchoredPosition = topPos;
			lastYMax = lastYMax - thisHeight;
			height = height + thisHeight;
		}
	}
}
