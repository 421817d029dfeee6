/*
 * Runs the level-complete popup. The caller fills a LevelSuccInfo and passes it through the popup
 * data. On show, it chooses the normal or weeks layout, maps Instance levels to their logic level
 * and applies the hard layout rule. It then fills the score labels, schedules one star-stamp
 * animation per earned star, swaps share and play buttons by Facebook login state, and starts a
 * delayed interstitial ad event. Close, Next, Share and escape all end in BaseClose, which may
 * share first, then stops running actions, flags the next level, goes to the map scene and hides
 * the box.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine.UI;

/// <summary>
/// The constructor sets only level; the caller fills the rest. beforeScore and score bound the
/// friend search in BaseClose.
/// </summary>
public class LevelSuccInfo
{
    public int level;
    public int stars;
    public int beforeScore;
    public int score;
    public int highscore;

    public LevelSuccInfo(int level_)
    {
        level = level_;
    }
}

public class LevelSucc : PopupPanel
{
    public GameObject normal;
    public GameObject weeks;
    public Text levelNumLabel;
    public Text levelNumLabel_Hard;
    public Text[] scoreLabels;
    public Text[] highScoreLabels;
    public Text[] shareLabels;
    public Transform[] starHolders;
    public GameObject[] shareButtons;
    public GameObject[] playButtons;

    /// <summary>
    /// Captured in Awake and restored before each jelly, so repeated jellies do not compound the
    /// scale.
    /// </summary>
    Vector3 orginalScale;
    LevelSuccInfo _levelSuccInfo;
    public GameObject panelBack;
    public GameObject panelBack_Hard;
    public GameObject panelTop;
    public GameObject panelTop_Hard;
    public GameObject levelLabel;
    public Text weeksTitle;
    private bool isHardLevel = false;

    public void OnClose()
    {
        BaseClose(PopupPanelCloseType.Close, string.Empty, false);
    }

    public void OnNext()
    {
        BaseClose(PopupPanelCloseType.OK, "Next", false);
    }

    public void OnShare()
    {
        // Only this button passes share = true; Close and Next skip the share logic.
        BaseClose(PopupPanelCloseType.OK, "Share", true);
    }

    public void BaseClose(PopupPanelCloseType closeType, string source, bool share)
    {
        if (share)
        {
            if (FacebookHelper.Instance.IsLoggedIn)
            {
                if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Normal)
                {
                    FacebookHelper helper = FacebookHelper.Instance;
                    int curLevel = _levelSuccInfo.level;
                    Dictionary<int, List<FriendModel>> friendMaxLevelList = GameManager.Instance.User.GetFriendsMaxLevelAboveLevel(curLevel);
                    LangConfig lang = LangConfig.Current;
                    bool isShowShare = true;

                    // When the last level is closed and friends are listed under exactly this
                    // level, the first of them is offered for a surpass share. If ShareByOrder
                    // does not consume it, that entry is removed so the beat search below skips
                    // those friends.
                    if (isShowShare && GameManager.Instance.lastLevelIsClosed && friendMaxLevelList.ContainsKey(curLevel))
                    {
                        helper.SurpassFriendsNew(FacebookShareSourceType.EndBox, friendMaxLevelList[curLevel][0].Name, curLevel);
                        if (helper.ShareByOrder())
                        {
                            isShowShare = false;
                        }
                        else
                        {
                            friendMaxLevelList.Remove(curLevel);
                        }
                    }

                    // Picks the friend with the highest score strictly between beforeScore and
                    // score. For example, with scores 1000 and 5000, friends at 800, 3000, 4500
                    // and 6000 give 4500. If none qualifies, name stays empty.
                    if (isShowShare && friendMaxLevelList.Count > 0)
                    {
                        var enumerator = friendMaxLevelList.GetEnumerator();
                        string name = string.Empty;
                        int score = -1;

                        while (enumerator.MoveNext())
                        {
                            for (int i = 0; i < enumerator.Current.Value.Count; i++)
                            {
                                int friendLevel = enumerator.Current.Value[i].GetLevelScore(curLevel);
                                if (friendLevel > _levelSuccInfo.beforeScore && friendLevel < _levelSuccInfo.score && friendLevel > score)
                                {
                                    score = friendLevel;
                                    name = enumerator.Current.Value[i].Name;
                                }
                            }
                        }

                        helper.BeatFriendsNew(FacebookShareSourceType.EndBox, name);
                        if (helper.ShareByOrder())
                        {
                            isShowShare = false;
                        }
                    }

                    // The pass-level share runs whenever the last level is closed, whatever the
                    // earlier share steps did.
                    if (GameManager.Instance.lastLevelIsClosed)
                    {
                        FacebookHelper.Instance.SharePassLevelNew(FacebookShareSourceType.EndBox, _levelSuccInfo);
                    }
                }
                else if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks)
                {
                    // Weeks play shares the race score and sends the matching tracking events.
                    FacebookHelper.Instance.WeekRaceLevelEndNew(_levelSuccInfo.score, FacebookShareSourceType.WeekRaceShare);
                    Tracker.Instance.WeekRaceShare(3, 1, 1);
                    Tracker.Instance.FacebookShare("1", FacebookShareSourceType.WeekRaceShare.ToString());
                }
            }
        }
        else
        {
            // Without sharing, only an OK close by a logged-in Weeks player sends a tracking
            // event.
            if (closeType == PopupPanelCloseType.OK)
            {
                if (FacebookHelper.Instance.IsLoggedIn)
                {
                    if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks)
                    {
                        Tracker.Instance.WeekRaceShare(3, 1, 2);
                    }
                }
            }
        }
        // Stopping actions here cancels pending star stamps and jelly tweens before the scene
        // changes.
        mainContent.gameObject.StopAllActions();
        gameObject.StopAllActions();
        GameManager.Instance.readyGoNextLevel = true;
        GameManager.Instance.GotoMapScene();
        PopupPanelManager.Current.HideEndWinBox(this, closeType, source);
    }

    /// <summary>
    /// Shares the week race level end success.
    /// </summary>
    void ShareWeekRaceLevelEndSuccess()
    {
        // Sends the tracking events only; it starts no share of its own.
        Tracker.Instance.WeekRaceShare(3, 2, 0);
        Tracker.Instance.FacebookShare("2", FacebookShareSourceType.WeekRaceShare.ToString());
    }

    void ShareWeekRaceLevelEndFail()
    {
    }

    void ShareWeekRaceLevelEndCancel()
    {
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClose();
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        // Read before any jelly action can change the scale.
        orginalScale = mainContent.localScale;

        // Both bindings are removed again in OnDestroy.
        ModelBinder.BindProp(ModelPropKey.UIBoxOrder.ToString(), OnUIBoxOrderChanged);
        ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);

        for (int i = 0; i < shareLabels.Length; i++)
        {
            shareLabels[i].text = LangConfig.Current.GetLangByKey("common.share");
        }
        weeksTitle.text = LangConfig.Current.GetLangByKey("lemonStand.title");
    }

    protected override void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
        ModelBinder.UnbindProp(ModelPropKey.UIBoxOrder.ToString(), OnUIBoxOrderChanged);
        base.OnDestroy();
    }

    public void OnUIBoxOrderChanged(System.Object value)
    {
        // A null value leaves the position unchanged.
        if (value == null)
            return;

        Vector3 p = transform.localPosition;
        // Reference comparison: z is 0 only when this box's own overlay info is the one reported,
        // and 17280 otherwise.
        if (_uiBoxOverlayInfo == value)
        {
            p.z = 0;
        }
        else
        {
            p.z = 17280f;
        }
        transform.localPosition = p;
    }

    public void OnFacebookLoginLogoutChanged(System.Object changeValue)
    {
        // Runs only while visible. Share buttons appear for logged-in Normal or Weeks play; every
        // other case, including Instance and Halloween, shows the play buttons.
        if (gameObject.activeSelf)
        {
            bool isShare = false;
            if (FacebookHelper.Instance.IsLoggedIn)
            {
                switch (GameManager.Instance.levelPlaySource)
                {
                    case LevelLaunchSource.Normal:
                    case LevelLaunchSource.Weeks:
                        isShare = true;
                        break;
                }
            }

            for (int i = 0; i < shareButtons.Length; i++)
            {
                shareButtons[i].SetActive(isShare);
            }

            for (int i = 0; i < playButtons.Length; i++)
            {
                playButtons[i].SetActive(!isShare);
            }
        }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        GameManager gameManager = GameManager.Instance;

        // Instance and Halloween levels use the normal layout; only Weeks uses the
        // weeks layout.
        normal.SetActive(gameManager.levelPlaySource == LevelLaunchSource.Normal || gameManager.levelPlaySource == LevelLaunchSource.Instance || gameManager.levelPlaySource == LevelLaunchSource.Halloween);
        weeks.SetActive(gameManager.levelPlaySource == LevelLaunchSource.Weeks);

        // The popup data must be a LevelSuccInfo; any other value becomes null and the next line
        // throws.
        _levelSuccInfo = _popupPanelAnimInfo.data as LevelSuccInfo;

        int level = _levelSuccInfo.level;

        // Instance levels show their logic level, and the hard-level lookup below uses that same
        // number.
        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Instance)
        {
            level = InstanceZoneActivityHelper.Instance.GetLogicLevel(_levelSuccInfo.level);
        }

        levelNumLabel.text = string.Format("{0}", level);
        levelNumLabel_Hard.text = string.Format("{0}", level);
        HardLevelItem hlItem;
        HardLevelConfig.Current.items.TryGetValue(level.ToString(), out hlItem);
        // Same rule as the start box: a hard entry whose passRate is below its hardRate switches
        // to the hard panels.
        if (hlItem != null) {
            if (hlItem.passRate < hlItem.hardRate) {
                isHardLevel = true;
                panelBack.SetActive(false);
                panelBack_Hard.SetActive(true);
                panelTop.SetActive(false);
                panelTop_Hard.SetActive(true);
                levelNumLabel.gameObject.SetActive(false);
                levelNumLabel_Hard.gameObject.SetActive(true);
                levelLabel.SetActive(false);
            } else {
                isHardLevel = false;
                panelBack.SetActive(true);
                panelBack_Hard.SetActive(false);
                panelTop.SetActive(true);
                panelTop_Hard.SetActive(false);
                levelNumLabel.gameObject.SetActive(true);
                levelNumLabel_Hard.gameObject.SetActive(false);
                levelLabel.SetActive(true);
            }
        } else {
            isHardLevel = false;
            panelBack.SetActive(true);
            panelBack_Hard.SetActive(false);
            panelTop.SetActive(true);
            panelTop_Hard.SetActive(false);
            levelNumLabel.gameObject.SetActive(true);
            levelNumLabel_Hard.gameObject.SetActive(false);
            levelLabel.SetActive(true);
        }

        for (int i = 0; i < scoreLabels.Length; i++)
        {
            scoreLabels[i].text = string.Format("{0}", _levelSuccInfo.score);
        }

        for (int i = 0; i < highScoreLabels.Length; i++)
        {
            // Shows the larger of the stored high score and this score. For example, a high score
            // of 4000 and a score of 5200 show 5200.
            highScoreLabels[i].text = string.Format("{0}", Mathf.Max(_levelSuccInfo.highscore, _levelSuccInfo.score));
        }

        for (int i = 0; i < playButtons.Length; i++)
        {
            Text text = playButtons[i].GetComponentInChildren<Text>();
            if (gameManager.levelPlaySource != LevelLaunchSource.Weeks)
            {
                text.text = LangConfig.Current.GetLangByKey("levelSucc.next");
                for (int j = 0; j < starHolders.Length; j++)
                {
                    if (_levelSuccInfo.stars > j)
                    {
                        // Stamp j starts 0.66 + 0.4·j seconds after show, so stamps fall at 0.66,
                        // 1.06 and 1.46 s. Tag j+1 identifies each sequence.
                        var sequence = new MTSequence(new MTDelayTime(0.66f + 0.4f * j), new MTCallFuncO(ShowCombAnim, j));
                        sequence.Tag = j + 1;
                        gameObject.RunActions(sequence);
                    }
                }
            }
            else
            {
                text.text = LangConfig.Current.GetLangByKey("common.ok");
            }
        }

        // Called with null to set the initial share or play button state.
        OnFacebookLoginLogoutChanged(null);

        SoundManager.Instance.PlayLevelWinBGM();


        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Normal)
        {
            // Shown only for Normal play, matching the Normal-only hide in OnHideEffectStart.
            RankBar.Current.Show(_levelSuccInfo.level);
        }

        if (FacebookHelper.Instance.IsLoggedIn)
        {
            if (gameManager.levelPlaySource == LevelLaunchSource.Weeks)
            {
                Tracker.Instance.WeekRaceShare(3, 0, 0);
            }
        }

        StartCoroutine(DelayShowInterstitialAd());
    }
    private AdConfig _adConfig
    {
        // Read from AdManager on every access for the game_pass slot.
        get
        {
            return AdManager.Instance.GetAdConfig(AdSlot.game_pass);
        }
    }
    IEnumerator DelayShowInterstitialAd()
    {
        // Delay is divided by 1000 for WaitForSeconds. For example, 1500 waits 1.5 s before the ad
        // event fires.
        yield return new WaitForSeconds((float)_adConfig.Delay / 1000f);
        EventManager.ExecuteEvent(TTEvent.OnAdShow.ToString(),AdEntry.interstitialAd_LevelPass_ShowInLevel);
    }

    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();

        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Normal)
        {
            RankBar.Current.Hide();
        }
    }

    void ShowCombAnim(object index)
    {
        // The boxed index comes from MTCallFuncO and selects both the sound and the starHolders
        // entry.
        int idx = (int)index;

        if (idx == 0)
        {
            SoundManager.Instance.StarStamp1();
        }
        else if (idx == 1)
        {
            SoundManager.Instance.StarStamp2();
        }
        else if (idx == 2)
        {
            SoundManager.Instance.StarStamp3();
        }

        GameObject animObj = AssetUtility.CreateStarStampAnim();
        animObj.transform.position = new Vector3(-2, 16, 0);
        animObj.transform.localScale = new Vector3(75, 75, 1);
        // With worldPositionStays false, the position and scale set above become local values
        // under the star holder.
        animObj.transform.SetParent(starHolders[idx], false);

        Spine.Unity.SkeletonAnimation anim = animObj.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
        anim.Reset();
        // Clearing the name before setting it makes the assignment start the non-looping animation
        // afresh; Update(0) applies its first frame at once.
        anim.AnimationName = null;
        anim.loop = false;
        anim.AnimationName = "animation";
        anim.Update(0);

        // After 0.28 s, the jelly tween tagged 999 is stopped, the scale is restored and a fresh
        // jelly runs, so the next stamp can replace it. A destroyed mainContent ends the callback
        // early.
        animObj.RunActions(new MTDelayTime(0.28f), new MTCallFunc(delegate ()
        {
            if (mainContent == null)
            {
                return;
            }
            mainContent.gameObject.StopAction(999);
            mainContent.localScale = orginalScale;
            MTFiniteTimeAction jellyAction = EffectUtil.CreateJellyAction(mainContent.gameObject);
            jellyAction.Tag = 999;
            mainContent.gameObject.RunAction(jellyAction);
        }));
    }
}
