/*
 * An action tag with a single Invalid value, and a Bézier setup made of two control points and an
 * end position.
 */
using UnityEngine;

namespace QuabeRex.Actions
{
    /// <summary>
    /// 动作标签
    /// </summary>
    public enum MTActionTag
    {
        Invalid = -1,
    }

    /// <summary>
    /// 贝塞尔曲线配置
    /// </summary>
    public struct MTBezierConfig
    {
        public Vector3 ControlPoint1;
        public Vector3 ControlPoint2;
        public Vector3 EndPosition;
    }
}
