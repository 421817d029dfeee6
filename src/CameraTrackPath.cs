using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

/// <summary>
/// The camera route of a tracking level: its points in order, and the one the camera is at. The
/// camera moves on to the next point once the goals in the current point's range are done.
/// </summary>
public class CameraTrackPath
{
    private static CameraTrackPath s_instance;

    public static CameraTrackPath instance
    {
        get
        {
            if (s_instance == null) s_instance = new CameraTrackPath();
            return s_instance;
        }
    }

    private List<GridCameraPointConfig> _points;
    private int _index;

    /// <summary>
    /// Starts a route (null for none). Each point faces the next one; the first is the head and
    /// the last the tail.
    /// </summary>
    public void Init(List<GridCameraPointConfig> points)
    {
        _points = points;
        _index = 0;
        if (_points == null) return;
        for (int i = 0; i < _points.Count; i++)
        {
            GridCameraPointConfig p = _points[i];
            p.index = i;
            GridCameraPointConfig towards = i + 1 < _points.Count ? _points[i + 1] : (i > 0 ? _points[i - 1] : null);
            if (towards != null)
            {
                Vector2 d = i + 1 < _points.Count ? towards.pos - p.pos : p.pos - towards.pos;
                p.direction = Mathf.Abs(d.x) > Mathf.Abs(d.y) ? (d.x > 0 ? Direction.Right : Direction.Left)
                    : (d.y > 0 ? Direction.Up : Direction.Down);
            }
            else
            {
                p.direction = Direction.Up;
            }
            p.type = i == 0 ? GridCameraPointConfig.PointType.Head
                : (i == _points.Count - 1 ? GridCameraPointConfig.PointType.Tail : GridCameraPointConfig.PointType.Turn);
            p.InitRange();
        }
    }

    /// <summary>
    /// The camera is at the last point.
    /// </summary>
    public bool IsEndRange
    {
        get { return _points == null || _index >= _points.Count - 1; }
    }

    /// <summary>
    /// The way to the next point when the current point's goals are done, else null.
    /// </summary>
    public Vector2[] GetNextTrackPath()
    {
        if (_points == null || IsEndRange) return null;
        if (!_points[_index].TargetCompeleteThisPoint()) return null;
        _index++;
        return new[] { _points[_index].pos };
    }

    /// <summary>
    /// The current point and the next one (the current one again at the end); both null without
    /// a route.
    /// </summary>
    public void GetPoints(out GridCameraPointConfig start, out GridCameraPointConfig end)
    {
        start = end = null;
        if (_points == null || _points.Count == 0) return;
        start = _points[_index];
        end = _index + 1 < _points.Count ? _points[_index + 1] : start;
    }
}
