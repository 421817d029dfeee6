/*
 * Popup that converts the user's unexchanged circus coins into a diamond award and grants it on
 * close. On show it divides the coins by the config rate, rounding up. Every close path grants
 * that amount and then zeroes the coins and the stored award.
 */
using UnityEngine;
using UnityEngine.UI;

public class TastyCircusAwardBox : PopupPanel
{
    [SerializeField]
    private Text _title;
    [SerializeField]
    private Text _dec;
    [SerializeField]
    private Text _coinNum;
    [SerializeField]
    private Text _awardNum;

    [SerializeField]
    private Text _getBtnText;

    int currentActivityID;
    private int awardNum;
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _dec.text = LangConfig.Current.GetLangByKey("tastyCircus.mail.desc");
        _title.text = LangConfig.Current.GetLangByKey("tastyCircus.mail.title");
        _getBtnText.text = LangConfig.Current.GetLangByKey("tastyCircus.mailReward.desc");
        int coin = GameManager.Instance.User.TastyCircus.NoExchangeCoin;
        // Rounds up. With a rate of 10, 25 coins give 2 by division plus 1 for the remainder, so
        // 3.
        awardNum = coin / TastyCircusConfig.tastyCirusCoinToDiamond;
        if (coin % TastyCircusConfig.tastyCirusCoinToDiamond != 0)
        {
            awardNum++;
        }
        _coinNum.text = coin.ToString();
        _awardNum.text = awardNum.ToString();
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

    /// <summary>
    /// The award is granted before the coins are cleared. Because awardNum is zeroed, a second
    /// close grants zero unless the box is shown again.
    /// </summary>
    public void OnClose()
    {
        GameManager.Instance.User.GainTastyCircusActivityAward(awardNum);
        PopupPanelManager.Current.HideTastyCircusAwardBox(this, PopupPanelCloseType.Close);
        GameManager.Instance.User.TastyCircus.NoExchangeCoin = 0;
        awardNum = 0;
        GameManager.Instance.User.TastyCircus.Coin = 0;
    }

    public void OnClickReward()
    {
        OnClose();
    }
}
