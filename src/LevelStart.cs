/*
 * Runs the pre-level popup. On show, it reads the LevelConfig from the popup data, stores the
 * level id statically, and picks the normal or hard layout. It also shows the earned stars and the
 * target image and resets the start-prop selection. Prop slots are rebuilt lazily: the
 * UserStartProps binding and the show step only raise a flag, and Update rebuilds the models from
 * the config list, the user's counts and the selection flags before handing them to SetProps.
 * OnPlay spends one energy and loads the level, or diverts to the energy box when energy is zero.
 */
using QuabeRex;
using QuabeRex.Actions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelStart : PopupPanel, UICacheInfo
{
    public Text boostersText;
    public Text levelNumLabel;
    public Text levelNumLabel_Hard;
    public Button goBtn;
    public Image[] stars;
    public GameObject[] props;
    public LevelImageItem[] images;
    /// <summary>
    /// Passed to LimitedPropMgr.UpdateLimitedProps every frame from Update, whether or not the
    /// start props changed.
    /// </summary>
    public List<LimitedPropObj> limitedProps;
    /// <summary>
    /// The list last passed to SetProps; onPropTouch indexes it by slot position, so its order must
    /// match props.
    /// </summary>
    List<StartPropModel> propDatas;
    List<StartPropType> _startPropList;
    List<StartPropModel> _items;
    /// <summary>
    /// Parallel to _startPropList: entry i is the selection state of slot i, and it outlives
    /// rebuilds so a count change does not drop a selection.
    /// </summary>
    List<bool> _itemsSelected;
    public GameObject panelBack;
    public GameObject panelBack_Hard;
    public GameObject panelTop;
    public GameObject panelTop_Hard;
    public GameObject levelLabel;
    public GameObject halloweenObj;
    /// <summary>
    /// Static so LevelId can be read without an instance; it keeps the last shown level after the
    /// popup hides.
    /// </summary>
    private static int _levelid = 0; //关卡号

    /// <summary>
    /// Set by the binding callback and on show, and cleared by Update, so several changes within
    /// one frame cause a single rebuild.
    /// </summary>
    bool _updateProps;

    const string TUTOR_START_NAME = "start";
    private bool isHardLevel = false;

    public static int LevelId
    {
        get
        {
            return _levelid;
        }
    }

    private void OnTutorDone(GameObject obj)
    {
        TutorManager.Instance.TutoDone();
    }

    #region UICacheInfo

    /// <summary>
    /// Registers as a Box holder that is not cached globally, with this component's own game object
    /// as the cached object.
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
        return this.gameObject;
    }

    #endregion

    /// <summary>
    /// Resolves through the UIManager cache, so it returns the instance that Awake registered.
    /// </summary>
    public static LevelStart Current
    {
        get
        {
            return UIManager.Instance.GetCacheGameObject<LevelStart>();
        }
    }

    protected override void Awake()
    {
        // When the cache refuses this instance, base.Awake, the text setup, the hiding and the
        // binding are all skipped.
        if (!UIManager.Instance.AddCacheGameObject<LevelStart>(this))
        {
            return;
        }
        base.Awake();
        LangConfig lang = LangConfig.Current;
        boostersText.text = lang.GetLangByKey("levelstart.boosters");
        goBtn.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.play");
        gameObject.SetActive(false);

        // Paired with the UnbindProp call in OnDestroy.
        ModelBinder.BindProp(ModelPropKey.UserStartProps.ToString(), OnStartPropsChanged);
    }

    protected override void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserStartProps.ToString(), OnStartPropsChanged);
        base.OnDestroy();
    }

    private void OnStartPropsChanged(System.Object changeValue)
    {
        // Only raises the flag; the rebuild is deferred to Update.
        _updateProps = true;
    }

    void Update()
    {
        if (_updateProps)
        {
            _updateProps = false;
            _items.Clear();

            // Builds one model per configured prop type, taking its lock state from the unlock
            // level and its selection from _itemsSelected. For example, types [A,B] with flags
            // [false,true] give B isUsed = true.
            for (int i = 0; i < _startPropList.Count; i++)
            {
                StartPropType id =  _startPropList[i];
                bool isUnlocked = GameConfig.Instance.IsStartPropUnlock(id, LevelStart._levelid);
                int num = GameManager.Instance.User.GetStartProp(id, true);
                StartPropModel item = new StartPropModel(id, num);
                item.locked = !isUnlocked;
                item.isUsed = _itemsSelected[i];
                _items.Add(item);
            }
            SetProps(_items);
        }
        LimitedPropMgr.UpdateLimitedProps(limitedProps);
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // The popup data must be a LevelConfig, or the cast throws.
        LevelConfig config = (LevelConfig)_popupPanelAnimInfo.data;

        _levelid = config.id;
        // SetLevel also shows the RankBar, which OnHideEffectStart hides again.
        SetLevel(_levelid);

        HardLevelItem hlItem;
        // The hard layout applies only when an entry keyed by the level id string exists and its
        // passRate is below its hardRate. For example, passRate 0.2 and hardRate 0.3 give the hard
        // panels, while a missing entry or passRate >= hardRate gives the normal panels.
        HardLevelConfig.Current.items.TryGetValue(_levelid.ToString(), out hlItem);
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

        // The first rebuild needs _items and _itemsSelected; both are created further down this
        // method, before any later Update.
        _updateProps = true;

        LevelStatus status = GameManager.Instance.User.GetLevelStatus(_levelid, true);
        SetStar(status.Stars);

        LevelImageType levelImageType = LevelImageType.Default;
        // Only the first target chooses the image; with no targets every image shows Default.
        if (config.targets != null && config.targets.Count > 0)
        {
            TargetConfig target = config.targets[0];
            levelImageType = LevelImageItem.GetImageType(target.type, target.subType);
        }
        for (int i = 0; i < images.Length; i++)
        {
            images[i].UpdateView(levelImageType);
        }

        _items = new List<StartPropModel>();
        _startPropList = config.startPropList;
        // Clears the manager's selection so nothing carries over from an earlier opening;
        // _itemsSelected is reset to all false to match.
        GameManager.Instance.ClearSelectedStartProp();

        _itemsSelected = new List<bool>();
        for (int i = 0; i < _startPropList.Count; i++)
        {
            _itemsSelected.Add(false);
        }

        // The tutorial targets the go button and the first three prop slots, so props needs at
        // least three entries.
        TutorObj tutor = new TutorObj(TUTOR_START_NAME);
        tutor.AddObject(TUTOR_START_NAME, goBtn.gameObject);
        tutor.AddObject("startStrip", props[0].gameObject);
        tutor.AddObject("startSquare", props[1].gameObject);
        tutor.AddObject("startColor", props[2].gameObject);
        TutorManager.Instance.Register(TUTOR_START_NAME, tutor);
        // Clicking the go button marks the tutorial step done.
        EventTriggerListener.Get(goBtn.gameObject).onClick += OnTutorDone;
        //关卡号传递过去 引导
        TutorManager.Instance.CheckActive(1, 0.5f, _levelid, -1);


        mainContent.localScale = new Vector3(1,1,1);
        if (halloweenObj != null)
        {
            // The optional Halloween marker is shown only for hat levels under the Map judgment.
            halloweenObj.SetActive(HalloweenHatLevelMgr.IsHatLevel(_levelid, HalloweenHatLevelMgr.HatLevelJudgmentType.Map));
        }
    }

    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        // Undoes the show step: hides the RankBar shown by SetLevel and unregisters the tutorial.
        RankBar.Current.Hide();
        TutorManager.UnRegist(TUTOR_START_NAME);
    }

    public void SetLevel(int lv)
    {
        levelNumLabel.text = lv.ToString();
        levelNumLabel_Hard.text = lv.ToString();
        RankBar.Current.Show(lv);
    }

    /// <summary>
    /// A star count maps onto the icons. For example, 2 shows the first two and hides the third,
    /// while values above 3 still show all three.
    /// </summary>
    public void SetStar(int star)
    {
        stars[0].gameObject.SetActive(star > 0);
        stars[1].gameObject.SetActive(star > 1);
        stars[2].gameObject.SetActive(star > 2);
    }

    public void OnPlay()
    {
        UserModel user = GameManager.Instance.User;
        // Only levels up to one past CurrMaxLevel can start. For example, with CurrMaxLevel 10,
        // level 11 plays and level 12 just closes.
        if (_levelid > user.CurrMaxLevel + 1)
        {
            OnClose();
            return;
        }

        if (user.EnergyStatus.Energy > 0)
        {
            user.EnergyStatus.ReduceEnergy(1);
            user.GetRecord(ActionType.UseEnergy).IncCountVariation(1, true);

            // The level start is reported before the scene load is requested and the box is hidden
            // with the OK close type.
            GameManager.Instance.EvtelorHelper.StartLevel(_levelid);

            GameManager.Instance.GotoLevelScene(_levelid);

            PopupPanelManager.Current.HideStartBox(this, PopupPanelWayType.Recover,PopupPanelCloseType.OK, String.Empty);
        }
        else
        {
            // With no energy, closes with the Energy goto source, then opens the energy box with
            // LevelStart as its origin.
            PopupPanelManager.Current.HideStartBox(this, PopupPanelWayType.Recover,PopupPanelCloseType.Goto, LevelStartGotoType.Energy.ToString());

            EnergyBoxInfo energyBoxInfo = new EnergyBoxInfo(typeof(LevelStart));
            PopupPanelManager.Current.ShowEnergyBox(energyBoxInfo);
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
        // Always clears the selection, but while a tutorial is active the box stays open.
        GameManager.Instance.ClearSelectedStartProp();
        if (!TutorManager.isTutorAct())
        {
            if (GameManager.Instance.isLevelScene())
            {
                GameManager.Instance.GotoMapScene();
            }
            PopupPanelManager.Current.HideStartBox(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close, String.Empty);
        }
    }

    // For prop functions
    public void SetProps(List<StartPropModel> items)
    {
        // Slot i receives items[i], and null slots are skipped. items.Count must not exceed
        // props.Length, or props[i] goes out of range.
        propDatas = items;
        for (int i = 0; i < items.Count; i++)
        {
            GameObject obj = props[i];
            if (obj == null)
            {
                continue;
            }
            obj.SetActive(true);
            StartPropModel item = items[i];

            Prop prop = obj.GetComponent<Prop>();
            prop.RegistTouchHander(onPropTouch);
            prop.SetModel(item);

        }
        // Hides the slots left over beyond the item count.
        for (int i = items.Count; i < props.Length; i++)
        {
            GameObject obj = props[i];
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }

    void onPropTouch(Prop prop)
    {
        // The tapped Prop is found by comparing components; if none matches, index stays 0 and
        // model stays the None placeholder.
        int index = 0;
        StartPropModel model = new StartPropModel(StartPropType.None, 0);
        for (int i = 0; i < props.Length; i++)
        {
            GameObject obj = props[i];
            Prop p = obj.GetComponent<Prop>();
            if (p == prop)
            {
                model = propDatas[i];
                index = i;
                break;
            }
        }

        // Deselecting is checked first, so a selected prop can always be cleared even if its lock
        // or count has changed since.
        if (_itemsSelected[index])
        {
            model.isUsed = false;
            _itemsSelected[index] = false;
            prop.SetModel(model);
            GameManager.Instance.ReduceSelectedStartProp(model.type, 1);
            SoundManager.Instance.PropButtonSelect();
        }
        else if (model.locked)
        {
            // The alert text formats the prop's unlock level into the localized message.
            int propUnLcokLv = GameConfig.Instance.startPropUnlockLevel(model.type);
            AlertInfo info = new AlertInfo();
            info.content = string.Format(LangConfig.Current.GetLangByKey("levelStart.prop.unlock"), propUnLcokLv);
            PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_StartPropLocked, info);
        }
        else if (model.num <= 0)
        {
            // With no stock, opens the buy box for one unit and hides the start box under the
            // PropBuy goto source.
            PropBuyInfo info = new PropBuyInfo((int)model.type, 1, typeof(LevelStart));
            PopupPanelManager.Current.ShowPropBuyBox(info);
            PopupPanelManager.Current.HideStartBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.Goto, LevelStartGotoType.PropBuy.ToString());
        }
        else
        {
            model.isUsed = true;
            _itemsSelected[index] = true;
            prop.SetModel(model);
            // Counts the prop in the manager's selection; ReduceSelectedStartProp above undoes
            // this.
            GameManager.Instance.AddSelectedStatrProp(model.type, 1);
            TutorManager.Instance.TutoDone();
            SoundManager.Instance.PropButtonSelect();
        }
    }
}
