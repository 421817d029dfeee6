/*
 * Drives the Halloween event screen: a level track (levelContent), a top bar with ticket and coin
 * counts, a play button, and an animated skeleton (guancaiAnimation) that shows the current
 * group's rewards while it is pressed. Awake wires input and EventManager listeners and primes
 * every skeleton. SetUIActive then either shows the first-visit guide dialog or slides the bars in
 * and redraws the track from user.Halloween.CurrentLevelIndex. Progress changes arrive through
 * OnLevelLightOn, OnLevelLightOff and OnLevelPass, which change user.Halloween first and then
 * animate the dots, so every redraw reads the updated index. Most timed steps run as
 * MTFiniteTimeAction sequences on a GameObject and are cancelled with StopAllActions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class HalloweenController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the first Awake and after the
    /// object is destroyed.
    /// </summary>
    public static HalloweenController Instance;
    
    [SerializeField] public GameObject content;
    /// <summary>
    /// Passed to LimitedPropMgr.UpdateLimitedProps once per second by the repeating invoke started
    /// in Awake.
    /// </summary>
    public List<LimitedPropObj> limitedProps;
    
    [SerializeField] private GameObject dialogPanel;
    [SerializeField] private Text dialogPanelText;
    [SerializeField] private GameObject dialogBtn;
    [SerializeField] private GameObject dialogMask;
    
    /// <summary>
    /// Children are level slots addressed by level index; each has a "Text" label and may have a
    /// "Points" child whose children are the progress dot Images.
    /// </summary>
    [SerializeField] private Transform levelContent;
    [SerializeField] private Sprite pointSpriteNotPass;
    [SerializeField] private Sprite pointSpritePass;
    [SerializeField] private Text levelPlayButtonText;
    [SerializeField] private SkeletonGraphic levelButtonSkeletonGraphic;
    
    [SerializeField] private RectTransform topBar;
    [SerializeField] private RectTransform topBarBack;
    [SerializeField] private RectTransform topBarStartPos;
    [SerializeField] private RectTransform topBarEndPos;
    [SerializeField] private Text topBarTicketText;
    [SerializeField] private Text topBarTicketCountDownText;
    [SerializeField] private Text topBarTicketFullText;
    [SerializeField] private Text topBarCoinText;
    [SerializeField] private Text topBarRewardButtonText;
    
    [SerializeField] private Color levelTextColor_Finish;
    [SerializeField] private Color levelTextColorOutline_Finish;
    [SerializeField] private Color levelTextColor_Focus;
    [SerializeField] private Color levelTextColorOutline_Focus;
    [SerializeField] private Color levelTextColor_NotFinish;
    [SerializeField] private Color levelTextColorOutline_NotFinish;
    
    [SerializeField] private RectTransform levelPlayButtonRectTrans;
    [SerializeField] private RectTransform levelPlayButtonStartPos;
    [SerializeField] private RectTransform levelPlayButtonEndPos;
    
    [SerializeField] private RectTransform backButtonRectTrans;
    [SerializeField] private RectTransform backButtonStartPos;
    [SerializeField] private RectTransform backButtonEndPos;
    
    /// <summary>
    /// Indexed by level in parallel with levelContent's children; UpdateLevelAnimation walks
    /// levelContent.childCount entries of it.
    /// </summary>
    [SerializeField] private SkeletonGraphic[] levelAnimations;
    [SerializeField] private SkeletonGraphic guancaiAnimation;
    [SerializeField] private SkeletonGraphic guiwubeijingAnimation;
    [SerializeField] private SkeletonGraphic guiwuqianjingAnimation;
    public Transform guancaiTrans;
    [SerializeField] private GameObject noTicketTipObj;
    [SerializeField] private Text noTicketTipText;

    [SerializeField] private SkeletonGraphic firstEnterAnim;
    /// <summary>
    /// Seconds between lighting successive dots in OnLevelLightOn; lightOffInterval is the shorter
    /// step OnLevelLightOff uses when dimming them.
    /// </summary>
    private float lightOnInterval = 0.2f;
    private float lightOffInterval = 0.05f;

    [SerializeField] public Transform tipContent;
    [SerializeField] private GameObject tipContentItem;
    [SerializeField] private GameObject levelAnimObj;
    
    /// <summary>
    /// Read through GameManager on each access rather than cached, so it follows whatever user
    /// object GameManager currently holds.
    /// </summary>
    private UserModel user
    {
        get
        {
            return GameManager.Instance.User;
        }
    }
    private LangConfig lang
    {
        get
        {
            return LangConfig.Current;
        }
    }
    
    void Awake()
    {
        Instance = this;

        // OnDestroy removes these same handlers, so any handler added here must also be removed
        // there.
        EventTriggerListener.Get(dialogBtn).onClick += OnDialogButtonClick;
        EventTriggerListener.Get(dialogMask).onClick += OnDialogButtonClick;
        EventTriggerListener.Get(this.guancaiTrans.gameObject).onUp += this.OnCoffinUp;
        EventTriggerListener.Get(this.guancaiTrans.gameObject).onDown += this.OnCoffinDown;
        
        EventManager.RegisterEvent(TTEvent.OnHalloweenNewLevel.ToString(), OnHalloweenNewLevel);
        // The cast selects the one-argument registration so the group item passed with
        // ExecuteEvent reaches OnHalloweenNewGroup.
        EventManager.RegisterEvent(TTEvent.OnHalloweenNewGroup.ToString(), (Action<HalloweenLevelGroupConfigItem>)OnHalloweenNewGroup);
        EventManager.RegisterEvent(TTEvent.OnHalloweenResetLevel.ToString(), OnHalloweenResetLevel);
        EventManager.RegisterEvent(TTEvent.OnHalloweenEnergyChange.ToString(), OnHalloweenTicketChange);
        EventManager.RegisterEvent(TTEvent.OnHalloweenCoinChange.ToString(), OnHalloweenCoinChange);

        // Started by name with zero delay, so both refresh immediately and then every second, even
        // while content is hidden; CancelInvoke in OnDestroy must use the same strings.
        InvokeRepeating("UpdateLimitedProps", 0, 1.0f);
        InvokeRepeating("UpdateHalloweenEnergyCountDown", 0, 1.0f);
        
        // Initialize plus Update(0) builds each skeleton and applies its first pose now, so none
        // of them shows an empty frame when first enabled.
        for (int i = 0; i < levelAnimations.Length; i++)
        {
            levelAnimations[i].Initialize(true);
            levelAnimations[i].Update(0);
        }
        guancaiAnimation.Initialize(true);
        guancaiAnimation.Update(0);
        guiwubeijingAnimation.Initialize(true);
        guiwubeijingAnimation.Update(0);
        guiwuqianjingAnimation.Initialize(true);
        guiwuqianjingAnimation.Update(0);
    }

    /// <summary>
    /// Shows one reward icon per reward of the current group while the skeleton is pressed. If
    /// track 0 is playing anything other than the idle loop "guancai_1", such as the entrance or
    /// opening clip, it hides the tip and returns. Children of tipContent are reused in order, and
    /// new ones are instantiated from tipContentItem only when rewards outnumber them: with 2
    /// children and 4 rewards, two are reused and two are created. Children beyond the reward count
    /// stay hidden.
    /// </summary>
    void OnCoffinDown(GameObject obj)
    {
        if(this.tipContent == null)
        {
            return;
        }
        if (this.guancaiAnimation.AnimationState.GetCurrent(0) != null && this.guancaiAnimation.AnimationState.GetCurrent(0).Animation.Name != "guancai_1")
        {
            this.OnCoffinUp(null);
            return;
        }
        HalloweenLevelGroupConfigItem item = GameManager.Instance.User.Halloween.GetCurrentLevelGroupConfigItem();
        if (item == null)
        {
            return;
        }
        List<SystemAwardItem> reward = item.rewards;
        // Every pooled icon is hidden first, so a group with fewer rewards than the previous one
        // leaves no stale icons visible.
        for (int i = 0; i < this.tipContent.transform.childCount; i++)
        {
            this.tipContent.transform.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < reward.Count; i++)
        {
            if (i < this.tipContent.transform.childCount)
            {
                this.tipContent.GetChild(i).GetComponent<Image>().sprite = AssetUtility.GetSystemAwardSprite(reward[i]);
                this.tipContent.GetChild(i).gameObject.SetActive(true);
                continue;
            }
            GameObject tipItem = GameObject.Instantiate(tipContentItem, Vector3.zero, Quaternion.identity);
            // Reparented with its scale reset to one so the icon keeps its prefab size under the
            // tip container.
            tipItem.transform.parent = this.tipContent.transform;
            tipItem.transform.localScale = Vector3.one;
            tipItem.GetComponent<Image>().sprite = AssetUtility.GetSystemAwardSprite(reward[i]);
            tipItem.SetActive(true);
        }
        this.tipContent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the reward tip. OnCoffinDown also calls it to cancel the tip when the skeleton is not
    /// idle.
    /// </summary>
    void OnCoffinUp(GameObject obj)
    {
        if(this.tipContent == null)
        {
            return;
        }
        this.tipContent.gameObject.SetActive(false);
    }
    
    void OnDestroy()
    {
        EventTriggerListener.Get(dialogBtn).onClick -= OnDialogButtonClick;
        EventTriggerListener.Get(dialogMask).onClick -= OnDialogButtonClick;
        EventTriggerListener.Get(this.guancaiTrans.gameObject).onUp -= this.OnCoffinUp;
        EventTriggerListener.Get(this.guancaiTrans.gameObject).onDown -= this.OnCoffinDown;
        EventManager.UnregisterEvent(TTEvent.OnHalloweenNewLevel.ToString(), OnHalloweenNewLevel);
        EventManager.UnregisterEvent(TTEvent.OnHalloweenNewGroup.ToString(), (Action<HalloweenLevelGroupConfigItem>)OnHalloweenNewGroup);
        EventManager.UnregisterEvent(TTEvent.OnHalloweenResetLevel.ToString(), OnHalloweenResetLevel);
        EventManager.UnregisterEvent(TTEvent.OnHalloweenEnergyChange.ToString(), OnHalloweenTicketChange);
        EventManager.UnregisterEvent(TTEvent.OnHalloweenCoinChange.ToString(), OnHalloweenCoinChange);
        
        CancelInvoke("UpdateLimitedProps");
        CancelInvoke("UpdateHalloweenEnergyCountDown");

        // Stops any MTFiniteTimeAction sequence still queued on this object, so its callbacks
        // don't reach UI that is being destroyed.
        base.gameObject.StopAllActions();
        Instance = null;
    }

    /// <summary>
    /// Entry point for showing or hiding the screen. Showing rebuilds the view first and then asks
    /// MapController to move to the current level; hiding resets the track through OnClose.
    /// isLeaveHalloweenLevel only suppresses the track's entrance fade and punch when the player
    /// returns from a level.
    /// </summary>
    public void SetUIActive(bool isActive, bool isLeaveHalloweenLevel = false)
    {
        if (isActive)
        {
            OnShowContent(isLeaveHalloweenLevel);
            MapController.current.MoveToCurrentLevel();
        }
        else
        {
            OnClose();
        }
        content.SetActive(isActive);
    }

    /// <summary>
    /// Resets every animated piece to its start state before it picks a path. If the guide has not
    /// been seen yet, it shows dialogPanel and the "bianfu" clip with the skeleton faded out, then
    /// waits for OnDialogButtonClick. Otherwise it slides in the bars and redraws the track.
    /// </summary>
    private void OnShowContent(bool isLeaveHalloweenLevel = false)
    {
        HideDialog();
        
        ((CanvasGroup) levelContent.GetComponent("CanvasGroup")).alpha = 0;
        // Restores the first five level labels to scale one, undoing any punch tween left mid-way
        // when the screen was last hidden; levelContent needs at least five children for this
        // loop.
        for (int i = 0; i < 5; i++)
        {
            levelContent.GetChild(i).Find("Text").localScale = Vector3.one;
        }
        
        HideAllLevelAnim();
        HideTopBar();
        HidePlayBtn();
        HideBackBtn();
        // Cancels queued sequences from a previous visit, the guide intro on levelAnimObj and any
        // track actions, so they can't fire into the freshly reset view.
        levelAnimObj.StopAllActions();
        levelContent.gameObject.StopAllActions();

        if (user.Halloween.FirstEnterHalloween)
        {
            user.Halloween.FirstEnterHalloween = false;
            Tracker.Instance.TrackHallowmasIconAppear();
        }
        if (!user.Halloween.HasShowGuide)
        {
            dialogPanel.SetActive(true);
            
            firstEnterAnim.gameObject.SetActive(true);
            firstEnterAnim.Initialize(true);
            firstEnterAnim.Update(0);
            firstEnterAnim.AnimationState.SetAnimation(0, "bianfu", false);
            guancaiAnimation.CrossFadeAlpha(0, 0, true);
        }
        else
        {
            firstEnterAnim.gameObject.SetActive(false);
            // The pending-progress flag makes this visit play the dot-lighting step through
            // OnLevelLightOn; the flag is cleared first so the step runs only once.
            if (QuabeRex.Singleton<HalloweenManager>.Instance.shouldSupplyLevelProgress)
            {
                QuabeRex.Singleton<HalloweenManager>.Instance.shouldSupplyLevelProgress = false;
                OnLevelLightOn();
            }
            else if (!isLeaveHalloweenLevel)
            {
                // Fades the track in over one second, punch-scales the current level label, then
                // fades the track out again.
                levelContent.GetComponent<CanvasGroup>().DOFade(1, 1).OnComplete(() =>
                {
                    levelContent.GetChild(user.Halloween.CurrentLevelIndex).Find("Text").DOPunchScale(new Vector3(0.5f, 0.5f, 1), 1, 1).OnComplete(() =>
                    {
                        levelContent.GetComponent<CanvasGroup>().DOFade(0, 1);
                    });
                });
            }
            ShowTopBar();
            ShowPlayBtn();
            ShowBackBtn();
            UpdateLevelPlayButtonView();
            UpdateLevelAnimation(user.Halloween.CurrentLevelIndex);
            UpdateLevelContent(user.Halloween.CurrentLevelIndex);
        }
        
        UpdateLangConfig();
        UpdateTicketView();
        UpdateCoinView();
    }

    /// <summary>
    /// Stops the pending slide-in coroutine and tween, then snaps the bar to its start anchor;
    /// ShowTopBar calls this first so a repeated show restarts cleanly.
    /// </summary>
    private void HideTopBar()
    {
        StopCoroutine("DelayShowTopBarYield");
        topBar.DOKill();
        topBar.transform.position = topBarStartPos.position;
    }
    private void ShowTopBar()
    {
        HideTopBar();
        FitTopBar();
        StartCoroutine("DelayShowTopBarYield");
    }
    /// <summary>
    /// Waits one fixed update, then reapplies the start position before tweening to the end anchor
    /// over one second with an OutBack overshoot.
    /// </summary>
    private IEnumerator DelayShowTopBarYield()
    {
        yield return new WaitForFixedUpdate();
        topBar.transform.position = topBarStartPos.position;
        topBar.DOMove(topBarEndPos.position, 1).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Scales topBarBack uniformly by the ratio of topBar's rect x to topBarBack's rect x, keeping
    /// the same factor on both axes.
    /// </summary>
    private void FitTopBar()
    {
        float d1 = this.topBar.rect.x / this.topBarBack.rect.x;
        this.topBarBack.localScale = new Vector3(d1, d1, 1f);
    }

    private void HideBackBtn()
    {
        StopCoroutine("DelayShowReturnBtnYield");
        backButtonRectTrans.DOKill();
        backButtonRectTrans.transform.position = backButtonStartPos.position;
    }
    private void ShowBackBtn()
    {
        HideBackBtn();
        StartCoroutine("DelayShowReturnBtnYield");
    }
    private IEnumerator DelayShowReturnBtnYield()
    {
        yield return new WaitForFixedUpdate();
        backButtonRectTrans.transform.position = backButtonStartPos.position;
        backButtonRectTrans.DOMove(backButtonEndPos.position, 1f).SetEase(Ease.OutBack);
    }
    
    /// <summary>
    /// The play button's slide-in uses the coroutine named DelayShowBackBtnYield, and the back
    /// button's uses DelayShowReturnBtnYield; each Hide/Show pair must stop and start the same
    /// name.
    /// </summary>
    private void HidePlayBtn()
    {
        StopCoroutine("DelayShowBackBtnYield");
        levelPlayButtonRectTrans.DOKill();
        levelPlayButtonRectTrans.transform.position = levelPlayButtonStartPos.position;
    }
    private void ShowPlayBtn()
    {
        HidePlayBtn();
        StartCoroutine("DelayShowBackBtnYield");
    }
    private IEnumerator DelayShowBackBtnYield()
    {
        yield return new WaitForFixedUpdate();
        levelPlayButtonRectTrans.transform.position = levelPlayButtonStartPos.position;
        levelPlayButtonRectTrans.DOMove(levelPlayButtonEndPos.position, 1).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Indices outside levelAnimations are ignored rather than throwing.
    /// </summary>
    private void ShowLevelAnim(int index)
    {
        if (index >= 0 && index < levelAnimations.Length)
        {
            levelAnimations[index].gameObject.SetActive(true);
        }
    }

    private void HideLevelAnim(int index)
    {
        if (index >= 0 && index < levelAnimations.Length)
        {
            levelAnimations[index].gameObject.SetActive(false);
        }
    }
    
    private void ShowAllLevelAnim()
    {
        for (int i = 0; i < levelAnimations.Length; i++)
        {
            levelAnimations[i].gameObject.SetActive(true);
        }
    }

    private void HideAllLevelAnim()
    {
        for (int i = 0; i < levelAnimations.Length; i++)
        {
            levelAnimations[i].gameObject.SetActive(false);
        }
    }
    
    private void HideDialog()
    {
        dialogPanel.SetActive(false);
    }
    
    /// <summary>
    /// Plays "nangua_lian" once, then after one second switches track 0 to the looping "nangua_N",
    /// where N is index + 1, so index 0 gives "nangua_1". Earlier sequences on the skeleton are
    /// stopped first so rapid level changes don't interleave.
    /// </summary>
    private void UpdateLevelPlayBtnGraphic(int index)
    {
        levelButtonSkeletonGraphic.StopAllActions();
        levelButtonSkeletonGraphic.RunActions(new MTFiniteTimeAction[]
        {
            new MTDelayTime(0),
            new MTCallFunc(() =>
            {
                levelButtonSkeletonGraphic.AnimationState.SetAnimation(0, "nangua_lian", false);
            }),
            new MTDelayTime(1),
            new MTCallFunc(() =>
            {
                string animationName = "nangua_" + (index + 1);
                levelButtonSkeletonGraphic.AnimationState.SetAnimation(0, animationName, true);
            }),
            new MTDelayTime(0),
            new MTCallFunc(() =>
            {
                //Do Nothing
            })
        });
    }

    /// <summary>
    /// Runs every second from Awake and only refreshes the text; whether the countdown is visible
    /// is decided by UpdateTicketView.
    /// </summary>
    private void UpdateHalloweenEnergyCountDown()
    {
        EnergyModel model = EnergyMgr.Get(FunctionType.Halloween);
        if (model != null)
        {
            topBarTicketCountDownText.text = TimeUtil.Format(model.Countdown);
        }
    }

    private void OnHalloweenTicketChange()
    {
        UpdateTicketView();
    }
    private void OnHalloweenCoinChange()
    {
        UpdateCoinView();
    }
    /// <summary>
    /// The three progress events redraw the play button the same way from the already-updated
    /// CurrentLevelIndex; the group item passed with the new-group event is not used here.
    /// </summary>
    private void OnHalloweenNewLevel()
    {
        levelPlayButtonText.text = (user.Halloween.CurrentLevelIndex + 1).ToString();
        UpdateLevelPlayBtnGraphic(user.Halloween.CurrentLevelIndex);
    }
    private void OnHalloweenNewGroup(HalloweenLevelGroupConfigItem item)
    {
        this.levelPlayButtonText.text = (user.Halloween.CurrentLevelIndex + 1).ToString();
        UpdateLevelPlayBtnGraphic(user.Halloween.CurrentLevelIndex);
    }
    private void OnHalloweenResetLevel()
    {
        levelPlayButtonText.text = (user.Halloween.CurrentLevelIndex + 1).ToString();
        UpdateLevelPlayBtnGraphic(user.Halloween.CurrentLevelIndex);
    }

    private void UpdateCoinView()
    {
        topBarCoinText.text = user.Halloween.Coin.ToString();
    }
    /// <summary>
    /// With tickets left, it shows the count and hides the countdown and the full-tickets note; at
    /// zero or below, it hides the count and shows both of them. Nothing changes if EnergyMgr has
    /// no model for FunctionType.Halloween.
    /// </summary>
    private void UpdateTicketView()
    {
        EnergyModel model = EnergyMgr.Get(FunctionType.Halloween);
        if (model != null)
        {
            topBarTicketText.text = model.CurEnergy.ToString();
            
            if (model.CurEnergy > 0)
            {
                topBarTicketText.gameObject.SetActive(true);
                topBarTicketCountDownText.gameObject.SetActive(false);
                topBarTicketText.text = model.CurEnergy.ToString();
                topBarTicketFullText.gameObject.SetActive(false);
            }
            else
            {
                topBarTicketText.gameObject.SetActive(false);
                topBarTicketCountDownText.gameObject.SetActive(true);
                topBarTicketFullText.gameObject.SetActive(true);
            }
        }
    }
    private void UpdateLevelPlayButtonView()
    {
        levelPlayButtonText.text = (user.Halloween.CurrentLevelIndex + 1).ToString();
        UpdateLevelPlayBtnGraphic(user.Halloween.CurrentLevelIndex);
    }
    
    /// <summary>
    /// Fills the static texts from the current language; the full-tickets text is formatted with
    /// HalloweenConfig.halloweenTicketsMax.
    /// </summary>
    private void UpdateLangConfig()
    {
        dialogPanelText.text = lang.GetLangByKey("halloween.startPop.desc");
        noTicketTipText.text = lang.GetLangByKey("halloween.outOfTickets.desc");
        topBarTicketFullText.text = lang.GetLangByKeyFormat("halloween.full.desc", HalloweenConfig.halloweenTicketsMax);
        topBarRewardButtonText.text = lang.GetLangByKey("halloween.reward.button");
    }
    
    
    /// <summary>
    /// Shows the no-ticket hint for three seconds and records a tracking event with the current
    /// group id (empty when there is no group) and user.Halloween.GroupCount. While the hint is
    /// visible it returns early, so repeated taps neither stack sequences nor send the tracking
    /// again.
    /// </summary>
    private void ShowNoTicketTip()
    {
        if (noTicketTipObj.activeSelf)
        {
            return;
        }
        
        string eventName = string.Empty;
        HalloweenLevelGroupConfigItem item = user.Halloween.GetCurrentLevelGroupConfigItem();
        if (item != null)
        {
            eventName = item.levelGroupId;
        }
        Tracker.Instance.TrackHallowmasNoTicketHint(eventName, user.Halloween.GroupCount);
        
        gameObject.RunActions(new MTFiniteTimeAction[]
        {
            new MTCallFunc(() =>
            {
                noTicketTipObj.SetActive(true);
            }),
            new MTDelayTime(3),
            new MTCallFunc(() =>
            {
                noTicketTipObj.SetActive(false);
            })
        });
    }
    
    
    
    
    
    
    
    
    
    /// <summary>
    /// Colors each level slot and its dots relative to maxLevel. Slots before it get the finished
    /// colors and passed dots, the slot at maxLevel gets the focus colors and passed dots, and
    /// later slots get the not-finished colors and empty dots. With five slots and maxLevel 2,
    /// slots 0 and 1 are finished, 2 is focused, and 3 and 4 are not finished. A value outside the
    /// slot range leaves the track untouched.
    /// </summary>
    public void UpdateLevelContent(int maxLevel)
    {
        if (maxLevel > levelContent.childCount-1 || maxLevel < 0)
        {
            return;
        }
        
        for (int i = 0; i < levelContent.childCount; i++)
        {
            Transform levelText = levelContent.GetChild(i).Find("Text");
            Transform levelPointsTrans = levelContent.GetChild(i).Find("Points");
            
            // A slot without a "Text" child is skipped entirely, dots included.
            if (levelText != null)
            {
                if (i <= maxLevel)
                {
                    if (i == maxLevel)
                    {
                        levelText.GetComponent<Text>().color = levelTextColor_Focus;
                        levelText.GetComponent<Outline>().effectColor = levelTextColorOutline_Focus;
                    }
                    else
                    {
                        levelText.GetComponent<Text>().color = levelTextColor_Finish;
                        levelText.GetComponent<Outline>().effectColor = levelTextColorOutline_Finish;
                    }
                    
                    for (int j = 0; j < levelPointsTrans.childCount; j++)
                    {
                        levelPointsTrans.GetChild(j).GetComponent<Image>().sprite = pointSpritePass;
                    }
                }
                else
                {
                    levelText.GetComponent<Text>().color = levelTextColor_NotFinish;
                    levelText.GetComponent<Outline>().effectColor = levelTextColorOutline_NotFinish;
                    
                    for (int j = 0; j < levelPointsTrans.childCount; j++)
                    {
                        levelPointsTrans.GetChild(j).GetComponent<Image>().sprite = pointSpriteNotPass;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Enables the level animations for slots up to and including maxLevel and disables the rest,
    /// so maxLevel 1 shows entries 0 and 1.
    /// </summary>
    private void UpdateLevelAnimation(int maxLevel)
    {
        for (int i = 0; i < levelContent.childCount; i++)
        {
            if (i <= maxLevel)
            {
                levelAnimations[i].gameObject.SetActive(true);
            }
            else
            {
                levelAnimations[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Advances one level with a dot-lighting animation; at the last slot it hands over to
    /// OnLevelLightOff as a new group instead. Otherwise it calls user.Halloween.NewLevel() before
    /// building the sequence, so the closing redraw reads the advanced index.
    /// </summary>
    public void OnLevelLightOn(Action callback = null)
    {
        int lastLevel = user.Halloween.CurrentLevelIndex;
        if (lastLevel == levelContent.childCount-1)
        {
            OnLevelLightOff(true, callback);
        }
        else
        {
            levelContent.GetComponent<CanvasGroup>().alpha = 1;
            user.Halloween.NewLevel();
            
            // lastLevel + 1 is the slot being entered; if it has no "Points" child, the level is
            // still advanced but nothing is animated or redrawn.
            Transform levelPointsTrans = levelContent.GetChild(lastLevel+1).Find("Points");
            if (levelPointsTrans == null)
            {
                return;
            }

            // Two actions per dot: even positions light a dot, odd positions wait, and the final
            // odd position is replaced by the redraw-and-punch call. With three dots the count is
            // 6: actions 0, 2 and 4 light dots 2, 1 and 0 (last child first), actions 1 and 3 wait
            // 0.2 s, and action 5 redraws.
            int count = levelPointsTrans.childCount*2;
            MTFiniteTimeAction[] actions = new MTFiniteTimeAction[count];
            for (int i = 0; i < count; i++)
            {
                if (i % 2 == 0)
                {
                    // Copied into a local so each closure keeps its own dot index instead of
                    // sharing the loop variable.
                    int index = i/2;
                    actions[i] = new MTCallFunc(() =>
                    {
                        levelPointsTrans.GetChild(levelPointsTrans.childCount-1-index).GetComponent<Image>().sprite = pointSpritePass;
                    });
                }
                else if (i == count-1)
                {
                    actions[i] = new MTCallFunc(() =>
                    {
                        UpdateLevelAnimation(user.Halloween.CurrentLevelIndex);
                        UpdateLevelContent(user.Halloween.CurrentLevelIndex);
                        
                        levelContent.GetChild(user.Halloween.CurrentLevelIndex).Find("Text").DOPunchScale(new Vector3(0.5f, 0.5f, 1), 1, 1).OnComplete(() =>
                        {
                            levelContent.GetComponent<CanvasGroup>().DOFade(0, 1);
                        });
                    });
                    if (callback != null)
                    {
                        callback();
                    }
                }
                else
                {
                    actions[i] = new MTDelayTime(lightOnInterval);
                }
            }
            gameObject.RunActions(actions);
        }
    }
    
    /// <summary>
    /// Handles the end of a run. It first gathers the dot images of every slot from
    /// CurrentLevelIndex down to zero, before any state changes, and hides all level animations.
    /// For a new group it advances the group, plays the opening clip and, 2.5 seconds later, raises
    /// the new-group event with the finished group's item. Otherwise it resets the level, runs
    /// OnLevelPass and dims the gathered dots one by one at lightOffInterval.
    /// </summary>
    public void OnLevelLightOff(bool isNewGroup = false, Action callback = null)
    {
        List<Image> images = new List<Image>();
        for (int i = levelContent.childCount-1; i >= 0; i--)
        {
            if (i > user.Halloween.CurrentLevelIndex)
            {
                continue;
            }
            
            Transform levelPointsTrans = levelContent.GetChild(i).Find("Points");
            if(levelPointsTrans != null)
            {
                for (int j = 0; j < levelPointsTrans.childCount; j++)
                {
                    images.Add(levelPointsTrans.GetChild(j).GetComponent<Image>());
                }
            }
        }
        
        // Read before NewGroup so the event carries the group that was just finished, not the next
        // one.
        HalloweenLevelGroupConfigItem lastItem = user.Halloween.GetCurrentLevelGroupConfigItem();
        
        for (int i = 0; i < levelAnimations.Length; i++)
        {
            levelAnimations[i].gameObject.SetActive(false);
        }
        
        if (isNewGroup)
        {
            user.Halloween.NewGroup(false);
            if (lastItem != null)
            {
                this.gameObject.RunActions(new MTFiniteTimeAction[]
                {
                    new MTCallFunc(delegate
                    {
                        // The opening clip plays once, and its Complete handler returns track 0 to
                        // the idle loop, which is the state OnCoffinDown needs before it shows
                        // rewards.
                        this.guancaiAnimation.AnimationState.SetAnimation(0, "guancaidakai_1", false).Complete += delegate (TrackEntry trackEntry)
                        {
                            this.guancaiAnimation.AnimationState.SetAnimation(0, "guancai_1", true);
                        };
                    }),
                    new MTDelayTime(2.5f),
                    new MTCallFunc(delegate
                    {
                        EventManager.ExecuteEvent(TTEvent.OnHalloweenNewGroup.ToString(), lastItem);
                    })
                });
            }
        }
        else
        {
            levelContent.GetComponent<CanvasGroup>().alpha = 1;
            user.Halloween.ResetLevel();
            OnLevelPass();

            // Dots are dimmed in collection order: highest slot first, and within a slot from
            // first child to last. With two reached slots of three dots each, the array has 12
            // actions: six dot updates, five 0.05 s waits and the final redraw.
            if (images.Count > 0)
            {
                MTFiniteTimeAction[] actions = new MTFiniteTimeAction[images.Count*2];
                for (int i = 0; i < images.Count*2; i++)
                {
                    if (i % 2 == 0)
                    {
                        int index = i/2;
                        actions[i] = new MTCallFunc(() =>
                        {
                            images[index].sprite = pointSpriteNotPass;
                        });
                    }
                    else if (i == actions.Length-1)
                    {
                        actions[i] = new MTCallFunc(() =>
                        {
                            UpdateLevelAnimation(user.Halloween.CurrentLevelIndex);
                            UpdateLevelContent(user.Halloween.CurrentLevelIndex);
                            
                            levelContent.GetChild(user.Halloween.CurrentLevelIndex).Find("Text").DOPunchScale(new Vector3(0.5f, 0.5f, 1), 1, 1).OnComplete(() =>
                            {
                                levelContent.GetComponent<CanvasGroup>().DOFade(0, 1);
                            });
                        });
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                    else
                    {
                        actions[i] = new MTDelayTime(lightOffInterval);
                    }
                }
                gameObject.RunActions(actions);
            }
            else if (callback != null)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// After beforeShow seconds it redraws the track for the current index and makes it visible.
    /// After a further afterShow seconds it punch-scales the current label and fades the track out
    /// over one second. Both delays default to zero.
    /// </summary>
    public void OnLevelPass(float beforeShow = 0f, float afterShow = 0f)
    {
        gameObject.RunActions(new MTFiniteTimeAction[]
        {
            new MTDelayTime(beforeShow),
            new MTCallFunc(() =>
            {
                UpdateLevelAnimation(user.Halloween.CurrentLevelIndex);
                UpdateLevelContent(user.Halloween.CurrentLevelIndex);
                levelContent.GetComponent<CanvasGroup>().alpha = 1;
            }),
            new MTDelayTime(afterShow),
            new MTCallFunc(() =>
            {
                levelContent.GetChild(user.Halloween.CurrentLevelIndex).Find("Text").DOPunchScale(new Vector3(0.5f, 0.5f, 1), 1, 1).OnComplete(() =>
                {
                    levelContent.GetComponent<CanvasGroup>().DOFade(0, 1);
                });
            })
        });
    }

    /// <summary>
    /// Starts the current level. A ticket is checked and spent only when the current index is 0, so
    /// later levels in a run need no ticket; with no ticket left, the hint shows and nothing
    /// launches. The index is clamped to the group's last level, so index 4 in a three-level group
    /// plays levels[2]. A level id that GameConfig does not know is logged and not launched.
    /// </summary>
    public void OnPlayButtonClick()
    {
        EnergyModel model = HalloweenManager.Instance.HalloweenEnergyModel;
        if (model == null)
        {
            return;
        }
        
        if (user.Halloween.CurrentLevelIndex == 0)
        {
            if (model.CurEnergy <= 0)
            {
                ShowNoTicketTip();
                return;
            }
            model.ChangeEnergy(-1);
        }

        HalloweenLevelGroupConfigItem item = user.Halloween.GetCurrentLevelGroupConfigItem();
        if (item == null)
        {
            return;
        }
        int levelIndex = Mathf.Min(item.levels.Count-1, user.Halloween.CurrentLevelIndex);
        int level = item.levels[levelIndex];
        if (GameConfig.Instance.HasLevel(level))
        {
            GameManager.Instance.GotoLevelScene(level, LevelLaunchSource.Halloween);
        }
        else
        {
            Debug.LogError("非法的万圣节关卡");
        }
    }
    
    public void OnRewardButtonClick()
    {
        PopupPanelManager.Current.ShowHalloweenLotteryBox(false);
    }

    /// <summary>
    /// Closes the guide, marks it seen and runs the entrance on levelAnimObj. The steps are the
    /// "guancai_jinchang" clip followed by the idle loop, then the track fade-in with a delayed
    /// punch, then the level animations three seconds later, and finally the bars and the play
    /// button.
    /// </summary>
    private void OnDialogButtonClick(GameObject go)
    {
        user.Halloween.HasShowGuide = true;
        dialogPanel.SetActive(false);
        
        levelAnimObj.StopAllActions();
        HideAllLevelAnim();
        
        // The entrance clip's length sets the wait before the track appears; if the clip is
        // missing, the wait is zero.
        float t = 0;
        if (guancaiAnimation.SkeletonData.FindAnimation("guancai_jinchang") != null)
        {
            t = guancaiAnimation.SkeletonData.FindAnimation("guancai_jinchang").duration;
        }
        levelAnimObj.RunActions(new MTFiniteTimeAction[]
        {
            new MTCallFunc(() =>
            {
                guancaiAnimation.Initialize(true);
                guancaiAnimation.Update(0);
                // Restores full alpha, undoing the zero alpha set on this skeleton when the guide
                // was shown.
                guancaiAnimation.CrossFadeAlpha(1, 0, true);
                guancaiAnimation.AnimationState.SetAnimation(0, "guancai_jinchang", false).Complete += delegate(TrackEntry trackEntry)
                {
                    guancaiAnimation.AnimationState.SetAnimation(0, "guancai_1", true);
                };
            }),
            new MTDelayTime(t),
            new MTCallFunc(() =>
            {
                UpdateLevelContent(user.Halloween.CurrentLevelIndex);
                
                levelContent.GetComponent<CanvasGroup>().alpha = 0;
                levelContent.GetComponent<CanvasGroup>().DOFade(1, 1).OnComplete(() =>
                {
                    levelContent.GetChild(user.Halloween.CurrentLevelIndex).Find("Text").DOPunchScale(new Vector3(0.5f, 0.5f, 1), 1, 1).SetDelay(1).OnComplete(() =>
                    {
                        levelContent.GetComponent<CanvasGroup>().DOFade(0, 1);
                    });
                });
            }),
            new MTDelayTime(3),
            new MTCallFunc(() =>
            {
                UpdateLevelAnimation(user.Halloween.CurrentLevelIndex);
            }),
            new MTDelayTime(0),
            new MTCallFunc(() =>
            {
                ShowTopBar();
                ShowPlayBtn();
                ShowBackBtn();
                UpdateLevelPlayButtonView();
            })
        });
    }

    /// <summary>
    /// Called by name every second through InvokeRepeating.
    /// </summary>
    public void UpdateLimitedProps()
    {
        LimitedPropMgr.UpdateLimitedProps(limitedProps);
    }
    
    /// <summary>
    /// Kills running tweens on the first five labels and on the track's CanvasGroup before
    /// resetting scale and alpha, so a tween that is still finishing can't overwrite the reset.
    /// </summary>
    public void OnClose()
    {
        for (int i = 0; i < 5; i++)
        {
            levelContent.GetChild(i).Find("Text").DOKill();
            levelContent.GetChild(i).Find("Text").localScale = Vector3.one;
        }

        levelContent.GetComponent<CanvasGroup>().DOKill();
        levelContent.GetComponent<CanvasGroup>().alpha = 0;
        content.SetActive(false);
    }
}
