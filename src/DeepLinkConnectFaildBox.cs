/*
 * Localized popup reporting a failed deep-link connection, with a single button that hides it
 * through PopupPanelManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeepLinkConnectFaildBox : PopupPanel
{
	[SerializeField]
	private Text _title;

	[SerializeField]
	private Text _content;

	[SerializeField]
	private Text _btnText;

	/// <summary>
	/// Escape is allowed whenever the base allows it, but unlike the close button this does not
	/// hide the box here.
	/// </summary>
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
			result = true;
		}
		return result;
	}

	public void Close()
	{
		PopupPanelManager.Current.HideDeepLinkConnectFailedBox(this, PopupPanelCloseType.Close);
	}

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		this._title.text = LangConfig.Current.GetLangByKey("deeplink.connect.failed.title", null);
		this._content.text = LangConfig.Current.GetLangByKey("deeplink.connect.failed.desc", null);
		this._btnText.text = LangConfig.Current.GetLangByKey("common.ok", null);
	}
}
