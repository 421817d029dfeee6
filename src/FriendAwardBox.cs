/*
 * Runs the friend-count reward popup, which shows one row per reward tier and a single action
 * button for the first tier not yet finished. On show, rows are built or reused from the tier
 * config and stacked top-down. After that, all refreshes go through UpdateView. Model changes
 * (friends, level, claimed limit, Facebook login state) only raise a flag, and Update acts on it
 * once per frame. Invite and claim taps are counted and passed to the popup manager on close.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;

public class FriendAwardBox : PopupPanel
{
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text des;
    public UnityEngine.UI.Button inviteButton;
    public UnityEngine.UI.Button gotAwardButton;
    public RectTransform itemHolder;

    /// <summary>
    /// Must hold at least one row before the panel is shown, because element 0 is used as the clone
    /// template.
    /// </summary>
    public List<FriendAwardBoxItem> items = new List<FriendAwardBoxItem>();
    /// <summary>
    /// Dirty flag set by model bindings and cleared inside UpdateView, so several changes in one
    /// frame cause a single refresh.
    /// </summary>
    private bool _updateView = false;
    /// <summary>
    /// Index of the first active row whose status is not Finish, or -1 when every row is finished.
    /// </summary>
    private int _currIndex = -1;
    private int _acceptCount = 0;
    private int _inveiteCount = 0;

    protected override void Awake()
    {
        base.Awake();
        // These four bindings must match the unbinds in OnDestroy, or the handler would keep
        // firing after the panel is gone.
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserFriends.ToString(), OnUpdateView);
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserLevel.ToString(), OnUpdateView);
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserFriendCountAwardLimit.ToString(), OnUpdateView);

        QuabeRex.ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnUpdateView);
    }

    protected override void OnDestroy()
    {
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserFriends.ToString(), OnUpdateView);
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserLevel.ToString(), OnUpdateView);
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserFriendCountAwardLimit.ToString(), OnUpdateView);

        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnUpdateView);

        base.OnDestroy();
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        var config = FriendCountAwardConfig.Current;
        var currLang = LangConfig.Current;
        float totalHeight = 0;
        float yPos = 0;
        // Activated here so that clones made from it start active.
        GameObject template = items[0].gameObject;
        template.SetActive(true);
        for (int i = 0; i < config.items.Count; i++)
        {
            FriendAwardBoxItem item = null;
            if (i < items.Count)
            {
                item = items[i];
            }
            else
            {
                // Tiers beyond the existing rows get a clone of the template, parented with
                // worldPositionStays false so it keeps its layout values under itemHolder.
                item = GameObject.Instantiate(template, Vector3.zero, Quaternion.identity).GetComponent<FriendAwardBoxItem>();
                item.transform.SetParent(itemHolder, false);
                items.Add(item);
            }
            items[i].InitView(config.items[i]);
            items[i].gameObject.SetActive(true);
            RectTransform prt = item.GetComponent<RectTransform>();
            if (prt != null)
            {
                Vector2 anchoredPosition = prt.anchoredPosition;
                float height = prt.sizeDelta.y;
                // Rows stack downward from y = 0 by each row's own height; heights 100, 100 and
                // 120 give y = 0, -100 and -200.
                anchoredPosition.y = yPos;
                prt.anchoredPosition = anchoredPosition;
                yPos -= height;
                totalHeight += height;
            }
        }

        // Rows left over from a longer earlier config are hidden, and UpdateView skips inactive
        // rows.
        for (int i = config.items.Count; i < items.Count; i++)
        {
            items[i].gameObject.SetActive(false);
        }

        title.text = currLang.GetLangByKey("friendAwardBox.title");
        des.text = currLang.GetLangByKey("friendAwardBox.des");
        this.gotAwardButton.GetComponentInChildren<UnityEngine.UI.Text>().text = currLang.GetLangByKey("common.claim");
        UpdateView();
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;
        // Escape acts like the close button once the base panel allows it.
        this.OnClose();
        return true; ;
    }

    public void OnUpdateView(object changeValue)
    {
        // Changes that arrive while the panel is inactive are dropped, because OnShowEffectStart
        // refreshes everything on the next show anyway.
        if (gameObject.activeSelf)
        {
            _updateView = true;
        }
    }

    void Update()
    {
        if (_updateView)
            UpdateView();
    }

    public void OnInvite()
    {
        _inveiteCount++;
        var facebook = FacebookHelper.Instance;
        // When logged out, the tap starts a login instead of an invite. The panel is bound to
        // FacebookLoginLogout, so a login change reported there refreshes the button label.
        if (facebook.IsLoggedIn)
        {
            GameManager.Instance.User.InviteFriends(false,"FriendAwardBox");
        }
        else
        {
            facebook.LogIn(FacebookLoginSourceType.FriendCountBox);
        }
    }

    public void OnGotAward()
    {
        _acceptCount++;
        // Only reachable through the claim button, which UpdateView shows only when _currIndex
        // points at a row in Award status.
        items[_currIndex].GotAward();
        UpdateView();
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideFriendAward(this, PopupPanelCloseType.Close, _acceptCount , _inveiteCount);
    }

    void UpdateView()
    {
        // Set to the invite text first, then replaced with the connect text when there is no
        // Facebook login.
        inviteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = LangConfig.Current.GetLangByKey("common.invite");
        if (!FacebookHelper.Instance.IsLoggedIn)
            inviteButton.GetComponentInChildren<UnityEngine.UI.Text>().text = LangConfig.Current.GetLangByKey("social.facebook.connect");
        _updateView = false;
        _currIndex = -1;
        // Every active row recomputes its status, but only the first unfinished one decides the
        // button; statuses Finish, Award and Progress give index 1 and the claim button.
        for (int i = 0; i < items.Count; i++)
        {
            if (!items[i].gameObject.activeSelf)
                continue;
            items[i].UpdateStatus();
            if (items[i].Status == FriendAwardBoxItemStatus.Finish)
                continue;
            if (_currIndex == -1)
            {
                _currIndex = i;
            }
               
        }
        // Both buttons start hidden, so neither shows when all rows are finished.
        inviteButton.gameObject.SetActive(false);
        gotAwardButton.gameObject.SetActive(false);
        if (_currIndex > -1 && _currIndex < items.Count)
        {
            if (items[_currIndex].Status == FriendAwardBoxItemStatus.Progress)
                inviteButton.gameObject.SetActive(true);
            else
                gotAwardButton.gameObject.SetActive(true);
        }
    }


    
}
