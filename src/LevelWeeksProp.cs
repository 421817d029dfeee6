using UnityEngine;
using System.Collections;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using DG.Tweening;
using System.Collections.Generic;

public class LevelWeeksProp : MonoBehaviour 
{

    private static LevelWeeksProp current;
    public static LevelWeeksProp Current { get { return current; } }

    public int bottom = 0;
    public int top = 220;
    public int addNum = 1;

    public RectTransform energy;
    public GameObject fullObj;

    private static GotPropSourceType gotSource;

    //能量当前值
    private int _energyValue = 0;
    //目标高度
    private float _targetPos = 0;
    private float _curPos = 0;
    //水是否正在全满动画
    private bool _isShowFullAnim = false;

    private bool updateView = false;

    private EventTriggerListener listener;

    int Value
    {
        get { return _energyValue; }
        set 
        {
            if (_energyValue < CommonConfig.lemonBoosterEnableCount && value >= CommonConfig.lemonBoosterEnableCount)
            {
                //追踪用户得到道具
                Tracker.Instance.TrackGotProp(0, UserModel.GetSystemId(SysteItemType.Prop, (int)PropsType.Weeks), 1, ((int)gotSource).ToString());
                
            }
            updateView = true;
            _energyValue = Mathf.Clamp(value, 0, CommonConfig.lemonBoosterEnableCount);
            //修改水的位置
            var percent = (float)_energyValue / CommonConfig.lemonBoosterEnableCount;
            _targetPos = (top - bottom) * percent + bottom;
            SetWaterPos();
        }
    }

    bool isEnergyFull
    {
        get
        {
            return _energyValue >= CommonConfig.lemonBoosterEnableCount;
        }
    }

    bool isWaterFull
    {
        get
        {
            return _curPos >= top;
        }
    }

    void Awake()
    {
        current = this;
    }

    void Start()
    {
        Value = 0;
#if UNITY_IOS || UNITY_ANDROID
        StartCoroutine(DelayMaskGameObject());
#endif
        //点击添加
        listener = GetComponent<EventTriggerListener>();
        listener.onClick = delegate(GameObject obj)
        {
            if (LevelController.Current.level.moves > 0 && Engine.Instance.isStable && !LevelController.Current.isWinAnimPlaying)
            {
                TryUseWeeksProp();
            }
        };

        //依据游戏内的相关收集目标行动相，柠檬的能量值有所增长
        ModelBinder.BindProp(ModelPropKey.LevelTargetsInstantly.ToString(), OnTargetsChangedInstantly);
        EventManager.RegisterEvent(TTEvent.OnWeekFullLemon.ToString(), FullEnergy);
    }

    IEnumerator DelayMaskGameObject()
    {
        yield return null;
        LevelController.Current.gridMask.MaskGameObject(energy.gameObject);
    }

    void OnDestroy()
    {
        current = null;
        ModelBinder.UnbindProp(ModelPropKey.LevelTargetsInstantly.ToString(), OnTargetsChangedInstantly);
        EventManager.UnregisterEvent(TTEvent.OnWeekFullLemon.ToString(), FullEnergy);
    }

    void FullEnergy()
    {
        gotSource = GotPropSourceType.Give;
        Value = Value + CommonConfig.lemonBoosterEnableCount;
    }

    void Update()
    {
        if (updateView && _curPos < _targetPos)
        {
            _curPos = _curPos + 5;
            if (_curPos > _targetPos)
            {
                updateView = false;
                _curPos = _targetPos;
            }
            SetWaterPos();
        }
        else if (_curPos > _targetPos)
        {
            updateView = false;
            _curPos = _targetPos;
            SetWaterPos();
        }
    }

    void SetWaterPos()
    {
        var energyPos = energy.anchoredPosition;
        energyPos.y = _curPos;
        energy.anchoredPosition = energyPos;

        fullObj.SetActive(isWaterFull);
    }

    void OnTargetsChangedInstantly(object value)
    {
        TargetModelChangeInfo info = value as TargetModelChangeInfo;

        if (info.isWeekProp)
        {
            gotSource = GotPropSourceType.Collect;
            Value = Value + addNum;
        }
    }

    /// <summary>
    /// 尝试使用位面魔法
    /// </summary>
    /// <returns></returns>
    public bool TryUseWeeksProp()
    {
        if (isWaterFull && Engine.Instance.UseProps(PropsType.Weeks))
        {
            _isShowFullAnim = false;
            Value = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 前端播放位面魔法
    /// </summary>
    /// <returns></returns>
    public bool TryShowFullAnim()
    {
        if (!_isShowFullAnim && isEnergyFull)
        {
            _isShowFullAnim = true;

            Engine.Instance.DelayToStable(2f);
            EffectController.Current.PlayEffectAnim(
                "Effects/Spine/lemonbeng",
                "Effects/Spine/lemonxiao",
                "props_colorBomb",
                (GameObject view, GameObject par) =>
                {
                    par.SetActive(false);
                    var centerCell = LevelController.Current.level.currentGrid.GetActiveCenterCell();
                    view.transform.localPosition = new Vector3(centerCell.col, centerCell.row, view.transform.position.z);
                    view.transform.localScale = Vector3.zero;
                    view.RunActions(
                        new MTScaleTo(0.5f, 1, 1, 1),
                        new MTCallFunc(() => view.ShowSpineAnim("lemonbeng")),
                        new MTDelayTime(0.5f),
                        new MTCallFunc(() =>
                        {
                            par.transform.position = view.transform.position + new Vector3(0, 0, 1);
                            par.transform.localScale = Vector3.one * 1.2f;
                            par.ShowSpineAnim("lemonxiao");
                        }),
                        new MTDelayTime(1),
                        new MTCallFunc(() => par.SetActive(false)),
                        new MTSpawn(
                            new MTScaleTo(0.5f, 0.6f, 0.6f, 0.6f),
                            new MTMoveTo(0.5f, fullObj.transform.position, true)
                        ),
                        new MTCallFunc(() => view.SetActive(false))
                    );
                },
                fullObj.transform.position,
                0.6f,
                5.0f,
                -1.0f,
                -5.0f
            );
            return true;
        }
        return false;
    }
}
