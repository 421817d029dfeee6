/*
 * Runs the circus coin lottery popup: the player pays a fixed coin price for one draw, sees the
 * prize revealed, then claims it to return to the idle screen. OnShowEffectStart and GainAward set
 * _displayState from the coin balance, and OnClickBtn branches on that state to draw, claim or
 * show the out-of-coin tip. A draw calls GetAwardItem, which picks an item and updates the user's
 * lottery counters; OnClickBtn then deducts coins, grants the awards and starts the PopupAward
 * coroutine. The floating award bubbles run in a separate coroutine that ends when
 * _stopPopupBubble is set and restarts through StartPopupBubbleAward.
 */
using System.Collections;
using System.Collections.Generic;
using QuabeRex;
using System;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Actions;
using DG.Tweening;

public class CircusLotteryBox : PopupPanel
{
    #region 动画界面组件相关
    /// <summary>
    /// Hat animation on track 0: moshumao2 loops while idle, moshumao1 loops while the out-of-coin
    /// tip shows or an award waits to be claimed, and moshumao3 plays once when a draw starts.
    /// </summary>
    [SerializeField]
    private Spine.Unity.SkeletonGraphic _hatAnim;

    /// <summary>
    /// Centre prize slot, used alone for a one-award prize and as the middle of a three-award
    /// prize.
    /// </summary>
    [SerializeField]
    private GameObject _oneAward00;

    /// <summary>
    /// Side slots, shown only for three-award prizes.
    /// </summary>
    [SerializeField]
    private GameObject _threeAward01;

    [SerializeField]
    private GameObject _threeAward02;

    /// <summary>
    /// Each view is created the first time its slot is filled and reused through UpdateData on
    /// later draws, so a slot never holds more than one view.
    /// </summary>
    private AwardItemDisplay _oneAward00View;
    private AwardItemDisplay _threeAward01View;
    private AwardItemDisplay _threeAward02View;

    /// <summary>
    /// Slots used only when a prize has exactly two awards.
    /// </summary>
    [SerializeField]
    private GameObject _doubleAward01;

    [SerializeField]
    private GameObject _doubleAward02;

    private AwardItemDisplay _doubleAward01View;
    private AwardItemDisplay _doubleAward02View;

    /// <summary>
    /// Bubble slots; PlayBubbleAnim indexes the icon, limit tip, background, start and end arrays
    /// with the same slot number, so each of them must be at least as long as this one.
    /// </summary>
    [SerializeField]
    private GameObject[] _popAwardObj;

    [SerializeField]
    private Image[] _popAwardIcon;

    [SerializeField]
    private Image[] _popAwardLimitTip;

    [SerializeField]
    private UnityEngine.UI.Image[] _popAwardBk;

    [SerializeField]
    private Transform[] _popAwardStartTrans;

    [SerializeField]
    private Transform[] _popAwardEndTrans;

    /// <summary>
    /// Reveal container, scaled to zero on open and at the start of each draw, then scaled up to 1
    /// by PopupAward.
    /// </summary>
    [SerializeField]
    private Transform _awardObj;

    /// <summary>
    /// _oneAwardObj holds the one- and three-award layouts and _twoAwardObj the two-award layout;
    /// for one, two or three awards PopupAward shows exactly one of them.
    /// </summary>
    [SerializeField]
    private GameObject _oneAwardObj;

    [SerializeField]
    private GameObject _twoAwardObj;

    /// <summary>
    /// Glow behind the revealed prize; hidden on open and on claim, shown and scaled to 1.2 during
    /// the reveal.
    /// </summary>
    [SerializeField]
    private GameObject _awardEffect;
    #endregion

    #region 界面UI相关
    [SerializeField]
    private Button _exchangeBtn;

    [SerializeField]
    private Image _exchangeBtnBk;

    [SerializeField]
    private Text _exchangeBtnText;

    [SerializeField]
    private Text _priceText;

    [SerializeField]
    private GameObject _priceObj;

    [SerializeField]
    private Text _noMoneyTip;

