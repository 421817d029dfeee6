/*
 * Holds the in, normal and click effect choices for one UI element, with a constructor that copies
 * another instance.
 */
using UnityEngine;

[System.Serializable]
public class UIElementEffectInfo
{
    public UIElementInEffectType inEffect;
    public UIElementNormalEffectType normalEffect;
    public UIElementClickEffectType clickEffect;

    public UIElementEffectInfo(UIElementInEffectType inEffect_, UIElementNormalEffectType normalEffect_, UIElementClickEffectType clickEffect_)
    {
        inEffect = inEffect_;
        normalEffect = normalEffect_;
        clickEffect = clickEffect_;
    }

    public UIElementEffectInfo(UIElementEffectInfo info)
    {
        // A null source leaves all three fields at their enum defaults.
        if(info != null)
        {
            inEffect = info.inEffect;
            normalEffect = info.normalEffect;
            clickEffect = info.clickEffect;
        }
    }
}
