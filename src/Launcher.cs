/*
 * Runs the launch screen and its login buttons. Start hides every control and wires the click
 * handlers. On the first launch, the loading bar resets to 0, tweens to 0.8 while GameManager
 * launches, then reaches 1.0 on LaunchComplete. If GameManager is already launched, Start skips
 * straight to the finished state. launchActionFinished then sets the button labels and plays the
 * intro Spine animation. At half its length it binds the FacebookLoginLogout property and shows
 * the buttons, and at its end it switches to a looping animation. ShowOperation picks the visible
 * buttons from FacebookHelper's login state and runs again on each bound property change.
 */
using UnityEngine;
using QuabeRex;
using QuabeRex.Actions;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class Launcher : MonoBehaviour {
    public ProgressBar loadingTips;


    public GameObject playButton;
    public GameObject facebookLogoutButton;
    public GameObject normalLogoutButton;
    public GameObject normalButton;
    public GameObject facebookButton;
    public GameObject guestButton;

    public SkeletonAnimation bgAnimation;
    public GameObject logo;

    #region 响应Unity事件
    void OnDestroy()
    {
        // Pairs with the BindProp in launchActionFinished's second timed step, which only runs
        // once half of denglu2's duration has passed.
        ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
    }

    void Start()
    {
        // Every control starts hidden; ShowOperation reveals the right set only at the intro
        // animation's halfway point.
        playButton.SetActive(false);
        facebookLogoutButton.SetActive(false);
        normalLogoutButton.SetActive(false);
        normalButton.SetActive(false);
        facebookButton.SetActive(false);
        guestButton.SetActive(false);
        logo.SetActive(false);

        // 初始化UIManager
        Singleton<UIManager>.Instance.Init();

        EventTriggerListener.Get(playButton).onClick = this.OnBtStartClick;
        EventTriggerListener.Get(facebookLogoutButton).onClick = this.OnLogoutClick;
        EventTriggerListener.Get(facebookButton).onClick = this.OnLoginClick;

        EventTriggerListener.Get(normalLogoutButton).onClick = this.OnLogoutClick;
        EventTriggerListener.Get(normalButton).onClick = this.OnLoginClick;

        EventTriggerListener.Get(guestButton).onClick = this.OnBtGuestClick;

        // When returning to this scene after a launch, the loading bar and GameManager.Launch are
        // skipped entirely.
        if (Singleton<GameManager>.Instance.isLaunched) {
            this.launchActionFinished();
        }
        else {
            this.launchAction1();
        }
    }

    void launchAction1() {
        // 显示Loading界面
        ShowLoading();
        // 设置帧率
        Application.targetFrameRate = 60;

        loadingTips.SetValueImmedia(0f);
        // Subscribing before calling Launch means the completion event can't be missed, even if
        // Launch raises it before returning.
        Singleton<GameManager>.Instance.LaunchComplete += launchAction2;
        loadingTips.SetValueTween(0.8f);
        Singleton<GameManager>.Instance.Launch();
    }

    void launchAction2() {
        loadingTips.SetValueTween(1.0f);
        // Unsubscribing stops a later LaunchComplete from running launchActionFinished again and
        // restarting the animation sequence.
        Singleton<GameManager>.Instance.LaunchComplete -= launchAction2;
        launchActionFinished();
    }

    void launchActionFinished() {
        LangConfig langConfig = LangConfig.Current;
        playButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("common.play", null);
        facebookLogoutButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("facebook.logout", null);
        facebookButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("social.facebook.connect", null);

        normalLogoutButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("facebook.logout", null);
        normalButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("social.connect.cn", null);

        guestButton.GetComponentInChildren<Text>().text = langConfig.GetLangByKey("common.guest", null);

        // 打开App
        Singleton<GameManager>.Instance.EvtelorHelper.OpenApp();
        // 打埋点
        Tracker.Instance.TrackShowPlay(0);
        // 播放背景音乐
        SoundManager.Instance.PlayMapBGM();

        float duringTime = 0;

        // The intro length is split into two equal delays. For example, if denglu2 lasts 2.4 s,
        // the buttons appear at 1.2 s and denglu3 starts at 2.4 s.
        duringTime = this.bgAnimation.skeletonDataAsset.GetSkeletonData(true).FindAnimation("denglu2").duration;

        gameObject.RunActions(
            new MTCallFunc(() => {
                if (bgAnimation == null) {
                    return;
                }
                if(bgAnimation.Skeleton.Data.FindAnimation("denglu2")==null)
                {
                    Debug.LogWarning("Cant Find AnimName:denglu2");
                    return;
                }
                // Clearing the name first makes the following assignment register as a new
                // animation. SetToSetupPose resets the bones, and Update(0) plus LateUpdate apply
                // the new pose in this frame.
                bgAnimation.AnimationName = null;
                bgAnimation.loop = false;
                bgAnimation.skeleton.SetToSetupPose();
                bgAnimation.AnimationName = "denglu2";
                bgAnimation.Update(0);
                bgAnimation.LateUpdate();
                bgAnimation.LateUpdate();
            }),
            new MTDelayTime(duringTime / 2),
            new MTCallFunc(() => {
                // Binding here rather than in Start keeps property changes from showing the
                // buttons before the halfway point.
                ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
                ShowOperation();
            }),
            new MTDelayTime(duringTime / 2),
            new MTCallFunc(() => {
                if (bgAnimation == null) {
                    return;
                }
                if (bgAnimation.Skeleton.Data.FindAnimation("denglu3") == null) {
                    Debug.LogWarning("Cant Find AnimName:denglu3");
                    return;
                }
                bgAnimation.AnimationName = null;
                // denglu3 loops as the idle background once the one-shot intro has finished.
                bgAnimation.loop = true;
                bgAnimation.skeleton.SetToSetupPose();
                bgAnimation.AnimationName = "denglu3";
                bgAnimation.Update(0);
                bgAnimation.LateUpdate();
                bgAnimation.LateUpdate();
            })
            );
    }

    private void ShowOperation() {
        logo.SetActive(true);
        loadingTips.gameObject.SetActive(false);

        // isNormal and isLoggedInFacebook never change, so only isLoggedInMT matters. Logged in
        // shows play and facebook logout; logged out shows guest and facebook connect. The two
        // normal buttons stay hidden either way.
        bool isLoggedInMT = true;
        bool isNormal = false;
        bool isLoggedInFacebook = true;

        isLoggedInMT = FacebookHelper.Instance.IsLoggedIn;

        playButton.SetActive(isLoggedInMT);

        // 显示Facebook
        facebookLogoutButton.SetActive(isLoggedInMT && !isNormal && isLoggedInFacebook);
        // 显示Normal
        normalLogoutButton.SetActive(isLoggedInMT && isNormal && isLoggedInFacebook);

        // 显示Guest
        guestButton.SetActive(!isLoggedInMT);

        // 显示Facebook
        facebookButton.SetActive(!isLoggedInMT && !isNormal);

        normalButton.SetActive(!isLoggedInMT && isNormal);
    }

    /// <summary>
    /// Hides the play, facebook and guest buttons; it is used at first launch and when login is
    /// clicked.
    /// </summary>
    private void ShowLoading() {

        facebookLogoutButton.SetActive(false);
        playButton.SetActive(false);

        facebookButton.SetActive(false);
        guestButton.SetActive(false);
    }

    public void OnMTChannelLoginLogout(bool result) {
    }

    /// <summary>
    /// The changed value is ignored; visibility is recomputed from FacebookHelper's current login
    /// state.
    /// </summary>
    public void OnFacebookLoginLogoutChanged(object changeValue) {
        ShowOperation();
    }

    /// <summary>
    /// 退出MT游戏账户的响应
    /// </summary>
    public void OnLogoutClick(GameObject go) {
        PopupPanelManager.Current.ShowFacebookLoginLogoutBox(FacebookLoginLogoutType.logout);
    }

    /// <summary>
    /// 登陆
    /// </summary>
    public void OnLoginClick(GameObject go) {
        // The buttons stay hidden during login until ShowOperation runs again, for example through
        // the bound property's change handler.
        ShowLoading();
        Singleton<GameManager>.Instance.EvtelorHelper.LoginSelect(0);
        FacebookHelper.Instance.LogIn(FacebookLoginSourceType.Launcher);
    }

    /// <summary>
    /// 游客
    /// </summary>
    /// <param name="go"></param>
    public void OnBtGuestClick(GameObject go) {
        GameManager gameManager = Singleton<GameManager>.Instance;
        // The guest path reports selection and success with 1, while the Facebook path uses 0.
        gameManager.EvtelorHelper.GuessLogin();
        gameManager.EvtelorHelper.LoginSelect(1);
        gameManager.EvtelorHelper.LoginSucc(1);

        int maxLevel = gameManager.User.CurrMaxLevel;

        // A player whose CurrMaxLevel is 0 or less goes straight into level 1; any higher value
        // opens the map.
        if (maxLevel > 0) {
            gameManager.GotoMapScene();
        }
        else {
            gameManager.GotoLevelScene(1, LevelLaunchSource.Normal);
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    public void OnBtStartClick(GameObject go) {
        GameManager gameManager = Singleton<GameManager>.Instance;
        gameManager.EvtelorHelper.LoginSucc(0);

        int maxLevel = gameManager.User.CurrMaxLevel;

        if (maxLevel > 0) {
            gameManager.GotoMapScene();
        }
        else {
            gameManager.GotoLevelScene(1, LevelLaunchSource.Normal);
        }
    }

    private void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // Escape quits the game only when no escapable layer can handle it and no tutorial is
            // active.
            if (!EscapeTraverse.CanEscape() && !TutorManager.isTutorAct()) {
                Singleton<GameManager>.Instance.QuitGame();
            }
        }
    }

    #endregion
}
