/*
 * On Awake, adds a UIElementEffect with a copy of defaultEffectInfo to each Toggle under this
 * object that lacks one. Unlike ButtonEffect, the search uses the default overload, which skips
 * inactive objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleEffect : MonoBehaviour
{

    public UIElementEffectInfo defaultEffectInfo = new UIElementEffectInfo(UIElementInEffectType.None,
        UIElementNormalEffectType.Breath, UIElementClickEffectType.Scale);

    public void CheckEffect()
    {
        var list = gameObject.GetComponentsInChildren<Toggle>();
        if (list != null)
        {
            for (int i = 0; i < list.Length; i++)
            {
                var btn = list[i];
                var go = btn.gameObject;
                var effect = go.GetComponent<UIElementEffect>();
                if (effect == null)
                {
                    effect = go.AddComponent<UIElementEffect>();
                    // A fresh copy per toggle keeps edits to one toggle's info from reaching the
                    // default.
                    effect.effectInfo = new UIElementEffectInfo(defaultEffectInfo);
                }
            }
        }
    }

    private void Awake()
    {
        CheckEffect();
    }
}
