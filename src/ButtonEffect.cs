/*
 * On Awake, gives every Button under this object, inactive ones included, a UIElementEffect set
 * from defaultEffectInfo. Buttons that already carry a UIElementEffect are left as they are, so
 * calling CheckEffect again only covers newly added buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonEffect : MonoBehaviour {

    public UIElementEffectInfo defaultEffectInfo = new UIElementEffectInfo(UIElementInEffectType.JellyPop,
        UIElementNormalEffectType.Breath,UIElementClickEffectType.Scale);

    public void CheckEffect()
    {
        var list = gameObject.GetComponentsInChildren<Button>(true);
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
                    // Each added effect gets its own copy, so changing one button's info never
                    // changes the shared default.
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
