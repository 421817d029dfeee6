/*
 * Shows achievement progress rows and the reward popup they open, plus a timed mask box.
 * AchievementTopItem fills one row from an AchievementConfigItem tier and the user's action
 * counts. Its claim button opens AchievementAwardBox with a GotAwardBoxInfo. That box grants the
 * tier's reward either at once (OK) or after a Facebook login and share. ADMaskBox is a popup that
 * closes itself on the CloseADMaskBox event or after a fixed wait, whichever comes first.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// Popup that the escape key cannot close; it hides itself through PopupPanelManager when the event
/// arrives or when the timer runs out.
/// </summary>
public class ADMaskBox : PopupPanel
{
    float _lastTime;
    /// <summary>
    /// Wait in seconds, compared against time accumulated in Update.
    /// </summary>
    const float maxWaitTime = 5;
    /// <summary>
    /// Once set, both the timer and the event path stop, so the hide request is issued at most
    /// once.
    /// </summary>
    bool _isClosing;

    protected override void Awake()
    {
        base.Awake();
        // Registered for the object's whole lifetime and removed in OnDestroy, so the event cannot
        // call into a destroyed box.
        EventManager.RegisterEvent(TTEvent.CloseADMaskBox.ToString(), OnClose);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EventManager.UnregisterEvent(TTEvent.CloseADMaskBox.ToString(), OnClose);
    }
  
    public override bool CanEscape()
    {
        return false;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // The timer restarts each time the show effect begins, so the wait is measured from the
        // start of that show.
        _lastTime = 0;
    }

    void Update()
    {
        if (_isClosing)
        {
            return;
        }
        // Unscaled per-frame time adds up; as soon as the total exceeds 5 seconds, for example
        // 5.01, OnClose runs.
        _lastTime += Time.deltaTime;
        if (_lastTime > maxWaitTime)
        {
            OnClose();
        }
    }

    public void OnClose()
    {
        if (_isClosing)
        {
            return;
        }
        // The flag is set before the hide call, so a re-entrant event or a later Update returns
        // early instead of hiding twice.
        _isClosing = true;
        PopupPanelManager.Current.HideADMaskBox(this, PopupPanelCloseType.Close);
    }
}


/// <summary>
/// Pairs an achievement with the zero-based index of one tier in its items list; the award box and
/// the star update both read that tier through this index.
/// </summary>
public class GotAwardBoxInfo
{
    public AchievementConfigItem item;
    public int index;

    public GotAwardBoxInfo(AchievementConfigItem item_, int index_)
    {
        item = item_;
        index = index_;
    }
}

/// <summary>
/// Reward popup for one achievement tier, with labels filled from the tier config when shown.
/// </summary>
public class AchievementAwardBox : PopupPanel
{
    public Text title;
    public Image image;
    public Text des;
    public Button shareButton;
    public Button okButton;

    private GotAwardBoxInfo _info;
    /// <summary>
    /// Share progress: 0 idle, 1 waiting for a login result, 2 waiting for a share result; the two
    /// model callbacks act only in the matching state.
    /// </summary>
    private int _shareLevel;

    protected override void Awake()
    {
        base.Awake();
        ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
		ModelBinder.BindProp(ModelPropKey.FacebookShare.ToString(), OnFacebookShareChanged);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
		ModelBinder.UnbindProp(ModelPropKey.FacebookShare.ToString(), OnFacebookShareChanged);
    }
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // The show data must be a GotAwardBoxInfo; any other type throws on this cast.
        _info = (GotAwardBoxInfo)_popupPanelAnimInfo.data;
        AchievementConfigItemBase item = _info.item.items[_info.index];
        LangConfig lang = LangConfig.Current;

        title.text = item.itemTitle;
        des.text = item.awardDes;
        shareButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.share", null);
        okButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.ok", null);

    }
    public override bool CanEscape()
    {
        if (base.CanEscape() == false)
        {
            return false;
        }
        // Escape closes the box without granting the reward, the same as OnClose.
        OnClose();
        return true;
    }

    public void OnShare()
    {
        Share();
    }

    public void OnOk()
    {
        // The reward is granted at rate 1 before the box is hidden with the "OK" tag.
        GotAward(1);
        PopupPanelManager.Current.HideAchievementAwardBox(this, PopupPanelCloseType.OK, "OK");
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideAchievementAwardBox(this, PopupPanelCloseType.Close, string.Empty);
    }

    /// <summary>
    /// Grants the tier's award, passing rate to UserModel.GetAward, then records the tier as
    /// reached.
    /// </summary>
    void GotAward(int rate)
    {
        UserModel userModel = Singleton<GameManager>.Instance.User;
        AchievementConfigItemBase item = _info.item.items[_info.index];
        SystemAwardItem award = item.award;

		// Each branch passes a source value of a different enum type, so the reward is filed under
		// that category. Any other award type gets a null source and rate 1, ignoring the rate
		// argument, and has no fly animation.
		if(award.type == SysteItemType.Prop || award.type == SysteItemType.StartProp)
        {
            userModel.GetAward(award, GotPropSourceType.AchievementAwardBox, true, rate);
            FlyPropsManager.current.FlyProps(award.type, award.subType, transform.position, award.num, 3, null);
        }
        else if(award.type == SysteItemType.Energy)
        {
            userModel.GetAward(award, EnergyGainType.AchievementAwardBox, true, rate);
            FlyPropsManager.current.FlyProps(award.type, award.subType, transform.position, award.num, 3, null);
        }
        else if(award.type == SysteItemType.Diamond)
        {
            userModel.GetAward(award, GotCashSourceType.AchievementAwardBox, true, rate);
            FlyPropsManager.current.FlyProps(award.type, award.subType, transform.position, award.num, 3, null);  
        }
        else if (award.type == SysteItemType.UnlimitEnergy)
        {
            userModel.GetAward(award, UnLimitEnergyGainType.AchievementAwardBox, true, rate);
            FlyPropsManager.current.FlyProps(award.type, award.subType, transform.position, award.num, 3, null);
        }
        else
        {
            userModel.GetAward(award, null, true, 1);
        }

        // The star count is the tier index plus one, so claiming index 0 stores 1 star.
        userModel.SetAchievementStar(_info.item.key, _info.index + 1);
       
    }


	public void OnFacebookLoginLogoutChanged(object changeValue)
	{
        // Login changes that this box did not trigger are ignored.
        if (_shareLevel == 1)
        {
            bool v = ((bool)changeValue);
            if (v)
            {
                // After a successful login, Share runs again; it now finds the user logged in and
                // moves to state 2.
                Share();
            }
            else
            {
                _shareLevel = 0;
            }
        }
    }

	public void OnFacebookShareChanged(object changeValue)
    {
        if (_shareLevel == 2)
        {
            bool v = (bool)changeValue;
            if (v)
            {
                // A successful share grants the award at rate 2 instead of the 1 used by OK, then
                // hides the box with the "Share" tag.
                GotAward(2);
                PopupPanelManager.Current.HideAchievementAwardBox(this, PopupPanelCloseType.OK, "Share");
            }
            else
            {
                // A failed share returns to idle, so a later OnShare starts over.
                _shareLevel = 0;
            }
        }
    }

    /// <summary>
    /// Chooses a step by login state: share now and wait for the share callback, or log in first
    /// and wait for the login callback.
    /// </summary>
    void Share()
    {
        FacebookHelper fb = FacebookHelper.Instance;
        if (fb.IsLoggedIn)
        {
            _shareLevel = 2;
            fb.GotAwardNew(FacebookShareSourceType.AchievementAwardBox, title.text, des.text);
        }
        else
        {
            _shareLevel = 1;
            fb.LogIn(FacebookLoginSourceType.AchievementAwardBox);
        }
    }
}


/// <summary>
/// Row for a finished achievement, showing the tier's title, description and a localized finish
/// caption.
/// </summary>
public class AchievementFinishItem : MonoBehaviour
{
    public Text title;
    public Text des;
    public Text text;
    public Image icon;

    public void SetView(AchievementConfigItemBase item)
    {
        LangConfig lang = LangConfig.Current;

        title.text = item.itemTitle;
        des.text = item.itemDes;
        text.text = lang.GetLangByKey("achievement.finish.des", null);
    }
}


/// <summary>
/// Separator row whose caption is set once from the language table on Awake.
/// </summary>
public class AchievementMiddleItem : MonoBehaviour
{
    public Text text;

    void Awake()
    {
        text.text = LangConfig.Current.GetLangByKey("achievement.line.des", null);      
    }
}


/// <summary>
/// Progress row for one achievement tier, showing stars, per-action progress and a claim button.
/// </summary>
public class AchievementTopItem : MonoBehaviour
{
    public GameObject[] stars;
    public Text title;
    public Text des;
    public Text awardNum;
    public Button acceptButton;
    public GameObject disableView;
    public Text[] progressText;
    public Image[] progressImage;
    public Image[] icon;

    AchievementConfigItem _item; 
    int _index;

    public bool SetView(AchievementConfigItem item, int index)
    {
        for (int i=0; i<stars.Length; i++)
        {
            // The first index stars are lit; index 2, for example, activates stars 0 and 1 and
            // hides the rest.
            stars[i].SetActive(i < index);
        }
        _index = index;
        _item = item;

        UserModel userModel = Singleton<GameManager>.Instance.User;
        AchievementConfigItemBase itemBase = item.items[index];
        LangConfig lang = LangConfig.Current;

        title.text = itemBase.itemTitle;
        des.text = itemBase.itemDes;
        awardNum.text = string.Format("{0}", itemBase.award.num);
        acceptButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.claim", null);
        disableView.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.claim", null);

        bool final = true;
        // The loop runs over progressText, so actions, progressImage and icon must have at least
        // that many entries.
        for (int i=0; i < progressText.Length; i++)
        {
            AchievementActionItem action = itemBase.actions[i];
            int num = action.num;
            // The count is capped at the target, so 7 recorded against a target of 5 shows "5/5"
            // and a full bar.
            int curr = Mathf.Min(userModel.GetActionRecordCount(action.type, action.subType), num);

            progressText[i].text = string.Format("{0}/{1}", curr, num);
            progressImage[i].fillAmount = curr * 1.0f / num;

            icon[i].GetComponent<Image>().sprite = AssetUtility.CreateActionTypeImage(action.type, action.subType);

            // The row is claimable only when every action shown has reached its target; with no
            // progress entries it stays true.
            final = final && curr >= num;
        }

        acceptButton.gameObject.SetActive(final);
        disableView.SetActive(!final);

        // Returns whether the tier is complete, the same value that chose between the claim button
        // and the disabled view.
        return final;
    }

    public void OnAccept()
    {
        // Opens the award box for the row's stored item and tier index.
        PopupPanelManager.Current.ShowAchievementAwardBox(new GotAwardBoxInfo(_item, _index));
    }
}
