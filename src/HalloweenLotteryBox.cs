/*
 * Runs a coin-priced lottery popup. On open it compares the player's coin balance with the fixed
 * price to choose the starting state and the looping hat animation, and starts a looping preview
 * of prize bubbles. Each click on the main button branches on _displayState: it shows a timed
 * out-of-coins tip, or draws a prize with GetAwardItem, charges the price, grants the prize and
 * plays the PopupAward reveal, or flies the shown prizes away in GainAward and works the state out
 * again from coins. OnClickBtn, both coroutines and UpdateView all read and write _displayState,
 * so the order of its assignments decides which clicks take effect.
 */
using System.Collections;
using System.Collections.Generic;
using QuabeRex.Actions;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using DG.Tweening;

public class HalloweenLotteryBox : PopupPanel
{
    /// <summary>
    /// Button state machine. CanNotExchange and CanExchange are chosen by comparing coins with
    /// halloweenLotteryPay. PlayEffect covers the reveal and the claim fly-out, and OnClickBtn has
    /// no branch for it, so clicks then do nothing. PlayEffectCanClaim is set once the reveal
    /// effect has scaled in and allows an early claim. CanClaim follows after the full reveal time.
    /// </summary>
    private enum LotteryDisplayState
    {
        CanNotExchange = 1,
        CanExchange = 2,
        CanClaim = 3,
        PlayEffect = 4,
        PlayEffectCanClaim = 5,
    }

    private LotteryDisplayState _displayState = LotteryDisplayState.CanNotExchange;
    /// <summary>
    /// Copied from the open parameters; it picks the first argument of every tracker call, 0 for an
    /// automatic popup and 1 otherwise.
    /// </summary>
    private bool _isAutoPopUp;
    
    [SerializeField] private SkeletonGraphic _hatAnim;
    [SerializeField] private SkeletonGraphic _youlingAnim;

    /// <summary>
    /// Five prize slots. _oneAward00 is the centre slot used by both the one- and three-prize
    /// layouts, the _threeAward slots are its two side slots, and the _twoAward slots form the
    /// two-prize layout.
    /// </summary>
    [SerializeField] private GameObject _oneAward00;
    [SerializeField] private GameObject _threeAward01;
    [SerializeField] private GameObject _threeAward02;
    [SerializeField] private GameObject _twoAward00;
    [SerializeField] private GameObject _twoAward01;

    /// <summary>
    /// Created on the first reveal that needs them and reused afterwards through UpdateData.
    /// _doubleAward01View and _doubleAward02View live under _twoAward00 and _twoAward01. GainAward
    /// checks each one for null because a layout may never have been shown.
    /// </summary>
    private AwardItemDisplay _oneAward00View;
    private AwardItemDisplay _threeAward01View;
    private AwardItemDisplay _threeAward02View;
    private AwardItemDisplay _doubleAward01View;
    private AwardItemDisplay _doubleAward02View;


    /// <summary>
    /// Home positions. GainAward moves the slots and shrinks them to 0.6, so both the open path and
    /// every reveal put them back here.
    /// </summary>
    [SerializeField] private Transform _oneAward00StartPos;
    [SerializeField] private Transform _threeAward01StartPos;
    [SerializeField] private Transform _threeAward02StartPos;
    [SerializeField] private Transform _twoAward00StartPos;
    [SerializeField] private Transform _twoAward01StartPos;
    /// <summary>
    /// Only its Y coordinate is used: each slot tweens its Y to it, eased by _awardFlyCurve.
    /// </summary>
    [SerializeField] private Transform _awardFlyPos;
    [SerializeField] private AnimationCurve _awardFlyCurve;
    
    /// <summary>
    /// Parallel arrays indexed by bubble slot. PlayBubbleAnim uses one index across all six, so
    /// each must have at least as many entries as _popAwardObj.
    /// </summary>
    [SerializeField] private GameObject[] _popAwardObj;
    [SerializeField] private Image[] _popAwardIcon;
    [SerializeField] private Image[] _popAwardLimitTip;
    [SerializeField] private Image[] _popAwardBk;
    [SerializeField] private Transform[] _popAwardStartTrans;
    [SerializeField] private Transform[] _popAwardEndTrans;
    
  [SerializeField] private Transform _awardObj;
    [SerializeField] private GameObject _oneAwardObj;
    [SerializeField] private GameObject _twoAwardObj;

    [SerializeField] private GameObject _awardEffect;
    
    [SerializeField] private Image _lightBtnBk;
  [SerializeField] private Image _grayBtnBk;
    [SerializeField] private Button _exchangeBtn;
    [SerializeField] private Image _exchangeBtnBk;
    [SerializeField] private Text _exchangeBtnText;
    [SerializeField] private Text _priceText;
    [SerializeField] private GameObject _priceObj;

    [SerializeField] private Text _noMoneyTip;
    [SerializeField] private Text _tipText;

