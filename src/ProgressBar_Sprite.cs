/*
 * Works like the Image progress bar, stepping toward a target each frame, but drives a "_Progress"
 * float on the SpriteRenderer's material instead. It hides the sprite object while the raw value
 * is zero or less. The material is cached and given the sprite's outer UV rectangle whenever the
 * renderer hands back a different material.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar_Sprite : MonoBehaviour
{
	[SerializeField]
    private SpriteRenderer fillSprite;
    private Material fillMat;

    public float minValue;
    private float currValue;
    private float progressRate;

    public float maxValue = 1f;
    private float progressStep = 0.05f;

    private static readonly string progressName = "_Progress";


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
            if (fillMat != fillSprite.material)
            {
                fillMat = fillSprite.material;
                Vector4 v = UnityEngine.Sprites.DataUtility.GetOuterUV(fillSprite.sprite);
                fillMat.SetVector("_UvRect", v);
            }

            fillMat.SetFloat(progressName, value);
            // Uses the raw currValue, so a minValue above zero still hides the bar at 0.
            fillSprite.gameObject.SetActive(currValue > 0f);
        }
    }




    void Update()
    {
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
        // Unlike the Image version, this goes through the setter but leaves progressRate alone, so
        // Update may step the bar back up.
        this.value = per;
    }
}
