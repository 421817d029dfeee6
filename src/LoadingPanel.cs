/*
 * Shows a loading box held in the UI manager's global cache, which Current uses to look it up.
 * While shown, it sits above its sibling panels and keeps turning its loading icon.
 */
using UnityEngine;

public class LoadingPanel : PopupPanel, UICacheInfo
{
    public Transform loading;
    public Vector3 loadingRotateSpeed = new Vector3(0, 0, 360);

    public static LoadingPanel Current {
        get {
            return QuabeRex.Singleton<UIManager>.Instance.GetCacheGameObject<LoadingPanel>();
        }
    }

    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Box;
    }

    bool UICacheInfo.GlobalCache()
    {
        return true;
    }

    GameObject UICacheInfo.CacheGameObject()
    {
        return gameObject;
    }

    void Awake()
    {
        // If adding to the cache fails, the method returns before base initialisation and before
        // the panel is hidden.
        if (!QuabeRex.Singleton<UIManager>.Instance.AddCacheGameObject<LoadingPanel>(this)){
            return;
        }
        base.Awake();
        gameObject.SetActive(false);
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        transform.SetAsLastSibling();
    }
    
    void Update()
    {
        // With the default speed, the icon turns a full 360 degrees per second about z, in the
        // negative direction.
        loading.transform.Rotate(-Time.deltaTime * loadingRotateSpeed);
    }
}
