/*
 * Base for the cell scorers used by ElimFishCmd. Setup runs once before a scoring pass, then
 * GetCellPriority is asked for each cell and returns a positive score, or -1 for no match. The
 * constants rank target kinds from WEEKS_TARGET down to DEFAULT_TARGET.
 */
using UnityEngine;

public class FishTargetFinder
{
    public const int WEEKS_TARGET = 2000;
	public const int FORCED_TARGET = 1900;
	public const int COLLECT_TARGET = 900;
    public const int SPRAW_JAM = 890;
    public const int FIND_TOYS = 880;
    public const int OBSTALCES_OVER_MUSICNOTE = 870;
    public const int CELL_TOWARDS_MUSICNOTE_EXIT = 860;
    public const int REACH_LOLLIPOP = 850;
	public const int TARGET_GENERATOR = 600;	// use it only when you create a finder for improving balance of game.
    public const int DEFAULT_CERTAIN_ITEMS = 500;
    public const int DEFAULT_TARGET = 400;

    #region Fields
    protected bool active;
    protected int _priority;
    #endregion

    #region Public Methods
    public FishTargetFinder()
    {
        active = true;
        _priority = 0;
    }

    public virtual void Setup()
    {
    }

    /// <summary>
    /// The base version logs an error, so every finder passed to ElimFishCmd needs an override.
    /// </summary>
    public virtual int GetCellPriority(CellModel cell, CellModel fishCell)
    {
        Debug.LogError("should not be here!!");
        return -1;
    }
    #endregion

    #region Properties
    public bool isActive
    {
        get
        {
            return active;
        }
    }

	public int Priority
	{
		get
		{
			return _priority;
		}
		set
		{
			_priority = value;
		}
	}
    #endregion
}
