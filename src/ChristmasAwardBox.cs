/*
 * Shows a Christmas reward popup. When the show effect starts, it takes the ChristmasRewardInfo
 * from the panel data and fills in the title, the claim label and the item list. Claiming grants
 * the awards, fires the reward event, pushes the new cash value and hides the box.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// Shows a Christmas reward (ChristmasRewardInfo) and grants it on claim.
/// </summary>
public class ChristmasAwardBox : PopupPanel
{
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _claimText;
    [SerializeField] private GameObject _item;

    private ChristmasRewardInfo _info;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _info = _popupPanelAnimInfo.data as ChristmasRewardInfo;
        _titleText.text = LangConfig.Current.GetLangByKey("christmas.reward.title");
        _claimText.text = LangConfig.Current.GetLangByKey("common.claim");
        CircusLevelFailBox.InitItemsPanel(_info.awards, _item);
    }

    public void OnClaim()
    {
        if (_info == null) return;
        Singleton<GameManager>.Instance.User.GainAwards(_info.awards, AwardGainType.Christmas);
        // Clearing the info makes any later claim, such as an escape after a click, a no-op.
        _info = null;
        EventManager.ExecuteEvent(TTEvent.OnChristmasGainReward.ToString());
        ModelBinder.OnPropChanged("UserCash", Singleton<GameManager>.Instance.User.Cash);
        PopupPanelManager.Current.HideChristmasAwardBox(this, PopupPanelCloseType.OK);
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape()) return false;
        // Closing by escape claims first, so the awards are still granted.
        OnClaim();
        return true;
    }
}
