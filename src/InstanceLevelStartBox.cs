/*
 * Shows the pre-level box for an instance zone level. It reads the LevelConfig from the panel
 * data, titles the box with how many zone levels remain, describes the first goal, draws the
 * progress bar at the next level and lists the level's start props. Prop views are built on the
 * next Update from unlock state, owned counts and this box's selection flags. Tapping a prop
 * toggles it in GameManager's selected start props or opens an unlock alert or a buy box.
 * Confirming spends one energy and loads the level, or sends the player to the energy box when
 * none is left.
 */
using System.Collections.Generic;
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class InstanceLevelStartBox : PopupPanel
{
    public Text title;
    public Text goal;
    public Text goalDesc;
    public InstanceUIProgressBar bar;
    public GameObject[] props;
    public GameObject playButton;

    /// <summary>
    /// Models last passed to SetProps, indexed like props, so onPropTouch can map a tapped view
    /// back to its model.
    /// </summary>
    List<StartPropModel> propDatas;

    List<StartPropType> _startPropList;
    List<StartPropModel> _items;
    /// <summary>
    /// One flag per entry of _startPropList, reset to false on each show and kept in step with
    /// GameManager's selected start props.
    /// </summary>
    List<bool> _itemsSelected;
    int _levelid;
    /// <summary>
    /// Set by InitStartProps; Update rebuilds the prop models once and then clears it.
    /// </summary>
    bool _updateProps;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LevelConfig info = (LevelConfig)_popupPanelAnimInfo.data;
        _levelid = info.id;

        LangConfig lang = LangConfig.Current;

        playButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.play");

        // For example, 5 zone levels with CurMaxLevel 4 leave 1, which uses the singular title;
        // CurMaxLevel 2 leaves 3, which formats the other title with 3.
        int leftLevel = Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.levels.Count - Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel;

        if (leftLevel == 1)
        {
            title.text = lang.GetLangByKey("FiveLevelStart.title1");
        }
        else
        {
            title.text = lang.GetLangByKeyFormat("FiveLevelStart.title", leftLevel);
        }
        
        goal.text = lang.GetLangByKey("FiveLevelStart.goal");
        // Only the first target sets the description, so targets must have at least one entry.
        goalDesc.text = lang.GetLangByKey(GetGoalDescLangKey(info.targets[0].type, info.targets[0].subType));
        UpdateProgress();

        InitStartProps(info);
    }

    string GetGoalDescLangKey(ItemType type, int subType)
    {
        // Any type and subtype pair not matched below keeps the recipe text.
        string key = "FiveLevelStart.recipe";
        if (type == ItemType.Collection)
        {
            key = "FiveLevelStart.bath";
        }
        else if (type == ItemType.Element && subType == (int)ElementType.LA_SHANG_LES)
        {
            key = "FiveLevelStart.notes";
        }
        else if (type == ItemType.Jam)
        {
            key = "FiveLevelStart.jam";
        }
        else if (type == ItemType.Element && subType == (int)ElementType.MOVING_GROUND)
        {
            key = "FiveLevelStart.walking";
        }
        else if (type == ItemType.Element && subType == (int)ElementType.MAKE_PROGRESS_ONLY)
        {
            key = "FiveLevelStart.rabbet";
        }

        return key;
    }

    void InitStartProps(LevelConfig levelConf)
    {
        _updateProps = true;
        _items = new List<StartPropModel>();
        _startPropList = levelConf.startPropList;

        // Earlier selections are cleared in GameManager so its list matches the all-false flags
        // built next.
        Singleton<GameManager>.Instance.ClearSelectedStartProp();
        _itemsSelected = new List<bool>();
        for (int i = 0; i < _startPropList.Count; i++)
        {
            _itemsSelected.Add(false);
        }
    }

    void UpdateProgress()
    {
        // The bar is drawn at the level after CurMaxLevel, the one this box starts.
        int testFlagLevel = Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel + 1;
        bar.UpdateBar(testFlagLevel);
        bar.UpdateButtonDisplay(testFlagLevel);
    }

    void Update()
    {
        if (_updateProps)
        {
            _updateProps = false;
            _items.Clear();
            // Each model carries the current unlock state and owned count, while isUsed comes from
            // the local flags.
            for (int i = 0; i < _startPropList.Count; i++)
            {
                StartPropType type = _startPropList[i];
                bool unlock = Singleton<GameConfig>.Instance.IsStartPropUnlock(type);
                int num = Singleton<GameManager>.Instance.User.GetStartProp(type);
                StartPropModel model = new StartPropModel(type, num);
                model.locked = !unlock;
                model.isUsed = _itemsSelected[i];
                _items.Add(model);
            }
            SetProps(_items);
        }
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

    public void OnClose()
    {
        PopupPanelManager.Current.HideInstanceStartBox(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close);
    }

    public void OnConfirm()
    {
        UserModel user = Singleton<GameManager>.Instance.User;

        // With no energy left the level is not started and the energy box opens instead.
        if (user.EnergyStatus.Energy > 0)
        {
            user.EnergyStatus.ReduceEnergy(1);
            user.GetRecord(ActionType.UseEnergy).IncCountVariation(1);

            Singleton<GameManager>.Instance.EvtelorHelper.StartLevel(_levelid);

            //重新开启战役时，进度归0
            if (Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.resetOnFail)
            {
                Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel = 0;
            }

            // The level scene is requested before the box hides with Recover.
            Singleton<GameManager>.Instance.GotoLevelScene(_levelid, LevelLaunchSource.Instance);
            PopupPanelManager.Current.HideInstanceStartBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.OK);
        }
        else
        {
            // The energy box receives this panel's type, and this box hides with Recover and Goto.
            PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo(typeof(InstanceLevelStartBox)), PopupPanelWayType.Normal);
            PopupPanelManager.Current.HideInstanceStartBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.Goto);
        }
    }

    /// <summary>
    /// Fills props[i] from items[i], so items must not outnumber props; slots past the item count
    /// are hidden, and null slots are skipped in both loops.
    /// </summary>
    public void SetProps(List<StartPropModel> items)
    {
        propDatas = items;
        for (int i = 0; i < items.Count; i++)
        {
            GameObject o = props[i];
            if (o == null)
            {
                continue;
            }
            o.SetActive(true);
            StartPropModel model = items[i];
            Prop view = o.GetComponent<Prop>();
            // The touch handler is registered again on every SetProps call.
            view.RegistTouchHander(onPropTouch);
            view.SetModel(model);
        }

        for (int i = items.Count; i < props.Length; i++)
        {
            GameObject o = props[i];
            if (o == null)
            {
                continue;
            }
            o.SetActive(false);
        }
    }

    void onPropTouch(Prop prop)
    {
        // Finds the tapped view's position in props, and that index picks both its model and its
        // selection flag.
        int index = 0;
        StartPropModel model = new StartPropModel(StartPropType.None, 0);
        //先获取model
        for (int i = 0; i < props.Length; i++)
        {
            GameObject o = props[i];
            Prop view = o.GetComponent<Prop>();
            if (view == prop)
            {
                model = propDatas[i];
                index = i;
                break;
            }
        }

        // An already selected prop is deselected and one is taken off GameManager's selection.
        if (_itemsSelected[index])
        {
            model.isUsed = false;
            _itemsSelected[index] = false;
            prop.SetModel(model);
            Singleton<GameManager>.Instance.ReduceSelectedStartProp(model.type, 1);
            SoundManager.Instance.PropButtonSelect();
        }
        else
        {
            //处理锁定
            if (model.locked)
            {
                // A locked prop shows an alert with the level that unlocks it.
                int num = Singleton<GameConfig>.Instance.startPropUnlockLevel(model.type);
                AlertInfo info = new AlertInfo();
                info.content = LangConfig.Current.GetLangByKeyFormat("levelStart.prop.unlock", num);
                PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_StartPropLocked, info);
            }
            //处理数量不足
            else if (model.num <= 0)
            {
                // With none owned, opens the buy box for one of this prop and hides this box with
                // Recover and Goto.
                PropBuyInfo info = new PropBuyInfo((int) model.type, 1, typeof(InstanceLevelStartBox));
                PopupPanelManager.Current.ShowPropBuyBox(info, PopupPanelWayType.Normal);
                PopupPanelManager.Current.HideInstanceStartBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.Goto);
            }
            else
            {
                // An available prop is marked used, one is added to GameManager's selection and
                // TutoDone is called.
                model.isUsed = true;
                _itemsSelected[index] = true;
                prop.SetModel(model);
                Singleton<GameManager>.Instance.AddSelectedStatrProp(model.type, 1);
                Singleton<TutorManager>.Instance.TutoDone();
                SoundManager.Instance.PropButtonSelect();
            }
        }
    }
}
