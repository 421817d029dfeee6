/*
 * Describes one conveyor tile: its entry and exit directions, optional teleport in and out ids,
 * and a grid position that SetPosition assigns after construction. Derived properties choose the
 * view resource and tell a turn from a straight tile, along with the rotation sense of a turn.
 */
using DG.Tweening;
using UnityEngine;

public class Conveyor
{
    private GridPosition _pos;

    public Vector2 outDirection;
    public Vector2 inDirection;
    /// <summary>
    /// A teleport id of zero, the default, means no teleport; a positive value marks an entry or
    /// exit.
    /// </summary>
    public int teleInId;
    public int teleOutId;

    private bool _lowered;
    
    /// <summary>
    /// Stays -1 until assigned elsewhere, because neither constructor sets it.
    /// </summary>
    public int id = -1;
    
    public Conveyor( Vector2 outDirect, Vector2 inDirect, int teleportInId = 0, int teleportOutId = 0 )
    {
        outDirection = outDirect;
        inDirection = inDirect;
        teleInId = teleportInId;
        teleOutId = teleportOutId;
    }
    
    public Conveyor( ConveyorConfig config )
    {
        outDirection = config.outDirection;
        inDirection = config.inDirection;
        teleInId = config.teleInId;
        teleOutId = config.teleOutId;
    }
    
    public GridPosition pos
    {
        get{ return _pos; }
    }

    public void SetPosition(int row, int col)
    {
        _pos = new GridPosition(row, col);
    }

    public bool isTeleOut
    {
        get { return teleOutId > 0; }
    }
    
    public bool isTeleIn
    {
        get { return teleInId > 0; }
    }

    public bool HasTele
    {
        get { return teleInId > 0 || teleOutId > 0; }
    }

    public bool isLowered
    {
        get { return _lowered; }
        set { _lowered = value; }
    }

    public static string GetConveyorViewResource( bool isConveyorTurn )
    {
        return isConveyorTurn ? "ConveyorTurn" : "ConveyorForward";
    }

    public bool isTurn
    { 
        get
        { 
            return outDirection != inDirection;
        }
    }

    public bool isClockWise
    {
        get
        {
            // Uses the sign of the 2D cross product out × in. For example, out (1,0) and in (0,1)
            // give 1·1 − 0·0 = 1 > 0, so true; equal directions give 0, so a straight tile is
            // never clockwise.
            return outDirection.x * inDirection.y - outDirection.y * inDirection.x > 0;
        }
    }

    public override string ToString()
    {
        // Argument order differs from placeholder order: {2} prints inDirection and {1} prints
        // teleInId.
        return string.Format("[Conveyor: outd:{0} ind:{2} teleId:{1}]", outDirection, teleInId, inDirection);
    }
}
