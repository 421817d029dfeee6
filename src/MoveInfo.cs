/*
 * Holds the state of one move in progress: speed, remaining length, final direction and
 * destination cell. Reset restores speed 2.5 and clears the rest.
 */
using System;
using UnityEngine;

/// <summary>
/// 定义一次移动的信息
/// </summary>
public class MoveInfo
{
    public float velocity;      // 移动速度  
    public float lengthLeft;    // 剩余的移动长度
    public Vector2 moveEndDirection; // 移动结束后的方向

    public CellModel destCell;  // 目标Cell

    public MoveInfo()
    {
        Reset();
    }

    public void Reset()
    {
        this.velocity = 2.5f;
        this.lengthLeft = 0;
        this.moveEndDirection = Vector2.zero;
        this.destCell = null;
    }

    public bool HasInitialVelocity()
    {
        // An exact float comparison with the value that Reset sets.
        return velocity == 2.5f;
    }

    /// <summary>
    /// Only ever lowers this speed to the other's, never raises it. Example: 2.5 against 1.8 gives
    /// 1.8.
    /// </summary>
    public void CheckThenSyncVelocity(MoveInfo info)
    {
        if (velocity > info.velocity)
        {
            velocity = info.velocity;
        }
    }

    /// <summary>
    /// Overwrites all four fields of this object from info; no new object is created.
    /// </summary>
    public void Clone(MoveInfo info)
    {
        this.velocity = info.velocity;
        this.lengthLeft = info.lengthLeft;
        this.moveEndDirection = info.moveEndDirection;
        this.destCell = info.destCell;
    }

    public override string ToString()
    {
        string destcss = destCell != null ? destCell.pos.ToString() : String.Empty;
        return string.Format("[MoveInfo]v:{0} destCell:{1} lengthLeft:{2} moveEndDir:{3}", velocity, destcss, lengthLeft, moveEndDirection);
    }
}
