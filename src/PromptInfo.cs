/*
 * A single cached toast that shows a text notice with an entry animation and hides itself after a
 * delay. It registers itself with UIManager's cache in Awake, and Current fetches it back from
 * there. _prompting mirrors the object's active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromptInfo : MonoBehaviour, UICacheInfo {

    #region UICacheInfo 实现
    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Info;
    }
    bool UICacheInfo.GlobalCache()
    {
        return true;
    }
    GameObject UICacheInfo.CacheGameObject()
    {
        return base.gameObject;
    }
    #endregion

    public static PromptInfo Current
    {
        get
        {
            return QuabeRex.Singleton<UIManager>.Instance.GetCacheGameObject<PromptInfo>();
        }
    }
    public Text proText;
    public UIElementEffect effect;

    void Awake()
    {
        // If registration is refused, the object is left as it is and is not hidden.
        if (!QuabeRex.Singleton<UIManager>.Instance.AddCacheGameObject<PromptInfo>(this))
            return;

        SetPrompting(false);
    }

    private bool _prompting;

    /// <summary>
    /// 设置当前正在提示
    /// </summary>
    /// <param name="pro"></param>
    private void SetPrompting(bool pro)
    {
        _prompting = pro;
        this.gameObject.SetActive(_prompting);
    }

    public void ShowPrompt(string notice, float time = 1.5f)
    {
        // CancelInvoke drops every pending Invoke on this component, so an earlier timer can't
        // hide the new notice early.
        if (_prompting)
            CancelInvoke();

        SetPrompting(true);
        proText.text = notice;
        effect.ShowInAnim();


        // A time of zero or less leaves the prompt up until PromptFinished is called.
        if (time > 0) // 如果提示信息限时
            Invoke("PromptFinished", time);
    }

    public void PromptFinished()
    {
        SetPrompting(false);
    }

}