    [SerializeField] private GameObject _btnObj;
  
  [SerializeField] private Text _currentCoinText;

  /// <summary>
  /// Next start and end slot for AutoAnim. It wraps to 0 after the last index of _popAwardIcon.
  /// </summary>
  private int autoAnimTargetIndex = 0;
    
    
    
    /// <summary>
    /// Resets the panel each time it opens. It puts the prize slots back home, hides the prize
    /// container, tip, effect and ghost skeleton, sets the state and hat animation from the coin
    /// balance, restarts the bubble loop and logs the open with the tracker.
    /// </summary>
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _oneAward00.transform.position = _oneAward00StartPos.position;
        _threeAward01.transform.position = _threeAward01StartPos.position;
        _threeAward02.transform.position = _threeAward02StartPos.position;
        _twoAward00.transform.position = _twoAward00StartPos.position;
        _twoAward01.transform.position = _twoAward01StartPos.position;

        _awardObj.gameObject.SetActive(false);
        
        _noMoneyTip.text = LangConfig.Current.GetLangByKey("halloween.lotteryOutOfCoin.desc");
        _tipText.text = LangConfig.Current.GetLangByKey("halloween.lottery.desc");
        
        // The price is fixed config, so a balance exactly equal to it still allows a draw.
        if (GameManager.Instance.User.Halloween.Coin >= HalloweenConfig.halloweenLotteryPay)
        {//金币足够，可以换则亮
            _displayState = LotteryDisplayState.CanExchange;
        }
        else
        {
            _displayState = LotteryDisplayState.CanNotExchange;
        }

      _btnObj.SetActive(true);
        
        // The popup data is expected to be a HalloweenLotteryBoxParamInfo. A different type makes
        // the `as` cast yield null, and the next line then fails.
        HalloweenLotteryBoxParamInfo paramInfo = _popupPanelAnimInfo.data as HalloweenLotteryBoxParamInfo;
        _isAutoPopUp = paramInfo.isAutoPop;
        if (_displayState == LotteryDisplayState.CanExchange)
        {//金币足够，可以换则亮
            _hatAnim.AnimationState.SetAnimation(0, "liangnangua1", true);
        }
        else
        {
            _hatAnim.AnimationState.SetAnimation(0, "nangua1", true);
        }
        
        //泡泡动画
        StartPopupBubbleAward();
        
        ShowNoMoneyTipVisible(false);
        
        // Second argument 0 marks the open. OnClickBtn later sends 1 when coins are charged and 2
        // together with the drawn item id.
        Tracker.Instance.TrackHallowmasTentDraw(_isAutoPopUp ? 0 : 1, 0, string.Empty);
        
        _awardEffect.SetActive(false);

        // Must run after _displayState is set, because UpdateView chooses the price or claim label
        // from it and refreshes the coin text.
        UpdateView();
        
