/*
 * Plays scale effects on a UI element's carrier object: an entry effect at Start, then a normal
 * effect, plus a shrink while pressed. Awake picks the carrier, records its base localScale and
 * registers the press and release handlers. Each play or press path first stops actions tagged
 * with actionTag and restores the recorded scale, so a new effect replaces the old one instead of
 * stacking on it. The entry action hands over to ShowNormalAnim through a callback, and release
 * also returns to the normal effect.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class UIElementEffect : MonoBehaviour
{
	/// <summary>
	/// 入场特效的ActionTag,同一个展示对象上的入场特效必须是同一个ActionTag.
	/// 如果不同,则有可能因为开始入场特效比停止入场特效晚,导致没有正确关闭入场动画
	/// </summary>
	public int actionTag = 2000000;

	/// <summary>
	/// 如果没有指定特效的载体,即effectView=null时,会搜索一个名为DefaultEffectViewName的孩子作为载体
	/// </summary>
	public string defaultEffectViewName = "Content";

	/// <summary>
	/// 特效的载体.如果不设置,默认为自身,载体可以是一个孩子
	/// </summary>
	public GameObject effectView;

	/// <summary>
	/// UI元素特效配置
	/// </summary>
	public UIElementEffectInfo effectInfo;
	
	private GameObject _effectView;
	private Vector3 _scale;
	
	// Use this for initialization
	private void Awake ()
	{
		// Carrier lookup order: the assigned field, then the first direct child whose name exactly
		// matches defaultEffectViewName, else this object itself.
		if (effectView == null)
		{
			effectView = gameObject;
			for (int i = 0; i < gameObject.transform.childCount; ++i)
			{
				var child = gameObject.transform.GetChild(i);
				if (child.name == defaultEffectViewName)
				{
					effectView = child.gameObject;
					break;
				}
			}
		}

		_effectView = effectView;

		// Base scale is captured once here, and every effect resets to it before running, so an
		// interrupted effect never leaves the view at a partial scale.
		_scale = _effectView.transform.localScale;
		
		EventTriggerListener.Get(this.gameObject).onDown += OnDown;
		EventTriggerListener.Get(this.gameObject).onUp += OnUp;
	}
	
	private void Start ()
	{
		ShowInAnim();
	}
	
	/// <summary>
	/// 停止特效,包括各种入场特效、出场特效和普通特效
	/// </summary>
	public void StopEffect()
	{
		if (_effectView == null)
		{
			return;
		}

		_effectView.StopAction(actionTag);
	}
	
	/// <summary>
	/// 播放入场特效动画
	/// </summary>
	public void ShowInAnim()
	{
		if (_effectView == null)
		{
			return;
		}

		StopEffect();

		_effectView.transform.localScale = _scale;

		MTFiniteTimeAction inAction = null;
		// Only JellyPop builds an entry action; any other value goes straight to the normal
		// effect.
		if (effectInfo.inEffect == UIElementInEffectType.JellyPop)
		{
			inAction = EffectUtil.CreateJellyPopAction(_effectView, 0.15f, null);
		}

		if (inAction == null)
		{
			ShowNormalAnim();
		}
		else
		{
			// Tagging with actionTag lets StopEffect cancel the entry action.
			inAction.Tag = actionTag;
			// Runs the entry action first and then calls ShowNormalAnim, so the normal effect
			// starts when entry finishes.
			_effectView.RunActions(inAction, new MTCallFunc(ShowNormalAnim));
		}
	}
	
	/// <summary>
	/// 修改普通特效类型,并开始播放普通特效
	/// </summary>
	/// <param name="type">特效类型</param>
	public void SetNormalEffectAnim(UIElementNormalEffectType type)
	{
		effectInfo.normalEffect = type;
		ShowNormalAnim();
	}
	
	/// <summary>
	/// 修改按钮被点击之后的特效类型
	/// </summary>
	/// <param name="type">特效类型</param>
	public void SetClickEffectAnim(UIElementClickEffectType type)
	{
		effectInfo.clickEffect = type;
	}
	
	/// <summary>
	/// 修改入场特效类型.
	/// 注意:如果入场特效已经播放完会不起作用,只有比入场特效开始播放都早的时候修改有效
	/// </summary>
	/// <param name="type">特效类型</param>
	public void SetInEffectAnim(UIElementInEffectType type)
	{
		effectInfo.inEffect = type;
	}
	
	/// <summary>
	/// 播放普通特效
	/// </summary>
	public void ShowNormalAnim()
	{
		if (_effectView == null)
		{
			return;
		}

		StopEffect();

		_effectView.transform.localScale = _scale;

		// A type with no matching branch leaves this null, so nothing runs and the view stays at
		// its base scale.
		MTFiniteTimeAction normalAnim = null;
		if (effectInfo.normalEffect == UIElementNormalEffectType.Breath)
		{
			normalAnim = EffectUtil.CreateBreatheEffect(_effectView, 0.95f, 1.02f, 0.9f);
		}
		else if (effectInfo.normalEffect == UIElementNormalEffectType.Notice)
		{
			normalAnim = EffectUtil.CreateNoticeAction(_effectView);
		}
		else if (effectInfo.normalEffect == UIElementNormalEffectType.NoticeJump)
		{
			normalAnim = EffectUtil.CreateNoticeJumpAction(_effectView, 1f, 5);
		}
		else if (effectInfo.normalEffect == UIElementNormalEffectType.BreathLight)
		{
			normalAnim = EffectUtil.CreateBreatheEffect(_effectView, 0.99f, 1.01f, 1.2f);
		}
		else if (effectInfo.normalEffect == UIElementNormalEffectType.BreathHeavy)
		{
			normalAnim = EffectUtil.CreateBreatheEffect(_effectView, 0.92f, 1.05f, 1f);
		}
		else if (effectInfo.normalEffect == UIElementNormalEffectType.Scale)
		{
			normalAnim = EffectUtil.CreateScaleEffct(_effectView, 0.97f, 1.03f, 1f);
		}

		if (normalAnim != null)
		{
			normalAnim.Tag = actionTag;
			_effectView.RunActions(normalAnim);
		}
	}
	
	
	#region 按钮被按下和松开的事件监听
	
	/// <summary>
	/// 按钮按下
	/// </summary>
	/// <param name="go"></param>
	public void OnDown(GameObject go)
	{
		if (_effectView == null)
		{
			return;
		}

		// Stops running effects first so they cannot overwrite the pressed scale. With the Scale
		// click type, a base scale of (1,1,1) becomes (0.85,0.85,0.85).
		StopEffect();
		_effectView.transform.localScale = _scale;
		if (effectInfo.clickEffect == UIElementClickEffectType.Scale)
		{
			_effectView.transform.localScale = _scale * 0.85f;
		}
	}

	/// <summary>
	/// 按钮松开
	/// </summary>
	/// <param name="go"></param>
	public void OnUp(GameObject go)
	{
		// Release restarts the normal effect, which resets the scale to base before running.
		ShowNormalAnim();
	}
	#endregion
}
