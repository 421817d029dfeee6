/*
 * A success popup shown after a prop is bought or earned, together with the info object it reads.
 * PropBuyPromptInfo either builds the localized title, description, count and icon from a purchase
 * config or takes them ready-made. The box copies those onto its widgets and, on close, reopens
 * the screen named by backType before hiding itself with systemId.
 */
using UnityEngine;
using UnityEngine.UI;


public class PropBuyPromptInfo
{
    public string titleText;
    public string desText;
    public string numText;
    public Sprite icon;
    public System.Type backType;
    public int systemId;
    public PropPayItem item;
    public PropBuyPromptInfo(PropPayItem item, System.Type backType_, int systemId_)
    {
        if (item == null)
        {
            Debug.LogError("[PropBuyPromptInfo] init item = null");
        }
        this.item = item;
        this.backType = backType_;
        this.systemId = systemId_;


        // Type 1 is looked up as a start prop and type 2 as an in-game prop. Both use the same
        // success description key and show the count as "+ n".
        if (item.type == 1)
        {
            StartPropType prop = (StartPropType)item.id;
			LangConfig langCfg = LangConfig.Current;
			titleText = langCfg.GetLangByKey("startProp.name." + prop);
			desText = langCfg.GetLangByKey("prop.prompt.succ");
            numText = string.Format("+ {0}", item.num);
            icon = AssetUtility.CreateStartPropImage(prop);
        }
        else if (item.type == 2)
        {
            PropsType prop = (PropsType)item.id;
			LangConfig langCfg = LangConfig.Current;
			titleText = langCfg.GetLangByKey("gameProp.name." + prop);
			desText = langCfg.GetLangByKey("prop.prompt.succ");
            numText = string.Format("+ {0}", item.num);
            icon = AssetUtility.CreateGamePropImage(prop);
        }
        else
        {
            // Any other type leaves the display fields null.
            Debug.LogError("[PropBuyPromptInfo] init item = " + item.DebugLog());
        }


   
    }

    /// <summary>
    /// Takes ready-made text and icon; item stays null and systemId stays 0.
    /// </summary>
    public PropBuyPromptInfo(string titleText_, string desText_, string numText_, Sprite icon_, System.Type backType_)
    {
        this.titleText = titleText_;
        this.desText = desText_;
        this.numText = numText_;
        this.icon = icon_;
        this.backType = backType_;
    }

}

/// <summary>
/// 购买成功提示框
/// </summary>
public class PropBuyPromptBox : PopupPanel
{
    public Text titleText;
    public GameObject icon;
    public Text numText;
    public Text desText;
    public Button okButton;


    private PropBuyPromptInfo _info;

    /// <summary>
    /// 可回退到游戏界面
    /// </summary>
    /// <returns></returns>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        // Escape closes through OnClose, so the back screen is restored just as with OK.
        this.OnClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

		// The OK label is localized every time the box opens.
		okButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("common.ok");

		UpdatePropBuyPromptInfo(this._popupPanelAnimInfo.data as PropBuyPromptInfo);
    }

    public void UpdatePropBuyPromptInfo(PropBuyPromptInfo info)
    {
        this._info = info;

        if (this._info == null)
        {
            Debug.LogError("[PropBuyPromptBox] UpdatePropPayItem _info = null");
            return;
        }

        // 更新界面
        this.titleText.text = this._info.titleText;
        this.desText.text = this._info.desText;
        this.numText.text = this._info.numText;
        this.icon.GetComponent<Image>().sprite = this._info.icon;
    }

    /// <summary>
    /// 好的按钮事件
    /// </summary>
    public void OnOK()
    {
        OnClose();
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void OnClose()
    {
        // Only LevelStart and LevelFail reopen a screen. Other back types, such as
        // InstanceLevelStartBox, just hide this prompt.
        if (this._info.backType == typeof(LevelStart))
        {
            PopupPanelManager.Current.ShowStartBox(LevelStart.LevelId, PopupPanelWayType.Recover);
        }
        if (this._info.backType == typeof(LevelFail))
        {
            PopupPanelManager.Current.ShowEndBox(StartPropType.None);
        }

        // systemId is passed to the manager with the hide; it is 0 for prompts built from
        // ready-made text.
        PopupPanelManager.Current.HidePropBuyPromptBox(this, this._info.systemId);
    }

}
