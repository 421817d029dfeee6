using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// On the map after lost Christmas tries: the consolation reward for the given number of fails
/// (christmasLevelLoseGet) is granted when the box shows, once per fail count.
/// </summary>
public class ChristmasLevelFailBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private GameObject _item;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        int failTimes = (int)_popupPanelAnimInfo.data;
        _descText.text = LangConfig.Current.GetLangByKeyFormat("christmas.losePage.desc", failTimes);
        List<SystemAwardItem> awards;
        if (!ChristmasLevelLoseGetConfig.Instance.items.TryGetValue(failTimes, out awards)) awards = new List<SystemAwardItem>();
        ChristmasDataModel data = Singleton<GameManager>.Instance.User.GetDataModel<ChristmasDataModel>();
        if (failTimes > data.LastFailRewardTime)
        {
            data.LastFailRewardTime = failTimes;
            Singleton<GameManager>.Instance.User.GainAwards(awards, AwardGainType.Christmas);
        }
        CircusLevelFailBox.InitItemsPanel(awards, _item);
    }

    public void OnClaim()
    {
        ModelBinder.OnPropChanged("UserCash", Singleton<GameManager>.Instance.User.Cash);
        ModelBinder.OnPropChanged("UserEnergy", Singleton<GameManager>.Instance.User.EnergyStatus.Energy);
        PopupPanelManager.Current.HideChristmasLevelFailBox(this, PopupPanelCloseType.OK);
    }
}
