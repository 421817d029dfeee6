/*
 * Popup that grants the time-limited diamond reward as soon as it starts showing, and explains
 * why. Its show data must be a boxed bool. True means the user was replaced: the user's head is
 * shown beside the challenger's, and confirming sends the player back into the instance zone.
 * False shows the time-up text only. The amount comes from Rank.timeRewardValue, which is cleared
 * together with LpaStatus.TimeReward as the award is handed out.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstanceTimeRewardBox : PopupPanel
{
    public Text title;
    public Text desc;
    public Text rewardDesc;
    public Text rewardNum;
    public GameObject repalceObj;
    public Image playerHead;
    public Image chanllengerHead;

    public Text continueBtnText;
    private bool _isReplace;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig lang = LangConfig.Current;
        continueBtnText.text = lang.GetLangByKey("common.claim");
        title.text = lang.GetLangByKey("FiveLevelActivityMail.title");
        rewardDesc.text = lang.GetLangByKey("FiveLevelTimeMailReward.title");
        // Unboxing throws if the data is null or is not a bool.
        _isReplace = (bool)_popupPanelAnimInfo.data;
        if (_isReplace)
        {
            desc.text = lang.GetLangByKey("FiveLevelUserReplacedMail.desc");
            repalceObj.SetActive(true);
            playerHead.sprite = GameManager.Instance.User.GetHeadPicture(GameManager.Instance.User.uid);
            // The challenger is the last id in PlayerHeadId; an empty list throws here.
            string chanllengerId = GameManager.Instance.User.LpaStatus.PlayerHeadId[GameManager.Instance.User.LpaStatus.PlayerHeadId.Count - 1];
            chanllengerHead.sprite = GameManager.Instance.User.GetHeadPicture(chanllengerId);
        }
        else
        {
            desc.text = lang.GetLangByKey("FiveLevelTimeUpMail.desc");
            repalceObj.SetActive(false);
        }
        ShowReward();
    }

    private void ShowReward()
    {
        int value = InstanceZoneActivityHelper.Instance.Rank.timeRewardValue;
        // Diamond reward with sub type 0 and the stored amount; a stored 50 is shown as "x50".
        SystemAwardItem item = new SystemAwardItem(SysteItemType.Diamond, 0, value);
        rewardNum.text = "x" + value.ToString();
        GiveAward(item);
    }

    private void GiveAward(SystemAwardItem item)
    {
        // Both stores are reset before granting. The amount is already held in item, so the award
        // itself is unaffected.
        InstanceZoneActivityHelper.Instance.Rank.timeRewardValue = 0;
        GameManager.Instance.User.LpaStatus.TimeReward = -1;
        GameManager.Instance.User.GetAward(item, GetActivtyTrackInfo(item.type), true, 1);
        int systemId = UserModel.GetSystemId(item.type, item.subType);
        // Tracked with the value 1 and a single "systemId.amount" entry.
        Tracker.Instance.TrackActivityReward(TrackActivityRewardName.FiveLevel.ToString(), 1, systemId + "." + item.num);
    }

    private int GetActivtyTrackInfo(SysteItemType type)
    {
        if (type == SysteItemType.Diamond)
        {
            return 10;
        }
        if (type == SysteItemType.Energy)
        {
            return 9;
        }
        if (type == SysteItemType.UnlimitEnergy)
        {
            return 6;
        }
        if (type == SysteItemType.StartProp || type == SysteItemType.Prop)
        {
            return 7;
        }
        return 0;
    }

    #region Click Event
    /// <summary>
    /// Hides first, then switches zones only in the replaced case; the award was already given on
    /// show.
    /// </summary>
    public void OnConfirm()
    {
        PopupPanelManager.Current.HideInstanceTimeRewardBox(this, PopupPanelCloseType.OK);
        if (_isReplace)
        {
            MapController.current.SwitchToInstanceZone(InstanceZoneActivityHelper.instanceZoneId, InstanceZoneActivityHelper.instanceZoneName);
        }
    }
    #endregion
}
