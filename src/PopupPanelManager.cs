/*
 * Queues, loads and shows popup boxes, and builds the tracking and animation settings that each
 * kind of box is shown and hidden with. A show request first passes a static per-URL filter. It
 * then either reuses a panel instance already held in the UI manager's cache, or it joins a queue
 * that loads one prefab at a time through the asset bundle manager, instantiates it into the Box
 * holder and shows it. The queue head, the in-flight marker and the manager's own active state
 * change together: the manager object is activated when a queued load starts and deactivated once
 * the queue drains. Most per-type Show and Hide pairs start from CreateDefaultPopupPanelAnimInfo,
 * add their data, slide direction and tracking fields, then call ShowBox or the panel's
 * HidePopupPanel, which bypasses the queue and the URL filter.
 */
using UnityEngine;
using DG.Tweening;
using Object = UnityEngine.Object;
using System.Linq;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuabeRex;

/// <summary>
/// Registers itself in the UI manager's cache as a globally cached Box-holder object, and takes
/// part in escape handling through IEscape, where it is escapable only while its GameObject is
/// active.
/// </summary>
public class PopupPanelManager : MonoBehaviour, UICacheInfo, IEscape {
    /// <summary>
    /// URLs of boxes already requested through ShowBox. Because it is static, it is shared by every
    /// instance. In the code shown, entries are only added by ShowBox and only cleared by
    /// ResetOpenedBoxes, so a given prefab URL passes ShowBox once between two level-UI-created
    /// events.
    /// </summary>
    public static HashSet<string> openedBoxes = new HashSet<string>();

    /// <summary>
    /// The request whose prefab is being loaded right now, or null when no load is in flight. While
    /// it is non-null it equals the head of _popupPanelLoadInfoes, and CheckLoadBox refuses to
    /// start a second load.
    /// </summary>
    private PopupPanelAnimInfo _currLoadInfo;
    /// <summary>
    /// FIFO queue of requests whose panel type had no cached instance. The head is the entry being
    /// loaded and is removed only in OnBoxLoadDone or by Reset.
    /// </summary>
    private List<PopupPanelAnimInfo> _popupPanelLoadInfoes = new List<PopupPanelAnimInfo>();
    /// <summary>
    /// Overlay component added in Awake; UpdateView sets its alphaValue each time the manager
    /// becomes visible.
    /// </summary>
    private UIBoxOverlayInfo _UIBoxOverlayInfo;

    #region UICacheInfo

    /// <summary>
    /// The explicit UICacheInfo implementation tells the UI manager to keep this object under the
    /// Box holder.
    /// </summary>
    UIHolderType UICacheInfo.HolderType() {
        return UIHolderType.Box;
    }

    /// <summary>
    /// Returning true marks this cache entry as global rather than scoped to a single screen; the
    /// meaning of that flag is defined by the UI manager.
    /// </summary>
    bool UICacheInfo.GlobalCache() {
        return true;
    }

    GameObject UICacheInfo.CacheGameObject() {
        return this.gameObject;
    }

    #endregion

    /// <summary>
    /// Resolves the instance through the UI manager's cache on every access rather than a static
    /// field, so it returns whatever Awake registered.
    /// </summary>
    public static PopupPanelManager Current {
        get {
            return UIManager.Instance.GetCacheGameObject<PopupPanelManager>();
        }
    }

