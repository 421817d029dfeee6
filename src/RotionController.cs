/*
 * Turns the object about z each frame so its up axis points along its latest movement in the XY
 * plane.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotionController : MonoBehaviour
{
    private Vector3 _lastPosition;
    void Start()
    {
        InitPosition();
    }
    void Update()
    {
        Vector3 currentPosition = transform.position;

        Vector2 dir = new Vector2(currentPosition.x - _lastPosition.x, currentPosition.y - _lastPosition.y);

        if (dir.magnitude > 0.001)
        {
            float angle = Vector2.Angle(Vector2.up, dir);
            // Vector2.Angle is unsigned, so a move to the right negates it; e.g. dir (1, 0) gives
            // 90, then -90, which points up toward the right.
            if (dir.x > 0)
            {
                angle = -angle;
            }
            transform.localRotation = Quaternion.Euler(0, 0, angle);
            // This is updated only after a move past the threshold, so tiny steps add up until
            // they count.
            _lastPosition = currentPosition;
        }
    }
    public void InitPosition()
    {
        _lastPosition = transform.position;
    }
}
