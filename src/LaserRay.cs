using UnityEngine;

/// <summary>
/// A ray effect stretched from a start point to a target, in the space of its parent; it follows
/// the target while it lives.
/// </summary>
public class LaserRay : MonoBehaviour
{
    private Vector3 _start;
    private Transform _target;
    private Transform _parent;
    private float _timeLeft;

    /// <summary>
    /// Puts rayObj under parent from start to end (parent space) for duration seconds.
    /// </summary>
    public static GameObject CreateRender(Transform parent, Vector3 start, Vector3 end, float duration, GameObject rayObj, GameObject target)
    {
        rayObj.transform.SetParent(parent, false);
        LaserRay ray = rayObj.GetComponent<LaserRay>();
        if (ray == null) ray = rayObj.AddComponent<LaserRay>();
        ray._start = start;
        ray._parent = parent;
        ray._target = target != null ? target.transform : null;
        ray._timeLeft = duration;
        ray.Stretch(end);
        rayObj.SetActive(true);
        return rayObj;
    }

    void Stretch(Vector3 end)
    {
        Vector3 d = end - _start;
        transform.localPosition = new Vector3(_start.x, _start.y, transform.localPosition.z);
        transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        transform.localScale = new Vector3(new Vector2(d.x, d.y).magnitude, 1f, 1f);
    }

    void Update()
    {
        if (_timeLeft <= 0) return;
        _timeLeft -= Time.deltaTime;
        if (_target != null && _parent != null)
        {
            Stretch(_parent.InverseTransformPoint(_target.position));
        }
    }
}