    /// <summary>
    /// The manager's GameObject is active only between a queued load starting and the queue
    /// emptying (see UpdateView), so escape input reaches it only during that window.
    /// </summary>
    public bool CanEscape() {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Setup runs only for the instance the UI manager accepts into its cache.
    /// </summary>
    void Awake() {
        // When registration returns false, the method stops here: this instance gets no tag, no
        // overlay component, no initial Reset, and no level event subscription.
        if (!UIManager.Instance.AddCacheGameObject<PopupPanelManager>(this))
            return;

        // The tag is assigned in code, not taken from the prefab, so the object can be found as an
        // escape handler by whatever looks up this tag.
        gameObject.tag = "IEscape";
        _UIBoxOverlayInfo = gameObject.AddComponent<UIBoxOverlayInfo>();
        // Reset empties the queue and calls UpdateView, which deactivates the manager object until
        // the first load is queued.
        Reset();

        // Subscribes ResetOpenedBoxes so that each newly created level UI allows every popup URL
        // to be shown again through ShowBox.
        EventManager.RegisterEvent(TTEvent.OnLevelUICreated.ToString(), ResetOpenedBoxes);
    }

    /// <summary>
    /// Empties the shared static URL set. Requests already queued or loading are left alone.
    /// </summary>
    void ResetOpenedBoxes() {
        openedBoxes.Clear();
    }

    /// <summary>
    /// Brings the manager object to the front and activates it while the queue holds requests, and
    /// deactivates it when the queue is empty. The queue count is read at the time of the call, so
    /// callers must invoke this after changing the queue.
    /// </summary>
    void UpdateView() {
        if (_popupPanelLoadInfoes.Count > 0) {
            // Moves the manager to the last sibling position so it is drawn above its siblings
            // under the same parent.
            gameObject.transform.SetAsLastSibling();
            // The overlay gets a non-zero alpha only when UIBoxOverlay.HasBox() reports an
            // existing box; otherwise it is fully transparent.
            _UIBoxOverlayInfo.alphaValue = UIBoxOverlay.HasBox() ? 0.39215687f : 0f;
            gameObject.SetActive(true);
        } else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Drops the in-flight marker and every queued request, then hides the panel. It does not touch
    /// openedBoxes, so URLs dropped here stay blocked until the next level UI event. A load already
    /// started is ignored when it finishes.
    /// </summary>
    public void Reset() {
        _currLoadInfo = null;
        _popupPanelLoadInfoes.Clear();
        UpdateView();
    }

    /// <summary>
    /// Shows a popup once per URL. The URL is recorded before any cache lookup or load, so a second
    /// request for the same URL is dropped silently even while the first is still loading. Example:
    /// two calls for "Popup/EnergyBox" in one level → the first is shown or queued, the second
    /// returns at the Contains check.
    /// </summary>
    public void ShowBox(PopupPanelAnimInfo info) {
        if (info == null) {
            Debug.LogWarning("[PopupPanelManager] ShowBox info = null");
            return;
        }

        // A repeated URL returns without a log entry. Callers that must show the box again use
        // ShowBoxBringToFront, which skips this set.
        if (openedBoxes.Contains(info.url)) {
            return;
        }

        // The URL is added even if the load later yields no asset, and it stays blocked until
        // ResetOpenedBoxes runs.
        openedBoxes.Add(info.url);

        // The UI manager's cache is keyed by the panel's Type. A hit means an instance already
        // exists, so it is reused immediately without touching the queue.
        PopupPanel ppobj = UIManager.Instance.GetCacheGameObject(info.popupPanelType) as PopupPanel;

        // No cached instance: the request is appended, and CheckLoadBox starts a load only if none
        // is in flight. Otherwise the request waits its turn.
        if (ppobj == null) {
            _popupPanelLoadInfoes.Add(info);
            CheckLoadBox();
        } else {
            // A reused instance is shown right away, even when earlier requests in the queue are
            // still loading, so it can appear ahead of them.
            ppobj.ShowPopupPanel(info);
        }
    }

    /// <summary>
    /// Same path as ShowBox, but with no openedBoxes check or update, so it can re-show a box whose
    /// URL is already recorded. A cached instance is also moved to the front of its siblings.
    /// </summary>
    public void ShowBoxBringToFront(PopupPanelAnimInfo info) {
        if (info == null) {
            Debug.LogWarning("[PopupPanelManager] ShowBox info = null");
            return;
        }

        PopupPanel ppobj = UIManager.Instance.GetCacheGameObject(info.popupPanelType) as PopupPanel;

        if (ppobj == null) {
            _popupPanelLoadInfoes.Add(info);
            CheckLoadBox();
        } else {
            ppobj.ShowPopupPanel(info);
        }

        // Only a cached instance is reordered here. A freshly queued request has no instance yet,
        // so its ordering comes from AddToHolder when the load finishes.
        if (ppobj != null) {
            ppobj.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Starts loading the queue head unless a load is already running. This is the only place that
    /// sets _currLoadInfo to a non-null value.
    /// </summary>
    void CheckLoadBox() {
        // Serialises the loads: while one prefab is loading, new requests just wait in the queue,
        // and OnBoxLoadDone calls back in here to continue.
        if (_currLoadInfo != null) {
            return;
        }

        // Called before the loop, so the manager is activated when there is work and deactivated
        // when OnBoxLoadDone has just removed the last entry.
        UpdateView();

        while (_popupPanelLoadInfoes.Count > 0) {
            _currLoadInfo = _popupPanelLoadInfoes[0];
            // A null head is dropped and the next entry tried, so null entries cannot stall the
            // queue. The loop ends with _currLoadInfo null if only nulls remained.
            if (_currLoadInfo == null) {
                _popupPanelLoadInfoes.RemoveAt(0);
                continue;
            }

            AsyncLoadBox();
            // Exactly one load is started per call; the next begins from OnBoxLoadDone.
            break;
        }
    }

    /// <summary>
    /// Requests the prefab asynchronously by the request's URL. The request is captured in a local
    /// variable so the callback can compare it with whatever _currLoadInfo holds when the load
    /// completes.
    /// </summary>
    void AsyncLoadBox() {
        PopupPanelAnimInfo info = _currLoadInfo;
        AssetBundleManager.Instance.LoadAssetAsync<GameObject>(info.url, asset => {
            // A load started before Reset no longer owns the head of the queue.
            if (_currLoadInfo == info) {
                OnBoxLoadDone(asset);
            }
        });
    }

    /// <summary>
    /// Finishes the in-flight request, then advances the queue. Trace with queue [A, B]: A's load
    /// completes → the instance is shown → the marker is cleared → A is removed → CheckLoadBox
    /// starts B. When B finishes the queue is empty, so CheckLoadBox's UpdateView deactivates the
    /// manager.
    /// </summary>
    void OnBoxLoadDone(Object asset) {
        GameObject result = asset as GameObject;
        // If the asset is not a GameObject (for example a null result), nothing is instantiated,
        // but the request is still removed below. The box is skipped and its URL stays in
        // openedBoxes.
        if (_currLoadInfo != null && result != null) {
            // The prefab root must carry a PopupPanel component; GetComponent returns null if it
            // does not.
            PopupPanel tmp = Instantiate(result).GetComponent<PopupPanel>();
            // Parents the new instance under the UI manager's Box holder before it is shown.
            UIManager.Instance.AddToHolder(UIHolderType.Box, tmp.transform, false);
            tmp.ShowPopupPanel(_currLoadInfo);
        }
        // The marker is cleared before the removal and the recursive call, because CheckLoadBox
        // returns immediately while _currLoadInfo is non-null.
        _currLoadInfo = null;
        // Removes index 0 on the rule that the head is the request just finished; the identity
        // check in AsyncLoadBox keeps a load that started before Reset from reaching this line.
        _popupPanelLoadInfoes.RemoveAt(0);
        // Continues with the next queued request, or deactivates the manager if none remain.
        CheckLoadBox();
    }

    /// <summary>
    /// Generic convenience that forwards typeof(T) to the Type overload.
    /// </summary>
    PopupPanelAnimInfo CreateDefaultPopupPanelAnimInfo<T>() {
        Type type = typeof(T);

        return CreateDefaultPopupPanelAnimInfo(type);
    }

    /// <summary>
    /// Builds the default show/hide settings for a panel type: the prefab URL to load, the tracking
    /// enum in trackV1, and for some types the userInfo flag. The returned object is always new, so
    /// callers can change it freely.
    /// </summary>
    public PopupPanelAnimInfo CreateDefaultPopupPanelAnimInfo(Type type) {
        PopupPanelAnimInfo result = new PopupPanelAnimInfo();
        result.popupPanelType = type;

        // The chain is tested top to bottom against exact Type equality, and the first equal
        // branch wins. Subclasses do not match their base type's branch.
        if (type == typeof(Alert)) {
            // These first types get no trackV1 here. Their Show and Hide helpers set trackV1 per
            // variant instead, and for SendMessageBox only for some action types.
            result.url = "Popup/Alert_Ok";
        } else if (type == typeof(SendMessageBox)) {
            result.url = "Popup/SendMessageBox";
        } else if (type == typeof(FacebookLoginLogoutBox)) {
            result.url = "Popup/FacebookLoginLogoutBox";
        } else if (type == typeof(FacebookConnectAwardBox)) {
            result.url = "Popup/FacebookConnectAwardBox";
        } else if (type == typeof(PurchasePromptBox)) {
            result.url = "Popup/PurchasePromptBox";
            // userInfo is set explicitly only for some types: false here and for DiamondShopBox,
            // true for EnergyBox and the prop buy boxes. Every other type keeps the field's
            // default.
            result.userInfo = false;
        } else if (type == typeof(EnergyBox)) {
            result.trackV1 = PopupPanelType.EnergyBox;
            result.url = "Popup/EnergyBox";
            result.userInfo = true;
        } else if (type == typeof(LevelRequirePreview)) {
            result.trackV1 = PopupPanelType.LevelRequirePreview;
            result.url = "Popup/LevelRequirePreview";
        } else if (type == typeof(LevelStart)) {
            result.trackV1 = PopupPanelType.StartBox;
            result.url = "Popup/Startbox";
        } else if (type == typeof(NoticeBox)) {
            result.trackV1 = PopupPanelType.Notifications;
            result.url = "Popup/Notifications";
        } else if (type == typeof(DiamondShopBox)) {
            result.trackV1 = PopupPanelType.DiamondShop;
            result.url = "Popup/DiamondShop";
            result.userInfo = false;
        } else if (type == typeof(CheatPanel)) {
            result.trackV1 = PopupPanelType.CheatPanel;
            result.url = "Popup/CheatPanel";
        } else if (type == typeof(PropBuyPromptBox)) {
            result.trackV1 = PopupPanelType.PropBuyPromptBox;
            result.url = "Popup/PropBuyPromptBox";
            result.userInfo = true;
        } else if (type == typeof(PropBuyBox)) {
            result.trackV1 = PopupPanelType.PropBuyBox;
            result.url = "Popup/PropBuyBox";
            result.userInfo = true;
        } else if (type == typeof(AddFiveStep)) {
            result.trackV1 = PopupPanelType.Add5;
            result.url = "Popup/Add5";
        } else if (type == typeof(LevelSucc)) {
            result.trackV1 = PopupPanelType.Endboxwin;
            result.url = "Popup/Endboxwin";
        } else if (type == typeof(LevelFail)) {
            result.trackV1 = PopupPanelType.Endbox;
            result.url = "Popup/Endbox";
        } else if (type == typeof(QuitConfirm)) {
            result.trackV1 = PopupPanelType.QuitConfirm;
            result.url = "Popup/QuitConfirm";
        } else if (type == typeof(CongratulationTip)) {
            result.trackV1 = PopupPanelType.CongratulationTip;
            result.url = "Popup/congratulation";
        } else if (type == typeof(UIDailyBonus)) {
            result.trackV1 = PopupPanelType.DailyBonus;
            result.url = "Popup/DailybonusNew";
        } else if (type == typeof(EvaluationBox)) {
            result.trackV1 = PopupPanelType.Evaluation;
            result.url = "Popup/EvaluationBox";
        } else if (type == typeof(AskForEmailByFaceBookPanel)) {
            result.trackV1 = PopupPanelType.AskForMailFB;
            result.url = "Popup/AskForMailFB";
        } else if (type == typeof(AskForEmailByInputPanel)) {
            result.trackV1 = PopupPanelType.AskForMailInput;
            result.url = "Popup/AskForMailInput";
        } else if (type == typeof(AskForEmailByAutoPanel)) {
            result.trackV1 = PopupPanelType.AskForMailAuto;
            result.url = "Popup/AskForMailAuto";
        } else if (type == typeof(MailBonusReward)) {
            result.trackV1 = PopupPanelType.SucceedToGetEmail;
            result.url = "Popup/MailBonusRewardPanel";
        } else if (type == typeof(LimitedTimeSaleBox)) {
            result.trackV1 = PopupPanelType.LimitedTimeSale;
            result.url = "Popup/LimitedTimeSaleBox";
        } else if (type == typeof(FriendAwardBox)) {
            result.trackV1 = PopupPanelType.FriendAwardBox;
            result.url = "Popup/FriendAwardBox";
        } else if (type == typeof(ShareBox)) {
            result.trackV1 = PopupPanelType.ShareBox;
            result.url = "Popup/ShareBox";
        } else if (type == typeof(AchievementAwardBox)) {
            result.trackV1 = PopupPanelType.AchievementAwardBox;
            result.url = "Popup/AchievementAwardBox";
        } else if (type == typeof(SkipQuestBox)) {
            result.trackV1 = PopupPanelType.SkipQuestBox;
            result.url = "Popup/SkipQuestBox";
        } else if (type == typeof(InstanceLevelStartBox)) {
            result.trackV1 = PopupPanelType.InstanceLevelStartBox;
            result.url = "Popup/InstanceStartbox";
        } else if (type == typeof(InstanceLevelFailPanel)) {
            result.trackV1 = PopupPanelType.InstanceTryAgainBox;
            result.url = "Popup/InstanceTryAgainBox";
        } else if (type == typeof(LevelActivityStartPanel)) {
            result.trackV1 = PopupPanelType.LevelActivityStartBox;
            result.url = "Popup/LevelActivityStartBox";
        } else if (type == typeof(InstancePassRewardBox)) {
            result.trackV1 = PopupPanelType.InstancePassRewardBox;
            result.url = "Popup/InstancePassRewardBox";
        } else if (type == typeof(InstanceTimeRewardBox)) {
            result.trackV1 = PopupPanelType.InstanceTimeRewardBox;
            result.url = "Popup/InstanceTimeRewardBox";
        } else if (type == typeof(InstanceLevelFailBox)) {
            result.trackV1 = PopupPanelType.InstanceLevelFailBox;
            result.url = "Popup/InstanceLevelFailBox";
        } else if (type == typeof(InstanceLevelSuccBox)) {
            result.trackV1 = PopupPanelType.InstanceLevelSuccBox;
            result.url = "Popup/InstanceLevelSuccBox";
        } else if (type == typeof(QuestCompeletedBox)) {
            result.trackV1 = PopupPanelType.QuestCompeletedBox;
            result.url = "Popup/QuestCompeletedBox";
        } else if (type == typeof(GetUnLimitEnergyTipBox)) {
            result.trackV1 = PopupPanelType.GetUnLimitEnergyTipBox;
            result.url = "Popup/GetUnLimitEnergyTipBox";
        } else if (type == typeof(FacebookLikeBox)) {
            result.url = "Popup/FacebookLikeBox";
        } else if(type == typeof(DeepLinkRewardBox)) {
            result.trackV1 = PopupPanelType.DeepLinkRewardBox;
            result.url = "Popup/DeepLinkRewardBox";
        } else if(type == typeof(DeepLinkConnectFaildBox)) {
            result.trackV1 = PopupPanelType.DeepLinkConnectFailedBox;
            result.url = "Popup/DeepLinkConnectFaildBox";
        } else if (type == typeof(UpdateTipsBox)) {
            result.trackV1 = PopupPanelType.UpdateTipsBox;
            result.url = "Popup/UpdateTipsBox";
        } else if (type == typeof(LoadingPanel)) {
            result.trackV1 = PopupPanelType.LoadingPanel;
            result.url = "Popup/LoadingPanel";
        } else if (type == typeof(ConnectFailBox)) {
            result.trackV1 = PopupPanelType.ConnectFailBox;
            result.url = "Popup/ConnectFailBox";
        } else if (type == typeof(WeekRaceStartBox)) {
            // The week-race boxes load from a Prefabs/WeekRace path, while every other type here
            // uses the Popup folder.
            result.trackV1 = PopupPanelType.WeekRaceStartBox;
            result.url = "Prefabs/WeekRace/WeekRaceStartBox";
        } else if (type == typeof(WeekRaceEndBox)) {
            result.trackV1 = PopupPanelType.WeekRaceEndBox;
            result.url = "Prefabs/WeekRace/WeekRaceEndBox";
        } else if (type == typeof(WeekRaceGetChanceBox)) {
            result.trackV1 = PopupPanelType.WeekRaceGetChanceBox;
            result.url = "Prefabs/WeekRace/WeekRaceGetChanceBox";
        } else if (type == typeof(WeekRaceRewardBox)) {
            result.trackV1 = PopupPanelType.WeekRaceRewardBox;
            result.url = "Prefabs/WeekRace/WeekRaceRewardBox";
        } else if (type == typeof(FailAdBox)) {
            result.trackV1 = PopupPanelType.FailAdBox;
            result.url = "Popup/FailAdBox";
        } else if (type == typeof(DownloadBox)) {
            result.trackV1 = PopupPanelType.DownloadBox;
            result.url = "Popup/DownloadBox";
        } else if (type == typeof(FreeGiftBox)) {
            result.trackV1 = PopupPanelType.FreeGiftBox;
            result.url = "Popup/FreeGiftBox";
        } else if (type == typeof(LuckWheelBox)) {
            result.trackV1 = PopupPanelType.LuckWheel;
            result.url = "Popup/LuckWheelBox";
        } else if (type == typeof(SubscribeBox)) {
            result.trackV1 = PopupPanelType.SubscriptionBox;
            result.url = "Popup/SubscribeBox";
        } else if (type == typeof(MagicLampBox)) {
            result.trackV1 = PopupPanelType.MagicLampBox;
            result.url = "Popup/MagicLampBox";
        } else if (type == typeof(MonopolyEnergyBox)) {
            result.trackV1 = PopupPanelType.MonopolyEnergyBox;
            result.url = "Popup/MonopolyEnergyBox";
        } else if (type == typeof(MonopolyAwardBox)) {
            result.trackV1 = PopupPanelType.MonopolyAwardBox;
            result.url = "Popup/MonopolyAwardBox";
        } else if (type == typeof(LuckWheelBeforeLevelBox)) {
            result.trackV1 = PopupPanelType.LuckWheelBeforeLevelBox;
            result.url = "Popup/LuckWheelBeforeLevelBox";
        } else if (type == typeof(MonopolyStartBox)) {
            result.trackV1 = PopupPanelType.MonopolyStartBox;
            result.url = "Popup/MonopolyStartBox";
        } else if (type == typeof(CircusLotteryBox)) {
            result.trackV1 = PopupPanelType.CircusLotteryBox;
            result.url = "Popup/CircusLotteryBox";
        } else if (type == typeof(CircusLevelSuccBox)) {
            result.trackV1 = PopupPanelType.CircusLevelSuccBox;
            result.url = "Popup/CircusLevelSuccBox";
        } else if (type == typeof(CircusLevelFailBox)) {
            result.trackV1 = PopupPanelType.CircusLevelFailBox;
            result.url = "Popup/CircusLevelFailBox";
        } else if (type == typeof(BalloonSkinChangeBox)) {
            result.trackV1 = PopupPanelType.BalloonSkinChangeBox;
            result.url = "Popup/BalloonSkinChangeBox";
        } else if (type == typeof(TastyCircusAwardBox)) {
            result.trackV1 = PopupPanelType.TastyCircusAwardBox;
            result.url = "Popup/TastyCircusAwardBox";
        } else if (type == typeof(TastyCircusPassAwardBox)) {
            result.trackV1 = PopupPanelType.TastyCircusPassAwardBox;
            result.url = "Popup/TastyCircusPassAwardBox";
        } else if (type == typeof(TastyCircusStartBox)) {
            result.trackV1 = PopupPanelType.TastyCircusStartBox;
            result.url = "Popup/TastyCircusStartBox";
        } else if (type == typeof(BallSkinChangeGuideBox)) {
            result.trackV1 = PopupPanelType.BallSkinChangeGuideBox;
            result.url = "Popup/BalloonSkinChangeGuideBox";
        } else if (type == typeof(HalloweenHatLevelStartTipBox)) {
            result.trackV1 = PopupPanelType.HalloweenHatLevelStartTipBox;
            result.url = "Popup/HalloweenHatLevelStartTipBox";
        } else if (type == typeof(HalloweenHatLevelEndTipBox)) {
            result.trackV1 = PopupPanelType.HalloweenHatLevelEndTipBox;
            result.url = "Popup/HalloweenHatLevelEndTipBox";
        } else if (type == typeof(HalloweenHatLevelLotteryBox)) {
            result.trackV1 = PopupPanelType.HalloweenHatLevelLotteryBox;
            result.url = "Popup/HalloweenHatLevelLotteryBox";
        } else if (type == typeof(HalloweenPassAwardBox)) {
            result.trackV1 = PopupPanelType.HalloweenPassAwardBox;
            result.url = "Popup/HalloweenPassAwardBox";
        } else if (type == typeof(HalloweenAwardBox)) {
            result.trackV1 = PopupPanelType.HalloweenAwardBox;
            result.url = "Popup/HalloweenAwardBox";
        } else if (type == typeof(HalloweenLotteryBox)) {
            result.trackV1 = PopupPanelType.HalloweenLotteryBox;
            result.url = "Popup/HalloweenLotteryBox";
        } else if (type == typeof(HalloweenStartBox)) {
            result.trackV1 = PopupPanelType.HalloweenAwardBox;
            result.url = "Popup/HalloweenStartBox";
        } else if (type == typeof(HalloweenLevelSuccBox)) {
            result.trackV1 = PopupPanelType.HalloweenLevelSuccBox;
            result.url = "Popup/HalloweenLevelSuccBox";
        } else if (type == typeof(HalloweenLevelFailBox)) {
            result.trackV1 = PopupPanelType.HalloweenLevelFailBox;
            result.url = "Popup/HalloweenLevelFailBox";
        } else if (type == typeof(ChristmasStartBox)) {
            result.trackV1 = PopupPanelType.ChristmasStartBox;
            result.url = "Popup/ChristmasStartBox";
        } else if (type == typeof(ChristmasLevelSuccBox)) {
            result.trackV1 = PopupPanelType.ChristmasLevelSuccBox;
            result.url = "Popup/ChristmasLevelSuccBox";
        } else if (type == typeof(ChristmasLevelFailBox)) {
            result.trackV1 = PopupPanelType.ChristmasLevelFailBox;
            result.url = "Popup/ChristmasLevelFailBox";
        } else if (type == typeof(ChristmasLevelRetryBox)) {
            result.trackV1 = PopupPanelType.ChristmasLevelRetryBox;
            result.url = "Popup/ChristmasLevelRetryBox";
        } else if (type == typeof(ChristmasTaskBox)) {
            result.trackV1 = PopupPanelType.ChristmasTaskBox;
            result.url = "Popup/ChristmasTaskBox";
        } else if (type == typeof(ChristmasAwardBox)) {
            result.trackV1 = PopupPanelType.ChristmasAwardBox;
            result.url = "Popup/ChristmasAwardBox";
        } else if (type == typeof(ChristmasEnergyBuyBox)) {
            result.trackV1 = PopupPanelType.ChristmasEnergyBuyBox;
            result.url = "Popup/ChristmasEnergyBuyBox";
        } else if (type == typeof(ChristmasTaskBox)) {
            result.trackV1 = PopupPanelType.ChristmasTaskBox;
            result.url = "Popup/ChristmasTaskBox";
        } else if (type == typeof(ADMaskBox)) {
            result.trackV1 = PopupPanelType.ADMaskBox;
            result.url = "Popup/ADMaskBox";
        } else {
            // An unlisted type is only logged. The result still returns with just popupPanelType
            // set and url and trackV1 unassigned, and it is passed on to ShowBox by the callers.
            Debug.LogWarning("[PopupPanelManager] CreateDefaultPopupPanelAnimInfo type = " + type + " not found!");
        }

        return result;
    }

    #region Alert

    /// <summary>
    /// The caller's tracking type replaces the Alert default, so one Alert prefab is tracked under
    /// different types. Example: ShowStartBox passes Alert_LevelLocked.
    /// </summary>
    public void ShowAlert(PopupPanelType type, AlertInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<Alert>();
        animInfo.trackV1 = type;
        animInfo.data = data;
        ShowBox(animInfo);
    }

    /// <summary>
    /// Builds a fresh hide request rather than reusing the one shown. The close type is stored in
    /// trackV3 as its integer value.
    /// </summary>
    public void HideAlert(PopupPanel popup, PopupPanelType type, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<Alert>();
        animInfo.trackV1 = type;
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region SendMessageBox

    /// <summary>
    /// trackV1 is set only for Ask and Invite actions; other action types keep whatever the default
    /// left in the field.
    /// </summary>
    public void ShowSendMessageBox(SendMessageBoxInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SendMessageBox>();

        if (data.actionType == FriendActionType.Ask || data.actionType == FriendActionType.Invite) {
            animInfo.trackV1 = PopupPanelType.SendMessageBox;
        }

        animInfo.data = data;
        // The box's type value is formatted to a string for trackV4. string.Format turns a null
        // value into an empty string.
        animInfo.trackV4 = string.Format("{0}", data.type);

        ShowBox(animInfo);
    }

    /// <summary>
    /// Mirrors ShowSendMessageBox's tracking values so the hide event carries the same trackV1 and
    /// trackV4 as the show.
    /// </summary>
    public void HideSendMessageBox(PopupPanel popup, SendMessageBoxInfo data, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SendMessageBox>();

        if (data.actionType == FriendActionType.Ask || data.actionType == FriendActionType.Invite) {
            animInfo.trackV1 = PopupPanelType.SendMessageBox;
        }
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = string.Format("{0}", data.type);

        // Runs the caller's exit callback as part of hiding. If it returns true, the panel is
        // hidden with the Recover way type instead of the default.
        if (data != null && data.exitEvent != null && data.exitEvent(data.data)) {
            animInfo.wayType = PopupPanelWayType.Recover;
        }

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region FacebookLoginLogoutBox

    /// <summary>
    /// Picks the tracking type from the login/logout result. Any other value logs an error and
    /// returns before ShowBox, so nothing is shown and the URL is not recorded.
    /// </summary>
    public void ShowFacebookLoginLogoutBox(FacebookLoginLogoutType data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookLoginLogoutBox>();

        if (data == FacebookLoginLogoutType.loginSucc) {
            animInfo.trackV1 = PopupPanelType.FacebookLoginSucc;
        } else if (data == FacebookLoginLogoutType.loginFailed) {
            animInfo.trackV1 = PopupPanelType.FacebookLoginFailed;
        } else if (data == FacebookLoginLogoutType.logout) {
            animInfo.trackV1 = PopupPanelType.FacebookLogout;
        } else {
            Debug.LogError("ShowFacebookLoginLogoutBox type = " + data);
            return;
        }

        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// An unrecognised type logs and returns without calling HidePopupPanel, so the panel stays
    /// open.
    /// </summary>
    public void HideFacebookLoginLogoutBox(PopupPanel popup, FacebookLoginLogoutType data, PopupPanelCloseType closeType, string trackV4 = "") {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookLoginLogoutBox>();

        if (data == FacebookLoginLogoutType.loginSucc) {
            animInfo.trackV1 = PopupPanelType.FacebookLoginSucc;
        } else if (data == FacebookLoginLogoutType.loginFailed) {
            animInfo.trackV1 = PopupPanelType.FacebookLoginFailed;
        } else if (data == FacebookLoginLogoutType.logout) {
            animInfo.trackV1 = PopupPanelType.FacebookLogout;
            // The extra trackV4 string is attached only for the logout variant; login results
            // ignore the parameter.
            animInfo.trackV4 = trackV4;
        } else {
            Debug.LogError("HideFacebookLoginLogoutBox type = " + data);
            return;
        }
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region FacebookConnectAwardBox

    /// <summary>
    /// The award variant also sets userInfo to true; connect and got leave the default set by
    /// CreateDefaultPopupPanelAnimInfo.
    /// </summary>
    public void ShowFacebookConnectAwardBox(FacebookConnectAwardBoxInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookConnectAwardBox>();

        if (data.type == FacebookConnectAwardBoxType.connect) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Auto;
        } else if (data.type == FacebookConnectAwardBoxType.award) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Award;
            animInfo.userInfo = true;
        } else if (data.type == FacebookConnectAwardBoxType.got) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Got;
        } else {
            Debug.LogError("ShowFacebookConnectAwardBox type = " + data.type);
            return;
        }

        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// Uses the same variant-to-tracking mapping as the show method. An unrecognised type returns
    /// early and leaves the panel shown.
    /// </summary>
    public void HideFacebookConnectAwardBox(PopupPanel popup, FacebookConnectAwardBoxInfo data, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookConnectAwardBox>();

        if (data.type == FacebookConnectAwardBoxType.connect) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Auto;
        } else if (data.type == FacebookConnectAwardBoxType.award) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Award;
            animInfo.userInfo = true;
        } else if (data.type == FacebookConnectAwardBoxType.got) {
            animInfo.trackV1 = PopupPanelType.FacebookConnectBox_Got;
        } else {
            Debug.LogError("HideFacebookConnectAwardBox type = " + data.type);
            return;
        }

        // The exit callback receives data.parameter; a true result switches the hide animation to
        // Recover.
        if (data != null && data.exitEvent != null && data.exitEvent(data.parameter)) {
            animInfo.wayType = PopupPanelWayType.Recover;
        }
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region FacebookLikeBox

    /// <summary>
    /// Only the like and award variants are accepted; the award variant also sets userInfo.
    /// </summary>
    public void ShowFacebookLikeBox(FacebookLikeBoxType data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookLikeBox>();

        if (data == FacebookLikeBoxType.like) {
            animInfo.trackV1 = PopupPanelType.FacebookLikeBox_Like;
        } else if (data == FacebookLikeBoxType.award) {
            animInfo.trackV1 = PopupPanelType.FacebookLikeBox_Reward;
            animInfo.userInfo = true;
        } else {
            Debug.LogError("ShowFacebookConnectAwardBox type = " + data);
            return;
        }

        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// Sets the same trackV1 and userInfo as the show call for the same variant, then records the
    /// close type.
    /// </summary>
    public void HideFacebookLikeBox(PopupPanel popup, FacebookLikeBoxType data, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FacebookLikeBox>();

        if (data == FacebookLikeBoxType.like) {
            animInfo.trackV1 = PopupPanelType.FacebookLikeBox_Like;
        } else if (data == FacebookLikeBoxType.award) {
            animInfo.trackV1 = PopupPanelType.FacebookLikeBox_Reward;
            animInfo.userInfo = true;
        } else {
            Debug.LogError("HideFacebookConnectAwardBox type = " + data);
            return;
        }

        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region PurchasePromptBox

    /// <summary>
    /// Maps the purchase result to one of four tracking types; any other result is logged and
    /// nothing is shown. trackV4 carries the purchased item's iapKey.
    /// </summary>
    public void ShowPurchasePromptBox(PurchasePromptBoxInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PurchasePromptBox>();

        if (data.type == QuabeRex.Purchase.SolreTraResult.Succ) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Succ;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.Failed) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Failed;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.Cancel) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Cancel;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.CheckTimeOut) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_CheckTimeOut;
        } else {
            Debug.LogError("ShowPurchasePromptBox type = " + data.type);
            return;
        }

        animInfo.data = data;
        animInfo.trackV4 = data.item.iapKey;
        ShowBox(animInfo);
    }

    public void HidePurchasePromptBox(PopupPanel popup, PurchasePromptBoxInfo data) {
        // A null popup returns before any tracking values are built, so hiding an already-gone box
        // is a no-op.
        if (popup == null) {
            return;
        }
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PurchasePromptBox>();

        if (data.type == QuabeRex.Purchase.SolreTraResult.Succ) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Succ;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.Failed) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Failed;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.Cancel) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_Cancel;
        } else if (data.type == QuabeRex.Purchase.SolreTraResult.CheckTimeOut) {
            animInfo.trackV1 = PopupPanelType.PurchasePromptBox_CheckTimeOut;
        } else {
            Debug.LogError("HidePurchasePromptBox type = " + data.type);
            return;
        }

        if (data != null && data.exitEvent != null && data.exitEvent(data.parameter)) {
            animInfo.wayType = PopupPanelWayType.Recover;
        }
        // trackV3 is the fixed value 1 here rather than a close-type parameter, since this method
        // takes none.
        animInfo.trackV3 = 1;
        animInfo.trackV4 = data.item.iapKey;
        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region EnergyBox

    /// <summary>
    /// The way type chosen by the caller travels with the request and is used for the show
    /// animation; it defaults to Normal.
    /// </summary>
    public void ShowEnergyBox(EnergyBoxInfo data, PopupPanelWayType wayType = PopupPanelWayType.Normal) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<EnergyBox>();
        animInfo.data = data;
        animInfo.wayType = wayType;

        ShowBox(animInfo);
    }

