/*
 * Shows the level-failed popup and manages the start props the player can pick for a retry.
 * OnShowEffectStart sets the labels, the level number and the normal or hard styling. It also
 * takes the free start prop from the popup data and builds _itemsSelected, one flag per entry of
 * _startPropList. Update rebuilds the prop models whenever _updateProps is set, either by showing
 * the panel or by the bound start-prop value changing. Prop touches keep _itemsSelected and
 * GameManager's selected props in step. Replay spends energy and relaunches, while close clears
 * the selection and returns to the map.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

public class LevelFail : PopupPanel {

    /// <summary>
    /// Static, so the value outlives the panel; it is refreshed from the level config on each show
    /// and read by replay and the unlock checks in Update.
    /// </summary>
    private static int _levelid = 0;
    public static int LevelId {
        get { return _levelid; }
    }
	
	public Text des = null;
	public Button replayButton = null;
	public Text levelNumLabel;
    public Text levelNumLabel_Hard;
	public LevelImageItem[] images;
	public GameObject[] requires;
	public GameObject[] props;

    private bool _isNormalMode; // level 在主线上？
    private bool isHardLevel;

    public GameObject panelBack;           //变红面板
    public GameObject panelBack_Hard;
    public GameObject panelTop;            //黄色面板磁悬浮
    public GameObject panelTop_Hard;
    public GameObject levelLabel;

    protected override void Awake() {
		base.Awake();
        // The callback only raises a flag, so any change to the bound start-prop value is applied
        // on the next Update rather than mid-notification.
        ModelBinder.BindProp(ModelPropKey.UserStartProps.ToString(), OnStartPropsChanged);
	}

	protected override void OnDestroy() {
		// Mirrors the binding in Awake so the model stops calling back into a destroyed panel.
		ModelBinder.UnbindProp(ModelPropKey.UserStartProps.ToString(), OnStartPropsChanged);
        base.OnDestroy();
	}
	
	private bool _updateProps = false;
	private void OnStartPropsChanged(object changeValue) {
		this._updateProps = true;
	}
	
	/// <summary>
	/// Rebuilds every prop model from scratch: lock state comes from the unlock check for _levelid,
	/// the count from the user's stock, and isUsed from the same index of _itemsSelected, so that
	/// list must stay parallel to _startPropList.
	/// </summary>
	private void Update() {
		if (this._updateProps) {
			this._updateProps = false;
			this._items.Clear();
			for (int i = 0; i < this._startPropList.Count; i++) {
				StartPropType propType = this._startPropList[i];
				bool unlock = GameConfig.Instance.IsStartPropUnlock(propType, _levelid);
				int amount = GameManager.Instance.User.GetStartProp(propType);
				StartPropModel propModel = new StartPropModel(propType, amount);
				propModel.locked = !unlock;
				propModel.isUsed = this._itemsSelected[i];
				this._items.Add(propModel);
			}
			this.SetProps(this._items);
		}
	}

    protected override void OnShowEffectStart() {
        base.OnShowEffectStart();

        // Decided anew on each show; it picks the replay button text here and also governs the
        // rank bar and what OnReplay does.
        this._isNormalMode = GameManager.Instance.levelPlaySource == LevelLaunchSource.Normal;
		LangConfig lang = LangConfig.Current;
		if (_isNormalMode) {
			this.replayButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.tryagain");
		}
		else {
            this.replayButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.goBack");
        }
		this.des.text = lang.GetLangByKey("levelFailed.des");
        // For Instance launches, currLevel is passed through the activity helper to get the number
        // shown and used for the hard-level lookup.
        int showlv = GameManager.Instance.currLevel;
        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Instance) {
            showlv = InstanceZoneActivityHelper.Instance.GetLogicLevel(GameManager.Instance.currLevel);
        }

        //设定圣诞活动显示等级不一样
        if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Christmas) {
        // The Christmas label shows the level after the highest one reached, for example MaxLevel
        // 4 gives "5".
        int xstlv = GameManager.Instance.User.GetDataModel<ChristmasDataModel>().MaxLevel+1;
            this.levelNumLabel.text = string.Format("{0}", xstlv);
            this.levelNumLabel_Hard.text = string.Format("{0}", xstlv);              //设定
        } else {
            this.levelNumLabel.text = string.Format("{0}", showlv);
            this.levelNumLabel_Hard.text = string.Format("{0}", showlv);              //设定
        }
        

        if (_isNormalMode) {
            RankBar.Current.Show(GameManager.Instance.currLevel);
        }
		
		HardLevelItem his;
		// On a miss his stays null. Because the else binds to the inner if, neither branch runs
		// and the panels keep their current active state.
		HardLevelConfig.Current.items.TryGetValue(showlv.ToString(), out his);

		if(his != null)
		if (his.passRate < his.hardRate)
		{
			isHardLevel = true;

			panelBack.SetActive(false);
			panelBack_Hard.SetActive(true);
			panelTop.SetActive(false);
			panelTop_Hard.SetActive(true);
			levelNumLabel.gameObject.SetActive(false);
			levelNumLabel_Hard.gameObject.SetActive(true);
			levelLabel.SetActive(false);
		}
		else
		{
            isHardLevel = false;

            panelBack.SetActive(true);
			panelBack_Hard.SetActive(false);
			panelTop.SetActive(true);
			panelTop_Hard.SetActive(false);
            levelNumLabel.gameObject.SetActive(true);
            levelNumLabel_Hard.gameObject.SetActive(false);
            levelLabel.SetActive(true);
        }


        // The popup data carries the prop granted for free; it is kept in LevelFailAdMgr so
        // onPropTouch can lock it and OnClose can reset it.
        LevelFailAdMgr.freeStartProp = (StartPropType)this._popupPanelAnimInfo.data;
        
		LevelModel level = LevelController.Current.level;
		LevelImageType type = LevelImageType.Default;
		if (level != null && level.targets != null && level.targets.Count > 0) {
			type = LevelImageItem.GetImageType(level.targets[0].type, level.targets[0].subType);
		}
        for(int i = 0; i < this.images.Length; i++) {
        	LevelImageItem item = this.images[i];
        	item.UpdateView(type);
        }
		
		this._updateProps = true;
		_items = new List<StartPropModel>();
		// Without a config, _levelid and _startPropList keep their values from the previous show;
		// a null list becomes empty so the loop below runs zero times.
		LevelConfig levelConfig = GameConfig.Instance.GetLevel(GameManager.Instance.currLevel);
		if (levelConfig != null) {
			_levelid = levelConfig.id;
			this._startPropList = levelConfig.startPropList;
		}
		// The selection is emptied first and only the free prop is added back, so GameManager's
		// selected props match _itemsSelected.
		GameManager.Instance.ClearSelectedStartProp();
		_itemsSelected = new List<bool>();
		if (this._startPropList == null) {
			this._startPropList = new List<StartPropType>();
		}
		for (int i = 0; i < this._startPropList.Count; i++) {
			StartPropType propType = this._startPropList[i];
			if (propType == LevelFailAdMgr.freeStartProp) {
				_itemsSelected.Add(true);
				GameManager.Instance.AddSelectedStatrProp(propType);
			}
			else {
				_itemsSelected.Add(false);
			}
		}

        // 播放 level fail的背景音乐
        SoundManager.Instance.PlayLevelFailBGM();

        // The failure result is reported only after the panel and prop selection are set up.
        LevelController.Current.LevelSuccOrFail(LevelLogResult.Failed);
    }
	
	protected override void OnHideEffectStart() {
		// Pairs with the rank bar Show in OnShowEffectStart, using the mode recorded at that show.
		if (_isNormalMode) {
			RankBar.Current.Hide();
		}

		base.OnHideEffectStart();
	}
	
	/// <summary>
	/// The back key behaves like close, leaving for the map; if the base refuses, nothing happens
	/// and false is returned.
	/// </summary>
	public override bool CanEscape() {
		if (!base.CanEscape()) {
			return false;
		}
		this.OnClose();
		return true;
	}

	/// <summary>
	/// Fills the require slots in target order and hides the rest; reqs must not hold more entries
	/// than requires has slots.
	/// </summary>
	public void SetRequires(List<TargetModel> reqs) {
		for (int i = 0; i < reqs.Count; i++) {
			GameObject gobj = this.requires[i];
			gobj.SetActive(true);
			TargetModel target = reqs[i];
			Require require = gobj.GetComponent<Require>();
			require.InitView(RequireType.LevelFailed, target);
			Debug.Log("[fail req]>> " + target.isComplete);
		}
		for (int i = reqs.Count; i < this.requires.Length; i++) {
			GameObject gobj = this.requires[i];
			gobj.SetActive(false);
		}
	}

	/// <summary>
	/// With CurrMaxLevel 10, a _levelid of 12 only closes, while 11 spends one energy and
	/// relaunches the same level. With zero energy, the energy box opens and this panel is hidden
	/// in the Recover way.
	/// </summary>
	public void OnReplay() {
		if (_isNormalMode) {
			UserModel user = GameManager.Instance.User;
			if (_levelid > user.CurrMaxLevel + 1) { // 已结束的关卡
				this.OnClose();
			}
			else if (user.EnergyStatus.Energy > 0) { // 体力充足
				user.EnergyStatus.ReduceEnergy(1);
				user.GetRecord(ActionType.UseEnergy).IncCountVariation(1);
				GameManager.Instance.EvtelorHelper.StartLevel(_levelid);
				GameManager.Instance.GotoLevelScene(_levelid, LevelLaunchSource.Normal);
				PopupPanelManager.Current.HideEndBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.OK);
			}
			else { // 体力不足
				PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo(typeof(LevelFail)));
				PopupPanelManager.Current.HideEndBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.Goto);
			}
		}
		else {
			this.OnClose();
		}
	}
	
	/// <summary>
	/// Resets the free prop and the selected start props before leaving, so the next level start
	/// does not inherit them.
	/// </summary>
	public void OnClose() {
		LevelFailAdMgr.freeStartProp = StartPropType.None;
		GameManager.Instance.ClearSelectedStartProp();
		GameManager.Instance.GotoMapScene();
		PopupPanelManager.Current.HideEndBox(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close);
	}

	/// <summary>
	/// The list is kept as propDatas so onPropTouch can find a model by slot index; null slots are
	/// skipped, and slots beyond items.Count are hidden.
	/// </summary>
	public void SetProps(List<StartPropModel> items) {
		propDatas = items;
		for (int i = 0; i < items.Count; i++) {
			GameObject obj = this.props[i];
            if (obj == null) {
                continue;
            }
            obj.SetActive(true);
			StartPropModel startPropModel = items[i];
			Prop prop = obj.GetComponent<Prop>();
			prop.RegistTouchHander(onPropTouch);
			prop.SetModel(startPropModel);
		}
		for (int i = items.Count; i < this.props.Length; i++) {
			GameObject obj = this.props[i];
            if (obj!=null)
            {
                obj.SetActive(false);
            }
		}
	}

    /// <summary>
    /// Finds the touched slot by matching Prop components, then checks in order: selected
    /// (deselect), locked (unlock alert), empty stock (buy box) or select. Because deselect is
    /// checked first, a chosen prop can always be dropped.
    /// </summary>
    private void onPropTouch(Prop prop)
    {
        // 免费道具则屏蔽
        if (prop.propType == LevelFailAdMgr.freeStartProp)
        {
            return;
        }

        int propIndex = 0;
        // Placeholder used only when no slot holds the touched Prop.
        StartPropModel propData = new StartPropModel(StartPropType.None, 0);
        for (int i = 0; i < this.props.Length; i++)
        {
            GameObject obj = this.props[i];
            Prop testProp = obj.GetComponent<Prop>();
            if (testProp == prop)
            {
                propData = this.propDatas[i];
                propIndex = i;
                break;
            }
        }
        if (_itemsSelected[propIndex])
        {
            propData.isUsed = false;
            _itemsSelected[propIndex] = false;
            prop.SetModel(propData);
            GameManager.Instance.ReduceSelectedStartProp(propData.type);
            SoundManager.Instance.PropButtonSelect();
        }
        else if (propData.locked)
        {
            int unlockLevel = GameConfig.Instance.startPropUnlockLevel(propData.type);
            AlertInfo alertInfo = new AlertInfo();
            // The localized text receives the level at which this prop type unlocks.
            alertInfo.content = string.Format(LangConfig.Current.GetLangByKey("levelStart.prop.unlock"), unlockLevel);
            PopupPanelManager.Current.ShowAlert(PopupPanelType.Alert_StartPropLocked, alertInfo);
        }
        else if (propData.num <= 0)
        {
            PopupPanelManager.Current.ShowPropBuyBox(new PropBuyInfo((int)propData.type, 1, typeof(LevelFail)));
            PopupPanelManager.Current.HideEndBox(this, PopupPanelWayType.Recover, PopupPanelCloseType.Goto);
        }
        else
        {
            propData.isUsed = true;
            _itemsSelected[propIndex] = true;
            prop.SetModel(propData);
            GameManager.Instance.AddSelectedStatrProp(propData.type);
            TutorManager.Instance.TutoDone();
            SoundManager.Instance.PropButtonSelect();
        }
    }

    private List<StartPropModel> propDatas = null;
    private List<StartPropType> _startPropList;
    private List<StartPropModel> _items;
    private List<bool> _itemsSelected;

}
