/*
 * Shows a friend picker popup that sends a gift or an invite request to the friends the user
 * selects. When the popup shows, OnShowEffectStart reads a SendMessageBoxInfo from the popup
 * animation data. It sets the localized texts and the visible button, then loads the all-friends
 * list. UpdateList fills the pooled item objects in _items from a FacebookHelper friend
 * dictionary. SelectAll and OnItemSelectedChanged keep the set of deselected ids, which drives the
 * select-all indicator. OnSend collects ids from the selected items, and closing goes through
 * BaseClose, which may reopen the energy box first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SendMessageBox : PopupPanel
{
    public RectTransform itemHolder;
    public GameObject selectAllView;
    public UnityEngine.UI.Text title;
    public Toggle allFriendsToggle;
    public Toggle gameFriendsToggle;

    public Color normal;
    public Color highlight;
    public UnityEngine.UI.Text selectAll;
    public UnityEngine.UI.Text send;
    public Button inviteBtn;
    public UnityEngine.UI.Text inviteBtnText;
    public Button sendBtn;

    private SendMessageBoxInfo _info;
    /// <summary>
    /// Ids of the visible friends that are currently deselected. An empty set means every visible
    /// item is selected, and that is when selectAllView is shown.
    /// </summary>
    private HashSet<string> _unselectIds = new HashSet<string>();
    /// <summary>
    /// Pool of item objects reused across lists. Element 0 is the template that UpdateList clones,
    /// so it must exist before a non-empty list is loaded.
    /// </summary>
    public List<GameObject> _items = new List<GameObject>();

    public void OnClickAllFriends()
    {
        allFriendsToggle.GetComponentInChildren<Text>().color = highlight;
        gameFriendsToggle.GetComponentInChildren<Text>().color = normal;
        UpdateList(FacebookHelper.Instance.AllFriends);
    }
    public void OnClickGameFriends()
    {
        allFriendsToggle.GetComponentInChildren<Text>().color = normal;
        gameFriendsToggle.GetComponentInChildren<Text>().color = highlight;
        UpdateList(FacebookHelper.Instance.GameFriends);
    }

    public void OnSelectAllChanged()
    {
        // The indicator's active state stands for "all selected", so a click picks the opposite.
        // If everything is selected, this deselects every visible item.
        SelectAll(!selectAllView.activeSelf);
    }

    public void OnItemSelectedChanged(FriendItem item)
    {
        if (item == null || item.SendMessageItemInfo == null)
            return;
        // Keeps the deselected set in step with one item. For example, deselecting one of five
        // items adds its id, the count becomes 1, and the select-all indicator turns off.
        // Reselecting it removes the id, the count returns to 0, and the indicator turns back on.
        if (item.IsSelected)
        {
            if (_unselectIds.Contains(item.SendMessageItemInfo.id))
                _unselectIds.Remove(item.SendMessageItemInfo.id);
        }
        else
        {
            if (!_unselectIds.Contains(item.SendMessageItemInfo.id))
                _unselectIds.Add(item.SendMessageItemInfo.id);
        }
        selectAllView.SetActive(_unselectIds.Count == 0);
    }


    public void OnClose()
    {
        BaseClose(PopupPanelCloseType.Close);
    }

    public void OnSend()
    {
        // calculate user select friends
        List<string> ids = new List<string>();
        // Only active items count, because pooled items beyond the current list stay hidden. The
        // selection is read from each item's IsSelected, not from _unselectIds.
        for (var i = 0; i < _items.Count; i++)
        {
            var selectTemp = _items[i].gameObject;
            if (selectTemp && selectTemp.activeSelf)
            {
                var item = selectTemp.GetComponent<FriendItem>();
                if (item.IsSelected)
                {
                    ids.Add(item.SendMessageItemInfo.id);
                }
            }
        }

        if (_info.actionType == FriendActionType.Send)
            GameManager.Instance.User.SendGift(ids, _info.type, "SendMessageBox",null, allFriendsToggle.isOn ? FriendType.All : FriendType.Game);
        if (_info.actionType == FriendActionType.Invite)
        {
            FacebookHelper.Instance.InviteByRequest(ids, null);
            GameManager.Instance.EvtelorHelper.SendFriendsInvitation(GameManager.Instance.User.uid);
        }

        BaseClose(PopupPanelCloseType.OK);
    }

    private void BaseClose(PopupPanelCloseType closeType)
    {
        // If the box was opened from the energy box, that box is shown again using the info's
        // data, which must then be an EnergyBoxInfo.
        if (_info.backType == typeof(EnergyBox))
        {
            PopupPanelManager.Current.ShowEnergyBox((EnergyBoxInfo)_info.data, PopupPanelWayType.Normal);
        }
        PopupPanelManager.Current.HideSendMessageBox(this, _info, closeType);
    }
        

    public void SelectAll(bool selected)
    {     
        selectAllView.SetActive(selected);
        // Rebuilds the set from scratch. Selecting leaves it empty, and deselecting fills it with
        // the id of every visible item.
        _unselectIds.Clear();
        for (var i = 0; i < _items.Count; i++)
        {
            var selectTemp = _items[i].gameObject;
            if (selectTemp && selectTemp.activeSelf)
            {
                var item = selectTemp.GetComponent<FriendItem>();
                item.SetSelected(selected);
                if (!selected)
                {
                    _unselectIds.Add(item.SendMessageItemInfo.id);
                }
            }
        }
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;

        // Once the base class allows escape, escape closes the box like the close button.
        OnClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _info = _popupPanelAnimInfo.data as SendMessageBoxInfo;
        // langs
        allFriendsToggle.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("facebook.friendsAll");
        gameFriendsToggle.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("facebook.friends");
        if (_info.actionType == FriendActionType.Invite)
        {
            // Invite mode hides the game-friends tab, so only the all-friends list can be picked.
            gameFriendsToggle.gameObject.SetActive(false);
            title.text = LangConfig.Current.GetLangByKey("facebook.title.inviteFriends");         
            GameManager.Instance.EvtelorHelper.GoToInviteFriends(GameManager.Instance.User.uid);
        }
        else
        {
            // The key is built from the enum name of the action type.
            title.text = LangConfig.Current.GetLangByKey("sendMessageBox.title." + _info.actionType);
        }

        inviteBtn.gameObject.SetActive(_info.actionType == FriendActionType.Invite);
        sendBtn.gameObject.SetActive(_info.actionType == FriendActionType.Send);

        // Always starts on the all-friends tab. That call loads the list, which already selects
        // everything; SelectAll(true) at the end does it again.
        OnClickAllFriends();
        if (selectAll)
        {
            selectAll.text = LangConfig.Current.GetLangByKey("facebook.selectAll");
        }
        if (send)
        {
            send.text = LangConfig.Current.GetLangByKey("facebook.send");
        }
        if (inviteBtnText)
        {
            inviteBtnText.text = LangConfig.Current.GetLangByKey("common.invite");
        }
        SelectAll(true);
    }

    private void UpdateList(Dictionary<string, FacebookFriend> friendList)
    {
        // Hides every pooled item first, so entries left from a longer previous list don't stay
        // visible.
        for (var i = 0; i < _items.Count; i++ )
        {
            _items[i].SetActive(false);
        }

        if (friendList == null || friendList.Count == 0)
            return;

        var prefab = _items[0];
        // The template is activated so that clones made from it start active.
        prefab.SetActive(true);

        var itemCnt = 0;
        var enumerator = friendList.GetEnumerator();
        while (enumerator.MoveNext())
        {
            GameObject item = null;
            if (itemCnt < _items.Count)
            {
                item = _items[itemCnt];
            }
            else
            {
                // Once the pool runs out, clones the template. Parenting with worldPositionStays
                // false keeps it in the holder's local layout, and the clone is added to the pool
                // for later lists.
                item = (GameObject)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                item.transform.SetParent(itemHolder, false);
                _items.Add(item);
            }

            FriendItem mono = item.GetComponent<FriendItem>();
            if (mono != null)
            {
                mono.UpdateMessageItemInfo(this, enumerator.Current.Value);
            }
            item.SetActive(true);
            itemCnt++;
        }

        // A freshly loaded list starts fully selected.
        SelectAll(true);
    }
}