    /// <summary>
    /// The caller passes the way type again at hide time, since the hide request is built fresh and
    /// has no memory of the show.
    /// </summary>
    public void HideEnergyBox(PopupPanel popup, PopupPanelWayType wayType, PopupPanelCloseType closeType, string trackV4 = "") {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<EnergyBox>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = trackV4;
        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region NoticeBox

    /// <summary>
    /// Passes the notice data straight through; tracking comes entirely from the NoticeBox
    /// defaults.
    /// </summary>
    public void ShowNotiPromptBox(NoticeBoxInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<NoticeBox>();
        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// The exit callback can turn the hide into a Recover hide, in the same way as the other boxes
    /// that carry an exitEvent.
    /// </summary>
    public void HideNotiPromptBox(PopupPanel popup, NoticeBoxInfo data, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<NoticeBox>();

        if (data != null && data.exitEvent != null && data.exitEvent(data.parameter)) {
            animInfo.wayType = PopupPanelWayType.Recover;
        }
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region DiamondShopBox

    /// <summary>
    /// The shop data is attached unchanged; userInfo false comes from the defaults.
    /// </summary>
    public void ShowDiamondShopBox(DiamondShopBoxInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DiamondShopBox>();
        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// Always records usertouch as the close type, since the method takes no close-type argument.
    /// </summary>
    public void HideDiamondShopBox(PopupPanel popup) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DiamondShopBox>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region PropBuyPromptBox

    /// <summary>
    /// trackV4 is the prop's systemId formatted as a string.
    /// </summary>
    public void ShowPropBuyPromptBox(PropBuyPromptInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PropBuyPromptBox>();
        animInfo.data = data;
        animInfo.trackV4 = string.Format("{0}", data.systemId);

        ShowBox(animInfo);
    }

    /// <summary>
    /// The caller supplies the system id as an int, and it is formatted into trackV4 to match the
    /// show event.
    /// </summary>
    public void HidePropBuyPromptBox(PopupPanel popup, int trackV4) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PropBuyPromptBox>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;
        animInfo.trackV4 = string.Format("{0}", trackV4);

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region PropBuyBox

    /// <summary>
    /// trackV4 holds the system id derived from the item's type and id through
    /// UserModel.GetSystemId, with data.type cast to SysteItemType.
    /// </summary>
    public void ShowPropBuyBox(PropBuyInfo data, PopupPanelWayType wayType = PopupPanelWayType.Normal) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PropBuyBox>();
        animInfo.data = data;
        animInfo.wayType = wayType;
        animInfo.trackV4 = string.Format("{0}", UserModel.GetSystemId((SysteItemType)data.type, data.id));

        ShowBox(animInfo);
    }

    /// <summary>
    /// Recomputes the same system id from the same data, so show and hide events carry matching
    /// trackV4 values.
    /// </summary>
    public void HidePropBuyBox(PopupPanel popup, PropBuyInfo data, PopupPanelWayType wayType, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<PropBuyBox>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = string.Format("{0}", UserModel.GetSystemId((SysteItemType)data.type, data.id));

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region LevelStart

    /// <summary>
    /// Resolves a level config and shows the start box with it as data. If no config is found, it
    /// returns, optionally showing a locked-level alert first.
    /// </summary>
    public void ShowStartBox(int level, PopupPanelWayType wayType, bool hintIfNotHave = false) {
        LevelConfig conf;
        // A config set by the level editor takes precedence over the requested level number and
        // skips the maxLevel limit.
        if (LevelEditor.LevelEditorController.testLevelConf != null) {
            conf = LevelEditor.LevelEditorController.testLevelConf;
        } else {
            conf = GameConfig.Instance.GetLevel(level);
            // Outside cheat mode, levels past maxLevel are treated as missing. Example: maxLevel
            // 100 and level 101 → conf becomes null → the method returns, with the alert only if
            // hintIfNotHave is true.
            if (!GameManager.Instance.IsCheat && level > GameConfig.Instance.maxLevel)
                conf = null;
        }
        // A null config from GetLevel itself, not only the maxLevel cut-off, also lands here.
        if (conf == null) {
            if (hintIfNotHave) {
                AlertInfo alertInfo = new AlertInfo();
                alertInfo.content = LangConfig.Current.GetLangByKey("level.unlock");
                ShowAlert(PopupPanelType.Alert_LevelLocked, alertInfo);
            }
            return;
        }

        // The LevelConfig object becomes the panel's data, and the caller's way type controls the
        // show animation.
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelStart>();
        animInfo.data = conf;
        animInfo.wayType = wayType;


        ShowBox(animInfo);
    }

    /// <summary>
    /// Hide counterpart of ShowStartBox; trackV4 lets the caller attach an extra tracking string.
    /// </summary>
    public void HideStartBox(PopupPanel popup, PopupPanelWayType wayType, PopupPanelCloseType closeType, string trackV4 = "") {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelStart>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = trackV4;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region LevelRequirePreview

    /// <summary>
    /// Shows the preview with defaults only; no data is passed.
    /// </summary>
    public void ShowLevelRequirePreviewBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelRequirePreview>();

        ShowBox(animInfo);
    }

    /// <summary>
    /// Records usertouch as the close type, the same as the other argument-less hide helpers.
    /// </summary>
    public void HideLevelRequirePreviewBox(PopupPanel popup) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelRequirePreview>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region CongratulationTip

    /// <summary>
    /// Shows the tip with defaults only; the URL filter means it appears at most once per level UI.
    /// </summary>
    public void ShowCongratulationTip() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CongratulationTip>();

        ShowBox(animInfo);
    }

    public void HideCongratulationTip(PopupPanel popup) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CongratulationTip>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region EvaluationBox

    /// <summary>
    /// Shows the evaluation box with defaults only; no data is attached.
    /// </summary>
    public void ShowEvaluationBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<EvaluationBox>();

        ShowBox(animInfo);
    }

    public void HideEvaluationBox(PopupPanel popup) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<EvaluationBox>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region CheatBox

    /// <summary>
    /// Shows the cheat panel with defaults only; the tracking value comes from
    /// CreateDefaultPopupPanelAnimInfo.
    /// </summary>
    public void ShowCheatBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CheatPanel>();

        ShowBox(animInfo);
    }

    public void HideCheatBox(PopupPanel popup) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CheatPanel>();
        animInfo.trackV3 = (int)PopupPanelCloseType.usertouch;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region EndWin

    /// <summary>
    /// The level-success info is attached as the panel's data.
    /// </summary>
    public void ShowEndWinBox(LevelSuccInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelSucc>();
        animInfo.data = data;

        ShowBox(animInfo);
    }

    /// <summary>
    /// trackV4 is required here, unlike most hide helpers where it is optional.
    /// </summary>
    public void HideEndWinBox(PopupPanel popup, PopupPanelCloseType closeType, string trackV4) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelSucc>();
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = trackV4;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region FailAdBox
    /// <summary>
    /// Shows the fail-ad box with defaults; no data is passed.
    /// </summary>
    public void ShowFailAdBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FailAdBox>();

        ShowBox(animInfo);
    }

