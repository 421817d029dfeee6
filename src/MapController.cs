/*
 * Runs the level map scene. It keeps pooled level buttons and friend heads, loads one zone prefab
 * at a time into a scroll view, moves the view to a target level, and about every half second
 * picks one popup or level start box to show next. Awake builds the pools, registers the tutorial
 * targets and event handlers, then calls InitZone. The zone later calls back into ZoneInitFinish
 * or InstanceZoneInitFinish, which set InitFinished. IsOperable requires that flag before Update
 * handles escape or runs the auto-show checks. The fields _autoShowLevel, _unlockAnim and
 * _autoShowBox carry state from zone entry into those later checks, and the activity panels (week
 * race, monopoly, circus, Halloween, Christmas) are created into the HUD on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

/// <summary>
/// Awake publishes the live instance through the static current and OnDestroy clears it. Other code
/// reaches the map through MapController.current and gets null once the scene object is destroyed.
/// </summary>
public class MapController : MonoBehaviour {
    public Transform mapHeadItemHolder;
    public Transform levelButtonHolder;
    public RectTransform levelTextHolder;
    public Transform animHolder;
    public ZoneNaviButton preZoneButton;
    public ZoneNaviButton nextZoneButton;
    public GameObject selfHead;
    public EventTriggerListener balloonClickArea;
    public FireBallonFlyView balloonFlyView;
    /// <summary>
    /// Long-press state for the balloon area. OnStartClickBalloon sets it, OnReleaseClickBalloon
    /// clears it, and UpdateBalloonClick adds frame time to _clickBalloonTime while it is set.
    /// </summary>
    bool _startBalloomClick;
    float _clickBalloonTime;

    public MapHeadItem mapHeadItemPerfab;
    public ScrollRectWrapper scrollRect;
    ScrollHelper _scrollHelper;

    public Transform leftIcons;
    public Transform sideBars;
    public Transform userBars;
    public GameObject instanceZoneHUD;
    public Transform freeGiftEntry;
    FreeGfitFlyView freeGiftFlyView;

    private int _curZoneId = 1;
    MapZone _currZone;
    /// <summary>
    /// The zone shown in the scroll view. SetCurrZone replaces it, and it stays null until InitZone
    /// has loaded a zone.
    /// </summary>
    public MapZone currZone {
        get { return _currZone; }
    }

    static MapController _current;
    public static MapController current {
        get {
            return _current;
        }
    }

    GameObject _currentAnim;
    /// <summary>
    /// On first read the animation object is created through AssetUtility, parented under
    /// animHolder, scaled to 100 on each axis and started as the looping clip "animation". Later
    /// reads return that same object.
    /// </summary>
    public GameObject CurrentAnim {
        get {
            if(_currentAnim == null) {
                _currentAnim = AssetUtility.CreateCurrLevelAnim();
                _currentAnim.transform.SetParent(animHolder, false);
                _currentAnim.transform.localScale = new Vector3(100, 100, 100);
                PlayAnim(_currentAnim, "animation", true);
            }
            return _currentAnim;
        }
    }

    /// <summary>
    /// _unlockAnim is true while an unlock animation and its wait are running, and it blocks
    /// CheckAutoShowLevel and CheckAutoShowInstanceLevel. _autoShowLevel is the level whose start
    /// box opens on its own; 0 or less means none, and StopAutoShowLevel resets it to 0.
    /// _autoShowBox holds codes 0 to 3 from InitAutoShowBox, one per queued popup, and AutoShowBox
    /// removes each code as it shows that popup.
    /// </summary>
    bool _unlockAnim;
    int _autoShowLevel;
    HashSet<int> _autoShowBox = new HashSet<int>();

    /// <summary>
    /// Template for level labels. Awake takes the first child of levelTextHolder, which is also the
    /// label of the first level button.
    /// </summary>
    GameObject _levelTextPerfab;

    /// <summary>
    /// Pool of level buttons. Element 0 is the button already in the scene, and CreateLevelButton
    /// clones it for every later button.
    /// </summary>
    List<LevelButton> _levelButtons = new List<LevelButton>();
    List<MapHeadItem> _friendMapHeadItems = new List<MapHeadItem>();
    public List<MapHeadItem> FriendMapHeadItems {
        get {
            return _friendMapHeadItems;
        }
    }

    /// <summary>
    /// The first head reuses the inspector reference itself, so the object assigned as
    /// mapHeadItemPerfab becomes pool item 0. Only the later items are clones of it.
    /// </summary>
    void CreateFriendMapHead() {
        MapHeadItem newItem = mapHeadItemPerfab;
        if(_friendMapHeadItems.Count > 0) {
            newItem = GameObject.Instantiate<MapHeadItem>(mapHeadItemPerfab);
        }
        newItem.transform.SetParent(mapHeadItemHolder, false);
        _friendMapHeadItems.Add(newItem);
    }

    /// <summary>
    /// Each level button owns a separate label under levelTextHolder. Buttons and labels therefore
    /// live in two holders and are linked only through lvText.
    /// </summary>
    void CreateLevelTextToButton(LevelButton lb) {
        GameObject go = GameObject.Instantiate<GameObject>(_levelTextPerfab);
        go.transform.SetParent(levelTextHolder, false);
        lb.lvText = go.GetComponent<Text>();
    }

    void CreateLevelButton() {
        var lb = GameObject.Instantiate<LevelButton>(_levelButtons[0]);
        lb.transform.SetParent(levelButtonHolder, false);
        CreateLevelTextToButton(lb);
        _levelButtons.Add(lb);
    }

    /// <summary>
    /// Besides toggling the button, the method gives whichever pooled button shows level 1 to the
    /// map tutorial under the key lv1btn, each time that button is toggled. The tutorial can then
    /// point at the right object even after buttons are reused.
    /// </summary>
    void SetLevelButtonActive(LevelButton lb, bool active) {
        lb.gameObject.SetActive(active);
        if(lb.Level == 1) {
            TutorObj tobj = QuabeRex.Singleton<TutorManager>.Instance.GetTutorObj(TUTOR_MAP);
            if(tobj != null) {
                tobj.AddObject("lv1btn", lb.gameObject);
            }
        }
    }

    void SetLevelButtonTextActive(LevelButton lb, bool active) {
        lb.lvText.gameObject.SetActive(active);
    }

    /// <summary>
    /// Makes the levels in showLevelIds visible, reusing pooled buttons. The caller's set is
    /// changed: levels that already have a button are removed from it, and the levels left over are
    /// written into freed buttons. Example: buttons show 5, 6 and 7 and the set is {6, 7, 8}.
    /// Buttons 6 and 7 stay on, button 5 is hidden and freed, and level 8 is written into that
    /// freed button.
    /// </summary>
    public void UpdateLevelButton(HashSet<int> showLevelIds, bool updateSelfHead) {
        // The pool grows first so there are at least as many buttons as requested levels. As long
        // as no two buttons hold the same level, this leaves enough freed buttons for every level
        // still in the set in the second loop.
        while(showLevelIds.Count > _levelButtons.Count) {
            CreateLevelButton();
        }

        List<LevelButton> freeLbs = new List<LevelButton>();
        //update
        for(int i = 0; i < _levelButtons.Count; ++i) {
            var lb = _levelButtons[i];
            // A button that already shows a wanted level keeps its level, and its label visibility
            // is left as it was.
            if(showLevelIds.Contains(lb.Level)) {
                SetLevelButtonActive(lb, true);
                showLevelIds.Remove(lb.Level);

                if(updateSelfHead) {
                    lb.Level = lb.Level;
                }
            } else {
                freeLbs.Add(lb);
                SetLevelButtonActive(lb, false);
            }

        }
        //create
        int j = 0;
        // The levels remaining in the set have no button yet. Each one takes the next freed button
        // in list order.
        foreach(int level in showLevelIds) {
            LevelButton lb = freeLbs[j++] as LevelButton;
            lb.Level = level;
            SetLevelButtonActive(lb, true);
            // A label is shown only for levels up to one past the highest cleared level. With
            // CurrMaxLevel 20, level 21 gets a label and level 22 does not.
            SetLevelButtonTextActive(lb,(lb.Level <= QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1));
        }
    }

    /// <summary>
    /// position is the scroll view's normalized position. The zone refresh is skipped while y is
    /// outside 0 to 1, which happens when the content is pulled past either end.
    /// </summary>
    void OnScrolling(Vector2 position) {
        if(_currZone != null && !(position.y < 0f) && !(position.y > 1f)) {
            _currZone.SetUpdateLevelButtonsStatus(1);
        }
    }

    /// <summary>
    /// ZoneInitFinish or InstanceZoneInitFinish sets this to true once the first zone has
    /// positioned itself. IsOperable returns false until then, so escape handling, auto popups and
    /// level starts wait for it.
    /// </summary>
    public bool InitFinished {
        get;
        protected set;
    }

    const string TUTOR_MAP = "map";
    /// <summary>
    /// Update adds frame time here and runs the auto-show checks each time the total passes 0.5
    /// seconds.
    /// </summary>
    float _optPassTime;

    /// <summary>
    /// Setup order matters. _current is set first so other objects can reach the map, and the pools
    /// exist before any zone shows level buttons. InitZone runs only after _scrollHelper is
    /// created, because SetCurrZone hands the zone to that helper.
    /// </summary>
    void Awake() {
        _current = this;
        InitFinished = false;
        PopupPanelManager.Current.Reset();

        // Sixty friend heads are prepared up front, and the first call turns the inspector object
        // into head 0.
        for(int i = 0; i < 60; i++) {
            CreateFriendMapHead();
        }

        // The scene's first label and first button serve both as pool item 0 and as clone
        // templates. The button pool is filled to 16 before any zone asks for buttons.
        _levelTextPerfab = levelTextHolder.GetChild(0).gameObject;
        LevelButton clb = levelButtonHolder.GetChild(0).GetComponent<LevelButton>();
        clb.lvText = _levelTextPerfab.GetComponent<Text>();
        _levelButtons.Add(clb);
        while(_levelButtons.Count < 16) {
            CreateLevelButton();
        }

        // The tutorial object for the map gets the player's head now. SetLevelButtonActive adds
        // the level 1 button to it later.
        TutorObj tobj = new TutorObj(TUTOR_MAP);
        tobj.AddObject("head", selfHead);
        QuabeRex.Singleton<TutorManager>.Instance.Register(TUTOR_MAP, tobj);
        TutorManager.CurrentSceneTutor = TutorScene.Map;
        QuabeRex.Singleton<TutorManager>.Instance.InTutor = false;

        
        // The Content child of the scroll view is the holder that ScrollHelper moves when jumping
        // to a level.
        scrollRect.onValueChanged.AddListener(OnScrolling);
        RectTransform content = (scrollRect.transform.Find("Content") as RectTransform);
        _scrollHelper = new ScrollHelper(scrollRect, content);

        InitZone();

        // OnDestroy unregisters each handler registered here, using the same event name and type,
        // so a destroyed map stops receiving these events.
        EventManager.RegisterEvent(TTEvent.OnLevelUICreated.ToString(), OnLevelUICreated);
        EventManager.RegisterEvent<bool>(TTEvent.OnSyncUserData.ToString(), OnSyncUserData);
        
        // The free gift entry starts hidden. SwitchZoneDisplay also hides it and resets its fly
        // view on every zone change.
        freeGiftFlyView = freeGiftEntry.GetComponent<FreeGfitFlyView>();
        freeGiftEntry.gameObject.SetActive(false);

        // Pointer down starts the long-press timer and pointer up cancels it. UpdateBalloonClick
        // decides whether the press lasted long enough.
        balloonClickArea.onDown = OnStartClickBalloon;
        balloonClickArea.onUp = OnReleaseClickBalloon;

        // Called once directly, so the balloon shows the current skin before any skin-change event
        // arrives.
        ChangeBalloonSkin();
        EventManager.RegisterEvent(TTEvent.OnBalloonSkinChange.ToString(), ChangeBalloonSkin);

        // tasty circus
        EventManager.RegisterEvent(TTEvent.OnTastyCircusEnd.ToString(), OnTastyCircusEnd);

        // halloween
        EventManager.RegisterEvent(TTEvent.OnHalloweenEnd.ToString(), OnHalloweenEnd);

        // tasty circus
        EventManager.RegisterEvent<TastyCircusLevelGroupConfigItem>(TTEvent.OnTastyCircusNewGroup.ToString(), OnTastyCircusNewGroup);

        // halloween
        EventManager.RegisterEvent<HalloweenLevelGroupConfigItem>(TTEvent.OnHalloweenNewGroup.ToString(), OnHalloweenNewGroup);
    }

    void OnDestroy() {
        _current = null;

        EventManager.UnregisterEvent(TTEvent.OnLevelUICreated.ToString(), OnLevelUICreated);
        EventManager.UnregisterEvent<bool>(TTEvent.OnSyncUserData.ToString(), OnSyncUserData);
        EventManager.UnregisterEvent(TTEvent.OnBalloonSkinChange.ToString(), ChangeBalloonSkin);

        // tasty circus
        EventManager.UnregisterEvent(TTEvent.OnTastyCircusEnd.ToString(), OnTastyCircusEnd);

        // halloween
        EventManager.UnregisterEvent(TTEvent.OnHalloweenEnd.ToString(), OnHalloweenEnd);
        EventManager.UnregisterEvent<TastyCircusLevelGroupConfigItem>(TTEvent.OnTastyCircusNewGroup.ToString(), OnTastyCircusNewGroup);
        EventManager.UnregisterEvent<HalloweenLevelGroupConfigItem>(TTEvent.OnHalloweenNewGroup.ToString(), OnHalloweenNewGroup);
    }

    /// <summary>
    /// Runs when a level's UI has been created after playing a level, and applies the result
    /// according to levelPlaySource. For week race and monopoly it reopens their panels. For
    /// circus, Halloween and Christmas it advances activity progress or shows failure popups.
    /// levelPlaySource is set back to Normal at the end, so these branches act once for each level
    /// played.
    /// </summary>
    private void OnLevelUICreated() {
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks && InstanceWeekRaceActivityHelper.Instance.IsActive) {
            SetWeekRaceUIActive(true, TrackEnterWeekRaceUIType.LeaveWeekRaceLevel);
            Tracker.Instance.TrackPanelOpen(PopupPanelType.WeekRaceUI.ToString(), TrackEnterWeekRaceUIType.LeaveWeekRaceLevel.ToString());
        }

        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Monopoly && GameManager.Instance.User.monopolyModel.IsOpen()) {
            SetMonopolyUIActive(true);
        }

        // After a circus win, if the finished level is the last one of its group, a new group
        // starts and the pass award is offered; otherwise the next level light turns on. Example:
        // a group of 5 levels with CurrentLevelIndex 4 gives 4 >= 4, so the group is complete.
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Circus) {
            if(GameManager.Instance.lastLevelResult == LevelResult.Win) {
                TastyCircusLevelGroupConfigItem lastConfigItem = User.TastyCircus.GetCurrentLevelGroupConfigItem();
                if(lastConfigItem != null) {
                    if(GameManager.Instance.User.TastyCircus.CurrentLevelIndex >= (lastConfigItem.levels.Count - 1)) {
                        GameManager.Instance.User.TastyCircus.NewGroup();
                        CheckTastyCircusPassAward();
                    } else {
                        SetTastyCircusUIActive(true, false);
                        TastyCircusController.Instance.OnLevelLightOn();
                    }
                } else {
                    Debug.LogError("TastyCircusLevelGroupConfigItem == null");
                }
                if(User.actResult == ActivityResult.CircusSucc) {
                    User.actResult = ActivityResult.None;
                }
            } else {
                SetTastyCircusUIActive(true, false);
                // The index is read now, so the callback shows the fail box for the level index as
                // it was before the light-off animation ran.
                var failedLevelIndex = User.TastyCircus.CurrentLevelIndex;
                TastyCircusController.Instance.OnLevelLightOff(() => {
                    LevelLog log = GameManager.Instance.lastLevelLog;
                    // The fail box appears only when the last level log says Failed. A loss
                    // without such a log plays the light-off animation only.
                    if(log != null && log.result == LevelLogResult.Failed) {
                        PopupPanelManager.Current.ShowCircusLevelFailBox(failedLevelIndex);
                    }
                });
            }
        }

        // CircusSucc can still be set here only if the circus win branch above did not clear it.
        // The manager is then told to supply level progress and the result is cleared, whatever
        // the launch source was.
        if(User.actResult == ActivityResult.CircusSucc) {
            QuabeRex.Singleton<TastyCircusManager>.Instance.shouldSupplyLevelProgress = true;
            User.actResult = ActivityResult.None;
        }

        // isCheckingPassAwardBox is raised before the panel opens. While it is true and the
        // Halloween panel is active, AutoShowBox reports a box as shown, which keeps every other
        // box back. OnHalloweenNewGroup clears it when the panel is not active.
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Halloween) {
            QuabeRex.Singleton<HalloweenManager>.Instance.isCheckingPassAwardBox = true;

            SetHalloweenUIActive(true, true);
            if(GameManager.Instance.lastLevelResult == LevelResult.Win) {
                if(User.actResult == ActivityResult.HalloweenSucc) {
                    User.actResult = ActivityResult.None;
                }
                HalloweenController.Instance.OnLevelLightOn();
            } else {
                var failedLevelIndex = User.Halloween.CurrentLevelIndex;
                HalloweenController.Instance.OnLevelLightOff(false, () => {
                    LevelLog log = GameManager.Instance.lastLevelLog;
                    if(log != null && log.result == LevelLogResult.Failed) {
                        PopupPanelManager.Current.ShowHalloweenLevelFailBox(failedLevelIndex);
                    }
                });
            }
        }

        // Same as the circus case: a Halloween success that the branch above did not consume turns
        // into a progress supply request, and the result is cleared.
        if(User.actResult == ActivityResult.HalloweenSucc) {
            QuabeRex.Singleton<HalloweenManager>.Instance.shouldSupplyLevelProgress = true;
            User.actResult = ActivityResult.None;
        }

        // After a Christmas win the model starts a new level before the level's diamonds are
        // collected into the panel.
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Christmas) {
            SetChristmasUIActive(true);
            if(GameManager.Instance.lastLevelResult == LevelResult.Win) {
                if(User.actResult == ActivityResult.ChristmasSucc) {
                    User.actResult = ActivityResult.None;
                }
                User.GetDataModel<ChristmasDataModel>().NewLevel();
                ChristmasController.Instance.CollectLevelDiamonds();
            } else {
                // After a failed run, the loop walks fail counts downward from FailTimes to just
                // above LastFailRewardTime. It shows the fail box for the first count that has an
                // entry in ChristmasLevelLoseGetConfig, so only the highest configured count is
                // offered. Example: FailTimes 5, LastFailRewardTime 2, entries for 3 and 5: count
                // 5 is found first and shown, and 3 is never reached.
                int nowFailCount = User.GetDataModel<ChristmasDataModel>().FailTimes;
                LevelLog log = GameManager.Instance.lastLevelLog;
                if(log != null && log.result == LevelLogResult.Failed) {
                    for(int lastFailRewardTime = User.GetDataModel<ChristmasDataModel>().LastFailRewardTime, i = nowFailCount; i > lastFailRewardTime; i--) {
                        if(ChristmasLevelLoseGetConfig.Instance.items.ContainsKey(i)) {
                            PopupPanelManager.Current.ShowChristmasLevelFailBox(i);
                            break;
                        }
                    }
                }
            }
        }

        if(User.actResult == ActivityResult.ChristmasSucc) {
            // 活动结束重置活动数据
            User.GetDataModel<ChristmasDataModel>().NewLevel();
            User.actResult = ActivityResult.None;
        }

        // No More use PlaySource
        GameManager.Instance.levelPlaySource = LevelLaunchSource.Normal;
    }

    /// <summary>
    /// Stores the finished group and the pending flag on the user model. When the Halloween panel
    /// is active, the pass award box is shown at once at the position of guancaiTrans, and closing
    /// it calls OnLevelPass(1f). Otherwise the pass-award check is released so AutoShowBox can show
    /// other boxes again.
    /// </summary>
    private void OnHalloweenNewGroup(HalloweenLevelGroupConfigItem lastItem) {
        GameManager.Instance.User.Halloween.NeedPopupPassAwardBox = true;
        GameManager.Instance.User.Halloween.lastLevelGroupConfigItem = lastItem;
        if(HalloweenController.Instance != null && HalloweenController.Instance.gameObject.activeSelf) {
            HalloweenPassAwardInfo info = new HalloweenPassAwardInfo(lastItem.rewards, lastItem.levelGroupId, HalloweenController.Instance.guancaiTrans.position, () => {
                HalloweenController.Instance.OnLevelPass(1f);
            });
            PopupPanelManager.Current.ShowHalloweenPassAwardBox(info);
        } else {
            QuabeRex.Singleton<HalloweenManager>.Instance.isCheckingPassAwardBox = false;
        }
    }

    private void OnTastyCircusNewGroup(TastyCircusLevelGroupConfigItem lastItem) {
    }

    private void OnSyncUserData(bool sync) {
        if(sync) {
            int maxlevel = Mathf.Min(GameManager.Instance.User.CurrMaxLevel + 1, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);

            int maxLevelZoneId = FindZoneIdByLevel(maxlevel);
            if(maxLevelZoneId != GameManager.Instance.lastZone.id) {
            }
        }
    }

    /// <summary>
    /// Runs after Awake, so the zone chosen in InitZone already exists. It counts map entries, and
    /// on the first entry of a session it reports a login: type 0 with the user id when logged in
    /// through Facebook, otherwise type 1 with the id "0". Both calls pass the device id.
    /// </summary>
    void Start() {
        LoadingTips.Instance.Hide();

        GameManager g = QuabeRex.Singleton<GameManager>.Instance;
        g.intoMapCount++;
        Tracker.Instance.TrackEnterMap(g.intoMapCount == 1);

        if(g.intoMapCount == 1) {
            if(FacebookHelper.Instance.IsLoggedIn)
                QuabeRex.Singleton<GameManager>.Instance.HolaverseHelper.LoginSuccess(0, QuabeRex.Singleton<GameManager>.Instance.User.uid,
                    QuabeRex.Singleton<GameManager>.Instance.User.devId);
            else
                QuabeRex.Singleton<GameManager>.Instance.HolaverseHelper.LoginSuccess(1, "0",
                    QuabeRex.Singleton<GameManager>.Instance.User.devId);
        }
        SoundManager.Instance.PlayMapBGM();

        // Popups from InitAutoShowBox are queued only for normal zones. Instance zones use the
        // zone's own auto box logic through AutoShowBoxInInstanceZone.
        _currZone.OnZoneEnter();
        if(!_currZone.IsInstanceZone) {
            InitAutoShowBox();
        }

        // 从周赛关出地图
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks && InstanceWeekRaceActivityHelper.Instance.IsActive) {
            GameManager.Instance.levelPlaySource = LevelLaunchSource.Normal;
            SetWeekRaceUIActive(true, TrackEnterWeekRaceUIType.LeaveWeekRaceLevel);
            Tracker.Instance.TrackPanelOpen(PopupPanelType.WeekRaceUI.ToString(), TrackEnterWeekRaceUIType.LeaveWeekRaceLevel.ToString());
        }

        // 从大富翁出地图
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Monopoly && GameManager.Instance.User.monopolyModel.IsOpen()) {
            GameManager.Instance.levelPlaySource = LevelLaunchSource.Normal;
            SetMonopolyUIActive(true);
        }

        // The user data sync and the function info request go out on every map entry. The friends
        // and inbox requests go out only when logged in.
        var handler = GameServerHelper.Instance;
        handler.SyncCurrUserData();
        handler.GetFunctionInfo();
        if(FacebookHelper.Instance.IsLoggedIn) {
            handler.UpdateCurrUserFriendsInfo();
            handler.GetCurrUserInboxMessages();
        }

        // The retry counter is reset before the week race status is requested again for this map
        // entry.
        InstanceWeekRaceActivityHelper.Instance.retryTime = 0;
        // 获取周赛状态
        InstanceWeekRaceActivityHelper.Instance.GetWeekRaceActivityInfo();

        // OnEnterMap listeners receive two values: whether the last level was won, and whether the
        // tutorial check found an active guide at the current max level.
        bool guideActive = QuabeRex.Singleton<TutorManager>.Instance.CheckActive(
            0, 0.01f, GameManager.Instance.User.CurrMaxLevel);
        

        EventManager.ExecuteEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), g.lastLevelResult == LevelResult.Win, guideActive );


        // 周赛排名奖励
        var weekRaceModel = QuabeRex.Singleton<GameManager>.Instance.User.WeekRaceData;
        // A positive lastEndRank stands for a finished week race ranking. A reward mail is added
        // only if the week race asset bundle is present. The rank is read again and its awards are
        // looked up when the mail is opened, not now.
        if(weekRaceModel.lastEndRank > 0) {
            if(!QuabeRex.Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, FunctionType.WeekRace.ToString().ToLower() + ".ab")) {
                UIAwardEmailEntry.current.AddAwardMail(AwardMailType.Weekrace.ToString(),
                    () => {
                        int showRank = weekRaceModel.lastEndRank;
                        List<SystemAwardItem> awards = WeekRaceConfig.Instance.GetAwardBySettlementRewardItems(showRank);
                        PopupPanelManager.Current.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Claim, awards, TrackSourceType.WeekRaceEndReward, showRank, false));
                    });
            }
        }
        UpdateAppUtils.CheckUpdataApp();
        HalloweenSpiderViewShow();
    }

    /// <summary>
    /// Loads zone prefabs Map/Zone1, Map/Zone2 and so on in order, and returns the first zone whose
    /// top level is at least the clamped level. It returns 0 when a prefab is missing before a
    /// match. Example: Zone1's first child is named 20 and Zone2's is named 45; level 30 fails on
    /// zone 1 (30 &gt; 20) and returns 2.
    /// </summary>
    int FindZoneIdByLevel(int level) {
        level = Mathf.Clamp(level, 0, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);
        int id = 1;
        GameObject zone = null;
        for(; ; ) {
            zone = ResourceUtils.Load<GameObject>("Map/Zone" + id);
            if(zone == null) {
                return 0;
            }

            Transform levelTF = zone.transform.GetChild(0); 
            // int.Parse throws when a zone's first child name is not a whole number, so every zone
            // prefab must keep a numeric first child.
            int zoneLevelMax = int.Parse(levelTF.name); //Get Zone Level Max : First Sub Transform's Name is Zone's Max Level
            if(level <= zoneLevelMax) {
                return id;
            }
            id++;
        }
    }

    /// <summary>
    /// The asset path joins the optional secondary name and the id, so zone 3 with no secondary
    /// name is Map/Zone3. Secondary zones and zone 1 are loaded directly. Zones 2 to maxZone that
    /// are not present open the download panel and return null. Any other id returns null without
    /// loading anything.
    /// </summary>
    GameObject LoadZone(int zoneId, string secondaryName = "", DownloadMapType downloadType = DownloadMapType.Other) {
        string assetPath = "Map/Zone" + secondaryName + zoneId;
        GameObject zone = null;

        if(!string.IsNullOrEmpty(secondaryName)) {
            zone = ResourceUtils.Load<GameObject>(assetPath);
        } else if(zoneId == 1) {
            zone = ResourceUtils.Load<GameObject>(assetPath);
        } else if(zoneId > 1 && zoneId <= QuabeRex.Singleton<GameConfig>.Instance.maxZone) {
            zone = ResourceUtils.Load<GameObject>(assetPath);
            if(zone == null){
                // targetZone records which zone the download is for before the download panel
                // opens.
                UIDownloadingEntry.targetZone =  zoneId;
                PopupPanelManager.Current.ShowDownloadPanel(new DownloadBoxInfo(DownloadBoxType.Begin, downloadType , assetPath)); 
            }
        }

        return zone;
    }

    /// <summary>
    /// If the requested zone cannot be loaded, the normal zone recorded in lastZone is tried
    /// instead. Only when both fail is null returned. The loaded prefab is instantiated, activated
    /// and initialised with the id that was finally used.
    /// </summary>
    MapZone GetZone(int zoneId, string secondaryName = "", DownloadMapType downloadType = DownloadMapType.Other) {
        GameObject zonego = LoadZone(zoneId, secondaryName, downloadType);

        if(zonego == null) {
            zoneId = QuabeRex.Singleton<GameManager>.Instance.lastZone.id;
            zonego = LoadZone(zoneId, string.Empty ,downloadType); //加载普通关卡
        }

        if(zonego == null) {
            Debug.LogErrorFormat("The zone({0}) prefab is missing!!", secondaryName + zoneId);
            return null;
        }

        GameObject zonego_inst = GameObject.Instantiate(zonego) as GameObject;
        zonego_inst.SetActive(true); 

        MapZone zone = zonego_inst.GetComponent<MapZone>();
        zone.Init(zoneId, secondaryName);
        return zone;
    }

    /// <summary>
    /// Makes a zone current: it records the zone as lastZone, hands its object to the scroll
    /// helper, and sets the elastic bounds. Those bounds start at y 100 and are 200 shorter than
    /// the content. Example: a content height of 3000 gives a rect at y 100 with height 2800.
    /// </summary>
    void SetCurrZone(MapZone zone) {
        if(zone == null) {
            return;
        }

        _currZone = zone;
        QuabeRex.Singleton<GameManager>.Instance.lastZone = new ZoneIdentifier(_currZone.zoneIndex, _currZone.zoneName);

        _scrollHelper.SetContent(_currZone.gameObject, true);
        Rect r = _currZone.contentSize;
        r.x = 0;
        r.y = 100;
        r.height -= 200;
        _scrollHelper.elasticRect = r;
        // Moved to the first sibling position, so the zone is drawn beneath the other children of
        // its parent.
        _currZone.transform.SetAsFirstSibling();

        // Instance zones cannot be scrolled vertically. Normal zones can.
        if(_currZone.IsInstanceZone) {
            scrollRect.vertical = false;
        } else {
            scrollRect.vertical = true;
        }
    }

    /// <summary>
    /// Chooses the first zone in one of three ways. With currLevel -1 it opens the zone of the
    /// newest playable level. When lastZone is a normal zone, EnterNormalZone decides. Otherwise
    /// the instance zone recorded in lastZone is reopened. Each branch sets the callback the zone
    /// invokes when its own setup is done.
    /// </summary>
    void InitZone() {
        GameManager g = QuabeRex.Singleton<GameManager>.Instance;
        int level = 0;

        MapZone zone = null;
        if(g.currLevel == -1) {
            level = Mathf.Min(g.User.CurrMaxLevel + 1, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);
            int zoneId = FindZoneIdByLevel(level);
            zone = GetZone(zoneId);
            // The lambda captures the local level, so ZoneInitFinish scrolls to the value the
            // branch left in it, including the one EnterNormalZone wrote through ref.
            zone.InitCallback = () => {
                ZoneInitFinish(init: true, toLv: level);
            };
        } else if(!g.lastZone.isInstance) {
            zone = EnterNormalZone(ref level);
            zone.InitCallback = () => {
                ZoneInitFinish(init: true, toLv: level);
            };
        } else {
            zone = EnterInstanceZone();
            zone.InitCallback = () => {
                InstanceZoneInitFinish(true);
            };
        }

        SetCurrZone(zone);
    }

    /// <summary>
    /// Reopens the instance zone in lastZone. When a next level was requested, the current level is
    /// converted to its logic number, and the next logic level is queued only if it has a
    /// configured level. Example: the current level maps to logic 4; GetConfLevel(5) is positive,
    /// so _autoShowLevel becomes 5.
    /// </summary>
    MapZone EnterInstanceZone() {
        GameManager g = QuabeRex.Singleton<GameManager>.Instance;
        MapZone zone = GetZone(zoneId: g.lastZone.id, secondaryName: g.lastZone.name);

        _autoShowLevel = 0;
        if(g.readyGoNextLevel) {
            g.readyGoNextLevel = false;
            int logicLevel = QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.GetLogicLevel(g.currLevel);
            int nextLvl = logicLevel + 1;
            int confLevel = QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.GetConfLevel(nextLvl);
            if(confLevel > 0) {
                _autoShowLevel = nextLvl;
            }
        }
        return zone;
    }

    /// <summary>
    /// Reopens the last normal zone and sets level to the level to scroll to. If there is no valid
    /// zone id, or the level was launched from somewhere other than the normal map, it jumps to the
    /// newest playable level's zone and drops any pending next-level request.
    /// </summary>
    MapZone EnterNormalZone(ref int level) {
        GameManager g = QuabeRex.Singleton<GameManager>.Instance;
        MapZone zone = null;

        level = g.currLevel;
        int zoneId = g.lastZone.id;

        if(zoneId <= 0 || g.levelPlaySource != LevelLaunchSource.Normal) {
            level = Mathf.Min(QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);
            zoneId = FindZoneIdByLevel(level);
            zone = GetZone(zoneId);
            g.readyGoNextLevel = false;
        } else {
            zone = GetZone(zoneId);
        }

        // A pending next-level request queues the following level. If that level is past the
        // loaded zone's top, the zone is destroyed and the next zone is loaded in its place.
        // Example: currLevel 20 in a zone ending at 20 queues 21, loads zoneId + 1, and scrolls to
        // 21. At maxLevel nothing is queued.
        if(g.readyGoNextLevel) {
            g.readyGoNextLevel = false;
            if(level < QuabeRex.Singleton<GameConfig>.Instance.maxLevel) {
                _autoShowLevel = level + 1;
                if(_autoShowLevel > zone.MaxLevel) {
                    GameObject.Destroy(zone.gameObject);

                    zoneId++;
                    zone = GetZone(zoneId);
                    level = _autoShowLevel;
                    // An unlock is tracked only when the new zone starts above the player's
                    // cleared levels and lastLevelIsClosed is set.
                    if(zone.MinLevel > g.User.CurrMaxLevel && g.lastLevelIsClosed) {
                        Tracker.Instance.TrackUnlockZone(zoneId);
                    }
                }
            } else {
                _autoShowLevel = 0;
            }
        }
        return zone;
    }
    /// <summary>
    /// Returns to the zone of the newest playable level. Setting currLevel to -1 makes the next
    /// InitZone take that same path.
    /// </summary>
    public void SwitchToNormalZone() {
        _autoShowLevel = 0;
        int maxlevel = Mathf.Min(QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);
        int maxZoneId = FindZoneIdByLevel(maxlevel);
        SwitchZone(maxZoneId);

        QuabeRex.Singleton<GameManager>.Instance.currLevel = -1;
    }

    /// <summary>
    /// If the newest level's zone is already shown, the content jumps straight to CurrMaxLevel + 1
    /// without reloading. Otherwise the zone is switched.
    /// </summary>
    public void MoveToCurrentLevel() {
        int maxlevel = Mathf.Min(QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1, QuabeRex.Singleton<GameConfig>.Instance.maxLevel);
        int maxZoneId = FindZoneIdByLevel(maxlevel);
        if(_currZone != null && _currZone.Matches(maxZoneId)) {
            int level = QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1;
            Vector3 targetScrollPos = GetScrollTargetPos(level);
            _scrollHelper.contentHolder.position = targetScrollPos;
        } else {
            SwitchToNormalZone();
        }
    }

    public void SwitchToInstanceZone(int zoneId, string secondaryName) {
        _autoShowLevel = 0;
        SwitchZone(zoneId, secondaryName);
    }
    /// <summary>
    /// Does nothing when the requested zone is already shown. A loaded zone becomes current at
    /// once, but its scroll position and buttons are applied in the InitCallback, after the zone
    /// finishes its own setup.
    /// </summary>
    public void SwitchZone(int zoneId, string secondaryName = "", DownloadMapType downloadType = DownloadMapType.Other) {
        if(_currZone != null && _currZone.Matches(zoneId, secondaryName)) {
            return;
        }

        MapZone newZone = GetZone(zoneId, secondaryName, downloadType);
        if(newZone != null) {
            SetCurrZone(newZone);

            if(newZone.IsInstanceZone) {
                newZone.InitCallback = () => {
                    InstanceZoneInitFinish(init: true);
                };
            } else {
                newZone.InitCallback = () => {
                    int toLv = QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel + 1;

                    // The target is the next level to play, clamped into the zone's range.
                    // Example: CurrMaxLevel 50 in a zone covering 21 to 40 gives 51, which is
                    // clamped to 40.
                    if(toLv > newZone.MaxLevel) {
                        toLv = newZone.MaxLevel;
                    } else if(toLv < newZone.MinLevel) {
                        toLv = newZone.MinLevel;
                    }

                    ZoneInitFinish(init: true, toLv: toLv);
                };
            }

            // Frees assets that are no longer referenced after the switch.
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Scrolls to toLv, switches the HUD to normal-zone mode and refreshes the buttons. Only then
    /// does it set InitFinished and try the unlock animation, so auto popups cannot start before
    /// the view is in place.
    /// </summary>
    private void ZoneInitFinish(bool init, int toLv) {
        Vector3 toPos = GetScrollTargetPos(toLv);
        _scrollHelper.contentHolder.position = toPos;

        SwitchZoneDisplay();

        if(_currZone != null) {
            // The zone first recomputes its visible level set. UpdateLevelButton then uses
            // LevelBtns and removes from it the levels that already had buttons.
            _currZone.UpdateLevelButtons(true);
            UpdateLevelButton(_currZone.LevelBtns, true);
        }

        if(init)
        {
            InitFinished = true;
            ShowUnlockAnim();
        }
    }

    /// <summary>
    /// Instance zones are not positioned per level. The content holder goes back to its local
    /// origin before the HUD is switched.
    /// </summary>
    private void InstanceZoneInitFinish(bool init) {
        _scrollHelper.contentHolder.localPosition = Vector3.zero;
        SwitchZoneDisplay();

        if (init)
        {
            InitFinished = true;
            ShowUnlockAnimInstanceZone();
        }
    }

    /// <summary>
    /// Shows normal-map elements only outside instance zones and the instance HUD only inside them.
    /// On every switch it also hides and resets the free gift entry, then lets UIFreeGfitEntry set
    /// its own visibility.
    /// </summary>
    void SwitchZoneDisplay() {
        var isMapZone = !_currZone.IsInstanceZone;
        levelButtonHolder.gameObject.SetActive(isMapZone);
        levelTextHolder.gameObject.SetActive(isMapZone);
        leftIcons.gameObject.SetActive(isMapZone);
        sideBars.gameObject.SetActive(isMapZone);
        selfHead.gameObject.SetActive(isMapZone);
        balloonFlyView.SetClickAreaVisible(isMapZone);
        animHolder.gameObject.SetActive(isMapZone);
        mapHeadItemHolder.gameObject.SetActive(isMapZone);
        userBars.gameObject.SetActive(isMapZone);
        SettingsBar.Current.ShowDisplay(isMapZone);

        if(instanceZoneHUD != null) {
            instanceZoneHUD.SetActive(!isMapZone);
        }

        freeGiftEntry.gameObject.SetActive(false);
        freeGiftFlyView.ResetPos();
        freeGiftFlyView.ResetAnim();
        if(UIFreeGfitEntry.Current != null) {
            UIFreeGfitEntry.Current.SetVisiable();
        }
    }

    /// <summary>
    /// Ignored unless the map is operable with the side bar closed and no tutorial active. Opening
    /// a start box clears the pending auto level, so the same level does not pop up again.
    /// </summary>
    public void StartLevel(int level, bool hintIfNotHave = false) {
        if(!IsOperable(true, true)) {
            return;
        }
        StopAutoShowLevel();
        PopupPanelManager.Current.ShowStartBox(level, PopupPanelWayType.Normal, hintIfNotHave);
    }

    /// <summary>
    /// level is a logic level inside the instance zone. The start box receives the configured level
    /// that it maps to.
    /// </summary>
    public void StartInstanceLevel(int level) {
        if(!IsOperable(true, true)) {
            return;
        }
        int confLevel = QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.GetConfLevel(level);
        StopAutoShowLevel();
        PopupPanelManager.Current.ShowInstanceStartBox(confLevel, PopupPanelWayType.Normal);
    }

    /// <summary>
    /// Shifts the content holder's current position down by the level's y, then lets the scroll
    /// helper correct the result. Example: holder at y 0 and level at y 800 gives y -800 before the
    /// correction.
    /// </summary>
    Vector3 GetScrollTargetPos(int level) {
        Vector3 thisPos = _currZone.GetPosition(level);
        Transform zone_trans = _scrollHelper.contentHolder;
        Vector3 zone_pos = zone_trans.transform.position;
        zone_pos = new Vector3(zone_pos.x, zone_pos.y - thisPos.y, zone_pos.z);
        zone_pos = _scrollHelper.GetCorrectedContentPos(zone_pos);
        return zone_pos;
    }

    /// <summary>
    /// Acts only on a queued level that lies inside the current zone and does not exceed maxLevel.
    /// The unlock animation, a 1.5 second wait and a slow scroll happen only for a level above the
    /// cleared maximum after a closed level. In every case _unlockAnim stays true until the delay
    /// ends, which holds back the automatic start box.
    /// </summary>
    void ShowUnlockAnim() {
        if(_autoShowLevel <= 0) {
            return;
        }

        int level = _autoShowLevel;
        if(_currZone.CheckInZone(level) != 0 || level > QuabeRex.Singleton<GameConfig>.Instance.maxLevel) {
            return;
        }

        _unlockAnim = true;
        float toWaitTime = 0;
        if(level > QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel && QuabeRex.Singleton<GameManager>.Instance.lastLevelIsClosed) {
            _currZone.ShowUnlockAnim(level);
            toWaitTime = 1.5f;

            MoveToLevelSlowly(level);
        }

        MTActionExtension.RunActions(gameObject, new MTDelayTime(toWaitTime), new MTCallFunc(() => {
            _unlockAnim = false;
        }));
    }

    /// <summary>
    /// Like ShowUnlockAnim, but it skips the zone range and maxLevel checks and does not scroll.
    /// The animation plays whenever lastLevelIsClosed is set.
    /// </summary>
    void ShowUnlockAnimInstanceZone() {
        if (_autoShowLevel <= 0) {
            return;
        }

        int level = _autoShowLevel;
        _unlockAnim = true;
        float toWaitTime = 0;
        if (QuabeRex.Singleton<GameManager>.Instance.lastLevelIsClosed) {
            _currZone.ShowUnlockAnim(level);
            toWaitTime = 1.5f;
        }

        MTActionExtension.RunActions(gameObject, new MTDelayTime(toWaitTime), new MTCallFunc(() => {
            _unlockAnim = false;
        }));
    }

    /// <summary>
    /// Runs two 0.5 second moves through the scroll helper: first to the position the content
    /// already has, then to the level's position.
    /// </summary>
    void MoveToLevelSlowly(int level) {
        Vector3 oriPos = _scrollHelper.contentHolder.position;
        Vector3 toPos = GetScrollTargetPos(level);
        _scrollHelper.AutoScrollAction(true, new MTMoveTo(0.5f, oriPos, true), new MTMoveTo(0.5f, toPos, true));
    }

    /// <summary>
    /// The balloon press is timed on every frame. Escape handling and auto popups run only while
    /// the map is operable and no tutorial is active; the side bar state is not checked here.
    /// </summary>
    void Update() {
        UpdateBalloonClick();

        if(IsOperable(checkTutor: true, checkSideBar: false)) {
            bool handledEscape = false;
            // Escape is offered first to other escape handlers, then to the settings bar, then to
            // the side bar. With no box open, it then leaves the innermost open context: instance
            // zone, week race, monopoly, circus, Halloween or Christmas. If none is open, it
            // returns to the launcher scene.
            if(Input.GetKeyUp(KeyCode.Escape)) {
                if(!EscapeTraverse.CanEscape()) {
                    if(SettingsBar.Current.CanEscape()) {
                        handledEscape = true;
                    } else if(SideBar.instance.CanEscape()) {
                        handledEscape = true;
                    } else if(!UIBoxOverlay.HasBox()) {
                        if(_currZone != null && _currZone.IsInstanceZone) {
                            // Leaving an instance zone is refused while its pass-levels effect
                            // plays, but the key still counts as handled.
                            if(!InstanceMapZone.Instance.IsPlayingPassLevelsEffect) {
                                SwitchToNormalZone();
                            }
                        } else if(WeekRaceUIManager.isInWeekRaceUI) {
                            SetWeekRaceUIActive(false);
                        } else if(QuabeRex.Singleton<GameManager>.Instance.User.monopolyModel.isInMonopolyUI) {
                            SetMonopolyUIActive(false);
                        } else if(TastyCircusManager.isInTastyCircusUI) {
                            SetTastyCircusUIActive(false);
                        } else if(HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf) {
                            SetHalloweenUIActive(false);
                        } else if(ChristmasController.Instance != null && ChristmasController.Instance.content.activeSelf) {
                            SetChristmasUIActive(false);
                        } else {
                            QuabeRex.Singleton<GameManager>.Instance.GotoLauncherScene();
                        }
                        handledEscape = true;
                    }
                }
            }

            // Auto popups are checked about every half second, and only while no box is open and
            // escape was not handled this frame. At 60 frames per second, that is once every 31
            // frames.
            if(!handledEscape && !UIBoxOverlay.HasBox()) {
                _optPassTime += Time.deltaTime;
                if(_optPassTime > 0.5f) {
                    _optPassTime = 0;

                    // Each context picks what to show. An instance zone shows a pending free gift
                    // first and runs its auto box when that closes. The week race shows a pending
                    // free gift, then only its own two share types. Monopoly shows only the free
                    // gift. The normal map runs the full AutoShowBox chain.
                    if(currZone.IsInstanceZone) {
                        if(GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift){
                            GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
                            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelSucceedGift, ()=> { AutoShowBoxInInstanceZone(); }));
                        } else {
                            AutoShowBoxInInstanceZone();
                        }
                        
                    } else if(WeekRaceUIManager.isInWeekRaceUI) {
                        if(GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift) {
                            GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
                            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelSucceedGift, () => {
                                if(FacebookHelper.Instance.IsLoggedIn && QuabeRex.Singleton<GameManager>.Instance.shareType != ShareType.None ) {
                                    if(QuabeRex.Singleton<GameManager>.Instance.shareType == ShareType.WeekRaceFirstGetLemon || QuabeRex.Singleton<GameManager>.Instance.shareType == ShareType.WeekRaceFirstSurpassSelf) {
                                        PopupPanelManager.Current.ShowShareBox(QuabeRex.Singleton<GameManager>.Instance.shareType);
                                    }
                                }
                            }));
                        } else if(FacebookHelper.Instance.IsLoggedIn && QuabeRex.Singleton<GameManager>.Instance.shareType != ShareType.None) {
                            if(QuabeRex.Singleton<GameManager>.Instance.shareType == ShareType.WeekRaceFirstGetLemon || QuabeRex.Singleton<GameManager>.Instance.shareType == ShareType.WeekRaceFirstSurpassSelf) {
                                PopupPanelManager.Current.ShowShareBox(QuabeRex.Singleton<GameManager>.Instance.shareType);
                            }
                        }
                    } else if(QuabeRex.Singleton<GameManager>.Instance.User.monopolyModel.isInMonopolyUI) {
                        if(GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift) {
                            GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
                            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelSucceedGift, () => { }));
                        }
                    }else {
                        AutoShowBox(null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A press held for more than 0.5 seconds opens the skin change box once. This happens only
    /// when the user owns more than one balloon or more than one house.
    /// </summary>
    void UpdateBalloonClick() {
        if(_startBalloomClick) {
            _clickBalloonTime += Time.deltaTime;
            if(_clickBalloonTime > 0.5f) {
                _startBalloomClick = false;
                if(GameManager.Instance.User.Balloon.Balloons.Count > 1 || GameManager.Instance.User.Balloon.Houses.Count > 1) {
                    PopupPanelManager.Current.ShowBalloonSkinChangeBox();
                }
            }
        }
    }

    /// <summary>
    /// Fills _autoShowBox with the popups earned on this map entry: 0 for the notification prompt,
    /// 1 for the social connect or send-energy box, 2 for the evaluation box and 3 for the quest
    /// completed box. AutoShowBox later shows them in the configured order.
    /// </summary>
    void InitAutoShowBox() {
        GameManager g = QuabeRex.Singleton<GameManager>.Instance;
        var serverTime = TimeUtil.GetTimeStamp();

        if(QuabeRex.Singleton<NotificationManager>.Instance.ShouldRemindNotification(g.currLevel)) {
            _autoShowBox.Add(0);
        }

        // Social boxes need social features enabled and one trigger: the first map entry at or
        // above the level limit, a win on one of the listed levels, or a loss with zero energy.
        // The time since the last matching box must also exceed the configured interval; the
        // connect box is timed when logged out and the send-energy box when logged in.
        if(CommonConfig.socialAble &&
            ((g.intoMapCount == 1 && CommonConfig.facebookConnectBoxAutoShowLevelLimit <= g.User.CurrMaxLevel)
                || (g.lastLevelResult == LevelResult.Win && CommonConfig.facebookConnectBoxAutoLevels.Contains(g.currLevel))
                || (g.lastLevelResult == LevelResult.Failed && g.User.EnergyStatus.Energy == 0))) {
            if(!FacebookHelper.Instance.IsLoggedIn && serverTime - g.User.LastAutoShowFacebookConnnectBoxTime > CommonConfig.facebookConnectBoxAutoInterval
                || FacebookHelper.Instance.IsLoggedIn && serverTime - g.User.LastAutoShowSendFriendEnergyBoxTime > CommonConfig.facebookConnectBoxAutoInterval) {
                _autoShowBox.Add(1);
            }
        }

        // The evaluation box needs a win on the newest level that closed the level, and
        // EvaluationBox must agree for that level.
        if(g.User.CurrMaxLevel <= g.currLevel && g.lastLevelResult == LevelResult.Win && g.lastLevelIsClosed && EvaluationBox.ShouldAutoShowEvaluationBox(g.currLevel)) {
            _autoShowBox.Add(2);
        }

        //Quest Completed Panel
        if(QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel >= CommonConfig.questEnableLevel) {
            QuestModel questModel = g.User.Quest;
            // The day number is whole days since year 1 by the local clock. The quest box is
            // queued at most once per such day, and only when a shown quest item is both new and
            // completed.
            if(questModel.lastCompletedBoxShowDayTime != (int)new TimeSpan(DateTime.Now.Ticks).TotalDays)
                for(int i = 0; i < questModel.showingItems.Length; ++i)
                    if(questModel.showingItems[i] != null && questModel.showingItems[i].isNew && questModel.showingItems[i].completed) {
                        _autoShowBox.Add(3);
                        break;
                    }
        }
    }

    /// <summary>
    /// Lets the zone's own auto box run first; a result of 0 counts as shown. With a positive
    /// result and no queued level, that result is started as the level. Example: result 7 and
    /// _autoShowLevel 0 start level 7; result 0 starts nothing.
    /// </summary>
    bool AutoShowBoxInInstanceZone() {
        if(!IsOperable(checkTutor: true, checkSideBar: true)) {
            return false;
        }

        int autoBoxLevel = _currZone.AutoShowBoxUpdate();

        bool active = (autoBoxLevel == 0);
        int level = _autoShowLevel;
        if(autoBoxLevel > 0 && level <= 0) {
            level = autoBoxLevel;
        }

        active = active || CheckAutoShowInstanceLevel(level);
        return active;
    }

    /// <summary>
    /// Shows at most one popup per call and returns whether something was shown. Queued async
    /// panels come first. The week race and monopoly UIs suppress everything, and the circus and
    /// Halloween panels allow only their own boxes. Boxes created with AutoShowBox as their
    /// callback run the next check when they close.
    /// </summary>
    bool AutoShowBox(object parameter) {
        if(!IsOperable(checkTutor: true, checkSideBar: true)) {
            return false;
        }

        bool active = false;
        // A queued async panel is shown before any other check and ends this call.
        AsyncPanelInfo asyncPanelInfo = AsyncPanelManager.GetPopupPanel();
        if(asyncPanelInfo != null && asyncPanelInfo.showPanelCallback != null) {
            asyncPanelInfo.showPanelCallback(asyncPanelInfo.showPanelArgs);
            return true;
        }

        if(WeekRaceUIManager.isInWeekRaceUI) {
            return false;
        }

        if(QuabeRex.Singleton<GameManager>.Instance.User.monopolyModel.isInMonopolyUI) {
            return false;
        }

        // While the circus panel is open, only its pass award and then its lottery box are
        // considered, and the map chain is skipped.
        if(TastyCircusController.Instance != null && TastyCircusController.Instance.content.activeSelf) {
            if(CheckTastyCircusPassAward()) {
                active = true;
            } else if(CheckTastyCircusLotteryBox()) {
                active = true;
            }
            return active;
        }

        // While the Halloween panel is open, a running pass-award check counts as shown, which
        // holds back the lottery box until that check is released.
        if(HalloweenController.Instance != null && HalloweenController.Instance.content.activeSelf) {
            if(QuabeRex.Singleton<HalloweenManager>.Instance.isCheckingPassAwardBox) {
                active = true;
            } else if(CheckHalloweenLotteryBox()) {
                active = true;
            }
            return active;
        }

        if(ChristmasController.Instance != null && ChristmasController.Instance.content.activeSelf) {
            // Christmas have no auto-showingbox
            return false;
        }

        // The long priority chain runs only after a server sync. The first check that shows
        // something stops it, so a check's place in the chain sets its priority.
        if(GameServerHelper.HadSyncByServer) {
            if(CheckFreeGiftsReward()) { //First show    FreebieGift
                active = true;
            } else if(CheckNotifyReward()) {
                active = true; // second show NotifyReward
            } else if(QuabeRex.Singleton<GameManager>.Instance.shareType != ShareType.None) { //third show Share
                // When logged out the share request is dropped. The two week race share types are
                // left in place here; Update's week race branch handles them.
                if(FacebookHelper.Instance.IsLoggedIn) {
                    if(QuabeRex.Singleton<GameManager>.Instance.shareType != ShareType.WeekRaceFirstGetLemon && QuabeRex.Singleton<GameManager>.Instance.shareType != ShareType.WeekRaceFirstSurpassSelf) {
                        PopupPanelManager.Current.ShowShareBox(QuabeRex.Singleton<GameManager>.Instance.shareType);
                        active = true;
                    }
                } else {
                    QuabeRex.Singleton<GameManager>.Instance.shareType = ShareType.None;
                }
            } else if(CheckFacebookConnectAwardBox()) {
                active = true;
            } else if(CheckFacebookLikeAwardBox()) {
                active = true;
            } else if(CheckPurchasePromptBox()) {
                active = true; //fourth show Purchase
            } else if(CheckDailybonusBox()) {
                active = true;//fifth show Daily
            } else if(CheckMailbonusBox()) {
                active = true;
            } else if(CheckOnlineSale()) {
                active = true;
            } else if(CheckMagicLamp()) {
                active = true;
            } else if(CheckLevelActivityBox()) {
                active = true;
            } else if(CheckWeekRaceActivityBox()) {
                active = true;
            } else if(CheckDeepLink()) {
                active = true;
            } else if(CheckFirstPay()) {
                active = true;
            } else if(SubscribeMgr.AutoShow()) {
                active = true;
            } else if(CheckMonopolyBox()) {
                active = true;
            } else if(CheckTastyCircusAwardBox()) {
                active = true;
            } else if(CheckTastyCircusStartBox()) {
                active = true;
            } else if(CheckShowSkinChangeGuide()) {
                active = true;
            } else if(CheckHalloweenAwardBox()) {
                active = true;
            } else if(CheckHalloweenStartBox()) {
                active = true;
            } else if(CheckChristmasStartBox()) {
                active = true;
            } else if(CheckFiveLevelsZoneViewBox()) {
                active = true;
            } else if(EightLevelsZoneManager.Instance.CheckDailyBox()) {
                active = true;
            } else {
                // The queued codes are shown in the configured order, at most one per call.
                // Example: order [2, 0, 3] with queued {0, 3}: 2 is skipped, 0 is shown and
                // removed, and 3 waits for a later call.
                List<int> boxOrderList = CommonConfig.mapAutoBoxesOrder;
                if(boxOrderList != null) {
                    for(int i = 0; i < boxOrderList.Count; i++) {
                        int boxType = boxOrderList[i];

                        if(_autoShowBox.Contains(boxType)) {
                            if(boxType == 0) {
                                active = true;
                                PopupPanelManager.Current.ShowNotiPromptBox(new NoticeBoxInfo(AutoShowBox));
                            } else if(boxType == 1) {
                                // When logged in, code 1 counts as shown and is removed even if no
                                // friend qualifies for sending energy, so it does not come back on
                                // this map entry.
                                if(FacebookHelper.Instance.IsLoggedIn) {
                                    active = true;

                                    UserModel user = QuabeRex.Singleton<GameManager>.Instance.User;
                                    FriendActionType type = FriendActionType.Send;
                                    int systemId = UserModel.GetSystemId(SysteItemType.Energy, 0);
                                    if(user.HaveFriendsByType(type, systemId)) {
                                        user.LastAutoShowSendFriendEnergyBoxTime = TimeUtil.GetTimeStamp();
                                        PopupPanelManager.Current.ShowSendMessageBox(new SendMessageBoxInfo(null, null, type, systemId, AutoShowBox));
                                    }
                                } else {
                                    active = true;
                                    QuabeRex.Singleton<GameManager>.Instance.User.LastAutoShowFacebookConnnectBoxTime = TimeUtil.GetTimeStamp();
                                    PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.connect, AutoShowBox));
                                }
                            } else if(boxType == 2) {
                                active = true;
                                PopupPanelManager.Current.ShowEvaluationBox();
                            } else if(boxType == 3) {
                                active = true;
                                PopupPanelManager.Current.ShowQuestCompletedBox();
                            }
                        }

                        if(active) {
                            _autoShowBox.Remove(boxType);
                            break;
                        }
                    }
                }
            }
        }

        // A queued level start box opens only when nothing else was shown in this call. The early
        // returns above skip it entirely.
        active = active || CheckAutoShowLevel();
        return active;
    }

    /// <summary>
    /// When a pass award is pending but no current group config exists, the activity is closed
    /// instead. Otherwise the award from lastGroupConfigItem is shown and the flag is cleared so it
    /// appears once.
    /// </summary>
    private bool CheckTastyCircusPassAward() {
        if(GameManager.Instance.User.TastyCircus.NeedPopupPassAwardBox) {
            TastyCircusLevelGroupConfigItem lastConfigItem = User.TastyCircus.GetCurrentLevelGroupConfigItem();
            if(lastConfigItem == null) {
                QuabeRex.Singleton<TastyCircusManager>.Instance.CloseActivity();
                return false;
            }

            TastyCircusPassAwardInfo info = new TastyCircusPassAwardInfo(GameManager.Instance.User.TastyCircus.lastGroupConfigItem.rewards, GameManager.Instance.User.TastyCircus.lastGroupConfigItem.levelGroupId);
            PopupPanelManager.Current.ShowTastyCircusPassAwardBox(info);
            GameManager.Instance.User.TastyCircus.NeedPopupPassAwardBox = false;
            return true;
        }
        return false;
    }

    private bool CheckTastyCircusLotteryBox() {
        if(GameManager.Instance.User.TastyCircus.NeedPopupLotteryBox) {
            PopupPanelManager.Current.ShowCircusLotteryBox(true);
            GameManager.Instance.User.TastyCircus.AutoPopupLotteryBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Once the activity resources are ready, the remaining coins are moved into NoExchangeCoin and
    /// the flag is cleared right away, so a second call cannot add them again. The box opens only
    /// if the total is positive. Example: NoExchangeCoin 0 and Coin 30 give 30, so the box opens.
    /// </summary>
    private bool CheckTastyCircusAwardBox() {
        if(!QuabeRex.Singleton<TastyCircusManager>.Instance.IsAbResourcesReady()) {
            return false;
        }

        if(GameManager.Instance.User.TastyCircus.NeedPopupActivityAwardBox) {
            User.TastyCircus.NoExchangeCoin += User.TastyCircus.Coin;
            GameManager.Instance.User.TastyCircus.NeedPopupActivityAwardBox = false;

            if(GameManager.Instance.User.TastyCircus.NoExchangeCoin > 0) {
                PopupPanelManager.Current.ShowTastyCircusAwardBox();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the position of guancaiTrans only while the Halloween panel is active, and Vector2.zero
    /// otherwise. The flag is cleared after showing, so the box appears once.
    /// </summary>
    private bool CheckHalloweenPassAward() {
        if(GameManager.Instance.User.Halloween.NeedPopupPassAwardBox) {
            HalloweenLevelGroupConfigItem lastConfigItem = User.Halloween.GetCurrentLevelGroupConfigItem();
            if(lastConfigItem == null) {
                return false;
            }

            Vector2 guancaiPos = Vector2.zero;
            if(HalloweenController.Instance != null && HalloweenController.Instance.gameObject.activeSelf) {
                guancaiPos = HalloweenController.Instance.guancaiTrans.position;
            }
            HalloweenPassAwardInfo info = new HalloweenPassAwardInfo(User.Halloween.lastLevelGroupConfigItem.rewards, User.Halloween.lastLevelGroupConfigItem.levelGroupId, guancaiPos);
            PopupPanelManager.Current.ShowHalloweenPassAwardBox(info);
            User.Halloween.NeedPopupPassAwardBox = false;
            return true;
        }
        return false;
    }

    private bool CheckHalloweenLotteryBox() {
        if(User.Halloween.NeedPopupLotteryBox) {
            PopupPanelManager.Current.ShowHalloweenLotteryBox(true);
            User.Halloween.AutoPopupLotteryBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same flow as the circus award: the coins are moved once, the flag is cleared, and the box
    /// opens only for a positive total.
    /// </summary>
    private bool CheckHalloweenAwardBox() {
        if(!QuabeRex.Singleton<HalloweenManager>.Instance.IsAbResourcesReady()) {
            return false;
        }

        if(User.Halloween.NeedPopupActivityAwardBox) {
            User.Halloween.NoExchangeCoin += User.Halloween.Coin;
            User.Halloween.NeedPopupActivityAwardBox = false;

            if(User.Halloween.NoExchangeCoin > 0) {
                PopupPanelManager.Current.ShowHalloweenAwardBox();
                return true;
            }
        }
        return false;
    }


    private bool CheckFacebookLikeAwardBox() {
        return FacebookLikeEntry.Current.TryAutoShowLikePanel();
    }

    /// <summary>
    /// Opens the start box for the queued level unless an unlock animation is still running.
    /// StartLevel then clears the queue.
    /// </summary>
    bool CheckAutoShowLevel() {
        if(_autoShowLevel > 0 && !_unlockAnim) {
            StartLevel(_autoShowLevel, false);
            return true;
        }
        return false;
    }
    bool CheckAutoShowInstanceLevel(int level) {
        if(level > 0 && !_unlockAnim) {
            StartInstanceLevel(level);
            return true;
        }
        return false;
    }

    void StopAutoShowLevel() {
        _autoShowLevel = 0;
    }

    /// <summary>
    /// Either connect result is shown once: the status goes back to None before the box opens.
    /// </summary>
    bool CheckFacebookConnectAwardBox() {
        if(!CommonConfig.socialAble) {
            return false;
        }
        //Connect Fb Award
        if(QuabeRex.Singleton<GameManager>.Instance.User.LoginPlatform == PlatformType.Facebook && QuabeRex.Singleton<GameManager>.Instance.connectFacebookAwardStatus == FacebookConnectAwardStatus.Succ) {
            QuabeRex.Singleton<GameManager>.Instance.connectFacebookAwardStatus = FacebookConnectAwardStatus.None;
            PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.award, AutoShowBox));
            return true;
        } else if(QuabeRex.Singleton<GameManager>.Instance.User.LoginPlatform == PlatformType.Facebook && QuabeRex.Singleton<GameManager>.Instance.connectFacebookAwardStatus == FacebookConnectAwardStatus.Failed) {
            QuabeRex.Singleton<GameManager>.Instance.connectFacebookAwardStatus = FacebookConnectAwardStatus.None;
            PopupPanelManager.Current.ShowFacebookConnectAwardBox(new FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType.got, AutoShowBox));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks the pending purchase results. Results with a non-zero code, or with a key that
    /// IAPConfig does not know, are removed and the walk goes on. The first successful known result
    /// ends the walk with true.
    /// </summary>
    bool CheckPurchasePromptBox() {
        PurchaseBillingHelper helper = PurchaseBillingHelper.Instance;
        QuabeRex.PurchaseResult purchaseResult = helper.GetFristPurchaseResult(fromIap: false);

        IAPConfig iapConfig = IAPConfig.Current;
        //Show purchase success prompt boxes
        while(purchaseResult != null) {
            if(purchaseResult.code == 0) {
                IAPItem iapItem = iapConfig.GetIAPItemByIAPKey(purchaseResult.iapKey);
                if(iapItem == null) {
                    helper.RemovePurchaseResult(purchaseResult);
                } else {
                    // A subscription only raises its finished event and shows no prompt. Other
                    // items may grant unlimited energy, close an online sale purchase that matches
                    // the pending key, and then show the success prompt.
                    if(iapItem.type == QuabeRex.Purchase.MTIPurchasePlatformItemType.Subscription) {
                        EventManager.ExecuteEvent(TTEvent.OnSubscriptionPurchaseFinshed.ToString());
                    } else {
                        if(IAPConfig.Current.GetIAPItemByIAPKey(iapItem.iapKey).hasBuyDiamondGet) {
                            QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.AddUnLimitTime(QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.infiniteEnergyTime, UnLimitEnergyGainType.BuyDiamondGet);
                        }
                        if(QuabeRex.Singleton<OnlineSaleManager>.Instance.activityModel != null) {
                            var dataModel = QuabeRex.Singleton<OnlineSaleManager>.Instance.dataModel;
                            if(dataModel != null && dataModel.InBuyProgress && dataModel.LastBuyItemKey == iapItem.iapKey) {
                                dataModel.HasBuy = true;
                                dataModel.InBuyProgress = false;
                                dataModel.LastBuyItemKey = string.Empty;
                            }
                        }

                        PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(QuabeRex.Purchase.SolreTraResult.Succ, iapItem, AutoShowBox));
                    }
                    return true;
                }
            } else {
                helper.RemovePurchaseResult(purchaseResult);
            }
            purchaseResult = helper.GetFristPurchaseResult(fromIap: false);
        }
        return false;
    }

    bool CheckDailybonusBox() {
        if(UIDailyBonusEntry.current.needAutoShow) {
            UIDailyBonusEntry.current.ShowDailyBonusPanel();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Needs the activity function open and its resources ready. The intro box is shown once per
    /// user. After that, a positive time reward opens the time reward box, marking it as replaced
    /// only once while the activity is active.
    /// </summary>
    bool CheckLevelActivityBox() {
        if(!QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.Activity) || !QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.IsResReady()) {
            return false;
        }

        if(QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.IsActive && !QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.HasActivityIntroBoxShown) {
            QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.HasActivityIntroBoxShown = true;
            PopupPanelManager.Current.ShowLevelActivityStartBox();
            return true;
        } else if(QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.Rank.timeRewardValue > 0) {
            QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.GetRemainingTime();
            if(QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.IsActive && QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.Rank.showReplacedPanel) {
                PopupPanelManager.Current.ShowInstanceTimeRewardBox(true);
                QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.Rank.showReplacedPanel = false;
            } else {
                PopupPanelManager.Current.ShowInstanceTimeRewardBox(false);
            }
            return true;
        }

        return false;
    }

    bool CheckWeekRaceActivityBox() {
        if(QuabeRex.Singleton<InstanceWeekRaceActivityHelper>.Instance.IsActive && !QuabeRex.Singleton<GameManager>.Instance.User.WeekRaceStatus.HasWeekRaceStartBoxShown) {
            QuabeRex.Singleton<GameManager>.Instance.User.WeekRaceStatus.HasWeekRaceStartBoxShown = true;
            PopupPanelManager.Current.ShowWeekRaceStartBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The mail panel comes first and its flag is cleared so it opens once. Otherwise the
    /// limited-time sale box opens when its entry asks for it.
    /// </summary>
    bool CheckMailbonusBox() {
        if(EmailManager.Instance.NeedAutoShowPanel) {
            EmailManager.Instance.NeedAutoShowPanel = false;
            EmailManager.Instance.ShowMailPanel();
            return true;
        } else if(UILimitedTimeSaleEntry.Current != null && UILimitedTimeSaleEntry.Current.NeedToAutoShowBox()) {
            UILimitedTimeSaleEntry.Current.AutoShowLtsPanel();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Requires both the activity and data models. The sale box opens once a day while the activity
    /// is open, and TodayFirstShow is cleared right after.
    /// </summary>
    bool CheckOnlineSale() {
        var activityModel = QuabeRex.Singleton<OnlineSaleManager>.Instance.activityModel;
        if(activityModel == null) {
            return false;
        }

        var dataModel = QuabeRex.Singleton<OnlineSaleManager>.Instance.dataModel;
        if(dataModel == null) {
            return false;
        }

        // 防错保护，不应该执行
        if(dataModel.InBuyProgress) {
            dataModel.InBuyProgress = false;
            dataModel.LastBuyItemKey = string.Empty;
        }

        if(activityModel.IsOpen && dataModel.TodayFirstShow) {
            QuabeRex.Singleton<OnlineSaleManager>.Instance.ShowBox();
            dataModel.TodayFirstShow = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// A pending reward type shows either the connection failure box or the reward box, is tracked,
    /// and is reset to None. A pending link parameter instead sends a reward request and returns
    /// false, so the chain goes on in this call.
    /// </summary>
    bool CheckDeepLink() {
        if(QuabeRex.Singleton<DeepLinkRewardHelper>.Instance.RewardType != DeepLinkRewardType.None) {
            //Reward
            var reward = new DeepLinkReward(GotPropSourceType.DeepLink, QuabeRex.Singleton<DeepLinkRewardHelper>.Instance.RewardType, QuabeRex.Singleton<DeepLinkRewardHelper>.Instance.RewardDic);

            switch(QuabeRex.Singleton<DeepLinkRewardHelper>.Instance.RewardType) {
                case DeepLinkRewardType.FailedConnentNet:
                    PopupPanelManager.Current.ShowDeepLinkConnectFailedBox();
                    break;
                default:
                    PopupPanelManager.Current.ShowDeepLinkRewardBox(reward);
                    break;
            }

            DeepLinkRewardHelper.DeepLinkTrack();

            QuabeRex.Singleton<DeepLinkRewardHelper>.Instance.RewardType = DeepLinkRewardType.None;
            return true;
        } else if(DeepLinkHelper.NeedHandleDeepLinkParam) {
            //Get Reward
            DeepLinkHelper.NeedHandleDeepLinkParam = false;
            GameServerHelper.Instance.RequestDeepLinkReward(DeepLinkHelper.DeepLinkID, DeepLinkHelper.DeepLinkKey);
        }
        return false;
    }

    bool CheckFirstPay() {
        //Disabled First Pay
        return false;
    }

    /// <summary>
    /// The lamp box starts from the map entry's position only when the player has just reached the
    /// unlock level, and from Vector3.zero otherwise.
    /// </summary>
    bool CheckMagicLamp() {
        if(!QuabeRex.Singleton<MagicLampManager>.Instance.AssetBundleExist()) {
            return false;
        }

        if(QuabeRex.Singleton<MagicLampManager>.Instance.ShouldTriggerUI) {
            Vector3 pos = Vector3.zero;
            if(QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel == CommonConfig.magicLampUnlockLevel) {
                pos = MagicLampMapEntry.instance.transform.position;
            }
            PopupPanelManager.Current.ShowMagicLampBox(new MagicLampInfo(pos));
            Tracker.Instance.TrackEnterLamp(TrackMagicLampEnterType.Auto, QuabeRex.Singleton<GameManager>.Instance.User.MagicLamp.LampLevel);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The gift flag is cleared before the box opens, so a level gift is offered once.
    /// </summary>
    bool CheckFreeGiftsReward() {
        if(QuabeRex.Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift) {
            QuabeRex.Singleton<GameManager>.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelSucceedGift));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stored remote notification rewards are cleared before their reward box opens, so they are
    /// shown once.
    /// </summary>
    bool CheckNotifyReward() {
        Dictionary<int, int> reward = QuabeRex.Singleton<NotificationManager>.Instance.GetRemoteNotificationReward();
        if(reward != null && reward.Count > 0) {
            QuabeRex.Singleton<NotificationManager>.Instance.ClearNotifications();
            PopupPanelManager.Current.ShowDeepLinkRewardBox(new DeepLinkReward(GotPropSourceType.RemotePush, DeepLinkRewardType.Valid, reward));
            return true;
        }
        return false;
    }

    bool CheckMonopolyBox() {
        if(QuabeRex.Singleton<GameManager>.Instance.User.monopolyModel.NeedPopUpBox()) {
            PopupPanelManager.Current.ShowMonopolyStartBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs the activity's asset bundles ready. The start box opens only when the activity is open
    /// and the start box has not been shown today.
    /// </summary>
    bool CheckTastyCircusStartBox() {
        if(!QuabeRex.Singleton<TastyCircusManager>.Instance.IsAbResourcesReady()) {
            return false;
        }

        if(!User.TastyCircus.HasShowStartBoxToday && QuabeRex.Singleton<TastyCircusManager>.Instance.IsOpen) {
            PopupPanelManager.Current.ShowTastyCircusStartBox();
            Tracker.Instance.TrackRabbitActivity(0);
            return true;
        }
        return false;
    }

    bool CheckHalloweenStartBox() {
        if(!QuabeRex.Singleton<HalloweenManager>.Instance.IsAbResourcesReady()) {
            return false;
        }

        if(!User.Halloween.HasShowStartBoxToday && QuabeRex.Singleton<HalloweenManager>.Instance.IsOpen) {
            PopupPanelManager.Current.ShowHalloweenStartBox();
            Tracker.Instance.TrackHallowmasActivity(0);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs the zone's asset bundle. The view box opens on the first entry of the day while the
    /// zone is open, and TodayFirstEnter is cleared first.
    /// </summary>
    bool CheckFiveLevelsZoneViewBox() {
        if(!QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.AssetBundleExist()) {
            return false;
        }

        FiveLevelsZoneDataModel dataModel = User.GetDataModel<FiveLevelsZoneDataModel>();
        if(dataModel.TodayFirstEnter && QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.IsOpen) {
            // enter zone five
            dataModel.TodayFirstEnter = false;
            PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneViewBox>(PopupPanelWayType.SLIDE_UP, null);
            Tracker.Instance.TrackFiveLevelsZoneMap(1);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens on the first entry of the day while the activity is open and its resources are ready.
    /// The open event is tracked only once per data model.
    /// </summary>
    bool CheckChristmasStartBox() {
        bool res = QuabeRex.Singleton<ChristmasManager>.Instance.IsResReady();
        if(User.GetDataModel<ChristmasDataModel>().TodayFirstEnter && QuabeRex.Singleton<ChristmasManager>.Instance.IsOpen && res) {
            if(!User.GetDataModel<ChristmasDataModel>().HasSendOpenTrack) {
                Tracker.Instance.TrackOpenCh();
                User.GetDataModel<ChristmasDataModel>().HasSendOpenTrack = true;
            }
            PopupPanelManager.Current.ShowChristmasStartBox();
            Tracker.Instance.TrackHallowmasActivity(0);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The guide opens once: the request flag is cleared and the shown flag is set before the box
    /// opens.
    /// </summary>
    bool CheckShowSkinChangeGuide() {
        if(GameManager.Instance.User.Balloon.needShowSkinChangeGudie && !GameManager.Instance.User.Balloon.HasShowSkinGuide) {
            GameManager.Instance.User.Balloon.needShowSkinChangeGudie = false;
            GameManager.Instance.User.Balloon.HasShowSkinGuide = true;
            PopupPanelManager.Current.ShowSkinChangeGuideBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restarts a named clip on the first SkeletonAnimation found under animGO and returns that
    /// component, or null if there is none. Clearing track 0 and setting the name to null first
    /// means assigning animName is always a change from the previous value.
    /// </summary>
    public SkeletonAnimation PlayAnim(GameObject animGO, string animName, bool loop) {
        SkeletonAnimation anim = animGO.GetComponentInChildren<SkeletonAnimation>();
        if(anim != null) {
            anim.state.ClearTrack(0);
            anim.Reset();
            anim.AnimationName = null;
            anim.loop = loop;
            anim.AnimationName = animName;
        }
        return anim;
    }

    /// <summary>
    /// The map accepts actions only in the map scene after the first zone has finished. The callers
    /// choose whether the side bar must be closed and whether a running tutorial blocks the action.
    /// </summary>
    public bool IsOperable(bool checkTutor, bool checkSideBar) {
        return (QuabeRex.Singleton<GameManager>.Instance.CurrSceneType == SceneType.MapScene)
            && InitFinished
             && (!checkSideBar || (SideBar.instance.status == SideBarStatus.Close))
             && (!checkTutor || !TutorManager.isTutorAct());
    }

    /// <summary>
    /// The week race UI is created from its prefab into the HUD on first use and stored in
    /// WeekRaceUIManager.instance. Its root stays active, and only its content follows isActive.
    /// </summary>
    public void SetWeekRaceUIActive(bool isActive, TrackEnterWeekRaceUIType type = TrackEnterWeekRaceUIType.ClickWeekRaceEntry) {
        if(WeekRaceUIManager.instance == null) {
            GameObject go = Instantiate<GameObject>(ResourceUtils.Load<GameObject>("Prefabs/WeekRace/WeekRaceUI"));
            QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.HUD, go.transform, false);
            WeekRaceUIManager.instance = go.GetComponent<WeekRaceUIManager>();
        }

        WeekRaceUIManager.instance.gameObject.SetActive(true);
        WeekRaceUIManager.instance.content.SetActive(isActive);

        if(isActive) {
            Tracker.Instance.TrackPanelOpen(PopupPanelType.WeekRaceUI.ToString(), type.ToString());
        }
    }

    /// <summary>
    /// Created on first use like the week race UI, but the instance is not assigned here; the next
    /// line reads HalloweenController.Instance after instantiation.
    /// </summary>
    public void SetHalloweenUIActive(bool isActive, bool isLeaveHalloweenLevel = false) {
        if(HalloweenController.Instance == null) {
            GameObject go = Instantiate<GameObject>(ResourceUtils.Load<GameObject>("Halloween/HalloweenPanel"));
            QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.HUD, go.transform, false);
        }

        HalloweenController.Instance.gameObject.SetActive(true);
        HalloweenController.Instance.SetUIActive(isActive, isLeaveHalloweenLevel);
    }


    public void SetTastyCircusUIActive(bool isActive, bool pass = false) {
        if(TastyCircusController.Instance == null) {
            GameObject go = Instantiate<GameObject>(ResourceUtils.Load<GameObject>("TastyCircus/TastyCircusPanel"));
            QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.HUD, go.transform, false);
        }

        TastyCircusController.Instance.gameObject.SetActive(true);
        TastyCircusController.Instance.SetUIActive(isActive, pass);
    }

    /// <summary>
    /// Unlike the other panels, the monopoly root is not activated here; SetUIActive receives the
    /// entry flag directly.
    /// </summary>
    public void SetMonopolyUIActive(bool isActive, bool isFromEntry = false) {
        if(MonopolyController.Instance == null) {
            GameObject go = Instantiate<GameObject>(ResourceUtils.Load<GameObject>("Monopoly/MonopolyUI"));
            QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.HUD, go.transform, false);
        }

        MonopolyController.Instance.SetUIActive(isActive, isFromEntry);
    }

    public void SetChristmasUIActive(bool isActive) {
        if(ChristmasController.Instance == null) {
            GameObject go = Instantiate<GameObject>(ResourceUtils.Load<GameObject>("Christmas/ChristmasPanel"));
            QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.HUD, go.transform, false);
        }

        ChristmasController.Instance.gameObject.SetActive(true);
        ChristmasController.Instance.SetUIActive(isActive);
    }

    void OnStartClickBalloon(GameObject obj) {
        _startBalloomClick = true;
        _clickBalloonTime = 0;
    }

    void OnReleaseClickBalloon(GameObject obj) {
        _startBalloomClick = false;
    }

    public void ChangeBalloonSkin()
    {
        balloonFlyView.UpdateSkinDisplay();
    }
    #region tasty circus
    /// <summary>
    /// Shortcut to the current user model, used by the activity checks above.
    /// </summary>
    UserModel User { get { return QuabeRex.Singleton<GameManager>.Instance.User; } }
    /// <summary>
    /// Sets the flag that CheckTastyCircusAwardBox turns into the end-of-activity award box.
    /// </summary>
    public void OnTastyCircusEnd() {
        User.TastyCircus.NeedPopupActivityAwardBox = true;
    }

    /// <summary>
    /// Sets the flag that CheckHalloweenAwardBox turns into the end-of-activity award box.
    /// </summary>
    public void OnHalloweenEnd() {
        User.Halloween.NeedPopupActivityAwardBox = true;
    }
    /// <summary>
    /// The spider view is placed under the scroll view's parent, not inside the zone content.
    /// </summary>
    void HalloweenSpiderViewShow() {
        HalloweenSpiderView.Show(scrollRect.transform.parent);
    }
    #endregion
}
