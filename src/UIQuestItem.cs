/*
 * Drives one cell of the quest list. With a model, the cell shows the quest title, up to three
 * progress targets, the reward slots and the skip and claim buttons; with a null model, it shows a
 * clock panel whose remaining-time text comes from RefreshClock. Init must run first: it caches
 * the RectTransforms and wires the buttons that Refresh and the actions rely on. Refresh(model)
 * then fills the cell, and InitTargets stacks the targets and works out the height that Refresh
 * applies. Claiming or skipping runs an action sequence on the root child that slides it out,
 * hands the cell to the owning UIQuest and slides it back. The owner restacks cells through
 * GetHeight and MoveBaseNewPosY.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using QuabeRex;
using QuabeRex.Actions;

public class UIQuestItem : MonoBehaviour
{
	/// <summary>
	/// Fixed part of an active cell below the targets area; the cell height is the stacked target
	/// height plus this value.
	/// </summary>
	public const int MIN_HEIGHT = 446;
	/// <summary>
	/// First child of the cell; the claim and skip sequences slide this sideways and return it to
	/// initX.
	/// </summary>
	private RectTransform root;

	// 有任务
	public GameObject item;
	// 无任务
	public GameObject clock;
	// 剩余时间
	public Text remainderTimeText;

	public GameObject isNew;

	[HideInInspector]
	public RectTransform trans;

	public QuestModel.QuestItemData model;

	public Transform flyTarget;
	public Text title;
	public RectTransform targetParent;
	public RectTransform target1;
	public RectTransform target2;
	public RectTransform target3;
	public Button skip;
	public GameObject skipColor;
	public GameObject skipGray;
	public Button getReward;
	public GameObject rewardColor;
	public GameObject rewardGray;
    public Button buttonCheat;

	public float targetGap = 20f;

	private float initX;

	// store target height when move the target to newly calculated position
	private float targetsParentTargetHeight;
	public float slideOffsetX = 200f;
	private UIQuest uiQuest;
	public RewardRef[] rewardsUI;

	/// <summary>
	/// Opening the cell clears the model's new flag. In cheat mode, the extra button forces the
	/// quest to completed and redraws it.
	/// </summary>
	void Start()
	{
		if (model != null)
		{
			model.isNew = false;
		}

        buttonCheat.gameObject.SetActive(false);
        if (GameManager.Instance.IsCheat) {
            buttonCheat.gameObject.SetActive(GameManager.Instance.IsCheat);
            buttonCheat.onClick.AddListener(()=>{
                model.completed = true;
                Refresh(model);
            });
        }
	}

	public void SetButtonState(Button button, bool interactable, GameObject colorImage, GameObject grayImage)
	{
		button.interactable = interactable;
		if (interactable)
		{
			colorImage.SetActive(true);
			grayImage.SetActive(false);
		}
		else
		{
			colorImage.SetActive(false);
			grayImage.SetActive(true);
		}
	}

	/// <summary>
	/// A completed quest can never be skipped, whatever the caller asks.
	/// </summary>
	public void SetSkipInteractableState(bool interactable)
	{
		if (model != null && model.completed)
		{
			interactable = false;
		}
		SetButtonState(skip, interactable, skipColor, skipGray);
	}

	/// <summary>
	/// Enabling the claim button always disables skip. Disabling it leaves skip as it was.
	/// </summary>
	public void SetRewardInteractableState(bool interactable)
	{
		if (interactable)
		{
			SetSkipInteractableState(false);
		}
		SetButtonState(getReward, interactable, rewardColor, rewardGray);
	}

	/// <summary>
	/// Must be called before Refresh, because Refresh and the button handlers use root, trans and
	/// uiQuest, which are set here.
	/// </summary>
	public void Init(UIQuest quest)
	{
		uiQuest = quest;
		trans = GetComponent<RectTransform>();
		root = trans.GetChild(0) as RectTransform;
		initX = root.anchoredPosition.x;
		skip.onClick.AddListener(Skip);
		getReward.onClick.AddListener(GetReward);
	}

	public void Refresh(QuestModel.QuestItemData model, bool fixedTargetHeight = false)
	{
		this.model = model;
		// A full refresh cancels any running slide or resize and snaps the root back to its
		// starting x before the layout is rebuilt.
		if (!fixedTargetHeight)
		{
			root.gameObject.StopAllActions();
			root.anchoredPosition = new Vector2(initX, root.anchoredPosition.y);
			targetParent.gameObject.StopAllActions();
		}
		if (model != null)
		{
			isNew.SetActive(model.isNew);
			item.SetActive(true);
			clock.SetActive(false);
			// An unfinished quest gets a disabled claim button, and its skip button keeps its
			// current state.
			SetRewardInteractableState(model.completed);
			title.text = LangConfig.Current.GetLangByKey(model.config.questTitle);
			InitReward(model.config);
			InitTargets(model);
			// InitTargets has just filled targetsParentTargetHeight. For example, targets of 100
			// and 80 with a gap of 20 give 200, so the cell becomes 200 + 446 = 646.
			if (!fixedTargetHeight)
			{
				targetParent.sizeDelta = new Vector2(targetParent.sizeDelta.x, targetsParentTargetHeight);
				// The stored height is cleared once applied, so a later call starts from a fresh
				// InitTargets result.
				targetsParentTargetHeight = 0f;
				trans.sizeDelta = new Vector2(trans.sizeDelta.x, targetParent.rect.height + MIN_HEIGHT);
				item.GetComponent<RectTransform>().sizeDelta = trans.sizeDelta;
			}
			else if (Mathf.Abs(targetsParentTargetHeight - targetParent.sizeDelta.y) > 1f) {
				var itemRetTran = item.GetComponent<RectTransform>();
				targetParent.gameObject.RunAction(
					new MTEaseInOut(new MTUISizeChangeTo(0.7f, new Vector2(targetParent.sizeDelta.x, targetsParentTargetHeight)))
				);
				item.RunAction(
					new MTEaseInOut(new MTUISizeChangeTo(0.7f, new Vector2(itemRetTran.sizeDelta.x, targetsParentTargetHeight + MIN_HEIGHT)))
				);
				// The cell's own size jumps to the final height at once, so GetHeight reports the
				// end value while the visuals are still animating.
				trans.sizeDelta = new Vector2(trans.sizeDelta.x, targetsParentTargetHeight + MIN_HEIGHT);
			}
		}
		else
		{
			title.text = LangConfig.Current.GetLangByKey("quest.NewQuest");
			item.SetActive(false);
			clock.SetActive(true);
			if (!fixedTargetHeight)
			{
				trans.sizeDelta = clock.GetComponent<RectTransform>().sizeDelta;
			}
			else
			{
				trans.sizeDelta = clock.GetComponent<RectTransform>().sizeDelta;
			}
		}
	}

	public void RefreshClock(string text) {
		// The text is only written while the clock panel is active.
		if (clock.gameObject.activeSelf) {
			remainderTimeText.text = text;
		}
	}

	/// <summary>
	/// Recomputes targetsParentTargetHeight. Each visible target is placed its predecessor's height
	/// plus targetGap below that predecessor. Init runs only for targets that exist.
	/// </summary>
	private void InitTargets(QuestModel.QuestItemData model)
	{
		targetsParentTargetHeight = 0f;
		targetsParentTargetHeight += target1.rect.height;
		target2.gameObject.SetActive(!(model.target2 == null));
		if (model.target2 != null)
		{
			// For example, target1 at y -10 with height 100 and a gap of 20 puts target2 at y
			// -130.
			target2.anchoredPosition = new Vector2(target2.anchoredPosition.x, target1.anchoredPosition.y - target1.rect.height - targetGap);
			target2.gameObject.SetActive(true);
			targetsParentTargetHeight += targetGap + target2.rect.height;
		}
		target3.gameObject.SetActive(!(model.target3 == null));
		if (model.target3 != null)
		{
			target3.anchoredPosition = new Vector2(target3.anchoredPosition.x, target2.anchoredPosition.y - target2.rect.height - targetGap);
			target3.gameObject.SetActive(true);
			targetsParentTargetHeight += targetGap + target3.rect.height;
		}
		if (model.target1 != null)
		{
			target1.GetComponent<UIQuestTarget>().Init(model.target1, uiQuest.targetSprites, model.completed);
		}
		if (model.target2 != null)
		{
			target2.GetComponent<UIQuestTarget>().Init(model.target2, uiQuest.targetSprites, model.completed);
		}
		if (model.target3 != null)
		{
			target3.GetComponent<UIQuestTarget>().Init(model.target3, uiQuest.targetSprites, model.completed);
		}
	}

	/// <summary>
	/// Ignores moves under 1 unit. Otherwise it cancels any running move and eases the cell's
	/// anchored y to newY over 0.7s.
	/// </summary>
	public void MoveBaseNewPosY(float newY)
	{
		if (Mathf.Abs(trans.anchoredPosition.y - newY) < 1f)
		{
			return;
		}
		this.StopAllActions();
		this.RunAction(
			new MTEaseInOut(new MTUIAnchorPositionChangeTo(0.7f, new Vector2(trans.anchoredPosition.x, newY)))
		);
	}

	public float GetHeight()
	{
		return trans.sizeDelta.y;
	}

	/// <summary>
	/// Fills the reward slots in order and hides the spare ones. For example, 3 slots and 2 rewards
	/// leave slot 2 hidden.
	/// </summary>
	private void InitReward(QuestItemConfig config)
	{
		List<QuestItemConfig.RewardConfigItem> rewards = config.rewardConfig.rewards;
		for (int i = 0; i < rewardsUI.Length; ++i)
		{
			if (i < rewards.Count)
			{
				rewardsUI[i].Show(rewards[i]);
			}
			else
			{
				rewardsUI[i].Hide();
			}
		}
	}

	/// <summary>
	/// Only the slots that InitReward showed grant their reward and play the fly effect.
	/// </summary>
	private void FlyProps(QuestItemConfig config)
	{
		List<QuestItemConfig.RewardConfigItem> rewards = config.rewardConfig.rewards;
		for (int i = 0; i < rewardsUI.Length; ++i)
		{
			if (i < rewards.Count)
			{
				rewardsUI[i].FlyProps(flyTarget);
			}
		}
	}

	private void GetReward()
	{
		// Both buttons are disabled before the sequence starts, so a non-interactable Button
		// ignores further taps during the animation.
		SetRewardInteractableState(false);
		SetSkipInteractableState(false);

		root.gameObject.RunActions(
			new MTCallFunc(() =>
			{
				model.Track(TrackQuestAction.GetReward);
				// showIndex is read before Clear() and treated as one-based: a showIndex of 1
				// empties showingItems[0].
				int showIndex = model.showIndex;
				model.Clear();
                model.remainingTimes--;
				// The first step claims the reward. After a 0.5s pause, the root slides out to
				// slideOffsetX, the owner handles the claim, and the root slides back to initX.
				GameManager.Instance.User.Quest.showingItems[showIndex-1] = null;
				FlyProps(model.config);
			}),
			new MTDelayTime(0.5f),
			new MTEaseSineOut(new MTUIAnchorPositionChangeTo(0.5f, new Vector2(slideOffsetX, root.anchoredPosition.y))),
			new MTCallFunc(() =>
			{
				uiQuest.GetReward(this);
			}),
			new MTDelayTime(0.1f),
			new MTEaseSineIn(new MTUIAnchorPositionChangeTo(0.5f, new Vector2(initX, root.anchoredPosition.y)))
		);
	}

	private void Skip()
	{
		PopupPanelManager.Current.ShowSkipQuestBox();
		// The confirm callback is a single static slot; assigning it replaces any earlier handler.
		// Nothing happens until the player confirms.
		SkipQuestBox.sureSkip = obj =>{
			SetRewardInteractableState(false);
			SetSkipInteractableState(false);

			root.gameObject.RunActions(
				new MTCallFunc(() =>
				{
					uiQuest.SkipClicked(this);
				}),
				new MTEaseSineOut(new MTUIAnchorPositionChangeTo(0.7f, new Vector2(slideOffsetX, root.anchoredPosition.y))),
				new MTCallFunc(() =>
				{
					uiQuest.SkipItem(this);
				}),
				new MTEaseSineIn(new MTUIAnchorPositionChangeTo(0.7f, new Vector2(initX, root.anchoredPosition.y)))
			);
		};
	}

	public float GetHeigth()
	{
		return 0f;
	}

	/// <summary>
	/// Struct slot for one reward. Show stores config inside the array element itself, because
	/// rewardsUI[i] modifies the element in place; FlyProps later reads that stored config.
	/// </summary>
	[Serializable]
	public struct RewardRef
	{
		private QuestItemConfig.RewardConfigItem config;
		public Text count;
		public Image icon;

		public void Show(QuestItemConfig.RewardConfigItem config)
		{
			this.config = config;
			// The icon is swapped only for Prop and StartProp rewards. Other types keep the sprite
			// already on the Image.
			if (config.type == SysteItemType.Prop)
			{
				icon.sprite = AssetUtility.CreateGamePropImage((PropsType)config.subType);
			}
			else if (config.type == SysteItemType.StartProp)
			{
				icon.sprite = AssetUtility.CreateStartPropImage((StartPropType)config.subType);
			}
			count.text = config.num.ToString();
			count.transform.parent.gameObject.SetActive(true);
		}

		public void Hide()
		{
			count.transform.parent.gameObject.SetActive(false);
		}

		public void FlyProps(Transform flyTarget)
		{
			// Each branch credits the user with the reward first and then launches the fly effect
			// from the slot's icon position. Unlisted types grant nothing.
			if (config.type == SysteItemType.Diamond) {
                GameManager.Instance.User.AddCash(config.num, true, GotCashSourceType.Quest, false);
				GameObject reward = icon.gameObject;
				FlyPropsManager.current.FlyProps(config.type, config.subType, reward.transform.position, config.num, 1f);
			} else if (config.type == SysteItemType.Prop) {
				GameManager.Instance.User.AddProp((PropsType)config.subType, config.num, true, GotPropSourceType.Quest, false);
				GameObject reward = icon.gameObject;
				FlyPropsManager.current.FlyProps(config.type, config.subType, reward.transform.position, config.num, 1f);
			} else if (config.type == SysteItemType.StartProp) {
				GameManager.Instance.User.AddStartProp((StartPropType)config.subType, config.num, true, GotPropSourceType.Quest, false);
				GameObject reward = icon.gameObject;
				FlyPropsManager.current.FlyProps(config.type, config.subType, reward.transform.position, config.num, 1f);
			}
            // The sound plays for every slot, whatever the reward type.
            SoundManager.Instance.ReceiveDailyReward();
		}
	}
}