    /// <summary>
    /// The caller's way type and close type go into the fresh hide request.
    /// </summary>
    public void HideFailAdBox(PopupPanel popup, PopupPanelWayType wayType, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FailAdBox>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region EndBox

    /// <summary>
    /// The start prop is boxed into data; the default is StartPropType.None.
    /// </summary>
    public void ShowEndBox(StartPropType startProp = StartPropType.None) {
        // When the interstitial slot for level failure is open, the ad-show event is raised before
        // the box request. It is raised even if ShowBox then drops the request as a repeated URL.
        var interstitialAdConfig = AdManager.Instance.GetAdConfig(AdSlot.interstitialLevelFail);
        if (interstitialAdConfig.Open) {
            EventManager.ExecuteEvent(TTEvent.OnAdShow.ToString(), AdEntry.interstitialAd_LevelFail);
        }

        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelFail>();
        animInfo.data = startProp;

        ShowBox(animInfo);
    }

    /// <summary>
    /// Hide counterpart of ShowEndBox; the way type and close type both come from the caller.
    /// </summary>
    public void HideEndBox(PopupPanel popup, PopupPanelWayType wayType, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelFail>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region ChristmasRetryBox
    /// <summary>
    /// Shows the retry box with defaults only.
    /// </summary>
    public void ShowChristmasLevelRetryBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelRetryBox>();
        ShowBox(animInfo);
    }

    public void HideChristmasLevelRetryBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelRetryBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region Add5

    /// <summary>
    /// Shows the add-steps box with defaults only.
    /// </summary>
    public void ShowAdd5Box() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AddFiveStep>();

        ShowBox(animInfo);
    }

