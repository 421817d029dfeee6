/*
 * Eight directions plus None = 0: the straight ones take 1 to 4 and the diagonals take 5 to 8.
 */
using UnityEngine;

namespace QuabeRex.Utils
{
	/// <summary>
	/// 坐标方向枚举，包含4方向及斜向共8方向
	/// </summary>
    public enum Direction
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        LeftUp = 5,
        RightUp = 6,
        LeftDown = 7,
        RightDown = 8,
    }
}
