using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// A lost Christmas level: try it again for a bell, or go back to the map (where the fail rewards
/// for the tries so far are shown).
/// </summary>
public class ChristmasLevelRetryBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private Text _bellText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("christmas.retry.desc");
        EnergyModel bells = Singleton<ChristmasManager>.Instance.ChristmasEnergyModel;
        _bellText.text = bells == null ? "0" : bells.CurEnergy.ToString();
        if (LevelController.Current != null) LevelController.Current.LevelSuccOrFail(LevelLogResult.Failed);
    }

    public void OnRetry()
    {
        EnergyModel bells = Singleton<ChristmasManager>.Instance.ChristmasEnergyModel;
        if (bells == null || bells.CurEnergy <= 0)
        {
            PopupPanelManager.Current.ShowChristmasEnergyBuyBox();
            return;
        }
        PopupPanelManager.Current.HideChristmasLevelRetryBox(this, PopupPanelCloseType.OK);
        Singleton<ChristmasManager>.Instance.PlayLevel();
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideChristmasLevelRetryBox(this, PopupPanelCloseType.Close);
        Singleton<GameManager>.Instance.GotoMapScene();
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }
}
