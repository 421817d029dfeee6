/*
 * Shows the Halloween win panel: on show it adds the level's gold to the Halloween coins, records
 * the result, pops the award up from zero scale, and starts a repeating sound. Claiming, by button
 * or by escape, flies the award upward while shrinking it, fades the award and title, and switches
 * to the map scene once the flight ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuabeRex;

using Spine.Unity;

/// <summary>
/// halloween 胜利结算面板
/// </summary>
public class HalloweenLevelSuccBox : PopupPanel {

	public SkeletonGraphic title;
    public Text goldText;
    public Text claimText;
    public CanvasGroup award;

    public Button claimBtn;

    public override bool CanEscape()
    {
        bool canEscape = base.CanEscape();
        // The claim button is hidden by OnClaim, so escape can trigger the claim only once. The
        // base escape result is returned either way.
        if (canEscape && this.claimBtn.gameObject.activeSelf)
        {
            OnClaim();
        }
        return canEscape;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

		goldText.text = LevelController.Current.levelLog.gold.ToString();
        claimText.text = LangConfig.Current.GetLangByKey("halloween.claim.button");

        // 加金币
        GameManager gameModel = QuabeRex.Singleton<GameManager>.Instance;
        gameModel.User.Halloween.ChangeCoin(LevelController.Current.levelLog.gold, true, HalloweenCoinGainType.LevelSucc);
        gameModel.User.actResult = ActivityResult.HalloweenSucc;

        SoundManager.Instance.OpenPigUI();
        
		this.AwardFly(Vector2.zero, Vector2.one, new Vector3(0f, 350f, 0f), "FreeGiftAwardFlyCurve", 1f, null);		
        // The sound first plays after 2.5 seconds and then repeats every 4.467 seconds until
        // OnDestroy cancels it.
        this.InvokeRepeating("PlaySound", 2.5f, 4.467f);
    }

    /// <summary>
    /// 点击结束
    /// </summary>
    public void OnClaim()
    {
    	this.claimBtn.gameObject.SetActive(false);
    	// The flight starts from the award's current scale, so it shrinks to 0.6, and GotoMapScene
    	// runs only when the flight ends.
    	this.AwardFly(award.transform.localScale, Vector2.one * 0.6f, new Vector3(0f, 900f, 0f), "MagicLampFlyToUI2Curve", 1f, QuabeRex.Singleton<GameManager>.Instance.GotoMapScene);

    	this.award.DOFade(0f, 0.8f);
    	this.title.DOFade(0f, 0.6f);
    }

    /// <summary>
    /// 奖励飞行动画
    /// </summary>
    private void AwardFly(Vector2 sourceScale, Vector2 targetScale, Vector3 targetPos, string curveName, float duration = 1f, System.Action callback = null)
    {
    	award.transform.localScale = sourceScale;
        this.award.gameObject.SetActive(true);

    	// The curve takes offsets, not end values. For example, a start scale of 1 with a target
    	// of 0.6 gives a scale delta of −0.4, and the position delta is the target minus the
    	// current local position.
    	Vector2 targetPosition = targetPos - award.transform.localPosition;
    	Vector2 scale = targetScale - sourceScale;

        AnimCurveInfo animInfo = new AnimCurveInfo(this.award.gameObject, targetPosition.x, targetPosition.y, scale.x, scale.y, duration);
        animInfo.startPos = award.transform.localPosition;
        animInfo.startScale = award.transform.localScale;
        animInfo.endCallBack = callback;
        AnimCurveManager.Current.CurveFlyTo(animInfo, curveName);
    }

    void OnDestroy()
    {
    	// This stops the repeating PlaySound invoke.
    	this.CancelInvoke();
    }

    private void PlaySound()
    {
        SoundManager.Instance.PigGiveHeart();
    }
}
