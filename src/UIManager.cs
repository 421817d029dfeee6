/*
 * Builds the scene's UI layer hierarchy under the root Canvas named "UI" and parks UI objects in
 * it by holder type. CreateUIHierarchy makes one full-stretch holder per UIHolderType, moves the
 * canvas's existing children into HUD, places every cached UICacheInfo object into its holder and
 * then fires OnLevelUICreated. The cache is keyed by type and outlives a hierarchy.
 * ResetUIHierarchy must run before another build, since holders are added with Dictionary.Add and
 * a second build would throw on the duplicate keys.
 */
using System;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
    //UI 节点开启渲染顺序
    private static UIHolderType[] createOrderHolders = new UIHolderType[]
    {
        UIHolderType.HUD,
        UIHolderType.Overlay,
        UIHolderType.Box,
        UIHolderType.Info,
        UIHolderType.Effect,
    };

    //UI 节点Z轴层次
    private static UIHolderType[] showOrderHolders = new UIHolderType[]
    {
        UIHolderType.Overlay,
        UIHolderType.HUD,
        UIHolderType.Box,
        UIHolderType.Info,
        UIHolderType.Effect,
    };

    /// <summary>
    /// Set once by Init; OnLevelWasLoaded does nothing until then.
    /// </summary>
    private bool _isInited;

    /// <summary>
    /// Holds one holder per type, filled by CreateUIHierarchy and emptied by ResetUIHierarchy;
    /// while it is empty, AddToHolder and the overlay calls do nothing.
    /// </summary>
    private Dictionary<UIHolderType, RectTransform> _holders = new Dictionary<UIHolderType, RectTransform>();

    /// <summary>
    /// Holds one UICacheInfo per generic key type from AddCacheGameObject; entries are placed again
    /// each time the hierarchy is built.
    /// </summary>
    private Dictionary<Type, UICacheInfo> _cacheObjects = new Dictionary<Type, UICacheInfo>();

    public void Init()
    {
        // The guard keeps repeated Init calls from building the hierarchy twice.
        if (!_isInited)
        {
            _isInited = true;
            OnLevelWasLoaded();
        }
    }

    private void OnLevelWasLoaded()
    {
        if (!_isInited)
        {
            return;
        }
        CreateUIHierarchy();
    }

    //创建关卡 UI 层级结构
    private void CreateUIHierarchy()
    {
        // A leading slash in Find only matches a root-level object named UI. Without it or its
        // Canvas no holders are made, so AddToHolder skips everything, yet the event below still
        // fires.
        GameObject go = GameObject.Find("/UI");
        Canvas canvasComponent = null;
        if (go != null)
        {
            canvasComponent = go.GetComponent<Canvas>();
        }

        //初始化 UI 节点
        if (canvasComponent != null)
        {
            for (int i = 0; i < createOrderHolders.Length; i++)
            {
                // HUD is first in createOrderHolders, so when it takes over the canvas children
                // only the pre-existing content moves, not the holders created after it.
                _holders.Add(createOrderHolders[i], CreateHolder(createOrderHolders[i], canvasComponent, i - 2));
            }

            // Calling SetAsLastSibling in show order leaves the siblings as Overlay, HUD, Box,
            // Info, Effect, and later siblings draw over earlier ones within the same canvas.
            for (int i = 0; i < showOrderHolders.Length; i++)
            {
                _holders[showOrderHolders[i]].SetAsLastSibling();
            }

            canvasComponent.worldCamera = Camera.main;
            // Objects cached before the build, or kept through a reset, are re-parented into the
            // new holders here.
            var enumerator = _cacheObjects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UICacheInfo info = enumerator.Current.Value;
                AddToHolder(info);
            }
        }
        EventManager.ExecuteEvent(TTEvent.OnLevelUICreated.ToString());
    }

    public void ResetUIHierarchy()
    {
        _holders.Clear();
        var tobeRemovedList = new List<Type>();
        var enumerator = _cacheObjects.GetEnumerator();
        while (enumerator.MoveNext())
        {
            UICacheInfo info = enumerator.Current.Value;
            // Only global entries with a live object are kept; a destroyed Unity object also
            // compares equal to null, so it is dropped too.
            if (info != null && info.GlobalCache() && info.CacheGameObject() != null)
            {
                // The object moves under the manager so it no longer hangs from a holder that
                // _holders has just forgotten.
                info.CacheGameObject().transform.SetParent(this.transform, false);
            }
            else
            {
                tobeRemovedList.Add(enumerator.Current.Key);
            }
        }

        // Removal waits until after the loop because changing a Dictionary while enumerating it
        // throws InvalidOperationException.
        for (int i = 0; i < tobeRemovedList.Count; i++)
        {
            _cacheObjects.Remove(tobeRemovedList[i]);
        }
    }

    //创建 UI 显示层的节点（Temp、Overlay、HUD、Box、Info、Effects、Tips）
    private RectTransform CreateHolder(UIHolderType holderType, Canvas canvas, int layer)
    {
        GameObject go = new GameObject(holderType.ToString());
        RectTransform rt = go.AddComponent<RectTransform>();

        // Anchors at 0 and 1 with zero offsets make each holder stretch over the whole canvas.
        rt.anchorMin = new Vector2(0.0f, 0.0f);
        rt.anchorMax = new Vector2(1.0f, 1.0f);
        rt.offsetMin = new Vector2(0.0f, 0.0f);
        rt.offsetMax = new Vector2(0.0f, 0.0f);

        if (holderType == UIHolderType.Overlay)
        {
            go.AddComponent<ModalOverlay>();
        }
        else if (holderType == UIHolderType.HUD)
        {
            Transform t = canvas.transform;
            // The loop always takes child 0 because each SetParent shrinks the canvas's child
            // list; the holder is not parented yet, so it never moves itself.
            while (t.childCount > 0)
            {
                t.GetChild(0).SetParent(rt, false);
            }
        }

        rt.SetParent(canvas.transform, false);

        // Holders whose enum value exceeds 1 get their own override-sorting Canvas on the UI
        // layer, ordered by value times 100 (a value of 3 sorts at 300), plus a GraphicRaycaster
        // so their graphics still receive clicks.
        int orderLayer = (int) holderType;
        if (orderLayer > 1)
        {
            Canvas c = rt.gameObject.AddComponent<Canvas>();
            c.overrideSorting = true;
            c.sortingLayerName = "UI";
            c.sortingOrder = orderLayer*100;

            var ray = rt.gameObject.AddComponent<GraphicRaycaster>();
        }

        return rt;
    }

    //根据节点类型获取相应的节点
    private RectTransform GetHolderByType(UIHolderType type)
    {
        if (_holders.ContainsKey(type))
        {
            return _holders[type];
        }
        return null;
    }

    //UICacheInfo 类型添加（PopBox）类
    public void AddToHolder(UICacheInfo info)
    {
        // A null info, or one without a game object, is ignored.
        if (info != null)
        {
            GameObject go = info.CacheGameObject();
            if (go != null)
            {
                AddToHolder(info.HolderType(), go.transform);
            }
        }
    }

    //将物体放置到指定的类型 UI 节点
    public void AddToHolder(UIHolderType holderType, Transform child, bool worldStay = false)
    {
        RectTransform holder = GetHolderByType(holderType);
        if (holder != null && child != null)
        {
            // With worldStay false the child keeps its local position, rotation and scale under
            // the new holder.
            child.SetParent(holder, worldStay);

            if (holderType == UIHolderType.Box)
            {
                UIBoxOverlay.StaticUpdateView();
            }
        }
    }

    public void ShowModalOverlay(Action touchHandler = null)
    {
        RectTransform holder = GetHolderByType(UIHolderType.Overlay);
        if (holder != null)
        {
            // Only the Overlay holder has a ModalOverlay, added in CreateHolder; activating it
            // shows the whole overlay layer.
            var o = holder.GetComponent<ModalOverlay>();
            o.clickHandler = touchHandler;
            o.gameObject.SetActive(true);
        }
    }

    public void HideModalOverlay()
    {
        RectTransform holder = GetHolderByType(UIHolderType.Overlay);
        if (holder != null)
        {
            var o = holder.GetComponent<ModalOverlay>();
            // The handler is cleared so an earlier caller's callback cannot fire on a later show.
            o.clickHandler = null;
            o.gameObject.SetActive(false);
        }
    }

    public bool AddCacheGameObject<T>(UICacheInfo info)
    {
        Type type = typeof(T);
        // The key is T, not the runtime type of info. A second registration for the same T
        // destroys the new object and keeps the first.
        if (_cacheObjects.ContainsKey(type))
        {
            UnityEngine.Object.Destroy(info.CacheGameObject());
            return false;
        } 
        _cacheObjects.Add(type, info);
        // If the hierarchy is not built yet, this placement does nothing and CreateUIHierarchy
        // places the object later.
        AddToHolder(info);
        return true;
    }

    public T GetCacheGameObject<T>()
    {
        Type type = typeof(T);
        if (_cacheObjects.ContainsKey(type))
        {
            // The stored UICacheInfo is cast through object, so T must be its type or a base of it
            // or the cast throws InvalidCastException; a missing key gives default(T).
            return (T) (object) _cacheObjects[type];
        }
        return default(T);
    }

    public UICacheInfo GetCacheGameObject(Type type)
    {
        if (_cacheObjects.ContainsKey(type))
        {
            return _cacheObjects[type];
        }
        return null;
    }
}
