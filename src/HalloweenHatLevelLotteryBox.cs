/*
 * Runs the hat-pick lottery shown after a Halloween level is won. While the panel idles in Init, a
 * hint coroutine starts after 10 seconds and wiggles random hats. A click moves the state to
 * PlayEffect, so later clicks are ignored. The click draws a weighted award from a config entry
 * chosen by rotation, grants it, and reveals it under the picked hat with the other awards under
 * the remaining hats. The picked award then flies to a target point before this panel closes and
 * the win box opens with the level info stored at show time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;

/// <summary>
/// halloween 活动 传送之门 关卡抽奖活动
/// </summary>
public class HalloweenHatLevelLotteryBox : PopupPanel
{
    // 显示状态
    private enum DisplayState
    {
        Init = 1,
        PlayEffect,
        GainAward,
    }

    // 关卡活动配置
    private WitchPitchConfigItem _configItem;

    // 选中奖励
    private SystemAwardItem _awardItem;

    // 通关信息
    private LevelSuccInfo _levelSuccInfo;

    // 当前状态
    private DisplayState _currentState = DisplayState.Init;

    // 当前抽奖选择下标
    private int _selectIndex = 0;

    // 帽子框
    [SerializeField]
    private AwardItemDisplay[] _items;

    // 帽子框背景动画
    [SerializeField]
    private SkeletonGraphic[] _itemBkAnims;

    // 帽子框背景曲线
    [SerializeField]
    private AnimationCurve _itemBkShowCurve;

    // 帽子动画
    [SerializeField]
    private SkeletonGraphic[] _itemAnims;

    // 目标点
    [SerializeField]
    private Transform _flyTargetPos;

    // 拖尾曲线
    [SerializeField]
    private AnimationCurve _flyCurve;

    // 上一次操作的时间
    private float _lastTime;

    // 提示动画时间
    private float _fingerTipTime = 10f;
    
    // 提示动画是否显示
    private bool _fingerVisible = false;

    protected override void OnShowEffectStart()
    {
        // State, slot visibility and background scale are reset on every show, because an earlier
        // run leaves a slot visible, its background scaled to 0.5 and faded.
        base.OnShowEffectStart();

        //隐藏避免运行时被关闭隐藏了
        _currentState = DisplayState.Init;
        for (int i = 0; i < _items.Length; i++) {
        	_items[i].gameObject.SetActive(false);
        }

		for (int i = 0; i < _itemBkAnims.Length; i++) {
        	_itemBkAnims[i].transform.localScale = Vector3.one;
        	_itemBkAnims[i].gameObject.SetActive(false);
        }

        // The `as` cast yields null if the panel data is not a LevelSuccInfo; the value is passed
        // on unchanged to the win box in PopUpAward.
        _levelSuccInfo = _popupPanelAnimInfo.data as LevelSuccInfo;
        Tracker.Instance.TrackHallowmasWitchPitch(1);
    }

    public override bool CanEscape()
    {
        return base.CanEscape();
    }

	void Update()
	{
		// Once the hint is running, the timer stops counting. The hint starts only while still in
		// Init, so it cannot restart after a click.
		if (this._fingerVisible) return;

        this._lastTime += Time.deltaTime;
		if (this._lastTime >= this._fingerTipTime && !this._fingerVisible && this._currentState == DisplayState.Init) {
			this._fingerVisible = true;
			StartCoroutine(this.PlayTipsAnim());
		}
	}

	IEnumerator PlayTipsAnim()
	{
		// Slots are handled 1-based here and shifted to 0-based only when indexing `_itemAnims`.
		int lastIndex = 0;
		while (_fingerVisible)
		{
			int random = MTRandom.GetRandomInt(1, 6);
			// A repeat of the previous slot is bumped to the next one, so the same hat is not
			// hinted twice in a row.
			if (random == lastIndex)
			{
				if (lastIndex == 6)
				{
					lastIndex = 1;
				}
				else
				{
					lastIndex = random + 1;
				}
			}
			else
			{
				lastIndex = random;
			}

			_itemAnims[lastIndex - 1].AnimationState.SetAnimation(0, "maozi3", false);
			yield return new WaitForSeconds(1.7f);
			// A click during the 1.7 second wait clears `_fingerVisible`. This skips the reset
			// animation, and the loop ends.
			if (_fingerVisible) {
				_itemAnims[lastIndex - 1].AnimationState.SetAnimation(0, "maozi1", false);
			}
		}
	}

	/// <summary>
	/// 帽子点击事件
	/// </summary>   	
    public void OnClickItem(int selectIndex)
    {
        // 当前操作中
        if (this._currentState != DisplayState.Init)
        {
            return;
        }

        // The state changes before the coroutine starts, so a second click in the same frame is
        // rejected.
        this._currentState = DisplayState.PlayEffect;
        this._fingerVisible = false;
        
        Tracker.Instance.TrackHallowmasWitchPitch(2);

        // `selectIndex` is 1-based, as ShowAward subtracts one everywhere.
        StartCoroutine(ShowAward(selectIndex));
    }

    private IEnumerator ShowAward(int selectIndex)
    {
        // 所有帽子
    	for (int i = 0; i < _itemAnims.Length; i++) {
        	// Setting every hat to looping "maozi1" overrides any hint animation still playing.
        	_itemAnims[i].AnimationState.SetAnimation(0, "maozi1", true);
        }
        
        yield return new WaitForFixedUpdate();

		int awardIndex = 0;
        // 得奖励
		_awardItem = GetAward(out awardIndex);
        // 特殊奖励处理
        ReplaceTicket(ref _awardItem);

        DebugEx.Log("Dev", "current awardIndex : " + awardIndex, Color.blue, false);

		_selectIndex = selectIndex - 1;

        // 选中动画
        _itemAnims[selectIndex - 1].AnimationState.SetAnimation(0, "maozi2", false);
        _items[selectIndex - 1].UpdateData(GetReplaceTicket(_configItem.awards[awardIndex]));
		_items[selectIndex - 1].gameObject.SetActive(true);
        _items[selectIndex - 1].transform.localScale = Vector3.zero;
		// 帽子框动画
		_items[selectIndex - 1].transform.DOScale(1f, 1f);

		_itemBkAnims[selectIndex - 1].transform.localScale = Vector3.zero;
        _itemBkAnims[selectIndex - 1].gameObject.SetActive(true);
        _itemBkAnims[selectIndex - 1].transform.DOScale(0.5f, 1f).SetEase(_itemBkShowCurve);

        // The 2 second wait lets the picked slot's 1 second scale-in finish before the other slots
        // appear.
        yield return new WaitForSeconds(2f);

        // `index` counts only the unpicked slots and skips over `awardIndex`. For example, with
        // awardIndex 2 and slot 0 picked, slots 1 and 2 show awards 0 and 1, and slots 3, 4 and 5
        // show awards 3, 4 and 5. With as many awards as slots, each award appears once.
        int index = 0;
        // 初始化其他帽子奖励
        for (int i = 0; i < _items.Length; i++) {
        	// 跳过已选择的
	       	if (i != (selectIndex - 1)) {
        		// 当前为奖励帽子
        		if (index < awardIndex) {
        			_itemAnims[i].AnimationState.SetAnimation(0, "maozi2", false);
	        		_items[i].UpdateData(GetReplaceTicket(_configItem.awards[index]));
                    _items[i].gameObject.SetActive(true);
                    _items[i].transform.localScale = Vector3.zero;
                    _items[i].transform.DOScale(1f, 1f);
        		} else {
	        		_itemAnims[i].AnimationState.SetAnimation(0, "maozi2", false);
	        		_items[i].UpdateData(GetReplaceTicket(_configItem.awards[index + 1]));
                    _items[i].gameObject.SetActive(true);
                    _items[i].transform.localScale = Vector3.zero;
                    _items[i].transform.DOScale(1f, 1f);
	        	}
	        	index++;
        	}
        }

        yield return new WaitForSeconds(1f);

        this._currentState = DisplayState.PlayEffect;
        StartCoroutine(this.PopUpAward());
    }

    /// <summary>
    /// 特殊奖励处理
    /// </summary>
	public SystemAwardItem GetReplaceTicket(SystemAwardItem award)
	{
		// Because `award` is a by-value parameter, the ref call can only reassign this local and
		// never the caller's variable.
		return ReplaceTicket(ref award);
	}

	/// <summary>
    /// 特殊奖励处理
    /// </summary>
	public SystemAwardItem ReplaceTicket(ref SystemAwardItem award)
	{
        // An Energy award of subtype 3 falls back to subtype 1 when the Halloween activity model
        // is missing or not open. Subtype 4 is handled the same way with the Christmas model.
        if ((QuabeRex.Singleton<HalloweenManager>.Instance.HalloweenActivityModel == null || !QuabeRex.Singleton<HalloweenManager>.Instance.HalloweenActivityModel.IsOpen)
            && award.type == SysteItemType.Energy
			&& award.subType == 3) {
			award.type = SysteItemType.Energy;
            award.subType = 1;
        }

        if ((QuabeRex.Singleton<ChristmasManager>.Instance.ChristmasActivityModel == null || !QuabeRex.Singleton<ChristmasManager>.Instance.ChristmasActivityModel.IsOpen)
            && award.type == SysteItemType.Energy
            && award.subType == 4) {
            award.type = SysteItemType.Energy;
            award.subType = 1;
        }
		return award;
	}

    IEnumerator PopUpAward()
    {
		float delayTime = 0.5f;
		float flyTime = 1f;
		yield return new WaitForSeconds(delayTime);

		// 飞向目标点, 放大消失
        _items[_selectIndex].transform.DOMove(_flyTargetPos.position, flyTime).SetEase(_flyCurve);
        _items[_selectIndex].transform.DOScale(0.67f, flyTime);
        _items[_selectIndex].DoFade(0f, flyTime);

        _itemBkAnims[_selectIndex].DOFade(0f, flyTime);

        yield return new WaitForSeconds(flyTime);

        // This panel is hidden before the win box is shown.
        PopupPanelManager.Current.HideHalloweenHatLevelLotteryBox(this, PopupPanelCloseType.OK);
        PopupPanelManager.Current.ShowEndWinBox(this._levelSuccInfo);
    }

    /// <summary>
    /// 获取奖励
    /// </summary>
    /// <param name="groupIndex">奖励组index</param>
    private SystemAwardItem GetAward(out int groupIndex)
    {
        // Config entries are used in rotation by lifetime play count. For example, a count of 7
        // with 3 entries picks entry 1, and the count then becomes 8.
        int configIndex = QuabeRex.Singleton<GameManager>.Instance.User.HalloweenHat.PlayHatLotteryCount % WitchPitchConfig.Instance.items.Count;
        _configItem = WitchPitchConfig.Instance.items[configIndex];
        
        // 本次轮转次数增加
        QuabeRex.Singleton<GameManager>.Instance.User.HalloweenHat.PlayHatLotteryCount++;

        DebugEx.Log("Dev", "Current Award Config Index : " + configIndex, Color.green, false);

        // Weights are summed so one random draw can be walked down the list.
        int total = 0;
        for (int i = 0; i < _configItem.weights.Count; i++)
        {
            total += _configItem.weights[i];
        }

        // 随机

        int randomWeight = MTRandom.GetRandomInt(0, total);
        List<SystemAwardItem> assetList = new List<SystemAwardItem>();
        for (int i = 0; i <= _configItem.awards.Count; i++)
        {
            // Each weight is subtracted until the remainder reaches zero or below. For example,
            // with weights [5,3,2] and a draw of 7: 7−5=2, then 2−3=−1, which selects award 1.
            randomWeight -= _configItem.weights[i];
            if (randomWeight <= 0)
            {
                groupIndex = i;
                assetList.Add(GetReplaceTicket(_configItem.awards[groupIndex]));
                // The award is granted here, with replacement applied, before any animation plays.
                // Tracking uses 1-based entry and award numbers.
                QuabeRex.Singleton<GameManager>.Instance.User.GainHatLotteryAward(assetList);
                Tracker.Instance.TrackHallowmasWitchPitch(3, configIndex + 1, groupIndex + 1);
                return _configItem.awards[i];
            }
        }

        // 没抽中给最后一个
        groupIndex = _configItem.awards.Count - 1;
        assetList.Add(GetReplaceTicket(_configItem.awards[groupIndex]));
        QuabeRex.Singleton<GameManager>.Instance.User.GainHatLotteryAward(assetList);
        		Tracker.Instance.TrackHallowmasWitchPitch(3, configIndex + 1, groupIndex + 1);
        return _configItem.awards[groupIndex];
    }

    
}
