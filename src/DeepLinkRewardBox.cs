/*
 * Popup that presents a DeepLinkReward taken from the popup data. Failure states show an
 * explanatory image and text, while a valid reward shows its icon and amount. Confirming by button
 * or by escape grants the reward to the user only when it is valid, and then hides the box.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeepLinkRewardBox : PopupPanel
{
	[SerializeField]
	private Image _awardIcon;

	[SerializeField]
	private Text _awardNum;

	[SerializeField]
	private Text _titleText;

	[SerializeField]
	private Text _buttonText;

	[SerializeField]
	private Text _descText;

	[SerializeField]
	private GameObject _successEffect;

	private DeepLinkReward _reward;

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
			this.ClickOK();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The box is hidden even when there is no user, in which case nothing is granted.
	/// </summary>
	public void ClickOK()
	{
		bool flag = QuabeRex.Singleton<GameManager>.Instance.User == null;
		if (flag)
		{
			Debug.LogError("The User is null!");
		}
		else
		{
			bool flag2 = this._reward.rewardType == DeepLinkRewardType.Valid;
			if (flag2)
			{
				QuabeRex.Singleton<GameManager>.Instance.User.GainDeepLinkAward(this._reward);
			}
		}
		PopupPanelManager.Current.HideDeepLinkRewardBox(this, PopupPanelCloseType.Close);
	}

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		this.UpdateDisplay((DeepLinkReward)this._popupPanelAnimInfo.data);
	}

	private void UpdateDisplay(DeepLinkReward reward)
	{
		this._reward = reward;
		// Cleared first so the failure cases, which never set it, show no amount.
		this._awardNum.text = string.Empty;
		switch (this._reward.rewardType)
		{
		case DeepLinkRewardType.HasGot:
			this._descText.text = LangConfig.Current.GetLangByKey("deeplink.reward.hasgot.desc", null);
			this._awardIcon.sprite = AssetUtility.CreateDeepLinkFailedImage(DeepLinkRewardType.HasGot);
			this._buttonText.text = LangConfig.Current.GetLangByKey("common.ok", null);
			this._titleText.text = LangConfig.Current.GetLangByKey("deeplink.reward.hasgot.title", null);
			this._successEffect.SetActive(false);
			break;
		// OutNumber shares the OverTime text and image.
		case DeepLinkRewardType.OutNumber:
		case DeepLinkRewardType.OverTime:
			this._descText.text = LangConfig.Current.GetLangByKey("deeplink.reward.overtime.desc", null);
			this._awardIcon.sprite = AssetUtility.CreateDeepLinkFailedImage(DeepLinkRewardType.OverTime);
			this._buttonText.text = LangConfig.Current.GetLangByKey("common.ok", null);
			this._titleText.text = LangConfig.Current.GetLangByKey("deeplink.reward.overtime.title", null);
			this._successEffect.SetActive(false);
			break;
		case DeepLinkRewardType.Valid:
			this.SetAwardDisplay(reward.rewardDic);
			this._descText.text = LangConfig.Current.GetLangByKey("deeplink.reward.success.desc", null);
			this._buttonText.text = LangConfig.Current.GetLangByKey("common.claim", null);
			this._titleText.text = LangConfig.Current.GetLangByKey("deeplink.reward.success.title", null);
			this._successEffect.SetActive(true);
			break;
		}
	}

	private void SetAwardDisplay(Dictionary<int, int> rewardDic)
	{
		// An empty map logs an error and leaves the icon and amount as they were.
		bool flag = rewardDic.Count < 1;
		if (flag)
		{
			Debug.LogError("The deepLink award is error!");
		}
		else
		{
			// Only the first entry the dictionary enumerates is displayed, and any further entries
			// are ignored here.
			Dictionary<int, int>.Enumerator enumerator = rewardDic.GetEnumerator();
			enumerator.MoveNext();
			int key = enumerator.Current.Key;
			int value = enumerator.Current.Value;
			// Diamonds use a dedicated deep-link sprite, and every other id maps through the
			// generic system award sprite with a count of 1.
			bool flag2 = key != UserModel.GetSystemId(SysteItemType.Diamond, 1);
			if (flag2)
			{
				this._awardIcon.sprite = AssetUtility.GetSystemAwardSprite(new SystemAwardItem(key, 1));
			}
			else
			{
				this._awardIcon.sprite = AssetUtility.GetDeepLinkDiamondSprite();
			}
			bool flag3 = key == UserModel.GetSystemId(SysteItemType.UnlimitEnergy, 1);
			if (flag3)
			{
				// Unlimited energy shows the value divided by 60 with an h suffix, so 90 gives
				// 1.5h. Other rewards show a plus sign, for example +5.
				this._awardNum.text = (value / 60f).ToString() + "h";
			}
			else
			{
				this._awardNum.text = "+" + value;
			}
		}
	}
}