    [SerializeField]
    private Text _tipText;

    /// <summary>
    /// Hidden while the reveal plays, so no click can arrive mid-draw, and shown again once the
    /// prize can be claimed.
    /// </summary>
    [SerializeField]
    private GameObject _btnObj;

    [SerializeField]
    private Text _currentCoinText;


    //out of coin 文本显示时间
    private float _noMoneyTipTime = 3.0f;

    /// <summary>
    /// Button modes. CanNotExchange and CanExchange look the same and differ only in what a click
    /// does; PlayEffect covers the first second of the reveal; PlayEffectCanClaim allows an early
    /// claim while the reveal wait continues; CanClaim follows once the full three seconds have
    /// run.
    /// </summary>
    private enum LotteryDisplayState
    {
        CanNotExchange = 1,
        CanExchange = 2,
        CanClaim = 3,
        PlayEffect = 4,
        PlayEffectCanClaim = 5
    }
    /// <summary>
    /// Recomputed from the coin balance each time the popup opens.
    /// </summary>
    private LotteryDisplayState _displayState = LotteryDisplayState.CanNotExchange;
    #endregion

    #region 动画与公共逻辑
    /// <summary>
    /// Slot index AutoAnim rotates through for its start and end positions, wrapping to 0 after the
    /// last icon.
    /// </summary>
    private int autoAnimTargetIndex;

    /// <summary>
    /// True when the popup was opened automatically; the tracker receives 0 for automatic opens and
    /// 1 for manual ones.
    /// </summary>
    private bool _isAutoPopUp;

    /// <summary>
    /// Out-of-coin tip timer: while _showNoMoneyTip is true, Update adds frame time to _lastTime
    /// and hides the tip once it reaches _noMoneyTipTime.
    /// </summary>
    private bool _showNoMoneyTip = false;
    private float _lastTime = 0f;
    /// <summary>
    /// Polled on every step of ExectPopupBubble, which hides all bubbles and ends when it finds
    /// this true.
    /// </summary>
    private bool _stopPopupBubble = false;

    /// <summary>
    /// Prepares the popup each time it is shown: hides the reveal, localizes the texts, picks the
    /// button mode from the coin balance, and starts the idle hat loop and the bubbles. The show
    /// data must be a CircusLotteryBoxParamInfo, since paramData is read without a null check.
    /// </summary>
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _awardObj.transform.localScale = Vector3.zero;
        _noMoneyTip.text = LangConfig.Current.GetLangByKey("tastyCircus.lotteryOutOfCoin.desc");
        _tipText.text = LangConfig.Current.GetLangByKey("tastyCircus.lottery.desc");

        if (GameManager.Instance.User.TastyCircus.Coin >= TastyCircusConfig.tastyCircusLotteryPay)
        {
            _displayState = LotteryDisplayState.CanExchange;
        }
        else
        {
            _displayState = LotteryDisplayState.CanNotExchange;
        }

        _btnObj.SetActive(true);

        CircusLotteryBoxParamInfo paramData = _popupPanelAnimInfo.data as CircusLotteryBoxParamInfo;
        _isAutoPopUp = paramData.isAutoPop;

        _hatAnim.AnimationState.SetAnimation(0, "moshumao2", true);
        StartPopupBubbleAward();

        ShowNoMoneyTipVisible(false);

        // Tracker stage 0 is logged on open, 1 after payment and 2 together with the drawn item
        // id.
        Tracker.Instance.TrackTentDraw((_isAutoPopUp ? 0 : 1), 0);

