/*
 * Shows the unlimited-energy tip for two seconds whenever the bound model property fires. It binds
 * in Awake and unbinds in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using QuabeRex;

public class UnLimitEnergyTips : MonoBehaviour {

	[SerializeField]
	private GameObject unLimitEnergyTips;

	[SerializeField]
	private UnityEngine.UI.Text tipsText;

	private const float tipsShowTime = 2f;

	private float tipstTimer;

	void Awake () {
        ModelBinder.BindProp(ModelPropKey.OnClickUnlimitEnergy.ToString(), OnShowUnLimitEnergyTips);
   	}

	void OnDestroy() {
        ModelBinder.UnbindProp(ModelPropKey.OnClickUnlimitEnergy.ToString(), OnShowUnLimitEnergyTips);
	}
	
	void OnEnable () {
		tipsText.text = LangConfig.Current.GetLangByKey("unlimitedlives.des");
		unLimitEnergyTips.SetActive(false);
		tipstTimer = 0;
	
	}

	/// <summary>
	/// A click while the tip is visible only restarts the two-second countdown, so a second
	/// coroutine is never started. OnEnable hides the tip and resets the countdown.
	/// </summary>
	public void OnShowUnLimitEnergyTips(object data) {
		if(tipstTimer>0){
			tipstTimer = tipsShowTime;
		}else{
			tipstTimer = tipsShowTime;
			StartCoroutine(ShowUnLimitTimeTips());
		}

	}

	IEnumerator ShowUnLimitTimeTips() {
		unLimitEnergyTips.SetActive(true);
		while(true){
			tipstTimer -= Time.deltaTime;
			yield return new WaitForFixedUpdate();
			if(tipstTimer <=0){
				unLimitEnergyTips.SetActive(false);
				yield break;
			}
		}
	}
}
