using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// The Christmas level's win box. The win is recorded as ChristmasSucc; back on the map the level
/// counts as passed and its reward opens in the award box.
/// </summary>
public class ChristmasLevelSuccBox : PopupPanel
{
    [SerializeField] private Text _levelText;
    [SerializeField] private Text _descText;
    [SerializeField] private Text _claimText;
    [SerializeField] private Button _claimButton;

    public override bool CanEscape()
    {
        if (base.CanEscape()) OnClaim();
        return base.CanEscape();
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        UserModel user = Singleton<GameManager>.Instance.User;
        _levelText.text = (user.GetDataModel<ChristmasDataModel>().MaxLevel + 1).ToString();
        _descText.text = LangConfig.Current.GetLangByKey("christmas.winPage.desc");
        _claimText.text = LangConfig.Current.GetLangByKey("christmas.winPage.button");
        user.actResult = ActivityResult.ChristmasSucc;
        _claimButton.gameObject.SetActive(true);
    }

    public void OnClaim()
    {
        if (!_claimButton.gameObject.activeSelf) return;
        _claimButton.gameObject.SetActive(false);
        PopupPanelManager.Current.HideChristmasLevelSuccBox(this, PopupPanelCloseType.OK);
        Singleton<GameManager>.Instance.GotoMapScene();
    }
}
