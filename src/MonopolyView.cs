/*
 * Presents the board-game activity screen: a ring of tiles, a walking fairy, a Spine-animated
 * dice, a material progress bar, a cake, and award popups. An outside controller drives it through
 * the public Set and Play methods. Most Play methods start a coroutine or a DOTween or RunActions
 * tween and report completion through a System.Action callback, so the caller chains steps such as
 * walking, flying to prison and opening gifts. InitChesses records which tile index holds each
 * special tile type and must run before any index-based animation, since those indices start at 0.
 * Update polls the dice count once a second and the dice-change event also refreshes it, but
 * neither changes the text while the model's disableDiceUpdate flag is set; the purchase count-up
 * clears that flag when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using DG.Tweening;
using QuabeRex.Actions;
using QuabeRex;

public class MonopolyView : MonoBehaviour
{
    [SerializeField]
    private Transform _gridTrans;
    [SerializeField]
    private UIEnergyBar _energyBar;
    [SerializeField]
    private SkeletonGraphic _fairyNPCAnim;
    [SerializeField]
    private Transform _fairyTrans;
    [SerializeField]
    private SkeletonGraphic _fairyAnim;
    /// <summary>
    /// Board tiles, in the same order as MonoPolyFigConfig.Instance.items; InitChesses does nothing
    /// when the two counts differ. ExecMoveFairy wraps at index 16 and treats index 0 as the lap
    /// tile, so the movement code relies on sixteen entries in board order.
    /// </summary>
    [SerializeField]
    private MonopolyChessItem[] _chesses;
    [SerializeField]
    private Text _materialText;
    [SerializeField]
    private Image _materialProgress;
    [SerializeField]
    private SkeletonGraphic _materialEffect;
    [SerializeField]
    private SkeletonGraphic _cakeEffect;
    [SerializeField]
    private Text _title;
    [SerializeField]
    private GameObject _newTipObj;
    [SerializeField]
    private Text _newActivityTip;
    [SerializeField]
    private Image _newTipBk;
    [SerializeField]
    private AnimationCurve _newTipShowCurve;
    [SerializeField]
    private AnimationCurve _newTipHideCurve;
    [SerializeField]
    private Transform _materialTargetTrans;
    /// <summary>
    /// Template for material1 fragments; ExecPlayCollectMaterialEffect clones it for each flying
    /// piece, and _materialFlyTarget2 serves every other tile type.
    /// </summary>
    [SerializeField]
    private GameObject _materialFlyTarget1;
    [SerializeField]
    private GameObject _materialFlyTarget2;
    [SerializeField]
    private Transform _levelFlyTargetTrans;
    [SerializeField]
    private Transform _prisonFlyTargetTrans;
    [SerializeField]
    private Transform _giftFlyTargetTrans;
    [SerializeField]
    private Transform _diceFlyTargetTrans;
    [SerializeField]
    private Transform _cakeFlyTargetTrans;
    [SerializeField]
    private GameObject _levelFlyIcon;
    [SerializeField]
    private GameObject _prisonFlyIcon;
    [SerializeField]
    private GameObject _giftFlyIcon;
    [SerializeField]
    private SkeletonGraphic _giftIconAnim;
    [SerializeField]
    private Transform _giftIconGuangAnim;
    [SerializeField]
    private GameObject _cakeFlyIcon;
    [SerializeField]
    private SkeletonGraphic _cakeIconAnim;
    [SerializeField]
    private GameObject _diceFlyIcon;
    [SerializeField]
    private AnimationCurve _iconComeInCurve;
    [SerializeField]
    private SkeletonGraphic _cakeAnim;
    [SerializeField]
    private AnimationCurve _scrollLightCurve;
    [SerializeField]
    private SkeletonGraphic _bigCakeAnim;
    /// <summary>
    /// Root object of the dice; SetDiceDisplay toggles it, while the show and hide animations scale
    /// _diceAnim inside it.
    /// </summary>
    [SerializeField]
    private GameObject _dieceObj;
    [SerializeField]
    private GameObject _diceNumObj;
    [SerializeField]
    private Text _diceNum;
    [SerializeField]
    private SkeletonGraphic _diceAnim;
    [SerializeField]
    private Text _noDiceTip;
    [SerializeField]
    private GameObject _diceAddBtn;
    [SerializeField]
    private Text _tapToContinue;
    [SerializeField]
    private Image _chessGo;
    [SerializeField]
    private Image _chessMaterial1;
    [SerializeField]
    private Image _chessMaterial2;
    [SerializeField]
    private Image _chessLevel;
    [SerializeField]
    private Image _chessDice;
    [SerializeField]
    private Image _chessGift;
    [SerializeField]
    private GameObject _levelStateObj ;
    [SerializeField]
    private GameObject _prisonStateObj;
    [SerializeField]
    private GameObject _awardStateObj;
    [SerializeField]
    private GameObject _completeStateObj;
    [SerializeField]
    private GameObject _prisonTipObj;
    [SerializeField]
    private Image _completeStateIcon;
    [SerializeField]
    private Text _completeTipText;
    [SerializeField]
    private Image _prisonIcon;
    [SerializeField]
    private GameObject _prisonPlayBtn;
    [SerializeField]
    private AnimationCurve _completeShowAnimCurve;
    [SerializeField]
    private Text _levelStateTipText;
    [SerializeField]
    private Text _levelStateBtnText;
    [SerializeField]
    private Image _levelStateIcon;
    [SerializeField]
    private GameObject _levelStateBtn;
    [SerializeField]
    private GameObject _levelbtnObj;
    [SerializeField]
    private Text _prisonStateTipText;
    [SerializeField]
    private Text _prisonStateBtnText;
    [SerializeField]
    private Text _prisonTipText;
    [SerializeField]
    private InlineText _prisonTipInlinText;
    [SerializeField]
    private Text _completeStateTipText;
    [SerializeField]
    private Text _awardBtnText;
    [SerializeField]
    private GameObject _oneAwardObj;
    [SerializeField]
    private Text _oneAwardNum;
    [SerializeField]
    private Text _oneAwardCenterNum;
    [SerializeField]
    private Image _oneAwardIcon;
    [SerializeField]
    private SkeletonGraphic _oneAwardEffect;
    [SerializeField]
    private SkeletonGraphic _twoAwardEffect01;
    [SerializeField]
    private SkeletonGraphic _twoAwardEffect02;
    [SerializeField]
    private GameObject _twoAwardObj;
    [SerializeField]
    private Image _twoAwardIcon01;
    [SerializeField]
    private Image _twoAwardIcon02;
    [SerializeField]
    private Text _twoAwardNum01;
    [SerializeField]
    private Text _twoAwardCenterNum01;
    [SerializeField]
    private Text _twoAwardNum02;
    [SerializeField]
    private Text _twoAwardCenterNum02;

    [SerializeField]
    private SkeletonGraphic _fingerAnim;

    /// <summary>
    /// X and Y get separate easing curves over the same duration, so the fairy's path to the prison
    /// tile bends instead of running straight.
    /// </summary>
    [SerializeField]
    private AnimationCurve _flyToPrisonCurveX;
    [SerializeField]
    private AnimationCurve _flyToPrisonCurveY;

    [SerializeField] private float _prisonShowTime = 1.0f;                  //进监狱的动画表现时间
    [SerializeField] private float _levelShowTime = 1.0f;                   //进关卡动画表现时间
    [SerializeField] private float _giftAwardShowTime = 1.0f;               //礼物和奖励显示时间
    [SerializeField] private float _moveSpeed = 0.6f;                       //NPC移动速度    
    [SerializeField] private float _flyToPrisonTime = 2.0f;                 //NPC飞到监狱的时间

    #region new Pipi fly

    [SerializeField]
    private Transform _topLeftPos;
    [SerializeField]
    private Transform _topRightPos;
    [SerializeField]
    private Transform _bottomRightPos;

    /// <summary>
    /// FlyAwardEffect uses the top pair for rewards flying to the top corners and the bottom pair
    /// (with _scaleCurve) for rewards flying to the bottom-right target.
    /// </summary>
    [SerializeField]
    private AnimationCurve _topFlyCurveX;
    [SerializeField]
    private AnimationCurve _topFlyCurveY;

    [SerializeField]
    private AnimationCurve _bottomFlyCurveX;
    [SerializeField]
    private AnimationCurve _bottomFlyCurveY;

    [SerializeField]
    private AnimationCurve _scaleCurve;

    /// <summary>
    /// Reward objects that FlyAwardEffect tweens toward a corner; each tween's completion puts them
    /// back at local origin with scale 1, so they can be reused for the next award.
    /// </summary>
    [SerializeField]
    private GameObject _oneAwardFlyObj;
    [SerializeField]
    private GameObject _twoAwardFlyObj01;
    [SerializeField]
    private GameObject _twoAwardFlyObj02;

    #endregion

    /// <summary>
    /// These four indices are filled by InitChesses from the config. A type that has no tile in the
    /// config leaves its index at 0, which is also the lap tile.
    /// </summary>
    private int _prisonIndex = 0;                                           //监狱所在的索引
    private int _popcornBombIndex = 0;                                           //炸弹所在的索引
    private int _GOIndex = 0;                                           //GO所在的索引
    private int _GiftIndex = 0;                                           //礼物所在的索引
    /// <summary>
    /// Face the dice currently rests on. It is built into animation names: "hx_N" (idle), "addN"
    /// (gray, no dice) and "sN_M" (roll from N to M). InitChesses and ExecPlayDiceComeinAnim reset
    /// it to 1.
    /// </summary>
    private int _lastDicePoint = 1;

    [SerializeField]
    private SkeletonGraphic _popUpTipAnim;

    [SerializeField]
    private Transform _CenterTrans;
    [SerializeField]
    private AnimationCurve _fairyFlyToGoCurveX;
    [SerializeField]
    private AnimationCurve _fairyFlyToGoCurveY;

    private float _materialCollectionFlyTime = 2.0f;                        //碎片收集的飞行时间
    private float _iconFlyTime = 1.0f;                                      //图标的飞行时间
    private float _showCompleteEffectTime = 3.0f;                           //完成地图的安情动画展示的时间
    private float _diceHideTime = 0.5f;                                     //骰子隐藏的时间

    [SerializeField]
    private float _scrollLightTime = 2.0f;                                  //灯光转动的时间
    [SerializeField]
    private float _completeStateComeInTime = 2.0f;                          //完成效果的动画进入时间
    [SerializeField]
    private float _completeStateHideTime = 1.0f;                            //完成效果的动画隐藏的时间
    [SerializeField]
    private float _scrollLightDelayTime = 1.0f;                             //灯光开始转动时起始滚动灯光特效播的延迟时间

    /// <summary>
    /// Starts at 1 so the very first Update already reaches the threshold and refreshes the dice
    /// text without waiting a second.
    /// </summary>
    private float _lastTime = 1.0f;
    /// <summary>
    /// Records that the dice count was below 1 at the previous tick, so the change event fires once
    /// on recovery rather than every second.
    /// </summary>
    private bool _lastDiceIsLessOne = false;

    private void Awake()
    {
        // Static texts are localized once here; dynamic texts such as the loop description are
        // formatted when shown.
        _title.text = LangConfig.Current.GetLangByKey("monopoly.mail.title");
        _newActivityTip.text = LangConfig.Current.GetLangByKey("monopoly.welcomeBubble.desc");

        _noDiceTip.text = LangConfig.Current.GetLangByKey("monopoly.noDice.desc");
        _levelStateTipText.text = LangConfig.Current.GetLangByKey("monopoly.level.desc");
        _levelStateBtnText.text = LangConfig.Current.GetLangByKey("monopoly.level.button");
        // The same jail description is formatted twice: with the literal 6 for the plain state
        // text and with the "[#dice]" token for the InlineText tip.
        _prisonStateTipText.text = string.Format(LangConfig.Current.GetLangByKey("monopoly.jail.desc"), 6);
        _prisonStateBtnText.text = LangConfig.Current.GetLangByKey("monopoly.jail.button");
        _prisonTipInlinText.text = string.Format(LangConfig.Current.GetLangByKey("monopoly.jail.desc"), "[#dice]");
        _awardBtnText.text = LangConfig.Current.GetLangByKey("monopoly.claim.button");
        _tapToContinue.text = LangConfig.Current.GetLangByKey("monopoly.Chaim.desc");
        _tapToContinue.gameObject.SetActive(false);

        // These registrations are paired with the unregistrations in OnDestroy. Keep the two lists
        // matched, or the event system will call into a destroyed view.
        EventManager.RegisterEvent(TTEvent.OnMonopolyDiceNumChange.ToString(), UpdateDiceDisplay);
        EventManager.RegisterEvent<int>(TTEvent.OnDiceBuySucceed.ToString(), PlayFlyBuyResultDiceIcon);

        _gridTrans.localScale = Vector3.one;
        // The cast forces float division; integer division would give 0 for any portrait screen.
        // Example: 1536x2048 gives 0.75, so the grid is enlarged to 1.15. 1080x1920 gives 0.5625,
        // so it stays at 1.
        if ((float)Screen.width / Screen.height >= 0.75f)
            _gridTrans.localScale = Vector3.one * 1.15f;
    }

    /// <summary>
    /// Throttled to about once per second by accumulating deltaTime. While the count is 0 this
    /// keeps the cooldown clock in UpdateDiceNum ticking.
    /// </summary>
    private void Update()
    {
        _lastTime += Time.deltaTime;
        if (_lastTime >= 1.0f)
        {
            _lastTime = 0.0f;
            if (GameManager.Instance.User.monopolyModel.GetHP() < 1)
            {
                UpdateDiceNum();
                _lastDiceIsLessOne = true;
            }
            else
            {
                // Example: the count is 0 at one tick and 1 at the next. The event fires, its
                // registered UpdateDiceDisplay swaps the gray dice for the idle one, and any other
                // listeners react too.
                if (_lastDiceIsLessOne)
                    EventManager.ExecuteEvent(TTEvent.OnMonopolyDiceNumChange.ToString());

                UpdateDiceNum();
                _lastDiceIsLessOne = false;
            }
        }
    }

    /// <summary>
    /// Handler for OnMonopolyDiceNumChange: refreshes the number text and the dice's gray or idle
    /// look together.
    /// </summary>
    private void UpdateDiceDisplay()
    {
        UpdateDiceNum();
        UpdateGrayDiceDisplay();
    }

    private void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnMonopolyDiceNumChange.ToString(), UpdateDiceDisplay);
        EventManager.UnregisterEvent<int>(TTEvent.OnDiceBuySucceed.ToString(), PlayFlyBuyResultDiceIcon);

    }

    public void OnClose()
    {

        // Closing only switches the activity UI off through MapController; this component keeps
        // its state and event registrations.
        MapController.current.SetMonopolyUIActive(false);
    }

    /// <summary>
    /// Builds the board from config. It sets each tile's icon and number, records the special tile
    /// indices, resets the dice to face 1, re-enables dice text updates and applies the saved
    /// activity state to the panels. On a count mismatch it logs and returns before touching any
    /// tile, so the rest of the view stays uninitialized.
    /// </summary>
    public void InitChesses()
    {
        if (_chesses.Length != MonoPolyFigConfig.Instance.items.Count)
        {
            DebugEx.Log("Monopoly", "_chesses.Length != MonoPolyFigConfig.Instance.items.Count. _chesses.Length : " + _chesses.Length + ", config's count : " + MonoPolyFigConfig.Instance.items.Count, Color.red);
            return;
        }
        for (int i = 0; i < _chesses.Length; i++)
        {
            _chesses[i].SetIcon(MonoPolyFigConfig.Instance.items[i].type, GetChessIconByType(MonoPolyFigConfig.Instance.items[i].type));
            // A tile's number grows with each completed loop. Example: result 10, CurrentLoop 2,
            // monopolyIncrease 5 gives 10 + 2*5 = 20. UpdateChesses repeats this formula, so
            // change both together.
            _chesses[i].SetNum(MonoPolyFigConfig.Instance.items[i].result + GameManager.Instance.User.monopolyModel.CurrentLoop * MonopolyCommonConfig.monopolyIncrease);

            // The chain is if-else, so a repeated type keeps the last matching index.
            if (MonoPolyFigConfig.Instance.items[i].type == MonopolyDataModel.ChessType.popcornBox)
                _prisonIndex = i;
            else if (MonoPolyFigConfig.Instance.items[i].type == MonopolyDataModel.ChessType.popcornBomb)
                _popcornBombIndex = i;
            else if (MonoPolyFigConfig.Instance.items[i].type == MonopolyDataModel.ChessType.gift)
                _GiftIndex = i;
            else if (MonoPolyFigConfig.Instance.items[i].type == MonopolyDataModel.ChessType.go)
                _GOIndex = i;
        }

        _lastDicePoint = 1;
        // Cleared before UpdateDiceNum so the refresh is not skipped if a purchase count-up was
        // still in progress when the board was rebuilt.
        GameManager.Instance.User.monopolyModel.disableDiceUpdate = false;
        UpdateDiceNum();
        UpdateGrayDiceDisplay();
        InitStateDisplay();

        // Fly icons are hidden here because a close in the middle of an animation can leave them
        // active.
        _levelFlyIcon.SetActive(false);
        _giftFlyIcon.SetActive(false);
        _prisonFlyIcon.SetActive(false);
        _diceFlyIcon.SetActive(false);
        _cakeFlyIcon.SetActive(false);
        _newTipObj.SetActive(GameManager.Instance.User.monopolyModel.IsNew); //第一次进入凤专屏
    }

    /// <summary>
    /// Hides every state panel first, then shows exactly one: the level panel, the prison setup,
    /// or, for every other state, the dice.
    /// </summary>
    private void InitStateDisplay()
    {
        SetLevelStateDisplay(false);
        SetPrisonStateDisplay(false);
        SetPrisonTipDisplay(false);
        SetCompleteDisplay(false);
        SetOneAwardDisplay(false);
        SetTwoAwardDisplay(false);
        SetAwardStateDisplay(false);
        SetDiceDisplay(false);

        switch (GameManager.Instance.User.monopolyModel.CurrentState)
        {
            case MonopolyDataModel.MonopolyState.Level:
                SetLevelStateDisplay(true);
                break;
            case MonopolyDataModel.MonopolyState.Prison:
                SetPrisonStateDisplay(true);
                break;
            default:
                SetDiceDisplay(true);
                break;
        }

        InitFairyDir();
    }

    /// <summary>
    /// Chooses the fairy's facing from its saved position. Tiles 0–3 and 12–15 use normal scale and
    /// 4–11 are mirrored, which matches the flips ExecMoveFairy makes on reaching tiles 4 and 12.
    /// </summary>
    private void InitFairyDir()
    {
        if ((GameManager.Instance.User.monopolyModel.Pos >= 0 && GameManager.Instance.User.monopolyModel.Pos < 4) ||
            (GameManager.Instance.User.monopolyModel.Pos >= 12 && GameManager.Instance.User.monopolyModel.Pos < 16))
        {
            _fairyAnim.transform.localScale = Vector3.one;
        }
        else
        {
            _fairyAnim.transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    /// <summary>
    /// Returns the sprite for each basic tile type from the template images. Types without a case,
    /// such as the prison and bomb tiles, get null.
    /// </summary>
    private Sprite GetChessIconByType(MonopolyDataModel.ChessType type)
    {
        switch (type)
        {
            case MonopolyDataModel.ChessType.go:
                return _chessGo.sprite;
            case MonopolyDataModel.ChessType.gift:
                return _chessGift.sprite;
            case MonopolyDataModel.ChessType.dice:
                return _chessDice.sprite;
            case MonopolyDataModel.ChessType.level:
                return _chessLevel.sprite;
            case MonopolyDataModel.ChessType.material1:
                return _chessMaterial1.sprite;
            case MonopolyDataModel.ChessType.material2:
                return _chessMaterial2.sprite;
            default:
                return null;
        }
    }

    /// <summary>
    /// 刷新棋子的显示
    /// </summary>
    public void UpdateChesses()
    {
        for (int i = 0; i < _chesses.Length; i++)
        {
            _chesses[i].SetNum(MonoPolyFigConfig.Instance.items[i].result + GameManager.Instance.User.monopolyModel.CurrentLoop * MonopolyCommonConfig.monopolyIncrease);
        }
        UpdateDiceNum();
    }

    /// <summary>
    /// Refreshes a single tile's number with the same loop formula as InitChesses; out-of-range
    /// indices are logged and ignored.
    /// </summary>
    public void UpdateChesses(int index)
    {
        if (index < 0 || index >= _chesses.Length)
        {
            DebugEx.Log("Monopoly", "Index in invaild!", Color.red);
            return;
        }
        _chesses[index].SetNum(MonoPolyFigConfig.Instance.items[index].result + GameManager.Instance.User.monopolyModel.CurrentLoop * MonopolyCommonConfig.monopolyIncrease);
    }

    /// <summary>
    /// Writes "have/need" and the bar fraction. The float cast keeps 3 of 10 at 0.3 rather than 0.
    /// The animated path eases the bar, and the other path sets it at once.
    /// </summary>
    public void UpdateMaterialNum(int materialNum, int cakeNeedMaterial, bool needPlayAnim)
    {
        _materialText.text = materialNum.ToString() + "/" + cakeNeedMaterial.ToString();
        float _tempNum = (float)materialNum / cakeNeedMaterial;
        if (needPlayAnim)
        {
            StartCoroutine(ExecMaterialProgressChangeAnim(_tempNum));
        }
        else
        {
            _materialProgress.fillAmount = _tempNum;
        }
    }

    /// <summary>
    /// Raises fillAmount at targetValue per second, so a rise from 0 takes about one second and a
    /// rise from a partly filled bar takes less. The last step can overshoot the target slightly,
    /// because the check runs after the increment.
    /// </summary>
    private IEnumerator ExecMaterialProgressChangeAnim(float targetValue)
    {
        float time = 1.0f;
        float oldValue = _materialProgress.fillAmount;

        // A nearly full bar means a cake was just finished, so the fill restarts from empty
        // instead of staying at full.
        if (oldValue > 0.999f)
        {
            oldValue = 0f;
            _materialProgress.fillAmount = 0.0f;
        }

        targetValue = Mathf.Clamp(targetValue, 0, 1f);
        // A lower or equal target jumps straight to the value; only increases are animated.
        if (targetValue > oldValue)
        {
            float inveralValue = targetValue / time;
            while (_materialProgress.fillAmount < targetValue)
            {
                _materialProgress.fillAmount += inveralValue * Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

        }
        else
        {
            _materialProgress.fillAmount = targetValue;
        }
    }

    /// <summary>
    /// With no dice left, shows the cooldown as hh:mm:ss; otherwise shows the count. Example: 3725
    /// seconds gives 1 hour, 125 % 3600 / 60 = 2 minutes and 3725 % 60 = 5 seconds, shown as
    /// "01:02:05". Hours do not wrap, so 90000 seconds shows "25:00:00".
    /// </summary>
    public void UpdateDiceNum()
    {
        if (GameManager.Instance.User.monopolyModel.disableDiceUpdate)
            return;
        var currentHp = GameManager.Instance.User.monopolyModel.GetHP();
        if (currentHp == 0)
        {
            int cdTime = GameManager.Instance.User.monopolyModel.GetColdDownTime(),
                hour = cdTime / 3600;
            _diceNum.text = string.Format(
                "{0:00}:{1:00}:{2:00}", hour,
                cdTime % 3600 / 60, cdTime % 60);
        }
        else
        {
            _diceNum.text = GameManager.Instance.User.monopolyModel.GetHP().ToString();
            // While the controller is showing the prison and the prison panel itself is hidden, a
            // count above zero brings the prison tip back.
            if (MonopolyController.Instance.currentDisplayState == MonopolyController.DisplayState.Prison
                && !_prisonStateObj.activeSelf)
            {
                _prisonTipObj.SetActive(true);
            }
        }
    }


    /// <summary>
    /// The dice looks gray only when the count is 0 and no free dice is available; the gray case
    /// also swaps the prison tip for the no-dice text.
    /// </summary>
    public void UpdateGrayDiceDisplay()
    {
        bool isGrayDice = GameManager.Instance.User.monopolyModel.GetHP() == 0 && !GameManager.Instance.User.monopolyModel.HasFreeDice;
        string animName = string.Empty;
        if (isGrayDice)
        {
            animName = "add" + _lastDicePoint;
            SetPrisonTipDisplay(false);
            SetDiceTipText(true);
        }
        else
        {
            animName = "hx_" + _lastDicePoint;
            SetDiceTipText(false);
        }
        // Leaves an identical animation running so that repeated refreshes do not restart the loop
        // from its first frame.
        var state = _diceAnim.AnimationState.GetCurrent(0);
        if (state != null && state.Animation != null && state.Animation.Name == animName)
            return;
        _diceAnim.Update(0);
        _diceAnim.AnimationState.SetAnimation(0, animName, true);
    }

    /// <summary>
    /// Chooses the tip under the dice: the no-dice text, nothing while in prison, or the continue
    /// prompt otherwise.
    /// </summary>
    private void SetDiceTipText(bool isNoDice)
    {
        if (isNoDice)
        {
            _noDiceTip.text = LangConfig.Current.GetLangByKey("monopoly.noDice.desc");
        }
        else
        {
            if (GameManager.Instance.User.monopolyModel.CurrentState == MonopolyDataModel.MonopolyState.Prison)
            {
                _noDiceTip.text = string.Empty;
            }
            else
            {
                _noDiceTip.text = LangConfig.Current.GetLangByKey("key_continue");
            }
        }
    }

    public void SetDiceTipVisiable(bool isVisiable)
    {
        _noDiceTip.gameObject.SetActive(isVisiable);
    }

    /// <summary>
    /// A target of 0 only restores the dice's scale and plays no roll; any other value starts the
    /// roll coroutine.
    /// </summary>
    public void PlayDiceAnim(int targetPoint)
    {
        _diceAnim.transform.localScale = Vector3.one;
        if (targetPoint == 0)
        {
            return;
        }

        StartCoroutine(ExecPlayDiceAnim(targetPoint));
    }

    /// <summary>
    /// Example: resting on 2 and rolling 5 plays "s2_5" once. After a fixed 1.8 seconds the face
    /// becomes 5 and "hx_5" loops. The wait is not taken from the animation's length, so a longer
    /// clip would be cut off by the idle loop.
    /// </summary>
    private IEnumerator ExecPlayDiceAnim(int targetPoint)
    {
        _diceAnim.Update(0);
        string animName = "s" + _lastDicePoint + "_" + targetPoint;
        _diceAnim.AnimationState.SetAnimation(0, animName, false);
        yield return new WaitForSeconds(1.8f);
        _lastDicePoint = targetPoint;
        SetDiceStillAnim(true);
    }

    /// <summary>
    /// true selects the normal idle loop for the current face and false selects the gray "add"
    /// loop.
    /// </summary>
    public void SetDiceStillAnim(bool enableHX)
    {
        _diceAnim.Update(0);
        string animName = enableHX ? "hx_" + _lastDicePoint : "add" + _lastDicePoint;
        _diceAnim.AnimationState.SetAnimation(0, animName, true);
    }

    /// <summary>
    /// Hides the dice tip and shrinks the dice to zero over the given time. The dice object stays
    /// active, so SetDiceDisplay or PlayDiceComeinAnim must restore its scale.
    /// </summary>
    public void PlayHideDiceAnim(float time)
    {
        SetDiceTipVisiable(false);
        _diceAnim.gameObject.RunActions(
                        new MTScaleTo(time, 0)
                        ,
                        new MTCallFunc(() =>
                        {

                        })
                    );
    }

    /// <summary>
    /// Scale is reset on every call, so a dice shrunk by PlayHideDiceAnim reappears at full size;
    /// the looks depends on whether any dice remain.
    /// </summary>
    public void SetDiceDisplay(bool isShow)
    {
        _dieceObj.gameObject.SetActive(isShow);
        _diceAnim.transform.localScale = Vector3.one;
        if (isShow)
        {
            SetDiceStillAnim((GameManager.Instance.User.monopolyModel.GetHP() > 0));
        }
    }

    public void PlayDiceComeinAnim(System.Action callBack)
    {
        StartCoroutine(ExecPlayDiceComeinAnim(callBack));
    }

    /// <summary>
    /// Grows the dice from zero over _diceHideTime, then resets the face to 1 so the next roll
    /// animation name starts with "s1_". The callback runs only after the growth time has passed.
    /// </summary>
    private IEnumerator ExecPlayDiceComeinAnim(System.Action callBack)
    {
        _diceAnim.transform.localScale = Vector3.zero;

        _diceAnim.gameObject.RunActions(
                        new MTScaleTo(_diceHideTime, 1)
                        ,
                        new MTCallFunc(() =>
                        {

                        })
                    );

        yield return new WaitForSeconds(_diceHideTime);
        _lastDicePoint = 1;
        if (callBack != null)
        {
            callBack();
        }
    }

    public void SetLevelStateDisplay(bool isShow)
    {
        _levelStateObj.SetActive(isShow);
    }

    /// <summary>
    /// The prison panel object is always switched off here whichever way isShow goes. With isShow
    /// set, the tip appears only while dice remain. The dice is shown and its gray state refreshed
    /// in both cases.
    /// </summary>
    public void SetPrisonStateDisplay(bool isShow)
    {
        _prisonStateObj.SetActive(false);
        if (isShow)
        {
            if (GameManager.Instance.User.monopolyModel.GetHP() == 0)
            {
                _prisonTipObj.SetActive(false);
            }
            else
            {
                _prisonTipObj.SetActive(true);
            }
        }
        SetDiceDisplay(true);
        UpdateGrayDiceDisplay();
    }

    public void ShowPrisonStateAnim(System.Action callBack)
    {
        StartCoroutine(ExecShowPrisonStateAnim(callBack));
    }

    /// <summary>
    /// Shows the prison tip text without its play button, then waits _prisonShowTime before handing
    /// control back.
    /// </summary>
    private IEnumerator ExecShowPrisonStateAnim(System.Action callBack)
    {
        _prisonTipObj.SetActive(true);
        _prisonStateTipText.gameObject.SetActive(true);
        _prisonPlayBtn.SetActive(false);
        UpdateGrayDiceDisplay();
        yield return new WaitForSeconds(_prisonShowTime);

        if (callBack != null)
        {
            callBack();
        }
    }

    public void SetCompleteDisplay(bool isShow)
    {
        _completeStateObj.SetActive(isShow);
    }

    /// <summary>
    /// Opacity is restored to 1 first because PlayHideCompleteAnim faded both elements to 0 on the
    /// previous lap. The panel pops in along _completeShowAnimCurve and switches itself off when
    /// the scale tween ends.
    /// </summary>
    private void PlayShowCompleteAnim(float duration)
    {
        _completeStateTipText.text = string.Format(LangConfig.Current.GetLangByKey("monopoly.loop.desc"), GameManager.Instance.User.monopolyModel.CurrentLoop);
        _completeStateObj.SetActive(true);
        _completeStateObj.transform.localScale = Vector3.zero;
        _completeStateIcon.color = new Color(1, 1, 1, 1);
        _completeTipText.color = new Color(_completeTipText.color.r, _completeTipText.color.g, _completeTipText.color.b, 1);

        _completeStateObj.transform.DOScale(new Vector3(1, 1, 1), duration).SetEase(_completeShowAnimCurve).OnComplete(() =>
        {
            _completeStateObj.SetActive(false);
        });
    }

    /// <summary>
    /// Fades the icon with the frame-driven FadeImage coroutine and the text with a DOTween fade,
    /// both over the same duration.
    /// </summary>
    private void PlayHideCompleteAnim(float duration)
    {
        StartCoroutine(FadeImage(_completeStateIcon, duration, 0.0f));
        _completeTipText.DOFade(0, duration);
    }

    public void SetPrisonTipDisplay(bool isShow)
    {
        _prisonTipObj.SetActive(isShow);
    }

    /// <summary>
    /// Showing either award layout also shows the shared award panel; hiding one leaves the panel
    /// for the caller to manage.
    /// </summary>
    public void SetOneAwardDisplay(bool isShow)
    {
        _oneAwardObj.SetActive(isShow);
        if (isShow)
        {
            SetAwardStateDisplay(isShow);
        }
    }

    public void SetTwoAwardDisplay(bool isShow)
    {
        if (isShow)
        {
            SetAwardStateDisplay(isShow);
        }
        _twoAwardObj.SetActive(isShow);
    }

    /// <summary>
    /// Hiding the panel also hides the gift and cake fly icons, which are shown on top of it.
    /// </summary>
    public void SetAwardStateDisplay(bool isShow)
    {
        if (!isShow)
        {
            _giftFlyIcon.SetActive(false);
            _cakeFlyIcon.SetActive(false);
        }

        _awardStateObj.SetActive(isShow);
    }

    public void SetGetAwardBtnVisiable(bool isVisiable)
    {
        _tapToContinue.gameObject.SetActive(isVisiable);
    }

    public void SetFairyPos(int index)
    {
        if (index < 0 || index >= _chesses.Length)
        {
            DebugEx.Log("Monopoly", "index is error, index : " + index + ", _chesses.Length : " + _chesses.Length);
            return;
        }
        // Snaps without animation; MoveFairy is the animated path.
        _fairyTrans.transform.position = _chesses[index].transform.position;
    }

    /// <summary>
    /// Skips the call when that animation already plays on track 0, so a walking loop continues
    /// smoothly across hops in the same direction.
    /// </summary>
    public void SetFairyAnimState(string animName, bool isLoop)
    {
        var state = _fairyAnim.AnimationState.GetCurrent(0);
        if (state != null && state.Animation != null && state.Animation.Name == animName)
        {
            return;
        }

        _fairyAnim.AnimationState.SetAnimation(0, animName, isLoop);
    }

    public void SetPrisonChessAnim(string animName, bool isLoop)
    {
        _chesses[_prisonIndex].anim.AnimationState.SetAnimation(0, animName, isLoop);
    }

    public void SetFairyVisiable(bool isVisiable)
    {
        _fairyTrans.gameObject.SetActive(isVisiable);
    }

    public void MoveFairy(int startIndex, int endIndex, System.Action callBack)
    {
        StartCoroutine(ExecMoveFairy(startIndex, endIndex, callBack));
    }

    /// <summary>
    /// Walks the fairy one tile per _moveSpeed seconds. A target below the start wraps past the end
    /// of the board. Example: start 14, end 2 gives steps 14, 15, 0, 1, 2, which is four hops and
    /// one lap. If start equals end there are no hops and the callback runs at once.
    /// </summary>
    private IEnumerator ExecMoveFairy(int startIndex, int endIndex, System.Action callBack)
    {
        List<int> stepList = new List<int>();
        if (endIndex < startIndex)
        {
            //先走完当前回合
            for (int i = startIndex; i < 16; i++)
            {
                stepList.Add(i);
            }
            for (int i = 0; i <= endIndex; i++)
            {
                stepList.Add(i);
            }
        }
        else
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                stepList.Add(i);
            }
        }

        string lastAnimName = string.Empty;
        for (int i = 0; i < stepList.Count - 1; i++)
        {
            int nextPos = stepList[i + 1];

            string animName = GetMoveAnimByNextPos(nextPos);
            // The walk animation changes only when the direction changes, for example from walk_R
            // to walk_D on reaching tile 5.
            if (animName != lastAnimName)
            {
                SetFairyAnimState(GetMoveAnimByNextPos(nextPos), true);
                lastAnimName = animName;
            }
            _fairyTrans.gameObject.RunActions(
                                                new MTMoveTo(_moveSpeed, _chesses[nextPos].transform.position)
                                            );
            // The highlight timing depends on the board edge. Down hops (5–8) light the tile at
            // 0.8 of the hop, up hops (0 and 13–15) at 0.2, and the rest at the midpoint. With
            // _moveSpeed 0.6 this gives 0.48 then 0.12, 0.12 then 0.48, or 0.3 then 0.3, so every
            // hop still lasts 0.6 seconds.
            bool isDown = nextPos >= 5 && nextPos <= 8;
            bool isUp = nextPos == 0 || (nextPos >= 13 && nextPos <= 15);
            float fairyDeltaDis = 0.3f;
            float moveTime = 0;
            if (isDown)
            {
                moveTime = _moveSpeed * (0.5f + fairyDeltaDis);
            }
            else if (isUp)
            {
                moveTime = _moveSpeed * (0.5f - fairyDeltaDis);
            }
            else
            {
                moveTime = _moveSpeed * 0.5f;
            }
            DebugEx.Log("Monopoly", "nextPos : " + nextPos + ", moveTime : " + moveTime);
            yield return new WaitForSeconds(moveTime);
            LightChess(nextPos);
            SoundManager.Instance.MonopolyWalk();
            yield return new WaitForSeconds(_moveSpeed - moveTime);

            //移动到GO点，摇出数字
            if (nextPos == 0)
            {
                PlayHideDiceAnim(_diceHideTime);
                PlayScrollLight(() =>
                {
                    PlayDiceComeinAnim(null);
                    if (GameManager.Instance.User.monopolyModel.GetHP() == 0)
                    {
                        SetDiceTipText(true);
                    }
                    else
                    {
                        SetDiceTipText(false);
                    }
                    LightChess(0);
                }, true);
                yield return new WaitForSeconds(_scrollLightDelayTime + _scrollLightTime + _diceHideTime);
            }
            //调整animation方向
            if (nextPos == 4)
            {
                _fairyAnim.transform.localScale = new Vector3(-1, 1, 1);

            }
            else if (nextPos == 12 && stepList[stepList.Count - 1] != 12)
            {
                _fairyAnim.transform.localScale = new Vector3(1, 1, 1);
            }
        }

        if (callBack != null)
        {
            callBack();
        }
    }

    /// <summary>
    /// Maps the next tile to a walk clip: 1–4 walk_R, 0 and 5–8 walk_D (0 falls through the first
    /// test), 9–12 walk_R, and 13–15 walk_U.
    /// </summary>
    private string GetMoveAnimByNextPos(int nextPos)
    {
        if (nextPos < 5 && nextPos != 0)
        {
            return "walk_R";
        }
        else if (nextPos < 9)
        {
            return "walk_D";
        }
        else if (nextPos < 13)
        {
            return "walk_R";
        }
        else
        {
            return "walk_U";
        }
    }

    /// <summary>
    /// 高亮棋子
    /// </summary>
    /// <param name="index">停留的index</param>
    public void LightChess(int index, float targtScale = 0.8f)
    {
        // Lights only the given tile. For an ordinary tile, its icon shrinks to targtScale and
        // every other icon goes back to 1. Example: LightChess(3) sets tile 3 to 0.8 and the rest
        // to 1.0. For the GO, prison, gift or bomb tile, no icon scale is changed at all.
        for (int i = 0; i < _chesses.Length; i++)
        {
            _chesses[i].SetLight(i == index);
            if (index != _GOIndex && index != _prisonIndex && index != _GiftIndex && index != _popcornBombIndex)
                _chesses[i].SetIconScale(i == index ? targtScale : 1.0f);
        }
    }

    public void MoveToPrison(System.Action callBack)
    {
        StartCoroutine(ExecMoveToPrison(callBack));
    }

    /// <summary>
    /// Plays the bomb tile animation and flies the fairy to the prison tile along two per-axis
    /// curves. The sound plays after 0.2 seconds and the coroutine waits out the rest, so the total
    /// is _flyToPrisonTime. The prison tile is lit only when a callback is given.
    /// </summary>
    private IEnumerator ExecMoveToPrison(System.Action callBack)
    {
        _chesses[_popcornBombIndex].anim.AnimationState.SetAnimation(0, "binggan_tan", false);
        _fairyTrans.DOMoveX(_chesses[_prisonIndex].transform.position.x, _flyToPrisonTime).SetEase(_flyToPrisonCurveX);
        _fairyTrans.DOMoveY(_chesses[_prisonIndex].transform.position.y, _flyToPrisonTime).SetEase(_flyToPrisonCurveY);

        _fairyAnim.AnimationState.SetAnimation(0, "binggan_tanfei", true);
        float flySoundDelayTime = 0.2f;

        yield return new WaitForSeconds(flySoundDelayTime);
        //播放撒花音效
        SoundManager.Instance.MonopolyFairyFly();
        yield return new WaitForSeconds(_flyToPrisonTime - flySoundDelayTime);
        if (callBack != null)
        {
            LightChess(_prisonIndex);
            callBack();
        }
    }

    /// <summary>
    /// pos is checked against the config item count; _chesses is indexed with it afterwards, which
    /// relies on InitChesses' equal-length check.
    /// </summary>
    public void PlayCollectMaterialEffect(int pos, System.Action callBack, int materialNum)
    {
        if (pos < 0 || pos >= MonoPolyFigConfig.Instance.items.Count)
        {
            DebugEx.Log("Monopoly", "The pos is invialid! pos : " + pos, Color.red);
            return;
        }
        StartCoroutine(ExecPlayCollectMaterialEffect(pos, callBack, materialNum));
        SoundManager.Instance.MonopolyGetMaterial();
    }

    /// <summary>
    /// Sends up to five fragment clones, scaled 0.6, 0.7, 0.8 and so on, largest first, 0.1 seconds
    /// apart. Only the first one launched carries the callback and the arrival effects. Example:
    /// materialNum 3 gives clones at 0.6, 0.7 and 0.8, and the 0.8 clone triggers the callback.
    /// With materialNum at most 0 nothing flies and the callback never runs; when pieces do fly, it
    /// is called without a null check, so callers must supply one.
    /// </summary>
    private IEnumerator ExecPlayCollectMaterialEffect(int pos, System.Action callBack, int materialNum)
    {
        var _currEffect = _chesses[pos];

        GameObject flyingTar = MonoPolyFigConfig.Instance.items[pos].type == MonopolyDataModel.ChessType.material1 ? _materialFlyTarget1 : _materialFlyTarget2;
        // The template is only positioned and hidden; the clones copy its parent and state and do
        // the flying.
        flyingTar.transform.position = _currEffect.transform.position;
        flyingTar.transform.localScale = Vector3.one;
        flyingTar.SetActive(false);

        float interval = 0.1f;

        int num = Mathf.Min(materialNum, 5);
        List<GameObject> flyObjList = new List<GameObject>();

        for (int i = 0; i < num; ++i)
        {
            GameObject copyObj = GameObject.Instantiate(flyingTar) as GameObject;
            copyObj.transform.parent = flyingTar.transform.parent;
            copyObj.transform.position = _currEffect.transform.position;
            copyObj.transform.localScale = Vector3.one * (0.6f + i * 0.1f);
            flyObjList.Add(copyObj);
        }

        for (int i = 0; i < num; ++i)
        {
            GameObject flyObj = flyObjList[num - i - 1];
            flyObj.SetActive(true);
            if (i == 0)
            {
                ExecFlyMaterial(flyObj, () =>
                {
                    callBack();
                    _materialEffect.gameObject.SetActive(true);
                    _materialEffect.Initialize(true);
                    _materialEffect.Update(0);
                    _materialEffect.AnimationState.SetAnimation(0, "huangxing", false);

                    _cakeEffect.gameObject.SetActive(true);
                    _cakeEffect.Initialize(true);
                    _cakeEffect.Update(0);
                    _cakeEffect.AnimationState.SetAnimation(0, "jinfenguangxiao", false);
                });
            }
            else
            {
                ExecFlyMaterial(flyObj, null);
            }
            yield return new WaitForSeconds(interval);
        }
    }

    /// <summary>
    /// Sends one object along a named curve in local space, then destroys it before calling back.
    /// The squared distance between 10000 and 250000 (100 to 500 units) maps to 0–1 and then to a
    /// value from 1 to 1.5 that is passed to the curve. Example: a distance of 300 gives 90000,
    /// then (90000-10000)/240000 ≈ 0.33, then about 1.17.
    /// </summary>
    private void ExecFlyMaterial(GameObject flyingTar, System.Action callBack)
    {
        float startScale = flyingTar.transform.localScale.x;
        Vector3 disVec3 = _materialTargetTrans.localPosition - flyingTar.transform.localPosition;
        var rateDeltaDis = Mathf.InverseLerp(10000.0f, 250000.0f, disVec3.sqrMagnitude);
        var deltaScale = Mathf.Lerp(1.0f, 1.5f, rateDeltaDis);
        string curveName = "MonopolyMaterialFlyCurve1";

        // Under one unit of horizontal offset the target is straight above, so the vertical-only
        // curve is used.
        if (Mathf.Abs(disVec3.x) < 1.0f) //直接上飞
        {
            curveName = "MonopolyMaterialFlyCurve2";
        }

        var info = new AnimCurveInfo(flyingTar, disVec3.x, disVec3.y, 1.0f * startScale, 1.0f * startScale, deltaScale, false)
        {
            startPos = flyingTar.transform.localPosition,
            endCallBack = () =>
            {
                GameObject.DestroyImmediate(flyingTar);
                if (callBack != null)
                {
                    callBack();
                }
            }
        };
        AnimCurveManager.Current.CurveFlyTo(info, curveName);
    }

    /// <summary>
    /// The gift box is shown and opened first; the popup is built from its callback, about 2.8
    /// seconds later with default timings.
    /// </summary>
    public void PlayShowGiftStateAnim(System.Action callBack, List<SystemAwardItem> awards)
    {
        StartCoroutine(ExecPlayShowGiftIconAnim(() => { PopUpAward(callBack, awards); }));
    }

    /// <summary>
    /// Fills the one-award or two-award layout and scales it in over one second; the continue
    /// button and the callback wait for that tween. Any other award count is logged and the
    /// callback is never called.
    /// </summary>
    private void PopUpAward(System.Action callBack, List<SystemAwardItem> awards)
    {
        SoundManager.Instance.MonopolyBoxOpen();
        SetAwardStateDisplay(true);
        SetGetAwardBtnVisiable(false);

        if (awards.Count == 1)
        {
            SetTwoAwardDisplay(false);
            SetOneAwardDisplay(true);
            _oneAwardIcon.sprite = AssetUtility.GetSystemAwardSprite(awards[0]);
            AssetUtility.SetAwardNum(awards[0], _oneAwardCenterNum, _oneAwardNum);
            _oneAwardObj.transform.localScale = Vector3.zero;
            float _effectTime = 1.0f;
            _oneAwardObj.transform.DOScale(Vector3.one, _effectTime).OnComplete(() =>
            {
                SetGetAwardBtnVisiable(true);
                if(callBack != null)
                {
                    callBack();
                }
            });
        }
        else if (awards.Count == 2)
        {
            SetOneAwardDisplay(false);
            SetTwoAwardDisplay(true);
            _twoAwardIcon01.sprite = AssetUtility.GetSystemAwardSprite(awards[0]);
            _twoAwardIcon02.sprite = AssetUtility.GetSystemAwardSprite(awards[1]);

            AssetUtility.SetAwardNum(awards[0], _twoAwardCenterNum01, _twoAwardNum01);
            AssetUtility.SetAwardNum(awards[1], _twoAwardCenterNum02, _twoAwardNum02);
            _twoAwardObj.transform.localScale = Vector3.zero;
            float _effectTime = 1.0f;
            _twoAwardObj.transform.DOScale(Vector3.one, _effectTime).OnComplete(() =>
            {
                SetGetAwardBtnVisiable(true);
                if(callBack != null)
                {
                    callBack();
                }
            });
        }
        else
        {
            DebugEx.Log("Monopoly", "Current chess gift award is error!", Color.red);
        }
    }

    /// <summary>
    /// Flies a dice from the given tile toward the dice counter before calling back.
    /// </summary>
    public void PlayShowDiceStateAnim(int pos, System.Action callBack)
    {
        PlayFlyDiceIcon(pos, () =>
        {
            if (callBack != null)
            {
                callBack();
            }
        });
    }

    /// <summary>
    /// Chains three stages: the prison tile's drop animation (1.3 seconds), the prison tip
    /// (_prisonShowTime), then the fairy's facing is mirrored before the caller's callback.
    /// </summary>
    public void PlayShowPrisonStateAnim(System.Action callBack)
    {
        PlayPutInPrisonAnim(() => 
            ShowPrisonStateAnim(() =>
            {
                _fairyAnim.transform.localScale = new Vector3(-1, 1, 1);
                if (callBack != null)
                {
                    callBack();
                }
            })
            );
    }

    public void PlayPrisonChessAnim(string anim, bool isLoop)
    {
        _chesses[_prisonIndex].anim.AnimationState.SetAnimation(0, anim, isLoop);
    }

    public void PlayShowLevelIconAnim(System.Action callBack)
    {
        StartCoroutine(ExecPlayShowLevelIconAnim(callBack));
    }

    /// <summary>
    /// Scales the level icon, button and text in together along _iconComeInCurve and calls back
    /// once _levelShowTime has passed.
    /// </summary>
    private IEnumerator ExecPlayShowLevelIconAnim(System.Action callBack)
    {
        _levelStateObj.SetActive(true);
        _levelStateTipText.gameObject.SetActive(true);
        _levelStateBtn.SetActive(true);
        _levelStateIcon.transform.localScale = Vector3.zero;
        _levelbtnObj.transform.localScale = Vector3.zero;
        _levelStateTipText.transform.localScale = Vector3.zero;

        _levelStateIcon.transform.DOScale(1.0f, _levelShowTime).SetEase(_iconComeInCurve);
        _levelbtnObj.transform.DOScale(1.0f, _levelShowTime).SetEase(_iconComeInCurve);
        _levelStateTipText.transform.DOScale(1.0f, _levelShowTime).SetEase(_iconComeInCurve);

        yield return new WaitForSeconds(_levelShowTime);

        if (callBack != null)
        {
            callBack();
        }

        _levelStateTipText.gameObject.SetActive(true);
        _levelStateBtn.SetActive(true);
    }

    /// <summary>
    /// Pops the gift box in by scale and fades it from transparent over _giftAwardShowTime, then
    /// hands over to the opening sequence.
    /// </summary>
    IEnumerator ExecPlayShowGiftIconAnim(System.Action callBack)
    {
        _awardStateObj.SetActive(true);
        _oneAwardObj.SetActive(false);
        _twoAwardObj.SetActive(false);

        SetGetAwardBtnVisiable(false);
        _giftFlyIcon.SetActive(true);
        _giftIconAnim.AnimationState.SetAnimation(0, "youxiqilihe_jingtai", true);
        _giftIconGuangAnim.gameObject.SetActive(false);

        _giftIconGuangAnim.transform.localScale = Vector3.zero;
        _giftFlyIcon.transform.localScale = Vector3.zero;
        _giftIconAnim.color = new Color(1, 1, 1, 0);

        _giftFlyIcon.transform.DOScale(1.0f, _giftAwardShowTime).SetEase(_iconComeInCurve);
        StartCoroutine(FadeSkeletonAnim(_giftIconAnim, _giftAwardShowTime, 1.0f));

        yield return new WaitForSeconds(_giftAwardShowTime);
        StartCoroutine(ExecEndGiftIconFly(callBack));
    }

    /// <summary>
    /// Plays the box's breathing loop for one second, then the open clip. 0.8 seconds later the
    /// glow grows in and the callback runs; the coroutine then waits out the remaining 1.2 seconds
    /// with nothing else scheduled.
    /// </summary>
    IEnumerator ExecEndGiftIconFly(System.Action callBack)
    {
        float giftBoxShowTime = 1.0f;
        float giftBoxOpenTime = 2.0f;

        _giftIconAnim.AnimationState.SetAnimation(0, "youxiqilihe_huxi", true);
        yield return new WaitForSeconds(giftBoxShowTime);

        _giftIconAnim.AnimationState.SetAnimation(0, "youxiqilihe_dakai1", false);
        float delayTime = 0.8f;
        float guangEffectShowTime = 1.0f;
        yield return new WaitForSeconds(delayTime);

        _giftIconGuangAnim.gameObject.SetActive(true);
        _giftIconGuangAnim.transform.localScale = Vector3.zero;
        _giftIconGuangAnim.gameObject.RunAction(new MTScaleTo(guangEffectShowTime, 1.0f));

        callBack();
        yield return new WaitForSeconds(giftBoxOpenTime - delayTime);
    }

    /// <summary>
    /// 播放一个骰子降落到目标去的动画
    /// </summary>
    public void PlayFlyDiceIcon(int pos, System.Action callBack)
    {
        if (pos < 0 || pos >= MonoPolyFigConfig.Instance.items.Count)
        {
            DebugEx.Log("Monopoly", "The pos is invialid! pos : " + pos, Color.red);
            return;
        }
        SoundManager.Instance.MonopolyGetMaterial();
        _diceFlyIcon.transform.position = _chesses[pos].transform.position;
        _diceFlyIcon.transform.localScale = Vector3.one;
        _diceFlyIcon.SetActive(true);
        ExecDiceFly(_diceFlyIcon, _diceFlyTargetTrans, () =>
        {
            _diceFlyIcon.SetActive(false);
            callBack();
        });
    }

    public void PlayFlyBuyResultDiceIcon(int num)
    {
        StartCoroutine(ExectPlayFlyBuyResultDiceIcon(num));
    }

    /// <summary>
    /// Flies dice icons from the dice to the counter after a purchase. The count is mapped first:
    /// the config's free-dice amount flies 3 icons, monopolySpecialDiceNum flies 5, and any other
    /// amount flies that many. The counter counts up from 0 to the purchased amount when the first
    /// icon launched arrives, which is the last one created.
    /// </summary>
    IEnumerator ExectPlayFlyBuyResultDiceIcon(int num)
    {
        float flyInterval = 0.1f;

        _diceFlyIcon.SetActive(false);
        int originalNum = num;
        if (originalNum == MonopolyController.adConfig.FreeDice)
        {
            num = 3;
        }
        else if (originalNum == MonopolyCommonConfig.monopolySpecialDiceNum)
        {
            num = 5;
        }

        List<GameObject> flyObjList = new List<GameObject>();
        for (int i = 0; i < num; ++i)
        {
            GameObject copyObj = GameObject.Instantiate(_diceFlyIcon) as GameObject;
            copyObj.transform.parent = _diceFlyIcon.transform.parent;
            copyObj.transform.position = _diceAnim.transform.position;
            copyObj.transform.localScale = Vector3.one;
            copyObj.SetActive(true);
            flyObjList.Add(copyObj);
        }

        for (int i = 0; i < flyObjList.Count; ++i)
        {
            GameObject flyObj = flyObjList[flyObjList.Count - i - 1];
            if (i == 0)
            {
                ExecDiceFly(flyObj, _diceFlyTargetTrans, () => {
                    GameObject.DestroyImmediate(flyObj);
                    DiceNumScrollChange(0, originalNum);
                }
                , 0.7f);
            }
            else
            {
                ExecDiceFly(flyObj, _diceFlyTargetTrans, () => {
                    GameObject.DestroyImmediate(flyObj);
                }
                , 0.7f);
            }
            yield return new WaitForSeconds(flyInterval);
        }
    }

    void DiceNumScrollChange(int startNum, int targetNum)
    {
        StartCoroutine(ExecDiceNumSCrollChange(startNum, targetNum));
    }
    /// <summary>
    /// Counts the text up one step every 0.025 seconds; for example, 20 dice take 0.5 seconds. It
    /// then clears disableDiceUpdate so the polled refresh takes over again.
    /// </summary>
    IEnumerator ExecDiceNumSCrollChange(int startNum, int targetNum)
    {
        float intervalTime = 0.025f;
        _diceNum.text = startNum.ToString();

        while(startNum < targetNum)
        {
            yield return new WaitForSeconds(intervalTime);
            startNum++;
            _diceNum.text = startNum.ToString();
        }

        GameManager.Instance.User.monopolyModel.disableDiceUpdate = false;
    }

    /// <summary>
    /// Builds the cake clip name. A played state 1 uses "diaoluo{i}_1". A played later state uses a
    /// transition name: cakeIndex 2 with state 3 gives "dg2_2_dg2_3". A static display uses
    /// "jingtai{i}_{state}".
    /// </summary>
    public void SetCakeIconState(int state, int cakeIndex, bool needPlay)
    {
        string animName = string.Empty;
        if (needPlay)
        {
            if (state == 1)
            {
                animName = "diaoluo" + cakeIndex + "_1";
            }
            else
            {
                animName = "dg" + cakeIndex + "_" + (state - 1) + "_dg" + cakeIndex + "_" + state;
            }
        }
        else
        {
            animName = "jingtai" + cakeIndex + "_" + state;
        }
        _cakeAnim.AnimationState.SetAnimation(0, animName, false);
    }

    /// <summary>
    /// The skeleton is reinitialized on show so the next clip starts from a fresh pose.
    /// </summary>
    public void SetCakeIconVisiable(bool isVisiable)
    {
        _cakeAnim.gameObject.SetActive(isVisiable);
        if (isVisiable)
        {
            _cakeAnim.Initialize(true);
            _cakeAnim.Update(0);
        }
    }

    public void ShowCakeAward(System.Action callBack, List<SystemAwardItem> awards, int cakeIconIndex, int nextCakeIconIndex)
    {
        StartCoroutine(ExecShowCakeAward(callBack, awards, cakeIconIndex, nextCakeIconIndex));
    }

    /// <summary>
    /// Plays the finished-cake transition, a sound and the NPC reaction. After 1.3 seconds the cake
    /// is hidden and a copy flies to the award target. 0.5 seconds after launch the next cake
    /// reappears with its drop clip while the flight continues. On arrival the copy vanishes and
    /// the popup opens.
    /// </summary>
    private IEnumerator ExecShowCakeAward(System.Action callBack, List<SystemAwardItem> awards, int cakeIconIndex, int nextCakeIconIndex)
    {
        float cakeEffectTime = 1.3f;

        SetCakeIconState(3, cakeIconIndex, true);
        SoundManager.Instance.MonopolyCakeComplete();
        PlayNPCSatisfiedAnim();
        yield return new WaitForSeconds(cakeEffectTime);
        SetCakeIconVisiable(false);

        _cakeFlyIcon.transform.position = _cakeAnim.transform.position;
        _cakeFlyIcon.transform.localScale = Vector3.one;
        _cakeIconAnim.color = new Color(1,1,1,1);
       
        _cakeIconAnim.AnimationState.SetAnimation(0, "jingtai" + cakeIconIndex + "_3", true);
        _cakeFlyIcon.gameObject.SetActive(true);

        Vector3 disVec3 = _cakeFlyTargetTrans.localPosition - _cakeFlyIcon.transform.localPosition;
        string curveName = "MonopolyAwardFlyCurve";

        var info = new AnimCurveInfo(_cakeFlyIcon, disVec3.x, disVec3.y, 1, 1, _iconFlyTime, false)
        {
            startPos = _cakeFlyIcon.transform.localPosition,
            endCallBack = () =>
            {
                StartCoroutine(ExecShowCakeAward(cakeIconIndex, () => { PopUpCakeAward(callBack, awards); }));
            }
        };
        AnimCurveManager.Current.CurveFlyTo(info, curveName);

        float delayPlayNextCakeEffect = 0.5f;
        yield return new WaitForSeconds(delayPlayNextCakeEffect);
        SetCakeIconVisiable(true);
        SetCakeIconState(1, nextCakeIconIndex, true);
    }

    /// <summary>
    /// Works like PopUpAward but formats the numbers inline, plays the sparkle effect and hides the
    /// cake fly icon when the scale-in ends. A null list is logged, and neither the popup nor the
    /// callback happens.
    /// </summary>
    private void PopUpCakeAward(System.Action callBack, List<SystemAwardItem> awards)
    {
        if (awards == null)
        {
            DebugEx.Log("Monopoly", "The Award is null!", Color.red);
            return;
        }
        SoundManager.Instance.MonopolyBoxOpen();
        SetAwardStateDisplay(true);
        SetGetAwardBtnVisiable(false);

        if (awards.Count == 1)
        {
            SetTwoAwardDisplay(false);
            SetOneAwardDisplay(true);
            _oneAwardEffect.Initialize(true);
            _oneAwardEffect.AnimationState.SetAnimation(0, "xingxing", false);
            _oneAwardIcon.sprite = AssetUtility.GetSystemAwardSprite(awards[0]);
            // Unlimited energy counts minutes: 90 shows "1h30min", 60 shows "1h", 45 shows "45min"
            // and 0 shows nothing; other items show "x" and the count.
            if (awards[0].type == SysteItemType.UnlimitEnergy)
            {
                int _tempHour = awards[0].num / 60;
                int _tempMinute = awards[0].num % 60;
                _oneAwardNum.text = string.Empty;
                _oneAwardCenterNum.text = (_tempHour > 0 ? _tempHour.ToString() + "h" : string.Empty) + (_tempMinute > 0 ? _tempMinute.ToString() + "min" : string.Empty);
            }
            else
            {
                _oneAwardNum.text = "x" + awards[0].num;
                _oneAwardCenterNum.text = string.Empty;
            }
            _oneAwardObj.transform.localScale = Vector3.zero;
            float _effectTime = 1.0f;
            _oneAwardObj.transform.DOScale(Vector3.one, _effectTime).OnComplete(() =>
            {
                SetGetAwardBtnVisiable(true);
                _cakeFlyIcon.gameObject.SetActive(false);
                if(callBack != null)
                {
                    callBack();
                }
            });
        }
        else if (awards.Count == 2)
        {
            SetOneAwardDisplay(false);
            SetTwoAwardDisplay(true);
            _twoAwardIcon01.sprite = AssetUtility.GetSystemAwardSprite(awards[0]);
            _twoAwardIcon02.sprite = AssetUtility.GetSystemAwardSprite(awards[1]);
            _twoAwardEffect01.Initialize(true);
            _twoAwardEffect01.AnimationState.SetAnimation(0, "xingxing", false);
            _twoAwardEffect02.Initialize(true);
            _twoAwardEffect02.AnimationState.SetAnimation(0, "xingxing", false);
            if (awards[0].type == SysteItemType.UnlimitEnergy)
            {
                int _tempHour = awards[0].num / 60;
                int _tempMinute = awards[0].num % 60;
                _twoAwardNum01.text = string.Empty;
                _twoAwardCenterNum01.text = (_tempHour > 0 ? _tempHour.ToString() + "h" : string.Empty) + (_tempMinute > 0 ? _tempMinute.ToString() + "min" : string.Empty);
            }
            else
            {
                _twoAwardNum01.text = "x" + awards[0].num;
                _twoAwardCenterNum01.text = string.Empty;
            }

            if (awards[1].type == SysteItemType.UnlimitEnergy)
            {
                int _tempHour = awards[1].num / 60;
                int _tempMinute = awards[1].num % 60;
                _twoAwardNum02.text = string.Empty;
                _twoAwardCenterNum02.text = (_tempHour > 0 ? _tempHour.ToString() + "h" : string.Empty) + (_tempMinute > 0 ? _tempMinute.ToString() + "min" : string.Empty);
            }
            else
            {
                _twoAwardNum02.text = "x" + awards[1].num;
                _twoAwardCenterNum02.text = string.Empty;
            }

            _twoAwardObj.transform.localScale = Vector3.zero;
            float _effectTime = 1.0f;
            _twoAwardObj.transform.DOScale(Vector3.one, _effectTime).OnComplete(() =>
            {
                SetGetAwardBtnVisiable(true);
                _cakeFlyIcon.gameObject.SetActive(false);
                if(callBack != null)
                {
                    callBack();
                }
            });
        }
        else
        {
            DebugEx.Log("Monopoly", "Current chess gift award is error!", Color.red);
        }
    }

    /// <summary>
    /// Holds the flown cake for one second, plays its vanish clip, and calls back 0.5 seconds
    /// later.
    /// </summary>
    private IEnumerator ExecShowCakeAward(int cakeIndex, System.Action callBack)
    {
        float giftBoxShowTime = 1.0f;

        yield return new WaitForSeconds(giftBoxShowTime);

        _cakeIconAnim.AnimationState.SetAnimation(0, "xiaoshi" + cakeIndex +"_3" , false);

        float delayTime = 0.5f;

        yield return new WaitForSeconds(delayTime);

        callBack();
    }

    private void HideCakeIcon(float duration)
    {
        StartCoroutine(FadeSkeletonAnim(_cakeIconAnim, duration, 0.0f));
    }

    /// <summary>
    /// Flies an object to the target over _iconFlyTime, with targetSize passed as both scale
    /// values. The buy animation uses 0.7 and the tile pickup uses the default 1. Unlike
    /// ExecFlyMaterial, this does not destroy the object; callers handle that.
    /// </summary>
    private void ExecDiceFly(GameObject flyingTar, Transform targetPos, System.Action callBack, float targetSize = 1f)
    {
        Vector3 disVec3 = targetPos.localPosition - flyingTar.transform.localPosition;
        var rateDeltaDis = Mathf.InverseLerp(10000.0f, 250000.0f, disVec3.sqrMagnitude);
        string curveName = "MonopolyDiceFlyCurve1";

        if (Mathf.Abs(disVec3.x) < 1.0f) //直接上飞
        {
            curveName = "MonopolyDiceFlyCurve2";
        }

        var info = new AnimCurveInfo(flyingTar, disVec3.x, disVec3.y, targetSize, targetSize, _iconFlyTime, false)
        {
            startPos = flyingTar.transform.localPosition,
            endCallBack = () =>
            {
                if (callBack != null)
                {
                    callBack();
                }
            }
        };
        AnimCurveManager.Current.CurveFlyTo(info, curveName);
    }

    public void PlayScrollLight(System.Action callBack, bool isComplete)
    {
        StartCoroutine(ExecScrollLight(callBack, isComplete));
    }

    /// <summary>
    /// With isComplete and default timings: the completion panel and the fairy's happy clip start,
    /// and after 1 second the tile lights fade in over 2/3 of a second. The lap sound plays 0.3
    /// seconds later. One second after the fade-in began, the lights fade out while the panel fades
    /// over 1 second. The callback then runs about 3 seconds after the start. Tile 0 is never lit
    /// because each loop starts at 1.
    /// </summary>
    private IEnumerator ExecScrollLight(System.Action callBack, bool isComplete)
    {
        if (isComplete)
        {
            PlayShowCompleteAnim(_completeStateComeInTime);
        }
        if (isComplete)
        {
            StartCoroutine(PlayCompleteHappyAnim());
            yield return new WaitForSeconds(_scrollLightDelayTime);
        }

        for (int i = 1; i < _chesses.Length; i++)
        {
            _chesses[i].lightBk.SetActive(true);
            _chesses[i].lightBk.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            _chesses[i].lightBk.GetComponent<Image>().DOColor(new Color(1, 1, 1, 1), _scrollLightTime / 3).SetEase(Ease.Linear);
        }
        float soundDelayTime = 0.3f;
        yield return new WaitForSeconds(soundDelayTime);
        //播放轮盘音效
        if (isComplete)
            SoundManager.Instance.MonopolyLapComplete();
        yield return new WaitForSeconds(_scrollLightTime / 2 - soundDelayTime);
        
        for (int i = 1; i < _chesses.Length; i++)
        {
            _chesses[i].lightBk.GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), _scrollLightTime / 3).SetEase(Ease.Linear);
        }
        if (isComplete)
        {
            PlayHideCompleteAnim(_completeStateHideTime);
        }

        yield return new WaitForSeconds(_completeStateHideTime);

        if (callBack != null)
        {
            callBack();
        }

        // The lights are reset to opaque and hidden after the callback, so the next run starts
        // from the same state.
        for (int i = 1; i < _chesses.Length; i++)
        {
            _chesses[i].lightBk.GetComponent<Image>().color = new Color(1, 1, 1, 1);
            _chesses[i].lightBk.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the fairy's happy clip for a fixed 2 seconds and then its still loop, which replaces
    /// whatever clip was running.
    /// </summary>
    IEnumerator PlayCompleteHappyAnim()
    {
        SetFairyAnimState("happy", true);
        yield return new WaitForSeconds(2.0f);
        SetFairyAnimState("still", true);
    }

    public void ScaleNewTip()
    {
        // Sets the bubble's scale to zero so that PlayNewTipEffect(true) grows it from nothing.
        _newTipObj.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Showing forces the alpha to 0 and hiding forces it to 1 before tweening the other way, so a
    /// half-finished earlier tween cannot change the starting point.
    /// </summary>
    public void PlayNewTipEffect(bool isShow, float duration)
    {
        if (isShow)
        {
            _newTipBk.color = new Color(_newTipBk.color.r, _newTipBk.color.g, _newTipBk.color.b, 0);
            _newActivityTip.color = new Color(_newActivityTip.color.r, _newActivityTip.color.g, _newActivityTip.color.b, 0);

            _newTipObj.transform.DOScale(1, duration).SetEase(_newTipShowCurve);
            _newTipBk.DOFade(1, duration);
            _newActivityTip.DOFade(1, duration);
        }
        else
        {
            _newTipBk.color = new Color(_newTipBk.color.r, _newTipBk.color.g, _newTipBk.color.b, 1);
            _newActivityTip.color = new Color(_newActivityTip.color.r, _newActivityTip.color.g, _newActivityTip.color.b, 1);

            _newTipObj.transform.DOScale(0, duration).SetEase(_newTipHideCurve);
            _newTipBk.DOFade(0, duration);
            _newActivityTip.DOFade(0, duration);
        }
    }

    public void PlayPutInPrisonAnim(System.Action callBack)
    {
        StartCoroutine(ExecPutInPrisonAnim(callBack));
    }

    /// <summary>
    /// Hides the fairy, plays the prison tile's drop clip, stops the sound after 0.2 seconds, and
    /// switches to the looping clip at 1.3 seconds.
    /// </summary>
    private IEnumerator ExecPutInPrisonAnim(System.Action callBack)
    {
        _fairyTrans.gameObject.SetActive(false);
        _chesses[_prisonIndex].anim.AnimationState.SetAnimation(0, "baomihua_diaoluo", false);
        float soundDelayTime = 0.2f;

        yield return new WaitForSeconds(soundDelayTime);
        //停止轮盘音效
        SoundManager.Instance.MonopolyStop();
        yield return new WaitForSeconds(1.3f - soundDelayTime);

        _chesses[_prisonIndex].anim.AnimationState.SetAnimation(0, "baomihua_xunhuan", true);
        if (callBack != null)
        {
            callBack();
        }
    }

    /// <summary>
    /// Moves alpha linearly from its current value toward target. The last value written is for the
    /// last time step below duration, so the final alpha can sit just short of target.
    /// </summary>
    private IEnumerator FadeSkeletonAnim(SkeletonGraphic anim, float duration, float target)
    {
        float time = 0;
        float startAlpha = anim.color.a;
        while (time < duration)
        {
            yield return new WaitForFixedUpdate();
            anim.color = new Color(anim.color.r, anim.color.g, anim.color.b, startAlpha + (target - startAlpha) / duration * time);

            time += Time.deltaTime;
        }
    }

    IEnumerator FadeImage(Image image, float duration, float target)
    {
        float time = 0;
        float startAlpha = image.color.a;
        while (time < duration)
        {
            
            yield return new WaitForFixedUpdate();
            image.color = new Color(image.color.r, image.color.g, image.color.b, startAlpha + (target - startAlpha) / duration * time);
            time += Time.deltaTime;
        }
    }

    /// <summary>
    /// Fades the text together with its Shadow and Outline effect colors using one shared alpha;
    /// both components are fetched and used without null checks.
    /// </summary>
    IEnumerator FadeText(Text content, float duration, float target)
    {
        float time = 0;
        float startAlpha = content.color.a;
        Outline outLineEffect = content.GetComponent<Outline>();
        Shadow shadowEffect = content.GetComponent<Shadow>();

        while (time < duration)
        {
            yield return new WaitForFixedUpdate();
            content.color = new Color(content.color.r, content.color.g, content.color.b, startAlpha + (target - startAlpha) / duration * time);
            shadowEffect.effectColor = new Color(shadowEffect.effectColor.r, shadowEffect.effectColor.g, shadowEffect.effectColor.b, startAlpha + (target - startAlpha) / duration * time);
            outLineEffect.effectColor = new Color(outLineEffect.effectColor.r, outLineEffect.effectColor.g, outLineEffect.effectColor.b, startAlpha + (target - startAlpha) / duration * time);
            time += Time.deltaTime;
        }
    }

    /// <summary>
    /// For two rewards only the first flight carries the callback. Any count other than one or two
    /// is logged and nothing flies.
    /// </summary>
    public void PlayGainRewardEffect(List<SystemAwardItem> awardList, System.Action callBack)
    {
        if (awardList.Count == 1)
        {
            FlyAwardEffect(_oneAwardFlyObj.transform, awardList[0], callBack);
        }
        else if (awardList.Count == 2)
        {
            FlyAwardEffect(_twoAwardFlyObj01.transform, awardList[0], callBack);

            FlyAwardEffect(_twoAwardFlyObj02.transform, awardList[1], null);

        }
        else
        {
            DebugEx.Log("Monopoly", "Current award's length is Error! length : " + awardList.Count, Color.red);
        }
    }

    /// <summary>
    /// Squashes the reward, stretching X to 1.2 and Y to 0.8 over 0.3 seconds and then to 0.9 and
    /// 1.1 over 0.1 seconds. It then flies to a corner in 0.5 seconds on per-axis curves while
    /// shrinking by half. Energy, AddMove and UnlimitEnergy go top-left, Diamond goes top-right,
    /// and everything else goes bottom-right. Each tween's completion resets the object so it can
    /// be reused; the callback hangs on the Y move.
    /// </summary>
    private void FlyAwardEffect(Transform rewardObj, SystemAwardItem awardItem, System.Action callBack)
    {
        float flyTime = 0.5f;
        float awardPopTime = 0.3f;
        float awardPopTime2 = 0.1f;

        Vector3 targetPos = Vector3.zero;
        bool isTopFly = false;
        switch (awardItem.type)
        {
            case SysteItemType.Energy:
            case SysteItemType.AddMove:
                targetPos = _topLeftPos.transform.position;
                isTopFly = true;
                break;
            case SysteItemType.StartProp:
            case SysteItemType.Prop:
                targetPos = _bottomRightPos.transform.position;
                isTopFly = false;
                break;
            case SysteItemType.Diamond:
                targetPos = _topRightPos.transform.position;
                isTopFly = true;
                break;
            case SysteItemType.UnlimitEnergy:
                targetPos = _topLeftPos.transform.position;
                isTopFly = true;
                break;
            default:
                targetPos = _bottomRightPos.transform.position;
                break;
        }

        rewardObj.DOScaleX(1.2f, awardPopTime).OnComplete(() => { rewardObj.DOScaleX(0.9f, awardPopTime2); });
        rewardObj.DOScaleY(0.8f, awardPopTime).OnComplete(() =>
        {
            rewardObj.DOScaleY(1.1f, awardPopTime2).OnComplete(() => { });
            rewardObj.transform.DOMoveX(targetPos.x, flyTime).SetEase(isTopFly ? _topFlyCurveX : _bottomFlyCurveX).OnComplete(()=> {
                rewardObj.gameObject.SetActive(true);
                rewardObj.localPosition = Vector3.zero;
                rewardObj.localScale = Vector3.one;
            });
            rewardObj.transform.DOMoveY(targetPos.y, flyTime).SetEase(isTopFly ? _topFlyCurveY : _bottomFlyCurveY).OnComplete(() => {
                rewardObj.gameObject.SetActive(true);
                rewardObj.localPosition = Vector3.zero;
                rewardObj.localScale = Vector3.one;
                if (callBack != null)
                {
                    callBack();
                }
            });

            if (isTopFly)
            {
                rewardObj.DOScale(rewardObj.transform.localScale * 0.5f, flyTime).SetEase(Ease.Linear).OnComplete(() => {
                    rewardObj.gameObject.SetActive(true);
                    rewardObj.localPosition = Vector3.zero;
                    rewardObj.localScale = Vector3.one;
                });
            }
            else
            {
                rewardObj.DOScale(rewardObj.transform.localScale * 0.5f, flyTime).SetEase(_scaleCurve).OnComplete(() => {
                    rewardObj.gameObject.SetActive(true);
                    rewardObj.localPosition = Vector3.zero;
                    rewardObj.localScale = Vector3.one;
                });
            }
        });
    }

    /// <summary>
    /// Calls back after a fixed delay; the popup tips below use 1.4 seconds instead of reading the
    /// clip's length.
    /// </summary>
    IEnumerator DelayCallBack(float flyTime, System.Action callBack)
    {
        yield return new WaitForSeconds(flyTime);
        if (callBack != null)
        {
            callBack();
        }
    }

    /// <summary>
    /// The three popup tips share one skeleton and differ only in the skin, so starting one
    /// replaces any tip still playing.
    /// </summary>
    public void PlayOutPrisonTipAnim(System.Action callBack)
    {
        _popUpTipAnim.gameObject.SetActive(true);
        _popUpTipAnim.Initialize(true);
        _popUpTipAnim.Skeleton.SetSkin("lucky");
        _popUpTipAnim.AnimationState.SetAnimation(0, "animation", false);
        _popUpTipAnim.Update(0);
        float _tempTime = 1.4f;
        StartCoroutine(DelayCallBack(_tempTime, callBack));
        SoundManager.Instance.MonopolyWordsAppear();
    }

    public void PlayCompleteLevelTipAnim(System.Action callBack)
    {
        _popUpTipAnim.gameObject.SetActive(true);
        _popUpTipAnim.Initialize(true);
        _popUpTipAnim.Skeleton.SetSkin("complete");
        _popUpTipAnim.AnimationState.SetAnimation(0, "animation", false);
        _popUpTipAnim.Update(0);
        float _tempTime = 1.4f;
        StartCoroutine(DelayCallBack(_tempTime, callBack));
        SoundManager.Instance.MonopolyWordsAppear();
    }

    public void PlayLoopCompleteLevelTipAnim(System.Action callBack)
    {
        _popUpTipAnim.gameObject.SetActive(true);
        _popUpTipAnim.Initialize(true);
        _popUpTipAnim.Skeleton.SetSkin("awesome");
        _popUpTipAnim.AnimationState.SetAnimation(0, "animation", false);
        _popUpTipAnim.Update(0);
        float _tempTime = 1.4f;
        StartCoroutine(DelayCallBack(_tempTime, callBack));
        SoundManager.Instance.MonopolyWordsAppear();
    }

    public void SetFingerVisiable(bool isVisiable)
    {
        // The skeleton is advanced before the active change so it shows a current pose instead of
        // a stale frame.
        _fingerAnim.Update(0);
        _fingerAnim.gameObject.SetActive(isVisiable);
    }

    /// <summary>
    /// Moves the GO icon right 20 units and back twice, 0.125 seconds per leg, for 0.5 seconds in
    /// total.
    /// </summary>
    public void PlayGoArrowAnim()
    {
        float duration = 0.125f;
        float targetX = 20f;
        SoundManager.Instance.MonopolyWelcome();
        _chesses[_GOIndex].icon.transform.DOLocalMoveX(targetX, duration).SetEase(Ease.Linear).OnComplete(()=> { 
            _chesses[_GOIndex].icon.transform.DOLocalMoveX(0, duration).SetEase(Ease.Linear).OnComplete(() => {
                _chesses[_GOIndex].icon.transform.DOLocalMoveX(targetX, duration).SetEase(Ease.Linear).OnComplete(() => {
                    _chesses[_GOIndex].icon.transform.DOLocalMoveX(0, duration).SetEase(Ease.Linear);
                });
            });
        });
    }

    /// <summary>
    /// Places the fairy in the center, mirrored, with the dice hidden and GO unlit;
    /// PlayFairyFlyToGo reverses the facing and lights GO on arrival.
    /// </summary>
    public void SetNewView()
    {
        SetDiceDisplay(false);
        _chesses[_GOIndex].SetLight(false);
        _fairyAnim.transform.localScale = new Vector3(-1, 1, 1);
        _fairyTrans.transform.position = _CenterTrans.position;
    }



    /// <summary>
    /// Flies the fairy to the GO tile over 1.5 seconds; the X tween's completion carries the facing
    /// change, the highlight and the callback.
    /// </summary>
    public void PlayFairyFlyToGo(System.Action callBack)
    {
        float moveTime = 1.5f;
        _fairyTrans.DOMoveX(_chesses[_GOIndex].transform.position.x, moveTime).SetEase(_fairyFlyToGoCurveX).OnComplete(()=> {
            _fairyAnim.transform.localScale = Vector3.one;
            _chesses[_GOIndex].SetLight(true);
            if (callBack != null)
            {
                callBack();
            }
        });
        _fairyTrans.DOMoveY(_chesses[_GOIndex].transform.position.y, moveTime).SetEase(_fairyFlyToGoCurveY);
    }

    public void PlayNPCSatisfiedAnim()
    {
        string animName = "satisfied";
        float animLength = 2.1f;
        StartCoroutine(ExecPlayNPCAnim(animName, animLength));
    }

    public void PlayNPCWelcomeAnim()
    {
        string animName = "enter_welcome";
        float animLength = 1.4f;
        StartCoroutine(ExecPlayNPCAnim(animName, animLength));
    }

    /// <summary>
    /// Plays a one-shot NPC clip and returns to the still loop after the given fixed length.
    /// </summary>
    IEnumerator ExecPlayNPCAnim(string animName, float animLength)
    {
        _fairyNPCAnim.AnimationState.SetAnimation(0, animName, false);
        yield return new WaitForSeconds(animLength);

        _fairyNPCAnim.AnimationState.SetAnimation(0, "still", true);
    }

    public void SetEnergyBarVisiable(bool isShow)
    {
        _energyBar.SetEnergyBarVisiable(isShow);
    }

    public void PlayShowEnergyBarAnim()
    {
        _energyBar.PlayShowEnergyBarAnim();
    }
}
