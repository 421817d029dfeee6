/*
 * In-level prop bar and the state machine for using a prop. Awake publishes the instance as
 * Current; OnDestroy clears it and unbinds the prop model listener. Init must run once before use:
 * it indexes the child LevelBottomBarItems by type, binds that listener, lays out the bar and
 * shows only the props listed for the level. Press arms a prop, adding a highlight effect and
 * notice text, or disarms it. UsingProps is the input hook that then applies the armed prop to a
 * tapped cell through Engine, or cancels it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelBottomBar : MonoBehaviour
{
    public GameObject PropIntroBox;
    public Text PropContent;
    public RectTransform Props;
    public GameObject weeksProp;    //双周赛道具左移
    public GameObject redGreenPower;    // 红绿大作战左移
    public GameObject propBg;   // 道具栏底图
    public SpriteRenderer mask;  //点击以后，显示一层黑色，然后这个道具按钮前面为透明

    private PropsType activeProp;
    private GameObject _activeHolo;
    /// <summary>
    /// Static handle used by the items' click handler and by CancelPropState.
    /// </summary>
    private static LevelBottomBar current;
    public static LevelBottomBar Current { get { return current; } }

    /// <summary>
    /// One item per prop type. Dictionary.Add throws on a second item of the same type, so Init
    /// also throws if it is called twice.
    /// </summary>
    private Dictionary<PropsType, LevelBottomBarItem> items = new Dictionary<PropsType, LevelBottomBarItem>();

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        current = null;
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserProps.ToString(), OnPropsChanged);
    }

    public void Init()
    {
        Props.gameObject.SetActive(true);

        LevelBottomBarItem[] _items = gameObject.GetComponentsInChildren<LevelBottomBarItem>();
        for (int i = 0; i < _items.Length; i++)
        {
            items.Add(_items[i].type, _items[i]);
        }
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserProps.ToString(), OnPropsChanged);

        weeksProp.SetActive(false);
        redGreenPower.SetActive(false);
        propBg.SetActive(false);
        // A level with a weeks-collection target shows weeksProp; otherwise a red-green level
        // shows redGreenPower. Both cases shift the props to x = -250, and only the plain case
        // shows the bar background.
        if (LevelController.Current.level.GetTargetIndexByItem(ItemType.Element, (int)ElementType.WeeksCollection, ElementColor.None) >= 0)
        {
            weeksProp.SetActive(true);
            var pos = Props.anchoredPosition;
            pos.x = -250f;
            Props.anchoredPosition = pos;
        }
        else if (LevelController.Current.level.redGreenPowerEnable)
        {
            redGreenPower.SetActive(true);
            var pos = Props.anchoredPosition;
            pos.x = -250f;
            Props.anchoredPosition = pos;
        }
        else
        {
            propBg.SetActive(true);
        }

        mask.material.SetFloat("_StencilRef", 2);
        //关闭提示
        PropIntroBox.SetActive(false);

        // Stays empty while no prop is unlocked at the user's max level, which hides every item.
        // Otherwise it holds the level's prop list without duplicates.
        HashSet<PropsType> propHash = new HashSet<PropsType>();
        if (CommonConfig.Instance.IsAnyPropUnlock(GameManager.Instance.User.CurrMaxLevel))
        {
            for (int i = 0; i < LevelController.Current.level._propsInLvList.Count; ++i)
            {
                PropsType curType = LevelController.Current.level._propsInLvList[i];
                if (!propHash.Contains(curType))
                {
                    propHash.Add(curType);
                }
            }
        }
        Dictionary<PropsType, LevelBottomBarItem>.Enumerator iter = items.GetEnumerator();
        while (iter.MoveNext())
            iter.Current.Value.Show = propHash.Contains(iter.Current.Key);
    }

    public GameObject GetItem(PropsType type)
    {
        if (items.ContainsKey(type))
            return items[type].gameObject;

        // Returns null when Init found no item of this type.
        return null;
    }

    /// <summary>
    /// Returns true whenever a prop is armed, so the caller can treat the input as taken. With no
    /// cell the prop is disarmed (except during a tutorial); with a cell it is applied.
    /// </summary>
    public bool UsingProps(CellModel cell = null)
    {
        if (activeProp != PropsType.None)
        {
            if (cell == null)
            {
                if (!TutorManager.isTutorAct()) { CancelPropState(); }
            }
            else
            {
                OnPropsUse(cell);
            }
            return true;
        }
        return false;
    }

    public void Press(LevelBottomBarItem item)
    {
        if (!LevelController.Current.IsOperatable())
            return;

        SoundManager.Instance.PropButtonSelect();

        // A press while any prop is armed only disarms it, even on a different item; a second
        // press is needed to arm that one.
        if (activeProp != PropsType.None)
        {
            this.CancelPropState();
        }
        else
        {
            activeProp = item.type;
            
            string path = "Effects/Particle/item_highlight/item_highlight";
            _activeHolo = AssetUtility.InstantiatePrefab(path);
            QuabeRex.Utils.TransformUtil.AddChild(EffectController.Current.uiEffectsHolder, _activeHolo.transform, false);
            // The highlight is placed over the pressed item at z = -22.
            _activeHolo.transform.position = new Vector3(item.transform.position.x, item.transform.position.y, -22);

            PropIntroBox.SetActive(true);
            PropContent.text = GetPropNoticeText(activeProp);
        }
    }

    private string GetPropNoticeText(PropsType type)
    {
        if(type == PropsType.Spoon)
        {
            return LangConfig.Current.GetLangByKey("guidance_daoju_Golden_Spoon");
        }
        else if(type == PropsType.Cross)
        {
            return LangConfig.Current.GetLangByKey("guidance_daoju_JellyCross");
        }
        else if(type == PropsType.ColorBomb)
        {
            return LangConfig.Current.GetLangByKey("guidance_daoju_JellyStor");
        }
        // Other types use "levelBottom.notice." followed by the enum name.
        return LangConfig.Current.GetLangByKey("levelBottom.notice." + type);
    }

    /// <summary>
    /// Fires on UserProps model changes and redraws every item.
    /// </summary>
    void OnPropsChanged(object changeValue)
    {
        Dictionary<PropsType, LevelBottomBarItem>.Enumerator iter = items.GetEnumerator();
        while (iter.MoveNext())
            iter.Current.Value.UpdateView();
    }

    void OnPropsUse(CellModel curCell)
    {
        if (curCell==null || !curCell.CanUseProp(activeProp))
        {
            CancelPropState();
            return;
        }
     
        // When Engine rejects the use, the prop stays armed so another cell can be tried; on
        // success the tutorial step is also completed.
        if (Engine.Instance.UseProps(activeProp, curCell))
        {
            this.CancelPropState();
            QuabeRex.Singleton<TutorManager>.Instance.TryDone();
        }
    }

    void CancelPropState()
    {
        activeProp = PropsType.None;
        if (_activeHolo != null)
        {
            // The highlight goes back to the object pool, and the field is cleared so a repeated
            // cancel does nothing more.
            ObjectPool.PoolDestroy(_activeHolo);
            _activeHolo = null;
        }
        // Uses the static Current, which is this bar for as long as it is the live instance.
        Current.PropIntroBox.SetActive(false);
    }
}
