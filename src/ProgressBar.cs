/*
 * Shows progress on a UI Image's fill, either set at once or moved toward a target by Update. The
 * value property keeps the raw number in currValue and writes a span-mapped copy to the image.
 * progressRate is the target that the per-frame steps chase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
	[SerializeField]
    private Image fillImage;

    public float minValue;
    private float currValue;
    private float progressRate;

    public float maxValue = 1f;
    private float progressStep = 0.05f;

    /// <summary>
    /// Pushes the initial currValue through the setter so the fill image matches it from the first
    /// frame.
    /// </summary>
    private void Awake()
    {
        value = currValue;
    }

    public float value
    {
        get
        {
            return currValue;
        }
        set
        {
            currValue = value;

            // 实际值应为： value * (maxValue - minValue) + minValue并限定值为[minValue, 1]
            value = (float)QuabeRex.Utils.MathUtil.Between(minValue, 1,
                                            minValue + value * (maxValue - minValue));

            // 设置进度条的实际值：value的值域应为[0f ~ 1f]
            fillImage.fillAmount = value;
        }
    }

    void Update()
    {
        // Adds 0.05 per frame, so 0 to 1 takes 20 frames. It only moves upward and can pass the
        // target, e.g. 0.5 toward 0.52 ends at 0.55.
        if (value < progressRate)
        {
            value += progressStep;
        }
    }

    /// <summary>
    /// 设置为有动作的值
    /// </summary>
    /// <param name="per"></param>
    public void SetValueTween(float per)
    {
        progressRate = per;
    }

    /// <summary>
    /// 设置为无动作的值
    /// </summary>
    /// <param name="per"></param>
    public void SetValueImmedia(float per)
    {
        progressRate = per;

        this.value = per;
    }

    /// <summary>
    /// 设置为无动作的值
    /// </summary>
    /// <param name="per"></param>
    public void SetValueDirectly(float per)
    {
        // Writes the image only. currValue and progressRate keep their old values, so Update keeps
        // comparing against those.
        fillImage.fillAmount = per;
    }
}
