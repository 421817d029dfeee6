/*
 * Drives the map screen for a timed instance activity. It builds one level button per holder, puts
 * the player's head marker on the next level to play, and manages a reward box and a winner
 * effect. The base class calls Init first, which loads the level list that Start later reads when
 * it creates the buttons. When the zone is entered, CheckProgress reacts to the last level result
 * by queuing popups, and AutoShowBoxUpdate hands them out one per call. The
 * _isPlayingPassLevelsEffect flag lets the pass animation keep the reward box and winner effect as
 * it set them, instead of Start's defaults.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

using Spine.Unity;
using Spine;

public class InstanceMapZone : MapZone {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null whenever no zone object is alive.
    /// </summary>
    private static InstanceMapZone _instance = null;

    public GameObject instanceZoneSelfHead;
    public GameObject instanceButtonPrefab;

    public RewardBoxView _rewardBoxView;
    [SerializeField]
    private SkeletonGraphic _winnerEffect;
    /// <summary>
    /// Becomes true as soon as the pass-reward coroutine starts; while true, Start leaves the
    /// reward box and the winner effect alone.
    /// </summary>
    private bool _isPlayingPassLevelsEffect;

    private List<int> _zoneLevelList;

    /// <summary>
    /// First-in, first-out queue of popups waiting to be shown; AutoShowBoxUpdate consumes it from
    /// the front.
    /// </summary>
    private List<PopupPanelType> _autoShowBoxes = new List<PopupPanelType>();

    public static InstanceMapZone Instance { get { return _instance; } }
    public bool IsPlayingPassLevelsEffect { get { return _isPlayingPassLevelsEffect; } }

    void Start () {
        Debug.Log("refreshLeft:"+Singleton<InstanceZoneActivityHelper>.Instance.GetRemainingRfreshTime());
        
        UpdateZoneButtons();
        UpdateInstanceLevelButtons(true);

        // show head
        var curMaxLevel = GameManager.Instance.User.LpaStatus.CurMaxLevel+1;
        // CurMaxLevel counts cleared levels, so adding one gives the next level to play. Once
        // every level is cleared, no head is shown. Example: CurMaxLevel 2 with MaxLevel 5 puts
        // the head on level 3.
        if(curMaxLevel <= MaxLevel) {
            ShowHead(curMaxLevel,false);
        }

        ShowWinnerImage();

        if(InitCallback!=null){
            InitCallback();
        }
        // The coroutine yields null before raising the pause event, so the event fires one frame
        // later; OnDestroy sends the matching resume.
        StartCoroutine(DelayPauseSpiderView());

        var curMaxLevelInstance = GameManager.Instance.User.LpaStatus.CurMaxLevel;
        // While some configured level is still uncleared, the box shows the rewards of every entry
        // in the rewards table combined. Otherwise the box is hidden.
        if (curMaxLevelInstance < Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.levels.Count)
        {
            List<SystemAwardItem> countShowReward = new List<SystemAwardItem>();
            var iter = Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.rewards.GetEnumerator();
            while (iter.MoveNext())
            {
                countShowReward.AddRange(iter.Current.Value);
            }
            
            // A coroutine runs up to its first yield immediately. If CheckProgress has already
            // started the pass animation, this flag is true here and the box keeps the state that
            // animation gave it.
            if (!_isPlayingPassLevelsEffect) {
                if (countShowReward.Count > 0)
                {
                    _rewardBoxView.gameObject.SetActive(true);
                    _rewardBoxView.SetReward(countShowReward);
                }
                else
                {
                    _rewardBoxView.gameObject.SetActive(false);
                }
            }
        } else {
            if(!_isPlayingPassLevelsEffect){
                _rewardBoxView.gameObject.SetActive(false);
            }
        }

        if (!_isPlayingPassLevelsEffect)
        {
            _winnerEffect.gameObject.SetActive(false);
        }
    }

    private IEnumerator DelayPauseSpiderView(){
        yield return null;
        EventManager.ExecuteEvent(TTEvent.OnSpiderViewPause.ToString());
    }
    void Awake() {
        _instance = this;
    }
    void OnDestroy() {
        EventManager.ExecuteEvent(TTEvent.OnSpiderViewResumePause.ToString());
        _instance = null;
    }
    void Update() {
    }

    void UpdateInstanceLevelButtons(bool updateSelfHead) {
        // One scale per holder, largest first: holder 0 gets 1.1 and holder 4 gets 0.9, so at most
        // five holders can be indexed.
        float[] tScales = new float[]{1.1f,1.05f,1.0f,0.95f,0.9f};
        var curMaxLevel = GameManager.Instance.User.LpaStatus.CurMaxLevel+1;
        for (int i = 0, cnt = levelButtonsHolder.childCount; i < cnt; i++) {
            var holder = levelButtonsHolder.GetChild(i);
            var buttonGo = GameObject.Instantiate(instanceButtonPrefab);
            var button = buttonGo.GetComponent<InstanceLevelButton>();
            button.transform.SetParent(holder);

            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = new Vector3(tScales[i],tScales[i],1);

            // Reads _zoneLevelList, which Init fills, so Init must run before Start.
            button.Init(_zoneLevelList[i],i+1);

            // set level cell state
            var level = button.Level;
            // Example: CurMaxLevel 2 makes curMaxLevel 3, so levels 1 and 2 are Passed, level 3 is
            // Touched, and levels 4 and 5 are Untouched.
            InstanceLevelButton.State state = InstanceLevelButton.State.None;
            if(level < curMaxLevel) {
                state = InstanceLevelButton.State.Passed;
            } else if(level == curMaxLevel) {
                state = InstanceLevelButton.State.Touched;
            } else {
                state = InstanceLevelButton.State.Untouched;
            }
            button.SetState(state);
        }
    }

    public override void Init(int zone, string name) {
        _zone = new ZoneIdentifier(zone, name);

        // Start values passed by reference to FindMinMaxBgPosY, whose results then feed
        // FindOutContentSize and the log line.
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        FindMinMaxBgPosY(ref minY, ref maxY);
        FindOutContentSize(minY, maxY);
        Debug.Log("MinY:"+minY+" MaxY:"+maxY);

        _zoneLevelList = Singleton<InstanceZoneActivityHelper>.Instance.CurrentLevelList;
        for (int i = 0, cnt = levelButtonsHolder.childCount; i < cnt; i++) {
            var holder = levelButtonsHolder.GetChild(i);
            // Holders are keyed from 1, so child i belongs to level i+1.
            _levelButtons.Add(i+1, holder);
        }
        _minLevel = 1;
        _maxLevel = _zoneLevelList.Count;

        // A count mismatch is only logged and Init still finishes, but UpdateInstanceLevelButtons
        // still indexes _zoneLevelList once per holder.
        if(levelButtonsHolder.childCount != _zoneLevelList.Count) {
            Debug.LogError("Levels dont match In InstanceZone");
        }
    }

    public override void ShowUnlockAnim(int lv) {
        ShowHead(lv,true);
        SoundManager.Instance.UnlockLevel();
    }

    void ShowHead(int lv, bool move) {
        ShowHeadImage();
        var mapCtrl = MapController.current;
        // If the head is still moving from an earlier call, it is left where it is, though the
        // head picture has already been refreshed.
        if(Singleton<MTActionManager>.Instance.NumberOfRunningActionsInTarget(instanceZoneSelfHead) > 0) {
            return;
        }

        instanceZoneSelfHead.SetActive(false);
        // The head is hidden first and shown again only when CheckInZone(lv) returns 0.
        if(CheckInZone(lv) != 0) {
            return;
        }
        instanceZoneSelfHead.transform.position = GetPosition(lv) + Vector3.down*0.5f;
        instanceZoneSelfHead.SetActive(true);
        // The final spot is read after placing the head on lv. The head then jumps to the previous
        // level's spot and moves back over 1.3 seconds.
        if(move) {
            float moveTime = 1.3f;
            var targetPos = instanceZoneSelfHead.transform.localPosition;
            instanceZoneSelfHead.transform.position = GetPosition(lv-1) + Vector3.down*0.5f;
            instanceZoneSelfHead.RunAction(new MTMoveTo(moveTime, targetPos, false));
        }
    }

    void ShowHeadImage() {
        instanceZoneSelfHead.transform.Find("headImage").GetComponent<Image>().sprite = GameManager.Instance.User.GetHeadPicture(GameManager.Instance.User.uid);
    }

    void ShowWinnerImage() {
        var tHeadTransform = transform.Find("winnerHead").Find("head");

        // Uses the last entry of PlayerHeadId; an empty list makes the index -1, which throws.
        var tHeadId = GameManager.Instance.User.LpaStatus.PlayerHeadId[GameManager.Instance.User.LpaStatus.PlayerHeadId.Count-1];
        tHeadTransform.GetComponent<Image>().sprite = GameManager.Instance.User.GetHeadPicture(tHeadId);
    }

    public override void OnZoneEnter () {
        var gm = GameManager.Instance;
        // Converts the current level number into the helper's logic level, which CheckProgress
        // compares with MaxLevel.
        var zone = Singleton<InstanceZoneActivityHelper>.Instance.GetLogicLevel(gm.currLevel);
        CheckProgress(gm.User.LpaStatus.CurMaxLevel, zone, gm.lastLevelResult);
    }

    void CheckProgress(int curZoneMaxLevel, int lastLogicLevl, LevelResult result) {
        var gm = GameManager.Instance;
        var remainTime = Singleton<InstanceZoneActivityHelper>.Instance.GetRemainingTime();

        if(result == LevelResult.Win) {
            List<SystemAwardItem> awards;
            // Only a win on a level with an entry in the rewards table plays the gift box
            // animation; a failure queues the try-again popup instead.
            if(Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.rewards.TryGetValue(gm.currLevel, out awards)){
                StartCoroutine(ShowGiftBoxHideAnim());
            }
            if(lastLogicLevl == MaxLevel) {
                var activtiyInfo = Singleton<InstanceZoneActivityHelper>.Instance;
                if(activtiyInfo.CurrentConf.diamondsPerMinute >0){
                }
            }
        } else if(result == LevelResult.Failed) {
            AddAutoShowBox(PopupPanelType.InstanceTryAgainBox);
        }
    }

    /// <summary>
    /// Sets the flag before its first yield, hides the box's tip and bubble, and plays its one-shot
    /// animation together with the winner effect. It queues the pass reward popup only after three
    /// seconds, so that popup appears on the first AutoShowBoxUpdate call after the delay.
    /// </summary>
    IEnumerator ShowGiftBoxHideAnim() {
        _isPlayingPassLevelsEffect = true;

        _rewardBoxView.gameObject.SetActive(true);
        _rewardBoxView.SetTipEnable(false);
        _rewardBoxView.SetBubbleEnable(false);
        _rewardBoxView.PlayAnim("caisebaoxiang5", false);

        PlayWinnerEffect();
        yield return new WaitForSeconds(3.0f);

        AddAutoShowBox(PopupPanelType.InstancePassRewardBox);
    }

    void PlayWinnerEffect() {
        _winnerEffect.gameObject.SetActive(true);
        // Reinitializing and updating by zero rebuilds and poses the skeleton before the one-shot
        // animation is set on track 0.
        _winnerEffect.Initialize(true);
        _winnerEffect.Update(0);
        _winnerEffect.AnimationState.SetAnimation(0, "baozuo_guang1", false);
    }

    void AddAutoShowBox(PopupPanelType type) {
        _autoShowBoxes.Add(type);
    }

    /// <summary>
    /// Returns 0 after showing the oldest queued popup. With an empty queue it consumes
    /// AutoShowLevel and returns it once, and it returns -1 when there is nothing to show. Example:
    /// with TryAgain queued and AutoShowLevel 7, successive calls return 0, then 7, then -1.
    /// </summary>
    public override int AutoShowBoxUpdate() {
        if(_autoShowBoxes.Count > 0) {
            var type = _autoShowBoxes[0];
            ShowPanel(type);
            _autoShowBoxes.RemoveAt(0);
            return 0;
        } else {
            if(Singleton<InstanceZoneActivityHelper>.Instance.AutoShowLevel > 0) {
                var level = Singleton<InstanceZoneActivityHelper>.Instance.AutoShowLevel;
                Singleton<InstanceZoneActivityHelper>.Instance.AutoShowLevel = 0;
                return level;
            } 
        }
        return -1;
    }

    void ShowPanel(PopupPanelType type) {
        // Types other than the two instance boxes are removed from the queue without showing
        // anything.
        switch(type) {
            case PopupPanelType.InstancePassRewardBox:
                PopupPanelManager.Current.ShowInstancePassRewardBox();
                break;
            case PopupPanelType.InstanceTryAgainBox:
                PopupPanelManager.Current.ShowInstanceTryAgainBox();
                break;
        }
    }
}
