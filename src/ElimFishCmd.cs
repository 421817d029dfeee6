/*
 * Runs the fish effect of one element. It picks the best-scoring target cells, flies an animated
 * fish to each, and on arrival eliminates that cell or sets off a bar or square explosion there. A
 * cell's score is the sum of every positive FishTargetFinder priority plus a bonus for cells no
 * fish is heading to, tracked in the static fishMarkedCells shared by all instances.
 * _fishDepartCount drives completion: -99 after Start means no fishes yet, each departure adds
 * one, each arrival subtracts one, and Update calls Done once it is back at zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using QuabeRex.Actions;
using QuabeRex.Utils;
using QuabeRex;
using Spine.Unity;

public class ElimFishCmd : BaseCommand
{
	#region Definition
	/// <summary>
	/// For example, an unmarked cell matching no finder scores 2000, which beats a marked cell
	/// matching collect (905) and default (400) at 1305.
	/// </summary>
	private const int UNTOUCHED_CELL_BONUS = 2000;

	// fields
	protected ElementModel _element;
	protected Element _elementView;
	protected Grid _gridView;
	private GridModel _gridModel;
	private CellModel _cell;

	protected int _fishNum;
	protected BombType _fishBombType;
	/// <summary>
	/// -99 means fishes are not generated yet; after generation it counts the fishes still in
	/// flight.
	/// </summary>
	private int _fishDepartCount;
	/// <summary>
	/// Set to min(_fishNum, eligible cells); for example, 5 wanted with 3 eligible cells sends 3.
	/// </summary>
	private int _actualFlyCount;

	// location of the vertically moving fish is to be ignored.
	protected static Dictionary<CellModel, int> fishMarkedCells = new Dictionary<CellModel, int>();


	#endregion

	/// <summary>
	/// Every finder's positive score is added per cell, and each finder gets Setup before a scoring
	/// pass.
	/// </summary>
	private List<FishTargetFinder> _targetFinders;


	#region Public Methods
	/// <summary>
	/// Views and grid are read from LevelController.Current here, so the command must be built
	/// while that level's grid is current; it defaults to two plain fishes.
	/// </summary>
	public ElimFishCmd(ElementModel model, List<FishTargetFinder> finders)
	{
		// init fields
		_element = model;
		_elementView = LevelController.Current.currGridView.GetElement(_element);
		_gridView = LevelController.Current.currGridView;
		_gridModel = LevelController.Current.level.currentGrid;
		_fishNum = 2;
		_fishBombType = BombType.None;
		_cell = _gridModel.GetCellAt(_element.row, _element.col);

		_targetFinders = finders;
	}
	public override ElementColor GetColor(int idx)
	{
		return (idx == 0) ? _element.color : ElementColor.None;
	}

	public override int GetElimCount()
	{
		return 1;
	}

	public override void Start()
	{
		base.Start();
		
		// A negative value makes the first Update generate the fishes; Update resets it to 0
		// before generating.
		_fishDepartCount = -99;
		if(_element.lastHp != _element.hp)
		{
			_elementView.OnHPChange();
		}

		if(_element == null || !_element.notElim)
		{
			Engine.Instance.SetCellRecvDelayTime(_element.row, _element.col, 0.234f);
		}
	}


	/// <summary>
	/// Picks up to _actualFlyCount targets in a single pass over the eligible cells, keeping a
	/// short list in descending score order, then launches one fish per entry. When the cell array
	/// is null it only warns, so _fishDepartCount stays 0 and the next Update finishes the command.
	/// </summary>
	protected void GenerateFishes()
	{
        CellModel[] eligibleCells = Engine.Instance.GetActiveCells(_gridModel, new Engine.CellFilter(VerifyEligibleFishTarget));

		// eligible targets does not exist
		if(eligibleCells == null)
		{
			Debug.LogWarning("no eligilbe fish target");
			return;
		}

		// Setup target finders
		for(int i = 0; i < _targetFinders.Count; i++)
		{
			// Setup runs before any scoring so finders that cache board data, such as music-note
			// paths, see the current grid.
			_targetFinders[i].Setup();
		}

		_actualFlyCount = Mathf.Min(_fishNum, eligibleCells.Length);

		// algoirthm for filtering the targets, by highest priority.
		// The returned info.'s index 0 should be target cell of highest priority
        List<KeyValuePair<CellModel, int>> targets = new List<KeyValuePair<CellModel, int>>();

		for(int i = 0; i < eligibleCells.Length; i++)
		{
			var cell = eligibleCells[i];
			int pos = -1;
			int cellPriority = GetHighestFishTargetPriority(cell);

			// Walks back from the lowest kept entry while the new score is strictly higher, so pos
			// ends at the first entry it beats; equal scores stop the walk and earlier cells keep
			// their place. Example with two slots [A 2900, B 2400] and C at 2500: pos becomes 1, C
			// goes before B, and B drops off at index 2.
			for(int j = targets.Count - 1; j >= 0; j--)
			{
                KeyValuePair<CellModel, int> before = targets[j];
				if(cellPriority > before.Value)
				{
					pos = j;
				}
				else
				{
					break;
				}
			}

			if(pos >= 0)
			{
                targets.Insert(pos, new KeyValuePair<CellModel, int>(cell, cellPriority));
				if(targets.Count > _actualFlyCount)
				{
					targets.RemoveAt(_actualFlyCount);
				}
			}
			else if(targets.Count < _actualFlyCount)
			{
                // Lower or equal score with a free slot is appended, which keeps the descending
                // order.
                targets.Insert(targets.Count, new KeyValuePair<CellModel, int>(cell, cellPriority));
			}
		}

		// Once at least _actualFlyCount cells are scanned, the list holds exactly that many
		// entries, so indexing is in range.
		for(int i = 0; i < _actualFlyCount; i++)
		{
			OnFishDeparted(targets[i].Key);
		}

		SoundManager.Instance.QuadBombExplode();
        EffectController.Current.ShowEffectAndDestroy("Effects/Particle/cloverB/cloverB_split", _cell.row, _cell.col, 0f);
	}
	/// <summary>
	/// The Done check comes before generation, so the command cannot finish in the Update that
	/// generates fishes; with no targets it finishes on the following Update.
	/// </summary>
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		if(_fishDepartCount == 0)
		{
			Done();
		}

		if(_fishDepartCount < 0)
		{
			_fishDepartCount = 0;
			GenerateFishes();
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// A fish flagged notElim is not removed; at the end it becomes a plain Jelly element with
	/// subtype 0 and the flag cleared.
	/// </summary>
	protected override void Done()
	{
		if(_element != null && _element.notElim)
		{
			_element.notElim = false;
			_element.type = ElementType.Jelly;
			_element.subType = 0;
		}

		base.Done();
	}

	protected void OnFishDeparted(CellModel targetCell)
	{
		// Counts per cell let two fishes aimed at one cell keep it marked until both have landed.
		_fishDepartCount++;
		// mark the target location so other fish won't target the same cell.
        if (fishMarkedCells.ContainsKey(targetCell))
            fishMarkedCells[targetCell]++;
        else
			fishMarkedCells.Add(targetCell, 1);

		float animDelay = PlayFlyingFishAnim(targetCell);

		// Show fish move particle
        EffectController.Current.ShowEffectAndDestroy("Effects/Particle/cloverB/cloverB_lock", targetCell.row, targetCell.col, 0f, animDelay, 1f);
	}

	private void InitFlyingFish(GameObject flyView)
	{
		var skeletonAni = flyView.GetComponent<SkeletonAnimation>();

		// The skin is "cloverB_" plus the color's numeric value, suffixed "fang" for square fish
		// and "tiao" for bar fish.
		string skinStr = "cloverB_" + (int)_element.color;

        if (_fishBombType == BombType.Square) skinStr += "fang";
        else if (_fishBombType == BombType.Vertical || _fishBombType == BombType.Horizontal) skinStr += "tiao";

        skeletonAni.Skeleton.SetSkin(skinStr);
        skeletonAni.Skeleton.SetToSetupPose();

        string aniStr = "cloverB_flying";
        // The looping flight animation uses the "_jam" variant when the fish's own cell has jam.
        if (_cell.hasJam) aniStr += "_jam";
        skeletonAni.state.SetAnimation(0, aniStr, true);

        flyView.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
	}

	// return total animation time(delay)
	private float PlayFlyingFishAnim(CellModel targetCell)
	{
		GameObject flyView = AssetUtility.InstantiatePrefab("Effects/Spine/clover_B");
		InitFlyingFish(flyView);

		Transform holderTf = EffectController.Current.gridEffectsHolder;
		Vector3 startPos = new Vector3(_element.col, _element.row, 0f);
		// startPos is in grid units (x is column, y is row), and endPos is the offset from it,
		// because the path runs in the local space of actionObj placed at startPos. For example, a
		// fish at row 2, column 3 aimed at row 5, column 4 gives endPos (1, 3, 0).
		Vector3 endPos   = new Vector3(targetCell.col - startPos.x, targetCell.row - startPos.y, 0f);

        string pathName = "cloverB_path1";
        string holderName = "cloverB_path1_GameObject";
        // Targets less than two columns away on either side use the second path; the example
        // above, with an x offset of 1, picks cloverB_path2.
        if (Mathf.Abs(endPos.x) < 2f)
        {
            pathName = "cloverB_path2";
            holderName = "cloverB_path2_GameObject";
        }

        GameObject actionObj = new GameObject();
        GameObject flyHolder = AssetUtility.InstantiatePrefab("Effects/Path/" + holderName);
        // Hierarchy is effects holder, then actionObj at the start cell, then the path holder,
        // then the fish view, with the last two at local zero so the fish follows the path from
        // the start cell.
        TransformUtil.AddChild(holderTf, actionObj.transform, false);
        actionObj.transform.localPosition = startPos;
        TransformUtil.AddChild(actionObj.transform, flyHolder.transform, false);
        flyHolder.transform.localPosition = Vector3.zero;
        TransformUtil.AddChild(flyHolder.transform, flyView.transform, false);
        flyView.transform.localPosition = Vector3.zero;

        iTweenEvent pathEvent = flyHolder.GetComponent<iTweenEvent>();
        pathEvent.playAutomatically = false;
        float duration = 0f;
        if (pathEvent != null)
        {
            pathEvent.Values["path"] = pathName;
            // The second argument is true for leftward flights.
            pathEvent.SetTargetPos(endPos, endPos.x < 0f);
            // The event's "time" value sets both the arrival delay below and the delay this method
            // returns.
            duration = (float)pathEvent.Values["time"];
            pathEvent.Play();
        }

        // The controller is added if missing; otherwise its position state is re-initialised
        // before the flight.
        RotionController rotion = flyHolder.GetComponent<RotionController>();
        if (rotion == null)
        {
            flyHolder.AddComponent<RotionController>();
        }
        else
        {
            rotion.InitPosition();
        }

        // Steps run in order: wait for the flight, apply the hit, return both views to ObjectPool,
        // then destroy actionObj itself.
        actionObj.RunActions(
            new MTDelayTime(duration),
            new MTCallFuncO(OnFishArrived, targetCell),
            new MTCallFunc(() => {
                ObjectPool.PoolDestroy(flyView);
                ObjectPool.PoolDestroy(flyHolder);
            }),
            new MTDestroy());

        return duration;
	}

	protected void OnFishArrived(object targetCell)
    {
		CellModel cell = (CellModel)targetCell;
		// Undoes OnFishDeparted; the key is removed at zero so the cell earns the untouched bonus
		// again.
		_fishDepartCount--;
        if (fishMarkedCells.ContainsKey(cell))
        {
            fishMarkedCells[cell]--;
			if(fishMarkedCells[cell] <= 0)
			{
                fishMarkedCells.Remove(cell);
			}
        }

		// A plain fish hits only its target cell; bar and square fishes set off the matching
		// explosion centred there, in the fish element's color.
		if(_fishBombType == BombType.None)
        {
			if (cell.HasElement(ElementType.None) && cell.element.isJelly)
            {
                SoundManager.Instance.ElimJelly();
            }
			// The color is read before elimination so the score popup uses the color the cell
			// showed when hit.
			ElementColor color = cell.showedColor;
			int score = Engine.Instance.EliminateCell(this, cell, _cell, false, false, true, false, false, 1, false);
			EffectController.Current.ShowElimScore(cell.row, cell.col, score, color, 1);
			Engine.Instance.StartSideEliminate();
		}
		else if(_fishBombType == BombType.Horizontal || _fishBombType == BombType.Vertical)
		{
            Engine.Instance.TriggerBarExplode(cell, _fishBombType, _element.color, _cell, true);
		}
		else if(_fishBombType == BombType.Square)
		{
            Engine.Instance.TriggerSquareExplode(cell, _element.color, _cell, true, 1);
		}

        EffectController.Current.ShowEffectAndDestroy("Effects/Particle/cloverB/cloverB_break", cell.row, cell.col, 0f);
	}

	/// <summary>
	/// Scores every eligible cell and sorts them high to low. For bomb fishes it then reorders the
	/// list so the first picks avoid the best cell's row, column or neighbours; plain fishes get
	/// the full sorted list and any other bomb type gets null. List.Sort is not stable, so equal
	/// scores may come out in any order.
	/// </summary>
	protected List<KeyValuePair<CellModel, int>> GetTargetCellsSortedByPriority(CellModel[] eligibleCells)
	{
		// Setup target finders
		for (int i = 0; i < _targetFinders.Count; i++)
		{
			_targetFinders[i].Setup();
		}

		// algoirthm for filtering the targets, by highest priority.
		// The returned info.'s index 0 should be target cell of highest priority
        List<KeyValuePair<CellModel, int>> sortedCells = new List<KeyValuePair<CellModel, int>>();

		int idx = 0;
		int pri = 0;
		for (; idx < eligibleCells.Length; idx++)
		{
			pri = GetHighestFishTargetPriority(eligibleCells[idx]);
            sortedCells.Add(new KeyValuePair<CellModel, int>(eligibleCells[idx], pri));
		}

        sortedCells.Sort((x, y) => y.Value.CompareTo(x.Value));

		if(_fishBombType == BombType.None)
		{
			return sortedCells;
		}
		else if (_fishBombType == BombType.Horizontal)
		{
			// _actualFlyCount is the value set by the most recent GenerateFishes call.
			return GetCellsByPosCheck(sortedCells, HorizontalFishPosChecker, _actualFlyCount);
		}
		else if (_fishBombType == BombType.Vertical)
		{
			return GetCellsByPosCheck(sortedCells, VerticalFishPosChecker, _actualFlyCount);
		}
		else if (_fishBombType == BombType.Square)
		{
			return GetCellsByPosCheck(sortedCells, SquareFishPosChecker, _actualFlyCount);
		}

		return null;
	}

	/// <summary>
	/// Despite the name this is a sum: 2000 if no fish is heading to the cell, plus every positive
	/// finder score. For example, an unmarked cell matching collect (905) and default (400) scores
	/// 3305, and the same cell once marked scores 1305, below any unmarked cell.
	/// </summary>
	protected int GetHighestFishTargetPriority(CellModel targetCell)
    {
		var retVal = 0;
        if (!fishMarkedCells.ContainsKey(targetCell))
            retVal += UNTOUCHED_CELL_BONUS;

		int i = 0;
		int pri = 0;
		for (; i < _targetFinders.Count; i++)
		{
			pri = _targetFinders[i].GetCellPriority(targetCell, _cell);

			// Non-positive results add nothing, such as the -1 for no match and FairyPathFinder's
			// default 0.
			if(pri > 0)
            {
				retVal += pri;
            }
		}

		return retVal;
	}

	/// <summary>
	/// Determines whether cell is a valid fish target.
	/// </summary>
	/// <returns><c>true</c> if the specified cell is a valid fish target; otherwise, <c>false</c>.</returns>
	/// <param name="cell">Cell.</param>
    private bool VerifyEligibleFishTarget(CellModel cell)
	{
		// A cell qualifies through either its obstacle or its element; either one must be alive,
		// not elim-locked and removable by bombs.
		ObstacleModel obs = cell.obstacle;
		if(obs != null && !obs.isDead && !obs.isElimLocked && obs.isElimByBomb)
		{
			return true;
		}

		ElementModel elem = cell.element;
		// Elements must also not be ready to trigger and must have the same position as this cell,
		// so an element whose position differs from the cell's is skipped.
		if(elem != null && !elem.isDead && !elem.isElimLocked && elem.isElimByBomb && !elem.isReadyToTrigger && cell.pos == elem.position)
		{
			return true;
		}

        return false;
	}

    /// <summary>
    /// Clears marked cells
    /// * This method should be called when there is no available target
    /// </summary>
    public static void ClearFishMarkedCells()
    {
        // The warning is logged only when entries remain, that is, when marks were left by fishes
        // that never arrived.
        if (fishMarkedCells.Count > 0)
        {
            Debug.LogWarning("This happened!! non empty fishMarkedCells");
            fishMarkedCells.Clear();
        }
    }
    #endregion


    #region Fish Target Position Checker
    /// <summary>
    /// The first argument is always the top-priority cell of the list.
    /// </summary>
    private delegate bool PosChecker(CellModel cell1, CellModel cell2); // return false when should be ignored

    /// <summary>
    /// Takes the first entry, then works through tiers of equal score. Within a tier, cells that
    /// pass checker against that first cell are taken, and rejected cells are added only if the
    /// count is still short before the next tier starts. The method expects a non-empty list and
    /// targetCount no larger than its length, since the while loop ends only once enough entries
    /// are collected.
    /// </summary>
    private List<KeyValuePair<CellModel, int>> GetCellsByPosCheck(List<KeyValuePair<CellModel, int>> originalList, PosChecker checker, int targetCount)
    {
        List<KeyValuePair<CellModel, int>> checkedList = new List<KeyValuePair<CellModel, int>>();
        checkedList.Add(originalList[0]);

        // considering invalid check 
        List<KeyValuePair<CellModel, int>> tempStorage = new List<KeyValuePair<CellModel, int>>();

        // priority checking
        CellModel neededCompCell = originalList[0].Key;
        int neededCompPriority = originalList[0].Value;

        int idx = 1;
        CellModel newCell = null;
        // Example with the vertical checker and 3 needed, given [A col 2 2900, B col 2 2900, C col
        // 5 2900, D 2400]: B shares A's column and is parked, C is taken, and D starts a lower
        // tier and breaks. The count is still short, so B is appended, giving A, C, B.
        while (checkedList.Count < targetCount)
        {
            tempStorage.Clear();
            // idx persists across while passes, so each pass resumes where the previous tier
            // stopped.
            for (; idx < originalList.Count && checkedList.Count < targetCount; idx++)
            {
                if (originalList[idx].Value < neededCompPriority)  // priority가 변화되는 시점
                {
                    neededCompPriority = originalList[idx].Value;
                    // Breaking skips idx++, so this lower-scored entry is the first one examined
                    // in the next pass, now as part of the new tier.
                    break;
                }

                newCell = originalList[idx].Key;
                if (checker(neededCompCell, newCell))
                {
                    checkedList.Add(originalList[idx]);
                }
                else
                {
                    tempStorage.Add(originalList[idx]);
                }
            }

            // 2. 합이 threshold 보다 크거나 같은 경우 while문 종료
            if (checkedList.Count >= targetCount)
                break;

            // 3. 매칭되는 좌표가 없어 고려되지 않은 값이 존재하는 경우
            for(int i = 0; i < tempStorage.Count; i++)
            {
                checkedList.Add(tempStorage[i]);
            }
        }

        return checkedList;
    }

    private bool VerticalFishPosChecker(CellModel basedCell, CellModel checkedCell)
    {
        // Vertical fishes skip cells in the top cell's column, and horizontal fishes skip cells in
        // its row.
        return (basedCell.col != checkedCell.col);
    }

    private bool HorizontalFishPosChecker(CellModel basedCell, CellModel checkedCell)
    {
        return (basedCell.row != checkedCell.row);
    }

    private bool SquareFishPosChecker(CellModel basedCell, CellModel checkedCell)
    {
        // For a top cell at (3,3), the cell (3,4) is at distance 1 and is parked, while (4,4) is
        // at distance 2 and passes.
        int dist = Mathf.Abs(basedCell.col - checkedCell.col) + Mathf.Abs(basedCell.row - checkedCell.row);
        return dist > 1;
    }
    #endregion
}
