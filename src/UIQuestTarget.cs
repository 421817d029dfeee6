/*
 * Shows one quest target as an icon, a description and a progress bar that animates from empty to
 * current/target. Init or OnEnable resets the animation, and Update then eases it in.
 */
using UnityEngine;

public class UIQuestTarget : MonoBehaviour
{
	private QuestModel.ItemPair config;
	public UnityEngine.UI.Image icon;
	public UnityEngine.UI.Slider slider;
	public UnityEngine.UI.Text sliderValue;
	public UnityEngine.UI.Text text;

	private bool completed = false;

	private float sliderTarget;
	private float passedTime = 0f;

	public void Init(QuestModel.ItemPair config, Sprite[] icons, bool completed)
	{
		this.config = config;
		this.completed = completed;
		InitSlider();
		icon.sprite = icons[(int)config.type];
	}

	/// <summary>
	/// A completed target shows full: for example, 10/10 with a value of 1. Otherwise 3 of 10 gives
	/// 0.3. The negative passedTime delays the start.
	/// </summary>
	private void InitSlider()
	{
		if (config == null) {
			return;
		}

		if (completed) {
			sliderTarget = 1f;
			sliderValue.text = config.target+"/"+config.target;
		} else {
			sliderTarget = config.current * 1f / config.target;
			sliderValue.text = config.current+"/"+config.target;
		}
		text.text = LangConfig.Current.GetLangByKey(config.illustration);
		passedTime = -0.5f;
		slider.value = 0f;
	}

	void OnEnable()
	{
		InitSlider();
	}

	void Update()
	{
		if (slider.value == sliderTarget)
			return;

		// Starting at -0.5 and advancing at 1.4 per second, the bar waits about 0.36s and then
		// fills over about 0.71s. Once moving, it shows at least 0.05.
		passedTime += Time.deltaTime * 1.4f;
		if (passedTime < 0)
			return;

		passedTime = Mathf.Clamp01(passedTime);

		slider.value = SineOut(passedTime) * sliderTarget;
		if (slider.value < 0.05f)
			slider.value = 0.05f;
	}

	private static float SineIn(float time) {
		return -1 * Mathf.Cos(time * (Mathf.PI / 2)) + 1;
	}

	private static float SineOut(float time) {
		return Mathf.Sin(time * (Mathf.PI / 2));
	}

	private static float SineInOut(float time) {
		return -0.5f * (Mathf.Cos(Mathf.PI * time) - 1);
	}
}
