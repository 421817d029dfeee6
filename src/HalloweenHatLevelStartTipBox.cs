/*
 * Fills the level-open tip with localized texts. Closing it, by button or by escape when the base
 * panel allows escape, starts the level and then hides the panel with the Close result.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// halloween 活动 开启关卡提示面板
/// </summary>
public class HalloweenHatLevelStartTipBox : PopupPanel
{
    // 标题
    [SerializeField]
    private Text _title;
    // 内容
    [SerializeField]
    private Text _desc;
    // 继续
    [SerializeField]
    private Text _continue;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        this._title.text = LangConfig.Current.GetLangByKey("witchPitch.levelOpen.title");
        this._desc.text = LangConfig.Current.GetLangByKey("witchPitch.levelOpen.desc");
        this._continue.text = LangConfig.Current.GetLangByKey("witchPitch.levelOpenContinue.desc");
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        OnClose();
        return true;
    }

	// 关闭
    public void OnClose()
    {
        // The level is started before the panel is hidden.
        LevelController.Current.LevelDoStart();
        PopupPanelManager.Current.HideHalloweenHatLevelStartTipBox(this, PopupPanelCloseType.Close);
    }
}
