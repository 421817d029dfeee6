/*
 * Describes one road cell: its role, the sides it is entered and left from, teleport ids, the next
 * cell and camera targets. RefreshDirection normalizes the sides for the role after they are
 * copied from config, and static helpers reverse and compare sides.
 */
using QuabeRex.Utils;
using QuabeRex.Actions;
using UnityEngine;
using QuabeRex;


public class RoadNodeModel : ItemModel {

    public enum RoadNodeType
    {
        Normal = 0,
        Head = 1,
        CheckPointTail = 2,
        CheckPointHead = 3,
        Destination = 4,
    }

    /// <summary>
    /// Values are single bits (2, 4, 8, 16). Combined values are not reversed and map to None.
    /// </summary>
    public enum NextRoadNodeDirection
    {
        None = 0,
        Up = 1 << 1,
        Down = 1 << 2,
        Left = 1 << 3,
        Right = 1 << 4
    }

    public RoadNodeType roadNodeType;
    public NextRoadNodeDirection entrySide;
    public NextRoadNodeDirection exitSide;
    public int teleInId;
    public int teleOutId;
    public int nextCelRow,nextCelCol;
    public int cameraTarget;
    /// <summary>
    /// Overwritten from config in the constructor.
    /// </summary>
    public int cameraMoveTargetId=-1;

    public RoadNodeModel(RoadNodeConfig conf, int cameraMoveToId)
    {
        this.roadNodeType = conf.roadNodeType;
        this.exitSide = conf.exitSide;
        this.entrySide = conf.entrySide;
        this.RefreshDirection();
        this.cameraMoveTargetId = conf.cameraMoveTargetId;

        this.teleInId = conf.teleInId;
        this.teleOutId = conf.teleOutId;

        this.nextCelRow = conf.nextCellRow;
        this.nextCelCol = conf.nextCellCol;
        this.cameraTarget = conf.cameraTarget;
        
        // A zero or negative camera target falls back to the id passed in by the caller.
        if(cameraTarget <=0){
            cameraTarget = cameraMoveToId;
        }
        _name = "RoadNode:"+_row+"_"+_col;
    }

    /// <summary>
    /// Heads and checkpoint heads lose their entry side, and checkpoint tails and destinations lose
    /// their exit side. A normal node with no entry side takes the opposite of its exit, so one
    /// that exits Right is entered from Left.
    /// </summary>
    private void RefreshDirection(){
        switch (this.roadNodeType)
        {
            case RoadNodeType.Head:
                this.entrySide = NextRoadNodeDirection.None;
                break;
            case RoadNodeType.Normal:
                if(this.entrySide == NextRoadNodeDirection.None){
                    this.entrySide = GetReverseDirection(this.exitSide);
                }
                break;
            case RoadNodeType.CheckPointTail:
                this.exitSide = NextRoadNodeDirection.None;
                break;
            case RoadNodeType.CheckPointHead:
                this.entrySide = NextRoadNodeDirection.None;
                break;
            case RoadNodeType.Destination:
                this.exitSide = NextRoadNodeDirection.None;
                break;
        }
    }

    public override bool CanElim()
    {
        return false;
    }

    public override string ToString()
    {
        return _name;
    }

    public static NextRoadNodeDirection GetReverseDirection(NextRoadNodeDirection direction){
        switch (direction)
        {
            case NextRoadNodeDirection.Down:
                return NextRoadNodeDirection.Up;
            case NextRoadNodeDirection.Up:
                return NextRoadNodeDirection.Down;
            case NextRoadNodeDirection.Left:
                return NextRoadNodeDirection.Right;
            case NextRoadNodeDirection.Right:
                return NextRoadNodeDirection.Left;
            case NextRoadNodeDirection.None:
                return NextRoadNodeDirection.None;
            default:
                return NextRoadNodeDirection.None;
        }
    }

    /// <summary>
    /// None counts as the reverse of None, and so does any unrecognized d1 paired with None.
    /// </summary>
    public static bool IsReverseDirection(NextRoadNodeDirection d1, NextRoadNodeDirection d2){
        return (GetReverseDirection(d1) == d2);
    }
}
