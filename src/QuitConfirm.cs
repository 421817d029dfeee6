/*
 * Confirmation box shown when the player tries to leave a level. Awake registers it with the UI
 * cache, wires the buttons and hides it. Each show picks a message and icon, from the diamond
 * reward or else the launch source, then stretches a mask between the level's top bar and a bottom
 * anchor and fades it in. Quit records the play, ends the level, routes by launch source and hides
 * with OK. Continue, the close button and escape hide it with Close.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using DG.Tweening;

public class QuitConfirm : PopupPanel , UICacheInfo
{
    public Button quiteButton;
    public Button continueButton;
    public Button closeButton;
    public Text contentText;

    public Image icon;
    public Sprite[] iconSprites;

    [SerializeField]
    private GameObject _mask; 
    [SerializeField]
    private Transform _topBarBottomPos;
    [SerializeField]
    private Transform _bottomPos;

    #region 接口函数

    #region UICacheContainer 接口函数

    /// <summary>
    /// Registers as a Box holder that is not globally cached and whose cached object is this
    /// GameObject.
    /// </summary>
    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Box;
    }

    bool UICacheInfo.GlobalCache()
    {
        return false;
    }

    GameObject UICacheInfo.CacheGameObject()
    {
        return gameObject;
    }

    #endregion

    #endregion

    protected override void Awake()
    {
        // When the cache rejects this instance, Awake returns before base.Awake and before any
        // listener or label is set up.
        if (false == UIManager.Instance.AddCacheGameObject<QuitConfirm>(this))
        {
            return;
        }
        base.Awake();

        quiteButton.onClick.AddListener(OnQuitClick);
        quiteButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("common.quit");

        continueButton.onClick.AddListener(OnContinueClick);
        continueButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("common.continue");
        // The close button uses the continue handler, so it dismisses the box without quitting.
        closeButton.onClick.AddListener(OnContinueClick);
        gameObject.SetActive(false);
        // The box's dimming comes from _mask, faded in OnShowEffectStart, while the inherited
        // overlay alpha is set to zero.
        _uiBoxOverlayInfo.alphaValue = 0f;

    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        // Escape behaves like Continue, but only when the base class allows escaping.
        OnContinueClick();
        return true;
    }

    public void OnContinueClick()
    {
        PopupPanelManager.Current.HideQuitConfirmBox(this, PopupPanelCloseType.Close);
    }

    public void OnQuitClick()
    {
        // The quit is uploaded and saved before LevelSuccOrFail ends the level.
        GamePlayTracker.Instance.UploadGamePlayTrack(GameResult.Quit);
        GamePlayTracker.Instance.SaveGamePlayTrackToFile(GameResult.Quit);
        //放弃
        LevelController.Current.LevelSuccOrFail(LevelLogResult.QuiteLevel);

        // FiveLevelsZone opens its zone box, EightLevelsZone reports a lost level to its manager,
        // and every other source returns to the map.
        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.FiveLevelsZone)
        {
            PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneBox>(PopupPanelWayType.Normal, false, false);
        }
        else if (GameManager.Instance.levelPlaySource == LevelLaunchSource.EightLevelsZone)
        {
            EightLevelsZoneManager.Instance.LevelSuccess(false);
        }
        else
        {
            GameManager.Instance.GotoMapScene();
        }

        // Hides with OK after routing, where Continue and escape hide with Close.
        PopupPanelManager.Current.HideQuitConfirmBox(this, PopupPanelCloseType.OK);
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig langConfig = LangConfig.Current;
        // A pending diamond reward takes precedence over the launch source. Indices 0 to 5 are all
        // used, so iconSprites needs at least six entries.
        if (GameManager.Instance.User.levelAwardDiamonds > 0)
        {
            contentText.text = langConfig.GetLangByKeyFormat("levelQuit.diamondLevel.notice", GameManager.Instance.User.levelAwardDiamonds);
            //对应钻石
            icon.sprite = iconSprites[3];
        }
        else
        {
            switch (GameManager.Instance.levelPlaySource)
            {
                case LevelLaunchSource.Normal:
                    // Normal levels that count as hat levels get the witch-hat text and sprite 5.
                    // Other normal levels get the generic text and sprite 0.
                    if (HalloweenHatLevelMgr.IsHatLevel(GameManager.Instance.currLevel, HalloweenHatLevelMgr.HatLevelJudgmentType.Level))
                    {
                        contentText.text = langConfig.GetLangByKey("levelQuit.witchPitch.notice");
                        icon.sprite = iconSprites[5];
                        //巫师帽
                    }
                    else
                    {
                        contentText.text = langConfig.GetLangByKey("levelQuit.notice");
                        icon.sprite = iconSprites[0];
                        //关通用的Quit提示
                    }
                    break;
                case LevelLaunchSource.Weeks:
                    contentText.text = langConfig.GetLangByKey("lemonStand.quit.desc");
                    icon.sprite = iconSprites[1];
                    //对应lemon
                    break;
                case LevelLaunchSource.Christmas:
                    contentText.text = langConfig.GetLangByKey("christmas.levelQuit.desc");
                    icon.sprite = iconSprites[4];
                    break;
                default:
                    // Any source without its own case falls back to the continue-level notice and
                    // sprite 2.
                    contentText.text = langConfig.GetLangByKey("levelQuit.continueLevel.notice"); 
                    icon.sprite = iconSprites[2]; 
                    //关通用的Quit提示
                    break;
            }
        }

        //放残框
        _topBarBottomPos.position = LevelController.Current.windowsBarCenterPos.transform.position;
        // The top anchor has just been moved onto the level's window bar, so the mask spans from
        // that bar down to _bottomPos.
        RectTransform rectTransform = _mask.GetComponent<RectTransform>();
        if (null != rectTransform)
        {
            // The mask is centred between the anchors and its height is their y gap. With top y
            // 500 and bottom y -700 it gets centre y -100 and height 1200. Local positions are
            // mixed directly, so the anchors and the mask must share one parent space.
            _mask.transform.localPosition = (_topBarBottomPos.localPosition + _bottomPos.localPosition) * 0.5f;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, _topBarBottomPos.localPosition.y - _bottomPos.localPosition.y);
        }
        // The fade runs even when the mask has no RectTransform and the sizing was skipped.
        PlayMaskFadeShow();
    }

    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        PlayMaskFadeHide();
    }

    private void PlayMaskFadeShow()
    {
        var image = _mask.GetComponent<Image>();
        // Alpha is reset to 0 before the 0.5 s DOTween fade, so every show starts from
        // transparent.
        image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
        image.DOFade(1f, 0.5f);
    }

    private void PlayMaskFadeHide()
    {
        var image = _mask.GetComponent<Image>();
        // Fades from whatever alpha the mask has now down to 0 over 0.5 s, alongside the base hide
        // effect.
        image.DOFade(0f, 0.5f);
    }
}
