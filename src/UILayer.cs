/*
 * Layer root that, on Start, instantiates each configured UILayerChild prefab as its own child. It
 * reports itself to the UI cache as non-global with the serialized holder type. Each instance
 * takes the entry's name and unit scale, and a RectTransform gets zero left and right offsets,
 * spanning its horizontal anchors with vertical offsets untouched. Entries whose asset fails to
 * load are skipped, and entries flagged excuteEvent fire their eventType with the new instance.
 */
using UnityEngine;
using System.Collections.Generic;


public class UILayer : MonoBehaviour, UICacheInfo
{
    public List<UILayerChild> children;
    public UIHolderType holderType = UIHolderType.HUD;

    public UIHolderType HolderType()
    {
        return holderType;
    }

    public bool GlobalCache()
    {
        return false;
    }

    public GameObject CacheGameObject()
    {
        return gameObject;
    }

    void Start()
    {
        for (int i = 0; i < children.Count; i++)
        {
            UILayerChild child = children[i];
            GameObject obj = ResourceUtils.Load<GameObject>(child.assetPath);

            if (obj == null)
                continue;

            GameObject panel = GameObject.Instantiate(obj, transform);
            panel.name = child.name;
            panel.transform.localScale = Vector3.one;

            RectTransform rectTransform = panel.transform as RectTransform;
            if (rectTransform != null)
            {
                Vector2 offsetMin = rectTransform.offsetMin;
                Vector2 offsetMax = rectTransform.offsetMax;
                offsetMin.x = offsetMax.x = 0;
                rectTransform.offsetMin = offsetMin;
                rectTransform.offsetMax = offsetMax;
            }

            if (child.excuteEvent)
            {
                QuabeRex.EventManager.ExecuteEvent<GameObject>(child.eventType.ToString(), panel);
            }
        }
    }
}

[System.Serializable]
public class UILayerChild
{
    public string name;
    public string assetPath;
    public string bundleName;
    public bool excuteEvent;
    public TTEvent eventType;
}
