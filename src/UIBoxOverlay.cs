/*
 * Manages one shared dark overlay that sits just beneath the top-most active box panel among its
 * siblings. Each UIBoxOverlayInfo calls StaticUpdateView when it is enabled or disabled.
 * UpdateView finds the last active sibling carrying that component, fades the overlay in to that
 * box's alpha and reorders the siblings so the box sits above the overlay. When no box is left, it
 * fades the overlay out and deactivates it. Clicks on the overlay go to that box's callback, and
 * the chosen box is published through ModelBinder under UIBoxOrder.
 */
using UnityEngine;
using System;
using QuabeRex;
using QuabeRex.UI;

public class UIBoxOverlay : MonoBehaviour, UICacheInfo
{
    ModalOverlay _overlay;
    ImageFade _imageFade;

    UIBoxOverlayInfo _lastUIBoxOverlayInfo;
    bool _isVisible = true;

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
        return this.gameObject;
    }

    /// <summary>
    /// Resolves the instance from the UIManager cache, so it is null until an instance has
    /// registered in Awake.
    /// </summary>
    public static UIBoxOverlay Current
    {
        get
        {
            if (UIManager.Instance == null)
            {
                return null;
            }

            return UIManager.Instance.GetCacheGameObject<UIBoxOverlay>();
        }
    }

    public static void StaticUpdateView()
    {
        UIBoxOverlay overlay = Current;
        if (overlay != null)
        {
            overlay.UpdateView();
        }
    }

    /// <summary>
    /// Only stores the flag; it takes effect at the next UpdateView, and only when exactly one
    /// popup panel is active.
    /// </summary>
    public static void SetMaskVisble(bool isVisible)
    {
        UIBoxOverlay overlay = Current;
        if (overlay != null)
        {
            overlay._isVisible = isVisible;
        }
    }

    void Awake()
    {
        // When registration fails, setup stops here and the overlay and fade components are not
        // added.
        if (!UIManager.Instance.AddCacheGameObject<UIBoxOverlay>(this))
        {
            return;
        }

        _overlay = gameObject.AddComponent<ModalOverlay>();
        _overlay.color = Color.black;
        _overlay.clickHandler = OverlayClickHandler;

        _imageFade = gameObject.AddComponent<ImageFade>();
    }

    public static bool HasBox()
    {
        UIBoxOverlay overlay = Current;
        return overlay != null && overlay.gameObject.activeSelf;
    }

    void UpdateView()
    {
        _lastUIBoxOverlayInfo = null;

        Transform parent = this.transform.parent;
        // Counts active siblings that have a PopupPanel; the overlay image follows _isVisible only
        // when this count is exactly one.
        int count = 0;
        for (int i = parent.childCount; i > 0; --i)
        {
            int index = i - 1;
            GameObject g = parent.GetChild(index).gameObject;

            if (g.activeSelf)
            {
                PopupPanel panel = g.GetComponent<PopupPanel>();
                if (panel != null)
                {
                    ++count;
                }
            }
        }


        // Walks the siblings from last to first so the top-most active box wins; the loop stops at
        // the first match.
        for (int i = parent.childCount; i > 0; --i)
        {
            int index = i - 1;
            GameObject g = parent.GetChild(index).gameObject;

            if (g.activeSelf)
            {
                _lastUIBoxOverlayInfo = g.GetComponent<UIBoxOverlayInfo>();
                if (_lastUIBoxOverlayInfo != null)
                {
                    var image = this.gameObject.GetComponent<UnityEngine.UI.Image>();
                    if (null != image && 1 == count)
                    {
                        image.enabled = _isVisible;
                    }
                    if (image.enabled)
                    {

                        _imageFade.AlpValue = _lastUIBoxOverlayInfo.alphaValue;
                        _imageFade.StopActionAnim();
                        _imageFade.FadeInAnim();
                    }

                    // The overlay moves to the last position first, then the box moves after it
                    // below, leaving the box directly above the overlay.
                    _imageFade.transform.SetAsLastSibling();

                    break;
                }
            }
        }

        if (_lastUIBoxOverlayInfo != null)
        {
            if (_lastUIBoxOverlayInfo.gameObject.activeSelf)
            {
                _lastUIBoxOverlayInfo.transform.SetAsLastSibling();
            }
            
            this.gameObject.SetActive(true);
            var image = this.gameObject.GetComponent<UnityEngine.UI.Image>();

            if(null != image && 1 == count)
            {
                image.enabled = _isVisible;
            }
            else
            {
                image.enabled = true;
            }
        }
        else
        {
            // With no box left, the overlay fades out and FadeOutAnim deactivates it when the fade
            // is done.
            _imageFade.FadeOutAnim(FadeOutAnim);
        }

        // Listeners receive the current top box, or null when none remains.
        ModelBinder.OnPropChanged(ModelPropKey.UIBoxOrder.ToString(), _lastUIBoxOverlayInfo);
    }

    public void FadeOutAnim()
    {
        this.gameObject.SetActive(false);
    }

    public void OverlayClickHandler()
    {
        if (_lastUIBoxOverlayInfo != null)
        {
            _lastUIBoxOverlayInfo.ActiveBoxOverlayClick();
        }
    }
}

public class UIBoxOverlayInfo : MonoBehaviour
{
    Action _boxOverlayClick;
    /// <summary>
    /// A negative value means unset; the getter then returns a default that depends on whether
    /// LevelController.Current exists.
    /// </summary>
    float _alphaValue = -1;
    public float alphaValue
    {
        get
        {
            if(_alphaValue < 0)
            {
                if (LevelController.Current == null)
                {
                    return 0.5019608f;
                }
                else
                {
                    return 0.7f;
                }
            } else
            {
                return _alphaValue;
            }
        }

        set
        {
            _alphaValue = value;
        }
    }

    public Action BoxOverlayClick
    {
        set
        {
            _boxOverlayClick = value;
        }
    }

    public void ActiveBoxOverlayClick()
    {
        if (_boxOverlayClick != null)
        {
            _boxOverlayClick();
        }
    }

    /// <summary>
    /// Any enable or disable of a box makes the overlay recompute its target.
    /// </summary>
    void OnEnable()
    {
        UIBoxOverlay.StaticUpdateView();
    }

    void OnDisable()
    {
        UIBoxOverlay.StaticUpdateView();
    }
}
