/*
 * The circus win popup. On show, it reads the gold from the current level's log, credits it as
 * circus coins and records the result as CircusSucc. Claiming hides the box and returns to the
 * map. The claim button's active state guards the claim so it runs once.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// The circus level's win box: the coins the level earned go to the event, then back to the map.
/// </summary>
public class CircusLevelSuccBox : PopupPanel
{
    public Text goldText;
    public Text claimText;
    public Button claimBtn;

    public override bool CanEscape()
    {
        // Escape claims even when the base refuses to escape; a second escape finds the button
        // hidden and does nothing more.
        OnClaim();
        return base.CanEscape();
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        int gold = LevelController.Current.levelLog.gold;
        goldText.text = gold.ToString();
        claimText.text = LangConfig.Current.GetLangByKey("tastyCircus.claim.button");
        UserModel user = Singleton<GameManager>.Instance.User;
        // The coins are granted on show, not on claim, so every way out keeps them.
        user.TastyCircus.ChangeCoin(gold, true, TastyCircusCoinGainType.TastyCircusLevelSucc);
        user.actResult = ActivityResult.CircusSucc;
        claimBtn.gameObject.SetActive(true);
        SoundManager.Instance.OpenPigUI();
    }

    public void OnClaim()
    {
        if (!claimBtn.gameObject.activeSelf) return;
        claimBtn.gameObject.SetActive(false);
        PopupPanelManager.Current.HideCircusLevelSuccBox(this, PopupPanelCloseType.OK);
        Singleton<GameManager>.Instance.GotoMapScene();
    }
}
