/*
 * Runs the eight-level zone activity. It maps activity state onto EightLevelsZoneDataModel and
 * picks the current config row, level and rewards from EightLevelsZoneConfig. The player plays the
 * front stage's levels and then the back stage's. After each attempt, LevelSuccess advances or
 * resets the level index, grants a stage's rewards when its last level is won, and switches
 * stages. It then opens EightLevelsZoneFinishBox, which reads the flags set here. Most properties
 * read the data model and config again on every access.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using Spine.Unity;

public class EightLevelsZoneManager : AbstractActivityManager
{
    public EightLevelsZoneManager()
    {
    }

    public override BaseActivityDataModel GetBaseDataModel()
    {
        return _dataModel;
    }

    public override FunctionType GetFunctionType()
    {
        return FunctionType.EightLevelsZone;
    }

    public override LevelLaunchSource GetLevelLaunchSource()
    {
        return LevelLaunchSource.EightLevelsZone;
    }

    public override int GetUnlockLevel()
    {
        return CommonConfig.eightLevelsZoneEnableLevel;
    }

    public override string GetEntryTitle()
    {
        return LangConfig.Current.GetLangByKey("eightLevelsZone.title");
    }

    public override void OnClickEntry()
    {
        Tracker.Instance.TrackEightLevelsZoneMap(0);
        ShowStartBox();
    }

    public override void ShowStartBox()
    {
        PopupPanelManager.Current.ShowGeneralBox<EightLevelsZoneStartBox>(PopupPanelWayType.SLIDE_UP);
    }

    /// <summary>
    /// 当前关卡状态: 是否前置关卡全部获奖.
    /// </summary>
    public bool PassFront { get; private set; }
    /// <summary>
    /// 当前关卡状态: 是否该活动全部获奖.
    /// </summary>
    public bool PassActivity { get; private set; }

    public int LastLevelIndex { get; private set; }

    /// <summary>
    /// LastLevelIndex keeps the index from before the update for the finish box's progress
    /// animation. A win adds one and grants an energy award; a loss sends the player back to level
    /// 0 of the current stage.
    /// </summary>
    public override void LevelSuccess(bool success)
    {
        LevelSuccessState = success;
        LastLevelIndex = LevelIndex;
        if (success) {
            LevelIndex += 1;
            Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(SysteItemType.Energy, 1, 1), AwardGainType.EightLevelsZone);
        } else {
            LevelIndex = 0;
        }

        // Both flags are cleared on every result, so they are true only for the result that
        // finished a stage.
        PassFront = false;
        PassActivity = false;
        // With 4 levels in the stage, a win at index 3 makes LevelIndex 4, which reaches the
        // count, so the stage's rewards are granted.
        if (LevelIndex >= _levelCountMax)
        {
            Singleton<GameManager>.Instance.User.GainAwards(_currentRewards, AwardGainType.EightLevelsZone, false);
            if (FrontStage) {
                // FrontStage is switched first, so _levelCountMax and the level lists now refer to
                // the back stage, and both indexes restart at 0.
                FrontStage = false;
                LevelIndex = LastLevelIndex = 0;
                PassFront = true;
                Tracker.Instance.TrackEightLevelsZoneGotAward(0);
            } else {
                PassActivity = true;
                CloseActivity();
                Tracker.Instance.TrackEightLevelsZoneGotAward(1);
            }
        }

        PopupPanelManager.Current.ShowGeneralBox<EightLevelsZoneFinishBox>(PopupPanelWayType.Recover);
    }

    #region mono

    public static EightLevelsZoneManager Instance
    {
        get { return Manager.GetManager<EightLevelsZoneManager> (); }
    }

    #endregion

    #region data

    private EightLevelsZoneDataModel _dataModel
    { get { return User.GetDataModel<EightLevelsZoneDataModel>(); } }

    /// <summary>
    /// Looked up by CurrentItemIndex each time; the config clamps that index into range.
    /// </summary>
    public EightLevelsZoneItem ConfigItem
    { get { return ConfigUtils.GetConfig<EightLevelsZoneConfig>().Get(_dataModel.CurrentItemIndex); } }

    public bool FrontStage
    {
        // Stage 0 is the front stage; the setter writes only 0 or 1.
        get { return _dataModel.CurrentStage == 0; }
        private set { _dataModel.CurrentStage = value ? 0 : 1; }
    }

    private int _levelCountMax
    { get { return FrontStage ? ConfigItem._levelIds1.Count : ConfigItem._levelIds2.Count; } }

    public int LevelIndex
    {
        // Clamped from 0 up to and including the stage's level count, so a stored 9 reads as 4 in
        // a four-level stage.
        get { return Mathf.Clamp(_dataModel.CurrentLevelIndex, 0, _levelCountMax); }
        private set { _dataModel.CurrentLevelIndex = value; }
    }

    public int CurrentLevel
    { 
        get 
        {
            return FrontStage ? ConfigItem._levelIds1[LevelIndex] : ConfigItem._levelIds2[LevelIndex];
        }
    }

    private List<SystemAwardItem> _currentRewards
    {
        get
        {
            return FrontStage ? ConfigItem._rewards1 : ConfigItem._rewards2;
        }
    }

    public bool FirstEnter
    {
        get { return _dataModel.FirstEnter; }
        set { _dataModel.FirstEnter = value; }
    }

    public bool LevelSuccessState
    {
        get { return _dataModel.LevelSuccessState; } 
        private set { _dataModel.LevelSuccessState = value; }
    }

    public override bool CheckDailyBox()
    {
        if (base.CheckDailyBox())
        {
            Tracker.Instance.TrackEightLevelsZoneMap(1);
            return true;
        }
        return false;
    }
    #endregion

    public void DisableBeikeGift(SkeletonGraphic skeleton)
    {
        skeleton.raycastTarget = false;
        skeleton.transform.localPosition -= new Vector3(5, 0, 0);
        skeleton.AnimationState.SetAnimation(0, "beike_2", false);
    }

    /// <summary>
    /// Target is taken out before the skeleton is scaled to 1.25 and then put back, so the reward
    /// icons under it keep their world size. The skeleton then moves 25 units right.
    /// </summary>
    public void SetFishGiftAnim(SkeletonGraphic skeleton)
    {
        Transform parent = skeleton.transform.FindChild("Target");
        parent.SetParent(skeleton.transform.parent);
        skeleton.transform.localScale = new Vector2(1.25f, 1.25f);
        parent.SetParent(skeleton.transform);
        skeleton.AnimationState.SetAnimation(0, "yuhezi_1", true);
        skeleton.transform.localPosition += new Vector3(25f, 0f, 0f);
    }
}
