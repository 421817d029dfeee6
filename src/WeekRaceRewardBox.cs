/*
 * Shows the week race reward popup. On show it reads a WeekRaceRewardInfo from the panel's
 * animation data, lays out one cloned icon per award item with plus signs between them, and sets
 * the title, text and buttons by reward source. Tapping OK and closing both lead to the claim:
 * stage rewards are confirmed by the game server first, and end rewards are granted locally. The
 * isBlock flag and the block object lock the box from the first tap until the granted items finish
 * flying or a failed request is cancelled. The box then hides itself with the stored closeType.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using QuabeRex;

public enum WeekRaceRewardBoxType{
	Display,	// just display
	Claim,		// claim
	Unavailable,// unavailalbe
};

/// <summary>
/// Carries what the box needs and is passed in as the popup's data. For stage rewards param selects
/// the stage entry, and for end rewards it is handed to the share. receiveCallback runs only after
/// a successful server claim.
/// </summary>
public class WeekRaceRewardInfo {
	public WeekRaceRewardBoxType rewardBoxType;
	public List<SystemAwardItem> items;
	public TrackSourceType sourceType;
	public int param;
	public System.Action receiveCallback;
	/// <summary>
	/// When set, OnClick and OnClose skip sharing and the server and go straight to GetReward.
	/// </summary>
	public bool isCheat;

	public WeekRaceRewardInfo(
		WeekRaceRewardBoxType rewardBoxType,
		List<SystemAwardItem> items,
		TrackSourceType type,
		int param,
		bool isCheat = false,
		System.Action callback=null)
	{
		this.rewardBoxType = rewardBoxType;
		this.items = items;
		this.sourceType =  type;
   		this.param = param;
   		this.isCheat = isCheat;
   		this.receiveCallback = callback;
	}
}

public class WeekRaceRewardBox : PopupPanel {

	public Text title;
	public Text desc;
	public GameObject itemPrototype;
	public GameObject plusPrototype;
	public Button okButton;
	public Button okButtonGray;
	public Button closeButton;
	public GameObject girlImage;
	public PopupPanelCloseType closeType =  PopupPanelCloseType.OK;

	private WeekRaceRewardInfo info;

    public GameObject stageRewardItem;
	public Text stageRewardItemNum;
	public Text stageRewardItemTotalNum;
	public Image stageRewardImage;
	public Sprite[] stageRewardImages;
	public GameObject bonusx2Image;

	public GameObject block;
	/// <summary>
	/// Set on the first OK or close tap, and cleared at show start, in FlyPropsFinish, or when a
	/// failed claim is cancelled. While it is set both taps are ignored, so repeated taps do not
	/// start a second claim.
	/// </summary>
	public bool isBlock;


	protected override void Awake()  {
		base.Awake ();
		// The activity ending closes the box through OnClose, which still claims a Claim reward.
		// OnDestroy removes this binding.
		ModelBinder.BindProp (ModelPropKey.OnWeekRaceActivityClose.ToString(), OnWeekRaceActivityClose);
	}

	protected override void OnDestroy() {
		ModelBinder.UnbindProp (ModelPropKey.OnWeekRaceActivityClose.ToString(), OnWeekRaceActivityClose);
		base.OnDestroy ();
	}

	void OnWeekRaceActivityClose(System.Object value) { 
		this.OnClose ();
	}

	protected override void OnShowEffectStart() {
		base.OnShowEffectStart ();
		if (block) {
			block.SetActive (false);
		}
		isBlock = false;
		// The popup manager delivers the info as animation data; any other type throws at this
		// cast.
		var rewardInfo = (WeekRaceRewardInfo)_popupPanelAnimInfo.data;
		info = rewardInfo;
		UpdateView (rewardInfo);

		// Logs that a share offer was shown, only for logged-in players on a claimable box. Every
		// tracker call in this class passes 4 for stage rewards and 5 for end rewards.
		if (FacebookHelper.Instance.IsLoggedIn && info.rewardBoxType == WeekRaceRewardBoxType.Claim) {
			if (info.sourceType == TrackSourceType.WeekRaceStageReward) {
				Tracker.Instance.WeekRaceShare (4, 0, 0);
			} else if (info.sourceType == TrackSourceType.WeekRaceEndReward) {
				Tracker.Instance.WeekRaceShare (5, 0, 0);
			}
		}
	}

	private void UpdateView(WeekRaceRewardInfo rewardInfo){
		UpdateItemsPanel(rewardInfo.items);
		Text okButtonText = okButton.GetComponentInChildren<Text>();
		Text okButtonGrayText = okButtonGray.GetComponentInChildren<Text>();
		
		if (rewardInfo.sourceType == TrackSourceType.WeekRaceStageReward) {
			title.text = LangConfig.Current.GetLangByKey("lemonStand.goalReward.title");
			desc.text = LangConfig.Current.GetLangByKey("lemonStand.rankingReward.desc");
			girlImage.gameObject.SetActive (false);
			stageRewardItem.gameObject.SetActive (true);
			stageRewardItemNum.text = GameManager.Instance.User.WeekRaceStatus.TotalScore.ToString();
			// param indexes both the configured stage goals and stageRewardImages, so it must be
			// valid for each.
			stageRewardItemTotalNum.text = WeekRaceConfig.Instance.stageRewardItems[rewardInfo.param].goal.ToString();
			stageRewardImage.sprite = stageRewardImages[rewardInfo.param];

			// A Claim box shows the active button and a Display box the gray one; other box types
			// leave both buttons unchanged.
			if (rewardInfo.rewardBoxType == WeekRaceRewardBoxType.Claim) {
				okButton.gameObject.SetActive(true);
				okButtonGray.gameObject.SetActive(false);
			} else if (rewardInfo.rewardBoxType == WeekRaceRewardBoxType.Display) {
				okButton.gameObject.SetActive(false);
				okButtonGray.gameObject.SetActive(true);
			}
            
			bonusx2Image.SetActive (false);

			if (FacebookHelper.Instance.IsLoggedIn) {
				okButtonText.text = LangConfig.Current.GetLangByKey ("common.acceptandshare");
				okButtonGrayText.text = LangConfig.Current.GetLangByKey ("common.acceptandshare");
			} else {
				okButtonText.text = LangConfig.Current.GetLangByKey ("common.claim");
				okButtonGrayText.text = LangConfig.Current.GetLangByKey ("common.claim");
			}
		} else if (rewardInfo.sourceType == TrackSourceType.WeekRaceEndReward) {
			title.text = LangConfig.Current.GetLangByKey ("lemonStand.rankingReward.title");
			desc.text = LangConfig.Current.GetLangByKey ("lemonStand.goalReward.desc");
			girlImage.gameObject.SetActive (true);
			stageRewardItem.gameObject.SetActive (false);

			okButton.gameObject.SetActive (true);
			okButtonGray.gameObject.SetActive (false);

			// Logged-in players see the share label and the x2 badge, which matches OnClick
			// doubling end rewards after a share.
			if (FacebookHelper.Instance.IsLoggedIn) {
				okButtonText.text = LangConfig.Current.GetLangByKey ("common.share");
				okButtonGrayText.text = LangConfig.Current.GetLangByKey ("common.share");
				bonusx2Image.SetActive (true);
			} else {
				okButtonText.text = LangConfig.Current.GetLangByKey ("common.claim");
				okButtonGrayText.text = LangConfig.Current.GetLangByKey ("common.claim");
				bonusx2Image.SetActive (false);
			}
		}
	}

	private void UpdateItemsPanel(List<SystemAwardItem> awardItems)
	{
		int itemCount = awardItems.Count;
		// Spacing is indexed by item count, so only zero to four items fit. Even counts start half
		// a step left of centre so the row stays centred.
		int[] xOffsetArr = { 0, 0, 280, 230, 180};
		int xOffset = xOffsetArr [itemCount];
		int startPosX = (itemCount % 2 == 0) ? xOffset / 2 * -1 : 0;

		for (int i = 0; i < itemCount; i++) {
			GameObject itemGo = GameObject.Instantiate (itemPrototype) as GameObject;
			itemGo.transform.SetParent (itemPrototype.transform.parent);
			itemGo.transform.localScale = Vector3.one;
			Text itemNumText = itemGo.GetComponentInChildren<UnityEngine.UI.Text> ();

            if (awardItems[i].type == SysteItemType.UnlimitEnergy)
            {
                // Shown as hours, e.g. a num of 90 becomes 1.5h.
                itemNumText.text = (awardItems[i].num / 60f).ToString() + "h";
            }
            else
            {
                itemNumText.text = awardItems[i].num.ToString();
            }

            if (awardItems[i].type == SysteItemType.Prop ||
                awardItems[i].type == SysteItemType.StartProp ||
                awardItems[i].type == SysteItemType.Energy)
            {
                // Countable items get an x prefix, e.g. x3.
                itemNumText.text = "x" + itemNumText.text;
            }

            Image itemImage = itemGo.transform.Find("Image").GetComponent<Image>();

            if (awardItems[i].type == SysteItemType.Diamond)
            {
                itemImage.sprite = AssetUtility.GetWeekRaceDiamondSprite();
            }
            else
            {
                itemImage.sprite = AssetUtility.GetSystemAwardSprite(awardItems[i]);
            }

			// Items alternate sides, each moving outward from the previous position. With four
			// items and a spacing of 180, startPosX begins at -90 and the items land at -90, 90,
			// -270 and 270. With three items and a spacing of 230 they land at 0, 230 and -230.
			int direction = (i % 2 == 0 ) ? -1 : 1;

			int offsetX = i * direction * xOffset + startPosX;
			startPosX = offsetX;
			itemGo.transform.localPosition = new Vector3(offsetX, 0f);

			//+
			if (i > 0) {
				var plusGo = GameObject.Instantiate (plusPrototype) as GameObject;
				plusGo.transform.SetParent (plusPrototype.transform.parent);
				plusGo.transform.localScale = Vector3.one;
				// Each plus sits half a step from the new item back toward the previous one; for
				// four items the pluses land at 0, -180 and 180.
				int offsetX2 = direction * -1 * xOffset / 2;
				plusGo.transform.localPosition = new Vector3(itemGo.transform.localPosition.x + offsetX2, 0f);
			}
		}

		// The prototypes serve only as templates, so they are hidden once all clones exist.
		itemPrototype.SetActive (false);
		plusPrototype.SetActive (false);
	}

    /// <summary>
    /// Handles the OK button. After locking the box, a logged-in player on a Claim box shares first
    /// and then claims, with end rewards doubled. A Display box just hides, and any other case
    /// claims without doubling.
    /// </summary>
    public void OnClick()
    {
		if (isBlock) {
			return;
		}

		if(info.isCheat){
			if(block){
				block.SetActive (true);
			}
			isBlock = true;
            GetReward(false);
            return;
		}

		if(block){
			block.SetActive (true);
		}
		isBlock = true;
		closeType = PopupPanelCloseType.OK;

		if (FacebookHelper.Instance.IsLoggedIn && info.rewardBoxType == WeekRaceRewardBoxType.Claim) {
			if(info.sourceType == TrackSourceType.WeekRaceStageReward){
				FacebookHelper.Instance.WeekRaceStageRewardNew (FacebookShareSourceType.WeekRaceShare);
				Tracker.Instance.WeekRaceShare (4, 1, 1);
				Tracker.Instance.FacebookShare ("1", FacebookShareSourceType.WeekRaceShare.ToString());
				GetWeekRaceReward(false);
			}
			else if(info.sourceType == TrackSourceType.WeekRaceEndReward){
				FacebookHelper.Instance.WeekRaceEndRewardNew (info.param, FacebookShareSourceType.WeekRaceShare);
				Tracker.Instance.WeekRaceShare (5, 1, 1);
				Tracker.Instance.FacebookShare ("1", FacebookShareSourceType.WeekRaceShare.ToString());
				GetWeekRaceReward(true);
			}
		} else if (info.rewardBoxType == WeekRaceRewardBoxType.Display) {
			// Unity's overloaded comparison makes this false once the panel object has been
			// destroyed.
			if(this != null){
				PopupPanelManager.Current.HideWeekRaceRewardBox(this, closeType);
			}
		} else {
			GetWeekRaceReward();
		}
    }

    /// <summary>
    /// Each share result handler claims the reward. Only success is tracked, and only end reward
    /// success doubles the items.
    /// </summary>
    void ShareWeekRaceStageRewardSuccess()
    {
        Tracker.Instance.WeekRaceShare(4, 2, 0);
		Tracker.Instance.FacebookShare ("2", FacebookShareSourceType.WeekRaceShare.ToString());
        GetWeekRaceReward();
    }

    void ShareWeekRaceStageRewardFail()
    {
        GetWeekRaceReward();
    }

    void ShareWeekRaceStageRewardCancel()
    {
        GetWeekRaceReward();
    }

    void ShareWeekRaceEndRewardSuccess()
    {
        Tracker.Instance.WeekRaceShare(5, 2, 0);
		Tracker.Instance.FacebookShare ("2", FacebookShareSourceType.WeekRaceShare.ToString());
		GetWeekRaceReward(true);
    }

    void ShareWeekRaceEndRewardFail()
    {
        GetWeekRaceReward();
    }

    void ShareWeekRaceEndRewardCancel()
    {
        GetWeekRaceReward();
    }

    /// <summary>
    /// A stage reward is confirmed by the server under a loading panel and then granted in
    /// OnRewardReceive. An end reward is granted at once, lastEndRank is reset to 0, and the award
    /// mail entry is notified. isDouble affects only end rewards.
    /// </summary>
    private void GetWeekRaceReward(bool isDouble=false)
    {
        if (info.sourceType == TrackSourceType.WeekRaceStageReward)
        {
			PopupPanelManager.Current.ShowLoadingPanel();
			GameServerHelper.Instance.ClaimWeekRaceTotalScoreReward(info.param, OnRewardReceive);
        }
        else if (info.sourceType == TrackSourceType.WeekRaceEndReward)
        {
			GetReward(isDouble);
			GameManager.Instance.User.WeekRaceData.lastEndRank = 0;
            EventManager.ExecuteEvent<string>(TTEvent.OnAwardMailEntryChange.ToString(), AwardMailType.Weekrace.ToString());
        }
    }

	/// <summary>
	/// A ret of 0 counts as success: the items are granted and receiveCallback runs. Otherwise a
	/// connection failure box offers a retry, which repeats the server claim, and a handler that
	/// unlocks the box so the player can tap again.
	/// </summary>
	private void OnRewardReceive(int ret, GameServerRequestItem requstItem, QuabeRex.Utils.MTJSONObject res)
	{
		PopupPanelManager.Current.HideLoadingPanel(LoadingPanel.Current, PopupPanelCloseType.Goto);
		if (ret == 0) {
			GetReward(false);
			if(info.receiveCallback != null){
				info.receiveCallback();
			}
		} else {
			PopupPanelManager.Current.ShowConnectFailBox(new ConnectFailBoxInfo(
				(object[] args)=>{
					GetWeekRaceReward(false);
				}, null, null, null, 
				(object[] objs)=>{
					if(block){
						block.SetActive (false);
					}
					isBlock = false;
				}));
		}
	}

    /// <summary>
    /// Closing a Claim box still claims, without doubling, and records Close as the close type. A
    /// Display box simply hides.
    /// </summary>
    public void OnClose()
    {

		if (isBlock) {
			return;
		}

		if(info.isCheat){
			if(block){
				block.SetActive (true);
			}
			isBlock = true;
			GetReward (false);
			return;
		}

		if(block){
			block.SetActive (true);
		}
		isBlock = true;

		closeType = PopupPanelCloseType.Close;

		if (FacebookHelper.Instance.IsLoggedIn && info.rewardBoxType == WeekRaceRewardBoxType.Claim) {
			if (info.sourceType == TrackSourceType.WeekRaceStageReward) {
				Tracker.Instance.WeekRaceShare (4, 1, 2);
			} else if (info.sourceType == TrackSourceType.WeekRaceEndReward) {
				Tracker.Instance.WeekRaceShare (5, 1, 2);
			}
		}

		if (info.rewardBoxType == WeekRaceRewardBoxType.Claim) {
            GetWeekRaceReward();
        } else if (info.rewardBoxType == WeekRaceRewardBoxType.Display) 
        {
			if(this != null){
            	PopupPanelManager.Current.HideWeekRaceRewardBox(this, closeType);
			}
        }
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        // Escape reports handled whenever the base allows it, even if OnClose returns early
        // because the box is locked.
        OnClose();
        return true;
    }

    /// <summary>
    /// Grants items only for Claim boxes. Each item is optionally doubled, added to the user, and
    /// flown from the box, and FlyPropsFinish then unlocks and hides the box. A stage reward is
    /// tracked with its param as text.
    /// </summary>
    private void GetReward(bool isDouble=false)
    {
        if (info.rewardBoxType == WeekRaceRewardBoxType.Claim)
        {
            var itemsCopy = info.items;
            var userModel = GameManager.Instance.User;

            for (int i = 0; i < itemsCopy.Count; i++)
            {
                SystemAwardItem item = itemsCopy[i];
				if(isDouble){
					item.num = item.num * 2;
				}
                userModel.GetAward(item, info.sourceType, true, 1);

                FlyPropsManager.current.FlyProps(item.type, item.subType, this.transform.position, item.num, 3f, FlyPropsFinish);
            }
			if (info.sourceType == TrackSourceType.WeekRaceStageReward) {
                Tracker.Instance.TrackWeekRaceReward (3, itemsCopy, info.param+"");
			} else {
                Tracker.Instance.TrackWeekRaceReward (4, itemsCopy, null);
			} 
		}
    }

	/// <summary>
	/// Passed as the callback for each item's fly animation. It unlocks the box and hides it with
	/// the close type chosen by OnClick or OnClose.
	/// </summary>
	private void FlyPropsFinish(){
		if (block) {
			block.SetActive (false);
		}
		isBlock = false;

		if (this != null) {
			PopupPanelManager.Current.HideWeekRaceRewardBox (this, closeType);
		}
	}
}