    /// <summary>
    /// Stores the caller's close type in trackV3 before hiding.
    /// </summary>
    public void HideAdd5Box(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AddFiveStep>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region QuitConfirm

    /// <summary>
    /// Shows with SLIDE_DOWN, and HideQuitConfirmBox uses SLIDE_DOWN too.
    /// </summary>
    public void ShowQuitConfirmBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<QuitConfirm>();
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        ShowBox(animInfo);
    }

    public void HideQuitConfirmBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<QuitConfirm>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region ConnectFailBox

    /// <summary>
    /// The connection-failure info is attached unchanged as the panel's data.
    /// </summary>
    public void ShowConnectFailBox(ConnectFailBoxInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ConnectFailBox>();
        animInfo.data = info;

        ShowBox(animInfo);
    }

    public void HideConnectFailBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ConnectFailBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region DailyBonus

    /// <summary>
    /// Shows the daily bonus box with defaults only.
    /// </summary>
    public void ShowDailyBonus() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<UIDailyBonus>();

        ShowBox(animInfo);
    }

    public void HideDailyBonus(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<UIDailyBonus>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region SkipQuestBox

    /// <summary>
    /// The skip-quest box and the quest-completed box below both use defaults only, with no data.
    /// </summary>
    public void ShowSkipQuestBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SkipQuestBox>();

        ShowBox(animInfo);
    }

    public void HideSkipQuestBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SkipQuestBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region QuestCompletedBox

    public void ShowQuestCompletedBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<QuestCompeletedBox>();

        ShowBox(animInfo);
    }

    public void HideQuestCompletedBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<QuestCompeletedBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region Mail

    /// <summary>
    /// The three ask-for-email variants each load their own prefab and carry their own tracking
    /// type, and each hide helper records only the close type.
    /// </summary>
    public void ShowAskForEmailFB() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByFaceBookPanel>();

        ShowBox(animInfo);
    }

        public void HideAskForEmailFB(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByFaceBookPanel>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    public void ShowAskForEmailInput() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByInputPanel>();

        ShowBox(animInfo);
    }

    public void HideAskForEmailInput(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByInputPanel>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    public void ShowAskForEmailAuto() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByAutoPanel>();

        ShowBox(animInfo);
    }

    public void HideAskForEmailAuto(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AskForEmailByAutoPanel>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows the mail reward box with defaults; no reward data is passed from here.
    /// </summary>
    public void ShowMailReward() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MailBonusReward>();

        ShowBox(animInfo);
    }

    public void HideMailReward(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MailBonusReward>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region FriendAwardBox

    /// <summary>
    /// Shows the friend award box with defaults only.
    /// </summary>
    public void ShowFriendAward() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FriendAwardBox>();

        ShowBox(animInfo);
    }

    /// <summary>
    /// The accept and invite counts are stored as strings in trackV4 and trackV5 respectively.
    /// </summary>
    public void HideFriendAward(PopupPanel popup, PopupPanelCloseType closeType, int acceptCount, int inviteCount) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FriendAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = string.Format("{0}", acceptCount);
        animInfo.trackV5 = string.Format("{0}", inviteCount);

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region ShareBox

    /// <summary>
    /// The share type enum is boxed into data.
    /// </summary>
    public void ShowShareBox(ShareType type) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ShareBox>();
        animInfo.data = type;

        ShowBox(animInfo);
    }

    public void HideShareBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ShareBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region LtsBox

    /// <summary>
    /// trackV4 holds the numeric show type and trackV5 the sale type string.
    /// </summary>
    public void ShowLtsBox(int showType, string ltsType = "", LimitedTimeSaleBoxInfo info = null) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LimitedTimeSaleBox>();
        animInfo.trackV4 = showType.ToString();
        animInfo.trackV5 = ltsType;

        // When info is supplied, its type field is overwritten with showType before it is
        // attached, so the caller's object is changed. Without info, no data is set.
        if (info != null) {
            info.type = showType;
            animInfo.data = info;
        }

        ShowBox(animInfo);
    }

    /// <summary>
    /// Only the sale type string is passed on hide; trackV4 stays unset.
    /// </summary>
    public void HideLtsBox(PopupPanel popup, PopupPanelCloseType closeType, string ltsType = "") {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LimitedTimeSaleBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV5 = ltsType;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region AchievementAwardBox

    /// <summary>
    /// The award info is attached as data.
    /// </summary>
    public void ShowAchievementAwardBox(GotAwardBoxInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AchievementAwardBox>();
        animInfo.data = info;

        ShowBox(animInfo);
    }

    /// <summary>
    /// The caller supplies trackV4 directly.
    /// </summary>
    public void HideAchievementAwardBox(PopupPanel popup, PopupPanelCloseType closeType, string v4) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<AchievementAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.trackV4 = v4;

        popup.HidePopupPanel(animInfo);
    }

    #endregion

    #region InstancePilipopup
    /// <summary>
    /// Unlike ShowStartBox, a missing config is only logged: the box is still requested, with null
    /// data.
    /// </summary>
    public void ShowInstanceStartBox(int level, PopupPanelWayType wayType) {
        LevelConfig conf = null;
        conf = GameConfig.Instance.GetLevel(level);
        if (conf == null) {
            Debug.LogError("Cant find levelConf for:" + level);
        }

        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelStartBox>();
        animInfo.data = conf;
        animInfo.wayType = wayType;

        ShowBox(animInfo);
    }

    /// <summary>
    /// The caller chooses the hide way type and close type.
    /// </summary>
    public void HideInstanceStartBox(PopupPanel popup, PopupPanelWayType wayType, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelStartBox>();
        animInfo.wayType = wayType;
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows the try-again panel with defaults only.
    /// </summary>
    public void ShowInstanceTryAgainBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelFailPanel>();

        ShowBox(animInfo);
    }

    public void HideInstanceTryAgainBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelFailPanel>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Slides up on show, and the matching hide helper slides down.
    /// </summary>
    public void ShowLevelActivityStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelActivityStartPanel>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;

        ShowBox(animInfo);
    }

    public void HideLevelActivityStartBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LevelActivityStartPanel>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows the pass reward box with defaults only.
    /// </summary>
    public void ShowInstancePassRewardBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstancePassRewardBox>();

        ShowBox(animInfo);
    }

    public void HideInstancePassRewardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstancePassRewardBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// The bool is boxed into data; the panel reads what it means.
    /// </summary>
    public void ShowInstanceTimeRewardBox(bool isReplace) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceTimeRewardBox>();
        animInfo.data = isReplace;

        ShowBox(animInfo);
    }

    public void HideInstanceTimeRewardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceTimeRewardBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows the level fail box with defaults only; the success box below follows the same pattern.
    /// </summary>
    public void ShowInstanceLevelFailBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelFailBox>();

        ShowBox(animInfo);
    }

    public void HideInstanceLevelFailBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelFailBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }

    public void ShowInstanceLevelSuccBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelSuccBox>();

        ShowBox(animInfo);
    }

    public void HideInstanceLevelSuccBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<InstanceLevelSuccBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region GetUnLimitEnergyTipBox
    public void ShowGetUnLimitEnergyTipBox() {
    }
    public void HideGetUnLimitEnergyTipBox(PopupPanel popup, PopupPanelCloseType closeType) {
    }
    #endregion

    #region DeepLinkRewardBox
    /// <summary>
    /// The deep-link reward object is attached as data.
    /// </summary>
    public void ShowDeepLinkRewardBox(DeepLinkReward reward) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DeepLinkRewardBox>();
        animInfo.data = reward;
        ShowBox(animInfo);
    }
    public void HideDeepLinkRewardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DeepLinkRewardBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region DeepLinkConnectFaildBox
    /// <summary>
    /// Shows the connect-failed box with defaults only.
    /// </summary>
    public void ShowDeepLinkConnectFailedBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DeepLinkConnectFaildBox>();
        ShowBox(animInfo);
    }

    public void HideDeepLinkConnectFailedBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DeepLinkConnectFaildBox>();
        animInfo.trackV3 = (int)closeType;

        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region UpdateTipsBox
    /// <summary>
    /// The string argument becomes the panel's data; it is not the prefab URL, which still comes
    /// from the defaults.
    /// </summary>
    public void ShowUpdateTipsBox(string url) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<UpdateTipsBox>();
        animInfo.data = url;
        ShowBox(animInfo);
    }

    public void HideUpdateTipsBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<UpdateTipsBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region WeekRaceStartBox

    /// <summary>
    /// Slides up on show and down on hide, like the other start boxes.
    /// </summary>
    public void ShowWeekRaceStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceStartBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }

    public void HideWeekRaceStartBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceStartBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region WeekRaceEndBox

    /// <summary>
    /// Shows with defaults; the prefab comes from the Prefabs/WeekRace path set in the defaults.
    /// </summary>
    public void ShowWeekRaceEndBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceEndBox>();
        ShowBox(animInfo);
    }

    public void HideWeekRaceEndBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceEndBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region WeekRaceGetChanceBox

    /// <summary>
    /// Shows with defaults and no data, from the week-race prefab path.
    /// </summary>
    public void ShowWeekRaceGetChanceBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceGetChanceBox>();

        ShowBox(animInfo);
    }

    public void HideWeekRaceGetChanceBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceGetChanceBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region WeekRaceRewardBox

    /// <summary>
    /// The reward info is attached as data.
    /// </summary>
    public void ShowWeekRaceRewardBox(WeekRaceRewardInfo rewardInfo) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceRewardBox>();
        animInfo.data = rewardInfo;

        ShowBox(animInfo);
    }

    public void HideWeekRaceRewardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<WeekRaceRewardBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region LoadingPanel
    /// <summary>
    /// Goes through ShowBox, so it is dropped if the loading panel's URL was already requested
    /// since the last level UI event.
    /// </summary>
    public void ShowLoadingPanel() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LoadingPanel>();
        ShowBox(animInfo);
    }
    /// <summary>
    /// Uses ShowBoxBringToFront, which ignores the URL filter, so the loading panel can be shown
    /// again and raised above its siblings.
    /// </summary>
    public void ShowLoadingPanelBringToFront() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LoadingPanel>();
        ShowBoxBringToFront(animInfo);
    }

    /// <summary>
    /// A null popup is ignored, so calling this when no loading panel exists does nothing.
    /// </summary>
    public void HideLoadingPanel(PopupPanel popup, PopupPanelCloseType closeType) {
        if (popup != null) {
            PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LoadingPanel>();
            animInfo.trackV3 = (int)closeType;
            popup.HidePopupPanel(animInfo);
        }
    }
    #endregion

    #region DownloadBox
    /// <summary>
    /// The download info is attached as data.
    /// </summary>
    public void ShowDownloadPanel(DownloadBoxInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DownloadBox>();
        animInfo.data = info;
        ShowBox(animInfo);
    }

    /// <summary>
    /// Guards against a null popup, in the same way as HideLoadingPanel.
    /// </summary>
    public void HideDownloadPanel(PopupPanel popup, PopupPanelCloseType closeType) {
        if (popup != null) {
            PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<DownloadBox>();
            animInfo.trackV3 = (int)closeType;
            popup.HidePopupPanel(animInfo);
        }
    }
    #endregion

    #region MagicLampBox
    /// <summary>
    /// The lamp info is attached as data.
    /// </summary>
    public void ShowMagicLampBox(MagicLampInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MagicLampBox>();
        animInfo.data = info;
        ShowBox(animInfo);
    }

    /// <summary>
    /// Does nothing when the popup is null.
    /// </summary>
    public void HideMagicLampBox(PopupPanel popup, PopupPanelCloseType closeType) {
        if (popup != null) {
            PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MagicLampBox>();
            animInfo.trackV3 = (int)closeType;
            popup.HidePopupPanel(animInfo);
        }
    }
    #endregion

    #region FreeGiftBox
    /// <summary>
    /// Slides up on show; the hide helper sets no way type, so the request keeps whatever default
    /// PopupPanelAnimInfo has.
    /// </summary>
    public void ShowFreeGiftBox(FreeGiftBoxParam giftParam) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FreeGiftBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        animInfo.data = giftParam;
        ShowBox(animInfo);
    }

    public void HideFreeGiftBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<FreeGiftBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region SubscribeBox
    /// <summary>
    /// SLIDE_RIGHT is used for both show and hide.
    /// </summary>
    public void ShowPurchaseSubscribeBox(SubscribeParam subParam) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SubscribeBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_RIGHT;
        animInfo.data = subParam;
        ShowBox(animInfo);
    }

    public void HidePurchaseSubscribeBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<SubscribeBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_RIGHT;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region MonopolyEnergyBox
    /// <summary>
    /// Shows with defaults only; the Monopoly award box below follows the same pattern.
    /// </summary>
    public void ShowMonopolyEnergyBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyEnergyBox>();
        ShowBox(animInfo);
    }

    public void HideMonopolyEnergyBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyEnergyBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region MonopolyAwardBox
    public void ShowMonopolyAwardBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyAwardBox>();
        ShowBox(animInfo);
    }
    public void HideMonopolyAwardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyAwardBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region LuckWheelBeforeLevelBox

    /// <summary>
    /// Enters with SLIDE_RIGHT and leaves with SLIDE_LEFT.
    /// </summary>
    public void ShowLuckWheelBeforeLevelBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LuckWheelBeforeLevelBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_RIGHT;
        ShowBox(animInfo);
    }
    public void HideLuckWheelBeforeLevelBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<LuckWheelBeforeLevelBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_LEFT;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region MonopolyStartBox
    /// <summary>
    /// Slides up on show and down on hide.
    /// </summary>
    public void ShowMonopolyStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyStartBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }
    public void HideMonopolyStartBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<MonopolyStartBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region Circus
    /// <summary>
    /// The isAuto flag is wrapped in a new param object, which becomes the panel's data.
    /// </summary>
    public void ShowCircusLotteryBox(bool isAuto) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLotteryBox>();
        CircusLotteryBoxParamInfo info = new CircusLotteryBoxParamInfo(isAuto);
        animInfo.data = info;
        ShowBox(animInfo);
    }
    public void HideCircusLotteryBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLotteryBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows the circus success box with defaults only.
    /// </summary>
    public void ShowCircusLevelSuccBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLevelSuccBox>();
        ShowBox(animInfo);
    }
    public void HideCircusLevelSuccBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLevelSuccBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region CircusFailBox

    /// <summary>
    /// The failed level number is boxed into data.
    /// </summary>
    public void ShowCircusLevelFailBox(int failLevel) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLevelFailBox>();
        animInfo.data = failLevel;
        ShowBox(animInfo);
    }
    public void HideCircusLevelFailBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<CircusLevelFailBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region SkinChangeBox
    /// <summary>
    /// Slides up on show and down on hide.
    /// </summary>
    public void ShowBalloonSkinChangeBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<BalloonSkinChangeBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }

    public void HideBalloonSkinChangeBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<BalloonSkinChangeBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region TastyCircus

    /// <summary>
    /// Normal way type is set explicitly on both show and hide.
    /// </summary>
    public void ShowTastyCircusAwardBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusAwardBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }

    public void HideTastyCircusAwardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// The pass award info is attached as data, with Normal animation.
    /// </summary>
    public void ShowTastyCircusPassAwardBox(TastyCircusPassAwardInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusPassAwardBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = info;
        ShowBox(animInfo);
    }

    public void HideTastyCircusPassAwardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusPassAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Slides up on show and down on hide.
    /// </summary>
    public void ShowTastyCircusStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusStartBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }

    public void HideTastyCircusStartBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<TastyCircusStartBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region SkinChangeGuideBox
    /// <summary>
    /// The guide box is shown and hidden with Normal animation.
    /// </summary>
    public void ShowSkinChangeGuideBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<BallSkinChangeGuideBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }

    public void HideSkinChangeGuideBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<BallSkinChangeGuideBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenLevelStartTipBox

    /// <summary>
    /// Reversed from the start boxes: it shows with SLIDE_DOWN and hides with SLIDE_UP.
    /// </summary>
    public void ShowHalloweenHatLevelStartTipBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelStartTipBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        ShowBox(animInfo);
    }

    public void HideHalloweenHatLevelStartTipBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelStartTipBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenLevelEndTipBox
    /// <summary>
    /// Same slide pairing as the start tip box, with the end-tip parameters attached as data.
    /// </summary>
    public void ShowHalloweenHatLevelEndTipBox(HalloweenHatLevelEndTipBoxParam data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelEndTipBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        animInfo.data = data;
        ShowBox(animInfo);
    }

    public void HideHalloweenHatLevelEndTipBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelEndTipBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenHatLevelLotteryBox
    /// <summary>
    /// The level-success info is attached as data, with Normal animation.
    /// </summary>
    public void ShowHalloweenHatLevelLotteryBox(LevelSuccInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelLotteryBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = data;
        ShowBox(animInfo);
    }

    public void HideHalloweenHatLevelLotteryBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenHatLevelLotteryBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenPassAwardBox
    /// <summary>
    /// The pass award info is attached as data.
    /// </summary>
    public void ShowHalloweenPassAwardBox(HalloweenPassAwardInfo data) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenPassAwardBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = data;
        ShowBox(animInfo);
    }

    public void HideHalloweenPassAwardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenPassAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenAwardBox
    /// <summary>
    /// Shows and hides with Normal animation and no data.
    /// </summary>
    public void ShowHalloweenAwardBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenAwardBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }

    public void HideHalloweenAwardBox(PopupPanel popup, PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenLotteryBox

    /// <summary>
    /// The isAuto flag is wrapped in a new param object, as in the circus lottery.
    /// </summary>
    public void ShowHalloweenLotteryBox(bool isAuto) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLotteryBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = new HalloweenLotteryBoxParamInfo(isAuto);
        ShowBox(animInfo);
    }
    public void HideHalloweenLotteryBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLotteryBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region HalloweenStartBox
    /// <summary>
    /// Slides up on show and down on hide.
    /// </summary>
    public void ShowHalloweenStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenStartBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }
    public void HideHalloweenStartBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenStartBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }

    /// <summary>
    /// Shows with defaults only; the hide helper records the close type.
    /// </summary>
    public void ShowHalloweenLevelSuccBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLevelSuccBox>();
        ShowBox(animInfo);
    }
    public void HideHalloweenLevelSuccBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLevelSuccBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region Halloween
    /// <summary>
    /// The failed level number is boxed into data.
    /// </summary>
    public void ShowHalloweenLevelFailBox(int failLevel) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLevelFailBox>();
        animInfo.data = failLevel;
        ShowBox(animInfo);
    }
    public void HideHalloweenLevelFailBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<HalloweenLevelFailBox>();
        animInfo.trackV3 = (int)closeType;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region GeneraBox
    /// <summary>
    /// 新框架Pop的模板
    /// </summary>
    public void ShowGeneralBox<T>(PopupPanelWayType wayType = PopupPanelWayType.Normal,object data = null,bool userInfo = false ,string trackV4 = "", string trackV5 = "", string url = "") where T : PopupPanel {
        // Builds the request directly instead of through CreateDefaultPopupPanelAnimInfo, so a new
        // box type needs no branch in that chain.
        var type = typeof(T);
        PopupPanelAnimInfo animInfo = new PopupPanelAnimInfo();
        animInfo.popupPanelType = type;
        // Type.ToString() gives the namespace-qualified name, and Enum.Parse needs a
        // PopupPanelType member with exactly that name; otherwise it throws ArgumentException and
        // nothing is shown.
        animInfo.trackV1 = (PopupPanelType)Enum.Parse(typeof(PopupPanelType),type.ToString());
        // Only an empty string selects the default path. Example: T named FooBox with url "" →
        // "Popup/FooBox". A null url is kept as null.
        animInfo.url = url == string.Empty?string.Format("Popup/{0}",type.ToString()):url;
        animInfo.wayType = wayType;
        animInfo.data = data;
        animInfo.userInfo = userInfo;
        animInfo.trackV4 = trackV4;
        animInfo.trackV5 = trackV5;
        ShowBox(animInfo);
    }
    /// <summary>
    /// Hide counterpart of ShowGeneralBox. It derives trackV1 and the URL the same way, with the
    /// same Enum.Parse requirement on the type name, and attaches no data.
    /// </summary>
    public void HideGeneralBox<T>(T popup,PopupPanelWayType wayType,PopupPanelCloseType closeType,bool userInfo = false, string trackV4 = "",string trackV5 = "",string url = "") where T:PopupPanel {
        var type = typeof(T);
        // The object initializer sets the same fields that ShowGeneralBox assigns one by one, plus
        // the close type in trackV3.
        PopupPanelAnimInfo animInfo = new PopupPanelAnimInfo() {
            popupPanelType = type,
            trackV1 = (PopupPanelType)Enum.Parse(typeof(PopupPanelType),type.ToString()),
            url = url == string.Empty?string.Format("Popup/{0}",type.ToString()):url,
            wayType = wayType,
            trackV3 = (int)closeType,
            userInfo = userInfo,
            trackV4 = trackV4,
            trackV5 = trackV5
        };
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasStartBox
    /// <summary>
    /// Slides up on show and down on hide.
    /// </summary>
    public void ShowChristmasStartBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasStartBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }
    public void HideChristmasStartBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasStartBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasLevelSuccBox
    /// <summary>
    /// The success box also slides up on show and down on hide.
    /// </summary>
    public void ShowChristmasLevelSuccBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelSuccBox>();
        animInfo.wayType = PopupPanelWayType.SLIDE_UP;
        ShowBox(animInfo);
    }
    public void HideChristmasLevelSuccBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelSuccBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasLevelFailBox

    /// <summary>
    /// The fail count is boxed into data, with Normal animation.
    /// </summary>
    public void ShowChristmasLevelFailBox(int failTimes) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelFailBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = failTimes;
        ShowBox(animInfo);
    }
    public void HideChristmasLevelFailBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasLevelFailBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasTaskBox
    /// <summary>
    /// Shows and hides with Normal animation and no data.
    /// </summary>
    public void ShowChristmasTaskBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasTaskBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }
    public void HideChristmasTaskBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasTaskBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ADMaskBox
    /// <summary>
    /// The mask box is shown and hidden with Normal animation.
    /// </summary>
    public void ShowADMaskBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ADMaskBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }
    public void HideADMaskBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ADMaskBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasAwardBox
    /// <summary>
    /// The reward info is attached as data.
    /// </summary>
    public void ShowChristmasAwardBox(ChristmasRewardInfo info) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasAwardBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        animInfo.data = info;
        ShowBox(animInfo);
    }
    public void HideChristmasAwardBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasAwardBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion

    #region ChristmasEnergyBuyBox
    /// <summary>
    /// Shows and hides with Normal animation and no data.
    /// </summary>
    public void ShowChristmasEnergyBuyBox() {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasEnergyBuyBox>();
        animInfo.wayType = PopupPanelWayType.Normal;
        ShowBox(animInfo);
    }
    public void HideChristmasEnergyBuyBox(PopupPanel popup,PopupPanelCloseType closeType) {
        PopupPanelAnimInfo animInfo = CreateDefaultPopupPanelAnimInfo<ChristmasEnergyBuyBox>();
        animInfo.trackV3 = (int)closeType;
        animInfo.wayType = PopupPanelWayType.Normal;
        popup.HidePopupPanel(animInfo);
    }
    #endregion
}
