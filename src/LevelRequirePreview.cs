/*
 * Plays the level-start preview: the target panel slides down, waits, slides out and then starts
 * the level or shows the Halloween hat tip. On show, SetRequire activates one of four layouts by
 * target count. SelfAction then places the content above the screen, starts slideDown and the
 * staggered item curves, and schedules MoveOut. MoveOut waits in an action tagged for
 * cancellation. A background touch or escape sets isBgTouched, and Update cancels that wait and
 * moves out at once. Update also steps every active curve each frame, and showEndExplosion closes
 * the panel after slideUp finishes.
 */
using QuabeRex.Actions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelRequirePreview : PopupPanel
{
    private int[] stars;

	private const float BASIC_WAIT_DELAY = 0.2f;
    private const float DEFAULT_WAIT_DELAY = 0.8f;
    /// <summary>
    /// This tag lets Update stop the pending move-out wait.
    /// </summary>
    private const int MOVE_OUT_ACTION_TAG = 999;

    [SerializeField]
    private RectTransform[] pos;
    public CurveTemplate slideDown;
    public CurveTemplate slideUp;
    public CurveTemplate[] curves;

    private bool isBgTouched = false;

	/// <summary>
	/// Non-null only between MoveOut and RunMoveOutAction, so Update treats it as "wait pending"
	/// and runs the move-out at most once.
	/// </summary>
	private MTFiniteTimeAction _moveOutAction = null;
	private Vector3 _targetOutPos = Vector3.zero;
    public static LevelRequirePreview Current;

    public Sprite duckImage;
    public Sprite unicornImage;

    protected override void Awake()
    {
        base.Awake();

        // Points at the most recently awoken instance.
        Current = this;
        slideDown.isExecute = false;
        slideUp.isExecute = false;
    	// The overlay starts fully transparent.
    	this._uiBoxOverlayInfo.alphaValue = 0;
    }

    /// <summary>
    /// No built-in effect is used, since the panel animates itself through its curves.
    /// </summary>
    protected override PopupEffectType GetEffectTypeByWayType(PopupPanelWayType showType) {
    	return PopupEffectType.NONE;
    }

    protected override void PlayShowEffectSound() {

    }

    protected override void PlayHideEffectSound() {

    }

    protected override void OnShowEffectStart() {
        base.OnShowEffectStart();

        this.SetRequire(LevelController.Current.level.targets);
        SelfAction();
    }

    /// <summary>
    /// Only records the touch. A touch during slide-down is remembered and ends the wait as soon as
    /// MoveOut starts it.
    /// </summary>
    public override void BoxOverlayClick() {
    	this.isBgTouched = true;
    }

    void Start () {
   		EventTriggerListener.Get(this.gameObject).onClick = this.OnPanelClick;
   	}

    void OnPanelClick(GameObject obj) {
    	this.isBgTouched = true;
    }

    private void SelfAction()
    {
        Rect parentRect = new Rect();
        Rect selfRect = new Rect();
        Vector3 localPos = Vector3.zero;
        parentRect = (base.transform.parent as RectTransform).rect;
        selfRect = (mainContent as RectTransform).rect;
        localPos = mainContent.localPosition;
        // With parent height 1920 and content height 600, the content is raised by 960 + 300 =
        // 1260 to start fully above. slideDown travels 1260, and the out target is y = -(960 + 300
        // + 100) = -1360.
        localPos.y = localPos.y + selfRect.height / 2f + parentRect.height / 2f;
        mainContent.localPosition = localPos;
        this._targetOutPos = new Vector3(mainContent.localPosition.x, -( parentRect.height / 2f + selfRect.height / 2f + 100), 0);
        slideDown.targetObject = mainContent.gameObject;
        slideDown.distanceY = (int)(parentRect.height / 2f + selfRect.height / 2f);
        slideDown.isExecute = true;
        // MoveOut is scheduled once the slide-down has had its full duration plus 0.2 seconds.
        this.gameObject.RunActions(new MTDelayTime(this.slideDown.GetMaxDuration() + BASIC_WAIT_DELAY), new MTCallFunc(delegate() {
            this.slideDown.isExecute = false;
            this.MoveOut();
        }));
        SoundManager.Instance.PopupWindowDown();
        // Only the first active layout, the one SetRequire enabled, gets curves; the array is
        // replaced with one curve per child.
        for (int i = 0; i < this.pos.Length; i++)
        {
            if (this.pos[i].gameObject.activeSelf)
            {
                this.curves = new CurveTemplate[this.pos[i].childCount];
                for (int j = 0; j < this.pos[i].childCount; j++)
                {
                    GameObject obj = this.pos[i].GetChild(j).gameObject;
                    CurveTemplate curve = AssetUtility.CreateRequireSlideDownCurve().GetComponent<CurveTemplate>();
                    curve.SetTargetObject(obj);
                    curve.distanceY = (int)(parentRect.height / 2f);
                    curve.isExecute = false;
                    curve.autoDestroy = true;
                    this.curves[j] = curve;
                    this.RequireItemCurve(obj, curve, this.slideDown.GetMaxDuration(), j);
                }
                break;
            }
        }
    }

    private void MoveOut()
    {
        MTFiniteTimeAction stepA = new MTDelayTime(DEFAULT_WAIT_DELAY);
        MTFiniteTimeAction stepB = new MTCallFunc(delegate() {
            this.RunMoveOutAction();
        });
        this._moveOutAction = new MTSequence(stepA, stepB);
        this._moveOutAction.Tag = MOVE_OUT_ACTION_TAG;
        this.gameObject.RunAction(this._moveOutAction);
    }

    /// <summary>
    /// Clearing the action first stops Update's touch check from triggering a second move-out.
    /// </summary>
    private void RunMoveOutAction() {
        this._moveOutAction = null;
        SoundManager.Instance.PopupWindowUp();
        this.slideUp.SetTargetObject(mainContent.gameObject);
        this.slideUp.distanceX = 0;
        // slideUp receives the negative out-target y computed in SelfAction, for example -1360.
        this.slideUp.distanceY = (int)this._targetOutPos.y;
        this.slideUp.isExecute = true;
        this.StartCoroutine(this.showEndExplosion(this.slideUp.GetMaxDuration()));

        // 做了一个 滑下去动画结束后 向Close LevelRequire 再进入游戏的通知过程
        LevelController.Current.OnLevelPreviewMoveOut();

        // 活动赛等模式会预先弹出offer，导致overlay遮挡时间过长，自此保证移出时 遮罩退出效果保证正常退出
        this.ForceToMakeOverLayFade();
    }

    private void ForceToMakeOverLayFade() {
        // The overlay is looked up as a sibling under the same parent; nothing happens if it or
        // its ImageFade is missing.
        Transform overlay = this.transform.parent.Find("UIBoxOverlay");
        if (overlay != null) {
            ImageFade fade = overlay.GetComponent<ImageFade>();
            if (fade != null) {
                fade.FadeOutAnim();
            }
        }
    }

    private IEnumerator showEndExplosion(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.slideUp.isExecute = false;
        PopupPanelManager.Current.HideLevelRequirePreviewBox(this);
        // The hat tip appears only outside robot tests, on a normal launch of a hat level, with no
        // editor test config; otherwise the level starts directly.
        if (!LevelRobot.IsTesting && LevelController.Current.levelLaunchSource == LevelLaunchSource.Normal &&
            HalloweenHatLevelMgr.IsHatLevel(LevelController.Current.level.id, HalloweenHatLevelMgr.HatLevelJudgmentType.Level)
			&& LevelEditor.LevelEditorController.testLevelConf == null)
        {
            PopupPanelManager.Current.ShowHalloweenHatLevelStartTipBox();
        }
        else
        {
            LevelController.Current.LevelDoStart();
        }
    }

    /// <summary>
    /// Targets of type None are dropped and all four layouts are hidden. Layout index is count
    /// minus one, so 1 target uses pos[0] and 4 targets use pos[3]. Each layout's child count must
    /// match its target count, since children index validReqs.
    /// </summary>
    public void SetRequire(List<TargetModel> reqs)
    {
        List<TargetModel> validReqs = new List<TargetModel>();
        for (int i = 0; i < reqs.Count; i++)
        {
            TargetModel model = reqs[i];
            if (model.type != ItemType.None)
            {
                validReqs.Add(model);
            }
        }
        int reqCount = validReqs.Count;
        for (int i = 0; i < 4; i++)
        {
            this.pos[i].gameObject.SetActive(false);
        }
        if (validReqs.Count < 1) {
            return;
        }
        RectTransform rect = this.pos[validReqs.Count - 1];
        if (reqCount > 0) {
            rect.gameObject.SetActive(true);
        }
        for (int i = 0; i < rect.childCount; i++) {
            GameObject obj = rect.GetChild(i).gameObject;
            Require require = obj.GetComponent<Require>();
            if (require == null) {
                // Require is added lazily on first use; the collection sprites for subtypes 2 and
                // 1 are set only at that creation.
                require = obj.AddComponent<Require>();
                require.numLabel = obj.GetComponentInChildren<Text>();
                require.itemRender = obj.GetComponentInChildren<Image>();
                if (validReqs[i].type == ItemType.Collection) {
                    require.itemRender.preserveAspect = true;
                    if (validReqs[i].subType == 2) {
                        require.itemRender.sprite = this.duckImage;
                        obj.GetComponentInChildren<Image>().sprite = this.duckImage;
                    } else if (validReqs[i].subType == 1) {
                        require.itemRender.sprite = this.unicornImage;
                        obj.GetComponentInChildren<Image>().sprite = this.unicornImage;
                    }
                }
            }
            require.InitView(RequireType.LevelRequirePreview, validReqs[i]);
        }
    }

    /// <summary>
    /// Each item appears after 0.1 + index × 0.05 seconds, for example index 3 starts at 0.25
    /// seconds.
    /// </summary>
    private void RequireItemCurve(GameObject child, CurveTemplate curve, float delay, int index) {
        child.SetActive(false);
        this.gameObject.RunActions(new MTDelayTime(0.1f + index * 0.05f), new MTCallFunc(delegate() {
            child.SetActive(true);
            curve.isExecute = true;
        }));
    }

    void Update()
    {
        // slideDown takes priority over slideUp; the curves advance only when Execute is called
        // here.
        if (null != this.slideDown && this.slideDown.isExecute)
        {
            this.slideDown.Execute();
        }
        else if (null != this.slideUp && this.slideUp.isExecute)
        {
            this.slideUp.Execute();
        }
        if (this.curves != null)
        {
            for (int i = 0; i < this.curves.Length; i++)
            {
                if (null != this.curves[i] && this.curves[i].isExecute)
                {
                    this.curves[i].Execute();
                }
            }
        }
        if (this.isBgTouched && this._moveOutAction != null) {
			this.gameObject.StopAction(MOVE_OUT_ACTION_TAG);
            this.RunMoveOutAction();
        }
    }

    /// <summary>
    /// Escape is never blocked; it requests an early move-out just as a background touch does.
    /// </summary>
    public override bool CanEscape() {
        this.isBgTouched = true;
        return true;
    }

}
