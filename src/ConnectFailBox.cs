/*
 * Shows a localized connection-failure popup with a cancel and a retry button, and registers
 * itself in the UIManager cache so Current returns the cached instance. The ConnectFailBoxInfo
 * read from the popup data when the show effect starts supplies the title and content keys and
 * both callbacks. Each button hides the box through PopupPanelManager before running its callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectFailBox : PopupPanel, UICacheInfo
{
	public Text title;

	public Button cancelButton;

	public Button retryButton;

	public Text contentText;

	private ConnectFailBoxInfo info;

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
		return base.gameObject;
	}

	public static ConnectFailBox Current
	{
		get
		{
			return QuabeRex.Singleton<UIManager>.Instance.GetCacheGameObject<ConnectFailBox>();
		}
	}

	/// <summary>
	/// Base setup runs and the object starts hidden only when the cache accepts this instance;
	/// otherwise both steps are skipped.
	/// </summary>
	protected override void Awake()
	{
		bool flag = !QuabeRex.Singleton<UIManager>.Instance.AddCacheGameObject<ConnectFailBox>(this);
		if (!flag)
		{
			base.Awake();
			base.gameObject.SetActive(false);
		}
	}

	public override bool CanEscape()
	{
		bool flag = !base.CanEscape();
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			this.OnCancelClick();
			result = true;
		}
		return result;
	}

	public void OnCancelClick()
	{
		PopupPanelManager.Current.HideConnectFailBox(this, PopupPanelCloseType.Close);
		bool flag = this.info.closeCallback != null;
		if (flag)
		{
			this.info.closeCallback(null);
		}
	}

	public void OnRetryClick()
	{
		PopupPanelManager.Current.HideConnectFailBox(this, PopupPanelCloseType.OK);
		// Rank data is requested on every retry, before the caller's callback and whether or not
		// one is set.
		WeekRaceUIManager.RequestRankData();
		bool flag = this.info.callback != null;
		if (flag)
		{
			this.info.callback(this.info.args);
		}
	}

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		this.info = (this._popupPanelAnimInfo.data as ConnectFailBoxInfo);
		LangConfig current = LangConfig.Current;
		this.title.text = current.GetLangByKey(this.info.title, null);
		this.cancelButton.GetComponentInChildren<Text>().text = current.GetLangByKey("common.notNow", null);
		this.retryButton.GetComponentInChildren<Text>().text = current.GetLangByKey("common.tryagain", null);
		this.contentText.text = current.GetLangByKey(this.info.content, null);
		// Moved to the last sibling so it draws above the other UI under the same parent.
		base.transform.SetAsLastSibling();
	}
}
