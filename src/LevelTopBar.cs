/*
 * Drives the in-level top bar: the moves counter, a score slider with three star thresholds, the
 * collection-target icons and a coin counter beside the piggy bank. Init reads the level from
 * LevelController.Current, and Start binds the moves and targets model properties and two gold
 * events, which OnDestroy unbinds. Move changes are queued and drained one at a time from Update,
 * either snapped or counted in a coroutine guarded by _stepmoving. AddScore drives star activation
 * and slider fill, while target changes update the Require component whose index matches the
 * target. The static Current refers to this instance from Awake until OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

public class LevelTopBar : MonoBehaviour
{
    public Text movesText;
    [SerializeField] private ProgressBar scoreSlider;
    [SerializeField] private Text levelNumLabel;
    [SerializeField] public Text stepLeftLabel;
    [SerializeField] private GameObject scoreContainer;
    [SerializeField] private Image[] starsImage;
    [SerializeField] private Transform freeGiftClickArea;
    [SerializeField] private GameObject freeGiftBoxTips;
    [SerializeField] private Text freeGiftBoxClickTipText;
    public static LevelTopBar Current = null;

    /// <summary>
    /// When false, OnMoveChanged drops model updates, so the label changes only through direct
    /// SetStepLeftNum calls.
    /// </summary>
    public bool updateStepImmediately = true;
    private int _score = 0;
    /// <summary>
    /// Score at which the slider is full, set by SetStar to 1.2 times the last threshold: a last
    /// star of 5000 gives 6000.
    /// </summary>
    private int _scoreUpperBound = 0;
    /// <summary>
    /// Score thresholds for one, two and three stars, indexed 0 to 2; SetStar replaces this array
    /// with the one it is given.
    /// </summary>
    private int[] stars;
    /// <summary>
    /// Slider fill fractions reached exactly at the first and the third star threshold.
    /// </summary>
    private const float STAR0_FILLAMOUNT = 0.18f;
    private const float STAR2_FILLAMOUNT = 0.85f;
    /// <summary>
    /// Pending move counts; Update dequeues at most one, and only when no count animation is
    /// running, so quick changes still play in order.
    /// </summary>
    private Queue<int> _targetMoves = new Queue<int>();

    #region UI绑定
    [SerializeField] private GameObject[] requires;
    private Text onScreenInfo;
    public Sprite mbkBackDefaultImage;
    public Sprite mbkBackCollectionImage;

    public Sprite duckImage;
    public Sprite unicornImage;

    /// <summary>
    /// 小猪罐和金币显隐有关的显示
    /// </summary>
    public RectTransform pigGoldTrans;

    public Text pigGoldText;

    private int gold;
    /// <summary>
    /// Tweened toward levelLog.gold and copied into pigGoldText every frame.
    /// </summary>
    private int showingGold;
    #endregion
    void Awake()
    {
        stars = new int[3];
        Current = this;
        // The score area is hidden for Weeks launches, and AddScore then skips star updates as
        // well.
        scoreContainer.SetActive(Singleton<GameManager>.Instance.levelPlaySource != LevelLaunchSource.Weeks);
        InitGiftBoxClickArea();
    }

    void Start()
    {
        // Init reads LevelController.Current.conf and level, so the level controller must already
        // be set up before this Start runs.
        Init();
        ModelBinder.BindProp(ModelPropKey.LevelMoves.ToString(), OnMoveChanged);
        ModelBinder.BindProp(ModelPropKey.LevelTargets.ToString(), OnTargetsChanged);
        if (Singleton<GameConfig>.Instance.OnScreenText)
        {
            CreateOnScreenInfo();
        }
        //metaType是小猪罐
        EventManager.RegisterEvent(TTEvent.OnGoldPigEnter.ToString(), OnPigEnter);
        EventManager.RegisterEvent(TTEvent.OnCircusGoldCollect.ToString(), OnGoldCollect);
        //注意，危险操作魔法数字！
        var pos = this.pigGoldTrans.localPosition;
        pos.y = LevelController.Current.uiYOffset - 370;
        this.pigGoldTrans.localPosition = pos;
    }

    void OnDestroy()
    {
        Current = null; ;
        ModelBinder.UnbindProp(ModelPropKey.LevelMoves.ToString(), OnMoveChanged);
        ModelBinder.UnbindProp(ModelPropKey.LevelTargets.ToString(), OnTargetsChanged);
        //metaType是小猪罐
        EventManager.UnregisterEvent(TTEvent.OnGoldPigEnter.ToString(), OnPigEnter);
        EventManager.UnregisterEvent(TTEvent.OnCircusGoldCollect.ToString(), OnGoldCollect);
    }

    void Update()
    {
        // Drains the queued move counts into stepLeftLabel.
        UpdateSetpLeftLable();

        pigGoldText.text = showingGold.ToString();
    }
    /// <summary>
    /// 小猪罐出现，猪一会自动播放一个猪本身的动作，然后猪罐会动一动
    /// </summary>
    private void OnPigEnter()
    {
        // levelLog.gold holds the real coin total; showingGold only catches up to it for display.
        var log = LevelController.Current.levelLog;

        switch (Singleton<GameManager>.Instance.levelPlaySource)
        {
            case LevelLaunchSource.Circus:
                log.gold = TastyCircusConfig.tastyCircusLevelWinCoin[(Singleton<GameManager>.Instance.User.TastyCircus.CurrentLevelIndex)];
                break;
            case LevelLaunchSource.Halloween:
                log.gold = HalloweenConfig.halloweenLevelWinCoin[(Singleton<GameManager>.Instance.User.Halloween.CurrentLevelIndex)];
                break;
        }

        // The counter slides in over 0.8 s, and the count-up starts three seconds later and runs
        // for one second.
        pigGoldTrans.DOLocalMoveX(420, 0.8f);

        // Only Circus and Halloween set gold here; other sources tween to whatever levelLog.gold
        // already holds.
        DOTween.To(() => { return showingGold; }, x => { showingGold = x; }, log.gold, 1).SetDelay(3);

    }

    /// <summary>
    /// 当收集到金币
    /// </summary>
    private void OnGoldCollect()
    {
        var log = LevelController.Current.levelLog;
        switch (Singleton<GameManager>.Instance.levelPlaySource)
        {
            case LevelLaunchSource.Circus:
                log.gold += TastyCircusConfig.tastyCircusLevelBombCoin;
                break;
            case LevelLaunchSource.Halloween:
                log.gold += HalloweenConfig.halloweenLevelBombCoin;
                break;
        }
        // Each collection adds the source's per-bomb coin amount and tweens the display for half a
        // second from its current shown value.
        DOTween.To(() => { return showingGold; }, x => { showingGold = x; }, log.gold, 0.5f );
    }

    void InitGiftBoxClickArea()
    {
        // Without the click area, the listener wiring, the tip text and the tip hiding are all
        // skipped.
        if (freeGiftClickArea == null)
        {
            return;
        }
        EventTriggerListener listener = freeGiftClickArea.GetComponent<EventTriggerListener>();
        if(null != listener)
        {
            listener.onDown = OnClickFrreeGiftBox;
            listener.onUp = OnReleaseClickFreeGfitBox;
        }
        // Stays hidden until ShowGiftBoxClickArea positions it.
        freeGiftClickArea.gameObject.SetActive(false);
        freeGiftBoxClickTipText.text = LangConfig.Current.GetLangByKey("freeGift.open.desc");
        SetFreeGiftBoxTipVisible(false);
    }

    /// <summary>
    /// 显示礼包点击区域
    /// </summary>
    /// <param name="pos"></param>
    public void ShowGiftBoxClickArea(Vector3 pos)
    {
        if (freeGiftClickArea != null)
        {
            // Takes the world x and y from pos but forces z to 0.
            freeGiftClickArea.transform.position = new Vector3(pos.x, pos.y, 0);
            freeGiftClickArea.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 显示领取提示
    /// </summary>
    /// <param name="isVisible"></param>
    public void SetFreeGiftBoxTipVisible(bool isVisible)
    {
        if (null != freeGiftBoxTips)
        {
            freeGiftBoxTips.SetActive(isVisible);
        }
    }

    public void ShowOnScreenInfo(string str)
    {
        if (onScreenInfo != null)
        {
            // Appends one line per call; when the OnScreenText config is off, onScreenInfo stays
            // null and calls do nothing.
            onScreenInfo.text = onScreenInfo.text + str + "\n";
        }
    }

    public void CleanScreenInfo()
    {
        if (onScreenInfo != null)
        {
            // Resets to a fixed placeholder string, not to empty.
            onScreenInfo.text = "OnScreenText";
        }
    }

    void CreateOnScreenInfo()
    {
        GameObject screenInfoPrefab = ResourceUtils.Load<GameObject>("Level/Bg/OnScreenText");
        GameObject screenInfo = (GameObject)GameObject.Instantiate(screenInfoPrefab);
        // Parented to this bar's parent, so the text sits beside the bar rather than inside it.
        QuabeRex.Utils.TransformUtil.AddChild(transform.parent, screenInfo.transform, false);
        onScreenInfo = screenInfo.GetComponent<Text>();
    }

    /// <summary>
    /// 返回 tv tv/chutea 的上半部
    /// </summary>
    /// <returns></returns>
    public GameObject GetMoveTextObj()
    {
        return stepLeftLabel.transform.parent.gameObject;
    }

    /// <summary>
    /// 依次返回 tv tv/choutea 的下半部
    /// </summary>
    /// <returns></returns>
    public GameObject GetTargetObj()
    {
        // Uses the parent of requires[1], so requires needs at least two entries.
        return requires[1].transform.parent.gameObject; 
    }
    public GameObject GetTargetObjFirst()
    {
        return requires[0].transform.gameObject;
    }
    /// <summary>
    /// 返回需求图片
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public GameObject GetRequireObj(int index)
    {
        return requires[index].gameObject;
    }

    public GameObject GetMovesPanel()
    {
        // Expects a direct child with this name.
        return transform.Find("bushucao").gameObject;
    }

    void Init()
    {
        movesText.text = LangConfig.Current.GetLangByKey("common.moves");
        _score = 0;
        starsImage[0].gameObject.SetActive(false);
        starsImage[1].gameObject.SetActive(false);
        starsImage[2].gameObject.SetActive(false);
        scoreSlider.value = 0f;
        var levelConf = LevelController.Current.conf;
        var level = LevelController.Current.level;
        
        // Only queued here; the label shows it from the first Update.
        SetStepLeftNum(level.moves);
        SetStar(levelConf.starScores.ToArray());
        // The initial star view comes from level.score, even though _score was just reset to 0.
        UpdateStarViews(level.score);
        ResetMiddleStar();
    }

    void ResetMiddleStar()
    {
        // Places the middle star on an arc. With stars 1000/2000/5000, distance is 0.25 and degree
        // is 230+80×0.25=250, so the offset is about (−30.1, −82.7) and the position is about
        // (171.9, 28.3).
        float distanceToStarFirst = (stars[1] - stars[0]) * 1f / (stars[2] - stars[0]);
        float degree = Mathf.Lerp(230, 310, distanceToStarFirst);
        Transform barTrans = starsImage[1].transform.parent;
        Vector2 centrePosition = new Vector2(-24, 111);
        float radius = 88;
        float moveX = Mathf.Cos(Mathf.PI / 180 * degree) * radius;
        float moveY = Mathf.Sin(Mathf.PI / 180 * degree) * radius;
        barTrans.localPosition = new Vector2(centrePosition.x + moveX + 226, centrePosition.y + moveY);
        float diff = Mathf.Abs(degree - 270);
        // The result equals degree−270 wrapped into 0–360: 250 gives 340, and 290 gives 20.
        float r = degree < 270 ? 360 - diff : diff;
        barTrans.localRotation = Quaternion.Euler(0, 0, r);
    }

    public Vector3 GetRequireTargetPos(int index, Transform relativeTo = null)
    {
        // Stays at the origin when requires[index] is null.
        Vector3 targetPos = new Vector3(0, 0, 0);

        GameObject go = requires[index];
        if (go != null)
        {
            targetPos = go.transform.GetChild(0).position; //需求显示图标的中心
        }

        if (relativeTo != null)
        {
            // Converts the world position into relativeTo's local space.
            targetPos = relativeTo.InverseTransformPoint(targetPos);
        }
        return targetPos;
    }

    public Vector3 GetRequireMiddlePos()
    {
        return Vector3.zero;
    }

    public void SetStar(int[] stars)
    {
        this.stars = stars;
        // Computed from the last entry before zero thresholds are replaced below.
        _scoreUpperBound = (int)(stars[stars.Length - 1] * 1.2f);
        string str = string.Empty;
        for (int i = 0; i < stars.Length; i++)
        {
            if (stars[i] == 0)
            {
                // A zero threshold becomes i+1, so 1, 2 or 3, and a warning is logged.
                stars[i] = i + 1;
                Debug.LogWarning(Singleton<GameManager>.Instance.currLevel + " Level Star Config is 0.");
            }
            str = str + "star" + i + ":" + stars[i] + "   ";
        }
    }

    public void AddScore(int addNum)
    {
        // _score grows for every source, so getStar still counts for Weeks levels even though the
        // view is not updated.
        _score += addNum;
        if (Singleton<GameManager>.Instance.levelPlaySource != LevelLaunchSource.Weeks)
        {
            UpdateStarViews(_score);
        }
    }


    public void OnMoveChanged(object changeValue)
    {
        if (updateStepImmediately)
        {
            SetStepLeftNum((int)changeValue);
        }
    }

    public void UpdateStarViews(int value)
    {
        for (int i = 0; i < stars.Length; ++i)
        {
            GameObject star = starsImage[i].gameObject;
            // Sound and particle fire only when a star turns from inactive to active, so repeated
            // calls above a threshold do not replay them.
            if (value >= stars[i])
            {
                if (!star.activeSelf)
                {
                    SoundManager.Instance.GetRequireStar();
                    AddStarEff(starsImage[i].gameObject);
                }
                star.SetActive(true);
            }
            else
            {
                star.SetActive(false);
            }
        }

        float start = 0;
        float end = 1;
        float val, range;
        // Piecewise fill. With stars 1000/2000/5000 and a value of 3000, the second branch gives
        // Lerp(0.18, 0.85, 2000/4000)=0.515. A value of 5500 with bound 6000 gives Lerp(0.85, 1,
        // 0.5)=0.925.
        if (value < stars[0])
        {
            end = STAR0_FILLAMOUNT;
            val = value;
            range = stars[0];
        }
        else if (value < stars[2])
        {
            start = STAR0_FILLAMOUNT;
            end = STAR2_FILLAMOUNT;
            val = value - stars[0];
            range = stars[2] - stars[0];
        }
        else
        {
            start = STAR2_FILLAMOUNT;
            val = value - stars[2];
            range = _scoreUpperBound - stars[2];
        }
        // Mathf.Lerp clamps t to 0–1, so scores beyond _scoreUpperBound keep the slider full.
        var percent = Mathf.Lerp(start, end, val / range);
        scoreSlider.SetValueDirectly(percent);
    }
    public void AddStarEff(GameObject curObj)
    {
        GameObject benben = AssetUtility.InstantiatePrefab("Effects/Particle/progress_star/progress_star");
        benben.transform.position = curObj.transform.position;
        // The particle object removes itself after a two-second delay through the action sequence.
        benben.RunActions(new MTDelayTime(2), new MTDestroy(0));
    }

    public void SetLevelNum(int value)
    {
        levelNumLabel.text = value.ToString();
    }

    public void SetStepLeftNum(int value)
    {
        _targetMoves.Enqueue(value);
    }

    private void UpdateSetpLeftLable()
    {
        if (_targetMoves.Count > 0 && !_stepmoving)
        {
            _stepmoving = true;
            int current = 0;
            // Starts from the number shown now; unparsable text counts as 0.
            int.TryParse(stepLeftLabel.text, out current);
            int target = _targetMoves.Dequeue();
            int diff = Mathf.Abs(target - current);
            // A difference of 0–1 or above 10 snaps straight to the target. From 2 to 10 the count
            // animates at 0.1 s per step, so going from 20 to 15 animates.
            if (diff <= 1 || diff > 10)
            {
                stepLeftLabel.text = target.ToString();
                _stepmoving = false;
            }
            else
            {
                // The callback clears _stepmoving so the next queued value can be taken.
                StartCoroutine(GameMovesChangeAnimation(current, target, diff, () => { _stepmoving = false; }));
            }
        }
    }

    IEnumerator GameMovesChangeAnimation(int current, int target, int count, System.Action callback = null)
    {
        float minInterval = 0.1f;
        float movesTime = count * minInterval;
        float time = movesTime;
        while (time > 0)
        {
            time -= minInterval;
            // Lerp runs from target back to current, so as time falls the shown value moves toward
            // target. Going from 20 to 15 shows about 19, 18, 17, 16, 15, and the clamped t yields
            // exactly target once time reaches zero.
            int res = (int)Mathf.Lerp(target, current, time / movesTime);
            stepLeftLabel.text = res.ToString();
            yield return new WaitForSeconds(minInterval);
        }
        if(callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// True while a count change is being applied; it blocks further dequeuing in
    /// UpdateSetpLeftLable.
    /// </summary>
    bool _stepmoving = false;

    /// <summary>
    /// Checks the highest threshold first, so the first match is the best earned star count.
    /// </summary>
    public int getStar()
    {
        if (_score >= stars[2])
            return 3;
        if (_score >= stars[1])
            return 2;
        if (_score >= stars[0])
            return 1;
        return 0;
    }

    public int GetStarScore(int index)
    {
        // An out-of-range index returns 0 instead of throwing.
        if (index < 0 || index >= stars.Length)
        {
            return 0;
        }

        return stars[index];
    }

    public int Score
    {
        get
        {
            return _score;
        }
    }

    void OnTargetsChanged(object changeValue)
    {
        // Targets are matched by reference; the matching index picks the icon in requires, so
        // requires must follow the order of level.targets.
        TargetModelChangeInfo info = changeValue as TargetModelChangeInfo;
        List<TargetModel> targets = LevelController.Current.level.targets;
        for (int i = 0; i < targets.Count; ++i)
        {
            if (info.targetModel == targets[i])
            {
                GameObject go = requires[i];
                Require rq = go.GetComponent<Require>();
                TargetModel td = targets[i];
                // Once an icon is marked completed, later changes to it are ignored.
                if (!rq.Completed)
                {
                    if (td.isComplete)
                    {
                        rq.Completed = true;
                        rq.ShowNum = false;
                        //对于完成大目标替换成大的images/todoList/item_158_10.png后，目标sprit->SetNativeSize()就会报错，暂时不让露出这张图
                        if(!(td.type == ItemType.Element && td.subType == (int)ElementType.SuperDroplet))
                        {
                            rq.ShowCompleted = true;
                        }
                        rq.ShowCompleteAnim();
                        // Broadcast once, at the moment the target completes.
                        ModelBinder.OnPropChanged(ModelPropKey.LevelTargetSatisfied.ToString(), targets[i]);
                    }
                    else
                    {
                        if (td.type == ItemType.Element && td.subType == (int)ElementType.WeeksCollection)
                        {
                            // Lemons (WeeksCollection) count up by the absolute change, whatever its sign, and the
                            // new count is broadcast for weekly targets.
                            rq.num = Mathf.Max(0, rq.num + Mathf.Abs(info.changeValue));
                            ModelBinder.OnPropChanged(ModelPropKey.LevelWeeksTargets.ToString(), rq.num);
                        }
                        else
                        {
                            // Other targets add the signed change, floored at 0.
                            rq.num = Mathf.Max(0, rq.num + info.changeValue);
                        }
                        if (info.showAnim)
                        {
                            rq.ShowCollectAnim();
                        }
                        // The arrival particle plays only for Collection targets.
                        if (info.targetModel.type == ItemType.Collection)
                        {
                            rq.ShowParticleEffect("Effects/Particle/target/arrived_target", 3.0f);
                        }
                    }

                }
                // Stops at the first matching target.
                break;
            }
        }
    }

    #region GiftBoxClick
    private void OnClickFrreeGiftBox(GameObject obj)
    {
    }

    private void OnReleaseClickFreeGfitBox(GameObject obj)
    {
    }
    #endregion
}
