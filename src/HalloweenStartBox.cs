/*
 * Popup shown at the start of the Halloween event, with a live countdown and left and right Spine
 * spiders. Each frame refreshes the countdown text and closes the box once the event countdown
 * reaches zero. Every way out (escape, overlay click, close, OK) marks the box as shown today
 * before it is hidden through PopupPanelManager; OK also turns on the Halloween map UI.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class HalloweenStartBox : PopupPanel
{
    [SerializeField]
    private GameObject _coldDownObj;
    [SerializeField]
    private Text _coldDownText;
    [SerializeField]
    private Text _dexcText;
    [SerializeField]
    private Text _btnText;
    [SerializeField]
    private SkeletonGraphic zuozhizhu;
    [SerializeField]
    private SkeletonGraphic youzhizhu;

    private float _lastTime = 1f;


    /// <summary>
    /// Escape closes the box only when the base panel allows it, and then reports that it was
    /// handled.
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

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // Each skeleton is reinitialized and advanced by zero time so it shows its first pose as
        // soon as the popup appears.
        zuozhizhu.Initialize(true);
        zuozhizhu.Update(0);
        youzhizhu.Initialize(true);
        youzhizhu.Update(0);

        UpdateView ();
        
        _btnText.text = LangConfig.Current.GetLangByKey("halloween.openPage.button");
		// First-time players see the start description; returning players see the open
		// description.
		if (QuabeRex.Singleton<GameManager>.Instance.User.Halloween.FirstEnterHalloween)
		{
			_dexcText.text = LangConfig.Current.GetLangByKey("halloween.startPage.desc");
		}
		else
		{
			_dexcText.text = LangConfig.Current.GetLangByKey("halloween.openPage.desc");
		}
    }

    void Update()
    {
        // _lastTime is never negative after this addition, so the check passes every frame and the
        // view refreshes each frame.
        _lastTime += Time.deltaTime;
        if (_lastTime >= 0f)
        {
            _lastTime = 0f;
            UpdateView();
        }
    }

    void UpdateView()
    {
        var colddown = QuabeRex.Singleton<HalloweenManager>.Instance.Countdown;
        // A countdown of zero or less means the event has ended, so the box closes instead of
        // showing the time.
        if (colddown <= 0)
        {
            OnClose();
            return;
        }
        _coldDownText.text = QuabeRex.Utils.TimeUtil.FormatTime(colddown);
    }

    public void OnClose()
    {
		QuabeRex.Singleton<GameManager>.Instance.User.Halloween.HasShowStartBoxToday = true;
		// The first-enter flag is cleared only once, and the icon-appear event is tracked at that
		// moment.
		if (QuabeRex.Singleton<GameManager>.Instance.User.Halloween.FirstEnterHalloween)
		{
			QuabeRex.Singleton<GameManager>.Instance.User.Halloween.FirstEnterHalloween = false;
			Tracker.Instance.TrackHallowmasIconAppear();
		}
        PopupPanelManager.Current.HideHalloweenStartBox(this, PopupPanelCloseType.Close);
    }

    public void OnClickOK()
    {
		QuabeRex.Singleton<GameManager>.Instance.User.Halloween.HasShowStartBoxToday = true;
        MapController.current.SetHalloweenUIActive(true, false);
        Tracker.Instance.TrackHallowmasActivity(1);
        Tracker.Instance.TrackHallowmasMap(1);
        PopupPanelManager.Current.HideHalloweenStartBox(this, PopupPanelCloseType.OK);
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
