/*
 * Popup that shows the icon of one daily bonus award, read from the popup data when the show
 * effect starts. Its watch-ad button hands off to the daily bonus screen and then closes the box.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusRewardBox : PopupPanel
{
	public Image itemImg;

	public Text btnText;

	private DailyBonusConfigSubItem _award;

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		this._award = (this._popupPanelAnimInfo.data as DailyBonusConfigSubItem);
		this.ShowReward();
	}

	private void ShowReward()
	{
		// Types other than these three leave the previous sprite in place, and only the diamond
		// icon is resized to its native size.
		switch (this._award.type)
		{
		case SysteItemType.Diamond:
			this.itemImg.sprite = AssetUtility.CreateDiamondImage(2);
			this.itemImg.SetNativeSize();
			break;
		case SysteItemType.Prop:
			this.itemImg.sprite = AssetUtility.CreateGamePropImage((PropsType)this._award.subType);
			break;
		case SysteItemType.StartProp:
			this.itemImg.sprite = AssetUtility.CreateStartPropImage((StartPropType)this._award.subType);
			break;
		}
	}

	public void WatchAD()
	{
		UIDailyBonus.Current.WatchAds();
		this.OnClose();
	}

	public void OnClose()
	{
		PopupPanelManager.Current.HideGeneralBox<DailyBonusRewardBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close, false, string.Empty, string.Empty, string.Empty);
	}
}