        _awardEffect.SetActive(false);
        UpdateView();
    }

    /// <summary>
    /// Ends the out-of-coin tip after three seconds and returns the hat and bubbles to idle, since
    /// OnClickBtn stopped both when the tip appeared.
    /// </summary>
    void Update()
    {
        if (_showNoMoneyTip)
        {
            _lastTime = _lastTime + Time.deltaTime;
            if (_lastTime >= _noMoneyTipTime)
            {
                ShowNoMoneyTipVisible(false);
                _hatAnim.AnimationState.SetAnimation(0, "moshumao2", true);
                StartPopupBubbleAward();
            }
        }
    }

    /// <summary>
    /// Both branches reset _lastTime, so each new tip gets the full three seconds.
    /// </summary>
    private void ShowNoMoneyTipVisible(bool isVisible)
    {
        if (isVisible)
        {
            _showNoMoneyTip = true;
            _lastTime = 0f;
            _noMoneyTip.gameObject.SetActive(true);
        }
        else
        {
            _noMoneyTip.gameObject.SetActive(false);
            _showNoMoneyTip = false;
            _lastTime = 0f;
        }
    }
    /// <summary>
    /// Sets the button contents for the current mode: both exchange modes show the price, while
    /// PlayEffect and CanClaim show the localized claim label. PlayEffectCanClaim falls to the
    /// default case and leaves the button as it was; the coin counter is refreshed in every case.
    /// </summary>
    private void UpdateView()
    {
        switch (_displayState)
        {
            case LotteryDisplayState.CanNotExchange:
                _priceObj.SetActive(true);
                _exchangeBtnText.gameObject.SetActive(false);
                _priceText.text = TastyCircusConfig.tastyCircusLotteryPay.ToString();
                break;
            case LotteryDisplayState.CanExchange:
                _priceObj.SetActive(true);
                _exchangeBtnText.gameObject.SetActive(false);
                _priceText.text = TastyCircusConfig.tastyCircusLotteryPay.ToString();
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
            default:
                break;
        }

        _currentCoinText.text = GameManager.Instance.User.TastyCircus.Coin.ToString();
    }
    #endregion

    /// <summary>
    /// Back or escape closes the popup whenever the base class allows it.
    /// </summary>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClose();
        return true;
    }

    //点击按钮
    public void OnClickBtn()
    {
        if (_displayState == LotteryDisplayState.CanExchange)
        {
            // GetAwardItem runs before the price is taken. It can return null when nothing is
            // drawable, and then no coins are spent and the popup stays as it is.
            CircusLotteryConfigItem awardItem = GetAwardItem();
            if (awardItem == null)
            {
                return;
            }

            // The bubble coroutine exits on its next step; GainAward starts a fresh one after the
            // claim.
            StopPopupBubble();
            // The price is deducted once per draw, only after a non-null item has been chosen.
            GameManager.Instance.User.TastyCircus.ChangeCoin(-TastyCircusConfig.tastyCircusLotteryPay, true, TastyCircusCoinGainType.TastyCircusLevelSucc);
            Tracker.Instance.TrackTentDraw((_isAutoPopUp ? 0 : 1), 1);

            // PlayEffect shows the claim label, but the button is hidden next, so no click arrives
            // until PopupAward shows it again.
            _displayState = LotteryDisplayState.PlayEffect;
            UpdateView();
            _btnObj.SetActive(false);

            StartCoroutine(PopupAward(awardItem));

            // Awards are granted here, when the draw is made and not when the player claims; the
            // claim step only closes the reveal.
            GameManager.Instance.User.GainTastyCircusLotteryAward(awardItem.awards);

            Tracker.Instance.TrackTentDraw((_isAutoPopUp ? 0 : 1), 2, awardItem.id);
            return;
        }

        if (_displayState == LotteryDisplayState.CanClaim || _displayState == LotteryDisplayState.PlayEffectCanClaim)
        {
            // Claiming during PlayEffectCanClaim also works; PopupAward's final check then sees
            // the changed mode and leaves the hat and mode alone.
            GainAward();
            _awardEffect.SetActive(false);
            return;
        }

        // The !_showNoMoneyTip test keeps repeated clicks from restarting the three-second tip.
        if (_displayState == LotteryDisplayState.CanNotExchange && !_showNoMoneyTip)
        {
            ShowNoMoneyTipVisible(true);
            StopPopupBubble();
            _hatAnim.AnimationState.SetAnimation(0, "moshumao1", true);

            return;
        }
    }

    /// <summary>
    /// Reveal sequence: fills the layout that matches the award count, scales the container in over
    /// 0.5 s, grows the glow over 0.5 s, then allows claiming. After a further 2 s, which completes
    /// the 3 s hat animation, it switches to CanClaim unless the player has already claimed.
    /// </summary>
    private IEnumerator PopupAward(CircusLotteryConfigItem awardItem)
    {
        _awardObj.gameObject.SetActive(true);
        _hatAnim.AnimationState.SetAnimation(0, "moshumao3", false);

        _awardObj.transform.localScale = Vector3.zero;

        // Counts outside 1 to 3 end the coroutine before any layout is filled or scaled.
        if (awardItem.awards.Count == 0 || awardItem.awards.Count > 3)
        {
            Debug.Log("The award's count is not correct! awardItem;s id : "+awardItem.id);
            yield break;
        }
        if (awardItem.awards.Count == 1)
        {
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);

            _oneAward00.SetActive(true);
            _threeAward01.SetActive(false);
            _threeAward02.SetActive(false);
            if (_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awardItem.awards[0], _oneAward00.transform);
            }
            else
            {
                _oneAward00View.UpdateData(awardItem.awards[0]);
            }
        }
        else if (awardItem.awards.Count == 2)
        {
            _oneAwardObj.SetActive(false);
            _twoAwardObj.SetActive(true);
            if (_doubleAward01View == null)
            {
                _doubleAward01View = AssetUtility.CreateAwardItem(awardItem.awards[0], _doubleAward01.transform);
            }
            else
            {
                _doubleAward01View.UpdateData(awardItem.awards[0]);
            }

            if (_doubleAward02View == null)
            {
                _doubleAward02View = AssetUtility.CreateAwardItem(awardItem.awards[1], _doubleAward02.transform);
            }
            else
            {
                _doubleAward02View.UpdateData(awardItem.awards[1]);
            }
        }
        else if (awardItem.awards.Count == 3)
        {
            // With three awards the middle item (index 1) goes in the centre slot and items 0 and
            // 2 in the side slots, so the config order maps to side, centre, side.
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);

            _oneAward00.SetActive(true);
            _threeAward01.SetActive(true);
            _threeAward02.SetActive(true);

            if (_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awardItem.awards[1], _oneAward00.transform);
            }
            else
            {
                _oneAward00View.UpdateData(awardItem.awards[1]);
            }

            if (_threeAward01View == null)
            {
                _threeAward01View = AssetUtility.CreateAwardItem(awardItem.awards[0], _threeAward01.transform);
            }
            else
            {
                _threeAward01View.UpdateData(awardItem.awards[0]);
            }

            if (_threeAward02View == null)
            {
                _threeAward02View = AssetUtility.CreateAwardItem(awardItem.awards[2], _threeAward02.transform);
            }
            else
            {
                _threeAward02View.UpdateData(awardItem.awards[2]);
            }
        }

        // Worked timing: 0.5 s of scaling plus 0.5 s of glow leaves 3.0 - 0.5 - 0.5 = 2.0 s of
        // waiting before the switch to CanClaim.
        float scaleTime = 0.5f;
        float moshumao2AnimLength = 3.0f;  
        _awardObj.gameObject.RunAction(new MTScaleTo(scaleTime,1));
      
        yield return new WaitForSeconds(scaleTime);

        _awardEffect.SetActive(true);
        _awardEffect.transform.localScale = Vector3.zero;
        float effectScaleTime = 0.5f;

        _awardEffect.RunAction(new MTScaleTo(effectScaleTime, 1.2f));

        yield return new WaitForSeconds(effectScaleTime);

        // From here the button is visible and a click claims, even though the reveal wait
        // continues.
        _displayState = LotteryDisplayState.PlayEffectCanClaim;
        _btnObj.SetActive(true);
        yield return new WaitForSeconds(moshumao2AnimLength - scaleTime - effectScaleTime);

        // If the player claimed during the wait, GainAward has already set an exchange mode, and
        // this check keeps the coroutine from overwriting it.
        if (_displayState == LotteryDisplayState.PlayEffectCanClaim )
        {
            _hatAnim.AnimationState.SetAnimation(0, "moshumao1", true);
            _displayState = LotteryDisplayState.CanClaim;
            UpdateView();
        }
    }

    /// <summary>
    /// Closes the reveal and returns to the idle screen. The mode is recomputed from the balance
    /// because the draw spent coins, and the bubbles restart because the draw stopped them.
    /// </summary>
    void GainAward()
    {
        _awardObj.gameObject.SetActive(false);

        if (GameManager.Instance.User.TastyCircus.Coin >= TastyCircusConfig.tastyCircusLotteryPay)
        {
            _displayState = LotteryDisplayState.CanExchange;
        }
        else
        {
            _displayState = LotteryDisplayState.CanNotExchange;
        }

        _hatAnim.AnimationState.SetAnimation(0, "moshumao2", true);
        StartPopupBubbleAward();

        ShowNoMoneyTipVisible(false);
        UpdateView();
    }

    /// <summary>
    /// The close button and CanEscape both go through the panel manager to hide this popup.
    /// </summary>
    public void OnClose()
    {
        PopupPanelManager.Current.HideCircusLotteryBox(this, PopupPanelCloseType.Close);
    }



    /// <summary>
    /// EnableBtn and DisableBtn switch the button's first persistent onClick listener (index 0)
    /// between runtime-only and off, and toggle enabled and interactable together.
    /// </summary>
    private void EnableBtn()
    {
        _exchangeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
        _exchangeBtn.enabled = true;
        _exchangeBtn.interactable = true;
    }

    private void DisableBtn()
    {
        _exchangeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        _exchangeBtn.enabled = false;
        _exchangeBtn.interactable = false;
    }

    /// <summary>
    /// 得到本次该抽到的奖励
    /// </summary>
    /// <returns></returns>
    public CircusLotteryConfigItem GetAwardItem()
    {

        // Chooses the item for this draw in three stages: the fixed new-award sequence, then a
        // guaranteed big (type 1) award once LotteryNoBigAwardTimes reaches the threshold, then a
        // weighted random pick. Type 1 items already won are left out of the later two stages.
        // Every non-null return has already advanced the user's counters, which is why OnClickBtn
        // charges the price only after a non-null result.
        int hasExchangeTimes = GameManager.Instance.User.TastyCircus.LotteryHasExchangeTimes;
        int bigAwardTimes = GameManager.Instance.User.TastyCircus.LotteryNoBigAwardTimes;


        //优先在新奖励中抽取
        if (hasExchangeTimes < TastyCircusConfig.tastyCircusLotteryNewAward.Count)
        {
            // The Nth draw uses entry N of the new-award list; with three entries, draws 0, 1 and
            // 2 take them in order and draw 3 moves on to the later stages.
            string awardId = TastyCircusConfig.tastyCircusLotteryNewAward[hasExchangeTimes];
            //先检查抽到的奖励在奖池配置表中能否找到
            for (int i = 0; i < CircusLotteryConfig.Instance.items.Count; i++)
            {
                if (CircusLotteryConfig.Instance.items[i].id == awardId)
                {
                    if (CircusLotteryConfig.Instance.items[i].type == 1)
                    {
                        GameManager.Instance.User.TastyCircus.AddLotteryHasGotAwardListItem(awardId);
                    }

                    // This stage adds one to the no-big-award count for every item, type 1
                    // included.
                    GameManager.Instance.User.TastyCircus.AddLotteryNoBigAwardTimes(1);
                    GameManager.Instance.User.TastyCircus.AddLotteryHasExchangeTimes(1);

                    return CircusLotteryConfig.Instance.items[i];
                }
            }

            // An id missing from the config falls through to the later stages for this draw.
            DebugEx.Log("QLM", "tastyCircusLotteryNewAward is not exist。 id ： " + awardId, Color.red);
        }

        int awardCount = CircusLotteryConfig.Instance.items.Count;
        // Shared by both later stages; the guaranteed stage returns whenever it adds anything, so
        // the weighted stage always starts from an empty list.
        List<CircusLotteryConfigItem> canGainAwardList = new List<CircusLotteryConfigItem>();

        //一段时间内不抽到大奖，则下次抽必中大奖
        if (bigAwardTimes >= TastyCircusConfig.tastyCircusLotteryType1MaxTime)
        {
            DebugEx.Log("QLM", "This times need Gain Big award. bigAwardTimes : " + bigAwardTimes, Color.green);

            for (int i = 0; i < awardCount; i++)
            {
                // Eligible big awards: type 1, not won before, and gainable according to
                // CanAwardGain.
                if (CircusLotteryConfig.Instance.items[i].type == 1 &&
                    !GameManager.Instance.User.TastyCircus.LotteryHasGotAwardList.Contains(CircusLotteryConfig.Instance.items[i].id) &&
                    TastyCircusManager.CanAwardGain(CircusLotteryConfig.Instance.items[i].awards))
                {
                    canGainAwardList.Add(CircusLotteryConfig.Instance.items[i]);
                }
            }

            if (canGainAwardList.Count != 0)
            {
                // Item weights are not used in this stage.
                int index = MTRandom.GetRandomInt(0, canGainAwardList.Count - 1);

                DebugEx.Log("QLM", "Random big award. id : " + canGainAwardList[index].id, Color.green);
                //添加抽到的奖励入已获得大奖列表
                if (canGainAwardList[index].type == 1)
                {
                    GameManager.Instance.User.TastyCircus.AddLotteryHasGotAwardListItem(canGainAwardList[index].id);
                }

                //重新记次数
                GameManager.Instance.User.TastyCircus.LotteryNoBigAwardTimes = 0;
                GameManager.Instance.User.TastyCircus.AddLotteryHasExchangeTimes(1);

                return canGainAwardList[index];
            }
            else
            {
                DebugEx.Log("QLM", "There is not big award can Gain!!", Color.green);
            }
        }


        //比率之外的奖励，触发概率后，在可抽到的奖励池中随机抽取一个奖励
        int totalWeights = 0;
        // Weighted pool: every gainable item except type 1 items already won; totalWeights is the
        // sum of their weights.
        for (int i = 0; i < CircusLotteryConfig.Instance.items.Count; i++)
        {
            CircusLotteryConfigItem item = CircusLotteryConfig.Instance.items[i];
            if (TastyCircusManager.CanAwardGain(item.awards))
            {
                if (CircusLotteryConfig.Instance.items[i].type == 1 &&
                    GameManager.Instance.User.TastyCircus.LotteryHasGotAwardList.Contains(CircusLotteryConfig.Instance.items[i].id))
                {
                    continue;
                }
                canGainAwardList.Add(item);
                totalWeights += item.weights;
            }
        }

        // An empty pool returns null to the caller, which then skips the draw.
        if (canGainAwardList.Count == 0)
        {
            Debug.LogError("CanGainAwardList is null!!!");
            return null;
        }

        // Walks the cumulative weights: with weights 3, 5, 2 (total 10) and randomNum 4, 4 - 3 = 1
        // stays positive, then 1 - 5 = -4 stops at the second item.
        int randomNum = MTRandom.GetRandomInt(1, totalWeights);
        for (int i = 0; i < canGainAwardList.Count; i++)
        {
            randomNum -= canGainAwardList[i].weights;

            if (randomNum <= 0)
            {
                DebugEx.Log("QLM", "RandomAward's id : " + canGainAwardList[i].id, Color.green);

                //添加抽到的奖励入已获得大奖列表  
                if (canGainAwardList[i].type == 1)
                {
                    GameManager.Instance.User.TastyCircus.AddLotteryHasGotAwardListItem(canGainAwardList[i].id);

                    //重新记次数
                    GameManager.Instance.User.TastyCircus.LotteryNoBigAwardTimes = 0;
                }
                else
                {
                    // Only a non-big pick advances the no-big-award count; a big pick resets it to
                    // 0 just above.
                    GameManager.Instance.User.TastyCircus.AddLotteryNoBigAwardTimes(1);
                }
                GameManager.Instance.User.TastyCircus.AddLotteryHasExchangeTimes(1);

                return canGainAwardList[i];
            }
        }
        // Reached only if randomNum stays above zero after every weight has been subtracted.
        Debug.LogError("There must be some thing wrong!!");

        return null;
    }

    /// <summary>
    /// Clears the stop flag and starts a new bubble loop; OnShowEffectStart, Update and GainAward
    /// call it when the hat returns to moshumao2.
    /// </summary>
    private void StartPopupBubbleAward()
    {
        _stopPopupBubble = false;
        StartCoroutine(ExectPopupBubble());
    }

    /// <summary>
    /// Only sets the flag; the bubble coroutine sees it on its next step and hides all slots
    /// itself.
    /// </summary>
    private void StopPopupBubble()
    {
        _stopPopupBubble = true;
    }

    /// <summary>
    /// Cycles award icons through the bubble slots until stopped. It collects each distinct system
    /// id from all config items, then adds frame time on every fixed step: 0.3 s into each 1.33 s
    /// period it launches one bubble, and at 1.33 s it resets the timer and moves on to the next
    /// slot and the next icon.
    /// </summary>
    private IEnumerator ExectPopupBubble()
    {
        //获得所有可以抽到的奖励列表 用于飘图标
        List<int> awardList = new List<int>();
        for (int i = 0; i < CircusLotteryConfig.Instance.items.Count; i++)
        {
            List<SystemAwardItem> awardItemList = CircusLotteryConfig.Instance.items[i].awards;
            for (int j = 0; j < awardItemList.Count; j++)
            {
                int systemId = UserModel.GetSystemId(awardItemList[j].type, awardItemList[j].subType);
                if (!awardList.Contains(systemId))
                {
                    awardList.Add(systemId);
                }
            }
        }

        // Starts with every slot hidden, so bubbles left over from a stopped loop do not linger.
        for (int i = 0; i < _popAwardObj.Length; i++)
        {
            _popAwardObj[i].SetActive(false);
        }

        int currentIndex = 0;
        int currentAwardIndex = 0;
        float popStartTime = 0.3f;
        float intervalTime = 1.33f;
        float lastTime = 0.0f;
        bool _hasPopUp = false;

        while (true)
        {
            if (_stopPopupBubble)
            {
                for (int i = 0; i < _popAwardObj.Length; i++)
                {
                    _popAwardObj[i].SetActive(false);
                }
                yield break;
            }

            lastTime = lastTime + Time.deltaTime;

            // _hasPopUp limits each period to a single bubble.
            if (lastTime > popStartTime && !_hasPopUp)
            {
                SysteItemType type = SysteItemType.Diamond;
                int subType = 1;
                // Icons cycle by modulo; with four ids, award indexes 0 to 5 show ids 0, 1, 2, 3,
                // 0, 1. The returned type marks StartBomb awards, which show the limit tip.
                UserModel.GetTypeBySystemId(awardList[currentAwardIndex % awardList.Count], out type, out subType);

                PlayBubbleAnim(currentIndex, AssetUtility.GetSystemAwardSprite(awardList[currentAwardIndex % awardList.Count]), type == SysteItemType.StartBomb);

                _hasPopUp = true;
            }
            else if (lastTime >= intervalTime)
            {
                lastTime = 0;
                // Slot numbers wrap the same way, so with three slots the bubbles go 0, 1, 2, 0.
                currentIndex = (currentIndex + 1) % _popAwardObj.Length;
                currentAwardIndex++;
                _hasPopUp = false;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Plays one bubble in a slot: sets the icon and limit tip, snaps the icon's parent to the
    /// slot's start point, fades in almost at once, moves to the end point over 1 s with an
    /// overshooting ease, then fades out over 0.4 s and hides the slot. All steps start inside an
    /// MTCallFunc run on this object.
    /// </summary>
    private void PlayBubbleAnim(int index, Sprite sprite, bool isShowLimitTip)
    {
        _popAwardObj[index].SetActive(true);

        MTFiniteTimeAction anim = new MTCallFunc(() => {
            Transform startTran = _popAwardStartTrans[index];
            Transform endTran = _popAwardEndTrans[index];
            _popAwardLimitTip[index].gameObject.SetActive(isShowLimitTip);
            _popAwardIcon[index].sprite = sprite;
            _popAwardIcon[index].transform.parent.position = startTran.position;
            _popAwardIcon[index].DOFade(1, 0.01f);
            _popAwardBk[index].DOFade(1, 0.01f);
            _popAwardLimitTip[index].DOFade(1, 0.01f);
            _popAwardIcon[index].transform.parent.DOMove(endTran.position, 1.0f).SetEase(Ease.OutBack).OnComplete(() => {
                _popAwardIcon[index].DOFade(0, 0.4f).OnComplete(() => {
                    _popAwardObj[index].SetActive(false);
                });
                _popAwardBk[index].DOFade(0, 0.4f);
                _popAwardLimitTip[index].DOFade(0, 0.4f);
            });
        });
        gameObject.RunActions(anim);
    }

    /// <summary>
    /// Builds one long action sequence that shows every distinct award icon in turn, alternating a
    /// call step with a 1.833 s delay, and rotates the start and end positions through
    /// autoAnimTargetIndex. It returns early when no config item has any awards.
    /// </summary>
    private void AutoAnim()
    {
        autoAnimTargetIndex = 0;

        //获得所有可以抽到的奖励列表 用于飘图标
        List<int> awardList = new List<int>();
        for (int i = 0; i < CircusLotteryConfig.Instance.items.Count; i++)
        {
            List<SystemAwardItem> awardItemList = CircusLotteryConfig.Instance.items[i].awards;
            for (int j = 0; j < awardItemList.Count; j++)
            {
                int systemId = UserModel.GetSystemId(awardItemList[j].type, awardItemList[j].subType);
                if (!awardList.Contains(systemId))
                {
                    awardList.Add(systemId);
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

        // Even indexes hold call steps for sprite i / 2 and odd indexes hold delays; three sprites
        // give six actions: call, delay, call, delay, call, delay.
        MTFiniteTimeAction[] anims = new MTFiniteTimeAction[sprites.Count * 2];
        for (int i = 0; i < sprites.Count * 2; i++)
        {
            if (i % 2 != 0)
            {
                anims[i] = new MTDelayTime(1.833f);
                continue;
            }

            DebugEx.Log("TastyCircusLottery :: AutoAnim", "Play auto anim , index = " + i / 2, Color.red);
            int index = i / 2;

            anims[i] = new MTCallFunc(() => {
                Transform startTran = _popAwardStartTrans[autoAnimTargetIndex];
                Transform endTran = _popAwardEndTrans[autoAnimTargetIndex];
                _popAwardIcon[i % 2].sprite = sprites[index];
                _popAwardIcon[i % 2].transform.parent.position = startTran.position;
                _popAwardIcon[i % 2].DOFade(1, 0.01f);
                _popAwardIcon[i % 2].transform.parent.DOMove(endTran.position, 1.0f).SetEase(Ease.OutBack).OnComplete(() => {
                    _popAwardIcon[i % 2].DOFade(0, 0.4f).OnComplete(() => {
                        if (index == sprites.Count - 1)
                        {
                            return;
                        }
                    });
                });

                // Wraps to 0 after the last icon, so with three icons the positions go 0, 1, 2, 0.
                if (autoAnimTargetIndex == _popAwardIcon.Length - 1)
                {
                    autoAnimTargetIndex = 0;
                }
                else
                {
                    autoAnimTargetIndex += 1;
                }
            });
        }
        gameObject.RunActions(anims);
    }

    /// <summary>
    /// Calls StopAllActions on this object, the same object AutoAnim and PlayBubbleAnim run their
    /// action sequences on.
    /// </summary>
    private void StopAutoAnim()
    {
        gameObject.StopAllActions();
    }
}
