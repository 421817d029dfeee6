/*
 * Shows the Accept-type friend messages in a recycling grid, and switches between a
 * connect-to-Facebook button and an invite button depending on login state. Awake turns the first
 * MessageItem under itemHolder into the grid's hidden render template and binds to login and
 * friends-action changes. Start then fills the list once. Login changes refresh both the list and
 * the buttons, while friend actions refresh the list and the tab's badge.
 */
using UnityEngine;
using System.Collections.Generic;
using MogoEngine.UISystem;
using QuabeRex;
using UnityEngine.UI;

public class SideBarMessagePanel : SideBarPanel
{
	public Text panelText;
	public GameObject connectFacebookButton;
	public GameObject inviteButton;
	public ScrollRect scrollRect;
	public RectTransform itemHolder;
	public List<GameObject> messageItems = new List<GameObject>(); 

	DataGrid dataGrid;
	List<MessageInfo> messageList;

	/// <summary>
	/// buttonCD blocks repeat logins. Update clears it once cdTime seconds of real time have passed
	/// since the last accepted click.
	/// </summary>
	bool buttonCD;
	float lastClickTime;
	float cdTime = 2; 

	void Update ()
	{
		if(Time.realtimeSinceStartup - lastClickTime > cdTime)
		{
			buttonCD = false;
		}
	}

	public void OnFacebook ()
	{
		if (buttonCD) {
			return;
		}
		buttonCD = true;
        // realtimeSinceStartup is not scaled by Time.timeScale, so the cooldown runs even when
        // game time is slowed or paused.
        lastClickTime = Time.realtimeSinceStartup;
		FacebookHelper.Instance.LogIn (FacebookLoginSourceType.SideBar);
	}
	
	public void OnInvite ()
	{
		GameManager.Instance.User.InviteFriends (false, "SideBar");
	}

	public override void Awake ()
	{
		base.Awake ();
		dataGrid = scrollRect.gameObject.AddComponent<DataGrid> ();
		// The first MessageItem under itemHolder must exist. It is hidden so that only rows
		// created by the grid are visible.
		MessageItem messageItem = itemHolder.GetComponentInChildren<MessageItem> ();
		messageItem.gameObject.SetActive (false);
		dataGrid.SetItemRender (messageItem.gameObject, typeof(MessageItem));
		dataGrid.useLoopItems = true;
		ModelBinder.BindProp (ModelPropKey.FacebookLoginLogout.ToString (), OnFacebookLoginLogoutChanged);
		ModelBinder.BindProp (ModelPropKey.FriendsAction.ToString (), OnFriendsActionChanged);

		connectFacebookButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("social.facebook.connect");
		inviteButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("common.invite");
	}

	void Start ()
	{
		UpdateMessage ();
		UpdateButtons ();
	}

	void OnScrolling (Vector2 position)
	{
	
	}

	public override SideBarStatus Status ()
	{
		return SideBarStatus.Message;
	}

	/// <summary>
	/// The badge counts Accept messages. It is zero when logged out or when the list is null.
	/// </summary>
	public override int NoticeCount()
	{
		if (FacebookHelper.Instance.IsLoggedIn) {
			List<MessageInfo> list = GameManager.Instance.User.GetFriendsByType (FriendActionType.Accept);
			if (list != null) {
					return list.Count;
			}
		}
		return 0;
	}

	void OnDestroy ()
	{
		ModelBinder.UnbindProp (ModelPropKey.FacebookLoginLogout.ToString (), OnFacebookLoginLogoutChanged);
		ModelBinder.UnbindProp (ModelPropKey.FriendsAction.ToString (), OnFriendsActionChanged);
	}

	void UpdateButtons ()
	{
		if (FacebookHelper.Instance.IsLoggedIn) {
			panelText.text = LangConfig.Current.GetLangByKey("sidebar.panel.invite");
			connectFacebookButton.SetActive (false);
			inviteButton.SetActive (true);
		}
		else {
			panelText.text = LangConfig.Current.GetLangByKey("sidebar.panel.connectFacebook");
			connectFacebookButton.SetActive (true);
			inviteButton.SetActive (false);
		}
	}

	void UpdateMessage ()
	{
		// When logged out, or when the list is null, the grid keeps its previous data.
		if (!FacebookHelper.Instance.IsLoggedIn)
			return;
		messageList = GameManager.Instance.User.GetFriendsByType (FriendActionType.Accept);
		if (messageList == null) {
			return;
		}
		dataGrid.ResetScrollPosition (true);
		dataGrid.Data = messageList.ToArray ();
	}

	public void OnFacebookLoginLogoutChanged (object changeValue)
	{
		UpdateMessage ();
		UpdateButtons ();
	}
	
	public void OnFriendsActionChanged (object changeValue)
	{
		UpdateMessage ();
		// sideBarTab is assigned in the tab's Awake, so this callback relies on that having run.
		sideBarTab.UpdateMessageNumber();
	}
}
