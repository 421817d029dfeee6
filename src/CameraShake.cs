/*
 * Shakes the main camera by offsetting its local position and orthographic size along animation
 * curves taken from one of the Shakes presets. StartShake copies the chosen preset's curves and
 * scales into fields and records the camera's starting position and size. Update then evaluates
 * the curves against elapsed time until the longest curve ends, and afterwards restores the
 * recorded position and size. Current holds the instance set in Start.
 */
using UnityEngine;

[System.Serializable]
public class CameraShakeData
{
    public string name;
    public AnimationCurve animX;
    public AnimationCurve animY;
    public AnimationCurve CameraSize;
    public float distanceX;
    public float distanceY;
    public float sizeOffset;
}


public class CameraShake : MonoBehaviour
{
    Transform ThisTransform;
    float ShakeTime;
    float distanceX;
    float distanceY;
    float sizeOffset;

    public static CameraShake Current;

    [SerializeField]
    public CameraShakeData[] Shakes;

    Camera _mainCamera;
    AnimationCurve animX;
    AnimationCurve animY;
    AnimationCurve CameraSize;
    bool isShaking = false;

    Vector3 originalPos;
    float startTime;
    float originalSize;

    void Start()
    {
        Current = this;
    }

    void Update()
    {
        if (!isShaking)
        {
            return;
        }
        // The shake runs while elapsed time is within ShakeTime; e.g. an animX value of 0.5 with
        // distanceX 2 puts the camera 1 unit right of its start.
        if (startTime + ShakeTime >= Time.time)
        {
            float posX = originalPos.x + animX.Evaluate(Time.time - startTime) * distanceX;
            float posY = originalPos.y + animY.Evaluate(Time.time - startTime) * distanceY;
            _mainCamera.transform.localPosition = new Vector3(posX, posY, originalPos.z);
            _mainCamera.orthographicSize = originalSize + CameraSize.Evaluate(Time.time - startTime) * sizeOffset;
        }
        else
        {
            isShaking = false;
            ThisTransform.localPosition = originalPos;
            _mainCamera.orthographicSize = originalSize;
        }
    }

    public void StartShake(int index = 0)
    {
        // A running shake makes this call do nothing, so the start position and size captured
        // below are never overwritten with shaken values.
        if (isShaking)
        {
            return;
        }
        _mainCamera = Camera.main;
        ThisTransform = _mainCamera.GetComponent<Transform>();
       
        // An index past the end of the presets leaves the camera untouched, and no shake starts.
        if (Shakes != null && index < Shakes.Length)
        {
            startTime = Time.time;
            originalPos = ThisTransform.localPosition;
            originalSize = _mainCamera.orthographicSize;
            CameraShakeData cameraShake = Shakes[index];
            animX = cameraShake.animX;
            animY = cameraShake.animY;
            CameraSize = cameraShake.CameraSize;
            // This must run after the curve fields are set, because GetMaxDuration measures those
            // fields.
            ShakeTime = GetMaxDuration();
            distanceX = cameraShake.distanceX;
            distanceY = cameraShake.distanceY;
            sizeOffset = cameraShake.sizeOffset;


            isShaking = true;
        }
    }

    public float GetMaxDuration()
    {
        float ret = 0.0f;
        ret = Mathf.Max(ret, GetDuration(animX));
        ret = Mathf.Max(ret, GetDuration(animY));
        ret = Mathf.Max(ret, GetDuration(CameraSize));
        return ret;
    }

    /// <summary>
    /// A curve's duration is its latest key time; e.g. keys at 0, 0.2 and 0.5 give 0.5.
    /// </summary>
    public float GetDuration(AnimationCurve ac)
    {
        float ret = 0.0f;
        for (int i = 0; i < ac.length; i++)
        {
            ret = Mathf.Max(ret, ac.keys[i].time);
        }
        return ret;
    }

    public int TestIndex;
    private void TestShake()
    {
        StartShake(TestIndex);
    }
}
