/*
 * Drives the week race panel: it mirrors whether the panel content is showing into the static
 * isInWeekRaceUI flag, refreshes the countdown and localized texts, and decides what the play
 * button does. Update copies content.activeSelf into the flag and fills the texts and the
 * play-chance badge each time the panel becomes visible. The static CloseWeekRacePanel and
 * RequestRankData act only while that flag is set. A play tap shows the end box, starts a randomly
 * picked level through InstanceWeekRaceActivityHelper, shows the get-chance box, or shows a
 * connect-fail box whose retry and exit call back into this class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using QuabeRex;
using DG.Tweening;

public class WeekRaceUIManager : MonoBehaviour {
    //-- [Info]
    public GameObject content;
    public Text weekRaceUITitleText;
    public Text weekRaceUITitleBackText;
    public Text weekRaceUISubTitleText;
    public Text weekRaceTimeLeftText;
    public Text weekRaceTimerText;
    public Image playButtonBack;  
    public Text playButtonText;   
    public Image playButtonTipImage;
    public Text playButtonTipText;
    //-- [Config]
    public Sprite playButtonBackSprite;
    public Sprite playButtonTipSpriteNumber;
    public Sprite playButtonTipSpriteNoNumber;
    //-- [Flag]
    public static bool isInWeekRaceUI = false;
    //-- [Instance]
    public static WeekRaceUIManager instance;
    private float lastRefreshTime;

    //---- [Method]
    public static void CloseWeekRacePanel() {
        // Because of the flag check, this call does nothing when the panel isn't open, so callers
        // can call it without checking first.
        if(isInWeekRaceUI)
            MapController.current.SetWeekRaceUIActive(false,TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
    }

    public static void RequestRankData() {
        if(isInWeekRaceUI) {
            WeekRaceRank.instance.GetWeekRaceRankList();
        }
    }

    public void OnExitWeekRaceClick() { //-- Exit Week Race UI
        // Tracks the close with code 0 and reason Close before hiding the panel; the event-over
        // path makes the same tracking call with 2 and WeekRaceIsOver.
        Tracker.Instance.TrackPanelClose(PopupPanelType.WeekRaceUI.ToString(),0,TrackQuitWeekRaceUIType.Close.ToString(),string.Empty);
        MapController.current.SetWeekRaceUIActive(false,TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
    }

    public void OnPlayWeekRaceClick() {   //-- Auto play button clicked
        // Shows the end box once when the countdown has run out while online and the event is
        // still marked active. The isShowWeekRaceOver flag stops it repeating on later taps.
        if(Application.internetReachability!=NetworkReachability.NotReachable && Singleton<GameManager>.Instance.User.WeekRaceStatus.RemainTime<=0
           && !InstanceWeekRaceActivityHelper.isShowWeekRaceOver && Singleton<InstanceWeekRaceActivityHelper>.Instance.IsActive) {
            PopupPanelManager.Current.ShowWeekRaceEndBox();
            InstanceWeekRaceActivityHelper.isShowWeekRaceOver = true;
            return;
        }
        // This is skipped on the tap that just showed the end box, so no level starts on that tap.
        if(Singleton<InstanceWeekRaceActivityHelper>.Instance.IsActive) {
            if(Application.internetReachability!=NetworkReachability.NotReachable) {
                // With no plays left, the get-chance box is shown instead of starting a level.
                if(Singleton<GameManager>.Instance.User.WeekRaceData.PlayTimes>0) {
                    //-- Start a level
                    WeekRaceStatusModel status = Singleton<InstanceWeekRaceActivityHelper>.Instance.weekRaceStatus;
                    List<int> origLevelList = status.LevelIds;
                    List<int> newLevelList = status.LevelIdsNew;
                    if(origLevelList.Count==0 && newLevelList.Count==0) {
                        Debug.Log("[WeekRace] : There is no availiable level");
                        return;
                    }
                    bool findLevel = false;
                    int randomIndex = 0;
                    int levelId = 0;
                    string levelType = string.Empty;
                    // New levels are tried first. A random index is drawn, any id GameConfig lacks
                    // is removed, and the draw repeats, so the loop ends on a valid id or an empty
                    // list. For example, with [7, 9] where only 9 exists, drawing 7 removes it and
                    // the next draw can only pick 9.
                    while(!findLevel) {
                        if(newLevelList.Count==0) {
                            break;
                        }
                        randomIndex = Random.Range(0,newLevelList.Count);
                        levelId = newLevelList[randomIndex];
                        if(!Singleton<GameConfig>.Instance.HasLevel(levelId)) {
                            //-- Remove this level from random list, it's not valid
                            newLevelList.RemoveAt(randomIndex);
                        }else {
                            //-- Select New
                            levelType = "WeekRaceLevel_New";
                            findLevel = true;
                            break;
                        }
                    }
                    // Original levels are drawn only when no new level was valid, using the same
                    // draw-and-remove loop; if findLevel was set above, this loop is skipped.
                    while(!findLevel) {
                        if(origLevelList.Count==0) {
                            break;
                        }
                        randomIndex = Random.Range(0,origLevelList.Count);
                        levelId = origLevelList[randomIndex];
                        if(!Singleton<GameConfig>.Instance.HasLevel(levelId)) {
                            //-- Remove this level from random list, it's not valid
                            origLevelList.RemoveAt(randomIndex);
                        }else {
                            //-- Select Original
                            levelType = "WeekRaceLevel_Old";
                            findLevel = true;
                            break;
                        }
                    }
                    //-- Start special race
                    if(findLevel) {
                        // levelType is used only in this log line.
                        Debug.Log("[WeekRace] Go to week race level "+levelId+" , level type "+levelType);
                        Singleton<InstanceWeekRaceActivityHelper>.Instance.JoinWeekRace(levelId);
                    }else {
                        Debug.Log("[WeekRace] : There is no availiable level");
                        return;
                    }
                }else {
                    PopupPanelManager.Current.ShowWeekRaceGetChanceBox();
                }
            }else {
                // When offline, the connect-fail box lets the player retry this same handler or
                // leave the panel.
                ShowConnectFail();
            }
        }else {
            // When the event is no longer active, this fires OnWeekRaceActivityClose, tracks the
            // close, hides the panel and clears isInWeekRaceUI at once instead of waiting for
            // Update. It then shows the end box once, guarded by the same static flag as the first
            // branch.
            if(!InstanceWeekRaceActivityHelper.isShowWeekRaceOver) {
                //-- Week race is over
                ModelBinder.OnPropChanged(ModelPropKey.OnWeekRaceActivityClose.ToString(),null,0f);
                Tracker.Instance.TrackPanelClose(PopupPanelType.WeekRaceUI.ToString(),2,TrackQuitWeekRaceUIType.WeekRaceIsOver.ToString(),string.Empty);
                MapController.current.SetWeekRaceUIActive(false,TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
                isInWeekRaceUI = false;
                PopupPanelManager.Current.ShowWeekRaceEndBox();
                InstanceWeekRaceActivityHelper.isShowWeekRaceOver = true;
            }
        }
    }

    private void ShowConnectFail() {
        // The retry delegate re-enters OnPlayWeekRaceClick, so every check runs again from the
        // top; the exit delegate takes the normal close path.
        ConnectFailBoxInfo info = new ConnectFailBoxInfo(
            delegate(object[] a) {
                OnPlayWeekRaceClick();
                return;
            }
            ,null,null,null,
            delegate(object[] a) {
                OnExitWeekRaceClick();
                return;
            }
        );
        PopupPanelManager.Current.ShowConnectFailBox(info);
    }

    private void Awake() {
        instance = this;
        // The flag starts false so that the first Update with content active runs the setup
        // branch.
        isInWeekRaceUI = false;
    }

    //-- [BindData]
    private void Start() {
        // These bindings pair with the unbinds in OnDestroy, which use the same keys and handlers.
        ModelBinder.BindProp(ModelPropKey.OnWeekRacePlayTimeChanged.ToString(),OnWeekRacePlayTimeChanged);
        ModelBinder.BindProp(ModelPropKey.OnWeekRaceNewActivityStart.ToString(),OnWeekRaceNewActivityStart);
    }

    private void OnDestroy() {		
        ModelBinder.UnbindProp(ModelPropKey.OnWeekRacePlayTimeChanged.ToString(),OnWeekRacePlayTimeChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnWeekRaceNewActivityStart.ToString(),OnWeekRaceNewActivityStart);
    }

    private void OnWeekRaceNewActivityStart(object value) {
        // Acts only in the map scene with the panel open; it refreshes the badge and the rank
        // list.
        if(Singleton<GameManager>.Instance.isMapScene()&&isInWeekRaceUI) {
            OnWeekRacePlayTimeChanged(null);
            WeekRaceRank.instance.UpdateRankList();
        }
    }

    private void OnWeekRacePlayTimeChanged(object value) {
        Debug.Log("[WeekRace] : Week race play time change to "+Singleton<GameManager>.Instance.User.WeekRaceData.PlayTimes);
        // The badge has three states: a count sprite showing the number when plays remain, a
        // no-number sprite with its text hidden when the week race get-chance reward video can
        // play, and hidden otherwise. For example, PlayTimes 2 shows "2", and PlayTimes 0 with the
        // ad playable shows only the icon.
        if(Singleton<GameManager>.Instance.User.WeekRaceData.PlayTimes>0) {
            playButtonTipImage.gameObject.SetActive(true);
            playButtonTipImage.sprite = playButtonTipSpriteNumber;
            playButtonTipText.text = Singleton<GameManager>.Instance.User.WeekRaceData.PlayTimes.ToString();
            playButtonTipText.gameObject.SetActive(true);
        }else {
            if(Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_WeekRace_GetChance)) {
                playButtonTipImage.gameObject.SetActive(true);
                playButtonTipText.text = "!";
                playButtonTipText.gameObject.SetActive(false);
                playButtonTipImage.sprite = playButtonTipSpriteNoNumber;
            }else {
                playButtonTipImage.gameObject.SetActive(false);
            }
        }
    }

    private void Update() {
        // While content is visible, the timer text is rewritten every frame.
        if(content.activeSelf) {
            //-- Refresh timer
            weekRaceTimerText.text = Singleton<InstanceWeekRaceActivityHelper>.Instance.weekRaceStatus.RemainTimeFormat;
        }
        //-- SwitchState
        if(isInWeekRaceUI!=content.activeSelf) {
            // Only changes of content.activeSelf are acted on, so the texts load once per opening
            // rather than every frame; closing just clears the flag.
            isInWeekRaceUI = content.activeSelf;
            if(isInWeekRaceUI) {
                LangConfig lang = LangConfig.Current;
                // Both title texts use the same language key.
                weekRaceUITitleText.text = lang.GetLangByKey("lemonStand.title",null);
                weekRaceUITitleBackText.text = lang.GetLangByKey("lemonStand.title",null);
                weekRaceUISubTitleText.text = lang.GetLangByKey("lemonStand.page.desc",null);
                weekRaceTimeLeftText.text = lang.GetLangByKey("lemonStand.countDown.desc",null);
                playButtonText.text = lang.GetLangByKey("common.play",null);
                OnWeekRacePlayTimeChanged(null);
                // If a score upload is still in progress when the panel opens, the loading panel
                // is shown.
                if(InstanceWeekRaceActivityHelper.isUploadingWeekRaceScore) {
                    PopupPanelManager.Current.ShowLoadingPanel();
                }
            }
        }
    }
}
