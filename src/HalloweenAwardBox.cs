/*
 * Cashes in unexchanged Halloween coins as soon as the popup opens. It converts them to a
 * rounded-up award, grants it and sets both coin counters to zero. Closing then pushes the user's
 * current cash through the model binder and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuabeRex.Utils;

public class HalloweenAwardBox : PopupPanel
{
    [SerializeField] private Text _title;
    [SerializeField] private Text _dec;
    [SerializeField] private Text _coinNum;
    [SerializeField] private Text _awardNum;
    [SerializeField] private Text _getBtnText;
   

   
    //当前是第几个活动
    private int currentActivityID = 0;

    private int awardNum = 0;


    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        

        _dec.text = LangConfig.Current.GetLangByKey("halloween.mail.desc");
        _title.text = LangConfig.Current.GetLangByKey("halloween.mail.title");
        _getBtnText.text = LangConfig.Current.GetLangByKey("halloween.mailReward.desc");
        int cash = GameManager.Instance.User.Halloween.NoExchangeCoin;
        // The conversion rounds up. At a rate of 10, 25 coins give 3 and 20 give 2, while 0 gives
        // 0; the rate must not be zero.
        awardNum = cash / HalloweenConfig.halloweenCoinToDiamond;
        if (cash % HalloweenConfig.halloweenCoinToDiamond != 0)
        {
            awardNum += 1;
        }
        _coinNum.text = cash.ToString();
        _awardNum.text = awardNum.ToString();
        // The grant happens on show, not on the button tap; the counters are zeroed so that
        // showing the panel again grants nothing.
        GameManager.Instance.User.GainHalloweenActivityAward(awardNum);
        GameManager.Instance.User.Halloween.NoExchangeCoin = 0;
        awardNum = 0;
        GameManager.Instance.User.Halloween.Coin = 0;
    }





    

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;
        this.OnClose();
        return true;
    }

    public void OnClose()
    {
        // Bound views then refresh with the cash that now includes the award.
        QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), GameManager.Instance.User.Cash);
        PopupPanelManager.Current.HideHalloweenAwardBox(this, PopupPanelCloseType.Close);
        
    }

    public void OnClickReward()
    {
        OnClose();
    }




}
