using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One award on screen: its icon and its amount (in the centre or the corner, as AssetUtility
/// places it for the award's kind).
/// </summary>
public class AwardItemDisplay : MonoBehaviour
{
    public Image icon;
    public Text centerNum;
    public Text num;

    public void UpdateData(SystemAwardItem item, float scale = 1f)
    {
        icon.sprite = AssetUtility.GetSystemAwardSprite(item);
        icon.transform.localScale = Vector3.one * scale;
        AssetUtility.SetAwardNum(item, centerNum, num);
        RecoverAlpha();
    }

    public void DoFade(float alpha, float duration)
    {
        icon.DOFade(alpha, duration);
        centerNum.DOFade(alpha, duration);
        num.DOFade(alpha, duration);
    }

    public void RecoverAlpha()
    {
        foreach (Graphic g in new Graphic[] { icon, centerNum, num })
        {
            Color c = g.color;
            c.a = 1f;
            g.color = c;
        }
    }
}