        // The ghost skeleton stays hidden until PopupAward turns it on for the entrance animation.
        _youlingAnim.gameObject.SetActive(false);
    }

    
    /// <summary>
    /// The timer state for the out-of-coins tip. _lastTime counts up in Update only while
    /// _showNoMoneyTip is true, and the tip closes after _noMoneyTipTime seconds (3 by default).
    /// </summary>
    private bool _showNoMoneyTip = false;
    private float _noMoneyTipTime = 3;
    private float _lastTime;
    /// <summary>
    /// Drives only the tip timeout. When it expires it hides the tip, restores the hat loop for the
    /// current state and restarts the bubble preview that OnClickBtn stopped when it showed the
    /// tip.
    /// </summary>
    private void Update()
    {
        if (_showNoMoneyTip)
        {
            _lastTime += Time.deltaTime;
            if (_lastTime >= _noMoneyTipTime)
            {
                ShowNoMoneyTipVisible(false);

                if (_displayState == LotteryDisplayState.CanExchange)
                {//金币足够，可以换则亮
                    _hatAnim.AnimationState.SetAnimation(0, "liangnangua1", true);
                }
                else
                {
                    _hatAnim.AnimationState.SetAnimation(0, "nangua1", true);
                }
                
                StartPopupBubbleAward();//开启泡泡奖励循环展示
            }
        }
    }


    //金钱不够时的提示
    private void ShowNoMoneyTipVisible(bool isVisible)
    {
        // Both branches zero _lastTime, so every showing gets the full duration and a hidden tip
        // leaves no leftover time.
        if (isVisible)
        {
            _showNoMoneyTip = true;
            _lastTime = 0;
            _noMoneyTip.gameObject.SetActive(true);
        }
        else
        {
            _noMoneyTip.gameObject.SetActive(false);
            _showNoMoneyTip = false;
            _lastTime = 0;
        }
    }
    
    
    
    /// <summary>
    /// Refreshes the button label and coin count from _displayState. The two exchange states look
    /// the same here; the price shows in both and only the hat animation tells them apart.
    /// PlayEffectCanClaim has no case, so the label PlayEffect set stays in place.
    /// </summary>
    private void UpdateView()
    {
        switch (_displayState)
        {
            case LotteryDisplayState.CanNotExchange:
                _priceObj.SetActive(true);
                _exchangeBtnText.gameObject.SetActive(false);
                _priceText.text = HalloweenConfig.halloweenLotteryPay.ToString();
                break;
            case LotteryDisplayState.CanExchange:
                _priceObj.SetActive(true);
                _exchangeBtnText.gameObject.SetActive(false);
                _priceText.text = HalloweenConfig.halloweenLotteryPay.ToString();
                
                break;
            case LotteryDisplayState.CanClaim:
                _priceObj.SetActive(false);
                _exchangeBtnText.gameObject.SetActive(true);
                _exchangeBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
                break;
            case LotteryDisplayState.PlayEffect:
                _priceObj.SetActive(false);
                _exchangeBtnText.gameObject.SetActive(true);
                _exchangeBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
                break;
        }
        // Runs for every state, so a call right after a draw already shows the reduced balance.
        _currentCoinText.text = GameManager.Instance.User.Halloween.Coin.ToString();
    }


    #region BASE
    
    /// <summary>
    /// Closes through OnClose whenever the base class allows escape, and returns true to report
    /// that the escape was handled.
    /// </summary>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        this.OnClose();
        return true;
    }
    
    /// <summary>
    /// Takes the sprite of the light or gray reference image and switches clicks with EnableBtn or
    /// DisableBtn.
    /// </summary>
    private void SetBtnState(bool canClcik)
    {
        _exchangeBtnBk.sprite = canClcik ? _lightBtnBk.sprite : _grayBtnBk.sprite;
        if (canClcik)
        {
            EnableBtn();
        }
        else
        {
            DisableBtn();
        }
    }
    #endregion

    #region 按钮点击事件
    /// <summary>
    /// 按钮点击
    /// </summary>
    public void OnClickBtn()
    {
        // Order matters here. The draw is rolled and coins are taken first. Then the state is set
        // to PlayEffect and the button is hidden, so a second click cannot start another draw
        // while the reveal runs. The prize is granted right after the reveal coroutine starts, so
        // it does not depend on the animation finishing.
        if (_displayState == LotteryDisplayState.CanExchange)
        {//YES ,  展示抽奖结果
            // GetAwardItem already updates the user's draw counters and big-prize records. If it
            // returns null, nothing is charged and the state stays CanExchange.
            HalloweenLotteryConfigItem awardItem = GetAwardItem();
            if (awardItem == null)
            {
                return;
            }
            StopPopupBubble();//关闭展示
            
            // A negative amount takes exactly one draw price from the balance before any prize is
            // granted.
            GameManager.Instance.User.Halloween.ChangeCoin(-HalloweenConfig.halloweenLotteryPay, true, HalloweenCoinGainType.Cheat);
            Tracker.Instance.TrackHallowmasTentDraw(_isAutoPopUp ? 0 : 1, 1, string.Empty);
            
            _displayState = LotteryDisplayState.PlayEffect;
            // With the state now PlayEffect, UpdateView switches the button to the claim label,
            // but _btnObj stays hidden until PopupAward turns it back on.
            UpdateView();
            _btnObj.SetActive(false);
            StartCoroutine(PopupAward(awardItem));
            GameManager.Instance.User.GainHalloweenLotteryAward(awardItem.awards);
            Tracker.Instance.TrackHallowmasTentDraw(_isAutoPopUp ? 0 : 1, 2, awardItem.id);
        }
        else if (_displayState == LotteryDisplayState.CanClaim || _displayState == LotteryDisplayState.PlayEffectCanClaim)
        {
            //YES ,  播放领取动画
            StartCoroutine(GainAward());
            // The glow effect is hidden at once. The prize views keep showing while GainAward
            // tweens them away.
            _awardEffect.SetActive(false);
        }
        else if (_displayState == LotteryDisplayState.CanNotExchange)
        {
            // Further clicks while the tip is up do nothing, so the 3-second timer is not
            // restarted.
            if (!_showNoMoneyTip)
            {
                ShowNoMoneyTipVisible(true);
                
                // The bubble preview stays stopped until Update closes the tip and restarts it.
                StopPopupBubble();
                _hatAnim.AnimationState.SetAnimation(0, "nangua1", true);
            }
        }
    }
    
    /// <summary>
    /// 展示抽奖结果
    /// </summary>
    /// <returns></returns>
    IEnumerator PopupAward(HalloweenLotteryConfigItem awardItem)
    {
        // Makes the prize container active but, a few lines below, sets its scale to zero, so
        // nothing shows until the scale tween.
        _awardObj.gameObject.SetActive(true);
        _hatAnim.AnimationState.SetAnimation(0, "liangnangua2", false);
        _youlingAnim.gameObject.SetActive(true);
        // Advances the freshly activated skeleton by zero time before its entrance animation is
        // set.
        _youlingAnim.Update(0);
        _youlingAnim.AnimationState.SetAnimation(0, "youling_jinchang", false);
        _oneAward00.transform.position = _oneAward00StartPos.position;
        _oneAward00.transform.localScale = Vector3.one;
        _threeAward01.transform.position = _threeAward01StartPos.position;
        _threeAward01.transform.localScale = Vector3.one;
        _threeAward02.transform.position = _threeAward02StartPos.position;
        _threeAward02.transform.localScale = Vector3.one;
        _twoAward00.transform.position = _twoAward00StartPos.position;
        _twoAward00.transform.localScale = Vector3.one;
        _twoAward01.transform.position = _twoAward01StartPos.position;
        _twoAward01.transform.localScale = Vector3.one;

        _awardObj.transform.localScale = Vector3.zero;

        // The layouts below handle only one to three prizes. Any other count logs the id and ends
        // the reveal early, before the button is turned back on.
        if (awardItem.awards.Count == 0 || awardItem.awards.Count > 3)
        {
            Debug.Log("The award's count is not correct! awardItem;s id : " + awardItem.id);
            yield break;
        }
        //奖励数量为1
        if (awardItem.awards.Count == 1)
        {
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);
            _oneAward00.gameObject.SetActive(true);
            _threeAward01.gameObject.SetActive(false);
            _threeAward02.gameObject.SetActive(false);
            if (_oneAward00View == null)
            {
                _oneAward00View =
                    AssetUtility.CreateAwardItem(awardItem.awards[0], _oneAward00.transform, 1f);
            }
            else
            {
                _oneAward00View.UpdateData(awardItem.awards[0], 1f);
            }
            _oneAward00View.RecoverAlpha();
        }
        //奖励数量为2
        else if (awardItem.awards.Count == 2)
        {
            _oneAwardObj.SetActive(false);
            _twoAwardObj.SetActive(true);
            if (_doubleAward01View == null)
            {
                _doubleAward01View =
                    AssetUtility.CreateAwardItem(awardItem.awards[0], _twoAward00.transform, 1f);
            }
            else
            {
                _doubleAward01View.UpdateData(awardItem.awards[0], 1f);
            }
            _doubleAward01View.RecoverAlpha();
            
            if (_doubleAward02View == null)
            {
                _doubleAward02View =
                    AssetUtility.CreateAwardItem(awardItem.awards[1], _twoAward01.transform, 1f);
            }
            else
            {
                _doubleAward02View.UpdateData(awardItem.awards[1], 1f);
            }
            _doubleAward02View.RecoverAlpha();
        }
        //奖励数量为3
        else if (awardItem.awards.Count == 3)
        {
            // The three-prize layout reuses the one-prize container. awards[1] goes into the
            // centre slot _oneAward00, and awards[0] and awards[2] go into the side slots.
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);
            _oneAward00.gameObject.SetActive(true);
            _threeAward01.gameObject.SetActive(true);
            _threeAward02.gameObject.SetActive(true);
            if (_oneAward00View == null)
            {
                _oneAward00View =
                    AssetUtility.CreateAwardItem(awardItem.awards[1], _oneAward00.transform, 1f);
            }
            else
            {
                _oneAward00View.UpdateData(awardItem.awards[1], 1f);
            }
            _oneAward00View.RecoverAlpha();
            
            if (_threeAward01View == null)
            {
                _threeAward01View =
                    AssetUtility.CreateAwardItem(awardItem.awards[0], _threeAward01.transform, 1f);
            }
            else
            {
                _threeAward01View.UpdateData(awardItem.awards[0], 1f);
            }
            _threeAward01View.RecoverAlpha();
            
            if (_threeAward02View == null)
            {
                _threeAward02View =
                    AssetUtility.CreateAwardItem(awardItem.awards[2], _threeAward02.transform, 1f);
            }
            else
            {
                _threeAward02View.UpdateData(awardItem.awards[2], 1f);
            }
            _threeAward02View.RecoverAlpha();
        }
        
        // Timeline of the 3-second reveal: 0.5 s container scale-in, 0.5 s effect scale-in, then
        // the remaining 3 - 0.5 - 0.5 = 2 s before claiming switches to CanClaim.
        float scaleTime = 0.5f;
        float moshumao2AnimLength = 3f;
        _awardObj.gameObject.RunAction(new MTScaleTo(scaleTime,  1));
        yield return new WaitForSeconds(scaleTime);
        
        _awardEffect.SetActive(true);
        _awardEffect.transform.localScale = Vector3.zero;
        float effectScaleTime = 0.5f;
        _awardEffect.RunAction(new MTScaleTo(effectScaleTime, 1.2f));
        yield return new WaitForSeconds(effectScaleTime);
        // From here a click can claim early. GainAward sets PlayEffect at once, so the check after
        // the wait fails and does not overwrite the claim in progress.
        _displayState = LotteryDisplayState.PlayEffectCanClaim;
        _btnObj.SetActive(true);
        yield return new WaitForSeconds(moshumao2AnimLength - scaleTime - effectScaleTime);
        if (_displayState == LotteryDisplayState.PlayEffectCanClaim)
        {
            _displayState = LotteryDisplayState.CanClaim;
            // Reached only if nobody claimed during the last 2 seconds. It loops the ghost idle
            // animation and refreshes the label.
            _youlingAnim.AnimationState.SetAnimation(0, "youling_xunhuan", true);
            UpdateView();
        }
    }

    /// <summary>
    /// 领取奖励
    /// </summary>
    /// <returns></returns>
    IEnumerator GainAward()
    {
        // Set before the first yield, so a click during the 1-second fly hits no branch of
        // OnClickBtn, and a reveal that is still waiting sees a state other than
        // PlayEffectCanClaim.
        _displayState = LotteryDisplayState.PlayEffect;
        float flyTime = 1f;
        // All five slots fly and shrink whichever layout was shown. Inactive slots are tweened too
        // but stay invisible.
        _oneAward00.transform.DOMoveY(_awardFlyPos.position.y, flyTime).SetEase(_awardFlyCurve);
        _oneAward00.transform.DOScale(0.6f, flyTime);
        if (_oneAward00View!=null)
        {
            _oneAward00View.DoFade(0, flyTime);
        }
        
        _threeAward01.transform.DOMoveY(_awardFlyPos.position.y, flyTime).SetEase(_awardFlyCurve);
        _threeAward01.transform.DOScale(0.6f, flyTime);
        if (_threeAward01View!=null)
        {
            _threeAward01View.DoFade(0, flyTime);
        }
        
        _threeAward02.transform.DOMoveY(_awardFlyPos.position.y, flyTime).SetEase(_awardFlyCurve);
        _threeAward02.transform.DOScale(0.6f, flyTime);
        if (_threeAward02View!=null)
        {
            _threeAward02View.DoFade(0, flyTime);
        }
        
        _twoAward00.transform.DOMoveY(_awardFlyPos.position.y, flyTime).SetEase(_awardFlyCurve);
        _twoAward00.transform.DOScale(0.6f, flyTime);
        if (_doubleAward01View!=null)
        {
            _doubleAward01View.DoFade(0f, flyTime);
        }
        
        _twoAward01.transform.DOMoveY(_awardFlyPos.position.y, flyTime).SetEase(_awardFlyCurve);
        _twoAward01.transform.DOScale(0.6f, flyTime);
        if (_doubleAward02View!=null)
        {
            _doubleAward02View.DoFade(0, flyTime);
        }
        
        _youlingAnim.AnimationState.SetAnimation(0, "youling_chuchang", false);
        yield return new WaitForSeconds(flyTime);
        // After the fly the container is hidden. The slots stay moved and scaled until the next
        // open or reveal resets them.
        _awardObj.gameObject.SetActive(false);
        
        // The balance already includes this draw's charge and any coins the prize granted, so the
        // next state reflects the current total.
        if (GameManager.Instance.User.Halloween.Coin >= HalloweenConfig.halloweenLotteryPay)
        {//金币足够，可以换则亮
            _displayState = LotteryDisplayState.CanExchange;
        }
        else
        {
            _displayState = LotteryDisplayState.CanNotExchange;
        }
        
        if (_displayState == LotteryDisplayState.CanExchange)
        {//金币足够，可以换则亮
            _hatAnim.AnimationState.SetAnimation(0, "liangnangua1", true);
        }
        else
        {
            _hatAnim.AnimationState.SetAnimation(0, "nangua1", true);
        }
        
        //泡泡动画
        StartPopupBubbleAward();
        
        ShowNoMoneyTipVisible(false);
        UpdateView();
    }


    /// <summary>
    /// 关闭界面
    /// </summary>
    public void OnClose()
    {
        // Hands this panel to PopupPanelManager to be hidden with the Close type.
        PopupPanelManager.Current.HideHalloweenLotteryBox(this, PopupPanelCloseType.Close);
    }
    /// <summary>
    /// 开启点击
    /// </summary>
    private void EnableBtn()
    {
        // Index 0 is the first listener set up on the button in the inspector. RuntimeOnly lets it
        // fire in play mode, and Off in DisableBtn stops it even if the button is clicked.
        _exchangeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
        _exchangeBtn.enabled = true;
        _exchangeBtn.interactable = true;
    }

    /// <summary>
    /// 关闭点击
    /// </summary>
    private void DisableBtn()
    {
        _exchangeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        _exchangeBtn.enabled = false;
        _exchangeBtn.interactable = false;
    }
    #endregion

    #region 抽奖奖励获取

    /// <summary>
    /// 获取奖励
    /// </summary>
    /// <returns></returns>
    public HalloweenLotteryConfigItem GetAwardItem()
    {
        // hasExchangeTimes counts every draw and selects the next scripted beginner prize.
        // bigAwardTimes counts draws since the last big prize (type 1) and triggers the guaranteed
        // big draw.
        int hasExchangeTimes = GameManager.Instance.User.Halloween.LotteryHasExchangeTimes;
        int bigAwardTimes = GameManager.Instance.User.Halloween.LotteryNoBigAwardTimes;

        //获取新手奖励
        if (hasExchangeTimes < HalloweenConfig.halloweenLotteryNewAward.Count)
        {
            // Beginner draws follow halloweenLotteryNewAward in order. The nth draw (from 0) uses
            // the id at index n. Being a beginner draw, it increments the no-big-prize counter
            // even when the item is type 1.
            string awardItemStr = HalloweenConfig.halloweenLotteryNewAward[hasExchangeTimes];
            for (int i = 0; i < HalloweenLotteryConfig.Instance.items.Count; i++)
            {
                if (HalloweenLotteryConfig.Instance.items[i].id == awardItemStr)
                {
                    if (HalloweenLotteryConfig.Instance.items[i].type == 1)
                    {//添加到领取列表
                        GameManager.Instance.User.Halloween.AddLotteryHasGotAwardListItem(awardItemStr);
                    }

                    GameManager.Instance.User.Halloween.AddLotteryNoBigAwardTimes(1);
                    GameManager.Instance.User.Halloween.AddLotteryHasExchangeTimes(1);
                    return HalloweenLotteryConfig.Instance.items[i];
                }
            }
            
            // An id missing from the config only logs. The draw then falls through to the normal
            // selection below, with the counters not yet changed.
            DebugEx.Log("LotteryDebug", "halloweenLotteryNewAward is not exist。 id ： " + awardItemStr, Color.red);
        }
        
        
        
        // Guaranteed draw: once bigAwardTimes reaches halloweenLotteryType1MaxTime, the pool is
        // limited to type 1 items not yet won whose awards CanAwardGain accepts. For example, with
        // a limit of 10 and the counter at 10, this draw takes that pool.
        int itemCount = HalloweenLotteryConfig.Instance.items.Count;
        List<HalloweenLotteryConfigItem> canGainAwardList = new List<HalloweenLotteryConfigItem>();
        //获取大奖轮数
        if (bigAwardTimes >= HalloweenConfig.halloweenLotteryType1MaxTime)
        {//大奖获取轮数已经达到最大
            DebugEx.Log("LotteryDebug", "This times need Gain Big award. bigAwardTimes : " + bigAwardTimes, Color.green);
            for (int i = 0; i < itemCount; i++)
            {
                //type == 1 类型为大奖，判断是否领取过，且领取条件物品足够
                if (
                    (HalloweenLotteryConfig.Instance.items[i].type == 1 ) 
                    && (!GameManager.Instance.User.Halloween.LotteryHasGotAwardList.Contains(HalloweenLotteryConfig.Instance.items[i].id)) 
                    && HalloweenManager.CanAwardGain(HalloweenLotteryConfig.Instance.items[i].awards)
                )
                {
                    canGainAwardList.Add(HalloweenLotteryConfig.Instance.items[i]);
                }
            }
            if (canGainAwardList.Count != 0)
            {
                // Picks from the eligible big prizes with the full range of list indices passed to
                // MTRandom. It records the win, resets the big-prize counter to 0 and counts the
                // draw.
                int i  = MTRandom.GetRandomInt(0, canGainAwardList.Count - 1);
                DebugEx.Log("LotteryDebug", "Random big award. id : " + canGainAwardList[i].id, Color.green);
                if (canGainAwardList[i].type == 1)
                {//添加到领取列表
                    GameManager.Instance.User.Halloween.AddLotteryHasGotAwardListItem(canGainAwardList[i].id);
                }
                GameManager.Instance.User.Halloween.LotteryNoBigAwardTimes = 0;
                GameManager.Instance.User.Halloween.AddLotteryHasExchangeTimes(1);
                return canGainAwardList[i];
            }
            // No eligible big prize leaves canGainAwardList empty, so the weighted pool below
            // starts from an empty list, as it does on every path that reaches it.
            DebugEx.Log("LotteryDebug", "There is not big award can Gain!!", Color.green);
        }

        
        // Weighted pool: every item whose awards CanAwardGain accepts, except type 1 items already
        // won. totalWeight is the sum of their weights.
        int totalWeight = 0;
        for (int i = 0; i < HalloweenLotteryConfig.Instance.items.Count; i++)
        {
            HalloweenLotteryConfigItem tempItem = HalloweenLotteryConfig.Instance.items[i];
            if (HalloweenManager.CanAwardGain(tempItem.awards))
            { //类型不是大奖，领取条件物品足够
                if ((HalloweenLotteryConfig.Instance.items[i].type != 1) 
                    || (!GameManager.Instance.User.Halloween.LotteryHasGotAwardList.Contains(HalloweenLotteryConfig.Instance.items[i].id)))
                {
                    canGainAwardList.Add(tempItem);
                    totalWeight += tempItem.weights;
                }
            }
        }

        // An empty pool returns null, and OnClickBtn then skips charging coins.
        if (canGainAwardList.Count == 0)
        {
            Debug.LogError("CanGainAwardList is null!!!");
            return null;
        }
        
        
        // Walks the pool and subtracts each weight until the draw reaches zero or below. With
        // weights 5, 3 and 2 and a draw of 7: 7 - 5 = 2, then 2 - 3 = -1, so the second item wins.
        int random = MTRandom.GetRandomInt(1, totalWeight);
        for (int i = 0; i < canGainAwardList.Count; i++)
        {
            random -= canGainAwardList[i].weights;
            if (random <= 0)
            {
                DebugEx.Log("LotteryDebug", "RandomAward's id : " + canGainAwardList[i].id, Color.green);
                // A type 1 win records the id and resets the counter for the guaranteed draw. Any
                // other win adds one to that counter.
                if (canGainAwardList[i].type == 1)
                {//添加到领取列表
                    GameManager.Instance.User.Halloween.AddLotteryHasGotAwardListItem(canGainAwardList[i].id);
                    
                    //大奖的时候，重置记录
                    GameManager.Instance.User.Halloween.LotteryNoBigAwardTimes = 0;
                }
                else
                {
                    GameManager.Instance.User.Halloween.AddLotteryNoBigAwardTimes(1);
                }

                GameManager.Instance.User.Halloween.AddLotteryHasExchangeTimes(1);
                return canGainAwardList[i];
                
            }
        }
        
        // Reached only if subtracting every weight never brings the draw to zero or below.
        Debug.LogError("There must be some thing wrong!!");
        return null;
    }

    #endregion


    #region 泡泡动画文字动画展示
    
    /// <summary>
    /// Stop flag polled by ExectPopupBubble on every step of its loop.
    /// </summary>
    private bool _stopPopupBubble = false;

    /// <summary>
    /// Clears the flag and starts a new bubble loop coroutine. Each call starts another loop.
    /// </summary>
    private void StartPopupBubbleAward()
    {
        _stopPopupBubble = false;
        StartCoroutine(ExectPopupBubble());
    }

    /// <summary>
    /// Only sets the flag. The running loop hides all bubbles and ends at its next step.
    /// </summary>
    private void StopPopupBubble()
    {
        _stopPopupBubble = true;
        
    }
    
    /// <summary>
    /// 泡泡展示动画
    /// </summary>
    /// <returns></returns>
    IEnumerator ExectPopupBubble()
    {
        
        //记录居右未重复资源
        List<int> awardList = new List<int>();
        
        //获取需要展示的图集
        int itemCount = HalloweenLotteryConfig.Instance.items.Count;
        // Collects the distinct system ids of all prizes in config order, so a prize that appears
        // in several items is shown once per cycle.
        for (int i = 0; i < itemCount; i++)
        {
            List<SystemAwardItem> awards = HalloweenLotteryConfig.Instance.items[i].awards;
            for (int index = 0; index < awards.Count; index++)
            {
                int awardId = UserModel.GetSystemId(awards[index].type, awards[index].subType);
                if (!awardList.Contains(awardId))
                {
                    awardList.Add(awardId);
                }
            }
        }
        
        //隐藏所有奖励
        for (int i = 0; i < _popAwardObj.Length; i++)
        {
            _popAwardObj[i].SetActive(false);
        }

        // Each cycle takes 2 s. After 0.3 s one bubble pops in slot currentIndex with id
        // currentAwardIndex modulo the id count. With 3 slots and 5 ids, cycle k uses slot k % 3
        // and id k % 5.
        int currentIndex = 0;
        int currentAwardIndex = 0;
        float popStartTime = 0.3f;
        float intervalTime = 2f;
        float lastTime = 0;
        bool _hasPopUp = false;
        while (true)
        {
            if (_stopPopupBubble)
            {
                //隐藏所有奖励
                for (int i = 0; i < _popAwardObj.Length; i++)
                {
                    _popAwardObj[i].SetActive(false);
                }
                yield break;
            }
            
            lastTime += Time.deltaTime;
            if (lastTime > popStartTime && !_hasPopUp)
            {
                // type and subType start with placeholder values and are filled in by
                // GetTypeBySystemId. Only type is used: StartBomb items show the limit tip.
                SysteItemType type = SysteItemType.Diamond;
                int subType = 1;
                UserModel.GetTypeBySystemId(awardList[currentAwardIndex % awardList.Count], out type, out subType);
                PlayBubbleAnim(currentIndex , AssetUtility.GetSystemAwardSprite(awardList[currentAwardIndex % awardList.Count]), type == SysteItemType.StartBomb);
                _hasPopUp = true;
            }
            else if (lastTime >= intervalTime)
            {
                lastTime = 0;
                currentIndex = (currentIndex + 1) % _popAwardObj.Length;
                //下一轮
                currentAwardIndex++;
                _hasPopUp = false;
                
            }
            yield return new WaitForFixedUpdate();
            
        }
    }
    
    /// <summary>
    /// 展示一个泡泡
    /// </summary>
    /// <param name="index"></param>
    /// <param name="sprite"></param>
    private void PlayBubbleAnim(int index, Sprite sprite, bool isShowLimitTip)
    {
        // A bubble lives about 1.4 s: a 1 s move with OutBack easing, then a 0.4 s fade-out that
        // deactivates it, which is shorter than the 2 s cycle.
        _popAwardObj[index].SetActive(true);

        MTFiniteTimeAction action = new MTCallFunc(() =>
        {
            Transform startTrans = _popAwardStartTrans[index];
            Transform endTrans = _popAwardEndTrans[index];
            _popAwardLimitTip[index].gameObject.SetActive(isShowLimitTip);
            _popAwardIcon[index].sprite = sprite;
            _popAwardIcon[index].transform.parent.position = startTrans.position;
            // The near-instant fades back to 1 undo the zero alpha left by the last fade-out,
            // since slots are reused.
            _popAwardIcon[index].DOFade(1, 0.01f);
            _popAwardBk[index].DOFade(1, 0.01f);
            _popAwardLimitTip[index].DOFade(1, 0.01f);
            _popAwardIcon[index].transform.parent.DOMove(endTrans.position, 1f).SetEase(Ease.OutBack).OnComplete( () =>
            {
                _popAwardIcon[index].DOFade(0, 0.4f).OnComplete(() =>
                {//从新回到开始位置
                    _popAwardObj[index].SetActive(false);
                }); 
                _popAwardBk[index].DOFade(0, 0.4f); 
                _popAwardLimitTip[index].DOFade(0, 0.4f); 
            });
            
        });
        gameObject.RunActions(action);
    }
    

    /// <summary>
    /// 自动轮循动画展示
    /// </summary>
    private void AutoAnim()
    {
        // Builds the same distinct id list as ExectPopupBubble and returns early if it is empty.
        autoAnimTargetIndex = 0;
        //获取展示内容
        List<int> awardList = new List<int>();
        
        //获取需要展示的图集
        int itemCount = HalloweenLotteryConfig.Instance.items.Count;
        for (int i = 0; i < itemCount; i++)
        {
            List<SystemAwardItem> awards = HalloweenLotteryConfig.Instance.items[i].awards;
            for (int index = 0; index < awards.Count; index++)
            {
                int awardId = UserModel.GetSystemId(awards[index].type, awards[index].subType);
                if (!awardList.Contains(awardId))
                {
                    awardList.Add(awardId);
                }
            }
        }

        if (awardList.Count == 0)
        {
            return;
        }

        List<Sprite> sprites = new List<Sprite>();
            for (int i = 0; i < awardList.Count; i++)
        {
            sprites.Add(AssetUtility.GetSystemAwardSprite(awardList[i]));
        }

        // Even entries hold a call that shows sprite i / 2, and odd entries hold a 1.833 s delay.
        // For 4 sprites that is 8 actions: call 0, delay, call 1, delay, and so on.
        MTFiniteTimeAction[] actions = new MTFiniteTimeAction[sprites.Count * 2];
        for (int i = 0; i < sprites.Count * 2; i++)
        {
            if (i % 2 != 0)
            {
                actions[i] = new MTDelayTime(1.833f);
            }
            else
            {
                DebugEx.Log("HalloweenLottery :: AutoAnim", "Play auto anim , index = " + i/2, Color.red);
                int index = i / 2;
                actions[i] = new MTCallFunc(() =>
                {
                    Transform startTrans = _popAwardStartTrans[autoAnimTargetIndex];
                    Transform endTrans = _popAwardEndTrans[autoAnimTargetIndex];
                    
                    _popAwardIcon[i%2].sprite = sprites[index];
                    
                    _popAwardIcon[i % 2].transform.parent.position = startTrans.position;
                    _popAwardIcon[i % 2].DOFade(1, 0.01f);
                    _popAwardIcon[i % 2].transform.parent.DOMove(endTrans.position, 1f).SetEase(Ease.OutBack).OnComplete( () =>
                        {
                            _popAwardIcon[i % 2].DOFade(0, 0.4f);
                        });
                    // Advances the shared target index after each call and wraps to 0 at the last
                    // icon index.
                    if (autoAnimTargetIndex == _popAwardIcon.Length-1)
                    {
                        autoAnimTargetIndex = 0;
                    }
                    else
                    {
                        autoAnimTargetIndex ++;
                    }
                });
                
            }

        }

        // Passes the whole alternating call-and-delay array to RunActions on this object.
        gameObject.RunActions(actions);
    }
    #endregion
}
